/*
 * Declares part of the partial MainForm class's state: a static file stream, string arrays, data
 * tables and two ODBC connections, all starting as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using MonitoringProcess;
using Ionic.Zip;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Mail;

namespace FileInspectionLibrary
{
    //! <summary>
    //! Performing Inspection process 
    //! </summary>
    public partial class MainForm
    {
        #region Local Variables
        // The other fields, with their initial values, are declared in MainForm.Split.cs.

        public static event EventHandler ApplicationExit;

        private string[] fileList;

        /// <summary>
        /// Static, so one stream is shared by every MainForm instance rather than each form having
        /// its own.
        /// </summary>
        static FileStream writer;

        /// <summary>
        /// These arrays start as null, so they must be assigned before any element is read.
        /// </summary>
        private string[] strArrVERIFYNUMERIC;
        private string[] strArrDATEFORMATVERIFY;
        private string[] strArrValidDates;
        private string[] strArrFileSequence;
        private string[] strArrFileSequenceDist;
        private string[] strArrVERIFYINTEGER;
        private string[] strArrDATEVERIFY;
        private string[] strArrVERIFYDECIMAL;

        DirectoryInfo di;

        DataTable dtXMLRetailer, dtXMLProduct, dtXMLSales, dtXMLPurchase, dtXMLOtherTrans,
                dtXMLOutstanding, dtXMLBill, dtXMLClosingStock, dtXMLReturn, dtXMLCompanyPurchase;

        /// <summary>
        /// Both connections start as null, and each must be created and opened before use.
        /// </summary>
        OdbcConnection conn, conn1;

        private DataTable dtPRODUCT, dtRETAILER, dtSALES, dtBILL, dtOUTSTANDING, dtRETURN, dtCLOSINGS;
        #endregion
    }
}
