/*
 * Reads and writes rows of a Processes table over ODBC, one row per monitored run of a program,
 * and estimates when each run should finish. AddEntryInMonitoringDatabase computes a file count
 * and an expected duration, fills the shared objProcessEntity and inserts it through
 * executeNonQuery. For Alert runs it first reads earlier Alert rows through getProcessDataTable to
 * average minutes per file. executeUpdateNonQuery and executeUpdateNonQuerySMS later stamp EndTime
 * and SMSTime on a row found by its stored fields, touching only rows where that column is still
 * empty. Each method opens and disposes its own connection, and failures are logged through genLog
 * and rethrown.
 */
using System;
using System.Linq;
using System.Data.Odbc;
using System.Data;
using System.IO;

namespace MonitoringProcess
{
    public class ProcessDML
    {
        private string strConnectionString = string.Empty;
        /// <summary>
        /// Writes to the daily ProcessDML log file; constructing it also resets the static
        /// separator, client and project names that every GenericLogger shares.
        /// </summary>
        GenericLogger.GenericLogger genLog = new GenericLogger.GenericLogger(37, "TORVOLOR", "ProcessDML");
        private OdbcConnection odbcConnection = new OdbcConnection();
        /// <summary>
        /// Shared state: AddEntryInMonitoringDatabase fills it, and executeUpdateNonQuery takes
        /// every match value except EndTime from it. The end time is therefore matched against the
        /// row this same instance last added, and on a fresh instance those values are null and are
        /// sent as empty strings.
        /// </summary>
        ProcessEntity objProcessEntity = new ProcessEntity();

        ///// <summary>
        ///// Return DataTable (odbc) for given Connection string and Where Clause
        ///// </summary>
        public DataTable getProcessDataTable(String strConString, String strWhereClause)
        {
            // Two log rows are written on every call, before the query runs, even when it
            // succeeds.
            genLog.GenericError("getDataTable(string query) in DML Class  ", "Query =1 ", "getDataTable()", null);
            string strQuery = "Select * from Processes  ";
            if (!string.IsNullOrEmpty(strWhereClause))
            {
                // The clause is appended as raw SQL, so callers must quote and escape values
                // themselves, as AddEntryInMonitoringDatabase does with EscapeSqlValue.
                strQuery += " where " + strWhereClause;
            }
            genLog.GenericError("getDataTable(string query) in DML Class  ", "Query = " + strQuery, "getDataTable()", null);
            DataTable dtDataTable = new DataTable();
            try
            {
                using (OdbcConnection odbcCon = new OdbcConnection(strConString))
                {
                    using (OdbcCommand odbcCMD = new OdbcCommand(strQuery, odbcCon))
                    {
                        OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter();
                        odbcDataAdapter.SelectCommand = odbcCMD;
                        // Fill opens the closed connection itself and closes it again, so no Open
                        // call is needed here.
                        odbcDataAdapter.Fill(dtDataTable);
                        return dtDataTable;
                    }
                }
            }
            catch (Exception dmlEx)
            {
                genLog.GenericError("Issue while getDataTable(string query) in DML Class  ", "Error", "getDataTable()", dmlEx);
                throw dmlEx;
            }
        }

