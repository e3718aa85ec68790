using FileInspectionLibrary.QueryClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using MonitoringProcess;
using Ionic.Zip;
using IFI.Common.Interface;
using static IFI.Common.Interface.CommonClasses;
using System.Text;
using System.Linq;
using FileInspectionLibrary.InspectionClasses;
using System.Security.Cryptography;
using System.Net.Mail;
using FileInspectionLibrary.ClassLibrary;

namespace FileInspectionLibrary
{
    //! <summary>
    //! Performing Inspection process 
    //! </summary>
    public partial class MainForm
    {
        #region Local Variables
        //added in 2020 version--start --for files from portal
        private bool IsFileCheckFromPortal;
        private string strIFIToolEXEPath;
        private string strFileFromPortal;
        //added in 2020 version--end - for files from portal

        private string logFilePath, logFileName; //added in 2020 version - for monitoring forms log data stored in CSV
        /// <summary>
        /// Until assigned, both dates hold DateTime.MinValue, so a range built from unset dates
        /// starts at the earliest possible value.
        /// </summary>
        private DateTime FileStartDate; //added in 2020 version -- to select log files for particular period
        private DateTime FileToDate; //added in 2020 version -- to select log files for particular period
        private DataTable dtProcMonitoringdetails;//addedin 2020 version --for log file data load in datatable
        private string strProcessMonitoringCSVPath;
        /// <summary>
        /// The event is static, so a handler stays referenced, and its object stays alive, until it
        /// is removed; subscribers should unsubscribe when they are done.
        /// </summary>
        public static event EventHandler ApplicationExit;
        private string logFile;
        private GenericLogger genericLogger;

        //added as per new report gemnext
        private string strSQLiteConn;
        private string sqlConString;

        private string[] fileList;
        IFICommonClass ifiCommonClass;

        /// <summary>
        /// This stream is static, so every MainForm instance shares it; opening, writing or closing
        /// it through one instance affects all others.
        /// </summary>
        static FileStream writer;
        /// <summary>
        /// These reader and writer objects are disposable; once created they keep their underlying
        /// stream open until closed or disposed.
        /// </summary>
        StreamWriter streamWriter;
        StreamReader r;
        private Encoding _Detected;

        /// <summary>
        /// TripleDES is disposable and holds key material; whichever code creates the instance owns
        /// disposing it.
        /// </summary>
        TripleDES tdes;
        EncryptDecryptSettings enden;

        private string IMPORTAT;
        private string COMPANYALIAS;
        private string DIST_ERPCODE;
        private string DIST_ID;
        private string CUSTOMER;
        private string FOLDERPATH;
        private string NONFWHCPATH;
        private string IFIToolEXEPath;
        private string ImportPath;

        private string ReceivePath;
        private string InspectedFilePath;
        private string PeriodRejectedDiffPath;
        private string PeriodRejectedOldPath;
        private string RejectedFilePath;
        private string ReceiveFinalPath;
        private string COLUMNSEPARATOR;
        private string FIELDSEPARATOR;

        private string strMonitoringExePath;
        private string SAPLMAILERPATH;
        private string ITEM;
        private string PURCHASE;
        private string SALES;
        private string OTHERTRNS;

        private string DATEFORMATVERIFY;
        private string DATEVERIFY;
        private string FINYEARMONTH;
        private string WHOLEFILEFOLDERPATH;
        private string TemplateImportPath;
        private string POSTFIXTIMESTAMP;
        private string InactiveDistributorPath;
        private string strBACKUPTXTPATH;

        private string VERIFYNUMERIC, FILENAMING, TOTALFILES, VERIFYINTEGER, SPLITFILEPERIOD, FILETYPE, FILEEXTENSION, DISTDATEFORMAT, VERIFYDECIMAL;
        /*Added Data Inspection*/
        private string VERIFIEDFOLDERPATH;
        private string CHECKFILESEQUENCE;
        private string CHECKFILESEQUENCEDIST;
        private string DATEPERIOD;

