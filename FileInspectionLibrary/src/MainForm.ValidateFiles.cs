/*
 * Checks distributor data files before import and reports every problem to a log through txtToDt
 * and to MailErrorBody, which gathers HTML text ending each entry with <br/>. Master files of type
 * AD and PR go through validateADPRFileCSV, and a valid one is stored in dtRETAILER or dtPRODUCT.
 * validateAndCreateCSV then looks up each dtSALES row's item and retailer codes in those two
 * tables, writes CSV reports of the rows whose codes are missing, and applies the missing-code
 * limits and a duplicate-voucher check. validateForUniqueInvoice and validateForUniqueBILL report
 * repeated lines in dtSALES and dtBILL. validateINOTDNFile checks a sales-type file and can then
 * rewrite dtSALES dates and set period flags against a cut-off date. All methods share their
 * tables, settings and outputs through MainForm fields.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Reflection;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using CallaTo;
using System.Globalization;
using System.Data.OleDb;

namespace FileInspectionLibrary
{
    public partial class MainForm
    {
        /// <summary>
        /// Returns false when the distinct missing codes exceed intPRUNKLimit or intADUNKLimit, or
        /// when the duplicate-voucher check finds clashes. It returns true otherwise, and also when
        /// dtSALES is null.
        /// </summary>
        public bool validateAndCreateCSV(string selection)
        {
            string DupStr = "";
            // The Inv counters count sales rows with a missing code, and the other two count
            // distinct missing codes. For example, 40 rows that use 5 unknown item codes give
            // InvUNKCount 40 and PrUNKCount 5.
            int InvUNKCount = 0, InvRetUNKCount = 0, PrUNKCount = 0, RetUNKCount = 0, DupInvCount = 0;
            if (!IsFileCheckFromPortal)
            {
                // An empty ImportPath falls back to the executable's folder. The fallback is
                // written back to the field, so later calls reuse it.
                if (ImportPath == "")
                    ImportPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (!Directory.Exists(ImportPath + "\\UNKNOWNCODES"))
                {
                    Directory.CreateDirectory(ImportPath + "\\UNKNOWNCODES");
                }

                // Old reports are deleted first so that a run with no missing codes leaves no
                // report from an earlier run. The file name joins DIST_ERPCODE, distName and
                // selection.
                if (File.Exists(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingItemCode.csv"))
                {
                    File.Delete(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingItemCode.csv");
                }
                if (File.Exists(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingRetailerCode.csv"))
                {
                    File.Delete(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingRetailerCode.csv");
                }
            }

            // Each row holds one sales row with a missing code. "Missing" is the CSV line to
            // write, and the second column is the code, used below for distinct counting.
            DataTable prRET = new DataTable();
            prRET.Columns.Add("Missing");
            prRET.Columns.Add("vendorcode");

            DataTable prUNK = new DataTable();
            prUNK.Columns.Add("Missing");
            prUNK.Columns.Add("productcode");

            if (dtSALES != null)
            {
                // Lookups run only when all three flags are set. Otherwise all counters stay zero
                // and no report is written.
                if (flagAD && flagPR && flagIN)
                {
                    for (int i = 0; i < dtSALES.Rows.Count; i++)
                    {
                        // Column 3 of a sales row is matched against the code column of dtPRODUCT.
                        // Single quotes are doubled so the Select literal stays valid: A'1 becomes
                        // 'A''1'.
                        string searchStr = "code = '" + dtSALES.Rows[i][3].ToString().Replace("'", "''") + "'";
                        DataRow[] found  = dtPRODUCT.Select(searchStr);
                        if (found.Length == 0)
                        {
                            InvUNKCount++;
                            string prPrepareString = "";
                            // Every column except the last two is joined, each followed by a
                            // comma. The header built below uses the same columns, so lines and
                            // header line up.
                            for (int j = 0; j < dtSALES.Columns.Count - 2; j++)
                            {
                                prPrepareString = prPrepareString + dtSALES.Rows[i][j].ToString() + ",";

                            }
                            prUNK.Rows.Add(prPrepareString, dtSALES.Rows[i][3].ToString());
                        }

                        // PURCHASE files skip the retailer lookup, so RetUNKCount stays zero for
                        // them.
                        if (selection != "PURCHASE")
                        {
                            // Column 2 of the sales row is matched against the code column of
                            // dtRETAILER.
                            string searchStr1 = "code = '" + dtSALES.Rows[i][2].ToString().Replace("'", "''") + "'";
                            DataRow[] found1 = dtRETAILER.Select(searchStr1);
                            if (found1.Length == 0)
                            {
                                InvRetUNKCount++;
                                string retPrepareString = "";
                                for (int j = 0; j < dtSALES.Columns.Count - 2; j++)
                                {
                                    retPrepareString = retPrepareString + dtSALES.Rows[i][j].ToString() + ",";
                                }
                                prRET.Rows.Add(retPrepareString, dtSALES.Rows[i][2].ToString());
                            }
                        }
                    }

                    // ToTable(true, ...) keeps distinct values only, so the counts taken from
                    // these tables are counts of distinct codes, not of rows.
                    DataTable dtVend = prRET.DefaultView.ToTable(true, new string[] { "vendorcode" });
                    DataTable dtProd = prUNK.DefaultView.ToTable(true, new string[] { "productcode" });

                    PrUNKCount = dtProd.Rows.Count;
                    RetUNKCount = dtVend.Rows.Count;

                    string prHeadString = "";
                    for (int j = 0; j < dtSALES.Columns.Count - 2; j++)
                    {
                        prHeadString = prHeadString + dtSALES.Columns[j].ToString() + ",";
                    }

                    if (!IsFileCheckFromPortal)
                    {
                        #region!IsFileCheckFromPortal
                        // File.Create overwrites any existing file. The header is followed by one
                        // prepared line per affected sales row, duplicates included.
                        if (InvUNKCount > 0)
                        {
                            FileStream fs1 = File.Create(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingItemCode.csv");
                            streamWriter = new StreamWriter(fs1);
                            streamWriter.WriteLine(prHeadString);
                            for (int j = 0; j < prUNK.Rows.Count; j++)
                            {
                                streamWriter.WriteLine(prUNK.Rows[j]["Missing"].ToString());
                            }
                            streamWriter.Close();
                            fs1.Close();
                        }
                        if (InvRetUNKCount > 0)
                        {
                            FileStream fs2 = File.Create(ImportPath + "\\UNKNOWNCODES\\" + DIST_ERPCODE + "_" + distName + "_" + selection + "_MissingRetailerCode.csv");
                            StreamWriter sw2 = new StreamWriter(fs2);
                            sw2.WriteLine(prHeadString);
                            for (int j = 0; j < prRET.Rows.Count; j++)
                            {
                                sw2.WriteLine(prRET.Rows[j]["Missing"].ToString());
                            }
                            sw2.Close();
                            fs2.Close();
                        }
                        #endregion
                    }
                }
                // The limits are compared with distinct code counts. With intPRUNKLimit 3, five
                // distinct unknown item codes fail the file however many rows use them. Returning
                // here skips the duplicate-voucher check.
                if (RetUNKCount > intADUNKLimit || PrUNKCount > intPRUNKLimit)
                {
                    if (PrUNKCount > 0)
                    {
                        txtToDt.WriteToLogFile(selection + " file validation ", InvUNKCount.ToString() + " Invoices with missing " + PrUNKCount.ToString() + " ItemCode in Product file", logFilePath, logFileName);
                        MailErrorBody = MailErrorBody + distName + ": " + InvUNKCount.ToString() + " Invoices with missing " + PrUNKCount.ToString() + " ItemCode in Product file <br/>";
                    }
                    if (RetUNKCount > 0)
                    {
                        txtToDt.WriteToLogFile(selection + " file validation ", InvRetUNKCount.ToString() + " Invoices with missing " + RetUNKCount.ToString() + " CustomerCode in Retailer file", logFilePath, logFileName);
                        MailErrorBody = MailErrorBody + distName + ": " + InvRetUNKCount.ToString() + " Invoices with missing " + RetUNKCount.ToString() + " CustomerCode in Retailer file <br/>";
                    }
                    return false;
                }
                else
                {
                    #region Duplicate Invoice Handling
                    // Equals is an exact, case-sensitive comparison, so only "YES" turns the check
                    // on.
                    if (DUPLICATEVOUCHERCHECK.Equals("YES"))
                    {
                        // Taking distinct rows over the three columns first collapses repeated
                        // lines of the same voucher, vendor and date.
                        DataTable dtInternal = dtSALES.DefaultView.ToTable(true, new string[] { "vouchernumber", "voucherdate", "vendorcode" });
                        for (int i = 0; i <= dtInternal.Rows.Count - 1; i++)
                        {
                            // Substring(3) drops the first three characters, so text in dd/MM/yyyy
                            // form becomes MM/yyyy, labelled MonthYear below. A value shorter than
                            // three characters throws here, and nothing in this method catches it.
                            dtInternal.Rows[i]["voucherdate"] = dtInternal.Rows[i]["voucherdate"].ToString().Substring(3);
                        }
                        // Rows are already distinct on all three columns, so two rows that now
                        // share a number and a month differ in vendor code or in the dropped day.
                        // Each such row finds the other, so every row in a clash is counted and
                        // listed. One voucher under two vendors in a month adds 2.
                        for (int i = 0; i < dtInternal.Rows.Count; i++)
                        {
                            string searchStr = "vouchernumber = '" + dtInternal.Rows[i][0]?.ToString().Replace("'", "''") + "' and voucherdate = '" + dtInternal.Rows[i][1]?.ToString().Replace("'", "''") + "'";
                            DataRow[] found = dtInternal.Select(searchStr);
                            if (found.Length > 1)
                            {
                                DupInvCount++;
                                DupStr = DupStr + "vouchernumber = '" + dtInternal.Rows[i][0]?.ToString() + "' and MonthYear = '" + dtInternal.Rows[i][1]?.ToString() + "' and vendorcode = '" + dtInternal.Rows[i][2]?.ToString() + "'" + Environment.NewLine;
                            }
                        }
                    }
                    #endregion
                    // With no clashes the file passes. Missing codes within the limits are
                    // reported as codes to be created during import.
                    if (DupInvCount == 0)
                    {
                        if (PrUNKCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", PrUNKCount.ToString() + " ItemCode will internally get created while importing", logFilePath, logFileName);
                            MailErrorBody = MailErrorBody + distName + ": " + PrUNKCount.ToString() + " ItemCode will internally get created  while importing <br/>";
                        }
                        if (RetUNKCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", RetUNKCount.ToString() + " CustomerCode will internally get created while importing", logFilePath, logFileName);
                            MailErrorBody = MailErrorBody + distName + ": " + RetUNKCount.ToString() + " CustomerCode will internally get created while importing <br/>";
                        }
                        return true;
                    }
                    else
                    {
                        // With clashes, the missing-code counts are reported as missing, then the
                        // clash list, and the file fails.
                        if (PrUNKCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", PrUNKCount.ToString() + " ItemCode from Sales File are missing in Product file", logFilePath, logFileName);
                            MailErrorBody = MailErrorBody + distName + ": " + PrUNKCount.ToString() + " ItemCode from Sales File are missing in Product file <br/>";
                        }
                        if (RetUNKCount > 0)
                        {
                            txtToDt.WriteToLogFile(selection + " file validation ", RetUNKCount.ToString() + " CustomerCode from Sales File are missing in Retailer file", logFilePath, logFileName);
                            MailErrorBody = MailErrorBody + distName + ": " + RetUNKCount.ToString() + " CustomerCode from Sales File are missing in Retailer file <br/>";
                        }
                        txtToDt.WriteToLogFile(selection + " file validation ", " Same Invoice Number with different Party or different dates in a month, " + Environment.NewLine + DupStr, logFilePath, logFileName);
                        // The mail text always says SALE, while the log line above uses selection.
                        MailErrorBody = MailErrorBody + distName + " SALE file validation: Same Invoice Number with different Party or different dates in a month, " + Environment.NewLine + DupStr;
                        return false;
                    }
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Finds dtSALES rows whose first ten columns are all identical; filename is used only in
        /// the log. Each key is the ten values in double quotes, joined by commas. hashInvoice
        /// holds keys seen once, and dtCount gets a key with count 2 on its second sighting, then 1
        /// more per further repeat: three identical lines give count 3. Returns true when nothing
        /// repeats or dtSALES is null.
        /// </summary>
        public bool validateForUniqueInvoice(string filename, string selection)
        {
            Hashtable hashInvoice = new Hashtable();

            DataTable dtCount = new DataTable();
            dtCount.Columns.Add("Invoice");
            dtCount.Columns.Add("Count", typeof(int));
            if (dtSALES != null)
            {
                for (int i = 0; i < dtSALES.Rows.Count; i++)
                {
                    // At least ten columns are needed, or indexing throws, uncaught here.
                    string invoiceKey = "\"" + dtSALES.Rows[i][0]?.ToString() + "\",\"" + dtSALES.Rows[i][1]?.ToString() + "\",\"" + dtSALES.Rows[i][2]?.ToString() + "\",\"" + dtSALES.Rows[i][3]?.ToString() + "\",\"" + dtSALES.Rows[i][4]?.ToString() + "\",\"" + dtSALES.Rows[i][5]?.ToString() + "\",\"" + dtSALES.Rows[i][6]?.ToString() + "\",\"" + dtSALES.Rows[i][7]?.ToString() + "\",\"" + dtSALES.Rows[i][8]?.ToString() + "\",\"" + dtSALES.Rows[i][9]?.ToString() + "\"";
                    if (hashInvoice.Contains(invoiceKey))
                    {
                        // Single quotes are doubled for the Select filter. The double quotes in
                        // the key are plain characters inside the single-quoted literal.
                        string searchStr = "Invoice = '" + invoiceKey.Replace("'", "''") + "'";
                        DataRow[] drs = dtCount.Select(searchStr);
                        if (drs.Length == 0)
                            dtCount.Rows.Add(invoiceKey, 2);
                        else
                            drs[0]["Count"] = Convert.ToInt32(drs[0]["Count"]) + 1;
                    }
                    else
                    {
                        hashInvoice.Add(invoiceKey, string.Empty);
                    }
                }

                if (dtCount.Rows.Count == 0)
                    return true;
                else
                {
                    // The log gives each repeated key with its count, while the mail lists only
                    // the keys.
                    txtToDt.WriteToLogFile(selection + " file validation ", "Duplicate Item Entry in Invoice in file " + filename, logFilePath, logFileName);
                    MailErrorBody = MailErrorBody + distName + ": Duplicate Item Entry in Invoice :-  <br/> ";

                    for (int i = 0; i < dtCount.Rows.Count; i++)
                    {
                        txtToDt.WriteToLogFile(" ", dtCount.Rows[i]["Invoice"].ToString() + " - Count " + dtCount.Rows[i]["Count"].ToString(), logFilePath, logFileName);
                        MailErrorBody = MailErrorBody + dtCount.Rows[i]["Invoice"].ToString() + " <br/> ";
                    }
                    return false;
                }
            }
            else return true;
        }

        /// <summary>
        /// Reports repeated voucher lines in dtBILL and returns false if any exist, using the same
        /// hashtable-and-count scheme as validateForUniqueInvoice.
        /// </summary>
        public bool validateForUniqueBILL(string filename)
        {
            // If the distinct count over vouchernumber and voucherdate equals the row count, no
            // pair repeats. The per-row scan is then skipped and the method returns true.
            DataTable dtDistinct = dtBILL.DefaultView.ToTable(true,
        new string[] { "vouchernumber", "voucherdate" });

            Hashtable hashInvoice = new Hashtable();

            DataTable dtCount = new DataTable();
            dtCount.Columns.Add("Invoice");
            dtCount.Columns.Add("Count", typeof(int));

            if (dtDistinct.Rows.Count != dtBILL.Rows.Count)
            {
                for (int i = 0; i < dtBILL.Rows.Count; i++)
                {
                    // The key takes the first two columns by position, and the count follows the
                    // same 2-then-increment rule as the sales check.
                    string invoiceKey = "\"" + dtBILL.Rows[i][0]?.ToString() + "\",\"" + dtBILL.Rows[i][1]?.ToString() + "\"";
                    if (hashInvoice.Contains(invoiceKey))
                    {
                        string searchStr = "Invoice = '" + invoiceKey.Replace("'", "''") + "'";
                        DataRow[] drs = dtCount.Select(searchStr);
                        if (drs.Length == 0)
                            dtCount.Rows.Add(invoiceKey, 2);
                        else
                            drs[0]["Count"] = Convert.ToInt32(drs[0]["Count"]) + 1;
                    }
                    else
                    {
                        hashInvoice.Add(invoiceKey, string.Empty);
                    }
                }
            }

            if (dtCount.Rows.Count == 0)
                return true;
            else
            {
                txtToDt.WriteToLogFile("BILL file validation ", "Duplicate Item Entry in Invoice in file " + filename, logFilePath, logFileName);
                MailErrorBody = MailErrorBody + distName + ": Duplicate Item Entry in Invoice :-  <br/> ";

                for (int i = 0; i < dtCount.Rows.Count; i++)
                {
                    txtToDt.WriteToLogFile(" ", dtCount.Rows[i]["Invoice"].ToString() + " - Count " + dtCount.Rows[i]["Count"].ToString(), logFilePath, logFileName);
                    MailErrorBody = MailErrorBody + dtCount.Rows[i]["Invoice"].ToString() + " <br/> ";
                }
                return false;
            }
        }

        /// <summary>
        /// Only a FILETYPE of "CSV", in any case, runs the real check. Any other value returns true
        /// with no checks. An exception in this wrapper is only logged, and the result stays true.
        /// </summary>
        public bool validateADPRFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                int totalWidth = 0;

                DataTable dtRaw = new DataTable();

                if (FILETYPE.ToUpper() == "CSV")
                {
                    flag = validateADPRFileCSV(folderpath, customer, filename, dtCommon, strFileType);
                }
            }
            catch (Exception e)
            {
                txtToDt.WriteToLogFile("validateADPRFile Error ", e.Message, logFilePath, logFileName);
            }

            return flag;
        }

        /// <summary>
        /// Checks an AD or PR master file against dtCommon, which holds one row per expected column
        /// with WIDTH, DATATYPE and REQUIRED. A fully valid table is stored in dtRETAILER for AD or
        /// dtPRODUCT for PR. Any exception is logged and makes the result false.
        /// </summary>
        public bool validateADPRFileCSV(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                int totalWidth = 0;

                // VERIFYINTEGER lists the indexes of INTEGER columns, each followed by a comma.
                // "0,3," splits into "0", "3" and "", and that trailing empty entry is why the
                // integer loop stops at Length - 1.
                VERIFYINTEGER = "";
                for (int j = 0; j < dtCommon.Rows.Count; j++)
                {
                    // int.Parse throws on a non-numeric WIDTH, which sends the method to the catch
                    // block, and the file fails.
                    totalWidth = totalWidth + int.Parse(dtCommon.Rows[j]["WIDTH"].ToString());
                    if (dtCommon.Rows[j]["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(j) + ",";
                }
                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');

                // The INI file is created for AD or PR before reading. Any other strFileType
                // creates none.
                if (strFileType == "AD")
                    txtToDt.iniFileCreationADCSV(folderpath, filename, FIELDSEPARATOR, logFilePath, logFileName);
                if (strFileType == "PR")
                    txtToDt.iniFileCreationPRCSV(folderpath, filename, FIELDSEPARATOR);
                DataTable dtRaw = new DataTable();
                string strEncoding = "", fileContent = "";
                // A StreamReader given an encoding still honours a byte order mark by default.
                // After ReadToEnd, CurrentEncoding shows a marked Unicode encoding, or otherwise
                // Encoding.Default. The text is read only for this check and then discarded.
                using (StreamReader sr = r = new StreamReader(folderpath + "/" + filename, Encoding.Default))
                {
                    fileContent = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    strEncoding = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                fileContent = "";
                // The delimiter must be set before ReadCSVToTable so that the parser splits on
                // COLUMNSEPARATOR.
                txtToDt.delimiter = COLUMNSEPARATOR;

                // Only a reported Windows-1252 is parsed. A file with a Unicode byte order mark,
                // or any file when Encoding.Default is another code page, gets a null dtRaw and
                // fails below.
                if (strEncoding == "Windows-1252")
                {
                    dtRaw = txtToDt.ReadCSVToTable(folderpath, filename, strFileType, DISTDATEFORMAT, logFilePath, logFileName);
                }
                else
                {
                    dtRaw = null;
                }

                if (dtRaw != null)
                {
                    // An empty table fails, but the remaining checks still run. Because flag is
                    // false, the table is not stored.
                    if (dtRaw.Rows.Count == 0)
                        flag = false;
                    // The file must have exactly one column per definition row in dtCommon.
                    if (dtRaw.Columns.Count == dtCommon.Rows.Count)
                    {
                        // Only when there are more than two rows, up to three leading rows with
                        // blank CODE and NAME are removed. Each pass tests the current first row,
                        // so removal stops at the first data row.
                        if (dtRaw.Rows.Count > 2)
                        {
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dtRaw.Rows.Count > 0)
                                    if ((dtRaw.Rows[0]["CODE"].ToString() == "" && dtRaw.Rows[0]["NAME"].ToString() == ""))
                                        dtRaw.Rows.Remove(dtRaw.Rows[0]);
                            }
                        }
                        if (dtRaw.Rows.Count > 0)
                        {
                            // Up to three trailing rows with a blank CODE are removed, whatever
                            // their NAME. Row numbers in later messages count from the first row
                            // left after this trimming.
                            for (int i = 0; i <= 2; i++)
                            {
                                if (dtRaw.Rows.Count > 0)
                                    if ((dtRaw.Rows[dtRaw.Rows.Count - 1]["CODE"].ToString() == ""))
                                        dtRaw.Rows.Remove(dtRaw.Rows[dtRaw.Rows.Count - 1]);
                            }
                        }

                        // The outer loop walks columns and the inner loop walks rows, so errors
                        // are found column by column. After flag turns false, each later column
                        // still checks its first row before the !flag break, so more messages
                        // about row 1 can follow.
                        for (int i = 0; i < dtCommon.Rows.Count; i++)
                        {
                            for (int j = 0; j < dtRaw.Rows.Count; j++)
                            {
                                bool flagToContinue = true;
                                String required = dtCommon.Rows[i]["REQUIRED"].ToString();
                                string strInv = dtRaw.Rows[j][i].ToString().Trim();
                                // A row with a blank CODE whose NAME is blank or equals
                                // test_string fails the file. This case goes to the log only, not
                                // to MailErrorBody.
                                if ((dtRaw.Rows[j]["CODE"].ToString() == "" && (dtRaw.Rows[j]["NAME"].ToString() == "" || dtRaw.Rows[j]["NAME"].ToString() == test_string)))
                                {
                                    flagToContinue = false;
                                    flag = false;
                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(j + 1), logFilePath, logFileName);
                                    break;
                                }

                                if (flagToContinue)
                                {
                                    // REQUIRED must be exactly "YES". Values made only of spaces
                                    // count as blank because of Trim.
                                    if (dtRaw.Rows[j][i].ToString().Trim() == "" && dtCommon.Rows[i]["REQUIRED"].ToString() == "YES")
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtRaw.Columns[i].ColumnName + " : row= " + Convert.ToString(j + 1), logFilePath, logFileName);
                                        MailErrorBody = MailErrorBody + distName + ": Required data in " + filename + " is blank at column=" + dtRaw.Columns[i].ColumnName + " : row= " + Convert.ToString(j + 1) + " <br/> ";

                                        flag = false;
                                        break;
                                    }

                                    // A column is checked as an integer only if its index is in
                                    // the list. Spaces are removed first, so "1 200" passes as
                                    // 1200, and an empty value passes. "12.5", "1,200" and values
                                    // beyond the int range fail int.TryParse, while a leading sign
                                    // is accepted.
                                    for (int k = 0; k < strArrVERIFYINTEGER.Length - 1; k++)
                                    {
                                        if (strArrVERIFYINTEGER[k] == i.ToString())
                                        {
                                            int intIsNumber = 0;
                                            string strFinalStock = dtRaw.Rows[j][i].ToString();
                                            if (strFinalStock.Contains(" "))
                                                strFinalStock = strFinalStock.Replace(" ", string.Empty);
                                            if (flagToContinue)
                                            {
                                                if (strFinalStock != "")
                                                {
                                                    if (!int.TryParse(strFinalStock, out intIsNumber))
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtRaw.Columns[i].ColumnName + " : row= " + Convert.ToString(j + 1), logFilePath, logFileName);
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtRaw.Columns[i].ColumnName + " : row= " + Convert.ToString(j + 1) + " <br/> ";
                                                        flag = false;
                                                        // This break leaves only the k loop. The !flag check
                                                        // below then ends the row loop.
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                                if (!flag)
                                {
                                    break;
                                }
                            }
                        }

                        // Duplicate codes are checked even after earlier failures, so they are
                        // reported as well. ReturnDuplicateRows names its column "Code", and
                        // reading "CODE" still works because DataTable column lookup falls back to
                        // a case-insensitive match.
                        DataTable dtDuplicate = ReturnDuplicateRows(dtRaw, "CODE");
                        if (dtDuplicate.Rows.Count > 0)
                        {
                            flag = false;

                            for (int i = 0; i < dtDuplicate.Rows.Count; i++)
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Duplicate code " + dtDuplicate.Rows[i]["CODE"].ToString() + " in " + filename + " - Count " + dtDuplicate.Rows[i]["Count"].ToString(), logFilePath, logFileName);
                                MailErrorBody = MailErrorBody + distName + ": Duplicate code " + dtDuplicate.Rows[i]["CODE"].ToString() + " in " + filename + " <br/> ";
                            }
                        }

                        // A file that fails leaves the previously stored dtRETAILER or dtPRODUCT
                        // unchanged.
                        if (flag)
                        {
                            if (strFileType == "AD")
                                dtRETAILER = dtRaw;
                            if (strFileType == "PR")
                                dtPRODUCT = dtRaw;
                        }
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid no. of Columns in " + filename + " ", logFilePath, logFileName);
                        MailErrorBody = MailErrorBody + distName + ": Invalid no. of Columns in " + filename + " <br/> ";
                        flag = false;
                    }
                }
                else
                {
                    // With Windows-1252 a null table means ReadCSVToTable returned null. Otherwise
                    // the encoding caused the rejection. Both cases only log and add nothing to
                    // MailErrorBody.
                    if (strEncoding == "Windows-1252")
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + " ", logFilePath, logFileName);
                        flag = false;
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + strEncoding, logFilePath, logFileName);
                        flag = false;
                    }
                }
            }
            catch (Exception e)
            {
                txtToDt.WriteToLogFile("validateADPRFileCSV Error ", e.Message, logFilePath, logFileName);
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Counts repeated values of colName without regard to case. "a1", "A1", "a1" yields one
        /// row with Code "A1" and Count 3, and blank or DBNull values are grouped together as "".
        /// On an exception it logs and returns the rows found so far.
        /// </summary>
        public DataTable ReturnDuplicateRows(DataTable dTable, string colName)
        {
            Hashtable hTable = new Hashtable();
            DataTable dtDuplicate = new DataTable();
            dtDuplicate.Columns.Add("Code");
            dtDuplicate.Columns.Add("Count", typeof(int));
            try
            {
                foreach (DataRow dtRow in dTable.Rows)
                {
                    if (hTable.Contains(dtRow[colName].ToString().ToUpper()))
                    {
                        string searchStr = "code = '" + dtRow[colName].ToString().ToUpper().Replace("'", "''") + "'";
                        DataRow[] drs = dtDuplicate.Select(searchStr);
                        if (drs.Length == 0)
                            dtDuplicate.Rows.Add(dtRow[colName].ToString().ToUpper(), 2);
                        else
                            drs[0]["Count"] = Convert.ToInt32(drs[0]["Count"]) + 1;
                    }
                    else
                        hTable.Add(dtRow[colName].ToString().ToUpper(), string.Empty);
                }
            }
            catch (Exception e)
            {
                txtToDt.WriteToLogFile("Error in ReturnDuplicateRow ", e.Message, logFilePath, logFileName);
            }
            return dtDuplicate;
        }

        /// <summary>
        /// Checks a sales-type file and, when the cut-off check is on, fixes its date period. It
        /// returns the CSV check result, or false when a step throws. returnPeriodFlag,
        /// isFileForDiff and isFileForOld carry the period outcome.
        /// </summary>
        public bool validateINOTDNFile(string folderpath, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            try
            {
                // An unparsable FINYEARMONTH throws here, and the catch fails the file before any
                // CSV check runs.
                DateTime dtFinYear = DateTime.Parse(FINYEARMONTH);
                int totalWidth = 0;

                DataTable dtRaw = new DataTable();
                if (FILETYPE.ToUpper() == "CSV")
                {
                    flag = validateINOTDNFileCSV(folderpath, sales, filename, dtCommon, strFileType);
                }
                // The period steps run only when the cut-off option is on and the CSV check
                // passed. Exceptions in them, such as a bad voucherdate or cut-off date, still
                // make the result false.
                if (flagApplyCutOffDateDiff)
                {
                    if (flag)
                    {
                        if (dtSALES != null)
                        {
                            DataTable dtFinalSales =new DataTable();
                            // This assignment makes dtFinalSales refer to the dtSALES table
                            // itself. The column added and the values rewritten below therefore
                            // change dtSALES.
                            dtFinalSales = dtSALES;
                            if (dtFinalSales.Rows.Count > 0)
                            {
                                // DateStr is typed DateTime so that MIN and MAX below compare
                                // dates in order, not as text.
                                dtFinalSales.Columns.Add("DateStr", typeof(System.DateTime));
                                foreach (DataRow dr in dtFinalSales.Rows)
                                {
                                    DateTime Docdt = default(DateTime);
                                    // ParseExact throws when a voucherdate does not match
                                    // DISTDATEFORMAT. The catch below logs it and fails the file.
                                    Docdt = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
                                    dr["DateStr"] = Docdt;
                                    // Apostrophes in vendorcode become two backticks, and the
                                    // change stays in dtSALES.
                                    if (dr["vendorcode"].ToString().Contains("'"))
                                    {
                                        dr["vendorcode"] = dr["vendorcode"].ToString().Replace("'", "``");
                                    }
                                    DateTime voucherDate;
                                    // DateStr was already taken from the original text above.
                                    // Voucherdate and chalandate are now rewritten into
                                    // strCommonDateFormat when they parse with strDistDateFormat.
                                    // Values that do not parse are left as they are.
                                    if (DateTime.TryParseExact(dr["Voucherdate"].ToString(), strDistDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out voucherDate))
                                    {
                                        dr["Voucherdate"] = voucherDate.ToString(strCommonDateFormat);
                                    }
                                    DateTime chalandate;
                                    if (DateTime.TryParseExact(dr["chalandate"].ToString(), strDistDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out chalandate))
                                    {
                                        dr["chalandate"] = chalandate.ToString(strCommonDateFormat);
                                    }
                                }
                            }

                            string prevDate = "";
                            string nextDate = "";
                            if (dtFinalSales.Rows.Count > 0)
                            {
                                // MIN and MAX of DateStr give the first and last voucher dates.
                                // Passing them through strCommonDateFormat keeps only the parts
                                // that format writes. Removing DateStr afterwards leaves dtSALES
                                // with its original columns.
                                DateTime dt = Convert.ToDateTime(dtFinalSales.Compute("MIN(DateStr)", "").ToString());
                                prevDate = dt.ToString(strCommonDateFormat);
                                dt = Convert.ToDateTime(dtFinalSales.Compute("MAX(DateStr)", "").ToString());
                                nextDate = dt.ToString(strCommonDateFormat);

                                dtFinalSales.Columns.Remove("DateStr");
                            }

                            DateTime pDt = new DateTime();
                            DateTime nDt = new DateTime();

                            if (prevDate != "")
                            {
                                pDt = DateTime.ParseExact(prevDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);

                            }
                            if (nextDate != "")
                            {
                                nDt = DateTime.ParseExact(nextDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);

                                // With POSTDATECHECK "YES", a future last date is kept. Otherwise
                                // a last date of today or later is clamped to today: a latest
                                // voucher on day 15 with today on day 10 gives nDt as today.
                                if (POSTDATECHECK.ToUpper().Equals("YES"))
                                {
                                    nDt = DateTime.ParseExact(nextDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    if (nDt >= DateTime.Today.Date)
                                    {
                                        nDt = DateTime.ParseExact(DateTime.Today.Date.ToString(strCommonDateFormat), strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                            }

                            // An empty bound becomes DateTime.MinValue, and the MinValue tests
                            // below then turn the widening off.
                            if (!String.IsNullOrEmpty(txtToDt.strFileFromDate))
                                FileStartDate = DateTime.ParseExact(txtToDt.strFileFromDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                            else
                                FileStartDate = DateTime.MinValue;

                            if (!String.IsNullOrEmpty(txtToDt.strFileToDate))
                                FileToDate = DateTime.ParseExact(txtToDt.strFileToDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                            else
                                FileToDate = DateTime.MinValue;


                            // These month-year strings are unpadded, for example "3-" followed by
                            // the year. Both are built the same way, so they are equal only for
                            // the same month and year.
                            string FileStartDateMonth = FileStartDate.Month + "-" + FileStartDate.Year;
                            string FileMonthYear = pDt.Month + "-" + pDt.Year;

                            // When both file bounds are set and the start bound falls in the month
                            // of the earliest voucher, the range widens: pDt takes the earlier
                            // date and nDt the later.
                            if (FileStartDate > DateTime.MinValue && FileToDate > DateTime.MinValue)
                            {
                                if (FileStartDateMonth.Equals(FileMonthYear))
                                {
                                    if (FileStartDate < pDt)
                                        pDt = FileStartDate;
                                    if (FileToDate > nDt)
                                        nDt = FileToDate;
                                }
                            }
                            // This method only ever sets returnPeriodFlag to false and
                            // isFileForDiff or isFileForOld to true. It never changes its own
                            // return value.
                            if (prevDate != "" && nextDate != "")
                            {
                                if (isDiffImportDist)
                                {
                                    if (strDiffCutOffDate != "")
                                    {
                                        DateTime dtCutOffDate = DateTime.Parse(strDiffCutOffDate);
                                        // Take pDt as day 1 and nDt as day 20 of a month. A
                                        // cut-off on day 10, or on day 20 itself, lies inside the
                                        // range, so the file is flagged for differential import.
                                        if (dtCutOffDate.Date > pDt.Date && dtCutOffDate.Date <= nDt.Date)
                                        {
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend ", logFilePath, logFileName);
                                            MailErrorBody = MailErrorBody + distName + "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend  <br/> ";

                                            returnPeriodFlag = false;
                                            isFileForDiff = true;
                                        }
                                        // In the same example, a cut-off on day 21, the day right
                                        // after nDt, sets isFileForDiff, and a cut-off on day 25
                                        // sets isFileForOld. A cut-off on or before pDt sets no
                                        // flag.
                                        if (dtCutOffDate.Date > nDt.Date)
                                        {
                                            if (nDt.AddDays(1).Date == dtCutOffDate.Date)
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend ", logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend  <br/> ";

                                                returnPeriodFlag = false;
                                                isFileForDiff = true;
                                            }
                                            else
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend ", logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + "File is not valid for differential import, as data is invalid as per DiffCutOffDate " + dtCutOffDate.ToString("dd/MMM/yyyy") + ", Import from frontend  <br/> ";

                                                returnPeriodFlag = false;
                                                isFileForOld = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An empty strDiffCutOffDate flags the file for
                                        // differential import without any date comparison.
                                        returnPeriodFlag = false;
                                        isFileForDiff = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When dtSALES is null, the file is flagged for differential import in
                            // the same way.
                            returnPeriodFlag = false;
                            isFileForDiff = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                txtToDt.WriteToLogFile("validateINDNOTFile Error ", e.Message, logFilePath, logFileName);
                flag = false;
            }
            finally
            {
                // OnApplicationExit runs on every exit from this method, after success, failure or
                // the catch.
                OnApplicationExit(null, null);
            }

            return flag;
        }
    }
}
