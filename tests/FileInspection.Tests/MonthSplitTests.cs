/*
 * Runs the inspection with the settings XML switched to month-wise splitting and checks the split
 * SALE files in VERIFIED: their count, names, content and padding. A second test calls
 * TextToDataTable directly on a one-line retailer file. It shows which columns returnTable keeps
 * and how it cleans their values.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using FileInspectionLibrary;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>The month-wise split (settings XML SPLITFILEPERIOD=MONTH), which reads the file through returnTable.</summary>
    public class MonthSplitTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh run folder and database, which Dispose deletes.
        /// </summary>
        readonly InspectionRun run = new InspectionRun();

        public void Dispose() { run.Dispose(); }

        [Fact]
        public void SaleFileIsSplitIntoTwelveMonthFiles()
        {
            // The replacement depends on the exact text in the sample XML; if that text is absent,
            // the split stays daily.
            run.SettingsXml("<SPLITFILEPERIOD>DAY<", "<SPLITFILEPERIOD>MONTH<");

            run.Start();

            // One file per month of the year from FINYEARMONTH, named with the month's last day and the MD5 of its lines.
            string[] months = run.Files("VERIFIED", "ABC_D001_SALE_*");
            Assert.Equal(12, months.Length);
            // Each month's name carries that month's last day.
            string april = months.Single(f => f.StartsWith("ABC_D001_SALE_30-04-2024_"));
            string[] lines = File.ReadAllLines(Path.Combine(run["VERIFIED"], april));
            // The hash covers the lines joined with no separator between them.
            Assert.Equal("ABC_D001_SALE_30-04-2024_" + InspectionRun.Md5(string.Concat(lines)) + ".txt", april);
            // April's rows, each column padded to its layout WIDTH.
            Assert.Equal(new[] { "INV001", "INV001", "INV002", "INV003" }, lines.Select(l => l.Substring(0, 10).TrimEnd()).Where(v => v.StartsWith("INV")));
            // The first 61 characters are six columns, each padded to its layout width.
            Assert.Contains("INV002    02/Apr/2024R002      P001      4         0         ", lines.Select(l => l.Substring(0, 61)));
            // A month with no sales still gets an empty file, named with the MD5 of the empty
            // string.
            string march = "ABC_D001_SALE_31-03-2025_" + InspectionRun.Md5("") + ".txt";
            Assert.Contains(march, months);
            Assert.Equal("", File.ReadAllText(Path.Combine(run["VERIFIED"], march)));
        }

        [Fact]
        public void RetailerFileIsReadAsItsSixColumnsTrimmedWithQuotesReplaced()
        {
            string dir = run["RECEIVE"], file = "ABC_D001_RETAILER.txt";
            // Seven quoted fields: a code with surrounding spaces, and apostrophes in the name and
            // the address.
            File.WriteAllText(Path.Combine(dir, file), "\" R003 \",\"O'Brien Stores\",\"Pune\",\"GST\",\"L1\",\"411003\",\"3 King's Road\"\r\n");
            var txtToDt = new TextToDataTable();

            txtToDt.iniFileCreationADCSV(dir, file, ",", "", "");
            DataTable t = txtToDt.returnTable(dir, file, "1", "AD", "dd/MMM/yyyy", "", "");

            // Only six columns come back; the third source field, the city, is dropped.
            Assert.Equal(new[] { "code", "name", "licencetype", "licncenumber", "pincode", "address" }, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The code is trimmed, and each apostrophe becomes two backticks.
            Assert.Equal(new object[] { "R003", "O``Brien Stores", "GST", "L1", "411003", "3 King``s Road" }, t.Rows.Cast<DataRow>().Single().ItemArray);
        }
    }
}
