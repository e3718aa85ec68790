using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>One SERVER-mode pass over the receive folder, and the rules it rests on.</summary>
    public class InspectionTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own InspectionRun with fresh folders and database. Dispose removes
        /// them.
        /// </summary>
        readonly InspectionRun run = new InspectionRun();

        public void Dispose() { run.Dispose(); }

        [Fact]
        public void ValidSetIsSplitRegisteredAndMovedBadSetRejected()
        {
            // Start runs one pass and returns the log text, which the asserts search.
            string log = run.Start();

            // The valid set: one day file per voucher day, named with the MD5 of its lines.
            string[] days = run.Files("VERIFIED", "IN_1_*");
            // One day file per voucher day of distributor 1: 20240401 and 20240402. Files returns
            // names in order, so days[0] is the earlier day.
            Assert.Equal(2, days.Length);
            Assert.StartsWith("IN_1_20240401_", days[0]);
            Assert.StartsWith("IN_1_20240402_", days[1]);
            foreach (string day in days)
            {
                // The hash covers the lines joined without line breaks, so line endings do not
                // change the name.
                string lines = string.Concat(File.ReadAllLines(Path.Combine(run["VERIFIED"], day)));
                string md5 = InspectionRun.Md5(lines);
                // Name parts split on '_' are IN, 1, the yyyyMMdd day and the MD5.
                Assert.Equal(md5, day.Split('_')[3].Replace(".txt", ""));
            }
            Assert.Contains("\"INV002\"", File.ReadAllText(Path.Combine(run["VERIFIED"], days[1])));
            Assert.Equal(new[] { "ABC_D001_PRODUCT.txt", "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, run.Files("WHOLEFILE", "ABC_D001_*"));

            DataTable hash = run.Db.Query("select DistributorId, FileName, Approved, Rejected from FileWiseHashCode");
            DataRow sale = hash.Select("FileName = 'ABC_D001_SALE.txt'").Single();
            Assert.True((bool)sale["Approved"]);
            Assert.False((bool)sale["Rejected"]);

            // The set whose SALE file breaks a rule: rejected with a timestamp, logged.
            Assert.Matches(@"^ABC_D002_SALE_\d{14}\.txt$", run.Files("REJECTED").Single());
            // Row 1 of the D002 SALE file has zero sale and zero free. That rejects the whole
            // file, which is moved with a 14-digit timestamp added to its name.
            Assert.Contains("Sale & Free is 0 at row= 1", log);
            Assert.True((bool)hash.Select("FileName = 'ABC_D002_SALE.txt'").Single()["Rejected"]);

            // The stray file and the retailer code the master lacks.
            Assert.Equal(new[] { "stray.txt" }, run.Files("OTHER"));
            // R009 appears in a SALE row but not in the retailer master, so it is written to a
            // file under IMPORT/UNKNOWNCODES.
            string unknown = Directory.GetFiles(Path.Combine(run["IMPORT"], "UNKNOWNCODES")).Single();
            Assert.Contains("R009", File.ReadAllText(unknown));
            Assert.Empty(run.Files("RECEIVE", "ABC_*"));
        }

        [Fact]
        public void ShortSetGoesToIncompleteSetsAndClosingStockToItsFolder()
        {
            // Without PRODUCT, D001's set is short. Its other files go to INCOMPLETE, and the
            // closing-stock file still goes to its own folder.
            File.Delete(Path.Combine(run["RECEIVE"], "ABC_D001_PRODUCT.txt"));
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D001_CLOSINGSTOCK.txt"), "\"P001\",\"5\"\r\n");

            run.Start();

            Assert.Equal(new[] { "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, run.Files("INCOMPLETE", "ABC_D001_*"));
            Assert.Empty(run.Files("VERIFIED", "IN_1_*"));
            Assert.Equal(new[] { "ABC_D001_CLOSINGSTOCK.txt" }, run.Files("CLOSINGSTOCK"));
            Assert.Equal(new[] { "stray.txt" }, run.Files("OTHER"));
        }

        [Fact]
        public void TooManyFilesAreMovedFromTheInspectedFolder()
        {
            // D001 needs two files and sends three; RECEIVEFOLDERPATH names another folder than the XML's FOLDERPATH.
            run.Db.Exec("update DistributorFileTypeSettings set FileSequence = 'PRODUCT,SALE', NoOfFiles = 2 where DistributorId = ?", "000000000000001");
            // Files are moved out of RECEIVE, the folder actually inspected, and not out of the
            // folder this setting names.
            run.Setting("RECEIVEFOLDERPATH", run["RECEIVEFINAL"] + "/");

            run.Start();

            Assert.Equal(new[] { "ABC_D001_PRODUCT.txt", "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, run.Files("INCOMPLETE"));
            Assert.Empty(run.Files("RECEIVE", "ABC_D001_*"));
        }

        [Fact]
        public void SetWithAnUndatedTransactionFileIsImported()
        {
            // D001 also sends an OUTSTANDING file, which carries no DATERANGE.
            run.SettingsXml("<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE<", "<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE,OUTSTANDING<");
            // The settings XML and DistributorFileTypeSettings must both list OUTSTANDING, or the
            // set is not complete.
            run.Db.Exec("update DistributorFileTypeSettings set FileSequence = 'PRODUCT,RETAILER,SALE,OUTSTANDING', NoOfFiles = 4 where DistributorId = ?", "000000000000001");
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D001_OUTSTANDING.txt"), "\"R001\",\"100.50\",\"01/Apr/2024\"\r\n");

            string log = run.Start();

            // An undated file type must not be checked against a DATERANGE.
            Assert.DoesNotContain("DATERANGE does not match", log);
            Assert.Empty(run.Files("REJECTED", "ABC_D001_*"));
            Assert.Equal(2, run.Files("VERIFIED", "IN_1_*").Length);
        }

        [Fact]
        public void FileBeyondTheSequenceDoesNotStopThePass()
        {
            // PURCHASE is not in D001's sequence. The pass still finishes both sets and empties
            // RECEIVE.
            File.Copy(Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt"), Path.Combine(run["RECEIVE"], "ABC_D001_PURCHASE.txt"));

            run.Start();

            Assert.Equal(2, run.Files("VERIFIED", "IN_1_*").Length);
            Assert.Single(run.Files("REJECTED", "ABC_D002_SALE_*"));
            Assert.Empty(run.Files("RECEIVE", "ABC_*"));
        }

        [Fact]
        public void BillFileOfTheSetIsCheckedAndRegistered()
        {
            // Both the database row and the settings XML list BILL, with NoOfFiles raised to 4.
            run.Db.Exec("update DistributorFileTypeSettings set FileSequence = 'PRODUCT,RETAILER,SALE,BILL', NoOfFiles = 4 where DistributorId = '000000000000001'");
            run.SettingsXml("<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE<", "<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE,BILL<");
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D001_BILL.txt"),
                "\"INV001\",\"01/Apr/2024\",\"255.00\",\"CASH\",\"\",\"01/Apr/2024\",\"255.00\",\"\",\"\"\r\n" +
                "\"INV002\",\"02/Apr/2024\",\"102.00\",\"CASH\",\"\",\"02/Apr/2024\",\"102.00\",\"\",\"\"\r\n" +
                "\"INV003\",\"02/Apr/2024\",\"160.00\",\"CASH\",\"\",\"02/Apr/2024\",\"160.00\",\"\",\"\"\r\n");

            string log = run.Start();

            Assert.Contains("Perfect BILL file", log);
            Assert.True((bool)run.Db.Query("select Approved from FileWiseHashCode where FileName = 'ABC_D001_BILL.txt'").Select().Single()["Approved"]);
            Assert.Contains("ABC_D001_BILL.txt", run.Files("WHOLEFILE"));
        }

        [Fact]
        public void RetailerLayoutWithoutAWidthFailsTheRetailerFile()
        {
            // An empty WIDTH for the retailer code column makes validateADPRFileCSV fail, and the
            // RETAILER file is rejected.
            run.SettingsXml("<RETAILER><NAME>code</NAME><WIDTH>10<", "<RETAILER><NAME>code</NAME><WIDTH><");

            string log = run.Start();

            Assert.Contains("validateADPRFileCSV Error", log);
            Assert.Contains("Not Perfect RETAILER file", log);
            Assert.True((bool)run.Db.Query("select Rejected from FileWiseHashCode where FileName = 'ABC_D001_RETAILER.txt'").Select().Single()["Rejected"]);
        }

        [Fact]
        public void SaleNotCheckedForAnInvalidProductFileIsRejected()
        {
            // CHECKBYPRODUCT YES ties the SALE check to a valid PRODUCT file. The PRODUCT file
            // lists P101 twice.
            run.SettingsXml("<CHECKBYPRODUCT>NO<", "<CHECKBYPRODUCT>YES<");
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D002_PRODUCT.txt"), "\"P101\",\"Toothpaste 150g\",\"24\",\"1\"\r\n\"P101\",\"Toothpaste 150g\",\"24\",\"1\"\r\n");
            string sale = Path.Combine(run["RECEIVE"], "ABC_D002_SALE.txt");
            // A quantity of 3 removes the zero-sale row, so the SALE file is rejected only because
            // PRODUCT is not valid.
            File.WriteAllText(sale, File.ReadAllText(sale).Replace("\"P101\",\"0\"", "\"P101\",\"3\""));

            string log = run.Start();

            Assert.Contains("SALE file not checked because PRODUCT file not valid", log);
            Assert.True((bool)run.Db.Query("select Rejected from FileWiseHashCode where FileName = 'ABC_D002_SALE.txt'").Select().Single()["Rejected"]);
            Assert.Empty(run.Files("VERIFIED", "IN_2_*"));
        }

        [Fact]
        public void SalesOfLastAndThisMonthAreStoredWithTheFile()
        {
            // The sample's first day moved to the 1st of last month, its second day to today.
            string sale = Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt");
            // The first day is moved into last month and the second into this one. This holds on
            // any date, because the 1st of last month is always in the month before today.
            string lastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
            string today = DateTime.Today.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
            File.WriteAllText(sale, File.ReadAllText(sale).Replace("01/Apr/2024", lastMonth).Replace("02/Apr/2024", today));

            run.Start();

            DataRow row = run.Db.Query("select LM_FileSale, CM_FileSale from FileWiseHashCode where FileName = 'ABC_D001_SALE.txt'").Rows.Cast<DataRow>().Single();
            // 15 is the first day's sale and 6 the second's, taken from the sample rows.
            Assert.Equal(15.0, Convert.ToDouble(row["LM_FileSale"]));
            Assert.Equal(6.0, Convert.ToDouble(row["CM_FileSale"]));
        }

        [Fact]
        public void DatesInTheDistributorsFormatGiveTheFilesDateRange()
        {
            // "13/04/2024" only parses day-first. A MaxDate of 13 April shows the distributor's
            // DateFormat was used.
            run.Db.Exec("update DistributorFileTypeSettings set DateFormat = ? where DistributorId = ?", "dd/MM/yyyy", "000000000000001");
            string sale = Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt");
            // Without a DATERANGE line, which is optional.
            File.WriteAllLines(sale, File.ReadAllLines(sale).Skip(1).Select(l => l.Replace("01/Apr/2024", "01/04/2024").Replace("02/Apr/2024", "13/04/2024")));

            run.Start();

            DataRow row = run.Db.Query("select MinDate, MaxDate from FileWiseHashCode where FileName = 'ABC_D001_SALE.txt'").Rows.Cast<DataRow>().Single();
            Assert.Equal(new DateTime(2024, 4, 1), Convert.ToDateTime(row["MinDate"]));
            Assert.Equal(new DateTime(2024, 4, 13), Convert.ToDateTime(row["MaxDate"]));
        }

        [Fact]
        public void ClosingStockWithFewerColumnsThanItsLayoutIsRejected()
        {
            run.SettingsXml("<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE<", "<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE,CLOSINGSTOCK<");
            run.Db.Exec("update DistributorFileTypeSettings set FileSequence = ?, NoOfFiles = 4 where DistributorId = ?", "PRODUCT,RETAILER,SALE,CLOSINGSTOCK", "000000000000001");
            // Three of the layout's six columns.
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D001_CLOSINGSTOCK.txt"), "\"P001\",\"02/Apr/2024\",\"40\"\r\n");

            run.Start();

            Assert.Single(run.Files("REJECTED", "ABC_D001_CLOSINGSTOCK_*"));
            Assert.True((bool)run.Db.Query("select Rejected from FileWiseHashCode where FileName = 'ABC_D001_CLOSINGSTOCK.txt'").Rows[0]["Rejected"]);
        }

        [Fact]
        public void UnderAGermanCultureDayFilesKeepTheirRowsAndTheFileItsDates()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The culture is restored in finally so later tests on this thread see the original.
            // Day file names and stored dates must not depend on it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { run.Start(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            Assert.Contains("\"INV002\"", File.ReadAllText(Path.Combine(run["VERIFIED"], run.Files("VERIFIED", "IN_1_20240402_*").Single())));
            DataRow row = run.Db.Query("select MinDate, MaxDate from FileWiseHashCode where FileName = 'ABC_D001_SALE.txt'").Rows.Cast<DataRow>().Single();
            Assert.Equal(new DateTime(2024, 4, 1), Convert.ToDateTime(row["MinDate"]));
            Assert.Equal(new DateTime(2024, 4, 2), Convert.ToDateTime(row["MaxDate"]));
        }

        [Fact]
        public void SaleOutsideItsDateRangeIsRejected()
        {
            string sale = Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt");
            // The range now ends on 01/Apr, so the 02/Apr rows fall outside it and the file is
            // rejected.
            File.WriteAllText(sale, File.ReadAllText(sale).Replace("DATERANGE,\"01/Apr/2024\",\"02/Apr/2024\"", "DATERANGE,\"01/Apr/2024\",\"01/Apr/2024\""));

            string log = run.Start();

            Assert.Contains("Not allowed date 02/Apr/2024", log);
            Assert.Single(run.Files("REJECTED", "ABC_D001_SALE_*"));
            Assert.Empty(run.Files("VERIFIED", "IN_1_*"));
        }

        [Fact]
        public void ReturnsFileInTheSequenceIsReadWithItsOwnColumns()
        {
            run.Db.Exec("update DistributorFileTypeSettings set FileSequence = 'PRODUCT,RETAILER,SALE,RETURNS', NoOfFiles = 4 where DistributorId = ?", "000000000000001");
            run.SettingsXml("<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE<", "<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE,RETURNS<");
            // A RETURNS row has eleven columns.
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_D001_RETURNS.txt"), "\"RET001\",\"01/Apr/2024\",\"R001\",\"P001\",\"2\",\"0\",\"\",\"\",\"12\",\"25.50\",\"damaged\"\r\n");

            string log = run.Start();

            Assert.Contains("Perfect RETURNS file", log);
            // Returns get their own RT_ day files instead of IN_.
            Assert.Single(run.Files("VERIFIED", "RT_1_20240401_*"));
            Assert.Empty(run.Files("REJECTED", "ABC_D001_*"));
        }
    }
}
