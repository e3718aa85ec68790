/*
 * Runs one inspection pass over distributor data files in a receive folder. Settings come from the
 * app config and from the SETTINGS table over ODBC. Missing settings, folders, tables and a
 * procedure are recorded, and most of them block inspection. When no other instance is found,
 * files are grouped by the distributor code in their names. Each set is then imported, moved aside
 * or left, depending on its file count and on whether the DATERANGE lines of its transaction files
 * agree. A second pass covers NONFWHCPATH, leftovers go to MovedOtherFiles, and errors collect in
 * MailErrorBody for one mail. State lives in class fields, so settings must load first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;
using System.Data;
using System.Net.Mail;
using System.Reflection;
using System.Data.Odbc;
using System.Globalization;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using CallaTo;
using Ionic.Zip;
using MonitoringProcess;


namespace FileInspectionLibrary
{
    public partial class MainForm 
    {
        /// <summary>
        /// ReceiveFilePath is the folder the caller wants checked, and InspectFlag turns on portal
        /// mode. In portal mode most side effects below are skipped: file moves, monitoring
        /// entries, the mail and the rejected-entries procedure. The two log arguments go to every
        /// WriteToLogFile call. Whatever happens inside, the finally block at the end always calls
        /// OnApplicationExit, so a caller cannot run a second pass on the same form after this
        /// returns.
        /// </summary>
        public void startProcess(string ReceiveFilePath , bool InspectFlag,string strLogPath, string strLogFileName)
        {
            // Holds the code of the distributor currently being inspected. The catch block adds it
            // to the app log, so a thrown exception can be traced to the set that caused it. It
            // stays empty when the failure comes before the first distributor is read.
            string dist_code = "";

            // Stored in fields rather than locals because other members of the class read them.
            // The log path and name are also used by the error log of the rejected-entries
            // procedure near the end of this method.
            strFileFromPortal = ReceiveFilePath;
            logFilePath = strLogPath;
            logFileName = strLogFileName;

            try
            {
               
                // The first log line of every run. It is written before any configuration is read,
                // so a run that fails on a missing config key still leaves an entry in the
                // caller's log.
                txtToDt.WriteToLogFile("FileInspectionTool Version ", "IFI 20.7.1", strLogPath, strLogFileName);

                // From here on this flag decides portal mode. It also forces the IMPORTINGPROCESS
                // value to "0" in every check below, so a server import that is running never
                // stops a portal check.
                IsFileCheckFromPortal = InspectFlag;

                // ConnectionStrings and AppSettings return null for an absent key, so a missing
                // entry makes ToString or ConnectionString throw. That exception is caught at the
                // bottom and ends the run before anything is inspected.
                ConString = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString.ToString();
                ClientAlias = System.Configuration.ConfigurationManager.AppSettings["COMPANYALIAS"].ToString();
                // This read uses the older ConfigurationSettings API but the same appSettings
                // section. The SQLite connection string is passed to every monitoring call on
                // ProcessDML.
                strSQLiteConn = System.Configuration.ConfigurationSettings.AppSettings["SQLiteConnectionString"].ToString();

                workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                // The assembly folder assigned just before is replaced by the caller's folder. As
                // a result, both log lines below record the receive path.
                workingDirectory = ReceiveFilePath;

                // An empty connection string skips every database read. IFIToolEXEPath then keeps
                // whatever value the field already had, and the two paths below are built from it.
                if (ConString != "")
                {
                    // This first, short connection reads only IFIToolEXEPath. That value must be
                    // known before the settings and distributor XML paths are built, which happens
                    // ahead of the full settings read.
                    conn = new OdbcConnection(ConString);
                    conn.Open();
                    OdbcCommand odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", this.conn);
                    object objIFIToolEXEPath = odbcSearchQuery.ExecuteScalar();
                    if (objIFIToolEXEPath != null && objIFIToolEXEPath != DBNull.Value)
                    {
                        IFIToolEXEPath = objIFIToolEXEPath.ToString();
                    }
                    conn.Close();
                }
                // Path.Combine joins with a separator only when needed. For example, folder
                // "C:\Tool" and alias "ABC" give "C:\Tool\ABC_Settings.xml", while an empty folder
                // gives the bare relative name "ABC_Settings.xml". A null folder makes
                // Path.Combine throw, and the run ends in the catch block.
                settingsFilePath = Path.Combine(IFIToolEXEPath, this.ClientAlias + "_Settings.xml");
                // The distributor settings file is read only by the CLIENT branch further down.
                distFilePath = Path.Combine(IFIToolEXEPath, "DistSettings.xml");

                txtToDt.WriteToAppLogFile("workingDirectory: ", workingDirectory);

                txtToDt.WriteToAppLogFile("filePath: ", workingDirectory);
 
                // Read now but used only after inspection, where the value "YES" (any case) turns
                // on the day-wise transaction check. A missing key throws here, before any file is
                // touched.
                String strDaywiseTransactionCheck = System.Configuration.ConfigurationManager.AppSettings["DaywiseTransactionCheck"].ToString();



                // Every read in this block follows the same pattern: a scalar query on SETTINGS by
                // ID, with null or DBNull treated as missing. A missing value clears
                // flagAllSettings and appends its ID and ", " to strMissingSettings. For example,
                // missing IMPORTPATH and NONFWHCPATH give "IMPORTPATH, NONFWHCPATH, ". Inspection
                // later runs only when no setting and no folder was found missing.
                if (ConString != "")
                {

                    // Two connections let nested commands run on conn1 while a data reader holds
                    // conn open in the distributor loops below. One ODBC connection generally
                    // supports only one active reader.
                    conn = new OdbcConnection(ConString);
                    conn1 = new OdbcConnection(ConString);
 
                    txtToDt.WriteToAppLogFile("Without OLEDB" + " startProcess latest ", " called " );
                    conn.Open();
                    // bool.Parse accepts only "true" or "false", in any case and with surrounding
                    // spaces. Any other stored text throws FormatException, and the catch block
                    // ends the run.
                    OdbcCommand odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'FIRSTSPLITIMP'", this.conn);
                    object objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        firstSplitImport = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "FIRSTSPLITIMP, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ApplyCutOffDateDiffImport'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        flagApplyCutOffDateDiff = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        // Unlike the other settings, a missing value here does not clear
                        // flagAllSettings. The cutoff filter simply defaults off. The ID is still
                        // added to the missing list, but that list is logged only when something
                        // else blocks the run.
                        flagApplyCutOffDateDiff = false;
                        strMissingSettings = strMissingSettings + "ApplyCutOffDateDiffImport, ";
                    }


                    // Reads the same value as the first short connection did. A missing row here
                    // is counted as a missing setting, even though the settings file path has
                    // already been built from the earlier read.
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        IFIToolEXEPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IFIToolEXEPath, ";
                    }
                    // Used later to choose the error mail recipient. When this value is non-empty
                    // it takes priority over the SMTP user ID taken from the settings XML.
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'LOGFILEMAILID'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        emailIdFromSettings = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "LOGFILEMAILID, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ADUNKLimit'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // An empty string leaves intADUNKLimit at its current value and is not
                        // counted as missing. A non-numeric value makes int.Parse throw, and the
                        // run ends in the catch block.
                        if (objSettingValue.ToString() != string.Empty)
                        {
                            intADUNKLimit = int.Parse(objSettingValue.ToString());
                        }
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "ADUNKLimit, ";
                    }


                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PRUNKLimit'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Same rule as the previous limit: empty text keeps the current field
                        // value, and text that is not a whole number throws.
                        if (objSettingValue.ToString() != string.Empty)
                        {
                            intPRUNKLimit = int.Parse(objSettingValue.ToString());
                        }
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "PRUNKLimit, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTPATH'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        ImportPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IMPORTPATH, ";
                    }
                    // Folder settings are also checked on disk. Directory.Exists returns false for
                    // null, so a missing setting is reported both as a setting and as a folder.
                    // Each missing folder is prefixed with a comma, for example ",C:\Import".
                    if (!Directory.Exists(ImportPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + ImportPath;
                    }
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'NONFWHCPATH'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // The second inspection pass scans this folder after the receive folder.
                        // Files found here are inspected only for distributors flagged for
                        // differential import.
                        NONFWHCPATH = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "NONFWHCPATH, ";
                    }
                    if (!Directory.Exists(NONFWHCPATH))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + NONFWHCPATH;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RECEIVEFOLDERPATH'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // The folder that the end-of-run cleanup works on: closing-stock moves,
                        // schema.ini deletion and the final file count for monitoring all use it.
                        // The receive pass also moves incomplete-set files from it.
                        ReceivePath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "RECEIVEFOLDERPATH, ";
                    }
                    if (!Directory.Exists(ReceivePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + ReceivePath;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InspectedFilePath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Only the presence of this setting and its folder is checked here; this
                        // method reads the value nowhere else.
                        InspectedFilePath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "InspectedFilePath, ";
                    }

                    if (!Directory.Exists(InspectedFilePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + InspectedFilePath;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PeriodRejectedDiffPath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        PeriodRejectedDiffPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "PeriodRejectedDiffPath, ";
                    }

                    if (!Directory.Exists(PeriodRejectedDiffPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + PeriodRejectedDiffPath;
                    }


                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'PeriodRejectedOldPath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        PeriodRejectedOldPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "PeriodRejectedOldPath, ";
                    }

                    if (!Directory.Exists(PeriodRejectedOldPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + PeriodRejectedOldPath;
                    }


                    // RECEIVEPATH fills ReceiveFinalPath, a different field from the
                    // RECEIVEFOLDERPATH value read above into ReceivePath.
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RECEIVEPATH'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        ReceiveFinalPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "RECEIVEPATH, ";
                    }
                    if (!Directory.Exists(ReceiveFinalPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + ReceiveFinalPath;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'SAPLMAILERPATH'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        SAPLMAILERPATH = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "SAPLMAILERPATH, ";
                    }
                    if (!Directory.Exists(SAPLMAILERPATH))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + SAPLMAILERPATH;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'DateFormat'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // The missing-list entry for this ID is appended without a trailing space,
                        // unlike the others.
                        strServerdateFormat = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "DateFormat,";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'ApprovalRequired'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        IsApprovalRequired = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "ApprovalRequired, ";
                    }
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsDifferentialImport'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        IsDifferentialImport = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IsDifferentialImport, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'RejectedFilePath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Destination for every file of a distributor whose DATERANGE lines
                        // disagree. Depending on POSTFIXTIMESTAMP, the moved files may get a
                        // timestamp suffix.
                        RejectedFilePath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "RejectedFilePath, ";
                    }
                    if (!Directory.Exists(RejectedFilePath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + RejectedFilePath;
                    }
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CMP_PRIMARYFILE'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // This value acts as an extra distributor code. Files named with it after
                        // the alias add it to distList. The SQL union rows carry it as both the
                        // code and the name, with a distributor ID of fifteen zeros.
                        strCMP_PRIMARYFILE = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "CMP_PRIMARYFILE, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'CALLREJECTEDFILEMAILPROC'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Compared against "TRUE" in any case near the end of the run. Only that
                        // value makes the rejected-entries procedure run.
                        CALLREJECTEDFILEMAILPROC = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "CALLREJECTEDFILEMAILPROC, ";
                    }

                    odbcSearchQuery = new OdbcCommand(
                   "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'FileTypeMaster'"
                   , this.conn);
                    // A count of 0 marks the table as absent. The "Table:" prefix tells tables
                    // apart from settings in the logged list. A null result is not treated as
                    // missing.
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        if (int.Parse(objSettingValue.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings = strMissingSettings + "Table:FileTypeMaster, ";
                        }
                    }

                    odbcSearchQuery = new OdbcCommand(
                  "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'DistributorFileTypeSettings'"
                  , this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        if (int.Parse(objSettingValue.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings = strMissingSettings + "Table:DistributorFileTypeSettings, ";
                        }
                    }


                    odbcSearchQuery = new OdbcCommand(
                   "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'FileWiseHashCode'"
                   , this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        if (int.Parse(objSettingValue.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings = strMissingSettings + "Table:FileWiseHashCode, ";
                        }
                    }

                    odbcSearchQuery = new OdbcCommand(
                  "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE  TABLE_NAME = 'SPLITFILEINFO'"
                  , this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        if (int.Parse(objSettingValue.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings = strMissingSettings + "Table:SPLITFILEINFO, ";
                        }
                    }

                    odbcSearchQuery = new OdbcCommand(
                  "select COUNT(*) from sys.procedures where NAME='prUpdateFileImportApproval'"
                  , this.conn);
                    // sys.procedures is a SQL Server catalog view, so this check expects SQL
                    // Server behind the ODBC driver. A count of 0 adds the procedure to the
                    // missing list.
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        if (int.Parse(objSettingValue.ToString()) == 0)
                        {
                            flagAllSettings = false;
                            strMissingSettings = strMissingSettings + "Proceudre:prUpdateFileImportApproval, ";
                        }
                    }

                    /***Code for template import***/
                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'COMPANYALIAS'", this.conn);
                    // COMPANYALIAS from the database is the prefix in every file name pattern
                    // below. It is separate from ClientAlias in the config file, which only names
                    // the settings XML. A missing row is not reported, and the field keeps its
                    // current value.
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        COMPANYALIAS = objSettingValue.ToString();
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsTemplateImporting'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // When true, template files found outside portal mode are moved to
                        // TemplateImportPath before the distributor codes are collected, so they
                        // never join a distributor set.
                        IsTemplateImporting = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IsTemplateImporting, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InactiveDistributors'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // True means inactive distributors are inspected like active ones. False
                        // limits the main query to active distributors, and the files of inactive
                        // ones are then moved to InactiveDistributorPath.
                        InactiveDistributors = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "InactiveDistributors, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'TemplateImportPath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        TemplateImportPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "TemplateImportPath, ";
                    }
                    if (!Directory.Exists(TemplateImportPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + TemplateImportPath;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'InactiveDistributorPath'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        InactiveDistributorPath = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "InactiveDistributorPath, ";
                    }
                    if (!Directory.Exists(InactiveDistributorPath))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + InactiveDistributorPath;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedReceiveIncompleteSets'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Destination for sets with too many files, and for files of sets where
                        // some required file is absent.
                        MovedReceiveIncompleteSets = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "MovedReceiveIncompleteSets, ";
                    }
                    if (!Directory.Exists(MovedReceiveIncompleteSets))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedReceiveIncompleteSets;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedClosingStockFiles'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Destination for every file ending in _CLOSINGSTOCK.txt that is still in
                        // ReceivePath after inspection.
                        MovedClosingStockFiles = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "MovedClosingStockFiles, ";
                    }
                    if (!Directory.Exists(MovedClosingStockFiles))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedClosingStockFiles;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedOtherFiles'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Destination for any file in the receive listing that no rule claimed.
                        MovedOtherFiles = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "MovedOtherFiles, ";
                    }
                    if (!Directory.Exists(MovedOtherFiles))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedOtherFiles;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MovedBlankFiles'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        MovedBlankFiles = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "MovedBlankFiles, ";
                    }
                    if (!Directory.Exists(MovedBlankFiles))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MovedBlankFiles;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsCreateZipForMailData'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // When true, a set is passed to Zip with MailUploadedData as the
                        // destination before it is imported. In the server branch this happens
                        // only outside portal mode.
                        IsCreateZipForMailData = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IsCreateZipForMailData, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsCustomerLinkWithoutLocation'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        IsCustomerLinkWithoutLocation = bool.Parse(objSettingValue.ToString());
                        // The helper object also gets the value, so its own processing follows the
                        // same setting as this class.
                        txtToDt.IsCustomerLinkWithoutLocation = IsCustomerLinkWithoutLocation;
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IsCustomerLinkWithoutLocation, ";
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'MailUploadedData'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        MailUploadedData = objSettingValue.ToString();
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "MailUploadedData, ";
                    }
                    if (!Directory.Exists(MailUploadedData))
                    {
                        flagAllFoldersExist = false;
                        strMissingFolders = strMissingFolders + "," + MailUploadedData;
                    }

                    odbcSearchQuery = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IsAlertSystem'", this.conn);
                    objSettingValue = odbcSearchQuery.ExecuteScalar();
                    if (objSettingValue != null && objSettingValue != DBNull.Value)
                    {
                        // Turns on the entries written to the monitoring store through ProcessDML:
                        // started, alert, end time, file count and ended.
                        IsAlertSystem = bool.Parse(objSettingValue.ToString());
                    }
                    else
                    {
                        flagAllSettings = false;
                        strMissingSettings = strMissingSettings + "IsAlertSystem, ";
                    }

                    // Closed here and opened again only when a distributor query needs it. The
                    // existence checks on conn further down depend on this.
                    conn.Close();
                }
                // A non-null result is treated as another copy already running. The else branch
                // only logs, and nothing but the final cleanup runs.
                if (RunningInstance() == null)
                {
                    // Both flags must still be true. Otherwise the missing folders and settings
                    // are logged and no file is inspected; only the rejected-entries step may
                    // still run.
                    if (flagAllFoldersExist && flagAllSettings)
                    {
                        // With FIRSTSPLITIMP true, only the first-time day-wise split runs, and
                        // only outside portal mode. The settings XML is not read, and no
                        // inspection happens on this run.
                        if (firstSplitImport)
                        {
                            if (!IsFileCheckFromPortal)
                            {
                                splitFileDaywiseFromDBaseFirstTime();
                            }
                        }
                        else
                        {
                            // With a tool folder set, the path is joined with a backslash.
                            // Otherwise settingsFilePath is used, which is then a bare file name
                            // resolved against the current directory.
                            if (IFIToolEXEPath != "")
                                dsXML.ReadXml(IFIToolEXEPath + "\\" + ClientAlias + "_Settings.xml");
                            else
                                dsXML.ReadXml(settingsFilePath);
                            
                            // DataSet.Tables returns null for a table the XML lacks. Only the
                            // Settings table is indexed below, so a file without it fails at the
                            // first row read.
                            dtXML = dsXML.Tables["Settings"];
                            dtXMLRetailer = dsXML.Tables["RETAILER"];
                            dtXMLProduct = dsXML.Tables["PRODUCT"];
                            dtXMLPurchase = dsXML.Tables["PURCHASE"];
                            dtXMLSales = dsXML.Tables["SALES"];
                            dtXMLOtherTrans = dsXML.Tables["OTHERTRANS"];
                            dtXMLOutstanding = dsXML.Tables["OUTSTANDING"];
                            dtXMLBill = dsXML.Tables["BILL"];
                            dtXMLClosingStock = dsXML.Tables["CLOSINGSTOCK"];
                            dtXMLReturn = dsXML.Tables["RETURNS"];
                            dtXMLCompanyPurchase = dsXML.Tables["COMPANYPURCHASE"];

                            // Only row 0 of the Settings table is used. A column the XML lacks
                            // makes the indexer throw, which ends the run in the catch block.
                            IMPORTAT = dtXML.Rows[0]["IMPORTAT"].ToString();
                            FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                            VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                            COLUMNSEPARATOR = dtXML.Rows[0]["COLUMNSEPARATOR"].ToString();
                            FIELDSEPARATOR = dtXML.Rows[0]["FIELDSEPARATOR"].ToString();
                            FOLDERPATH = dtXML.Rows[0]["FOLDERPATH"].ToString();
                            POSTFIXTIMESTAMP = dtXML.Rows[0]["POSTFIXTIMESTAMP"].ToString();

                            // An empty value means YES, so files moved to the rejected folder get
                            // a timestamp suffix unless the XML sets another value.
                            if (POSTFIXTIMESTAMP == "")
                                POSTFIXTIMESTAMP = "YES";

                            if (IsFileCheckFromPortal)
                            {
                                // Portal mode scans the caller's folder instead of the configured
                                // one. All the listing, counting and DATERANGE checks below then
                                // work on that folder.
                                FOLDERPATH = ReceiveFilePath;
                            }

                            di = new DirectoryInfo(FOLDERPATH);
                            // list is a snapshot of the top-level files. Each rule that moves a
                            // file also removes its path from list, and whatever is still listed
                            // and still on disk at the end goes to MovedOtherFiles. List.Remove
                            // matches only an identical string, so the final File.Exists check is
                            // what stops a moved file from being handled twice.
                            fileList = Directory.GetFiles(@FOLDERPATH, @"*.*", System.IO.SearchOption.TopDirectoryOnly);
                            list = new List<string>(fileList);

                            if (!IsFileCheckFromPortal)
                            {
                                if (IsTemplateImporting)
                                {
                                    // Matches names such as "ABC_D001_TEMPLATE1.txt" for alias
                                    // "ABC". Each file is copied with overwrite and then deleted,
                                    // which moves it out of the receive folder.
                                    foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_*_TEMPLATE*.txt"))
                                    {
                                        File.Copy(FOLDERPATH + "/" + fi.Name, TemplateImportPath + "/" + fi.Name, true);
                                        File.Delete(FOLDERPATH + "/" + fi.Name);
                                        list.Remove(FOLDERPATH + "/" + fi.Name);
                                    }
                                }
                            }

                            string distList = "";
                            string strDistName;
                            // Collects the distinct codes found between the first and second
                            // underscore. For "ABC_D001_SALE.txt" the code is "D001", which
                            // becomes "[D001]". The brackets make the Contains test match whole
                            // codes, so "D00" is not found inside "[D001]". Quotes are doubled for
                            // use as a SQL literal, giving "'[D001]',".
                            foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_*_*.*"))
                            {
                                strDistName = fi.Name.Substring(fi.Name.IndexOf('_') + 1);
                                strDistName = strDistName.Substring(0, strDistName.IndexOf('_'));
                                strDistName = "[" + strDistName + "]";
                                if (!distList.Contains(strDistName))
                                {
                                    distList = distList + "'" + strDistName.Replace("'", "''") + "',";
                                }
                            }
                            // Brackets are stripped only after the duplicate test, so
                            // "'[D001]','[D002]'," becomes "'D001','D002',".
                            distList = distList.Replace("[", "");
                            distList = distList.Replace("]", "");

                            foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_" + strCMP_PRIMARYFILE + "*.*"))
                            {
                                // The code is added once for each matching file, so it can appear
                                // several times. An SQL IN list accepts repeated values.
                                distList = distList + "'" + strCMP_PRIMARYFILE + "',";
                            }

                            if (!string.IsNullOrEmpty(distList))
                            {
                                // Drops the trailing comma, for example "'D001','D002'," becomes
                                // "'D001','D002'". An empty list stays empty and is tested before
                                // any query uses it.
                                distList = distList.Substring(0, distList.Length - 1);
                            }


                            // Counts the sets that passed both file-count checks in either pass.
                            // It is used only in the "Dist loop" log lines.
                            int intLoopCount = 0;
                            
                            // SERVER drives inspection from the database for every distributor
                            // that has files. CLIENT inspects one distributor described in
                            // DistSettings.xml. Any other value skips inspection, but the later
                            // steps still run.
                            if (IMPORTAT == "SERVER")
                            {
                                conn1.Open();
                                OdbcCommand impCmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn1);
                                object importStatus = impCmd.ExecuteScalar();
                                if (importStatus != null && importStatus != DBNull.Value)
                                {
                                    if (!IsFileCheckFromPortal)
                                    {
                                        // "0" is the only value that lets inspection start. A
                                        // missing row leaves strIMPORTINGPROCESS at its current
                                        // value.
                                        strIMPORTINGPROCESS = importStatus.ToString();
                                    }
                                    else
                                    {
                                        strIMPORTINGPROCESS = "0";
                                    }

                                }
                                conn1.Close();

                                if (strIMPORTINGPROCESS == "0")
                                {
                                    // pd writes to the monitoring store through the SQLite
                                    // connection string. endTimeEntity gets only its EndTime, set
                                    // after the second pass.
                                    ProcessDML pd = new ProcessDML();
                                    ProcessEntity endTimeEntity = new ProcessEntity();

                                    txtToDt.WriteToLogFile("MainForm_Load ", "Started", strLogPath, strLogFileName);
                                    if (!IsFileCheckFromPortal)
                                    {
                                        if (IsAlertSystem)
                                        {
                                            // Missing ProjectForAlert in the config makes ToString
                                            // throw, and the run ends in the catch block.
                                            pd.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "Started", "0", 0, "FileInspection_IFI", "", "" ,System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                        }
                                    }
                                    if (ConString != "")
                                    {
                                        if (IsAlertSystem)
                                        {
                                            txtToDt.WriteToLogFile("MainForm_Load ", "AlertSystem ON", strLogPath, strLogFileName);

                                            if (!IsFileCheckFromPortal)
                                            {
                                                // The alert entry carries the expected start span
                                                // from config. double.Parse uses the current
                                                // culture, so the decimal separator in the config
                                                // must match the machine's culture.
                                                pd.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Alert", "", "", double.Parse(System.Configuration.ConfigurationSettings.AppSettings["EstimatedTimeStartSpan"].ToString()),"FileInspection_IFI", FOLDERPATH,  ClientAlias, System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                            }

                                        }
                                        else
                                            txtToDt.WriteToLogFile("MainForm_Load ", "AlertSystem OFF", strLogPath, strLogFileName);

                                        txtToDt.WriteToLogFile("MainForm_Load ", "Inspection Started", strLogPath, strLogFileName);
                                        // An empty distList means no file in the folder had the
                                        // alias_code_ shape. The receive pass is skipped with a
                                        // log line, but the NONFWHCPATH pass still runs.
                                        if (distList != "")
                                        {
                                            conn1.Open();
                                            conn.Open();

                                            // Joins distributors with their file type settings.
                                            // The union adds one row for the primary-file code
                                            // with ID fifteen zeros, but only when a settings row
                                            // with that ID exists. UNION removes duplicates, so
                                            // the repeated constant rows from the cross join
                                            // collapse into one.
                                            String sql =
                                            "select pdistributor.distributorid,erpcode,distributor from pdistributor,DistributorFileTypeSettings  where  DistributorFileTypeSettings.distributorid= pdistributor.distributorid  ";


                                            // With the cutoff setting on, only distributors
                                            // flagged for differential import are inspected in
                                            // this pass.
                                            if (flagApplyCutOffDateDiff)
                                                sql += " and DistributorFileTypeSettings.IsDifferentialImport = 'true' ";
                                            if (!InactiveDistributors)
                                                sql += " and  pdistributor.IsActive='true' ";

                                            // distList is placed straight into the SQL text;
                                            // quotes inside the codes were doubled where the list
                                            // was built.
                                            sql += " and pdistributor.ERPCode in (" + distList + ")";

                                            sql += " union select '000000000000000' ,'" + strCMP_PRIMARYFILE + "','" + strCMP_PRIMARYFILE + "' from pdistributor,DistributorFileTypeSettings " +
                                                " where DistributorFileTypeSettings.distributorid='000000000000000'  order by pdistributor.distributorid";

                                            OdbcCommand distCmd = new OdbcCommand(sql, conn);

                                            OdbcDataReader distReader = distCmd.ExecuteReader();
                                            while (distReader.Read())
                                            {
                                                // The import flag is read again before each
                                                // distributor. An import that starts during
                                                // inspection stops the loop at the next distributor.
                                                impCmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn1);
                                                importStatus = impCmd.ExecuteScalar();
                                                if (importStatus != null && importStatus != DBNull.Value)
                                                {
                                                    if (IsFileCheckFromPortal == false)
                                                        strIMPORTINGPROCESS = importStatus.ToString();
                                                    else
                                                        strIMPORTINGPROCESS = "0";

                                                }
                                                if (strIMPORTINGPROCESS == "0")
                                                {
                                                    // These fields are shared with the rest of the
                                                    // class. Each distributor starts with a reset cutoff
                                                    // date, period flag and differential flags instead
                                                    // of the previous distributor's values.
                                                    isNonFWHCImportStart = false;
                                                    strDiffCutOffDate = "";
                                                    returnPeriodFlag = true;
                                                    isDiffImportDist = false;
                                                    isFileForDiff = false;
                                                    isFileForOld = false;
                                                    distName = distReader["distributor"].ToString();
                                                    DIST_ERPCODE = distReader["erpcode"].ToString();
                                                    dist_code = DIST_ERPCODE;
                                                    // int.Parse strips leading zeros, so
                                                    // "000000000000012" becomes "12". The settings query
                                                    // pads it back to "000000000000012". An ID above
                                                    // int.MaxValue throws OverflowException.
                                                    DIST_ID = int.Parse(distReader["distributorid"].ToString()).ToString();
                                                    // These XML values are defaults. The file type
                                                    // settings rows read next replace TOTALFILES and
                                                    // FILENAMING for this distributor.
                                                    VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                                                    TOTALFILES = dtXML.Rows[0]["TOTALFILES"].ToString();
                                                    FILENAMING = dtXML.Rows[0]["FILENAMING"].ToString();
                                                    CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();
                                                    OdbcCommand quC = new OdbcCommand("select " +
                                                    " FileSequence,NamingConvension,NoOfFiles, a.controlid as FileType, b.ControlId as FileExtension,DateFormat,DiffCutOffDate,IsDifferentialImport" +
                                                    " from DistributorFileTypeSettings, FileTypemaster a, FileTypeMaster b" +
                                                    " where  a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and distributorid ='" + DIST_ID.PadLeft(15, '0') + "'", conn1);
                                                    OdbcDataReader quR = quC.ExecuteReader();

                                                    // When several rows match, each one overwrites the
                                                    // same fields, so the last row read decides the file
                                                    // count, naming, sequence, type and extension.
                                                    while (quR.Read())
                                                    {
                                                        TOTALFILES = quR["NoOfFiles"].ToString();
                                                        FILENAMING = quR["NamingConvension"].ToString();
                                                        if (quR["DiffCutOffDate"].ToString() != "")
                                                            strDiffCutOffDate = quR["DiffCutOffDate"].ToString();
                                                        
                                                        // An empty value keeps the reset false. Any text
                                                        // other than true or false makes bool.Parse throw.
                                                        if (quR["IsDifferentialImport"].ToString() != "")
                                                            isDiffImportDist = bool.Parse(quR["IsDifferentialImport"].ToString());
                                                        
                                                        CHECKFILESEQUENCEDIST = quR["FileSequence"].ToString();
                                                        FILETYPE = quR["FileType"].ToString();
                                                        FILEEXTENSION = quR["FileExtension"].ToString();
                                                        DISTDATEFORMAT = quR["DateFormat"].ToString();

                                                        strDistDateFormat = quR["DateFormat"].ToString();
                                                    }
                                                    // A distributor with no usable file type is not
                                                    // inspected. Its files stay in the folder, and the
                                                    // else branch logs the reason.
                                                    if (FILETYPE != "" && FILETYPE != null && FILETYPE != "UNKNOWN")
                                                    {
                                                        CHECKBYPRODUCT = dtXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                                        DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();
                                                        SENDMAILFLAG = dtXML.Rows[0]["SENDMAILFLAG"].ToString();
                                                        SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                                        SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                                        SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                                        SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                                                        // LOGFILEMAILID from SETTINGS takes priority. The
                                                        // SMTP user from the XML is used only when that
                                                        // setting is empty.
                                                        if (emailIdFromSettings != "")
                                                            TOEMAILID = emailIdFromSettings;
                                                        else
                                                            TOEMAILID = SMTPUSERID;
                                                        YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                                                        SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                                        FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                                        WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                                        DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                                        POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();
                                                        DateTime dtFinStart = new DateTime(); ;
                                                        if (FINYEARMONTH != "")
                                                        {
                                                            // DateTime.TryParse uses the current culture. An
                                                            // invalid or empty financial year start breaks out
                                                            // of the distributor loop, which ends the whole
                                                            // receive pass and not just this distributor.
                                                            if (!DateTime.TryParse(FINYEARMONTH, out dtFinStart))
                                                            {
                                                                txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ", strLogPath, strLogFileName);
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ", strLogPath, strLogFileName);
                                                            break;
                                                        }
                                                        // DATEPERIOD "1-31" becomes {"1","31"}. The
                                                        // sequences split on commas, for example
                                                        // "PRODUCT,RETAILER,SALE,CLOSINGSTOCK" becomes four
                                                        // names.
                                                        strArrValidDates = DATEPERIOD.Split('-');
                                                        strArrFileSequence = CHECKFILESEQUENCE.Split(',');
                                                        strArrFileSequenceDist = CHECKFILESEQUENCEDIST.Split(',');
                                                        // PadLeft(2, '0') turns "7" into "07" and leaves
                                                        // "12" or "123" as they are. It is used in the
                                                        // naming-1 file patterns.
                                                        strDistId = DIST_ID.PadLeft(2, '0');
                                                        txtToDt.WriteToLogFile(" ", " ", strLogPath, strLogFileName);
                                                        txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " +
                                                        DIST_ERPCODE + " Inspection Started", strLogPath, strLogFileName);
                                                        if (!IsFileCheckFromPortal)
                                                        {
                                                            // CreateDirectory does nothing when the folder
                                                            // already exists. Portal mode never creates it.
                                                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                                        }
                                                        if (FILENAMING == "1")
                                                        {
                                                            // Naming "1" matches two characters, the two-digit
                                                            // ID, YEAREXTENSION, two more characters and the
                                                            // extension. For ID 7, year part "24" and "txt" the
                                                            // pattern is "??0724??.txt".
                                                            noOfFiles = di.GetFiles("??" + int.Parse(DIST_ID).ToString().PadLeft(2, '0').ToString() + YEAREXTENSION + "??." + FILEEXTENSION).Length;
                                                        }
                                                        else if (FILENAMING == "2")
                                                        {
                                                            noOfFiles = 0;
                                                            for (int i = 0; i < strArrFileSequence.Length; i++)
                                                            {
                                                                // Naming "2" counts exact names built from the XML
                                                                // sequence, such as "ABC_D001_SALE.txt". Each name
                                                                // adds 0 or 1.
                                                                noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequence[i] + "." + FILEEXTENSION).Length;
                                                            }
                                                        }
                                                        else if (FILENAMING == "3")
                                                        {

                                                            // Naming "3" counts every file that starts with the
                                                            // alias and code and has the extension, whatever
                                                            // follows the code.
                                                            noOfFiles = di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "*." + FILEEXTENSION).Length;
                                                        }
                                                        // TOTALFILES must be a whole number or
                                                        // Convert.ToInt32 throws. For naming "2" a second
                                                        // count with the distributor's own sequence follows,
                                                        // and both counts must equal TOTALFILES before the
                                                        // set is imported.
                                                        if (noOfFiles == System.Convert.ToInt32(TOTALFILES))
                                                        {
                                                            if (FILENAMING == "2")
                                                            {
                                                                noOfFiles = 0;
                                                                for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                                                {
                                                                    noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length;
                                                                }
                                                            }

                                                            if (noOfFiles == System.Convert.ToInt32(TOTALFILES))
                                                            {
                                                                intLoopCount++;
                                                                txtToDt.WriteToLogFile("startprocess ", "Dist loop " + intLoopCount.ToString(), strLogPath, strLogFileName);

                                                                // Only these exact substrings are removed.
                                                                // "PRODUCT,RETAILER,SALE,PURCHASE,CLOSINGSTOCK"
                                                                // becomes "SALE,PURCHASE". A sequence in another
                                                                // order keeps those names, and their files are then
                                                                // read for DATERANGE too.
                                                                string transactionFileSequence = CHECKFILESEQUENCEDIST.Replace("PRODUCT,RETAILER,", "");
                                                                transactionFileSequence = transactionFileSequence.Replace(",CLOSINGSTOCK", "");
                                                                string[] filesToDownload = transactionFileSequence.Split(',');
                                                                // dates has one slot per transaction type. j counts
                                                                // only the slots actually filled, in the order the
                                                                // files are found.
                                                                string[] dates = new string[filesToDownload.Length];
                                                                int j = 0;
                                                                for (int i = 0; i < filesToDownload.Length; i++)
                                                                {
                                                                    foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + filesToDownload[i] + "." + FILEEXTENSION))
                                                                    {
                                                                        // ReadAllLines loads the whole file, but only the
                                                                        // first line is used. A first line containing
                                                                        // DATERANGE is collected only from files whose name
                                                                        // contains SALE, PURCHASE or ADJUSTMENT.
                                                                        string[] dateRange = File.ReadAllLines(fiad.FullName);
                                                                        if (dateRange.Length != 0)
                                                                        {
                                                                            if (dateRange[0].Contains("DATERANGE"))
                                                                            {
                                                                                if ((fiad.Name.Contains("SALE") || fiad.Name.Contains("PURCHASE")) || fiad.Name.Contains("ADJUSTMENT"))
                                                                                {
                                                                                    dates[j] = dateRange[0];
                                                                                    j++;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                // Every adjacent pair of the j filled slots is
                                                                // compared. One difference marks the whole set as
                                                                // not matched.
                                                                if (dates.Length > 1)
                                                                {
                                                                    bool isMatched = true;
                                                                    for (int i = 0; i < j - 1; i++)
                                                                    {
                                                                        if (dates[i] != dates[i + 1])
                                                                        {
                                                                            isMatched = false;
                                                                        }
                                                                    }
                                                                    // With zero or one collected line, the comparison
                                                                    // loop does not run and the set counts as matched.
                                                                    if (isMatched)
                                                                    {
                                                                        if (IsCreateZipForMailData)
                                                                        {
                                                                            if (!IsFileCheckFromPortal)
                                                                            {
                                                                                Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                                            }
                                                                        }
                                                                        // The folder is handed to importFiles, which works
                                                                        // on the fields set for this distributor: code, ID,
                                                                        // file type, extension and the date settings.
                                                                        importFiles(FOLDERPATH);
                                                                    }
                                                                    else
                                                                    {
                                                                        txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE does not match in all files"+System.Environment.NewLine, strLogPath, strLogFileName);

                                                                        // The mail text names the distributor and lists each
                                                                        // transaction type with its slot value. A slot that
                                                                        // was never filled adds nothing after the colon.
                                                                        MailErrorBody = MailErrorBody + distName + ": " + DIST_ERPCODE + ": DATERANGE does not match in all files <br/>";
                                                                        for (int k = 0; k < filesToDownload.Length; k++)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", filesToDownload[k] + ": " + dates[k], strLogPath, strLogFileName);
                                                                            MailErrorBody = MailErrorBody + filesToDownload[k] + ": " + dates[k];
                                                                        }

                                                                        // function to copy and delte in rejected path; a portal check moves nothing

                                                                        if (!IsFileCheckFromPortal)
                                                                        foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                                        {
                                                                            // The timestamp uses "HH", a 24-hour hour. For
                                                                            // example, "ABC_D001_SALE.txt" becomes
                                                                            // "ABC_D001_SALE_20240105031500.txt". The part
                                                                            // before the first '.' is kept.
                                                                            if (POSTFIXTIMESTAMP.ToUpper() == "YES")
                                                                            {
                                                                                string fileName = fiad.Name.Substring(0, fiad.Name.IndexOf('.')) + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "." + FILEEXTENSION;
                                                                                File.Copy(FOLDERPATH + "\\" + fiad.Name, RejectedFilePath + "\\" + fileName, true);
                                                                            }
                                                                            else
                                                                                File.Copy(FOLDERPATH + "\\" + fiad.Name, RejectedFilePath + "\\" + fiad.Name, true);
                                                                            // Copy with overwrite followed by delete acts as a
                                                                            // move that replaces any same-named file already in
                                                                            // the target folder.
                                                                            File.Delete(FOLDERPATH + "\\" + fiad.Name);
                                                                            list.Remove(FOLDERPATH + "\\" + fiad.Name);
                                                                        }
                                                                        if (!IsFileCheckFromPortal) txtToDt.WriteToLogFile("MainForm_Load ", "Files Moved To Rejected Folder", strLogPath, strLogFileName);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // A sequence with at most one transaction type has
                                                                    // nothing to compare, so the set is zipped (outside
                                                                    // portal mode) and imported directly.
                                                                    if (IsCreateZipForMailData && !IsFileCheckFromPortal)
                                                                        Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                                    importFiles(FOLDERPATH);
                                                                }
                                                                // Ends this distributor's mail section so the next
                                                                // distributor's messages start on a new line.
                                                                if (MailErrorBody != "")
                                                                    MailErrorBody = MailErrorBody + " <br/> ";
                                                            }
                                                            else
                                                            {
                                                                // Reached when the XML sequence count matched but
                                                                // the distributor's own sequence did not. Each
                                                                // required file is checked, and flagAD is cleared
                                                                // for each one that is absent.
                                                                txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files matching but required files missing", strLogPath, strLogFileName);

                                                                for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                                                {
                                                                    if (FILENAMING == "1")
                                                                    {
                                                                        // Naming "1" needs exactly one match per type, such
                                                                        // as "SALE0724*.txt" for ID 7 and year part "24".
                                                                        if (di.GetFileSystemInfos(strArrFileSequenceDist[i] + strDistId + YEAREXTENSION + "*." + FILEEXTENSION).Length != 1)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[i] + strDistId + "*." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                            flagAD = false;
                                                                        }
                                                                    }
                                                                    else if (FILENAMING == "2")
                                                                    {
                                                                        if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length != 1)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                            MailErrorBody = MailErrorBody + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION + " file not present <br/> ";
                                                                            flagAD = false;
                                                                        }
                                                                        else
                                                                        {
                                                                            // Files that are present are moved from ReceivePath,
                                                                            // not from FOLDERPATH, to
                                                                            // MovedReceiveIncompleteSets. The incomplete set
                                                                            // then leaves the receive folder, except in portal
                                                                            // mode.
                                                                            if (!IsFileCheckFromPortal && System.IO.File.Exists(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequenceDist[i] + "." + FILEEXTENSION))
                                                                            {
                                                                                System.IO.File.Copy(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequenceDist[i] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" +
                                                                            COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequenceDist[i] + "." + FILEEXTENSION, true);
                                                                                System.IO.File.Delete(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequenceDist[i] + "." + FILEEXTENSION);
                                                                                list.Remove(ReceivePath + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequenceDist[i] + ".txt");
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Too few files. The shortfall message is skipped
                                                            // for the primary-file code. Required files that are
                                                            // present are moved out of ReceivePath, while absent
                                                            // ones are only logged.
                                                            if (noOfFiles < System.Convert.ToInt32(TOTALFILES))
                                                            {
                                                                if (DIST_ERPCODE != strCMP_PRIMARYFILE)
                                                                {
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files", strLogPath, strLogFileName);
                                                                    MailErrorBody = MailErrorBody + distName + " : " + DIST_ERPCODE + " No. of Files does not match requirement of " + TOTALFILES + " files <br/> ";
                                                                }

                                                                for (int i = 0; i < strArrFileSequence.Length; i++)
                                                                {
                                                                    if (FILENAMING == "1")
                                                                    {
                                                                        if (di.GetFileSystemInfos(strArrFileSequence[i] + strDistId + YEAREXTENSION + "*." + FILEEXTENSION).Length != 1)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequence[i] + strDistId + "*." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                            flagAD = false;
                                                                        }
                                                                    }
                                                                    else if (FILENAMING == "2")
                                                                    {
                                                                        if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequence[i] + "." + FILEEXTENSION).Length != 1)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequence[i] + "." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                            flagAD = false;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!IsFileCheckFromPortal && System.IO.File.Exists(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                            strArrFileSequence[i] + "." + FILEEXTENSION))
                                                                            {
                                                                                System.IO.File.Copy(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequence[i] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" +
                                                                                COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequence[i] + "." + FILEEXTENSION, true);
                                                                                System.IO.File.Delete(ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequence[i] + "." + FILEEXTENSION);
                                                                                string datFilepath = ReceivePath + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequence[i] + ".txt";

                                                                                list.Remove(ReceivePath + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequence[i] + ".txt");
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {

                                                                // With too many files, every file of this
                                                                // distributor is moved to
                                                                // MovedReceiveIncompleteSets, so the set must be
                                                                // resent. A portal check moves nothing.
                                                                if (!IsFileCheckFromPortal)
                                                                foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                                {
                                                                    // Copy with overwrite and delete, so a resent set
                                                                    // replaces any earlier copy in
                                                                    // MovedReceiveIncompleteSets.
                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + fiad.Name, MovedReceiveIncompleteSets + "\\" +
                                                                        fiad.Name, true);
                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + fiad.Name);
                                                                    list.Remove(FOLDERPATH + "\\" + fiad.Name);
                                                                }
                                                                // Logs both numbers, for example "requirement of 4
                                                                // files, received 5 files".
                                                                txtToDt.WriteToLogFile("MainForm_Load ", " No. of Files does not match requirement of " + TOTALFILES + " files, received " + noOfFiles + " files", strLogPath, strLogFileName);
                                                                MailErrorBody = MailErrorBody + distName + " : " + DIST_ERPCODE + ", No. of Files does not match requirement of " + TOTALFILES + " files, received " + noOfFiles + " files <br/> ";
                                                            }
                                                        }
                                                        txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " + DIST_ERPCODE + "Inspection Ended " + System.Environment.NewLine, strLogPath, strLogFileName);
                                                    }
                                                    else
                                                    {
                                                        // Logged when the last settings row gave an empty or
                                                        // UNKNOWN file type, or when the distributor had no
                                                        // row at all.
                                                        txtToDt.WriteToLogFile("MainForm_Load SERVER side ", "FILETYPE not specified for " +
                                                            DIST_ERPCODE + ", Can Not Inspect File"+ System.Environment.NewLine, strLogPath, strLogFileName);
                                                    }
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("MainForm_Load ", "Stopped as Importing Running "+ System.Environment.NewLine, strLogPath, strLogFileName);
                                                    // A running import stops the remaining distributors
                                                    // of this pass. Execution continues after the loop
                                                    // with the inactive-distributor step.
                                                    break;

                                                }
                                            }
                                            // The reader must be closed before conn runs the
                                            // inactive-distributor query below.
                                            distReader.Close();
                                        
                                            // When inactive distributors are excluded from
                                            // inspection, their files are moved to
                                            // InactiveDistributorPath instead of being left in the
                                            // receive folder. A portal check moves nothing.
                                            if (!InactiveDistributors && !IsFileCheckFromPortal)
                                            {   
                                                // conn can be closed here if it was closed earlier,
                                                // so it is opened only when needed.
                                                if (conn.State == System.Data.ConnectionState.Closed)
                                                {
                                                    conn.Open();
                                                }

                                                sql = "select pdistributor.distributorid,erpcode,distributor from pdistributor,DistributorFileTypeSettings  where  DistributorFileTypeSettings.distributorid= pdistributor.distributorid  ";
                                                if (flagApplyCutOffDateDiff)
                                                    sql += " and DistributorFileTypeSettings.IsDifferentialImport = 'true' ";

                                                // Same query as the main pass, but limited to
                                                // inactive distributors. The union row is kept, so
                                                // files named with the primary-file code followed by
                                                // an underscore are also moved by this loop.
                                                sql += " and  pdistributor.IsActive='false' ";

                                                sql += " and pdistributor.ERPCode in (" + distList + ")";

                                                sql += " union select '000000000000000' ,'" + strCMP_PRIMARYFILE + "','" + strCMP_PRIMARYFILE + "' from pdistributor,DistributorFileTypeSettings " +
                                                    " where DistributorFileTypeSettings.distributorid='000000000000000'  order by pdistributor.distributorid";

                                                distCmd = new OdbcCommand(sql, conn);
                                                distReader = distCmd.ExecuteReader();
                                                while (distReader.Read())
                                                {
                                                    strDiffCutOffDate = "";
                                                    returnPeriodFlag = true;
                                                    isDiffImportDist = false;
                                                    isFileForDiff = false;
                                                    isFileForOld = false;
                                                    distName = distReader["distributor"].ToString();
                                                    DIST_ERPCODE = distReader["erpcode"].ToString();
                                                    dist_code = DIST_ERPCODE;
                                                    DIST_ID = int.Parse(distReader["distributorid"].ToString()).ToString();

                                                    // Any extension matches, as in the distList loop.
                                                    foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*.*"))
                                                    {
                                                        // Moves with overwrite to InactiveDistributorPath
                                                        // and removes the entry from list, so these files
                                                        // are not moved again to MovedOtherFiles.
                                                        System.IO.File.Copy(FOLDERPATH + "/" + fiad.Name, InactiveDistributorPath + "/" + fiad.Name, true);
                                                        System.IO.File.Delete(FOLDERPATH + "/" + fiad.Name);
                                                        list.Remove(FOLDERPATH + "/" + fiad.Name);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                            txtToDt.WriteToLogFile("MainForm_Load ", "No files in RECEIVE Folder" + System.Environment.NewLine, strLogPath, strLogFileName);

                                        // The differential pass runs only outside portal mode. di
                                        // and FOLDERPATH are repointed to NONFWHCPATH, so the
                                        // moves, counts and imports below all act on that folder.
                                        if (!IsFileCheckFromPortal)
                                        {
                                            di = new DirectoryInfo(NONFWHCPATH);
                                            FOLDERPATH = NONFWHCPATH;

                                            txtToDt.WriteToLogFile("MainForm_Load ", "Start Non FileWiseHashCode Entry Loop ", strLogPath, strLogFileName);

                                            // Used as a set of distinct codes. Select checks
                                            // whether a code is already present before a row is
                                            // added.
                                            DataTable dtDistErpCode = new DataTable();
                                            dtDistErpCode.Columns.Add("ERPCODE");

                                            foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_*_*.txt"))
                                            {
                                                isFileForOld = false;
                                                string strDistGetNameFromFile = fiad.Name;
                                                // The code here runs from the first to the last
                                                // underscore. "ABC_D_01_SALE.txt" gives "D_01", so
                                                // codes may contain underscores in this pass, unlike
                                                // the receive pass, which stops at the second
                                                // underscore. Only .txt files are scanned.
                                                strDistGetNameFromFile = strDistGetNameFromFile.Substring(strDistGetNameFromFile.IndexOf("_") + 1);
                                                strDistGetNameFromFile = strDistGetNameFromFile.Substring(0, strDistGetNameFromFile.LastIndexOf("_"));
                                                DIST_ERPCODE = strDistGetNameFromFile;

                                                // Quotes are doubled because DataTable.Select parses
                                                // the expression, and a single quote in a code would
                                                // end the literal.
                                                string expression = "ERPCODE = '" + DIST_ERPCODE.Replace("'", "''") + "'";
                                                DataRow[] foundRows = dtDistErpCode.Select(expression);
                                                if (foundRows != null && foundRows.Length == 0)
                                                {
                                                    dtDistErpCode.Rows.Add(new[] { DIST_ERPCODE });
                                                }
                                            }

                                            foreach (DataRow drErpCode in dtDistErpCode.Rows)
                                            {
                                                // Marks the differential pass. The receive pass sets
                                                // this field to false for every distributor.
                                                isNonFWHCImportStart = true;
                                                strDiffCutOffDate = "";
                                                returnPeriodFlag = true;
                                                isDiffImportDist = false;
                                                isFileForDiff = false;
                                                isFileForOld = false;
                                                DIST_ERPCODE = drErpCode["ERPCODE"].ToString(); 
                                                
                                                if (conn.State == System.Data.ConnectionState.Closed)
                                                    conn.Open();

                                                if (conn1.State == System.Data.ConnectionState.Closed)
                                                    conn1.Open();

                                                // OdbcCommand binds parameters by position to each
                                                // "?". The "@erpcode" name has no effect on binding.
                                                OdbcCommand com0 = new OdbcCommand("SELECT distributorid,Distributor FROM Pdistributor WHERE erpcode = ?", conn);
                                                com0.Parameters.AddWithValue("@erpcode", DIST_ERPCODE);

                                                OdbcDataReader reader0 = com0.ExecuteReader();
                                                // The last matching row wins. A code with no
                                                // distributor is skipped, and its files stay.
                                                DIST_ID = "";
                                                while (reader0.Read())
                                                {
                                                    DIST_ID = reader0["distributorid"].ToString();
                                                    distName = reader0["Distributor"].ToString();
                                                }
                                                if (DIST_ID == "")
                                                    continue;

                                                // Only settings rows flagged for differential import
                                                // are read, so distributors without that flag are
                                                // never inspected from this folder.
                                                OdbcCommand quC = new OdbcCommand("select " +
                                                    " FileSequence,NamingConvension,NoOfFiles, a.controlid as FileType, b.ControlId as FileExtension,DateFormat,DiffCutOffDate,IsDifferentialImport" +
                                                    " from DistributorFileTypeSettings, FileTypemaster a, FileTypeMaster b" +
                                                    " where  a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and distributorid ='" + DIST_ID.PadLeft(15, '0') + "' and DistributorFileTypeSettings.IsDifferentialImport='true'", conn1);

                                                OdbcDataReader quR = quC.ExecuteReader();
                                                while (quR.Read())
                                                {

                                                    // The import flag is read again on conn for every
                                                    // settings row. Here a running import only logs and
                                                    // moves to the next row; it does not stop the pass.
                                                    impCmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IMPORTINGPROCESS'", conn);
                                                    importStatus = impCmd.ExecuteScalar();
                                                    if (importStatus != null && importStatus != DBNull.Value)
                                                    {
                                                        if (IsFileCheckFromPortal == false)
                                                            strIMPORTINGPROCESS = importStatus.ToString();
                                                        else
                                                            strIMPORTINGPROCESS = "0";

                                                    }
                                                    if (strIMPORTINGPROCESS == "0")
                                                    {

                                                        TOTALFILES = quR["NoOfFiles"].ToString();
                                                        FILENAMING = quR["NamingConvension"].ToString();
                                                        if (quR["DiffCutOffDate"].ToString() != "")
                                                        {
                                                            strDiffCutOffDate = quR["DiffCutOffDate"].ToString();
                                                        }

                                                        if (quR["IsDifferentialImport"].ToString() != "")
                                                        {
                                                            isDiffImportDist = bool.Parse(quR["IsDifferentialImport"].ToString());
                                                        }

                                                        CHECKFILESEQUENCEDIST = quR["FileSequence"].ToString();
                                                        FILETYPE = quR["FileType"].ToString();
                                                        FILEEXTENSION = quR["FileExtension"].ToString();
                                                        DISTDATEFORMAT = quR["DateFormat"].ToString();

                                                        strDistDateFormat = quR["DateFormat"].ToString();

                                                        if (FILETYPE != "" && FILETYPE != null && FILETYPE != "UNKNOWN")
                                                        {
                                                            CHECKBYPRODUCT = dtXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                                            DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();
                                                            SENDMAILFLAG = dtXML.Rows[0]["SENDMAILFLAG"].ToString();
                                                            SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                                            SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                                            SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                                            SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                                                            if (emailIdFromSettings != "") TOEMAILID = emailIdFromSettings; else TOEMAILID = SMTPUSERID;
                                                            YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                                                            SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                                            FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                                            WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                                            DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                                            POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();
                                                            DateTime dtFinStart = new DateTime(); ;
                                                            if (FINYEARMONTH != "")
                                                            {
                                                                if (!DateTime.TryParse(FINYEARMONTH, out dtFinStart))
                                                                {
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ", strLogPath, strLogFileName);
                                                                    // This break leaves only the settings loop of the
                                                                    // current code. The pass goes on to the next code,
                                                                    // unlike the receive pass, where it ends the whole
                                                                    // loop.
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ", strLogPath, strLogFileName);
                                                                break;
                                                            }
                                                            strArrValidDates = DATEPERIOD.Split('-');
                                                            strArrFileSequence = CHECKFILESEQUENCE.Split(',');
                                                            strArrFileSequenceDist = CHECKFILESEQUENCEDIST.Split(',');
                                                            strDistId = DIST_ID.PadLeft(2, '0');
                                                            txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " +
                                                            DIST_ERPCODE + " Inspection Started", strLogPath, strLogFileName);
                                                            if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                                            {
                                                                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                                            }
                                                            if (FILENAMING == "1")
                                                            {
                                                                noOfFiles = di.GetFiles("??" + int.Parse(DIST_ID).ToString().PadLeft(2, '0').ToString() + YEAREXTENSION + "??." + FILEEXTENSION).Length;
                                                            }
                                                            else if (FILENAMING == "2")
                                                            {
                                                                noOfFiles = 0;
                                                                // In this pass, naming "2" counts with the
                                                                // distributor's own sequence only, not with the XML
                                                                // sequence.
                                                                for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                                                {
                                                                    noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length;
                                                                }
                                                            }
                                                            else if (FILENAMING == "3")
                                                            {

                                                                noOfFiles = di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "*." + FILEEXTENSION).Length;
                                                            }

                                                            // At least TOTALFILES is enough here. For example, 5
                                                            // files against a requirement of 4 still proceed,
                                                            // while the receive pass needs an exact match.
                                                            if (noOfFiles >= System.Convert.ToInt32(TOTALFILES))
                                                            {
                                                                if (FILENAMING == "2")
                                                                {
                                                                    noOfFiles = 0;
                                                                    for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                                                    {
                                                                        noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length;
                                                                    }
                                                                }

                                                                if (noOfFiles >= System.Convert.ToInt32(TOTALFILES))
                                                                {
                                                                    intLoopCount++;
                                                                    txtToDt.WriteToLogFile("startprocess ", "Dist loop " + intLoopCount.ToString(), strLogPath, strLogFileName);

                                                                    string transactionFileSequence = CHECKFILESEQUENCEDIST.Replace("PRODUCT,RETAILER,", "");
                                                                    transactionFileSequence = transactionFileSequence.Replace(",CLOSINGSTOCK", "");
                                                                    string[] filesToDownload = transactionFileSequence.Split(',');
                                                                    string[] dates = new string[filesToDownload.Length];
                                                                    int j = 0;
                                                                    for (int i = 0; i < filesToDownload.Length; i++)
                                                                    {
                                                                        foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + filesToDownload[i] + "." + FILEEXTENSION))
                                                                        {
                                                                            string[] dateRange = File.ReadAllLines(fiad.FullName);
                                                                            if (dateRange.Length != 0)
                                                                            {
                                                                                if (dateRange[0].Contains("DATERANGE"))
                                                                                {
                                                                                    if ((fiad.Name.Contains("SALE") || fiad.Name.Contains("PURCHASE"))
                                                                                        || fiad.Name.Contains("ADJUSTMENT"))
                                                                                    {
                                                                                        dates[j] = dateRange[0];
                                                                                        j++;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    if (dates.Length > 1)
                                                                    {
                                                                        bool isMatched = true;
                                                                        for (int i = 0; i < j - 1; i++)
                                                                        {
                                                                            if (dates[i] != dates[i + 1])
                                                                            {
                                                                                isMatched = false;
                                                                            }
                                                                        }
                                                                        if (isMatched)
                                                                        {
                                                                            // Differential files are imported from NONFWHCPATH
                                                                            // with no zip step.
                                                                            importFiles(NONFWHCPATH);
                                                                        }
                                                                        else
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE does not match in all files"+System.Environment.NewLine, strLogPath, strLogFileName);

                                                                            MailErrorBody = MailErrorBody + distName + ": " + DIST_ERPCODE + ": DATERANGE does not match in all files <br/>";
                                                                            for (int k = 0; k < filesToDownload.Length; k++)
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", filesToDownload[k] + ": " + dates[k], strLogPath, strLogFileName);
                                                                                MailErrorBody = MailErrorBody + filesToDownload[k] + ": " + dates[k];
                                                                            }

                                                                            // function to copy and delte in rejected path

                                                                            foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_*." + FILEEXTENSION))
                                                                            {
                                                                                // Same rejection move as in the receive pass.
                                                                                // FOLDERPATH now points at NONFWHCPATH, and portal
                                                                                // mode cannot reach this code.
                                                                                if (POSTFIXTIMESTAMP.ToUpper() == "YES")
                                                                                {
                                                                                    string fileName = fiad.Name.Substring(0, fiad.Name.IndexOf('.')) + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "." + FILEEXTENSION;
                                                                                    File.Copy(FOLDERPATH + "\\" + fiad.Name, RejectedFilePath + "\\" + fileName, true);
                                                                                }
                                                                                else
                                                                                    File.Copy(FOLDERPATH + "\\" + fiad.Name, RejectedFilePath + "\\" + fiad.Name, true);
                                                                                File.Delete(FOLDERPATH + "\\" + fiad.Name);
                                                                                list.Remove(FOLDERPATH + "\\" + fiad.Name);
                                                                            }
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", "Files Moved To Rejected Folder", strLogPath, strLogFileName);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        importFiles(NONFWHCPATH);
                                                                    }
                                                                    if (MailErrorBody != "")
                                                                        MailErrorBody = MailErrorBody + " <br/> ";
                                                                }
                                                                else
                                                                {
                                                                    txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files matching but required files missing", strLogPath, strLogFileName);

                                                                    for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                                                    {
                                                                        if (FILENAMING == "1")
                                                                        {
                                                                            if (di.GetFileSystemInfos(strArrFileSequenceDist[i] + strDistId + YEAREXTENSION + "*." + FILEEXTENSION).Length != 1)
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[i] + strDistId + "*." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                                flagAD = false;
                                                                            }
                                                                        }
                                                                        else if (FILENAMING == "2")
                                                                        {
                                                                            if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length != 1)
                                                                            {
                                                                                txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequenceDist[i] + "." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);

                                                                                flagAD = false;
                                                                            }
                                                                            else
                                                                            {
                                                                                // Incomplete-set files are moved from NONFWHCPATH
                                                                                // here, whereas the receive pass moves them from
                                                                                // ReceivePath.
                                                                                if (System.IO.File.Exists(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION))
                                                                                {
                                                                                    System.IO.File.Copy(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" +
                                                                                COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION, true);
                                                                                    System.IO.File.Delete(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequenceDist[i] + "." + FILEEXTENSION);
                                                                                    list.Remove(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                        strArrFileSequenceDist[i] + ".txt");
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Too few files. Each type in the XML sequence is
                                                                // checked, and present naming-2 files are moved to
                                                                // MovedReceiveIncompleteSets.
                                                                txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files", strLogPath, strLogFileName);

                                                                for (int i = 0; i < strArrFileSequence.Length; i++)
                                                                {
                                                                    if (FILENAMING == "1")
                                                                    {
                                                                        if (di.GetFileSystemInfos(strArrFileSequence[i] + strDistId + YEAREXTENSION + "*." + FILEEXTENSION).Length != 1)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequence[i] + strDistId + "*." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                            flagAD = false;
                                                                        }
                                                                    }
                                                                    else if (FILENAMING == "2")
                                                                    {
                                                                        if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                        strArrFileSequence[i] + "." + FILEEXTENSION).Length != 1)
                                                                        {
                                                                            txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequence[i] + "." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                                            flagAD = false;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (System.IO.File.Exists(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                strArrFileSequence[i] + "." + FILEEXTENSION))
                                                                            {
                                                                                System.IO.File.Copy(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                 strArrFileSequence[i] + "." + FILEEXTENSION, MovedReceiveIncompleteSets + "\\" +
                                                                                 COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                 strArrFileSequence[i] + "." + FILEEXTENSION, true);
                                                                                System.IO.File.Delete(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequence[i] + "." + FILEEXTENSION);
                                                                                list.Remove(FOLDERPATH + "\\" + COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                                                    strArrFileSequence[i] + ".txt");
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            txtToDt.WriteToLogFile("MainForm_Load ", distName + " : " +
                                                     DIST_ERPCODE + "Inspection Ended " + System.Environment.NewLine, strLogPath, strLogFileName);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        txtToDt.WriteToLogFile("MainForm_Load ", "Stopped as Importing Running " + System.Environment.NewLine, strLogPath, strLogFileName);
                                                    }
                                                }
                                                // Each code's settings reader is closed before the
                                                // next code runs its queries on conn1.
                                                quR.Close();
                                            }


                                            txtToDt.WriteToLogFile("MainForm_Load ", "End Non FileWiseHashCode Entry Loop "+ System.Environment.NewLine, strLogPath, strLogFileName);

                                            if (IsAlertSystem)
                                            {
                                                // The invariant culture gives English month
                                                // abbreviations and an AM or PM marker whatever the
                                                // machine culture. "hh" is a 12-hour hour.
                                                endTimeEntity.EndTime = System.DateTime.Now.ToString("dd/MMM/yyyy hh:mm tt", CultureInfo.InvariantCulture);
                                                pd.executeUpdateNonQuery(strSQLiteConn, endTimeEntity);
                                            }
                                        }
                                    }
                                    else
                                        txtToDt.WriteToAppLogFile("MainForm_Load SERVER side ", "Needs database connection string "+ System.Environment.NewLine);

                                    if (!IsFileCheckFromPortal)
                                    {
                                        // Closing-stock files still in ReceivePath are moved; di
                                        // may point at NONFWHCPATH by now.
                                        foreach (FileInfo fiad in new DirectoryInfo(ReceivePath).GetFileSystemInfos("*_CLOSINGSTOCK.txt"))
                                        {
                                            // The file is checked again because an earlier rule
                                            // may already have moved it.
                                            if (System.IO.File.Exists(ReceivePath + "\\" + fiad.Name))
                                            {
                                                System.IO.File.Copy(ReceivePath + "\\" + fiad.Name, MovedClosingStockFiles + "\\" + fiad.Name, true);
                                                System.IO.File.Delete(ReceivePath + "\\" + fiad.Name);
                                                list.Remove(ReceivePath + "\\" + fiad.Name);
                                            }
                                        }

                                        // File.Delete does not throw when the file is absent.
                                        // Removing the path from list stops schema.ini from being
                                        // reported as an unclaimed file.
                                        System.IO.File.Delete(ReceivePath + "\\schema.ini");
                                        list.Remove(ReceivePath + "\\schema.ini");
                                        // Anything still in the list and on disk was not claimed by
                                        // any rule above. It is moved to MovedOtherFiles and named
                                        // in the mail.
                                        if (list.Exists(File.Exists))
                                        {
                                            // The heading is added only when at least one listed
                                            // file still exists, so the mail has no empty section.
                                            MailErrorBody = MailErrorBody + "Following File Moved to MovedOtherFiles folder <br/> ";
                                            txtToDt.WriteToLogFile("MainForm_Load ", "Following File Moved to MovedOtherFiles folder " + System.Environment.NewLine, strLogPath, strLogFileName);
                                        }
                                        foreach (string strFile in list)
                                        {
                                            if (System.IO.File.Exists(strFile))
                                            {
                                                string sFileName = Path.GetFileName(strFile);

                                                // Each leftover is moved with overwrite and named in
                                                // both the mail text and the log.
                                                System.IO.File.Copy(strFile, MovedOtherFiles + "\\" + sFileName, true);
                                                System.IO.File.Delete(strFile);
                                                MailErrorBody = MailErrorBody + sFileName + " <br/> ";
                                                txtToDt.WriteToLogFile("MainForm_Load ", sFileName + System.Environment.NewLine, strLogPath, strLogFileName);
                                            }
                                        }
                                        // The whole collected mail text also goes to the
                                        // consolidated log, whether or not a mail is sent.
                                        txtToDt.WriteToConsolidatedLogFile("MainForm_Load ", MailErrorBody);
                                    }
                                    // SENDMAILFLAG and TOEMAILID get values only inside the
                                    // distributor loops or the CLIENT branch. The mail goes out
                                    // only outside portal mode and only when some error text was
                                    // collected.
                                    if (SENDMAILFLAG.ToUpper() == "YES" && MailErrorBody.Trim() != string.Empty)
                                    {
                                        if (!IsFileCheckFromPortal)
                                        {
                                            sendMail(TOEMAILID, VERIFIEDFOLDERPATH, COMPANYALIAS + " Error Log " + System.DateTime.Now.ToString(), MailErrorBody);
                                        }
                                     }
                                    if (!IsFileCheckFromPortal)
                                    {
                                        if (IsAlertSystem)
                                        {
                                            DirectoryInfo dir = new DirectoryInfo(ReceivePath);

                                            // Counts the .txt files still in ReceivePath and
                                            // reports the number, then writes the Ended entry.
                                            int intFilesInReceive = dir.GetFiles("*.txt").Length;
                                            if (!IsFileCheckFromPortal)
                                            {
                                                pd.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "No. of files in Receive " + intFilesInReceive.ToString(), "0", 0,  "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                                pd.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "Ended", "0", 0,  "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                                            }

                                        }

                                    }
                                }
                                else
                                {
                                    // Reached when IMPORTINGPROCESS was not "0" at the start, so
                                    // no distributor was inspected.
                                    txtToDt.WriteToLogFile("MainForm_Load ", "Stopped as Importing Running "+ System.Environment.NewLine, strLogPath, strLogFileName);
                                }

                            }
                            else if (IMPORTAT == "CLIENT")
                            {
                                txtToDt.WriteToLogFile("Run At ", "CLIENT ", strLogPath, strLogFileName);

                                // DistSettings.xml is read between the two calls on
                                // encryptDecryptSettings. The second call runs only if ReadXml
                                // succeeds.
                                encryptDecryptSettings.SetDecryptSchedular(distFilePath);
                                dsDistXML.ReadXml(distFilePath);
                                dtDistXML = dsDistXML.Tables["DistSettings"];
                                encryptDecryptSettings.SetEncryptSchedular(distFilePath);
                                // CLIENT values mix both files: identity and naming come from the
                                // client settings XML, while the folder, count, type and mail flag
                                // come from DistSettings.
                                COMPANYALIAS = dtXML.Rows[0]["COMPANYALIAS"].ToString();
                                DIST_ERPCODE = dtXML.Rows[0]["DIST_ERPCODE"].ToString();
                                DIST_ID = dtXML.Rows[0]["DIST_ID"].ToString();
                                FOLDERPATH = dtDistXML.Rows[0]["FOLDERPATH"].ToString();
                                VERIFIEDFOLDERPATH = dtDistXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                                TOTALFILES = dtDistXML.Rows[0]["TOTALFILES"].ToString();
                                FILETYPE = dtDistXML.Rows[0]["FILETYPE"].ToString();
                                FILEEXTENSION = dtDistXML.Rows[0]["FILEEXTENSION"].ToString();
                                DISTDATEFORMAT = dtDistXML.Rows[0]["DATEFORMAT"].ToString();

                                FILENAMING = dtXML.Rows[0]["FILENAMING"].ToString();
                                CHECKFILESEQUENCE = dtXML.Rows[0]["CHECKFILESEQUENCE"].ToString();
                                CHECKBYPRODUCT = dtDistXML.Rows[0]["CHECKBYPRODUCT"].ToString();
                                DATEPERIOD = dtXML.Rows[0]["DATEPERIOD"].ToString();
                                SENDMAILFLAG = dtDistXML.Rows[0]["SENDMAILFLAG"].ToString();
                                SMTPSERVER = dtXML.Rows[0]["SMTPSERVER"].ToString();
                                SMTPSERVERPORT = dtXML.Rows[0]["SMTPSERVERPORT"].ToString();
                                SMTPUSERID = dtXML.Rows[0]["SMTPUSERID"].ToString();
                                SMTPPWD = dtXML.Rows[0]["SMTPPASSWORD"].ToString();
                                // A non-empty ERRORLOGEMAILID in DistSettings takes priority over
                                // the SMTP user ID.
                                if (dtDistXML.Rows[0]["ERRORLOGEMAILID"].ToString() != "")
                                    TOEMAILID = dtDistXML.Rows[0]["ERRORLOGEMAILID"].ToString();
                                else
                                    TOEMAILID = SMTPUSERID;
                                YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                                SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                                FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                                WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();
                                DUPLICATEVOUCHERCHECK = dtXML.Rows[0]["DUPLICATEVOUCHERCHECK"].ToString();
                                POSTDATECHECK = dtXML.Rows[0]["POSTDATECHECK"].ToString();

                                DateTime dtFinStart = new DateTime(); ;
                                if (FINYEARMONTH != "")
                                {
                                    // Unlike the server branch, a bad or absent financial year
                                    // start does not stop inspection. It adds a mail line and
                                    // clears flagAllFiles.
                                    if (!DateTime.TryParse(FINYEARMONTH, out dtFinStart))
                                    {
                                        MailErrorBody = MailErrorBody + "Financial Year Start date not valid <br/> ";
                                        txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not valid ", strLogPath, strLogFileName);
                                        flagAllFiles = false;
                                    }
                                }
                                else
                                {
                                    MailErrorBody = MailErrorBody + "Financial Year Start date not provided <br/> ";
                                    txtToDt.WriteToLogFile("MainForm_Load ", " Financial Year Start date not provided ", strLogPath, strLogFileName);
                                    flagAllFiles = false;
                                }
                                strArrValidDates = DATEPERIOD.Split('-');
                                // In CLIENT mode, the XML sequence also serves as the
                                // distributor's own sequence.
                                strArrFileSequenceDist = CHECKFILESEQUENCE.Split(',');
                                // An empty FOLDERPATH leaves di pointing at the folder scanned
                                // earlier.
                                if (FOLDERPATH != "")
                                    di = new DirectoryInfo(FOLDERPATH);
                                strDistId = DIST_ID.PadLeft(2, '0');
                                txtToDt.WriteToLogFile("MainForm_Load ", DIST_ERPCODE + " Inspection Started", strLogPath, strLogFileName);
                                if (VERIFIEDFOLDERPATH != "")
                                {
                                    if (!Directory.Exists(VERIFIEDFOLDERPATH))
                                    {
                                        Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                                    }
                                }
                                if (di != null)
                                {
                                    if (FILENAMING == "1")
                                    {
                                        // The CLIENT naming "1" pattern is looser than the server
                                        // one: any text around the two-digit ID, with no year
                                        // part.
                                        noOfFiles = di.GetFiles("*" + strDistId + "*." + FILEEXTENSION).Length;
                                    }
                                    else if (FILENAMING == "2")
                                    {
                                        for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                        {
                                            noOfFiles = noOfFiles + di.GetFiles(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length;
                                        }
                                    }
                                    // An exact count is required, as in the server receive pass.
                                    if (noOfFiles == System.Convert.ToInt32(TOTALFILES))
                                    {
                                        string transactionFileSequence = CHECKFILESEQUENCE.Replace("PRODUCT,RETAILER,", "");
                                        transactionFileSequence = transactionFileSequence.Replace(",CLOSINGSTOCK", "");
                                        string[] filesToDownload = transactionFileSequence.Split(',');
                                        string[] dates = new string[filesToDownload.Length];
                                        int j = 0;
                                        for (int i = 0; i < filesToDownload.Length; i++)
                                        {
                                            foreach (FileInfo fiad in di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" + filesToDownload[i] + "." + FILEEXTENSION))
                                            {
                                                string[] dateRange = File.ReadAllLines(fiad.FullName);
                                                if (dateRange.Length != 0)
                                                {
                                                    if (dateRange[0].Contains("DATERANGE"))
                                                    {
                                                        if ((fiad.Name.Contains("SALE") || fiad.Name.Contains("PURCHASE"))
                                                                    || fiad.Name.Contains("ADJUSTMENT"))
                                                        {
                                                            dates[j] = dateRange[0];
                                                            j++;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        // The test counts the collected DATERANGE lines, not the
                                        // array size. With fewer than two lines the set is
                                        // imported without comparison.
                                        if (j > 1)
                                        {
                                            bool isMatched = true;
                                            for (int i = 0; i < j - 1; i++)
                                            {
                                                if (dates[i] != dates[i + 1])
                                                {
                                                    isMatched = false;
                                                }
                                            }
                                            if (isMatched)
                                            {
                                                if (IsCreateZipForMailData) Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                                importFiles(FOLDERPATH);
                                            }
                                            else
                                            {
                                                // A mismatch in CLIENT mode only logs. The files
                                                // stay in place and nothing is added to the mail
                                                // text.
                                                txtToDt.WriteToLogFile("MainForm_Load ", "DATERANGE does not match in all files", strLogPath, strLogFileName);
                                                for (int k = 0; k < filesToDownload.Length; k++)
                                                {
                                                    txtToDt.WriteToLogFile("MainForm_Load ", filesToDownload[k] + ": " + dates[k], strLogPath, strLogFileName);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (IsCreateZipForMailData) Zip(FOLDERPATH, MailUploadedData, DIST_ERPCODE);
                                            importFiles(FOLDERPATH);
                                        }

                                    }
                                    else
                                    {
                                        // A wrong count only logs the missing files. CLIENT mode
                                        // moves nothing.
                                        txtToDt.WriteToLogFile("MainForm_Load ", "No. of Files does not match requirement of " + TOTALFILES + " files", strLogPath, strLogFileName);
                                        for (int i = 0; i < strArrFileSequenceDist.Length; i++)
                                        {
                                            if (FILENAMING == "1")
                                            {
                                                if (di.GetFileSystemInfos(strArrFileSequenceDist[i] + strDistId + "*." + FILEEXTENSION).Length != 1)
                                                {
                                                    txtToDt.WriteToLogFile("MainForm_Load ", strArrFileSequenceDist[i] + strDistId + "*." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                }
                                            }
                                            else if (FILENAMING == "2")
                                            {
                                                if (di.GetFileSystemInfos(COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                    strArrFileSequenceDist[i] + "." + FILEEXTENSION).Length != 1)
                                                {
                                                    txtToDt.WriteToLogFile("MainForm_Load ", COMPANYALIAS + "_" + DIST_ERPCODE + "_" +
                                                        strArrFileSequenceDist[i] + "." + FILEEXTENSION + " file not present", strLogPath, strLogFileName);
                                                }
                                            }
                                        }
                                    }

                                }
                                txtToDt.WriteToLogFile("MainForm_Load ", "Inspection Ended"+ System.Environment.NewLine, strLogPath, strLogFileName);
                            }
                        }
                        // conn may be left open by the receive pass, so it is closed here if
                        // needed.
                        if (conn.State == System.Data.ConnectionState.Open)
                        {
                            conn.Close();
                        }


                        if (!string.IsNullOrEmpty(strDaywiseTransactionCheck) && strDaywiseTransactionCheck.ToUpper() == "YES")
                        {
                            // Runs on the verified folder from the settings, after the inspection
                            // passes are done.
                            DaywiseTransactionCheck(VERIFIEDFOLDERPATH);
                        }
                        else
                        {
                            txtToDt.WriteToLogFile("MainForm_Load ", "In App config file Value of Key DaywiseTransactionCheck Is NO: ", strLogPath, strLogFileName);
                        }

                    }
                    else
                    {
                        // The missing folders are logged as a comma-led list, for example
                        // ",C:\Import,C:\Receive".
                        txtToDt.WriteToLogFile("MainForm_Load ", "Folder does not Exist :" + strMissingFolders, strLogPath, strLogFileName);
                        txtToDt.WriteToLogFile("MainForm_Load ", "Settings does not Exist :" + strMissingSettings, strLogPath, strLogFileName);

                    }



                    // Runs after both inspection and the missing-settings branch, so the
                    // rejected-entries procedure can run even when inspection was skipped.
                    if (IMPORTAT == "SERVER")
                    {
                        if (!IsFileCheckFromPortal)
                        {
                            if (CALLREJECTEDFILEMAILPROC.ToUpper().Equals("TRUE"))
                            {
                                if (conn1.State == System.Data.ConnectionState.Closed)
                                    conn1.Open();

                                txtToDt.WriteToLogFile("MainForm_Load ", "Start Calling proc for Rejected Mail :", strLogPath, strLogFileName);

                                // OBJECT_ID with type 'P' checks that the procedure exists before
                                // it is executed, so a database without it is skipped quietly.
                                String sql_pro = " SELECT count(*) FROM "
                                           + " sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[prInsertRejectedEntriesInFWHC]')  AND type in (N'P')";
                                OdbcCommand odbcProcExistsCommand = new OdbcCommand(sql_pro, this.conn1);
                                int resultCount = Convert.ToInt32(odbcProcExistsCommand.ExecuteScalar());
                                if (resultCount > 0)
                                {
                                    try
                                    {
                                        string sqlQr = "exec [prInsertRejectedEntriesInFWHC] ";
                                        OdbcCommand myCommandRej = new OdbcCommand();
                                        myCommandRej.CommandText = sqlQr;
                                        // A CommandTimeout of 0 means no time limit, so a long
                                        // procedure run is not cut off.
                                        myCommandRej.CommandTimeout = 0;
                                        myCommandRej.Connection = conn1;
                                        myCommandRej.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors from the procedure are logged and not thrown
                                        // again, so the run still reaches the finally block. The
                                        // message is passed first and the time second.
                                        txtToDt.WriteToLogFile("FileInspection:EntryInFileWiseHashCode()," +
                                            "Error while executing prInsertRejectedEntriesInFWHC procedure, Error:" + ex.Message
                                        , System.DateTime.Now.ToString(), logFilePath, logFileName);
                                    }
                                }

                                txtToDt.WriteToLogFile("MainForm_Load ", "End Calling proc for Rejected Mail :"+ System.Environment.NewLine, strLogPath, strLogFileName);
                            }
                        }
                    }


                }
                else
                {
                    // Reached when another copy was found. No setting is checked against the
                    // folders and no file is moved.
                    txtToDt.WriteToLogFile("MainForm_Load ", "Application Already Running "+ System.Environment.NewLine, strLogPath, strLogFileName);

                }
            }
            catch (Exception app_ex)
            {
                // Logs the last distributor code set before the exception. The app log gets the
                // message together with dist_code.
                txtToDt.WriteToLogFile("MainForm_Load ", DIST_ERPCODE + "Inspection Ended "+ System.Environment.NewLine, strLogPath, strLogFileName);
                txtToDt.WriteToAppLogFile("startProcess : " + dist_code + " ", app_ex.Message);
                if (!IsFileCheckFromPortal)
                {
                    if (IsAlertSystem)
                    {
                        ProcessDML pd = new ProcessDML();

                        // If ReceivePath was never loaded, this constructor throws. The exception
                        // then leaves the method after the finally block runs.
                        DirectoryInfo dir = new DirectoryInfo(ReceivePath);

                        int intFilesInReceive = dir.GetFiles("*.txt").Length;
                        pd.AddEntryInMonitoringDatabase(strSQLiteConn, COMPANYALIAS, 0, IFIToolEXEPath + "\\Log\\", logFile, "Info", "No. of files in Receive " + intFilesInReceive.ToString(), "0", 0, "FileInspection_IFI", "", "", System.Configuration.ConfigurationSettings.AppSettings["ProjectForAlert"].ToString());
                    }
                }
            }
            finally
            {
                // Always runs, after a finished run, a skipped run or an exception. No sender or
                // event arguments are passed.
                OnApplicationExit(null,null);
            }
        }
    }
}