        private string MailErrorBody;
        private string SENDMAILFLAG;
        private string CHECKBYPRODUCT;
        private string YEAREXTENSION;
        private string SMTPSERVER;
        private string SMTPSERVERPORT;
        private string SMTPUSERID;
        private string SMTPPWD;
        private string TOEMAILID;
        private string DUPLICATEVOUCHERCHECK;
        private string POSTDATECHECK;

        /// <summary>
        /// All these flags start false on every new instance; values set during one run stay set on
        /// this instance unless code resets them.
        /// </summary>
        private bool flagAD = false;
        private bool flagPR = false, flagDN = false, flagIN = false, flagOT = false, flagBL = false, flagOS = false, flagCL = false, flagINReturn = false;
        private bool flag = false, DataflagIN = false, DataFlagOT = false;
        private bool flagAllFiles = false;

        private bool flagCOMDN = false;
        private bool flagAllFoldersExist = false;
        private bool flagAllSettings = false;

        /*Added flagApplyCutOffDateDiff to apply date based on flag for 10 days cut off for differential files*/
        private bool flagApplyCutOffDateDiff = false;
        private string validName;
        private string strMissingFolders;
        private string strMissingSettings;
        private string ClientAlias;

        /// <summary>
        /// The arrays are null until assigned, so reading Length or indexing before they are filled
        /// throws NullReferenceException.
        /// </summary>
        private string[] strArrVERIFYNUMERIC;
        private string[] strArrDATEFORMATVERIFY;
        private string[] strArrValidDates;
        private string[] strArrFileSequence;
        private string[] strArrFileSequenceDist;
        private string[] strArrVERIFYINTEGER;
        private string[] strArrDATEVERIFY;
        private string[] strArrVERIFYDECIMAL;

        /// <summary>
        /// Starts at zero until a count is stored.
        /// </summary>
        private int noOfFiles;
        DirectoryInfo di;
        TextToDataTable txtToDt;

        DataTable dtXML, dtDistXML, dtXMLRetailer, dtXMLProduct, dtXMLSales, dtXMLPurchase, dtXMLOtherTrans,
                dtXMLOutstanding, dtXMLBill, dtXMLClosingStock, dtXMLReturn, dtXMLCompanyPurcahse;

        DataSet dsXML, dsDistXML;

        /// <summary>
        /// Each connection is disposable, and an open one keeps a pooled ODBC connection busy until
        /// it is closed.
        /// </summary>
        OdbcConnection conn, conn1;
        string ConString;

        string test_string;

        bool firstSplitImport, IsApprovalRequired, IsDifferentialImport;

        bool IsPostDatedData, IsTemplateImporting, InactiveDistributors, IsAlertSystem, IsCreateZipForMailData;

        bool IsCustomerLinkWithoutLocation;

        private string emailIdFromSettings;

        private string distName;

        //Added in gemnext--start
        private string strCMP_PRIMARYFILE;
        private string CALLREJECTEDFILEMAILPROC;
        //Added in gemnext--end

        private string strIMPORTINGPROCESS;

        /// <summary>
        /// Both limits start at zero until set.
        /// </summary>
        private int intADUNKLimit, intPRUNKLimit;

        /// <summary>
        /// Each table is null until created or loaded, so it must be assigned before its rows are
        /// read.
        /// </summary>
        private DataTable dtPRODUCT, dtRETAILER, dtSALES, dtBILL, dtOUTSTANDING, dtRETURN, dtCLOSINGS;

        //added for import all path in 1.3 version
        private string workingDirectory;
        private string settingsFilePath;
        private string distFilePath;
        private string strServerdateFormat;
        private string strDistDateFormat;
        private string strDiffCutOffDate;

        private string strCommonDateFormat;
        private bool returnPeriodFlag;
        private bool isDiffImportDist;
        private bool isFileForDiff;
        private bool isFileForOld;
        private bool isNonFWHCImportStart;
        private bool isDuplicateFile;
        private string strNotificationMessage;
        private string MovedReceiveIncompleteSets;
        private string MovedClosingStockFiles;
        private string MovedOtherFiles;
        private string MailUploadedData;
        private string MovedBlankFiles;
        /// <summary>
        /// Null until created; adding to it before assignment throws.
        /// </summary>
        private List<string> list;
        #endregion
    }
}
