/*
 * Builds favourite reports and queues them for mailing. processDataUsingPostTableXML merges the
 * scheduled rows passed in with unexecuted manual rows from POSTFAVOURITEREPORTMASTER. It runs
 * each row's SQL script over SqlClient and picks an exporter from the script text, the row's
 * ControlId and its COPYFILETO value. It then writes the result under rptPath and adds an entry to
 * the pending-mail XML at the SAPLMAILERPATH location, with per-row values kept in class fields
 * such as rptName, rptTitle, format and strOutput. SaveAsExcel re-saves HTML .xls files through
 * Excel COM, WriteToExcelErrorLog appends daily diagnostics, and KPITargetVsAchivementYTD renders
 * one table as HTML.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Excel;
using Ionic.Zip;

namespace CallaTo
{
    public partial class TestMailImport
    {
        /// <summary>
        /// Handles every row of dtFinalFav, including the manual rows it appends, one at a time. A
        /// failing row is logged and skipped, but a failure before the loop or while appending
        /// manual rows ends the run. dtFinalFav must already hold the Id, FavouriteId, mailto,
        /// outputfilename, ExecutedOn, SendMailAs, format, script and COPYFILETO columns. Manual
        /// rows are added by position, so the second value, the 15-zero marker, must land in
        /// FavouriteId.
        /// </summary>
        public void processDataUsingPostTableXML(string ExcelDataset, string strUserId, string ReportId, string nDays, string frmDt, string toDt,DataTable dtFinalFav)
        {
            // impXML reads the pending-mail queue, adds mail entries to it and updates favourite
            // entries at the mailer path.
            ImportXmlData impXML = new ImportXmlData();
            DataTable dt;
            String ControlIdString = "";
            String strUpdateExecutedSql = "";
            String Criteria = "";
            pubReportId = ReportId;
            String strScript = string.Empty;

            // The same connection string serves both ODBC connections opened below.
            connectionString = ConfigurationSettings.AppSettings["ConnectionString"];

            // Keep Track of Generated EmailRefId for Scheduler to Pickup
            Int32 EmailRefId = 1;

            // Two ODBC connections are opened. myConnection reads the settings and the master
            // table. myCn is used only for the Executed/ExecutedOn updates of manual rows. Both are
            // closed when the run ends.
            OdbcConnection myConnection = new OdbcConnection(connectionString);
            if (myConnection.State == ConnectionState.Closed) myConnection.Open();
            OdbcConnection myCn = new OdbcConnection(connectionString);
            if (myCn.State == ConnectionState.Closed) myCn.Open();

            try
            {
                // If the SAPLMAILERPATH setting row is missing, ExecuteScalar returns null and
                // ToString throws; that is logged below, so no report is processed.
                OdbcCommand MydrCmd = new OdbcCommand("select name from settings where id='SAPLMAILERPATH'", myConnection);
                String strMailerPath = MydrCmd.ExecuteScalar().ToString();

                //Execute prDealerwiseFavouriteReport procedure start
                strSql = "SELECT count(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[prDealerwiseFavouriteReport]') AND type in (N'P', N'PC')";
                // Counts sys.objects entries of type P (SQL procedure) or PC (CLR procedure) with
                // that name, so the exec below is attempted only when the procedure exists in the
                // connected database.
                OdbcCommand cmdPrName = new OdbcCommand(strSql, myConnection);
                int cntPr = Convert.ToInt32(cmdPrName.ExecuteScalar());

                if (cntPr > 0)
                {
                    // A failure of the procedure is only logged; the manual rows below are read
                    // whether or not it succeeded.
                    try
                    {
                        strSql = "exec prDealerwiseFavouriteReport";
                        OdbcCommand cmdEx = new OdbcCommand(strSql, myConnection);
                        cmdEx.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("processDataUsingPostTable,Error while executing prDealerwiseFavouriteReport procedure, Error:", ex.Message);
                    }
                }
                //Execute prDealerwiseFavouriteReport procedure end

                strSql = "SELECT * from POSTFAVOURITEREPORTMASTER where Executed='False'";
                // Only rows whose Executed column is 'False' are manual requests still to be sent.
                // Each one gets Executed = 'true' after its mail is queued, so it no longer
                // matches this query.
                OdbcDataAdapter myDataAdapter = new OdbcDataAdapter(strSql, myConnection);
                // A timeout of zero makes the fill wait without limit.
                myDataAdapter.SelectCommand.CommandTimeout = 0;
                DataSet manualRequestDataset = new DataSet();
                myDataAdapter.Fill(manualRequestDataset);

                // Schema copy of dtFinalFav without FavouriteId; when manual rows exist, this
                // reference is replaced by the query result before it is read.
                DataTable dtFinalFavT = dtFinalFav.Clone();
                dtFinalFavT.Columns.Remove("FavouriteId");
                dtFinalFavT.AcceptChanges();
                if (manualRequestDataset.Tables[0].Rows.Count > 0)
                {
                    
                    dtFinalFavT = manualRequestDataset.Tables[0];
                    for (int i = 0; i < dtFinalFavT.Rows.Count; i++)
                    {
                        // Query column 0 goes first, the 15-zero marker fills the FavouriteId
                        // slot, and query columns 1 to 9 follow. Columns 3 and 6 to 9 must be
                        // non-null strings, 4 a bit and 5 a date, because the direct casts throw
                        // on DBNull or any other type. Such a throw reaches the outer catch, so no
                        // report is sent in this run.
                        dtFinalFav.Rows.Add(dtFinalFavT.Rows[i][0].ToString(), "000000000000000", dtFinalFavT.Rows[i][1].ToString(), dtFinalFavT.Rows[i][2].ToString(), (String)dtFinalFavT.Rows[i][3], (System.Boolean)dtFinalFavT.Rows[i][4], (System.DateTime)dtFinalFavT.Rows[i][5], (String)dtFinalFavT.Rows[i][6], (String)dtFinalFavT.Rows[i][7], (String)dtFinalFavT.Rows[i][8], (String)dtFinalFavT.Rows[i][9]);
                    }
                    dtFinalFav.AcceptChanges();
                }

                WriteToLog("Post Favourite ", "After Select Query");
                bool isControlIdExist = false;

                //Check ControlId exist in table or not
                for (var i = 0; i < dtFinalFav.Columns.Count; i++)
                {
                    if (dtFinalFav.Columns[i].ColumnName.ToString() == "CONTROLID")
                    {
                        isControlIdExist = true;
                        break;
                    }
                }

                // Scheduled rows come first, followed by the manual rows appended above.
                foreach (DataRow dr in dtFinalFav.Rows)
                {
                    try
                    {

                        List<ImportXmlData.PenddingXml> queuedMails = new List<ImportXmlData.PenddingXml>();
                        queuedMails = impXML.ReadToPendingMailXml();
                        Int32 maxId = 0;
                        // The next mail ID is one more than the highest numeric ID in the
                        // pending-mail queue, which is read again for every row. An empty queue
                        // gives 1, and IDs 3, 7 and 5 give 8. A non-numeric ID makes
                        // Convert.ToInt32 throw, and the row is skipped.
                        foreach (ImportXmlData.PenddingXml queuedMail in queuedMails)
                        {
                            if (maxId < Convert.ToInt32(queuedMail.ID))
                            {
                                maxId = Convert.ToInt32(queuedMail.ID);
                            }
                        }
                        EmailRefId = maxId + 1;

                        // Id must parse as an integer; it is used only to mark a manual row as
                        // executed.
                        Int32 RowId = Convert.ToInt32(dr["Id"].ToString());
                        string FavouriteId = dr["FavouriteId"].ToString();
                        string MailTo = dr["mailto"].ToString();
                        rptName = dr["outputfilename"].ToString();
                        string ControlIdString1 = string.Empty;

                        if (isControlIdExist)
                        {
                            ControlIdString1 = dr["ControlId"].ToString();
                        }

                        // ExecutedOn must parse as a date or the row fails here; a value on
                        // 01-Jan-1900 later skips the favourite XML update.
                        DateTime ExecuteOn = DateTime.Parse(dr["ExecutedOn"].ToString());
                        // A name containing a space loses its last word, which is replaced by a
                        // ddMMMyyyyhhmmss timestamp (12-hour clock, no separator). "Zone Sales
                        // Daily" becomes "Zone Sales" followed directly by that timestamp. A name
                        // without a space is left unchanged.
                        if (rptName.Contains(" ")) rptName = rptName.Substring(0, rptName.LastIndexOf(' ')) + DateTime.Now.ToString("ddMMMyyyyhhmmss");

                        strSendMailAs = dr["SendMailAs"].ToString();
                        DataSet dataSet = new DataSet();
                        WriteToLog("ProcessData", "Inside Pre Processed Report");
                        // The mail subject is the text after the first underscore, so "12_Stock
                        // Summary" gives "Stock Summary". With no underscore IndexOf returns -1,
                        // and Substring(0) keeps the whole name.
                        rptTitle = dr["OutputFileName"].ToString().Substring(dr["OutputFileName"].ToString().IndexOf("_") + 1);
                        format = dr["format"].ToString();
                        strScript = "";
                        strScript = dr["script"].ToString();
                        WriteToLog("processDataUsingPostTableXML strScript for " + rptTitle, strScript);

                        // A prDumpReport script whose second comma-separated piece is '4' produces
                        // three result tables; any other script is run once exactly as written.
                        if (strScript.Contains("prDumpReport"))
                        {
                            // The split is on every comma, so piece 1 is the text between the
                            // first and second commas. For "exec prDumpReport 'A','4','B'" it is
                            // "'4'". A prDumpReport script without a comma throws here and the row
                            // is skipped.
                            string[] strScriptArr = strScript.Split(',');
                            if (strScriptArr[1].ToString() == "'4'")
                            {
                                // Format is forced to "10" for the three-table dump, and the same
                                // SqlCommand is rerun with the second argument set to '1', '3' and
                                // '2' in turn.
                                format = "10";
                                DataSet dumpDataSet = new DataSet();
                                // Fill opens and closes this SqlClient connection itself when it
                                // is closed, so no explicit Open is needed.
                                SqlConnection SqlConnectionObj = new SqlConnection(SqlConnectionString);

                                SqlCommand selectCommand = new SqlCommand();
                                SqlDataAdapter SqlAdapterObj = new SqlDataAdapter();

                                dataSet = new DataSet();
                                strScriptArr[1] = "'1'";
                                strSql = String.Join(",", strScriptArr);
                                selectCommand.CommandTimeout = 0;
                                selectCommand.CommandText = strSql;
                                selectCommand.Connection = SqlConnectionObj;
                                selectCommand.CommandType = CommandType.Text;
                                SqlAdapterObj.SelectCommand = selectCommand;

                                SqlAdapterObj.Fill(dataSet);
                                // Copy gives a table with no owning DataSet, which is required
                                // before it can be added to dumpDataSet.
                                DataTable SalesDT = dataSet.Tables[0].Copy();
                                SalesDT.TableName = "SalesDump";
                                dumpDataSet.Tables.Add(SalesDT);

                                dataSet = new DataSet();
                                strScriptArr[1] = "'3'";
                                strSql = String.Join(",", strScriptArr);
                                selectCommand.CommandTimeout = 0;
                                selectCommand.CommandText = strSql;
                                selectCommand.Connection = SqlConnectionObj;
                                selectCommand.CommandType = CommandType.Text;
                                SqlAdapterObj.SelectCommand = selectCommand;

                                SqlAdapterObj.Fill(dataSet);
                                DataTable AdjustmentDT = dataSet.Tables[0].Copy();
                                AdjustmentDT.TableName = "AdjustmentDump";

                                dataSet = new DataSet();
                                strScriptArr[1] = "'2'";
                                strSql = String.Join(",", strScriptArr);
                                selectCommand.CommandTimeout = 0;
                                selectCommand.CommandText = strSql;
                                selectCommand.Connection = SqlConnectionObj;
                                selectCommand.CommandType = CommandType.Text;
                                SqlAdapterObj.SelectCommand = selectCommand;

                                SqlAdapterObj.Fill(dataSet);
                                DataTable purchaseDT = dataSet.Tables[0].Copy();
                                purchaseDT.TableName = "PurchaseDump";
                                // dumpDataSet ends up ordered SalesDump, PurchaseDump,
                                // AdjustmentDump, because the adjustment table from the '3' query
                                // is added last.
                                dumpDataSet.Tables.Add(purchaseDT);

                                dataSet = new DataSet();
                                dumpDataSet.Tables.Add(AdjustmentDT);

                                // From here on the three-table set stands in for the single-query
                                // result during export.
                                dataSet = dumpDataSet;

                            }
                            else
                            {
                                SqlConnection SqlConnectionObj = new SqlConnection(SqlConnectionString);
                                // Runs the row's script text unchanged as one batch; Fill adds one
                                // DataTable per result set returned.
                                SqlCommand SqlCommandObj = new SqlCommand(dr["script"].ToString(), SqlConnectionObj);

                                SqlCommandObj.CommandTimeout = 0;
                                SqlCommandObj.CommandText = dr["script"].ToString();
                                SqlCommandObj.CommandType = CommandType.Text;
                                SqlDataAdapter SqlAdapterObj = new SqlDataAdapter();
                                SqlAdapterObj.SelectCommand = SqlCommandObj;
                                SqlAdapterObj.Fill(dataSet);
                            }


                        }
                        else
                        {
                            SqlConnection SqlConnectionObj = new SqlConnection(SqlConnectionString);
                            // Same single-batch execution as the non-'4' prDumpReport case, for
                            // every script that does not call prDumpReport.
                            SqlCommand SqlCommandObj = new SqlCommand(dr["script"].ToString(), SqlConnectionObj);

                            SqlCommandObj.CommandTimeout = 0;
                            SqlCommandObj.CommandText = dr["script"].ToString();
                            SqlCommandObj.CommandType = CommandType.Text;
                            SqlDataAdapter SqlAdapterObj = new SqlDataAdapter();
                            SqlAdapterObj.SelectCommand = SqlCommandObj;
                            SqlAdapterObj.Fill(dataSet);
                        }

                        WriteToLog("Post Favourite ", "After Fill DataSet");

                        // If the script returns no result set, Tables[0] throws and the row is
                        // skipped. An empty first table skips the export but still reaches the
                        // mail step below, with rptName as set above and no file written for this
                        // row.
                        if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                        {
                            rptName = dr["OutputFileName"].ToString();
                            // The name is rebuilt from OutputFileName with a fresh timestamp, so
                            // it can differ from the earlier one by the seconds the query took.
                            if (rptName.Contains(" ")) rptName = rptName.Substring(0, rptName.LastIndexOf(' ')) + DateTime.Now.ToString("ddMMMyyyyhhmmss");
                            string copyfileto = dr["COPYFILETO"].ToString();

                            // A non-empty COPYFILETO sends the export through the CopyFileTo
                            // variants, which receive that target; otherwise the plain exporters
                            // below are used.
                            if (copyfileto != "")
                            {
                                // A semicolon anywhere in the script selects the
                                // primary-versus-secondary export, and is tested before any
                                // ControlId.
                                if (dr["script"].ToString().Contains(";"))
                                {
                                    strOutput = excelPrimVsSecCopyFileTo(dataSet, rptName, "", rptTitle, format, copyfileto);
                                }
                                else if (ControlIdString1 == "579.000" || ControlIdString1 == "580.000" || ControlIdString1 == "581.000" || ControlIdString1 == "582.000" || ControlIdString1 == "584.000" || ControlIdString1 == "585.000")
                                {
                                    // ControlIds are compared as text with three decimals, for
                                    // example "579.000". These six ids share the market
                                    // performance export, and the row's format becomes the file
                                    // extension.
                                    strOutput = exportMarketPerformanceReports(rptTitle, "", "", dataSet, true, true);
                                    rptName = rptName + "." + format;
                                    // append false overwrites any file of the same name under
                                    // rptPath.
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (ControlIdString1 == "586.000")
                                {
                                    strOutput = CreateExportString("Daily Sales Update Report", "", "", dataSet, true, true);
                                    rptName = rptName + "." + format;
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (ControlIdString1 == "587.000")
                                {
                                    // Control 587 always writes CSV, whatever the row's format
                                    // says.
                                    rptName = rptName + ".csv";
                                    CreateCSV(dataSet, rptPath + rptName);
                                }
                                else
                                {
                                    //Audit Log Report
                                    if (strScript.Contains("prSelsalixAuditLogReport"))
                                    {
                                        // The audit log is first written as HTML under an .xls
                                        // name, then SaveAsExcel reopens it in Excel and saves it
                                        // as a workbook at the same path.
                                        strOutput = NewFormatAuditLog("", "Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Audit log report", "", "", dataSet, true, true);
                                        rptName = rptName + ".xls";
                                        WriteToLog("Excel Favourite Report", "Audit log report");
                                        TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                        tw2.WriteLine(strOutput);
                                        tw2.Close();
                                        SaveAsExcel(rptPath + rptName);
                                    }
                                    else
                                    {
                                        strOutput = excelCopyFileTo(dataSet, rptName, "", rptTitle, format, copyfileto);
                                    }
                                }
                            }
                            else // copyfileto
                            {
                                // This test reads the class field ControlId and exports the class
                                // field dsSP, not this row's ControlIdString1 or dataSet.
                                // Decimal.Floor drops the fraction, so 515.000 and 515.4 both
                                // match.
                                if (Decimal.Floor(ControlId).ToString() == "515")
                                {
                                    strOutput = excelNewBrand(dsSP, rptName, Criteria, rptTitle, format);
                                }
                                else if (strScript.Contains("prKPITargetVsAchivementYTD"))
                                {
                                    // The KPI output is HTML saved under an .xls name; unlike the
                                    // audit log it is not passed through SaveAsExcel.
                                    strOutput = KPITargetVsAchivementYTD("", "Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "CustomerWise Target Vs Achivement", "", "", dataSet, true, true);
                                    rptName = rptName + ".xls";
                                    WriteToLog("Excel Favourite Report", "CustomerWise Target Vs Achivement");
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (strScript.Contains("prKPIStockNormSMS"))
                                {
                                    strOutput = KPIStockNorms("", "Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Stock Norms", "", "", dataSet, true, true);
                                    rptName = rptName + ".xls";
                                    WriteToLog("Excel Favourite Report", "Stock Norms");
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (strScript.Contains("SELECT * FROM SMS order by id"))
                                {
                                    // The SMS dump always uses the fixed name SMSReport.csv, so
                                    // each such row replaces the previous file. Values are written
                                    // with ToString and no quoting, so a comma or newline inside a
                                    // value spreads across extra cells.
                                    rptName = "SMSReport.csv";
                                    dtSMS = dataSet.Tables[0];
                                    StringBuilder sb = new StringBuilder();
                                    // Header line: column names joined by commas and ended with a
                                    // newline; each data row below follows the same pattern.
                                    for (int k = 0; k < dtSMS.Columns.Count; k++)
                                    {
                                        sb.Append(dtSMS.Columns[k].ColumnName);
                                        sb.Append(k == dtSMS.Columns.Count - 1 ? "\n" : ",");
                                    }

                                    foreach (DataRow dtrow in dtSMS.Rows)
                                    {
                                        for (int k = 0; k < dtSMS.Columns.Count; k++)
                                        {
                                            sb.Append(dtrow[k].ToString());
                                            sb.Append(k == dtSMS.Columns.Count - 1 ? "\n" : ",");
                                        }
                                    }
                                    StreamWriter fileWriter = File.CreateText(rptPath + rptName);
                                    StringBuilder csvcontent = new StringBuilder();
                                    fileWriter.Write(sb.ToString());
                                    fileWriter.Close();
                                }
                                else if (ControlIdString1 == "579.000" || ControlIdString1 == "580.000" || ControlIdString1 == "581.000" || ControlIdString1 == "582.000" || ControlIdString1 == "584.000" || ControlIdString1 == "585.000")
                                {
                                    strOutput = exportMarketPerformanceReports(rptTitle, "", "", dataSet, true, true);
                                    rptName = rptName + "." + format;
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (ControlIdString1 == "586.000")
                                {
                                    strOutput = CreateExportString("Daily Sales Update Report", "", "", dataSet, true, true);
                                    rptName = rptName + "." + format;
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                }
                                else if (ControlIdString1 == "587.000")
                                {
                                    rptName = rptName + ".csv";
                                    CreateCSV(dataSet, rptPath + rptName);
                                }
                                //Audit Log Report
                                else if (strScript.Contains("prSelsalixAuditLogReport"))
                                {
                                    strOutput = NewFormatAuditLog("", "Generated On " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"), "Audit log report", "", "", dataSet, true, true);
                                    rptName = rptName + ".xls";
                                    WriteToLog("Excel Favourite Report", "Audit log report");
                                    TextWriter tw2 = new StreamWriter(rptPath + rptName, false);
                                    tw2.WriteLine(strOutput);
                                    tw2.Close();
                                    SaveAsExcel(rptPath + rptName);
                                }
                                else
                                {
                                    // Without a copy target a semicolon again selects the
                                    // primary-versus-secondary export; Criteria is still the empty
                                    // string set at the start.
                                    if (dr["script"].ToString().Contains(";"))
                                    {
                                        strOutput = excelPrimVsSec(dataSet, rptName, Criteria, rptTitle, format);
                                    }
                                    else strOutput = excel(dataSet, rptName, "", rptTitle, format);
                                }

                            }// copyfileto

                        }// if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)

                        // A mail is queued for every row that gets this far, whether or not a
                        // report file was produced for it.
                        ImportXmlData.PendingMailXML pendingMail = new ImportXmlData.PendingMailXML();
                        pendingMail.ID = EmailRefId.ToString();
                        pendingMail.ScheduledDateTime = DateTime.Now.ToString();
                        // getSettings is called once per row, so the sender is looked up for each
                        // mail.
                        pendingMail.MailFrom = getSettings("MAILFROM");
                        pendingMail.MailTo = MailTo;
                        pendingMail.MailCC = "";
                        pendingMail.MailBCC = "";
                        pendingMail.MailImportance = "Normal";
                        pendingMail.MailSubjet = rptTitle;
                        pendingMail.MailBody = "Favourite Report";

                        // SendMailAs "1" sends the report inline as an HTML body, while still
                        // setting the report path as the attachment path. Any other value sends a
                        // text mail with the file attached.
                        if (strSendMailAs == "1")
                        {
                            pendingMail.MailAs = "Body";
                            pendingMail.MailBodyFormat = "html";
                            pendingMail.MailAttachmentsPath = rptPath + rptName; 
                        }
                        else
                        {
                            string strZipFilePath = string.Empty;
                            string strFilePath = string.Empty;
                            strFilePath = rptPath + rptName;

                            // With zipping on, the archive path returned by Zip replaces the
                            // report and the unzipped file is deleted. If Zip returns a path of
                            // one character or less, MailAs and MailBodyFormat stay unset, the
                            // original file is kept, and that short string becomes the attachment
                            // path.
                            if (IsZipFavouriteAttachment)
                            {
                                // This check passes whenever rptPath and rptName together are
                                // longer than one character after trimming.
                                if (strFilePath.Trim().Length > 1)
                                {
                                    strZipFilePath = Zip(strFilePath.Trim());
                                    if (strZipFilePath.Trim().Length > 1)
                                    {
                                        pendingMail.MailAs = "Attachment";
                                        pendingMail.MailBodyFormat = "text";
                                        if (File.Exists(strFilePath))
                                        {
                                            File.Delete(strFilePath);
                                        }
                                    }
                                }
                                pendingMail.MailAttachmentsPath = strZipFilePath;
                            }
                            else
                            {
                                pendingMail.MailAs = "Attachment";
                                pendingMail.MailBodyFormat = "text";
                                pendingMail.MailAttachmentsPath = strFilePath;
                            } 
                        }

                        pendingMail.SentOn = "";
                        pendingMail.ZipAttachement = "";

                        // Adds the entry under the mailer path read at the start. A throw here
                        // skips the executed-flag update below, so a manual row stays pending.
                        impXML.insertXmlNodePendingMail(strMailerPath, pendingMail);

                        // Check if it is Manual Favourite ...set its flag to true so that its executedon will not be updated
                        // in prgetFavouriteReportData procedure

                        if (FavouriteId == "000000000000000")
                        {
                            //Update ExecutedOn value with Current Date
                            strUpdateExecutedSql = "Update POSTFAVOURITEREPORTMASTER Set ExecutedOn = '" + DateTime.Today.ToString("yyyy-MMM-dd") + "', Executed = 'true' ";
                            strUpdateExecutedSql = strUpdateExecutedSql + " Where Id = " + RowId.ToString();

                            // Runs on the second connection. The date is written in yyyy-MMM-dd
                            // form and Executed becomes 'true', so the row drops out of the
                            // Executed='False' query on later runs.
                            OdbcCommand cmdUpdateExecuted = new OdbcCommand(strUpdateExecutedSql, myCn);
                            cmdUpdateExecuted.ExecuteNonQuery();
                        }

                        //UPdate FavouriteReport.Xml File  
                        if (ExecuteOn.ToString("dd-MMM-yyyy") != ("01-Jan-1900"))
                        {
                            // Skipped when ExecutedOn falls on 01-Jan-1900; the time of day plays
                            // no part in that comparison.
                            ImportXmlData.FavouriteReport myFavouriteReport = new ImportXmlData.FavouriteReport();
                            // FavouriteId is left-padded with zeros to 15 characters, so "42"
                            // becomes "000000000000042"; a manual row's marker is already 15
                            // zeros. The stored ExecutedOn is the row's own value, not the current
                            // time.
                            myFavouriteReport.Id = FavouriteId.PadLeft(15, '0');
                            myFavouriteReport.ExecutedOn = ExecuteOn.ToString("dd-MMM-yyyy HH:mm");
                            WriteToLog("processDataUsingPostTableXML,impXML.updateXmlNodeFavouriteReport start", "");

                            bool isUpdated = impXML.updateXmlNodeFavouriteReport(strMailerPath, myFavouriteReport);
                            WriteToLog("processDataUsingPostTableXML,impXML.updateXmlNodeFavouriteReport end " + isUpdated.ToString(), "");
                        }

                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with the row's script and the loop moves on. A
                        // manual row that fails before its update keeps Executed='False' and is
                        // tried again on the next run.
                        WriteToLog("processDataUsingPostTableXML,Error while executing procedure :" + strScript + ", Error:", ex.Message);
                    }
                }
            }
            catch (OdbcException ex)
            {
                // Failures outside the per-row catch, such as the settings lookup or the
                // manual-row append, end the run here after logging.
                WriteToLog("processDataUsingPostTableXML", ex.Message);
            }
            catch (Exception ex)
            {
                WriteToLog("processDataUsingPostTableXML", ex.Message);
            }
            finally
            {
                // Both ODBC connections are closed whether the run finished or stopped early.
                myConnection.Close();
                myCn.Close();
                WriteToLog("processDataUsingPostTableXML", " Finished");
            }
            WriteToLog("processDataUsingPostTableXML", "End");

        }

        /// <summary>
        /// Converts an HTML file saved with an .xls name into an Excel workbook at the same path.
        /// It opens the file in a COM instance of Excel and saves it as xlWorkbookNormal. Errors
        /// are logged and not rethrown, so if conversion fails the caller continues with the HTML
        /// file as it was.
        /// </summary>
        public void SaveAsExcel(string strFilePath)
        {
            String strIsErrorLoggingEnabled = "";
            Excel.Application app = null;
            Excel.Workbook workbook = null;

            try
            {
                //Check Whether Excel File Setting Value is true or false and get value from odbcdatasource 
                String connectionString = ConfigurationSettings.AppSettings["ConnectionString"];

                OdbcConnection myCn = new OdbcConnection(connectionString);
                myCn.Open();

                OdbcCommand MydrCmd = new OdbcCommand("select name from settings where id='IsExcelErrorDebug'", myCn);
                // A missing IsExcelErrorDebug row makes ExecuteScalar return null, and ToString
                // then throws. The general catch logs that before Excel is started. Only the value
                // TRUE, in any letter case, turns the diagnostic log on.
                strIsErrorLoggingEnabled = MydrCmd.ExecuteScalar().ToString();
                myCn.Close();

                //Log excel file details
                if (strIsErrorLoggingEnabled.ToUpper().Equals("TRUE"))
                {
                    WriteToExcelErrorLog(" Test.aspx.cs :SaveAsExcel()", "Method Start ");

                    if (File.Exists(strFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(strFilePath);
                        WriteToExcelErrorLog(strFilePath, "HTML File Size : ---- " + fileInfo.Length.ToString());
                    }

                    Process objProcessBefore = Process.GetCurrentProcess();

                    // Counting Excel processes before and after the save lets the diagnostic log
                    // show whether this call left an extra Excel instance running.
                    Process[] processesBefore = Process.GetProcessesByName("Excel");
                    int ExcelProcessCntBefore = processesBefore.Length;
                    WriteToExcelErrorLog(" No. of Excel Processes already exist : ---- ", ExcelProcessCntBefore.ToString());
                }
                //seting up enviromentalnt of excel object

                Type type = Type.GetType("Mono.Runtime") == null ? Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")) : typeof(Excel.Application);
                // Outside Mono the type comes from the COM class id given and is cast to
                // Excel.Application; under Mono the interop type is used directly.
                app = (Excel.Application)Activator.CreateInstance(type);
                if (strIsErrorLoggingEnabled.ToUpper().Equals("TRUE"))
                {
                    if (app != null) WriteToExcelErrorLog("SaveAsExcel()", "Excel Object created ");
                }

                // Sets new workbooks to a single sheet.
                app.SheetsInNewWorkbook = 1;
                workbook = app.Workbooks.Open(strFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // DisplayAlerts is off during SaveAs so that replacing the existing file at the
                // same path raises no prompt that would block an unattended run.
                app.DisplayAlerts = false;

                WriteToLog(" Test.aspx.cs :SaveAsExcel()", " Before Excel Saving");

                // Saving to the path the file was opened from replaces the HTML content with
                // workbook content, while the name keeps its .xls extension.
                workbook.SaveAs(strFilePath, Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, false, false, Excel.XlSaveAsAccessMode.xlNoChange, Excel.XlSaveConflictResolution.xlLocalSessionChanges, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                
                if (strIsErrorLoggingEnabled.ToUpper().Equals("TRUE"))
                {
                    if (app != null)
                    {
                        WriteToExcelErrorLog(strFilePath, "File saved with Excel Object ");

                        FileInfo fileInfo = new FileInfo(strFilePath);
                        WriteToExcelErrorLog("Excel File Size : ---- ", fileInfo.Length.ToString());
                    }
                }
                
                WriteToLog(" Test.aspx.cs :SaveAsExcel()", " After Excel Saving");
                
                app.DisplayAlerts = true;
                // The workbook is closed and Excel quit before the COM references are released.
                // app is then set to null, so the finally block skips its cleanup on the success
                // path.
                workbook.Close(true, strFilePath, Type.Missing);
                app.Workbooks.Close();
                app.Quit();

                //release com objects to fully kill excel process from running in the background
                if (Marshal.IsComObject(workbook)) Marshal.ReleaseComObject(workbook);
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);

                //null our com objects
                app = null;

                if (strIsErrorLoggingEnabled.ToUpper().Equals("TRUE"))
                {
                    //Log excel process details 
                    Process objProcessAfter = Process.GetCurrentProcess();
                    Process[] processesAfter = Process.GetProcessesByName("Excel");
                    int ExcelProcessCnt = processesAfter.Length;
                    
                    WriteToExcelErrorLog(" No. of Excel Processes after saving excel: ---- ", ExcelProcessCnt.ToString());
                    WriteToExcelErrorLog(" Test.aspx.cs :SaveAsExcel()", "Method End ");
                }
            }
            catch (COMException ex)
            {
                // A COMException writes both its stack trace and its message to the main log; the
                // Excel diagnostic log gets only the message, and only when enabled.
                if (strIsErrorLoggingEnabled.ToUpper().Equals("TRUE"))
                {
                    WriteToExcelErrorLog("Excel File Exception : ---- ", ex.Message.ToString());
                }
                WriteToLog(" Test.aspx.cs :SaveAsExcel() COMException ", strFilePath + " ---- " + ex.StackTrace.ToString());
                WriteToLog(" Test.aspx.cs :SaveAsExcel() COMException ", strFilePath + " ---- " + ex.Message.ToString());
            }
            catch (Exception ex)
            {
                if (strIsErrorLoggingEnabled.ToUpper().Equals("TRUE"))
                {
                    WriteToExcelErrorLog("Excel File Exception : ---- ", ex.Message.ToString());
                }

                WriteToLog(" Test.aspx.cs :SaveAsExcel()", strFilePath + " ---- " + ex.StackTrace.ToString());
                WriteToLog(" Test.aspx.cs :SaveAsExcel()", strFilePath + " ---- " + ex.Message.ToString());

            }
            finally
            {
                // After a failure Excel is still running: quit it and release its objects.
                if (app != null)
                {
                    // app is non-null here only if an exception occurred after
                    // Activator.CreateInstance; workbook may still be null if Open was the call
                    // that failed.
                    app.Quit();
                    if (workbook != null && Marshal.IsComObject(workbook)) Marshal.ReleaseComObject(workbook);
                    if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Appends a timestamped entry to a daily file under the Log folder of the IMPORTPATH
        /// setting. Every failure, including a missing setting row or folder, is swallowed, so
        /// logging cannot break SaveAsExcel.
        /// </summary>
        public void WriteToExcelErrorLog(String FunctionName, String message)
        {
            // pId and UserName are empty strings, not null, so the first format below is the one
            // used, giving lines like " ###  ### SaveAsExcel() ### Excel Object created ".
            String pId = "";
            String UserName = "";

            try
            {
                //ErrorLog File Directory fetching from Odbc Datasource
                String connectionString = ConfigurationSettings.AppSettings["ConnectionString"];

                // A fresh ODBC connection with two settings lookups is made for every entry
                // written.
                OdbcConnection myCn = new OdbcConnection(connectionString);
                myCn.Open();

                OdbcCommand MydrCmd = new OdbcCommand("select name from settings where id='REPORTPATH'", myCn);
                String strReportPath = MydrCmd.ExecuteScalar().ToString();

                MydrCmd = new OdbcCommand("select name from settings where id='IMPORTPATH'", myCn);
                String strErrorLogPath = MydrCmd.ExecuteScalar().ToString();
                myCn.Close();

                // IMPORTPATH is joined without a separator check, so it must not end in a
                // backslash. The Log folder must already exist, because only the file is created
                // below.
                strErrorLogPath = strErrorLogPath + "\\Log\\";

                // One file per calendar day, named ExcelErrorLog_ followed by the date in yyyyMMdd
                // form.
                String ErrorLogFileName = "ExcelErrorLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";

                //Create and write Exception Error in a txt file
                if (!File.Exists(strErrorLogPath + ErrorLogFileName))
                {

                    // The new file is closed at once; the StreamWriter below reopens it in append
                    // mode.
                    FileStream fs1 = File.Create(strErrorLogPath + ErrorLogFileName);
                    fs1.Close();

                }

                // Each entry is a blank line, a dashed separator, another blank line, the current
                // date and time, and then the message line.
                TextWriter tw = new StreamWriter(strErrorLogPath + ErrorLogFileName, true);

                tw.WriteLine(" ");
                tw.WriteLine(" ------------------------------------------- ");
                tw.WriteLine(" ");
                tw.WriteLine(DateTime.Now);

                if (pId != null && UserName != null) tw.WriteLine(pId + " ### " + UserName + " ### " + FunctionName + " ### " + message);
                else tw.WriteLine(FunctionName + " ### " + message);
    
                tw.Close();




            }
            catch (Exception ex)
            {
                // The exception is kept in a local and discarded.
                String exMsgExcelErrLog = ex.Message;
            }
        }


        /// <summary>
        /// Renders the first table of oDS as an HTML string for Excel, with optional title rows and
        /// a two-level header. Only OdbcException is caught; anything else, such as a DataSet with
        /// no tables, propagates to the caller, which in processDataUsingPostTableXML is the
        /// per-row catch.
        /// </summary>
        public string KPITargetVsAchivementYTD(string CName, string ReportTitle, string Control, string WC, string Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            // compname is a class field and is cleared on every call.
            compname = "";
            WriteToLog("Export_Master_Excel ", "Start");
            StringBuilder sb = null;
            // fetchExcelCss runs before excelHeader is read in the header rows.
            fetchExcelCss();
            try
            {
                WriteToLog("Export_Master_Excel ", "Before Creating  Object");
                int columnCount = oDS.Tables[0].Columns.Count;
                System.IO.StringWriter stringWrite = new System.IO.StringWriter();
                System.Web.UI.HtmlTextWriter htmlWrite = new System.Web.UI.HtmlTextWriter(stringWrite);

                sb = new StringBuilder();
                sb.Append("<table>");
                WriteToLog("Export_Master_Excel ", "Before isColumnHeader If Condition");

                if (isColumnHeader)
                {
                    // The opening tag is removed and rebuilt when headers are requested, so the
                    // string starts with the outer table in that case.
                    sb.Replace("<table>", "");
                    // The outer table's first cell spans every column. The title table and the
                    // data table are nested inside it and closed by the final append after the
                    // rows.
                    sb.Append("<table><tr align=center><TD align=center colspan=" + oDS.Tables[0].Columns.Count + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\"></FONT>");

                    sb.Append("<table><tr><TD align=center colspan=" + columnCount + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + ReportTitle + "</FONT>");
                    sb.Append("</TD></tr>");

                    sb.Append("<tr><TD align=center colspan=" + columnCount + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Control + "</FONT>");
                    sb.Append("</TD></tr>");
                    sb.Append("<tr><TD align=center colspan=" + columnCount + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + WC + "</FONT>");
                    sb.Append("</TD></tr>");

                    sb.Append("<tr><TD align=center colspan=" + columnCount + "> <FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + Criteria + "</FONT>");
                    sb.Append("</TD></tr></table>");
                    sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;\" >");

                    //Header
                    sb.Append("<tr style=" + excelHeader.ToString() + ">");
                    // Fixed band row of 6 empty, 5 FTM and 5 YTD columns, so it spans 16 columns
                    // whatever the result actually holds.
                    sb.Append("<td colspan='6'></td> <td colspan='5'>FTM</td> <td colspan='5'>YTD</td></tr>");
                    sb.Append("<tr style=" + excelHeader.ToString() + ">");

                    for (int j = 0; j <= oDS.Tables[0].Columns.Count - 1; j++)
                    {
                        string headerName = oDS.Tables[0].Columns[j].ColumnName.ToString();
                        // Prefixes are stripped because the band row already shows FTM or YTD, so
                        // "FTM_Target" and "YTD_Target" both appear as "Target". Replace removes
                        // every occurrence, not only a leading one.
                        if (headerName.Contains("FTM_"))
                        {
                            headerName = headerName.Replace("FTM_", "");
                        }
                        if (headerName.Contains("YTD_"))
                        {
                            headerName = headerName.Replace("YTD_", "");
                        }
                        sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + headerName.ToString() + " </td>");
                    }

                    sb.Append("</tr>");
                }

                WriteToLog("Export_Master_Excel ", "After isColumnHeader If Condition, Before Writing Rows For Loop ");

                for (int i = 0; i <= oDS.Tables[0].Rows.Count - 1; i++) // For loop for Rows
                {
                    sb.Append("<tr>");
                    for (int j = 0; j <= oDS.Tables[0].Columns.Count - 1; j++) // For loop for Columns
                    {
                        // Values go in through ToString with no HTML encoding, so text containing
                        // < or & is read as markup.
                        String rowValue = oDS.Tables[0].Rows[i][j].ToString();

                        // j < 5 left-aligns the first five columns; from the sixth column on,
                        // cells are right-aligned.
                        if (j < 5)
                            sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=left;\"> " + rowValue + " </td>");
                        else
                            sb.Append("<td width ='30px' style=\"font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;align=right;\"> " + rowValue + " </td>");
                    }
                    sb.Append("</tr>");
                }
                WriteToLog("Export_Master_Excel ", "After Writing Rows For Loop ");
                // Closes the data table and the outer cell, row and table opened in the header
                // block. Without column headers only one table was opened, so the extra closing
                // tags still follow.
                sb.Append("</table></td></tr></Table>");
            }
            catch (OdbcException odbcException)
            {
                WriteToLog("Export_Master_Excel Function", odbcException.ToString());
            }
            WriteToLog("Export_Master_Excel ", "End");
            // If an OdbcException was caught, the string returned is whatever had been built up to
            // that point.
            return sb.ToString();
        }


    }
}
