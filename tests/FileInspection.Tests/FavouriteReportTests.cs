/*
 * Drives TestMailImport's favourite-report mailing against a StandIn database. The settings rows
 * point REPORTPATH, SAPLMAILERPATH and IMPORTPATH at fresh folders, and two active distributors
 * are seeded. Requests come either as POSTFAVOURITEREPORTMASTER rows (manual) or as rows of the
 * DataTable passed in (scheduled). processDataUsingPostTableXML runs each request's script and
 * writes the result into the reports folder. It then queues a mail that
 * ImportXmlData.ReadToPendingMailXml reads back, and marks the manual row executed. The last two
 * tests call SaveAsExcel and KPITargetVsAchivementYTD directly.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using CallaTo;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>Favourite-report mailing and SaveAsExcel / KPITargetVsAchivementYTD.</summary>
    public class FavouriteReportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own database; Dispose
        /// releases it.
        /// </summary>
        readonly StandIn db = new StandIn();
        readonly string mailer, reports, import;

        public FavouriteReportTests()
        {
            mailer = db.Folder("mailer");
            reports = db.Folder("reports");
            import = db.Folder("import");
            // SaveAsExcel writes its ErrorLog and ExcelErrorLog files into this Log folder, and
            // the test reads them there.
            Directory.CreateDirectory(Path.Combine(import, "Log"));
            // IsExcelErrorDebug starts false; only the SaveAsExcel test switches it on.
            foreach (var s in new[] { new[] { "SAPLMAILERPATH", mailer }, new[] { "REPORTPATH", reports }, new[] { "IMPORTPATH", import }, new[] { "IsExcelErrorDebug", "false" } })
                db.Exec("insert into settings (ID, NAME) values (?, ?)", s[0], s[1]);
            db.Exec("insert into PDistributor (DistributorId, ERPCode, Distributor, IsActive) values ('000000000000001', 'D1', 'Alpha Traders', 1)");
            db.Exec("insert into PDistributor (DistributorId, ERPCode, Distributor, IsActive) values ('000000000000002', 'D2', 'Beta Stores', 1)");
        }

        public void Dispose() { db.Dispose(); }

        /// <summary>
        /// Column layout of the scheduled favourites table: Executed is bool, ExecutedOn is
        /// DateTime, and all other columns are strings.
        /// </summary>
        static DataTable Favourites()
        {
            var dt = new DataTable();
            foreach (string c in new[] { "Id", "FavouriteId", "CONTROLID", "MailTo", "OutputFileName" }) dt.Columns.Add(c);
            dt.Columns.Add("Executed", typeof(bool));
            dt.Columns.Add("ExecutedOn", typeof(DateTime));
            foreach (string c in new[] { "SendMailAs", "Format", "Script", "CopyFileTo" }) dt.Columns.Add(c);
            return dt;
        }

        /// <summary>
        /// Inserts a manual request that is not yet executed, with SendMailAs '2' and an empty
        /// CopyFileTo; only the id, output name, format and script vary.
        /// </summary>
        void ManualRequest(int id, string name, string format, string script)
        {
            db.Exec("insert into POSTFAVOURITEREPORTMASTER (Id, ControlId, MailTo, OutputFileName, Executed, ExecutedOn, SendMailAs, Format, Script, CopyFileTo) values (?, 0, 'boss@example.com', ?, 0, '1900-01-01', '2', ?, ?, '')", id, name, format, script);
        }

        [Fact]
        public void ManualAndScheduledRequestsAreWrittenQueuedAndMarked()
        {
            ManualRequest(1, "ABC_Distributor List", "csv", "select Distributor from PDistributor order by Distributor");
            DataTable fav = Favourites();
            // A scheduled xls request with id 7, laid out the same way as a manual row.
            fav.Rows.Add("7", "000000000000007", "0", "area@example.com", "ABC_Active Distributors", false, new DateTime(1900, 1, 1), "2", "xls", "select ERPCode, Distributor from PDistributor where IsActive = 1", "");

            new TestMailImport().processDataUsingPostTableXML("", "", "", "", "", "", fav);

            string[] files = Directory.GetFiles(reports);
            // One report file per request, and each one lists both distributors.
            Assert.Equal(2, files.Length);
            foreach (string f in files)
            {
                string text = File.ReadAllText(f);
                Assert.Contains("Alpha Traders", text);
                Assert.Contains("Beta Stores", text);
            }
            var mails = new ImportXmlData().ReadToPendingMailXml();
            // The queued mails are numbered 1 and 2, not by the request ids 1 and 7.
            Assert.Equal(new[] { 1, 2 }, mails.Select(m => Convert.ToInt32(m.ID)).OrderBy(i => i));
            Assert.True((bool)db.Query("select Executed from POSTFAVOURITEREPORTMASTER where Id = 1").Rows[0][0]);
        }

        [Fact]
        public void ScriptWithoutResultSetIsSkippedAndTheNextIsStillMailed()
        {
            // An update statement returns no result set, so this request produces no file and no
            // mail, and processing must go on to request 2.
            ManualRequest(1, "ABC_No Result", "csv", "update PDistributor set IsActive = 1 where ERPCode = 'none'");
            ManualRequest(2, "ABC_Distributor List", "csv", "select Distributor from PDistributor");

            new TestMailImport().processDataUsingPostTableXML("", "", "", "", "", "", Favourites());

            Assert.Single(Directory.GetFiles(reports));
            var mails = new ImportXmlData().ReadToPendingMailXml();
            Assert.Single(mails);
            // The remaining mail belongs to the second request.
            Assert.Contains("Distributor List", mails[0].MailSubjet);
        }

        [Fact]
        public void KpiScriptIsWrittenByTheKpiExporter()
        {
            // A procedure whose columns are Customer and FTM_Target stands in for the KPI report
            // data.
            db.Exec("create procedure prKPITargetVsAchivementYTD as select Distributor as Customer, ERPCode as FTM_Target from PDistributor");
            // Calling this procedure sends the request through the KPI exporter rather than the
            // plain table writer.
            ManualRequest(1, "ABC_KPI", "xls", "exec prKPITargetVsAchivementYTD");

            new TestMailImport().processDataUsingPostTableXML("", "", "", "", "", "", Favourites());

            string html = File.ReadAllText(Directory.GetFiles(reports).Single());
            Assert.Contains("CustomerWise Target Vs Achivement", html);
            // The exporter strips the FTM_ prefix from column headings.
            Assert.DoesNotContain("FTM_", html);
        }

        [Fact]
        public void SaveAsExcelSavesTheHtmlWorkbookThroughExcel()
        {
            string xls = Path.Combine(reports, "Report.xls");
            // Writes a small HTML table with an .xls name for SaveAsExcel to open and save.
            File.WriteAllText(xls, "<table><tr><td>1</td></tr></table>");
            // Debug mode makes SaveAsExcel write the ExcelErrorLog file checked below.
            db.Exec("update settings set NAME = 'true' where ID = 'IsExcelErrorDebug'");

            new TestMailImport().SaveAsExcel(xls);

            // Saving leaves the HTML content unchanged.
            Assert.Equal("<table><tr><td>1</td></tr></table>", File.ReadAllText(xls));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(import, "Log"), "ErrorLog_*.txt").Single());
            Assert.Contains("After Excel Saving", log);
            // No log line starts with the file path followed by " ---- ".
            Assert.DoesNotContain(xls + " ---- ", log);
            string excelLog = File.ReadAllText(Directory.GetFiles(Path.Combine(import, "Log"), "ExcelErrorLog_*.txt").Single());
            Assert.DoesNotContain("Excel File Exception", excelLog);
            // The Excel log reaches "Method End" and records no exception.
            Assert.Contains("Method End", excelLog);
        }

        [Fact]
        public void KpiTableStripsThePeriodPrefixes()
        {
            var ds = new DataSet();
            DataTable t = ds.Tables.Add();
            // Two period columns, FTM_Target and YTD_Target, next to Customer.
            foreach (string c in new[] { "Customer", "FTM_Target", "YTD_Target" }) t.Columns.Add(c);
            t.Rows.Add("Alpha", "10", "120");

            string html = new TestMailImport().KPITargetVsAchivementYTD("", "Generated", "Target Vs Achivement", "", "", ds, true, true);

            // FTM_Target is rendered with the heading "Target".
            Assert.Contains("> Target </td>", html);
            Assert.DoesNotContain("FTM_", html);
            Assert.DoesNotContain("YTD_", html);
            // Values stay as given; only the headings lose their prefix.
            Assert.Contains("> 120 </td>", html);
        }
    }
}
