/*
 * Validates a distributor's data files found in the folder held by di and, depending on
 * configuration, splits them by period, records per-file hash entries, moves period-rejected files
 * aside and moves a complete set to the whole-file folder. With naming scheme "2" the files are
 * taken one type at a time in the order of strArrFileSequenceDist, and each type's check writes a
 * flag kept outside the method that later types read: sale, purchase, adjustment and returns look
 * at the product result; bill, closing stock and returns look at the sale result; retailer looks
 * at the data flags from sale, bill and adjustment. So the sequence order decides which results
 * are already known when a file is checked. When IsFileCheckFromPortal is set, no file is split or
 * moved and the scheme "3" branch is skipped. Naming scheme "3" checks company purchase files
 * instead and moves each one on. Errors are logged and may add a monitoring entry, and
 * OnApplicationExit runs at the end in every case.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Configuration;
using Ionic.Zip;
using MonitoringProcess;

namespace FileInspectionLibrary
{
    public partial class MainForm
    {
        /// <summary>
        /// FOLDERPATH builds the paths used to read, copy and delete files, while the listings come
        /// from di, so both must name the same folder for a listed name to be found. The method
        /// reads and writes many values kept outside it, such as the per-type flags, MailErrorBody,
        /// list and the period flags. It does not reset the per-type flags before the first file,
        /// so they start from whatever values they held when it was called.
        /// </summary>
        private void importFiles(string FOLDERPATH)
        {
            // Indexes strArrFileSequenceDist and moves on by one for each entry the outer loop
            // takes, so every entry is looked at, whatever file types are actually present. The
            // catch block also logs with this index.
            int FileSequenceCounter = 0;
            // Counts files that pass every check of their type. At the end of scheme "2" its text
            // form is compared with the TOTALFILES string. With TOTALFILES "5" and five passing
            // files the set is moved, while four passing files, or a TOTALFILES written as "05",
            // leave all files in place. The retailer branch adds one in three separate places on
            // mutually exclusive paths, so a change there must keep each passing file counted
            // once.
            int countperfectfile1 = 0;

            // The finally block runs after both a normal end and a caught exception, so an
            // exception part way through ends the run: sequence entries after the failing one are
            // not checked in this call.
            try
            {
                // This line is written before the naming scheme is looked at, so it appears even
                // when FILENAMING matches neither branch.
                txtToDt.WriteToLogFile("Without OLEDB importFiles start ", " called ", logFilePath, logFileName);

                // FILENAMING chooses the naming scheme. Any value other than "2" or "3" checks no
                // file, and only the start log line and the finally call happen.
                if (FILENAMING == "2")
                {
                    // One pass for each entry of the distributor's sequence, in its order.
                    foreach (string sequenceEntry in strArrFileSequenceDist)
                    {
                        // Finds the files for the current sequence entry. An entry with no file
                        // is passed over.
                        foreach (FileSystemInfo fiFWHC in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[FileSequenceCounter] + "*." + FILEEXTENSION))
                        {
                            // The second Contains keeps an exact-case match. The first one
                            // upper-cases both the file name and the prefix, so any case matches.
                            if ((fiFWHC.Name.ToUpper().Contains((COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[FileSequenceCounter]).ToUpper())) || fiFWHC.Name.Contains(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[FileSequenceCounter]))
                            {
                                // Dispatches on the sequence entry, not on the file name, so a
                                // file is checked as the type of the entry whose prefix found it.
                                // An entry that matches no case does nothing, but the period flags
                                // after the switch are still reset.
                                switch (strArrFileSequenceDist[FileSequenceCounter])
                                {
                                    case "RETAILER":
                                        // Retailer validation runs outright only when sale or bill
                                        // data (DataflagIN) or an adjustment with a vendor code
                                        // (DataFlagOT) has already been seen, so RETAILER has to
                                        // come after those entries in the sequence for them to
                                        // count. Without either flag, the outcome depends on
                                        // CHECKBYPRODUCT.
                                        if (DataflagIN || DataFlagOT)
                                        {
                                            // Checked against the CUSTOMER value and the
                                            // dtXMLRetailer layout under type "AD". The result
                                            // goes to flagAD, which the block after this if/else
                                            // reads to decide what happens next.
                                            flagAD = validateADPRFile(FOLDERPATH, CUSTOMER, fiFWHC.Name, dtXMLRetailer, "AD");
                                        }
                                        else
                                        {
                                            // With CHECKBYPRODUCT "YES" the file is skipped and
                                            // flagAD keeps the value it held before. Because both
                                            // data flags are false on this path, the block after
                                            // the if/else can then write at most the failure log
                                            // line.
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "RETAILER file not checked because SALE or ADJUSTMENT file not valid", logFilePath, logFileName);
                                                // MailErrorBody only grows here. Each message
                                                // carries the distributor name and ends with an HTML
                                                // line break.
                                                MailErrorBody = MailErrorBody + distName + ": RETAILER file not checked because SALE or ADJUSTMENT file not valid <br/> ";
                                            }
                                            else
                                            {
                                                // With no data flag and CHECKBYPRODUCT not "YES",
                                                // the retailer file is still validated. If it
                                                // passes, it is counted and handled right here
                                                // rather than in the block after the if/else.
                                                flagAD = validateADPRFile(FOLDERPATH, CUSTOMER, fiFWHC.Name, dtXMLRetailer, "AD");
                                                if (flagAD)
                                                {
                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file", logFilePath, logFileName);
                                                    countperfectfile1 = countperfectfile1 + 1;
                                                    // The steps that act on a passing file follow one
                                                    // pattern, repeated in the branches below. Nothing
                                                    // is done for a portal check. With approval
                                                    // required, or without differential import, only the
                                                    // hash entry is recorded. With differential import
                                                    // and a period of "DAY", the file is first split
                                                    // day-wise when isNonFWHCImportStart is set, and
                                                    // then the hash entry is recorded. With differential
                                                    // import and any other period, the retailer file
                                                    // gets neither a split nor a hash entry.
                                                    if (!IsFileCheckFromPortal)
                                                    {
                                                        if (IsApprovalRequired == false)
                                                        {
                                                            if (IsDifferentialImport == true)
                                                            {
                                                                if (SPLITFILEPERIOD == "DAY")
                                                                {
                                                                    if (isNonFWHCImportStart == true)
                                                                    {
                                                                        splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLRetailer, "AD");
                                                                    }
                                                                    // EntryInFileWiseHashCode is called only when
                                                                    // IMPORTAT is "SERVER"; other values skip it on
                                                                    // every path. Example: IsDifferentialImport true,
                                                                    // SPLITFILEPERIOD "DAY", isNonFWHCImportStart false
                                                                    // and IMPORTAT "SERVER" give a hash entry with no
                                                                    // split.
                                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);

                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // A failing retailer file on this path is still
                                                    // recorded, with flagAD false, so the hash entry is
                                                    // written whether the file passes or fails.
                                                    if (!IsFileCheckFromPortal)
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                    }
                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Not Perfect RETAILER file", logFilePath, logFileName);
                                                }
                                            }
                                        }

                                        // Handles files validated in the data-flag branch. Files
                                        // from the other branches arrive here with both data flags
                                        // false, so for them at most the failure log below runs.
                                        // When both flags are true, only the DataflagIN branch
                                        // runs. A file that failed in the data-flag branch gets
                                        // the log line and no hash entry.
                                        if (flagAD == true)
                                        {
                                            if (DataflagIN)
                                            {
                                                string[] arrayLinesData = File.ReadAllLines(FOLDERPATH + "/" + fiFWHC.Name);
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file", logFilePath, logFileName);
                                                countperfectfile1 = countperfectfile1 + 1;

                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                if (isNonFWHCImportStart == true)
                                                                {
                                                                    splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLRetailer, "AD");
                                                                }
                                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                            }

                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);

                                                    }
                                                }
                                            }
                                            else if (DataFlagOT)
                                            {
                                                // The adjustment path counts the file as the sale
                                                // path above does.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETAILER file", logFilePath, logFileName);
                                                countperfectfile1 = countperfectfile1 + 1;

                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                if (isNonFWHCImportStart == true)
                                                                {
                                                                    splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLRetailer, "AD");
                                                                }
                                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "AD", dtRETAILER, flagAD);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", "RETAILER file not present or invalid", logFilePath, logFileName);
                                        }
                                        break;
                                    case "PRODUCT":
                                        // Product is validated against ITEM and dtXMLProduct under
                                        // type "PR", whatever the other flags hold. flagPR, set
                                        // here, is read by SALE, PURCHASE, ADJUSTMENT and RETURNS,
                                        // so PRODUCT must come before them in the sequence for a
                                        // valid product file to allow their checks. If PRODUCT
                                        // comes after them, they are gated on the value flagPR
                                        // held before.
                                        flagPR = validateADPRFile(FOLDERPATH, ITEM, fiFWHC.Name, dtXMLProduct, "PR");

                                        if (flagPR)
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PRODUCT file", logFilePath, logFileName);
                                            countperfectfile1 = countperfectfile1 + 1;
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IsApprovalRequired == false)
                                                {
                                                    // With differential import and a period other than
                                                    // "DAY", a passing product file is neither split nor
                                                    // recorded. A "DAY" period gives the day-wise split,
                                                    // when isNonFWHCImportStart is set, and then the
                                                    // hash entry.
                                                    if (IsDifferentialImport == true)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (isNonFWHCImportStart == true)
                                                            {
                                                                splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLProduct, "PR");
                                                            }
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "PR", dtPRODUCT, flagPR);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "PR", dtPRODUCT, flagPR);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "PR", dtPRODUCT, flagPR);

                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Unlike the other failure paths, this hash entry is
                                            // not guarded by IsFileCheckFromPortal, so a failing
                                            // product file is recorded whenever IMPORTAT is
                                            // "SERVER", portal check or not.
                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "PR", dtPRODUCT, flagPR);
                                            txtToDt.WriteToLogFile("MainForm_Load ", "PRODUCT file not present or invalid", logFilePath, logFileName);
                                        }
                                        break;
                                    case "SALE":
                                        // If the sale check is skipped, flagIN is false. BILL,
                                        // CLOSINGSTOCK and RETURNS depend on it later.
                                        if (flagPR)
                                            flagIN = validateINOTDNFile(FOLDERPATH, SALES, fiFWHC.Name, dtXMLSales, "IN");
                                        else
                                        {
                                            // CHECKBYPRODUCT "YES" makes a valid product file a
                                            // precondition for checking sales. With any other
                                            // value, the sale file is validated anyway against
                                            // SALES and dtXMLSales under type "IN".
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "SALE file not checked because PRODUCT file not valid", logFilePath, logFileName);
                                                flagIN = false;
                                            }
                                            else
                                            {
                                                flagIN = validateINOTDNFile(FOLDERPATH, SALES, fiFWHC.Name, dtXMLSales, "IN");
                                            }

                                        }

                                        if (flagIN)
                                        {
                                            string[] arrayLinesData = File.ReadAllLines(FOLDERPATH + "/" + fiFWHC.Name);
                                            // In this branch DataflagIN is set only when the file
                                            // has at least three lines. For example, a two-line
                                            // file passes validation but leaves DataflagIN as it
                                            // was. The flag is cleared only on the failure path
                                            // below.
                                            if (arrayLinesData.Length >= 3) DataflagIN = true;

                                            bool checkCSVCreationIN = false;
                                            // CSV creation and the invoice uniqueness check both
                                            // run before either result is tested, so the CSV step
                                            // happens even when the invoices turn out not to be
                                            // unique.
                                            checkCSVCreationIN = validateAndCreateCSV("SALE");

                                            bool flagUniqueInvoice = false;
                                            flagUniqueInvoice = validateForUniqueInvoice(fiFWHC.Name.ToString(), "IN");

                                            // The file is counted only when both results are true.
                                            // Either one false takes the failure branch below,
                                            // even though validation itself passed.
                                            if (checkCSVCreationIN && flagUniqueInvoice)
                                            {
                                                countperfectfile1 = countperfectfile1 + 1;
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect SALE file", logFilePath, logFileName);
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                // returnPeriodFlag true lets the file be split and
                                                                // recorded. False treats the file as
                                                                // period-rejected: isFileForDiff moves it to
                                                                // PeriodRejectedDiffPath with a hash entry under
                                                                // strDistId plus "_PeriodRejected"; isFileForOld
                                                                // moves it to PeriodRejectedOldPath with no hash
                                                                // entry; with neither flag set, the file stays in
                                                                // place. The log and mail line are written in all
                                                                // three cases.
                                                                if (returnPeriodFlag == true)
                                                                {
                                                                    if (isNonFWHCImportStart == true)
                                                                    {
                                                                        splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLSales, "IN");
                                                                    }
                                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "IN", dtSALES, flagIN);
                                                                }
                                                                else
                                                                {
                                                                    if (isFileForDiff)
                                                                    {
                                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId + "_PeriodRejected", fiFWHC.Name, "IN", dtSALES, flagIN);
                                                                        // File.Copy with overwrite true, followed by
                                                                        // File.Delete, moves the file and replaces any file
                                                                        // of the same name already in the target folder.
                                                                        // Deleting it here also keeps it out of the
                                                                        // whole-file move at the end, because that listing
                                                                        // no longer finds it.
                                                                        File.Copy(FOLDERPATH + "\\" + fiFWHC.Name.ToString(), PeriodRejectedDiffPath + "\\" + fiFWHC.Name.ToString(), true);
                                                                        File.Delete(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                        // Removing the path from list keeps list in step
                                                                        // with the files that are no longer in FOLDERPATH.
                                                                        list.Remove(FOLDERPATH + "\\" + fiFWHC.Name);
                                                                    }
                                                                    else if (isFileForOld)
                                                                    {
                                                                        File.Copy(FOLDERPATH + "\\" + fiFWHC.Name.ToString(), PeriodRejectedOldPath + "\\" + fiFWHC.Name.ToString(), true);
                                                                        File.Delete(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                        list.Remove(FOLDERPATH + "\\" + fiFWHC.Name);
                                                                    }
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Period Rejected File " + fiFWHC.Name + " ", logFilePath, logFileName);
                                                                    // This mail text carries neither the distributor
                                                                    // name nor an HTML line break, unlike the retailer
                                                                    // and file-name messages.
                                                                    MailErrorBody = MailErrorBody + " Period Rejected File " + fiFWHC.Name;
                                                                }

                                                            }
                                                            // This is a separate test, not an else. With
                                                            // differential import and "MONTH", a sale file
                                                            // inside the period is split month-wise and gets no
                                                            // hash entry here, while a rejected one is left
                                                            // where it is, with no log line.
                                                            if (SPLITFILEPERIOD == "MONTH")
                                                            {
                                                                if (returnPeriodFlag == true)
                                                                    splitFileMonthwise(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLSales, "IN");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "IN", dtSALES, flagIN);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "IN", dtSALES, flagIN);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A sale file that fails CSV creation or invoice
                                                // uniqueness also clears the product and retailer
                                                // results and its data flag, so later files gated on
                                                // flagPR are handled as if the product file was
                                                // invalid, and RETAILER as if no sale data came.
                                                flagIN = false;
                                                DataflagIN = false;
                                                flagPR = false;
                                                flagAD = false;
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    // The failure is still recorded, now with flagIN
                                                    // false.
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "IN", dtSALES, flagIN);
                                                }
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Not Perfect SALE file", logFilePath, logFileName);
                                            }
                                        }
                                        else
                                        {
                                            // A sale file that failed validation or was skipped
                                            // gets a hash entry with flagIN false and is not
                                            // counted.
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "IN", dtSALES, flagIN);
                                            }
                                        }
                                        break;
                                    case "PURCHASE":
                                        // Purchase follows the sale pattern, with validation
                                        // against PURCHASE and dtXMLPurchase under type "DN". It
                                        // sets no data flag, and on failure it clears only flagDN,
                                        // so later product-gated files are not affected.
                                        if (flagPR)
                                            flagDN = validateINOTDNFile(FOLDERPATH, PURCHASE, fiFWHC.Name, dtXMLPurchase, "DN");
                                        else
                                        {
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "PURCHASE file not checked because PRODUCT file not valid", logFilePath, logFileName);
                                                flagDN = false;
                                            }
                                            else
                                            {
                                                flagDN = validateINOTDNFile(FOLDERPATH, PURCHASE, fiFWHC.Name, dtXMLPurchase, "DN");
                                            }
                                        }
                                        if (flagDN)
                                        {
                                            bool checkCSVCreationPUR = false;
                                            // As for sales, CSV creation and the invoice
                                            // uniqueness check both run before their results are
                                            // combined.
                                            checkCSVCreationPUR = validateAndCreateCSV("PURCHASE");

                                            bool flagUniqueInvoice = false;
                                            flagUniqueInvoice = validateForUniqueInvoice(fiFWHC.Name.ToString(), "DN");

                                            if (checkCSVCreationPUR && flagUniqueInvoice)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PURCHASE file", logFilePath, logFileName);
                                                countperfectfile1 = countperfectfile1 + 1;
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                // Period handling matches the sale branch. Inside
                                                                // the period, the file is split day-wise when
                                                                // isNonFWHCImportStart is set and then recorded.
                                                                // Outside it, the file is moved to the diff or old
                                                                // rejection folder according to isFileForDiff and
                                                                // isFileForOld.
                                                                if (returnPeriodFlag == true)
                                                                {
                                                                    if (isNonFWHCImportStart == true)
                                                                    {
                                                                        splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLPurchase, "DN");
                                                                    }
                                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "DN", dtSALES, flagDN);
                                                                }
                                                                else
                                                                {
                                                                    if (isFileForDiff)
                                                                    {
                                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId + "_PeriodRejected", fiFWHC.Name, "DN", dtSALES, flagDN);
                                                                        File.Copy(FOLDERPATH + "\\" + fiFWHC.Name.ToString(), PeriodRejectedDiffPath + "\\" + fiFWHC.Name.ToString(), true);
                                                                        File.Delete(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                        list.Remove(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                    }
                                                                    else if (isFileForOld)
                                                                    {
                                                                        File.Copy(FOLDERPATH + "\\" + fiFWHC.Name.ToString(), PeriodRejectedOldPath + "\\" + fiFWHC.Name.ToString(), true);
                                                                        File.Delete(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                        list.Remove(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                    }
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Period Rejected File " + fiFWHC.Name + " ", logFilePath, logFileName);
                                                                    MailErrorBody = MailErrorBody + " Period Rejected File " + fiFWHC.Name;
                                                                }
                                                            }
                                                            // Unlike the sale branch, this month-wise split does
                                                            // not test returnPeriodFlag, so with "MONTH" a
                                                            // purchase file is split whether or not the period
                                                            // check passed, and it gets no hash entry.
                                                            if (SPLITFILEPERIOD == "MONTH")
                                                                splitFileMonthwise(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLPurchase, "DN");
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "DN", dtSALES, flagDN);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "DN", dtSALES, flagDN);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Clearing flagDN makes the hash entry below record
                                                // the file as failed, even though its validation
                                                // passed.
                                                flagDN = false;
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "DN", dtSALES, flagDN);
                                                }
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Not Perfect PURCHASE file", logFilePath, logFileName);
                                            }
                                        }
                                        else
                                        {
                                            // A purchase file that failed validation or was
                                            // skipped is recorded with flagDN false and is not
                                            // counted.
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "DN", dtSALES, flagDN);
                                            }
                                        }
                                        break;
                                    case "ADJUSTMENT":
                                        // Adjustment is checked against OTHERTRNS and
                                        // dtXMLOtherTrans under type "OT", with the same
                                        // CHECKBYPRODUCT rule as sale and purchase.
                                        if (flagPR)
                                            flagOT = validateINOTDNFile(FOLDERPATH, OTHERTRNS, fiFWHC.Name, dtXMLOtherTrans, "OT");
                                        else {
                                            if (CHECKBYPRODUCT == "YES")
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "ADJUSTMENT file not checked because PRODUCT file not valid", logFilePath, logFileName);
                                                flagOT = false;
                                            }
                                            else
                                                flagOT = validateINOTDNFile(FOLDERPATH, OTHERTRNS, fiFWHC.Name, dtXMLOtherTrans, "OT");
                                        }

                                        if (flagOT)
                                        {
                                            bool checkCSVCreationOT = false;
                                            checkCSVCreationOT = validateAndCreateCSV("ADJUSTMENT");

                                            bool flagUniqueInvoice = false;
                                            flagUniqueInvoice = validateForUniqueInvoice(fiFWHC.Name.ToString(), "OT");
                                            // Both results must be true. Otherwise flagOT is
                                            // cleared further down, and on that path no log line
                                            // is written.
                                            if (checkCSVCreationOT && flagUniqueInvoice)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect ADJUSTMENT file", logFilePath, logFileName);
                                                countperfectfile1 = countperfectfile1 + 1;


                                                // The file is read here only to count lines. At
                                                // least three lines are needed before its rows are
                                                // examined for vendor codes, so a shorter file
                                                // leaves DataFlagOT unchanged.
                                                string[] arrayLinesData = File.ReadAllLines(FOLDERPATH + "/" + fiFWHC.Name);
                                                if (arrayLinesData.Length >= 3)
                                                {
                                                    // iniFileCreationIN runs for every FILETYPE, but the
                                                    // table is filled only for "CSV". For other types
                                                    // dtOTIn stays an empty new DataTable, the loop
                                                    // below does not run, and DataFlagOT keeps its
                                                    // earlier value.
                                                    txtToDt.iniFileCreationIN(FOLDERPATH, fiFWHC.Name);
                                                    DataTable dtOTIn = new DataTable();
                                                    if (FILETYPE == "CSV")
                                                    {
                                                        txtToDt.iniFileCreationINCSV(FOLDERPATH, fiFWHC.Name, FIELDSEPARATOR);
                                                        // The loop below reads a vendorcode column from this
                                                        // table. A table without that column makes the
                                                        // DataRow indexer throw, which ends the run in the
                                                        // catch block.
                                                        dtOTIn = txtToDt.ReadCSVToTable(FOLDERPATH, fiFWHC.Name, "IN", DISTDATEFORMAT, logFilePath, logFileName);
                                                    }

                                                    // The first row with a vendorcode sets
                                                    // DataFlagOT and ends the scan; with none it ends
                                                    // false.
                                                    for (int iOTIn = 0; iOTIn < dtOTIn.Rows.Count; iOTIn++)
                                                    {
                                                        // Example: rows whose vendor codes are "", "" and a
                                                        // non-empty value set DataFlagOT to false, false,
                                                        // then true, and the scan stops. Rows "" and ""
                                                        // leave it false.
                                                        if (dtOTIn.Rows[iOTIn]["vendorcode"].ToString() == "")
                                                        {
                                                            DataFlagOT = false;
                                                        }
                                                        else
                                                        {
                                                            DataFlagOT = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // The period handling that follows is the same as in
                                                // the purchase branch, including a month-wise split
                                                // that does not test returnPeriodFlag.
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                if (returnPeriodFlag == true)
                                                                {
                                                                    if (isNonFWHCImportStart == true)
                                                                    {
                                                                        splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLOtherTrans, "OT");
                                                                    }
                                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OT", dtSALES, flagOT);
                                                                }
                                                                else
                                                                {
                                                                    if (isFileForDiff)
                                                                    {
                                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId + "_PeriodRejected", fiFWHC.Name, "OT", dtSALES, flagOT);
                                                                        File.Copy(FOLDERPATH + "\\" + fiFWHC.Name.ToString(), PeriodRejectedDiffPath + "\\" + fiFWHC.Name.ToString(), true);
                                                                        File.Delete(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                        list.Remove(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                    }
                                                                    else if (isFileForOld)
                                                                    {
                                                                        File.Copy(FOLDERPATH + "\\" + fiFWHC.Name.ToString(), PeriodRejectedOldPath + "\\" + fiFWHC.Name.ToString(), true);
                                                                        File.Delete(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                        list.Remove(FOLDERPATH + "\\" + fiFWHC.Name.ToString());
                                                                    }
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Period Rejected File " + fiFWHC.Name + " ", logFilePath, logFileName);
                                                                    MailErrorBody = MailErrorBody + " Period Rejected File " + fiFWHC.Name;
                                                                }
                                                            }
                                                            if (SPLITFILEPERIOD == "MONTH")
                                                                splitFileMonthwise(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLOtherTrans, "OT");
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OT", dtSALES, flagOT);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OT", dtSALES, flagOT);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Failing the CSV or uniqueness check clears flagOT,
                                                // so the hash entry records a failure. Unlike sale
                                                // and purchase, no log line is written here.
                                                flagOT = false;
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OT", dtSALES, flagOT);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OT", dtSALES, flagOT);

                                            }
                                        }
                                        break;
                                    case "OUTSTANDING":
                                        // Outstanding is validated against ITEM and
                                        // dtXMLOutstanding under type "OS", regardless of any
                                        // other file's result, so its place in the sequence does
                                        // not affect its own check.
                                        flagOS = validateOSFile(FOLDERPATH, ITEM, fiFWHC.Name, dtXMLOutstanding, "OS");

                                        if (flagOS)
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Perfect OUTSTANDING file", logFilePath, logFileName);
                                            countperfectfile1 = countperfectfile1 + 1;
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IsApprovalRequired == false)
                                                {
                                                    // Outstanding is never split. With differential
                                                    // import it is recorded only for a "DAY" period;
                                                    // with "MONTH" or any other period, a passing file
                                                    // gets no hash entry.
                                                    if (IsDifferentialImport == true)
                                                    {
                                                        if (SPLITFILEPERIOD == "DAY")
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OS", dtOUTSTANDING, flagOS);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OS", dtOUTSTANDING, flagOS);
                                                    }
                                                }
                                                else
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OS", dtOUTSTANDING, flagOS);

                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A failing outstanding file is recorded with flagOS
                                            // false when the check is not from the portal, and is
                                            // logged either way.
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "OS", dtOUTSTANDING, flagOS);
                                            }
                                            txtToDt.WriteToLogFile("MainForm_Load ", "OS file not present or invalid", logFilePath, logFileName);
                                        }
                                        break;
                                    case "BILL":
                                        // Bill is validated against SALES and dtXMLBill under type
                                        // "BL" regardless of other results. It counts only when
                                        // flagIN is true, so SALE has to come before BILL in the
                                        // sequence.
                                        flagBL = validateBILLFile(FOLDERPATH, SALES, fiFWHC.Name, dtXMLBill, "BL");

                                        if (flagBL)
                                        {

                                            if (flagIN == true)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect BILL file", logFilePath, logFileName);
                                                string[] arrayLinesData = File.ReadAllLines(FOLDERPATH + "/" + fiFWHC.Name);
                                                // A passing bill with at least three lines also sets
                                                // DataflagIN, so a RETAILER entry later in the
                                                // sequence can be validated on bill data as well as
                                                // sale data. The "Perfect BILL file" line is logged
                                                // before the uniqueness check.
                                                if (arrayLinesData.Length >= 3) DataflagIN = true;
                                                bool flaguniquebill = false;
                                                // validateForUniqueBILL decides whether the bill is
                                                // counted. A bill that fails it still gets a hash
                                                // entry below but is not counted.
                                                flaguniquebill = validateForUniqueBILL(fiFWHC.Name.ToString());
                                                if (flaguniquebill)
                                                {
                                                    countperfectfile1 = countperfectfile1 + 1;
                                                    if (!IsFileCheckFromPortal)
                                                    {
                                                        if (IsApprovalRequired == false)
                                                        {
                                                            if (IsDifferentialImport == true)
                                                            {
                                                                // With differential import and "DAY", a bill is only
                                                                // recorded, never split day-wise. With "MONTH", it
                                                                // is split month-wise and not recorded.
                                                                if (SPLITFILEPERIOD == "DAY")
                                                                {
                                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "BL", dtBILL, flagBL);

                                                                }
                                                                if (SPLITFILEPERIOD == "MONTH")
                                                                    splitFileMonthwise(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLBill, "BL");
                                                            }
                                                            else
                                                            {
                                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "BL", dtBILL, flagBL);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "BL", dtBILL, flagBL);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (!IsFileCheckFromPortal)
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "BL", dtBILL, flagBL);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // flagIN false means the sale file failed, was
                                                // skipped, or was not reached yet in the sequence.
                                                // The valid bill is recorded and logged but not
                                                // counted.
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "BL", dtBILL, flagBL);
                                                }
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect BILL file, but SALE file invalid ", logFilePath, logFileName);
                                            }
                                        }
                                        else
                                        {
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "BL", dtBILL, flagBL);
                                            }
                                        }
                                        break;
                                    case "CLOSINGSTOCK":
                                        // Closing stock is validated against ITEM and
                                        // dtXMLClosingStock under type "CL". It is counted only
                                        // when flagIN is true, the same sale dependency as BILL.
                                        flagCL = validateCLFile(FOLDERPATH, ITEM, fiFWHC.Name, dtXMLClosingStock, "CL");

                                        if (flagCL)
                                        {
                                            if (flagIN == true)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect CLOSINGSTOCK file", logFilePath, logFileName);
                                                countperfectfile1 = countperfectfile1 + 1;

                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        // Closing stock is never split. With differential
                                                        // import, it is recorded only for a "DAY" period.
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "CL", dtCLOSINGS, flagCL);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "CL", dtCLOSINGS, flagCL);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "CL", dtCLOSINGS, flagCL);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A valid closing-stock file without a valid sale
                                                // result is recorded and logged but not counted.
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "CL", dtCLOSINGS, flagCL);
                                                }
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect CLOSINGSTOCK file, but SALE file invalid ", logFilePath, logFileName);
                                            }
                                        }
                                        else
                                        {
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "CL", dtCLOSINGS, flagCL);
                                            }
                                            txtToDt.WriteToLogFile("MainForm_Load ", "CL file not present or invalid", logFilePath, logFileName);
                                        }
                                        break;
                                    case "RETURNS":
                                        // If the product file is invalid, the returns file is
                                        // not checked and does not pass, whatever
                                        // CHECKBYPRODUCT is set to.
                                        if (flagPR)
                                            flagINReturn = validateINOTDNFile(FOLDERPATH, PURCHASE, fiFWHC.Name, dtXMLReturn, "RT");
                                        else
                                            flagINReturn = false;

                                        // Returns use the PURCHASE value with dtXMLReturn under
                                        // type "RT". Even once valid, they count only when flagIN
                                        // is true, so they depend on both PRODUCT and SALE coming
                                        // earlier in the sequence.
                                        if (flagINReturn)
                                        {
                                            if (flagIN == true)
                                            {
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETURNS file", logFilePath, logFileName);
                                                countperfectfile1 = countperfectfile1 + 1;
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IsApprovalRequired == false)
                                                    {
                                                        if (IsDifferentialImport == true)
                                                        {
                                                            // Returns have no returnPeriodFlag test. With "DAY",
                                                            // they are split when isNonFWHCImportStart is set
                                                            // and then recorded; with "MONTH", they are split
                                                            // month-wise and not recorded.
                                                            if (SPLITFILEPERIOD == "DAY")
                                                            {
                                                                if (isNonFWHCImportStart == true)
                                                                {
                                                                    splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLReturn, "RT");
                                                                }
                                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "RT", dtRETURN, flagINReturn);
                                                            }
                                                            if (SPLITFILEPERIOD == "MONTH")
                                                                splitFileMonthwise(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLReturn, "RT");
                                                        }
                                                        else
                                                        {
                                                            if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "RT", dtRETURN, flagINReturn);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "RT", dtRETURN, flagINReturn);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (!IsFileCheckFromPortal)
                                                {
                                                    if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "RT", dtRETURN, flagINReturn);
                                                }
                                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect RETURNS file, but SALE file invalid ", logFilePath, logFileName);
                                            }
                                        }
                                        else
                                        {
                                            if (!IsFileCheckFromPortal)
                                            {
                                                if (IMPORTAT == "SERVER") EntryInFileWiseHashCode(strDistId, fiFWHC.Name, "RT", dtRETURN, flagINReturn);
                                            }
                                        }
                                        break;
                                }
                                // Resets the period flags after every matched file, whatever its
                                // type, so a rejection decided for one file does not carry over to
                                // the next. Each later file starts with returnPeriodFlag true and
                                // neither rejection folder chosen. These flags are not reset
                                // before the first file.
                                returnPeriodFlag = true;
                                isFileForDiff = false;
                                isFileForOld = false;
                            }
                            else
                            {
                                // Reached when the name does not contain the prefix in any case,
                                // even though the wildcard search matched it.
                                txtToDt.WriteToLogFile("MainForm_Load ", "Invalid file name", logFilePath, logFileName);
                                // A file that reaches here is not checked, counted or moved; the
                                // mail line names it.
                                MailErrorBody = MailErrorBody + distName + ": Invalid file name of " + fiFWHC.Name + " <br/> ";
                            }
                        }
                        FileSequenceCounter++;
                    }


                    if (!IsFileCheckFromPortal)
                    {
                        // This listing takes every file that starts with the company alias,
                        // distributor code and an underscore and has the configured extension,
                        // including files of types not in the sequence.
                        foreach (FileSystemInfo fiDistFile in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                        {
                            // The count is fixed by this point, so the test gives the same answer
                            // for every file: either all files still matching the prefix move to
                            // WHOLEFILEFOLDERPATH, or none do. Files already moved to a rejection
                            // folder are gone from FOLDERPATH and are not listed.
                            if (countperfectfile1.ToString() == TOTALFILES)
                            {
                                // As with rejected files, copying with overwrite and then deleting
                                // moves the file, replacing any same-named file already in the
                                // whole-file folder.
                                File.Copy(FOLDERPATH + "/" + fiDistFile.Name, WHOLEFILEFOLDERPATH + "/" + fiDistFile.Name, true);
                                File.Delete(FOLDERPATH + "/" + fiDistFile.Name);
                                list.Remove(FOLDERPATH + "/" + fiDistFile.Name);
                            }
                        }
                    }
                }

                else if (FILENAMING == "3")
                {
                    // The company purchase scheme runs only outside a portal check, so a portal
                    // check under scheme "3" validates nothing.
                    if (!IsFileCheckFromPortal)
                    {
                        // The pattern has no underscore after DIST_ERPCODE, so it also matches
                        // names where the code is followed directly by other characters.
                        foreach (FileSystemInfo fiFWHC in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "*." + FILEEXTENSION))
                        {
                            // All company purchase files are checked against the same
                            // dtXMLCompanyPurchase layout under type "CP".
                            flagCOMDN = validateINOTDNFile(FOLDERPATH, PURCHASE, fiFWHC.Name, dtXMLCompanyPurchase, "CP");
                            // A valid file is counted and, with a "DAY" period, split day-wise. No
                            // approval, differential or IMPORTAT test applies here, and no hash
                            // entry is written.
                            if (flagCOMDN)
                            {
                                txtToDt.WriteToLogFile("MainForm_Load ", "Perfect COMPANY PURCHASE file", logFilePath, logFileName);
                                countperfectfile1++;
                                if (SPLITFILEPERIOD == "DAY")
                                    splitFileDaywiseNewNaming(FOLDERPATH, fiFWHC.Name, strDistId, dtXMLCompanyPurchase, "CP");
                            }
                            // Every file is moved to WHOLEFILEFOLDERPATH after its check, valid or
                            // not, so scheme "3" leaves no checked file in FOLDERPATH.
                            // countperfectfile1 is not compared with TOTALFILES in this branch.
                            File.Copy(FOLDERPATH + "/" + fiFWHC.Name, WHOLEFILEFOLDERPATH + "/" + fiFWHC.Name, true);
                            File.Delete(FOLDERPATH + "/" + fiFWHC.Name);
                            list.Remove(FOLDERPATH + "/" + fiFWHC.Name);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The log names the failing entry by indexing strArrFileSequence with
                // FileSequenceCounter, and adds the exception message.
                txtToDt.WriteToAppLogFile("importFiles " + strArrFileSequence[FileSequenceCounter] + " : " + DIST_ERPCODE + " ", e.Message);
                if (!IsFileCheckFromPortal)
                {
                  // With IsAlertSystem set, a failure outside a portal check also adds an Info
                  // entry to the monitoring database through ProcessDML. The entry gives the
                  // number of .txt files in ReceivePath and uses ProjectForAlert from the
                  // application settings.
                  if (IsAlertSystem)
                  {
                      ProcessDML pobjprocessdml = new ProcessDML();
                      DirectoryInfo diReceive = new DirectoryInfo(ReceivePath);
                      // GetFiles with only a pattern searches the top level of ReceivePath, so
                      // files in its subfolders are not counted.
                      int countReceive = diReceive.GetFiles("*.txt").Length;
                      pobjprocessdml.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "No. of files in Receive " + countReceive.ToString(), "0", 0, "FileInspection_IFI", "", "",System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                  }
                }
            }
            finally
            {
                // OnApplicationExit is called with null for both arguments after success, after a
                // caught exception, and after any exception thrown inside the catch block, so it
                // must not rely on a sender or event arguments.
                OnApplicationExit(null, null);
            }
        }

    }
}