        public void executeNonQuery(string strConString, ProcessEntity objProcess)
        {
            try
            {
                // ODBC binds ? placeholders by position, not by name, so the AddWithValue calls
                // must stay in the same order as this column list.
                string q = "insert into Processes (ClientAlias,ExeName,Date,MessageType,Message,NoOfFiles,LogFilePath,StartTime,EstimatedEndTime,EndTime,SMSTime,Project) values (?,?,?,?,?,?,?,?,?,?,?,?)";
                using (OdbcConnection odbcCon = new OdbcConnection(strConString))
                {
                    using (OdbcCommand odbcCMD = new OdbcCommand(q, odbcCon))
                    {
                        // Null properties are stored as empty strings, which is what the
                        // EndTime='' and SMSTime='' filters in the update methods rely on.
                        odbcCMD.Parameters.AddWithValue("ClientAlias", objProcess.ClientAlias ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("ExeName", objProcess.ExeName ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Date", objProcess.Date ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("MessageType", objProcess.MessageType ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Message", objProcess.Message ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("NoOfFiles", objProcess.NoOfFiles ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("LogFilePath", objProcess.LogFilePath ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("StartTime", objProcess.StartTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("EstimatedEndTime", objProcess.EstimatedEndTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("EndTime", objProcess.EndTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("SMSTime", objProcess.SMSTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Project", objProcess.Project ?? string.Empty);
                        odbcCon.Open();
                        odbcCMD.ExecuteNonQuery();
                        odbcCon.Close();
                    }
                }
            }
            catch (Exception dmlEx)
            {
                genLog.GenericError("Issue while executeNonQuery(string query) in DML Class  ", "Error", "executeNonQuery(string query)", dmlEx);
                throw dmlEx;
            }
        }
        public void executeUpdateNonQuery(string strConString, ProcessEntity objProcess)
        {
            try
            {
                // Only EndTime comes from the argument; the row is located with objProcessEntity's
                // remaining fields.
                objProcessEntity.EndTime = objProcess.EndTime;
                // EndTime='' restricts the update to runs not yet ended, so a repeated call leaves
                // an earlier end time alone; StartTime separates several runs on the same Date.
                string q = "Update Processes set EndTime=? where ClientAlias=? and ExeName=? and Date=? and MessageType=? and EndTime=''  and StartTime =? and Project =?";

                using (OdbcConnection odbcCon = new OdbcConnection(strConString))
                {
                    using (OdbcCommand odbcCMD = new OdbcCommand(q, odbcCon))
                    {
                        // Placeholder order is EndTime first for the SET, then the WHERE values in
                        // query order.
                        odbcCMD.Parameters.AddWithValue("EndTime", objProcessEntity.EndTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("ClientAlias", objProcessEntity.ClientAlias ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("ExeName", objProcessEntity.ExeName ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Date", objProcessEntity.Date ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("MessageType", objProcessEntity.MessageType ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("StartTime", objProcessEntity.StartTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Project", objProcessEntity.Project ?? string.Empty);
                        odbcCon.Open();
                        odbcCMD.ExecuteNonQuery();
                        odbcCon.Close();
                    }
                }
            }
            catch (Exception dmlEx)
            {
                genLog.GenericError("Issue while executeNonQuery(string query) in DML Class  ", "Error", "executeUpdateNonQuery(string query)", dmlEx);
                throw dmlEx;
            }
        }
        public void executeUpdateNonQuerySMS(string strConString, ProcessEntity objProcess)
        {
            try
            {
                // Unlike the EndTime update, every value comes from the argument; SMSTime='' lets
                // each row receive its SMS time once, and EstimatedEndTime must match as well.
                string q = "Update Processes set SMSTime=? where ClientAlias=? and ExeName=? and Date=? and MessageType=? and SMSTime='' and StartTime=?  and EstimatedEndTime=? and Project =?";

                using (OdbcConnection odbcCon = new OdbcConnection(strConString))
                {
                    using (OdbcCommand odbcCMD = new OdbcCommand(q, odbcCon))
                    {
                        odbcCMD.Parameters.AddWithValue("SMSTime", objProcess.SMSTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("ClientAlias", objProcess.ClientAlias ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("ExeName", objProcess.ExeName ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Date", objProcess.Date ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("MessageType", objProcess.MessageType ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("StartTime", objProcess.StartTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("EstimatedEndTime", objProcess.EstimatedEndTime ?? string.Empty);
                        odbcCMD.Parameters.AddWithValue("Project", objProcess.Project ?? string.Empty);
                        odbcCon.Open();
                        odbcCMD.ExecuteNonQuery();
                        odbcCon.Close();
                    }
                }
            }
            catch (Exception dmlEx)
            {
                genLog.GenericError("Issue while executeNonQuery(string query) in DML Class SMS  ", "Error", "executeUpdateNonQuery(string query)", dmlEx);
                throw dmlEx;
            }
        }

        /// <summary>
        /// TotalTime and EstimatedTimeStartSpan are minutes, added to the current time to get the
        /// estimated end; strIFIToolEXEPath and logFile are joined without a separator into
        /// LogFilePath.
        /// </summary>
        public void AddEntryInMonitoringDatabase(string strConString, string COMPANYALIAS, double TotalTime, string strIFIToolEXEPath, string logFile, string strMsgType, string strMsg,
            string strNoOfFiles, double EstimatedTimeStartSpan, string exeName, string FOLDERPATH, string ClientAlias, string Project)
        {
            try
            {
                // A separate instance runs the query and the insert with its own logger and
                // entity, while the row itself is built in this instance's objProcessEntity.
                ProcessDML objProcessDML = new ProcessDML();
                TimeSpan totalpredictiontimespan = TimeSpan.Zero;
                double totalpredictiontime = 0;
                int totalnooffile = 0;
                DirectoryInfo DirInfo;
                int intcount = 0;
                if (strMsgType.Equals("Alert")) // (COMPANYALIAS + "_") -> coz Client and Distributor should have file name having predix like "xyz_filename.txt" 
                {
                    // An Alert run counts as one file by default, and the same 1 is the starting
                    // sum of files in the history average below, so that divisor starts at one.
                    totalnooffile = 1;
                    intcount = 1;
                }
                // A missing duration falls back to EstimatedTimeStartSpan for Alerts; other types
                // get a zero-length estimate, so their estimated end equals their start.
                if (double.IsNaN(TotalTime) || TotalTime == 0)
                {
                    if (strMsgType.Equals("Alert"))
                    {
                        TotalTime = EstimatedTimeStartSpan;
                    }
                    else
                    {
                        TotalTime = 0;
                    }
                }
                if (strMsgType.Equals("Alert"))
                {
                    DataTable dtExistingProcess = new DataTable();
                    //Get file count in path
                    if (!string.IsNullOrEmpty(FOLDERPATH))
                    {
                        // "first|second" counts every .txt file in the first folder plus the
                        // COMPANYALIAS_*.txt files in the second; a single folder counts only
                        // COMPANYALIAS_*.txt. With no folder the count stays 1.
                        if (FOLDERPATH.Contains("|"))
                        {
                            DirInfo = new DirectoryInfo(FOLDERPATH.Substring(0, FOLDERPATH.IndexOf("|")));
                            intcount = DirInfo.GetFiles("*.txt").Length;

                            DirInfo = new DirectoryInfo(FOLDERPATH.Substring(FOLDERPATH.IndexOf("|") + 1));
                            intcount += DirInfo.GetFiles(COMPANYALIAS + "_*.txt").Length;

                        }
                        else
                        {
                            DirInfo = new DirectoryInfo(FOLDERPATH);
                            intcount = DirInfo.GetFiles(COMPANYALIAS + "_" + "*.txt").Length;
                        }
                    }
                    
                    // History is looked up by the ClientAlias argument, while the new row stores
                    // COMPANYALIAS as its ClientAlias.
                    dtExistingProcess = objProcessDML.getProcessDataTable(strConString, "ClientAlias='" + EscapeSqlValue(ClientAlias) + "' and ExeName='" + EscapeSqlValue(exeName) + 
                        "' and MessageType='Alert'  and Project='" + EscapeSqlValue(Project) + "' ");

                    // With no earlier Alert rows, TotalTime keeps the value set above.
                    if (dtExistingProcess.Rows.Count > 0)
                    {
                        foreach (DataRow drExistingProcess in dtExistingProcess.Rows)
                        {
                            // Stored times are written with the invariant culture below, so they
                            // are read back with it.
                            DateTime tStart = DateTime.Parse(drExistingProcess["StartTime"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            DateTime tEnd = DateTime.Parse(drExistingProcess["EstimatedEndTime"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            totalnooffile = totalnooffile + int.Parse(drExistingProcess["NoOfFiles"].ToString());
                            totalpredictiontimespan = totalpredictiontimespan + (tEnd.Subtract(tStart));

                        }
                        // Worked example: earlier rows spanning 30 and 15 minutes with 5 and 3
                        // files give 45 / (1 + 5 + 3) = 5 minutes per file, so 6 files found now
                        // estimate 30 minutes.
                        totalpredictiontime = totalpredictiontimespan.TotalMinutes;
                        double singleprediction = totalpredictiontime / totalnooffile;
                        TotalTime = singleprediction * intcount;
                        // Finding 0 files gives an estimate of 0 minutes.
                        if (double.IsNaN(TotalTime) || TotalTime == 0)
                        {
                            TotalTime = 0;
                        }
                    }
                }
                objProcessEntity.ClientAlias = COMPANYALIAS;
                objProcessEntity.ExeName = exeName;
                // Date and StartTime are written in fixed invariant formats, and the update
                // methods match them by exact string, so callers must pass back the same text.
                objProcessEntity.Date = DateTime.Now.Date.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                objProcessEntity.MessageType = strMsgType;
                if (strMsgType.Equals("Alert"))
                {
                    objProcessEntity.Message = strMsg;
                }
                else
                {
                    // Non-Alert messages get the current time appended; Alert messages are stored
                    // as given.
                    objProcessEntity.Message = strMsg + " at " + DateTime.Now.ToString("dd/MMM/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                }
                // Non-Alert rows always store 0 files.
                objProcessEntity.NoOfFiles = intcount.ToString();
                objProcessEntity.LogFilePath = strIFIToolEXEPath + logFile;
                // Times keep minute precision with an AM/PM marker, so spans read back from
                // history are whole minutes.
                objProcessEntity.StartTime = DateTime.Now.ToString("dd/MMM/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                objProcessEntity.EstimatedEndTime = DateTime.Now.AddMinutes(TotalTime).ToString("dd/MMM/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
                // An empty EndTime and SMSTime leave the row open for the two update methods.
                objProcessEntity.EndTime = "";
                objProcessEntity.SMSTime = "";
                objProcessEntity.Project = Project;
                objProcessDML.executeNonQuery(strConString, objProcessEntity);
            }
            catch (Exception exe)
            {
                genLog.GenericError("Issue while AddEntryInMonitoringDatabase in DML Class SMS  ", "Error", "AddEntryInMonitoringDatabase", exe);
                throw exe;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal, for example a'b
        /// becomes a''b; null stays null and concatenates as nothing.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
