/*
 * Checks two database paths of the library against a StandIn database. The first test seeds Sales
 * and CompetitionSales rows and calls DelTransOfDistributor for one day. It checks that the day's
 * rows move into the *_IFI_Deleted archive tables, and that a failing statement leaves every table
 * as it was. The second test inspects the sample RECEIVE set twice in one InspectionRun. In
 * between, the SALE file is changed, so the test shows how FileWiseHashCode records a re-sent
 * file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using FileInspectionLibrary;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>The library's own statements against the SQL Server stand-in and the schema.</summary>
    public class DatabaseTests
    {
        [Fact]
        public void DelTransOfDistributorArchivesAndDeletesOneDayInOneTransaction()
        {
            using (var db = new StandIn())
            {
                // Two vouchers fall on the first day and one on the next, so deleting the first
                // day must leave exactly V3.
                foreach (var v in new[] { new[] { "V1", "2024-04-01" }, new[] { "V2", "2024-04-01" }, new[] { "V3", "2024-04-02" } })
                    db.Exec("insert into Sales (DistributorId, VoucherNumber, VoucherDate, SaleQuantity) values ('000000000000001', ?, ?, 1)", v[0], v[1]);
                // A competition sale on the same day makes the call archive a second table as
                // well.
                db.Exec("insert into CompetitionSales (DistributorId, VoucherNumber, VoucherDate) values ('000000000000001', 'C1', '2024-04-01')");

                // An empty returned string means success; on failure the string carries the error
                // text, which the second call below checks.
                string error = new IFICommonClass().DelTransOfDistributor("000000000000001", "IN", "2024-04-01", null, StandIn.ConString);

                Assert.Equal("", error);
                Assert.Equal(new[] { "V3" }, db.Query("select VoucherNumber from Sales").Rows.Cast<DataRow>().Select(r => r[0]));
                DataTable archived = db.Query("select VoucherNumber, DeletedOn from SALES_IFI_Deleted order by VoucherNumber");
                Assert.Equal(new[] { "V1", "V2" }, archived.Rows.Cast<DataRow>().Select(r => r[0]));
                // Archived rows get a DeletedOn stamp that reads back as a DateTime.
                Assert.IsType<DateTime>(archived.Rows[0]["DeletedOn"]);
                Assert.Single(db.Query("select * from CompetitionSALES_IFI_Deleted").Rows);

                // A failing statement rolls every table of the type back.
                db.Exec("drop table COMPETITIONSALES_EXCEPTION_IFI_Deleted");
                // With the archive table gone, deleting the second day must fail part-way.
                error = new IFICommonClass().DelTransOfDistributor("000000000000001", "IN", "2024-04-02", null, StandIn.ConString);
                Assert.Contains("COMPETITIONSALES_EXCEPTION_IFI_Deleted", error);
                // Sales still holds V3 and the Sales archive still holds only two rows. So the
                // archive and delete steps that ran before the failing statement were undone as
                // well.
                Assert.Single(db.Query("select * from Sales").Rows);
                Assert.Equal(2, db.Query("select * from SALES_IFI_Deleted").Rows.Count);
            }
        }

        [Fact]
        public void ChangedFileTheSameDaySupersedesTheEarlierApprovedRow()
        {
            using (var run = new InspectionRun())
            {
                // The text is read before the first run because that run takes the files out of
                // RECEIVE.
                string sale = Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt");
                string text = File.ReadAllText(sale);
                run.Start();
                // Changing INV002's quantity from 4 to 5 gives the SALE file a different hash
                // under the same name.
                File.WriteAllText(sale, text.Replace("\"INV002\",\"02/Apr/2024\",\"R002\",\"P001\",\"4\"", "\"INV002\",\"02/Apr/2024\",\"R002\",\"P001\",\"5\""));
                // The unchanged masters are copied back from WHOLEFILE so the second pass sees a
                // complete set.
                foreach (string f in new[] { "PRODUCT", "RETAILER" })
                    File.Copy(Path.Combine(run["WHOLEFILE"], "ABC_D001_" + f + ".txt"), Path.Combine(run["RECEIVE"], "ABC_D001_" + f + ".txt"));

                run.Start();

                DataTable rows = run.Db.Query("select Approved from FileWiseHashCode where FileName = 'ABC_D001_SALE.txt'");
                // The SALE file now has two rows, the earlier one no longer approved and the new
                // one approved.
                Assert.Equal(new object[] { false, true }, rows.Rows.Cast<DataRow>().Select(r => r[0]).OrderBy(a => a));
                // The byte-identical PRODUCT file gets no second row.
                Assert.Single(run.Db.Query("select * from FileWiseHashCode where FileName = 'ABC_D001_PRODUCT.txt'").Rows);
                Assert.Equal(2, run.Files("VERIFIED", "IN_1_*").Length);
            }
        }
    }
}
