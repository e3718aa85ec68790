/*
 * Records each inspected distributor file in the FileWiseHashCode table, keyed by file name, file
 * type, distributor id and a hash of the file's text, and then moves the file out of FOLDERPATH.
 * EntryInFileWiseHashCode reads the file, hashes it with getMd5Hash and compares that hash with
 * the latest one stored today for the same name and type. It then takes one of three paths. An
 * invalid file gets a rejected row and goes to the rejected folder. Changed content gets a new row
 * with date range and month sale totals, the approval procedure, a size update and an optional
 * daily split. Unchanged content copies or touches the earlier row according to its import,
 * rejected and post-dated flags. SetQueryParameters binds every statement's positional markers,
 * and all paths share form state such as conn1, list, strNotificationMessage, the folder paths and
 * the IsApprovalRequired, IsDifferentialImport and IsFileCheckFromPortal flags.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Data.Odbc;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Security.Cryptography;
using Ionic.Zip;
using Ionic.Zlib;
using MonitoringProcess;
using CallaTo;

namespace FileInspectionLibrary
{
    public partial class MainForm
    {
        /// <summary>
        /// Binds values to the command's ? markers. ODBC binds by position, not by name, so the
        /// order of values must match the order of the markers in the SQL text; the names p0, p1
        /// and so on are only labels.
        /// </summary>
        private static void SetQueryParameters(OdbcCommand command, params string[] values)
        {
            // Clearing first lets one command object be reused for several statements in a row, as
            // cmd is below, without parameters from the previous statement staying attached.
            command.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                // A null argument is bound as an empty string instead of a null value.
                command.Parameters.AddWithValue("p" + i, values[i] ?? "");
            }
        }

        /// <summary>
        /// Handles one file. distId may carry a suffix after an underscore, dtData holds the file's
        /// parsed rows for the date range and sale totals, and flagValidFile false sends the file
        /// down the reject path.
        /// </summary>
        private void EntryInFileWiseHashCode(string distId, string filename, string selection, DataTable dtData, bool flagValidFile)
        {
            string suffixDistId = "";
            // Splits at the first underscore only: "123_4" gives distId "123" and suffix "4", and
            // "1_2_3" gives "1" and "2_3". A non-empty suffix later stops the file from being
            // moved out of FOLDERPATH.
            if (distId.Contains("_"))
            {
                suffixDistId = distId.Substring(distId.IndexOf("_") + 1);
                distId = distId.Substring(0, distId.IndexOf("_"));
            }
            //if file check from Portal, change here
            if (IsFileCheckFromPortal)
            {
                // For portal checks the file is read from strFileFromPortal instead of the usual
                // receive path.
                ReceivePath = strFileFromPortal;
            }
            // When isNonFWHCImportStart is set, nothing is read or written to the database; only
            // the final else-if branch runs and moves the file.
            if (!isNonFWHCImportStart)
            {
                try
                {
                    // The shared connection is opened only when it is closed, so an already open
                    // conn1 is reused as it is.
                    if (conn1.State == System.Data.ConnectionState.Closed)
                        conn1.Open();
                    // The id is left-padded with zeros to 15 characters, so "123" becomes twelve
                    // zeros followed by 123. Longer ids are left unchanged. The padded form is
                    // what every query and insert below uses.
                    distId = distId.PadLeft(15, '0');

                    string detectedEncoding = "";
                    string fileContent = "";
                    string lastImportHashCode = "";
                    string previousFileSize = "";
                    double lastMonthTotalSale = 0;
                    double currentMonthTotalSale = 0;

                    string fullFilePath = ReceivePath + "\\" + filename;
                    // fileInformation supplies the byte length that is turned into the FileSize
                    // text after the approval procedure.
                    System.IO.FileInfo fileInformation = new System.IO.FileInfo(fullFilePath);

                    // The whole file is read as text with Encoding.Default, and the hash below is
                    // computed from this decoded text rather than from the raw bytes. The reader
                    // is also kept in the field r.
                    using (StreamReader sr = r = new StreamReader(ReceivePath + filename, Encoding.Default))
                    {
                        fileContent = r.ReadToEnd();
                        // StreamReader looks for a byte-order mark by default, so CurrentEncoding
                        // after reading reflects any mark found, or Encoding.Default otherwise.
                        _Detected = r.CurrentEncoding;
                        detectedEncoding = _Detected.WebName;
                    }
                    r.Close();
                    r.Dispose();
                    // This hash is compared with the stored hashes below and written into every
                    // new row.
                    string currentImportHashCode = getMd5Hash(fileContent);

                    // Gets the most recent hash stored today for this name and type. Style 120
                    // turns both dates into yyyy-mm-dd text, so the time of day is ignored. The
                    // distributor is not part of this filter.
                    OdbcCommand command = new OdbcCommand("SELECT HASHCODE FROM FileWiseHashCode WHERE FileName = ? and FileType=? and CONVERT(varchar(10),lastimportdate,120) = CONVERT(varchar(10),getdate(),120) order by LastImportDate desc", conn1);
                    SetQueryParameters(command, filename, selection);
                    object result = command.ExecuteScalar();
                    // With no row stored today the previous hash is empty, and the file is treated
                    // as changed.
                    if (result == null || result == DBNull.Value)
                    {
                        lastImportHashCode = "";
                    }
                    else
                    {
                        lastImportHashCode = result.ToString();
                    }

                    // Reject path: the file failed validation upstream.
                    if (flagValidFile == false)
                    {
                        // The distributor name is added once, followed by a colon, and each
                        // rejected type is appended after it at the end of this branch, giving
                        // text such as "Name:SALE,PURCHASE,".
                        if (!strNotificationMessage.Contains(distName))
                            strNotificationMessage = strNotificationMessage + distName + ":";
                        // Portal checks only extend the notification text; they write no row and
                        // move no file.
                        if (!IsFileCheckFromPortal)
                        {
                            // The insert has no column list, so the values must follow the table's
                            // column order. Here Approved is 'false' and Rejected 'true'. The two
                            // booleans are written with bool.ToString, so they become 'True' or
                            // 'False'.
                            string invalidFileHashCodeInsertCmd = "insert into FileWiseHashCode values(?,?,?,getdate(),?,null,null,null,null,null,null,null,'false','true',null,null,'false','" + IsPostDatedData.ToString() + "',null,?,?,'" + txtToDt.isDateRange.ToString() + "')";
                            OdbcCommand cmd = new OdbcCommand();
                            cmd.Connection = conn1;
                            cmd.CommandText = invalidFileHashCodeInsertCmd;
                            // Six values fill the six markers in order: file name, hash,
                            // distributor id, file type, range start and range end.
                            SetQueryParameters(cmd, filename, currentImportHashCode, distId, selection, txtToDt.strDateRangeFromDate, txtToDt.strDateRangeToDate);
                            cmd.ExecuteNonQuery();

                            // ToUpper makes the YES test case-insensitive. A file name with no dot
                            // makes IndexOf return -1 and Substring throw, which lands in the
                            // outer catch after the reject row has already been inserted.
                            if (POSTFIXTIMESTAMP.ToUpper() == "YES")
                            {
                                // The timestamp replaces everything from the first dot onward and
                                // uses a 24-hour clock. For example "a.b.txt" becomes
                                // "a_20240101213000." plus FILEEXTENSION.
                                string newFileName = filename.Substring(0, filename.IndexOf('.')) + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "." + FILEEXTENSION;
                                // Copying with overwrite and then deleting moves the file and
                                // replaces any file of the same name already in the rejected
                                // folder.
                                File.Copy(FOLDERPATH + "\\" + filename, RejectedFilePath + "\\" + newFileName, true);
                            }
                            else
                                File.Copy(FOLDERPATH + "\\" + filename, RejectedFilePath + "\\" + filename, true);

                            File.Delete(FOLDERPATH + "\\" + filename);
                            // list holds the paths still waiting to be processed, so it is kept in
                            // step with the folder and the file is not picked up again.
                            list.Remove(FOLDERPATH + "\\" + filename);
                        }
                        // The file type is appended for portal checks as well.
                        strNotificationMessage = strNotificationMessage + selection + ",";
                    }
                    else
                    {
                        // Getting Last Month year and Current Month Year for Sale files
                        DateTime lastMonthYear = new DateTime();
                        DateTime currentMonthYear = new DateTime();
                        // AddMonths keeps the day where it can and otherwise clamps it, so the
                        // 31st of a month becomes the last day of a shorter previous month. Only
                        // the month and year are used later.
                        lastMonthYear = System.DateTime.Today.AddMonths(-1);
                        currentMonthYear = System.DateTime.Today;
                        OdbcCommand cmd = new OdbcCommand();
                        // Changed-content path. Unchanged content goes to the else branch further
                        // down.
                        if (lastImportHashCode != currentImportHashCode)
                        {
                            // Reads the latest stored size for this file, distributor and type
                            // from any day, to show as the previous size.
                            command = new OdbcCommand("SELECT top 1 FileSize FROM FileWiseHashCode where filename=? and distributorid=? and FileType=? order by LastImportDate desc ", conn1);
                            SetQueryParameters(command, filename, distId, selection);
                            result = command.ExecuteScalar();
                            if (result == null || result == DBNull.Value)
                            {
                                previousFileSize = "";
                            }
                            else
                            {
                                previousFileSize = result.ToString();
                                // FileSize is stored as "current - previous". A plain value such
                                // as "10KB" becomes " - 10KB". When a dash is already present,
                                // only the trimmed text after the first dash is kept behind a new
                                // " - ".
                                if (!previousFileSize.Contains("-"))
                                {
                                    previousFileSize = " - " + previousFileSize;
                                }
                                else
                                {
                                    previousFileSize = " - " + previousFileSize.Substring(previousFileSize.IndexOf('-') + 1).Trim();
                                }
                            }

                            // Getting sum of values for Date Range validation
                            string LastMonthTotalSales = "0";
                            string StrCurrentMonthTotalSales = "0";
                            // The range values are spliced straight into the insert text, so they
                            // must be valid SQL literals. They start as an empty quoted string,
                            // become quoted dates, or become NULL for an empty file or a table
                            // with no rows. They stay as the empty quoted string when dtData is
                            // null or the file type is not one of those handled below.
                            string strMinDate = "''";
                            string strMaxDate = "''";

                            if (fileContent.ToString() != "")
                            {
                                if (dtData != null)
                                {
                                    if (dtData.Rows.Count > 0)
                                    {
                                        try
                                        {

                                            // Only these types carry voucherdate and salequantity
                                            // columns: codes starting with IN, OT or DN, plus
                                            // SALE, PURCHASE and ADJUSTMENT exactly. Other types
                                            // keep both sale totals at 0.
                                            if (selection.StartsWith("IN") || selection.StartsWith("OT") || selection == "SALE" || selection.StartsWith("DN") || selection == "PURCHASE" || selection == "ADJUSTMENT")
                                            {
                                                // Three helper columns hold the typed date, the
                                                // month key and the numeric quantity so that
                                                // DataTable.Compute can aggregate them. They are
                                                // removed again at the end of this block.
                                                dtData.Columns.Add("DateStr", typeof(DateTime));
                                                dtData.Columns.Add("DateStrMonth", typeof(String));
                                                dtData.Columns.Add("SQty", typeof(decimal));
                                                foreach (DataRow row1 in dtData.Rows)
                                                {
                                                    // Each voucher date must match DISTDATEFORMAT
                                                    // exactly. One bad row throws, the catch below logs
                                                    // it, and the totals stay 0.
                                                    DateTime dt = DateTime.ParseExact(row1["voucherdate"].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
                                                    row1["DateStr"] = dt;


                                                    // The month key is a two-digit month, a slash and a
                                                    // four-digit year. The filters below must build
                                                    // exactly the same text.
                                                    row1["DateStrMonth"] = dt.ToString("MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                                    // decimal.Parse uses the current culture's number
                                                    // format.
                                                    row1["SQty"] = decimal.Parse(row1["salequantity"].ToString());
                                                }

                                                // MIN and MAX return an object that goes through
                                                // ToString and Convert.ToDateTime in the current
                                                // culture before it is formatted with
                                                // strCommonDateFormat.
                                                strMinDate = Convert.ToDateTime(dtData.Compute("MIN(DateStr)", "").ToString()).ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                strMaxDate = Convert.ToDateTime(dtData.Compute("MAX(DateStr)", "").ToString()).ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                DateTime dtMin = new DateTime();
                                                DateTime dtMax = new DateTime();
                                                
                                                // Parsing back and formatting again gives the same
                                                // text, now wrapped in single quotes so it can go
                                                // straight into the insert.
                                                dtMin = DateTime.ParseExact(strMinDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                dtMax = DateTime.ParseExact(strMaxDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                strMinDate = "'" + dtMin.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'";
                                                strMaxDate = "'" + dtMax.ToString(strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture) + "'";

                                                DateTime startOfCurrentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                                                DateTime endOfCurrentMonth = startOfCurrentMonth.AddMonths(1).AddDays(-1);

                                                // PadLeft turns a one-digit month into two digits,
                                                // so the filter matches keys built with "MM/yyyy".
                                                string dtClause = "DateStrMonth = '" + DateTime.Today.Month.ToString().PadLeft(2, '0') + "/" + DateTime.Today.Year.ToString() + "' ";
                                                // Sum over no matching rows returns DBNull, whose
                                                // ToString is empty, which is why the empty check
                                                // follows.
                                                StrCurrentMonthTotalSales = dtData.Compute("sum(SQty)", dtClause).ToString();

                                                if (StrCurrentMonthTotalSales != "")
                                                    currentMonthTotalSale = double.Parse(StrCurrentMonthTotalSales);
                                                else
                                                    currentMonthTotalSale = 0;

                                                // Last month is taken as a date, so in January it
                                                // is December of the year before.
                                                int LMonth = lastMonthYear.Month;
                                                // Same filter as above, built from the month and
                                                // year of lastMonthYear.
                                                dtClause = "DateStrMonth = '" + LMonth.ToString().PadLeft(2, '0') + "/" + lastMonthYear.Year.ToString() + "'  ";
                                                LastMonthTotalSales = dtData.Compute("sum(SQty)", dtClause).ToString();

                                                if (LastMonthTotalSales != "")
                                                    lastMonthTotalSale = double.Parse(LastMonthTotalSales);
                                                else
                                                    lastMonthTotalSale = 0;

                                                // Removing the helpers hands dtData back with only
                                                // its original columns.
                                                dtData.Columns.Remove("DateStr");
                                                dtData.Columns.Remove("DateStrMonth");
                                                dtData.Columns.Remove("SQty");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Errors while computing the range or totals are only
                                            // logged. The insert below still runs with whatever
                                            // values were set before the failure.
                                            txtToDt.WriteToLogFile("Exception ", ex.Message, logFilePath, logFileName);
                                        }

                                    }
                                    else
                                    {
                                        // A table with no rows stores NULL for both ends of the
                                        // range.
                                        strMinDate = "NULL";
                                        strMaxDate = "NULL";
                                    }
                                }
                            }
                            else
                            {
                                // An empty file stores NULL for both ends of the range.
                                strMinDate = "NULL";
                                strMaxDate = "NULL";
                            }


                            //OM Save file but not aprove
                            string fileHashCodeCmd = "";
                            // Portal checks skip every write and move in this path, but they still
                            // reach the imported-hash lookup and the daily split below.
                            if (!IsFileCheckFromPortal)
                            {
                                if (IsApprovalRequired)
                                {
                                    // Approval mode: the new row goes in with Approved 'false' and
                                    // Rejected 'false', and the range literals fill the 11th and
                                    // 12th columns.
                                    fileHashCodeCmd = "insert into FileWiseHashCode values(?,?,?,getdate(),?,null,null,null,null,null," + strMinDate + "," + strMaxDate + ",'false','false',null,null,'false','" + IsPostDatedData.ToString() + "',null,?,?,'" + txtToDt.isDateRange.ToString() + "')";
                                    cmd.Connection = conn1;
                                    cmd.CommandText = fileHashCodeCmd;
                                    SetQueryParameters(cmd, filename, currentImportHashCode, distId, selection, txtToDt.strDateRangeFromDate, txtToDt.strDateRangeToDate);
                                    cmd.ExecuteNonQuery();

                                    //OM update matching old hashcode to approved false
                                    fileHashCodeCmd = "update FileWiseHashCode set  Approved='false' where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null";
                                    cmd.Connection = conn1;
                                    cmd.CommandText = fileHashCodeCmd;
                                    // The values follow the update's marker order: distributor,
                                    // type, name, then today's previous hash. Earlier rows with
                                    // that hash that are not yet imported lose their approval,
                                    // leaving the new row as the one to act on.
                                    SetQueryParameters(cmd, distId, selection, filename, lastImportHashCode);
                                    cmd.ExecuteNonQuery();
                                }
                                else//direct approval TM
                                {
                                    // Direct mode: the same insert, but with Approved 'true'.
                                    fileHashCodeCmd = "insert into FileWiseHashCode values(?,?,?,getdate(),?,null,null,null,null,null," + strMinDate + "," + strMaxDate + ",'true','false',null,null,'false','" + IsPostDatedData.ToString() + "',null,?,?,'" + txtToDt.isDateRange.ToString() + "')";
                                    cmd.Connection = conn1;
                                    cmd.CommandText = fileHashCodeCmd;
                                    SetQueryParameters(cmd, filename, currentImportHashCode, distId, selection, txtToDt.strDateRangeFromDate, txtToDt.strDateRangeToDate);
                                    cmd.ExecuteNonQuery();

                                    //OM update matching old hashcode to approved false
                                    fileHashCodeCmd = "update FileWiseHashCode set  Approved='false' where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null";
                                    cmd.Connection = conn1;
                                    cmd.CommandText = fileHashCodeCmd;
                                    // As in approval mode, earlier rows with today's previous hash
                                    // that are not yet imported are set back to not approved.
                                    SetQueryParameters(cmd, distId, selection, filename, lastImportHashCode);
                                    cmd.ExecuteNonQuery();

                                }
                                //Summary Approve/ Summary Revert SP
                                fileHashCodeCmd = "exec [prUpdateFileImportApproval]  ?,?,?,?";
                                // The procedure receives distributor, type, new hash and file
                                // name, and it reuses the connection set in either branch above. A
                                // CommandTimeout of 0 means the call waits with no time limit.
                                cmd.CommandText = fileHashCodeCmd;
                                SetQueryParameters(cmd, distId, selection, currentImportHashCode, filename);
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();

                                // Divides by 1024 until the value drops below 1024. Integer
                                // division drops the remainder, so 1,500,000 bytes becomes 1464
                                // and then 1, giving "1MB".
                                string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
                                int order = 0;
                                long len = fileInformation.Length;
                                while (len >= 1024)
                                {
                                    order++;
                                    len = len / 1024;
                                }

                                string updateCmd = "";
                                if (IsApprovalRequired)
                                {
                                    // The filter matches only the row just inserted in approval
                                    // mode: not approved, not rejected and not yet imported. The
                                    // sale totals go in as invariant-culture literals, so the
                                    // decimal separator is always a dot.
                                    updateCmd = "update FileWiseHashCode set fileSize=?, LM_FileSale= " + lastMonthTotalSale.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", CM_FileSale= " + currentMonthTotalSale.ToString(System.Globalization.CultureInfo.InvariantCulture) + " where filename=? and hashcode=? and distributorid=? and FileType=? and Approved='false' and Rejected='false' and WinAppImportTime is null";
                                }
                                else
                                {
                                    // In direct mode the just-inserted row is the one with
                                    // Approved 'true'.
                                    updateCmd = "update FileWiseHashCode set fileSize=?, LM_FileSale= " + lastMonthTotalSale.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", CM_FileSale= " + currentMonthTotalSale.ToString(System.Globalization.CultureInfo.InvariantCulture) + " where filename=? and hashcode=? and distributorid=? and FileType=? and Approved='true' and Rejected='false' and WinAppImportTime is null";
                                }

                                cmd.Connection = conn1;
                                cmd.CommandText = updateCmd;
                                // The size text joins the new size with the previous one, for
                                // example "13KB" and " - 10KB" give "13KB - 10KB".
                                SetQueryParameters(cmd, len.ToString() + sizes[order] + previousFileSize, filename, currentImportHashCode, distId, selection);
                                cmd.ExecuteNonQuery();
                            }

                            // Gets the hash of the latest row from an earlier day that already has
                            // a WinAppImportTime, meaning it has been imported. The daily split
                            // runs only when the new content differs from it.
                            command = new OdbcCommand("SELECT top 1 HASHCODE FROM FileWiseHashCode WHERE FileName = ? and FileType=? and CONVERT(varchar(10),lastimportdate,120) < CONVERT(varchar(10),getdate(),120) and WinAppImportTime is not null order by LastImportDate desc", conn1);
                            SetQueryParameters(command, filename, selection);
                            result = command.ExecuteScalar();
                            if (result == null || result == DBNull.Value)
                            {
                                lastImportHashCode = "";
                            }
                            else
                            {
                                lastImportHashCode = result.ToString();
                            }


                            if (lastImportHashCode != currentImportHashCode)
                            {

                                // Splitting needs all three settings: returnPeriodFlag,
                                // differential import and a split period of DAY. Each type code
                                // picks its own XML table, and IN and OT share the sales table.
                                // The tests are exact matches, so SALE, PURCHASE and ADJUSTMENT
                                // never split here.
                                if (returnPeriodFlag == true)
                                {
                                    if (IsDifferentialImport == true)
                                    {
                                        //Daily split file function
                                        if (SPLITFILEPERIOD == "DAY")
                                        {
                                            if (selection == "AD")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLRetailer, selection);
                                            if (selection == "PR")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLProduct, selection);

                                            if (selection == "IN" || selection == "OT")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLSales, selection);
                                            if (selection == "DN")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLPurchase, selection);
                                            if (selection == "OS")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLOutstanding, selection);
                                            if (selection == "CL")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLClosingStock, selection);
                                            if (selection == "RT")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLReturn, selection);
                                            if (selection == "CP")
                                                splitFileDaywiseNewNaming(FOLDERPATH, filename, strDistId, dtXMLCompanyPurchase, selection);
                                        }
                                    }
                                }
                            }

                            // Files whose distributor id had a suffix stay in FOLDERPATH.
                            if (suffixDistId == "")
                            {
                                if (!IsFileCheckFromPortal)
                                {
                                    // Direct, differential imports move the file to
                                    // WHOLEFILEFOLDERPATH, and every other case moves it to
                                    // InspectedFilePath. Each move overwrites a file of the same
                                    // name, then deletes the source and drops it from list. The
                                    // Exists check skips the move when the file is already gone.
                                    if (IsApprovalRequired == false && IsDifferentialImport == true)
                                    {
                                        if (File.Exists(FOLDERPATH + "\\" + filename) == true)
                                        {
                                            File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                                            File.Delete(FOLDERPATH + "\\" + filename);
                                            list.Remove(FOLDERPATH + "\\" + filename);
                                        }
                                    }
                                    else
                                    {
                                        if (File.Exists(FOLDERPATH + "\\" + filename) == true)
                                        {
                                            File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                                            File.Delete(FOLDERPATH + "\\" + filename);
                                            list.Remove(FOLDERPATH + "\\" + filename);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unchanged-content path: the hash equals the latest one stored today.
                            // The import time of that hash's latest row decides what happens next.
                            command = new OdbcCommand("SELECT WinAppImportTime FROM FileWiseHashCode WHERE distributorid=? and FileType=?  and filename=? and HashCode=? order by LastImportDate desc", conn1);
                            SetQueryParameters(command, distId, selection, filename, lastImportHashCode);
                            result = command.ExecuteScalar();

                            // That row has not been imported yet.
                            if (result == null || result == DBNull.Value)
                            {
                                string QRY = "";

                                // Reads the Rejected flag of that hash's latest row.
                                command = new OdbcCommand("SELECT Rejected FROM FileWiseHashCode WHERE distributorid=? and FileType=?  and filename=? and HashCode=? order by LastImportDate desc", conn1);
                                SetQueryParameters(command, distId, selection, filename, lastImportHashCode);
                                result = command.ExecuteScalar();

                                if (result != null && result != DBNull.Value)
                                {
                                    if (!IsFileCheckFromPortal)
                                    {
                                        // bool.Parse accepts "True" or "False" in any case; any
                                        // other text throws into the outer catch. When the same
                                        // content was rejected before, the latest rejected row is
                                        // copied with the current time and Rejected 'false'.
                                        // Approved is 'false' in approval mode and 'true' in
                                        // direct mode.
                                        if (bool.Parse(result.ToString()) == true)
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                QRY = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'false', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and Rejected='true' and WinAppImportTime is null order by LastImportDate desc";
                                            }
                                            else
                                            {
                                                QRY = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=?  and Rejected='true' and WinAppImportTime is null order by LastImportDate desc";
                                            }
                                            // The new hash equals the previous hash on this path,
                                            // so binding either one selects the same rows.
                                            SetQueryParameters(cmd, filename, currentImportHashCode, distId, selection);
                                        }
                                        else
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                // When the content was not rejected, only rows less
                                                // than one day old have LastImportDate moved to now
                                                // (getdate()-1 is one day earlier in SQL Server).
                                                // Direct mode also marks them approved.
                                                QRY = "update FileWiseHashCode set LastImportDate = getdate() where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null and LastImportDate > getdate()-1";
                                            }
                                            else
                                            {
                                                QRY = "update FileWiseHashCode set LastImportDate = getdate(), Approved='true' where  distributorid=? and FileType=?  and filename=? and Hashcode = ? and WinAppImportTime is null and LastImportDate > getdate()-1";
                                            }
                                            SetQueryParameters(cmd, distId, selection, filename, lastImportHashCode);
                                        }

                                        // One statement runs, either the copy or the update,
                                        // depending on the Rejected flag.
                                        cmd.Connection = conn1;
                                        cmd.CommandText = QRY;
                                        cmd.ExecuteNonQuery();
                                    }
                                }

                            }
                            else //WinAppImportTime not null
                            {
                                string QRY = "";

                                // The content was already imported, so the HasPostDatedData flag
                                // of its latest row decides the new row's flags.
                                command = new OdbcCommand("SELECT HasPostDatedData FROM FileWiseHashCode WHERE distributorid=? and FileType=?  and filename=? and HashCode=? order by LastImportDate desc", conn1);
                                SetQueryParameters(command, distId, selection, filename, lastImportHashCode);
                                result = command.ExecuteScalar();

                                if (result != null && result != DBNull.Value)
                                {
                                    if (!IsFileCheckFromPortal)
                                    {
                                        // If the old row had post-dated data, the copy gets
                                        // Approved from the approval mode and 'false' in the 17th
                                        // column. Otherwise the copy is approved in both modes and
                                        // gets 'true' in that column.
                                        if (bool.Parse(result.ToString()) == true)
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                QRY = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'false', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                            else
                                            {
                                                QRY = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'false','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                        }
                                        else
                                        {
                                            if (IsApprovalRequired)
                                            {
                                                QRY = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'true','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                            else
                                            {
                                                QRY = "insert into FileWiseHashCode select top 1 Filename, HashCode, Distributorid, getdate(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale, MinDate, MaxDate, 'true', 'false', null,null,'true','" + IsPostDatedData.ToString() + "' ,null,null,null,null from FilewiseHashCode where filename=? and hashcode=? and Distributorid=? and FileType=? and WinAppImportTime is not null order by LastImportDate desc";
                                            }
                                        }

                                        cmd.Connection = conn1;
                                        cmd.CommandText = QRY;
                                        // Bound in the order of the copy's markers: name, hash,
                                        // distributor, type.
                                        SetQueryParameters(cmd, filename, currentImportHashCode, distId, selection);
                                        cmd.ExecuteNonQuery();


                                    }
                                }
                            }

                            // The same move as on the changed path, done after the unchanged
                            // content has been recorded.
                            if (suffixDistId == "")
                            {
                                if (!IsFileCheckFromPortal)
                                {
                                    if (IsApprovalRequired == false && IsDifferentialImport == true)
                                    {
                                        if (File.Exists(FOLDERPATH + "\\" + filename) == true)
                                        {
                                            File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                                            File.Delete(FOLDERPATH + "\\" + filename);
                                            list.Remove(FOLDERPATH + "\\" + filename);
                                        }
                                    }
                                    else
                                    {
                                        if (File.Exists(FOLDERPATH + "\\" + filename) == true)
                                        {
                                            File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                                            File.Delete(FOLDERPATH + "\\" + filename);
                                            list.Remove(FOLDERPATH + "\\" + filename);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is logged with its message only. Statements that already ran
                    // stay in effect because no transaction wraps them.
                    txtToDt.WriteToLogFile("EntryInFileWiseHashCode Error ", ex.Message, logFilePath, logFileName);
                }
                finally
                {
                    // Runs after every database path, whether it succeeded or failed.
                    OnApplicationExit(null, null);
                }
            }
            //this case for when isNonFWHCImportStart = true, file move operation to other folder
            else if (suffixDistId == "")
            {
                if (!IsFileCheckFromPortal)
                {
                    if (IsApprovalRequired == false && IsDifferentialImport == true)
                    {
                        if (File.Exists(FOLDERPATH + "\\" + filename) == true)
                        {
                            File.Copy(FOLDERPATH + "\\" + filename, WHOLEFILEFOLDERPATH + "\\" + filename, true);
                            File.Delete(FOLDERPATH + "\\" + filename);
                            list.Remove(FOLDERPATH + "\\" + filename);
                        }
                    }
                    else
                    {
                        if (File.Exists(FOLDERPATH + "\\" + filename) == true)
                        {
                            File.Copy(FOLDERPATH + "\\" + filename, InspectedFilePath + "\\" + filename, true);
                            File.Delete(FOLDERPATH + "\\" + filename);
                            list.Remove(FOLDERPATH + "\\" + filename);
                        }
                    }
                }
            }
        }
    }
}
