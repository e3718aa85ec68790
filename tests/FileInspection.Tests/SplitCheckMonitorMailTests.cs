/*
 * Runs the inspection program end to end on the sample run held by InspectionRun. Each test seeds
 * the database through run.Db and the folders through run[...] and run.Setting, starts the
 * program, then checks what it leaves: day files, database rows, log text, monitoring rows or
 * mails. The day-wise tests run startProcess in a separate AppDomain whose config says YES, and
 * read back only the log text that run appended. The monitoring test rebuilds the ODBC database
 * from Processes.sql, and the mail tests start a Python SMTP server on a free port. xUnit builds a
 * fresh instance, and so a fresh InspectionRun, for each test and disposes it afterwards.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using FileInspectionLibrary;
using Ionic.Zip;
using MonitoringProcess;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>First-time split, day-wise transaction check, monitoring and mail, on the sample run.</summary>
    public class SplitCheckMonitorMailTests : IDisposable
    {
        /// <summary>
        /// DistributorId under which the seeded transactions, item links and split rows are
        /// written.
        /// </summary>
        const string D1 = "000000000000001";
        readonly InspectionRun run = new InspectionRun();

        public void Dispose() { run.Dispose(); }

        /// <summary>
        /// Inserts one D1 transaction row into the named table, with the same date in both date
        /// columns. The other values are fixed (R1, 5, 1, CH, 12, 10.5), which is why the expected
        /// CSV lines show 5.0000, 1.0000, 12 and 10.50.
        /// </summary>
        void Transaction(string table, string voucher, string date, string item = "I1", string code = "P1")
        {
            // Parameters bind by position: D1, voucher, date, item, code and date fill the six
            // question marks in that order.
            run.Db.Exec("insert into " + table + " values (?, ?, ?, 'R1', ?, ?, 5, 1, 'CH', ?, 12, 10.5)", D1, voucher, date, item, code, date);
        }

        [Fact]
        public void FirstSplitWritesEveryDayOfTheYearFromTheDatabase()
        {
            run.Setting("FIRSTSPLITIMP", "true");
            // Makes the ABC settings the active Settings.xml for this run.
            File.Copy(Path.Combine(run["tool"], "ABC_Settings.xml"), Path.Combine(run["tool"], "Settings.xml"));
            // The sequence also lists PURCHASE and ADJUSTMENT, so the two extra receive files
            // written below make all five of D001's types present.
            run.Db.Exec("update DistributorFileTypeSettings set FileSequence = 'PRODUCT,RETAILER,SALE,PURCHASE,ADJUSTMENT' where DistributorId = ?", D1);
            run.Db.Exec("update PDistributor set UPCFromTextFile = 0, UnitFromVolume = 0 where DistributorId = ?", D1);
            // Deactivating D002 is what leaves its three receive files in RECEIVE at the end.
            run.Db.Exec("update PDistributor set IsActive = 0 where ERPCode = 'D002'");
            foreach (string type in new[] { "PURCHASE", "ADJUSTMENT" }) File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D001_" + type + ".txt"), "\"x\"\r\n");
            // Links P1 to I1 and CP1 to C1 so the sales and competition sales rows refer to known
            // items.
            run.Db.Exec("insert into PItem values ('I1', 12, 1)");
            run.Db.Exec("insert into PItemCompetition values ('C1', 6, 1)");
            run.Db.Exec("insert into ItemLink values (?, 'P1', 'I1', '1', 0, 0)", D1);
            run.Db.Exec("insert into ItemLink values (?, 'CP1', 'C1', '1', 0, 0)", D1);
            // Rows on the first (01/Apr/2024) and last (31/Mar/2025) days of the range, plus one
            // purchase and one other transaction mid-range; each must land in its own day file.
            Transaction("Sales", "V1", "2024-04-01");
            Transaction("CompetitionSales", "CV1", "2024-04-01", "C1", "CP1");
            Transaction("Sales", "V2", "2025-03-31");
            Transaction("Purchases", "PV1", "2024-05-10");
            Transaction("OtherTransaction", "OV1", "2024-06-15");

            run.Start();

            // One file a day from 01/Apr/2024 to 31/Mar/2025 for sales, purchases and other
            // transactions, named with the MD5 of its lines joined.
            foreach (string prefix in new[] { "IN", "DN", "OT" }) Assert.Equal(365, run.Files("VERIFIED", prefix + "_1_*").Length);
            // The 01/Apr/2024 file holds both the sales and competition sales rows, CV1 before V1,
            // with dates as dd/MMM/yyyy and quantities to four decimals.
            string first = run.Files("VERIFIED", "IN_1_20240401_*").Single();
            string[] lines = File.ReadAllLines(Path.Combine(run["VERIFIED"], first));
            Assert.Equal(new[] { "\"CV1\",\"01/Apr/2024\",\"R1\",\"CP1\",\"5.0000\",\"1.0000\",\"CH\",\"01/Apr/2024\",\"12\",\"10.50\"",
                "\"V1\",\"01/Apr/2024\",\"R1\",\"P1\",\"5.0000\",\"1.0000\",\"CH\",\"01/Apr/2024\",\"12\",\"10.50\"" }, lines);
            // The lines are concatenated without line breaks before hashing, so the name depends
            // only on the line contents.
            string md5 = InspectionRun.Md5(string.Concat(lines));
            Assert.Equal("IN_1_20240401_" + md5 + ".txt", first);
            Assert.Contains("\"V2\"", File.ReadAllText(Directory.GetFiles(run["VERIFIED"], "IN_1_20250331_*").Single()));
            Assert.Contains("\"PV1\"", File.ReadAllText(Directory.GetFiles(run["VERIFIED"], "DN_1_20240510_*").Single()));
            Assert.Contains("\"OV1\"", File.ReadAllText(Directory.GetFiles(run["VERIFIED"], "OT_1_20240615_*").Single()));

            // The masters are split too; all of D001's files go to the whole-file folder, the
            // inactive D002's stay.
            string today = DateTime.Now.ToString("yyyyMMdd");
            // Master files are split under today's date rather than a transaction date.
            Assert.Single(run.Files("VERIFIED", "AD_1_" + today + "_*"));
            string products = Directory.GetFiles(run["VERIFIED"], "PR_1_" + today + "_*").Single();
            // The product split file has exactly the lines of D001's product file now in
            // WHOLEFILE.
            Assert.Equal(File.ReadAllLines(Path.Combine(run["WHOLEFILE"], "ABC_D001_PRODUCT.txt")), File.ReadAllLines(products));
            // All five of D001's files end in WHOLEFILE, including the two written by this test.
            Assert.Equal(new[] { "ABC_D001_ADJUSTMENT.txt", "ABC_D001_PRODUCT.txt", "ABC_D001_PURCHASE.txt", "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, run.Files("WHOLEFILE"));
            Assert.Equal(3, run.Files("RECEIVE", "ABC_D002_*").Length);
        }

        [Fact]
        public void FirstSplitOfANonCsvDistributorLeavesTheOthersSplit()
        {
            // D001's files are not CSV, so it has no query; D002, after it, is still split.
            run.Setting("FIRSTSPLITIMP", "true");
            File.Copy(Path.Combine(run["tool"], "ABC_Settings.xml"), Path.Combine(run["tool"], "Settings.xml"));
            run.Db.Exec("update DistributorFileTypeSettings set FileType = 2 where DistributorId = ?", D1);

            run.Start();

            // D001's files produce no IN_1 day files, yet the distributor processed after it still
            // gets a file for each of the 365 days.
            Assert.Empty(run.Files("VERIFIED", "IN_1_*"));
            Assert.Equal(365, run.Files("VERIFIED", "IN_2_*").Length);
        }

        /// <summary>
        /// startProcess as run with the app setting DaywiseTransactionCheck=YES. The test config
        /// says NO and a process reads its config once, so this run goes in an AppDomain of its
        /// own with a copy of the config that says YES. Returns what the run added to the log.
        /// </summary>
        string StartWithDaywiseCheck()
        {
            // The check needs no receive files; without the sample's the run skips an inspection pass.
            foreach (string f in Directory.GetFiles(run["RECEIVE"])) File.Delete(f);
            // The copied config is the test config with one value changed.
            string config = Path.Combine(run.Dir, "daywise.config");
            // Only the exact text "DaywiseTransactionCheck" value="NO" is replaced; any other
            // spelling leaves NO in the copy, and the case assertions then fail.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("\"DaywiseTransactionCheck\" value=\"NO\"", "\"DaywiseTransactionCheck\" value=\"YES\""));
            // SetupInformation returns a copy, so setting ConfigurationFile on it leaves this
            // domain's config unchanged.
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain("daywise", null, setup);
            // The program's daily log beside the MainForm assembly is shared with other runs, so
            // its length before the run marks where this run's text starts.
            string log = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Log", "FileInspection_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // 0 when the log does not exist yet, so the whole file is returned.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            try
            {
                // A static callback cannot reach this instance's run, so the receive path crosses
                // into the new domain through SetData.
                domain.SetData("receive", run["RECEIVE"]);
                // DoCallBack runs StartInThisDomain inside the new domain and returns only when it
                // finishes.
                domain.DoCallBack(StartInThisDomain);
            }
            finally { AppDomain.Unload(domain); }
            // With single-byte text, a log of 1200 bytes before the run gives Substring(1200),
            // which is just what the run appended.
            return File.ReadAllText(log).Substring((int)before);
        }

        /// <summary>
        /// Runs inside the new domain: reads the path stored by SetData and starts the same
        /// processing the other tests call directly.
        /// </summary>
        static void StartInThisDomain() { new MainForm().startProcess((string)AppDomain.CurrentDomain.GetData("receive"), false, "", "\\InspectionLog.txt"); }

        /// <summary>
        /// Writes a one-line day file; for example, day 2024-04-05 with hash h5 gives
        /// IN_1_20240405_h5.txt in VERIFIED unless another folder is given.
        /// </summary>
        void DayFile(string day, string hash, string folder = "VERIFIED") { File.WriteAllText(Path.Combine(run[folder], "IN_1_" + day.Replace("-", "") + "_" + hash + ".txt"), "\"x\"\r\n"); }

        void SplitInfo(string day, string hash, int deleteData, int entry, int copy)
        {
            // Adds an IN-type SPLITFILEINFO row for D1; deleteData, entry and copy fill the flag
            // columns the check reads, and the sixth value is fixed at 0.
            run.Db.Exec("insert into SPLITFILEINFO values (?, 'IN', ?, ?, ?, ?, 0, ?)", D1, day, hash, deleteData, entry, copy);
        }

        [Fact]
        public void DaywiseCheckReconcilesDayFilesWithSplitInfoBackupAndTransactions()
        {
            // 2A: a split row and nothing else. 2B: a split row asking for a backup copy, with
            // transactions. 2C: a split row asking for the day's deletion, with transactions.
            // 1E: no split row, only an older backup of that day.
            DayFile("2024-04-05", "h5"); SplitInfo("2024-04-05", "h5", 0, 0, 0);
            // 2B: copy flag 1 and a Sales row that must stay.
            DayFile("2024-04-06", "h6"); SplitInfo("2024-04-06", "h6", 0, 0, 1); Transaction("Sales", "V6", "2024-04-06");
            // 2C: delete and entry flags 1 and a Sales row that must be archived.
            DayFile("2024-04-07", "h7"); SplitInfo("2024-04-07", "h7", 1, 1, 0); Transaction("Sales", "V7", "2024-04-07");
            DayFile("2024-04-08", "h8"); DayFile("2024-04-08", "old", "BACKUP");

            string log = StartWithDaywiseCheck();

            // The check writes each case it chose to the log in double quotes.
            foreach (string c in new[] { "Case 2A", "Case 2B", "Case 2C", "Case 1E" }) Assert.Contains("\"" + c + "\"", log);
            // Only 2B's row survives, with its copy flag cleared once the copy is made; the 2A and
            // 2C rows are removed.
            DataTable split = run.Db.Query("select HASHCODE, DQCopyFileToBackupTxtPath from SPLITFILEINFO");
            Assert.Equal("h6", split.Rows.Cast<DataRow>().Single()["HASHCODE"]);
            Assert.False((bool)split.Rows[0]["DQCopyFileToBackupTxtPath"]);
            // The backup holds only 2B's day file; 1E's older backup is gone.
            Assert.Equal(new[] { "IN_1_20240406_h6.txt" }, run.Files("BACKUP"));
            // 2B keeps V6 in Sales, while 2C moves V7 into Sales_IFI_Deleted.
            Assert.Equal("V6", run.Db.Query("select VoucherNumber from Sales").Rows.Cast<DataRow>().Single()[0]);
            Assert.Equal("V7", run.Db.Query("select VoucherNumber from Sales_IFI_Deleted").Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void DaywiseCheckPassesOverNamesThatAreNotDayFiles()
        {
            // A day file a failed split left without its hash, in the verified and the backup
            // folder: neither stops the check of the day files.
            File.WriteAllText(Path.Combine(run["VERIFIED"], "IN_1_20240410.txt"), "\"x\"\r\n");
            // The hashless backup name is for another day than the one in VERIFIED.
            File.WriteAllText(Path.Combine(run["BACKUP"], "IN_1_20240411.txt"), "\"x\"\r\n");
            DayFile("2024-04-05", "h5"); SplitInfo("2024-04-05", "h5", 0, 0, 0);

            string log = StartWithDaywiseCheck();

            // Reaching the end message and removing the 2A row shows the check went on past the
            // hashless names.
            Assert.Contains("\"Case 2A\"", log);
            Assert.Contains("\"DayWise Transaction check Ended\"", log);
            Assert.Empty(run.Db.Query("select * from SPLITFILEINFO").Rows);
        }

        [Fact]
        public void DayFileWithoutSplitInfoArchivesAndDeletesThatDaysTransactions()
        {
            // Case 1B: a day file with no split row but with transactions that day.
            DayFile("2024-04-09", "h9");
            Transaction("Sales", "V9", "2024-04-09");
            Transaction("CompetitionSales", "CV9", "2024-04-09", "C1", "CP1");
            // The next day's row checks that only the 09/Apr rows are touched.
            Transaction("Sales", "V10", "2024-04-10");

            string log = StartWithDaywiseCheck();

            Assert.Contains("\"Case 1B\"", log);
            Assert.Equal("V10", run.Db.Query("select VoucherNumber from Sales").Rows.Cast<DataRow>().Single()[0]);
            Assert.Equal("V9", run.Db.Query("select VoucherNumber from Sales_IFI_Deleted").Rows.Cast<DataRow>().Single()[0]);
            // Competition sales of that day are archived as well, leaving the live table empty.
            Assert.Equal("CV9", run.Db.Query("select VoucherNumber from CompetitionSales_IFI_Deleted").Rows.Cast<DataRow>().Single()[0]);
            Assert.Empty(run.Db.Query("select * from CompetitionSales").Rows);
        }

        [Fact]
        public void MonitoringRowsTellStartAlertEstimateBacklogAndEnd()
        {
            string conn = ConfigurationManager.AppSettings["SQLiteConnectionString"];
            // The file path is the text after Database= without the trailing semicolon; deleting
            // it and running Processes.sql leaves only the rows added below.
            File.Delete(conn.Split(new[] { "Database=" }, StringSplitOptions.None)[1].TrimEnd(';'));
            using (var c = new OdbcConnection(conn))
            using (var cmd = new OdbcCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Processes.sql")), c)) { c.Open(); cmd.ExecuteNonQuery(); }
            // Two earlier runs: 30 minutes for 5 files and 60 for 4, so 90 / (1+5+4) = 9 minutes a
            // file; the 6 files waiting in the receive folder estimate 54 minutes.
            foreach (var earlier in new[] { new[] { "10:00 AM", "10:30 AM", "5" }, new[] { "11:00 AM", "12:00 PM", "4" } })
                new ProcessDML().executeNonQuery(conn, new ProcessEntity { ClientAlias = "ABC", ExeName = "FileInspection_IFI", Date = "01/Jan/2000", MessageType = "Alert",
                    StartTime = "01/Jan/2000 " + earlier[0], EstimatedEndTime = "01/Jan/2000 " + earlier[1], NoOfFiles = earlier[2], EndTime = "", Project = "IFI" });
            // Turns on the alert system that writes the monitoring rows checked below.
            run.Setting("IsAlertSystem", "true");

            run.Start();

            // Drops the two seeded rows by their 01/Jan/2000 date, leaving only this run's rows.
            DataRow[] rows = new ProcessDML().getProcessDataTable(conn, "Date <> '01/Jan/2000'").Rows.Cast<DataRow>().ToArray();
            // Start info, the alert carrying the estimate, a receive-backlog info, then the end
            // info.
            Assert.Equal(new[] { "Info", "Alert", "Info", "Info" }, rows.Select(r => r["MessageType"].ToString()));
            Assert.StartsWith("Started at ", rows[0]["Message"].ToString());
            Assert.Equal("6", rows[1]["NoOfFiles"]);
            // Times are text like 01/Jan/2000 10:30 AM; parsing with the invariant culture keeps
            // the 54-minute difference independent of the machine's locale.
            Func<object, DateTime> at = t => DateTime.ParseExact(t.ToString(), "dd/MMM/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(54, (at(rows[1]["EstimatedEndTime"]) - at(rows[1]["StartTime"])).TotalMinutes);
            // By the end of the run the alert row has an end time filled in.
            Assert.NotEqual("", rows[1]["EndTime"]);
            Assert.StartsWith("No. of files in Receive 0 at ", rows[2]["Message"].ToString());
            Assert.StartsWith("Ended at ", rows[3]["Message"].ToString());
        }

        /// <summary>tools/smtpd.py on a free port, saving mails under the run folder.</summary>
        sealed class Smtp : IDisposable
        {
            public readonly int Port;
            readonly string dir;
            readonly Process server;

            public Smtp(string runDir)
            {
                // Binding to port 0 lets the system pick a free loopback port; the listener is
                // stopped so the script can bind that port itself.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                dir = Path.Combine(runDir, "smtp");
                Directory.CreateDirectory(dir);
                string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtpd.py");
                // The script gets the port and the mail folder as arguments; standard output is
                // redirected so the constructor can wait for its first line.
                server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + script + "\" " + Port + " \"" + dir + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
                // Blocks until the script prints ready, so no mail is sent before it listens; any
                // other first line fails the test.
                Assert.Equal("ready", server.StandardOutput.ReadLine());
            }

            /// <summary>
            /// Each received mail is one file under mail/new in the server's folder.
            /// </summary>
            public string[] Mails { get { return Directory.GetFiles(Path.Combine(dir, "mail", "new")); } }

            /// <summary>
            /// Waiting after Kill makes sure the process has ended before the next test starts its
            /// own server.
            /// </summary>
            public void Dispose() { server.Kill(); server.WaitForExit(); }
        }

        [Fact]
        public void ErrorMailSentSetZippedAndMailQueued()
        {
            using (var smtp = new Smtp(run.Dir))
            {
                // Turns mailing on and points it at the local server's port; zipping mail data
                // creates the D001.zip checked below.
                run.SettingsXml("<SENDMAILFLAG>NO<", "<SENDMAILFLAG>YES<");
                run.SettingsXml("<SMTPSERVERPORT>2525<", "<SMTPSERVERPORT>" + smtp.Port + "<");
                run.Setting("IsCreateZipForMailData", "true");
                var form = new MainForm();

                form.startProcess(run["RECEIVE"], false, "", "\\InspectionLog.txt");
                // Queues the mail in Pending.xml instead of sending it; its subject is read back
                // from the MailSubjet element.
                Assert.True(form.AddEntryInPendingXMLFile("boss@example.com", "", "Queued report", "<b>queued body</b>"));

                // Exactly one mail arrives: the run's error log, which names stray.txt.
                string mail = File.ReadAllText(smtp.Mails.Single());
                Assert.Contains("Subject: ABC Error Log", mail);
                Assert.Contains("stray.txt", mail);
                using (ZipFile zip = ZipFile.Read(Path.Combine(run["MAILDATA"], "D001.zip")))
                    Assert.Equal(new[] { "ABC_D001_PRODUCT.txt", "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, zip.EntryFileNames.OrderBy(n => n));
                XElement queued = XDocument.Load(Path.Combine(run["MAILER"], "Pending.xml")).Root.Elements("PendingMail").Single();
                Assert.Equal("Queued report", queued.Element("MailSubjet").Value);
            }
        }

        [Fact]
        public void EmptyBodyIsNeitherSentNorQueued()
        {
            using (var smtp = new Smtp(run.Dir))
            {
                // The run loads the SMTP settings; with SENDMAILFLAG NO it mails nothing itself.
                run.SettingsXml("<SMTPSERVERPORT>2525<", "<SMTPSERVERPORT>" + smtp.Port + "<");
                var form = new MainForm();
                form.startProcess(run["RECEIVE"], false, "", "\\InspectionLog.txt");

                // Both calls report true for an empty body, yet no mail arrives and Pending.xml is
                // never created.
                Assert.True(form.sendMail("boss@example.com", "", "Empty", ""));
                Assert.True(form.AddEntryInPendingXMLFile("boss@example.com", "", "Empty", ""));

                Assert.Empty(smtp.Mails);
                Assert.False(File.Exists(Path.Combine(run["MAILER"], "Pending.xml")));
            }
        }
    }
}
