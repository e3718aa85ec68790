/*
 * Splits a distributor's data file into output files in the verified folder, naming each file by
 * the MD5 hash of its content, and zips files that share a prefix. splitFileDaywiseNewNaming
 * handles CSV input. It has txtToDt prepare the settings for the selection type, picks an ANSI or
 * Unicode reader from the detected encoding, and rewrites dates to a common layout. It then writes
 * one file per day for IN, DN, OT, RT and CP, or one file dated today for other types; an empty
 * table instead moves the blank source file aside. splitFileMonthwise writes fixed-width monthly
 * files across a twelve-month period. Both split methods share the class fields: settings strings,
 * the shared streamWriter, MailErrorBody, the portal flag that suppresses their file writes, and
 * the list of pending paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

using System.Text;


using System.Net.Mail;
using Ionic.Zip;
using System.Linq.Expressions;
using System.Runtime.InteropServices;

using CallaTo;
namespace FileInspectionLibrary
{
    public partial class MainForm
    {

        string strDistId = "";
        string strMissingFolders = "";
        string strMissingSettings = "";

        /// <summary>
        /// Writer shared by both split methods for the output file in progress; the day-wise
        /// finally block closes whatever it last pointed at, and closing an already closed
        /// StreamWriter has no further effect.
        /// </summary>
        StreamWriter streamWriter;
        /// <summary>
        /// Reader used for encoding detection; the day-wise split assigns it inside a using block,
        /// so after that block it refers to a disposed reader.
        /// </summary>
        StreamReader r;
        /// <summary>
        /// Encoding the reader settled on after reading, which reflects a byte order mark when one
        /// is present.
        /// </summary>
        Encoding _Detected;

        private TripleDES tdes = new TripleDESCryptoServiceProvider();
        private EncryptDecryptSettings encryptDecryptSettings = new EncryptDecryptSettings();
        /// <summary>
        /// Setting strings, all starting empty; the split and zip code reads FILETYPE,
        /// FIELDSEPARATOR, COLUMNSEPARATOR, FILEEXTENSION, DISTDATEFORMAT, VERIFIEDFOLDERPATH,
        /// POSTDATECHECK, FINYEARMONTH and COMPANYALIAS, so those must hold values before the split
        /// methods run.
        /// </summary>
        string IMPORTAT = "";
        string COMPANYALIAS = "";
        string DIST_ERPCODE = "";
        string DIST_ID = "";
        string CUSTOMER = "";
        string FOLDERPATH = "";
        string NONFWHCPATH = "";
        string IFIToolEXEPath = "";
        string ImportPath = "";
        string ReceivePath = "";
        string InspectedFilePath = "";
        string PeriodRejectedDiffPath = "";
        string PeriodRejectedOldPath = "";
        string RejectedFilePath = "";
        string ReceiveFinalPath = "";
        /// <summary>
        /// Written on both sides of every value in a delimited output line, e.g. a double quote
        /// turns value A into "A".
        /// </summary>
        string COLUMNSEPARATOR = "";
        /// <summary>
        /// Written after every value; the copy after the last value is then cut by removing exactly
        /// one character, so a one-character separator leaves no trailing separator.
        /// </summary>
        string FIELDSEPARATOR = "";
        string strMonitoringExePath = "";
        string SAPLMAILERPATH = "";
        string ITEM = "";
        string PURCHASE = "";
        string SALES = "";
        string OTHERTRNS = "";
        string DATEFORMATVERIFY = "";
        string DATEVERIFY = "";
        /// <summary>
        /// Start of the twelve-month period for the monthly split, read with DateTime.Parse and
        /// therefore in the current culture's date layout.
        /// </summary>
        string FINYEARMONTH = "";
        private string WHOLEFILEFOLDERPATH = "";
        private string TemplateImportPath = "";
        private string POSTFIXTIMESTAMP = "";
        private string InactiveDistributorPath = "";
        private string strBACKUPTXTPATH = "";
        string VERIFYNUMERIC = "";
        string FILENAMING = "";
        string TOTALFILES = "";
        string VERIFYINTEGER = "";
        string SPLITFILEPERIOD = "";
        string FILETYPE = "";
        string FILEEXTENSION = "";
        /// <summary>
        /// Layout used to parse voucherdate into the temporary DateStr column and to filter rows in
        /// the monthly split; a day-wise row that fails ParseExact aborts that whole split through
        /// the catch.
        /// </summary>
        string DISTDATEFORMAT = "";
        string VERIFYDECIMAL = "";
        /// <summary>
        /// Output folder for split files; created on demand unless IsFileCheckFromPortal is set.
        /// </summary>
        string VERIFIEDFOLDERPATH = "";
        string CHECKFILESEQUENCE = "";
        string CHECKFILESEQUENCEDIST = "";
        string DATEPERIOD = "";
        /// <summary>
        /// Accumulates error lines, each naming the distributor and ERP code and ending in
        /// &lt;br/&gt;; the methods here only append to it.
        /// </summary>
        string MailErrorBody = "";
        string SENDMAILFLAG = "";
        string CHECKBYPRODUCT = "";
        string YEAREXTENSION = "";
        string SMTPSERVER = "";
        string SMTPSERVERPORT = "";
        string SMTPUSERID = "";
        string SMTPPWD = "";
        string TOEMAILID = "";
        string DUPLICATEVOUCHERCHECK = "";
        /// <summary>
        /// Compared case-insensitively with YES; any other value, including empty, caps the last
        /// day of a day-wise split at today.
        /// </summary>
        string POSTDATECHECK = "";

        private bool flagAD = false;
        private bool flagPR = false;
        private bool flagDN = false;
        private bool flagIN = false;
        private bool flagOT = false;
        private bool flagBL = false;
        private bool flagOS = false;
        private bool flagCL = false;
        private bool flagINReturn = false;

        private bool flag = false;

        private bool DataflagIN = false;
        private bool DataFlagOT = false;
        private bool flagAllFiles = true;
        private bool flagCOMDN = false;

        bool flagAllFoldersExist = true;
        bool flagAllSettings = true;
        private bool flagApplyCutOffDateDiff = false;

        /// <summary>
        /// Helper whose preparation and read calls must run before its strFileFromDate,
        /// strFileToDate and blank-file date values are read.
        /// </summary>
        TextToDataTable txtToDt = new TextToDataTable();
        DataTable dtXML = new DataTable();
        DataTable dtDistXML = new DataTable();
        DataSet dsXML = new DataSet();
        DataSet dsDistXML = new DataSet();
        string ConString = "";
        string test_string = "\x1b" + "W";
        bool firstSplitImport = false;
        string ClientAlias = "";
        int noOfFiles = 0;
        private bool IsApprovalRequired;
        private bool IsDifferentialImport;
        private bool IsPostDatedData;
        private bool IsTemplateImporting;
        bool InactiveDistributors;
        private bool IsAlertSystem;
        private bool IsCreateZipForMailData;
        private bool IsCustomerLinkWithoutLocation;
        private string emailIdFromSettings = "";
        private string distName = "";
        private string strCMP_PRIMARYFILE = "";
        private string CALLREJECTEDFILEMAILPROC = "";
        private string strIMPORTINGPROCESS = "";

        private int intADUNKLimit = 25;
        private int intPRUNKLimit = 25;


        string workingDirectory = "";
        string settingsFilePath = "";
        string distFilePath = "";
        string strServerdateFormat = "";
        /// <summary>
        /// Layout used to rewrite voucherdate and chalandate into strCommonDateFormat; rows reach
        /// the day files only when their voucherdate also parses under this layout, since the
        /// per-day filter compares against the rewritten text.
        /// </summary>
        string strDistDateFormat = "";
        /// <summary>
        /// Non-empty means a blank source file is copied to MovedBlankFiles; empty sends it to
        /// PeriodRejectedDiffPath.
        /// </summary>
        string strDiffCutOffDate = "";

        /// <summary>
        /// Common date text with invariant English month abbreviations, e.g. day 5 of March becomes
        /// 05/Mar/ followed by the four-digit year; day-wise filtering and file date ranges both
        /// use it.
        /// </summary>
        string strCommonDateFormat = "dd/MMM/yyyy";
        bool returnPeriodFlag = true;

        bool isDiffImportDist;
        bool isFileForDiff;
        bool isFileForOld;
        bool isNonFWHCImportStart;
        bool isDuplicateFile;

        private string strNotificationMessage = string.Empty;
        string MovedReceiveIncompleteSets = string.Empty;
        string MovedClosingStockFiles = string.Empty;
        string MovedOtherFiles = string.Empty;
        string MailUploadedData = string.Empty;
        /// <summary>
        /// Destination folder for blank source files when a cut-off date is set.
        /// </summary>
        string MovedBlankFiles = string.Empty;

        /// <summary>
        /// When true, both split methods still read and check data and log or mail problems, but
        /// create no folders or output files and move no source files.
        /// </summary>
        private bool IsFileCheckFromPortal = false;
        string strIFIToolEXEPath = string.Empty;
        /// <summary>
        /// Read once at type initialisation; if the ClientName key is absent the indexer returns
        /// null and ToString throws, so the class cannot be initialised.
        /// </summary>
        static string strClientName = ConfigurationManager.AppSettings["ClientName"].ToString();
        string strFileFromPortal = string.Empty;

        string logFilePath = string.Empty;
        string logFileName = string.Empty;
        /// <summary>
        /// Date range announced by the source file; the default value equals DateTime.MinValue and
        /// means no range was given.
        /// </summary>
        private DateTime FileStartDate = new DateTime();
        private DateTime FileToDate = new DateTime();

        private DataTable dtProcMonitoringdetails = new DataTable();
        string strProcessMonitoringCSVPath = "";

        /// <summary>
        /// Name fixed from the date at the moment the instance is built, so a long-running instance
        /// keeps the same log name across midnight.
        /// </summary>
        string logFile = "\\InspectionLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
        string strSQLiteConn = string.Empty;

        /// <summary>
        /// Evaluated at construction; a missing ConnectionString entry makes this throw before the
        /// form exists.
        /// </summary>
        string sqlConString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString.ToString();

        GenericLogger genericLogger = new GenericLogger(strClientName, "FileInspection", 37);

        IFICommonClass ifiCommonClass = new IFICommonClass();
        #region Split Files day wise using new file naming convention 

        /// <summary>
        /// Splits one CSV source file into output files in VERIFIEDFOLDERPATH; when FILETYPE is not
        /// CSV in any case, nothing happens. selection picks both the settings prepared by txtToDt
        /// and the branch: IN, DN, OT, RT and CP get one file per day, anything else gets a single
        /// file stamped with today's date. dtCommon supplies only its row count, which is the
        /// number of leading columns written per line. Any exception is logged and swallowed, so
        /// callers see no failure.
        /// </summary>
        private void splitFileDaywiseNewNaming(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon, string selection)
        {
            try
            {
                if (FILETYPE.ToUpper() == "CSV")
                {
                    FileStream stream; string newdata; string newdata1; string newdata2;

                    newdata = ""; newdata1 = ""; newdata2 = "";
                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", " called ", logFilePath, logFileName);
                    // Prepares the txtToDt configuration for the selected type; IN and OT share
                    // one preparation, and an unlisted code prepares nothing before the read.
                    if (selection == "AD")
                        txtToDt.iniFileCreationADCSV(FOLDERPATH, filename, FIELDSEPARATOR, logFilePath, logFileName);
                    if (selection == "PR")
                        txtToDt.iniFileCreationPRCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "IN" || selection == "OT")
                        txtToDt.iniFileCreationINCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "DN")
                        txtToDt.iniFileCreationDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "OS")
                        txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "CL")
                        txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "RT")
                        txtToDt.iniFileCreationRTCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    if (selection == "CP")
                        txtToDt.iniFileCreationCOMDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                    DataTable dt = new DataTable();
                    string Encodetype = "";
                    string strFile = ""; // reading whole file
                    // Read only to learn the encoding: StreamReader with Encoding.Default detects
                    // byte order marks, so CurrentEncoding after ReadToEnd reports UTF-8 or UTF-16
                    // for marked files and the default code page otherwise. The content itself is
                    // discarded.
                    using (r = new StreamReader(FOLDERPATH + "/" + filename, Encoding.Default))
                    {
                        strFile = r.ReadToEnd();
                        _Detected = r.CurrentEncoding;
                        Encodetype = _Detected.WebName;

                    }
                    // These act on the reader that the using block has already disposed and have
                    // no further effect.
                    r.Close();
                    r.Dispose();
                    strFile = "";
                    // WebName of the ANSI default is "Windows-1252" (capital W) on .NET Framework
                    // and on Mono under a Latin-1 locale. Any other encoding takes the Unicode
                    // reader.
                    if (Encodetype == "Windows-1252")
                    {

                        dt = txtToDt.ReadCSVToTable(FOLDERPATH, filename, selection, DISTDATEFORMAT, logFilePath, logFileName);
                    }
                    else
                    {
                        dt = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, selection, DISTDATEFORMAT, logFilePath, logFileName);
                    }


                    var datestr = "";
                    var datestrend = "";
                    DateTime dateinsert;
                    DateTime dateinsertend;
                    string strFileRangeMonthYear;
                    string strFileDataMonthYear;

                    // Transaction types, split by voucher date.
                    if (selection == "IN" || selection == "DN" || selection == "OT" || selection == "RT" ||
                        selection == "CP")
                    {
                        // Keeps the name up to the first dot, e.g. IN_12.txt becomes IN_12; a name
                        // without a dot makes Substring throw, which the catch logs.
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            if (!IsFileCheckFromPortal)
                            {
                                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                            }
                        }

                        if (dt.Rows.Count > 0)
                        {

                            // Temporary typed copy of voucherdate so that MIN and MAX in Compute
                            // compare dates rather than text; it is removed again before output so
                            // the written columns are unchanged.
                            dt.Columns.Add("DateStr", typeof(System.DateTime));
                            foreach (DataRow dr in dt.Rows)
                            {
                                DateTime dtVoucherDate = new DateTime();
                                dtVoucherDate = DateTime.ParseExact(dr["voucherdate"].ToString(), DISTDATEFORMAT,
                                    System.Globalization.CultureInfo.InvariantCulture);

                                dr["DateStr"] = dtVoucherDate;
                                #region Replacing ' in vendorcode to ``

                                // Each apostrophe in vendorcode becomes two backticks, e.g. A'B
                                // becomes A``B, and that text is what gets written.
                                if (dr["vendorcode"].ToString().Contains("'"))
                                {
                                    dr["vendorcode"] = dr["vendorcode"].ToString().Replace("'", "``");

                                }

                                #endregion
                                #region Converting the distributor Date format to common date format
                                DateTime outputDate;

                                // Rows whose dates do not parse under strDistDateFormat keep their
                                // original text.
                                if (DateTime.TryParseExact(dr["Voucherdate"].ToString(), strDistDateFormat, CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out outputDate))
                                {
                                    dr["Voucherdate"] = outputDate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                }

                                // chalandate is rewritten the same way but plays no part in
                                // choosing the day.
                                if (DateTime.TryParseExact(dr["chalandate"].ToString(), strDistDateFormat, CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out outputDate))
                                {
                                    dr["chalandate"] = outputDate.ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                                }
                                #endregion
                            }

                            // Earliest and latest voucher dates in the common layout, parsed back
                            // below; every row has DateStr set by this point, so Compute returns a
                            // value.
                            datestr =
                                Convert.ToDateTime(dt.Compute("MIN(DateStr)", "").ToString())
                                    .ToString(strCommonDateFormat, CultureInfo.InvariantCulture);
                            datestrend =
                                Convert.ToDateTime(dt.Compute("MAX(DateStr)", "").ToString())
                                    .ToString(strCommonDateFormat, CultureInfo.InvariantCulture);

                            dt.Columns.Remove("DateStr");

                            dateinsert = new DateTime();
                            dateinsertend = new DateTime();

                            if (datestr != "")
                            {
                                dateinsert = DateTime.ParseExact(datestr, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            if (datestrend != "")
                            {
                                dateinsertend = DateTime.ParseExact(datestrend, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);

                                // With YES the last date stays as found, so days after today get
                                // files; otherwise a last date of today or later is capped at
                                // today, and rows dated after today are written nowhere.
                                if (POSTDATECHECK.ToUpper().Equals("YES"))
                                {
                                    dateinsertend = DateTime.ParseExact(datestrend, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    if (dateinsertend >= DateTime.Today.Date)
                                    {
                                        dateinsertend = DateTime.ParseExact(DateTime.Today.Date.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture),
                                            strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                            }


                            // File range from txtToDt, expected in the common layout; an
                            // unparsable value throws into the catch.
                            if (!String.IsNullOrEmpty(txtToDt.strFileFromDate))
                                FileStartDate = DateTime.ParseExact(txtToDt.strFileFromDate, strCommonDateFormat,
                                    System.Globalization.CultureInfo.InvariantCulture);
                            else
                                FileStartDate = new DateTime();

                            if (!String.IsNullOrEmpty(txtToDt.strFileToDate))
                                FileToDate = DateTime.ParseExact(txtToDt.strFileToDate, strCommonDateFormat,
                                    System.Globalization.CultureInfo.InvariantCulture);
                            else
                                FileToDate = new DateTime();

                            // Month-year keys without padding, e.g. month 3 gives 3- followed by
                            // the year; range and data are compared by the month of their start
                            // dates only.
                            strFileRangeMonthYear = FileStartDate.Month.ToString() + "-" + FileStartDate.Year.ToString();
                            strFileDataMonthYear = dateinsert.Month.ToString() + "-" + dateinsert.Year.ToString();

                            // When both range ends are known and the range starts in the data's
                            // first month, the split widens to cover the whole range, so days with
                            // no rows still get empty files; on a mismatch the problem is logged
                            // and mailed, and the data's own span is used.
                            if (FileStartDate > DateTime.MinValue && FileToDate > DateTime.MinValue)
                            {
                                if (strFileRangeMonthYear == strFileDataMonthYear)
                                {
                                    if (FileStartDate < dateinsert)
                                        dateinsert = FileStartDate;
                                    if (FileToDate > dateinsertend)
                                        dateinsertend = FileToDate;
                                }
                                else
                                {
                                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", "FileRangeMonthYear = '" + strFileRangeMonthYear + "' and FileDataMonthYear= '" + strFileDataMonthYear + "' of MinDate mismatched", logFilePath, logFileName);

                                    MailErrorBody += distName + " : " + DIST_ERPCODE + " FileRangeMonthYear = '" + strFileRangeMonthYear + "' and FileDataMonthYear= '" + strFileDataMonthYear
                                        + "' of MinDate mismatched <br/> ";
                                }
                            }

                            if (!IsFileCheckFromPortal) 
                            {
                                // One output file per calendar day from first to last date
                                // inclusive, e.g. first day 3 and last day 7 of a month give five
                                // files.
                                foreach (DateTime day in EachDay(dateinsert, dateinsertend))
                                {
                                    DirectoryInfo d = new DirectoryInfo(VERIFIEDFOLDERPATH);
                                    // int.Parse drops leading zeros from DIST_ID, e.g. 007 gives
                                    // 7, and throws for non-numeric text. Only the first existing
                                    // hashed file for the day is deleted, and the new unhashed
                                    // name is created either way.
                                    FileInfo[] Files = d.GetFiles(selection + "_" + int.Parse(DIST_ID) + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION);

                                    if (Files.Length == 0)
                                    {
                                        stream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                    }
                                    else
                                    {
                                        File.Delete(VERIFIEDFOLDERPATH + "\\" + Files[0].Name);
                                        stream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                    }

                                    streamWriter = new StreamWriter(stream);
                                    // Matches the rewritten voucherdate text exactly, so rows
                                    // whose date was not rewritten are left out; the fixed sort
                                    // order makes the same data yield the same content and hash.
                                    DataRow[] rows = dt.Select(" voucherdate = '" +
                                                               day.Date.ToString(strCommonDateFormat, CultureInfo.InvariantCulture)
                                                               + "'"
                                        , "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                    foreach (DataRow dr in rows)
                                    {
                                        // Writes the first dtCommon.Rows.Count columns, each
                                        // wrapped in COLUMNSEPARATOR and followed by
                                        // FIELDSEPARATOR, e.g. values A and B with quote and comma
                                        // give "A","B", before the last character is cut.
                                        for (int counter = 0; counter < dtCommon.Rows.Count; counter++)
                                        {
                                            newdata = newdata + COLUMNSEPARATOR + dr[counter].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                        }
                                        newdata = newdata.Substring(0, newdata.Length - 1);
                                        streamWriter.WriteLine(newdata);
                                        // Lines are joined without line breaks for hashing, so the
                                        // hash covers values and separators only.
                                        newdata2 += newdata;
                                        newdata = "";
                                    }

                                    streamWriter.Close();
                                    stream.Close();
                                    // The day file is closed before the rename; the final name
                                    // carries the 32-character lowercase hex MD5, and a day with
                                    // no rows still gets a file hashed from empty input.
                                    newdata1 = getMd5Hash(newdata2);
                                    string newloc = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) +
                                                    "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;

                                    File.Move(newloc, VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) +
                                                      "_" + day.Date.ToString("yyyyMMdd") + "_" + newdata1 + "." +
                                                      FILEEXTENSION);
                                    newdata2 = "";
                                }
                            }
                        }
                        else
                        {
                            // No rows: unless this distributor's ERP code equals
                            // strCMP_PRIMARYFILE, a blank file that declares a date range is
                            // reported and moved out of the source folder.
                            if (DIST_ERPCODE != strCMP_PRIMARYFILE)
                            {
                                string fileFromDate = txtToDt.GetBlankFileFromDate();
                                string fileToDate = txtToDt.GetBlankFileToDate();

                                if (fileFromDate != "" && fileToDate != "")
                                {
                                    txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", "Blank File with DATERANGE '" + fileFromDate + "' To '" + fileToDate + "' in " + filename + ".txt ", logFilePath, logFileName);

                                    MailErrorBody += " " + distName + ": " + DIST_ERPCODE + " Blank File with DATERANGE '" + fileFromDate +
                                                         "' To '" + fileToDate + "' in " + filename + ".txt <br/> ";


                                    // Uses the .txt extension regardless of FILEEXTENSION; the
                                    // copy overwrites any file of the same name, and the source is
                                    // deleted only after the copy succeeds.
                                    if (System.IO.File.Exists(FOLDERPATH + "\\" + filename + ".txt"))
                                    {
                                        if (!IsFileCheckFromPortal)
                                        {
                                            if (strDiffCutOffDate != "")
                                            {
                                                System.IO.File.Copy(FOLDERPATH + "\\" + filename + ".txt",
                                               MovedBlankFiles + "\\" + filename + ".txt", true);
                                            }
                                            else
                                            {
                                                System.IO.File.Copy(FOLDERPATH + "\\" + filename + ".txt",
                                                 PeriodRejectedDiffPath + "\\" + filename + ".txt", true);
                                            }

                                            System.IO.File.Delete(FOLDERPATH + "\\" + filename + ".txt");
                                            // list must be non-null here; if it is null, the
                                            // exception reaches the catch after the source file
                                            // has already been deleted.
                                            list.Remove(FOLDERPATH + "\\" + filename + ".txt");
                                        }
                                    }
                                }

                            }

                        }
                    }
                    else
                    {
                        // Non-transaction types: one file for the whole table, dated today rather
                        // than by its data.
                        filename = filename.Substring(0, filename.IndexOf('.'));
                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            if (!IsFileCheckFromPortal)
                            {
                                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                            }
                        }

                        if (dt.Rows.Count > 0)
                        {
                            DirectoryInfo d = new DirectoryInfo(VERIFIEDFOLDERPATH);
                            // Looks for any earlier output of this type and distributor regardless
                            // of date; in portal mode the folder is not created, and if it is
                            // missing this lookup throws into the catch.
                            FileInfo[] Files = d.GetFiles(selection + "_" + int.Parse(DIST_ID) + "_*." + FILEEXTENSION);

                            if (!IsFileCheckFromPortal)
                            {
                                if (Files.Length == 0)
                                {
                                    stream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + Files[0].Name);
                                    stream = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }

                                streamWriter = new StreamWriter(stream);

                                // Rows are written in table order, without sorting.
                                foreach (DataRow dr in dt.Rows)
                                {
                                    for (int counter = 0; counter < dtCommon.Rows.Count; counter++)
                                    {
                                        newdata = newdata + COLUMNSEPARATOR + dr[counter].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    newdata = newdata.Substring(0, newdata.Length - 1);
                                    streamWriter.WriteLine(newdata);
                                    newdata2 += newdata;
                                    newdata = "";
                                }

                                streamWriter.Close();
                                stream.Close();
                                newdata1 = getMd5Hash(newdata2);

                                string newloc = VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION;

                                File.Move(newloc, VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID) + "_" + DateTime.Today.Date.ToString("yyyyMMdd") + "_" + newdata1 + "." + FILEEXTENSION);
                            }

                            newdata2 = "";
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace or the file name.
                txtToDt.WriteToLogFile("splitFileDaywiseNewNaming ", e.Message, logFilePath, logFileName);
            }
            finally
            {
                // This runs whether the split succeeds or fails, and closes a day file left open
                // by a failed write.
                if (streamWriter != null)
                    streamWriter.Close();
                OnApplicationExit(null, null);
            }
        }

        /// <summary>
        /// Returns the MD5 of input, encoded with Encoding.Default, as lowercase hex with two
        /// characters per byte, e.g. byte 10 gives 0a, for 32 characters in all. Encoding.Default
        /// follows the machine's code page, so the same text can produce different hashes on
        /// machines with different defaults.
        /// </summary>
        private static string getMd5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();
            byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }
        #endregion

        #region Split Files MonthWise

        /// <summary>
        /// Writes fixed-width monthly files for the twelve-month period starting at FINYEARMONTH.
        /// Unlike the day-wise split it has no catch, so parse and file errors reach the caller; in
        /// portal mode it reads the data but writes nothing.
        /// </summary>
        private void splitFileMonthwise(string FOLDERPATH, string filename, string DIST_ID, DataTable dtCommon,
            string selection)
        {
            FileStream stream;
            string newdata = "";
            string newdata1 = "";
            string newdata2 = "";

            txtToDt.WriteToLogFile("splitFileDaywise ", " called ", logFilePath, logFileName);

            DataTable dt = new DataTable();
            dt = txtToDt.returnTable(FOLDERPATH, filename, DIST_ID, selection, DISTDATEFORMAT, logFilePath, logFileName);
            DateTime finyear;
            finyear = new DateTime();
            // For a start on the first of a month, the end is the last day of the twelfth month,
            // so the loop below runs twelve times.
            finyear = DateTime.Parse(FINYEARMONTH);
            DateTime finyearend;
            finyearend = new DateTime();
            finyearend = finyear.AddMonths(12).AddDays(-1);


            filename = filename.Substring(0, filename.IndexOf('.'));
            if (!Directory.Exists(VERIFIEDFOLDERPATH))
            {
                if (!IsFileCheckFromPortal)
                {
                    Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                }
            }
            if (!IsFileCheckFromPortal)
            {
                // dayupto is one day before the same day next month: for a start on the 1st it is
                // the month's last day, while a start on the 15th gives periods ending on the
                // 14th.
                for (DateTime day = finyear; day < finyearend; day = day.AddMonths(1))
                {
                    DateTime dayupto;
                    dayupto = new DateTime();
                    dayupto = day.AddMonths(1).AddDays(-1);

                    // Deleting first and then recreating leaves the same empty file that
                    // File.Create would give on its own.
                    if (!File.Exists(VERIFIEDFOLDERPATH + "\\" + filename + "_" + dayupto.Date.ToString("dd-MM-yyyy") +
                                     ".txt"))
                    {
                        stream = File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" +
                                             dayupto.Date.ToString("dd-MM-yyyy") + ".txt");
                    }
                    else
                    {
                        File.Delete(VERIFIEDFOLDERPATH + "\\" + filename + "_" + dayupto.Date.ToString("dd-MM-yyyy") +
                                    ".txt");
                        stream = File.Create(VERIFIEDFOLDERPATH + "\\" + filename + "_" +
                                             dayupto.Date.ToString("dd-MM-yyyy") + ".txt");
                    }

                    streamWriter = new StreamWriter(stream);
                    // Select with an empty filter returns every row sorted by voucherdate as text;
                    // FindAll keeps the rows whose voucherdate parses under DISTDATEFORMAT and
                    // lies between day and dayupto inclusive, and skips the rest.
                    DataRow[] rows = Array.FindAll(dt.Select("", "voucherdate"), row =>
                        DateTime.TryParseExact(row["voucherdate"].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime v) && v >= day && v <= dayupto);
                    foreach (DataRow dr in rows)
                    {
                        // Each value is padded with spaces to the WIDTH in the matching dtCommon
                        // row; PadRight never shortens, so a longer value pushes later columns
                        // right, and a non-numeric WIDTH throws.
                        for (int counter = 0; counter < dtCommon.Rows.Count; counter++)
                        {
                            newdata = newdata + Convert.ToString(dr[counter]).PadRight(int.Parse(dtCommon.Rows[counter]["WIDTH"].ToString()));
                        }
                        streamWriter.WriteLine(newdata);
                        // Here newdata1 collects the lines and newdata2 holds the hash, the
                        // reverse of the day-wise split.
                        newdata1 += newdata;
                        newdata = "";
                    }


                    streamWriter.Close();
                    stream.Close();
                    newdata2 = getMd5Hash(newdata1);

                    // The closed month file is renamed to carry the hash of its joined lines.
                    File.Move(
                        VERIFIEDFOLDERPATH + "\\" + filename + "_" + dayupto.Date.ToString("dd-MM-yyyy") + ".txt",
                        VERIFIEDFOLDERPATH + "\\" + filename + "_" + dayupto.Date.ToString("dd-MM-yyyy") + "_" +
                        newdata2 + ".txt");
                    newdata1 = "";
                    newdata = "";

                    #region new code to generate md5 again

                    string line1;
                    // The hash recomputed from the renamed file is not used afterwards.
                    System.IO.StreamReader file1 =
                        new System.IO.StreamReader(VERIFIEDFOLDERPATH + "\\" + filename + "_" +
                                                   dayupto.Date.ToString("dd-MM-yyyy") + "_" + newdata2 + ".txt");
                    while ((line1 = file1.ReadLine()) != null)
                    {
                        newdata1 += line1;
                    }
                    file1.Close();

                    newdata2 = getMd5Hash(newdata1);
                    newdata1 = "";

                    #endregion
                }
            }
        }

        #endregion

        #region ZipFiles

        /// <summary>
        /// Adds every file in sourcePath named COMPANYALIAS_strPrefix_ followed by anything to the
        /// archive root and saves it as strPrefix.zip in zipPath. With no matching files no archive
        /// is written, but End is still logged; errors are logged under Zipping and not rethrown.
        /// </summary>
        public void Zip(string sourcePath, string zipPath, string strPrefix)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(sourcePath);
                FileInfo[] Files = d.GetFiles(COMPANYALIAS + "_" + strPrefix + "_*.*");

                if (Files.Length != 0)
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        foreach (FileInfo f in Files)
                        {
                            zip.AddFile(f.FullName, "");
                        }
                        zip.Save(zipPath + "\\" + strPrefix + ".zip");
                    }

                }
                txtToDt.WriteToLogFile("Zip() ", "End", logFilePath, logFileName);
            }

            catch (Exception e)
            {
                txtToDt.WriteToLogFile("Zipping ", e.Message, logFilePath, logFileName);
            }
        }

        #endregion

        /// <summary>
        /// Has an empty body and ignores sender and e, which is why the finally block passes null;
        /// that call has no effect.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Paths of source files still to be handled; the blank-file branch removes the same
        /// FOLDERPATH\name.txt path that it deletes from disk.
        /// </summary>
        List<string> list;



    }
}
