/*
 * Exercises ProcessDML against a Processes table in a per-test SQLite database reached through
 * ODBC and built from Processes.sql. Times are stored as text in the "dd/MMM/yyyy hh:mm tt" form,
 * and At parses that form back so the tests can compare estimates in minutes. One test covers an
 * Info entry and a later EndTime update. Three cover how an Alert row's NoOfFiles and
 * EstimatedEndTime are derived: from earlier Alert rows and waiting files, from the
 * estimated-start argument alone, and under another culture. The last test checks that
 * GenericLogger records an exception that was never thrown.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using MonitoringProcess;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>Monitoring: ProcessDML writes the Processes rows through Debian's SQLite ODBC driver.</summary>
    public class MonitoringTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance keeps each test's database file apart.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mon" + Guid.NewGuid().ToString("N"));
        readonly string conn;

        public MonitoringTests()
        {
            Directory.CreateDirectory(dir);
            conn = "Driver={SQLite3};Database=" + Path.Combine(dir, "monitoring.db") + ";";
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Processes.sql"));
            // The whole schema script runs as one command on a freshly opened connection.
            using (var c = new OdbcConnection(conn))
            using (var cmd = new OdbcCommand(schema, c)) { c.Open(); cmd.ExecuteNonQuery(); }
        }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// The where text goes straight into the query, so callers write SQL conditions.
        /// </summary>
        DataTable Rows(string where) { return new ProcessDML().getProcessDataTable(conn, where); }

        /// <summary>
        /// hh with tt is a 12-hour clock with AM/PM, read with the invariant culture.
        /// </summary>
        static DateTime At(object text) { return DateTime.ParseExact(text.ToString(), "dd/MMM/yyyy hh:mm tt", CultureInfo.InvariantCulture); }

        [Fact]
        public void InfoEntryThenEndTimeUpdateOfThatEntry()
        {
            var pd = new ProcessDML();
            pd.AddEntryInMonitoringDatabase(conn, "ACME", 0, "/ifi", "/log.txt", "Info", "Started", "0", 0, "FileInspection_IFI", "", "", "IFI");
            // The entity sets only EndTime, and the single Info row below shows that this update
            // lands on the entry just added.
            pd.executeUpdateNonQuery(conn, new ProcessEntity { EndTime = "14/Dec/2026 10:00 AM" });

            DataTable dt = Rows("MessageType='Info'");
            Assert.Single(dt.Rows);
            DataRow r = dt.Rows[0];
            Assert.Equal("ACME", r["ClientAlias"]);
            // The message passed in is stored with a "Started at " prefix.
            Assert.StartsWith("Started at ", r["Message"].ToString());
            Assert.Equal("0", r["NoOfFiles"]);
            // The folder and log-file arguments are joined by plain concatenation.
            Assert.Equal("/ifi/log.txt", r["LogFilePath"]);
            // For an Info entry, the estimated end equals the start time.
            Assert.Equal(r["StartTime"], r["EstimatedEndTime"]);
            Assert.Equal("14/Dec/2026 10:00 AM", r["EndTime"]);
        }

        [Fact]
        public void AlertEstimateComesFromEarlierAlertRowsAndFilesWaiting()
        {
            // Two earlier runs: 30 minutes for 5 files and 60 minutes for 4 files, so 90 / (1+5+4)
            // = 9 minutes a file; 7 waiting files estimate 63 minutes.
            Insert("01/Dec/2026 10:00 AM", "01/Dec/2026 10:30 AM", "5");
            Insert("02/Dec/2026 10:00 AM", "02/Dec/2026 11:00 AM", "4");
            string receive = Path.Combine(dir, "receive");
            Directory.CreateDirectory(receive);
            // Seven files carry the ACME prefix that is passed as the filter argument.
            for (int i = 0; i < 7; i++) File.WriteAllText(Path.Combine(receive, "ACME_" + i + ".txt"), "x");
            // This file has another prefix and is not counted.
            File.WriteAllText(Path.Combine(receive, "OTHER_1.txt"), "x");

            new ProcessDML().AddEntryInMonitoringDatabase(conn, "ACME", 0, "/ifi", "/log.txt", "Alert", "", "", 15, "FileInspection_IFI", receive, "ACME", "IFI");

            // NoOfFiles is the 7 ACME files; OTHER_1.txt is left out.
            DataTable dt = Rows("MessageType='Alert' and NoOfFiles='7'");
            Assert.Single(dt.Rows);
            Assert.Equal(63, (At(dt.Rows[0]["EstimatedEndTime"]) - At(dt.Rows[0]["StartTime"])).TotalMinutes);
        }

        [Fact]
        public void FirstAlertFallsBackToTheEstimatedStartSpan()
        {
            // With no folder given, NoOfFiles is "1" and the estimate is the 15-minute
            // estimated-start argument.
            new ProcessDML().AddEntryInMonitoringDatabase(conn, "ACME", 0, "/ifi", "/log.txt", "Alert", "", "", 15, "FileInspection_IFI", "", "ACME", "IFI");
            DataRow r = Rows("MessageType='Alert'").Rows[0];
            Assert.Equal("1", r["NoOfFiles"]);
            Assert.Equal(15, (At(r["EstimatedEndTime"]) - At(r["StartTime"])).TotalMinutes);
        }

        [Fact]
        public void AlertEstimateReadsEarlierRowsUnderAnotherCulture()
        {
            Insert("01/Dec/2026 10:00 AM", "01/Dec/2026 10:30 AM", "1");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // ar-SA's default calendar is Um Al-Qura, so the earlier row's text must be parsed
            // without the current culture. The original culture is restored in finally so other
            // tests are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            try { new ProcessDML().AddEntryInMonitoringDatabase(conn, "ACME", 0, "/ifi", "/log.txt", "Alert", "", "", 15, "FileInspection_IFI", "", "ACME", "IFI"); }
            finally { CultureInfo.CurrentCulture = culture; }

            // The earlier row was read without an exception, and the new Alert row was added.
            Assert.Equal(2, Rows("MessageType='Alert'").Rows.Count);
        }

        [Fact]
        public void ErrorWithAnExceptionNeverThrownIsLogged()
        {
            // The log file name comes from the third argument plus the date, under the Log folder
            // of the base directory.
            var log = new GenericLogger.GenericLogger(37, "ACME", "MonitoringTests");
            // An exception that was built but never thrown has no stack trace; its message is
            // still logged after the given prefix.
            log.GenericError("first ", "Error", "f", new Exception("built, not thrown"));
            log.GenericError("second ", "Error", "f", new Exception("built, not thrown"));

            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "MonitoringTests_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Contains("first built, not thrown", text);
            Assert.Contains("second built, not thrown", text);
        }

        /// <summary>
        /// Writes an earlier Alert row directly, with its start, estimated end and file count, for
        /// the estimate to read.
        /// </summary>
        void Insert(string start, string estimatedEnd, string files)
        {
            new ProcessDML().executeNonQuery(conn, new ProcessEntity
            {
                ClientAlias = "ACME", ExeName = "FileInspection_IFI", Date = "01/Dec/2026", MessageType = "Alert",
                NoOfFiles = files, StartTime = start, EstimatedEndTime = estimatedEnd, Project = "IFI"
            });
        }
    }
}
