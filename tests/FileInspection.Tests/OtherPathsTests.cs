/*
 * Runs startProcess through InspectionRun along its less common branches. Each test changes
 * settings rows, the settings XML or the run folders before Start, then checks where files ended
 * up, what the log says and what FileWiseHashCode holds. The branches are a portal check, a
 * differential pass over NONFWHC sorted by cut-off date, and a date rejected in a differential
 * SALE. Three tests cover CLIENT mode driven by an encrypted DistSettings.xml. Others cover
 * templates and inactive distributors with the rejected-file procedure, and a removed setting. One
 * test round-trips DistSettings.xml through EncryptXML and DecryptXML with a TripleDES key.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using FileInspectionLibrary;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>The other paths of startProcess: portal check, differential pass, CLIENT mode,
    /// template and inactive files with the rejected-entries procedure, a missing setting; and the
    /// DistSettings encryption.</summary>
    public class OtherPathsTests : IDisposable
    {
        readonly InspectionRun run = new InspectionRun();

        public void Dispose() { run.Dispose(); }

        string ToolFile(string name) { return Path.Combine(run["tool"], name); }

        [Fact]
        public void PortalCheckInspectsThePassedFolderAndChangesNothing()
        {
            // The sample files move to PORTAL and RECEIVE is left empty, so only the passed folder
            // has anything to inspect.
            Directory.Move(run["RECEIVE"], run["PORTAL"]);
            Directory.CreateDirectory(run["RECEIVE"]);
            string[] before = run.Files("PORTAL");
            // Mail is switched on so that the missing "Mail Body" line below shows the portal
            // check sends nothing.
            run.SettingsXml("<SENDMAILFLAG>NO", "<SENDMAILFLAG>YES");

            // inspectFlag true selects the portal check on the PORTAL folder.
            string log = run.Start("PORTAL", true);

            Assert.Contains("Perfect SALE file", log);
            // The sample SALE has a row with zero sale and free quantity, which the check reports
            // by row.
            Assert.Contains("Sale & Free is 0 at row= 1", log);
            // The only file the check adds is schema.ini.
            Assert.Equal(before, run.Files("PORTAL").Where(f => f != "schema.ini"));
            foreach (string folder in new[] { "VERIFIED", "WHOLEFILE", "REJECTED", "OTHER", "MAILDATA", "TEMPLATE", "INACTIVE" })
                Assert.Empty(run.Files(folder));
            Assert.False(Directory.Exists(Path.Combine(run["IMPORT"], "UNKNOWNCODES")));
            // The portal check writes no FileWiseHashCode rows.
            Assert.Equal(0, run.Db.Query("select * from FileWiseHashCode").Rows.Count);
            // sendMail logs the body before it connects; SENDMAILFLAG is YES and the body is not empty.
            Assert.DoesNotContain("Mail Body", log);
        }

        /// <summary>A differential-import distributor with its cut-off date and a set in NONFWHC: D001's masters and the given SALE.</summary>
        void DiffDistributor(string code, int id, string cutOff, string saleLines)
        {
            // The id is padded to 15 digits, so 1 becomes 000000000000001, matching the sample
            // rows.
            string distId = id.ToString().PadLeft(15, '0');
            // Old rows for the id are deleted first, so D001's sample settings are replaced rather
            // than duplicated.
            run.Db.Exec("delete from PDistributor where DistributorId = ?", distId);
            run.Db.Exec("delete from DistributorFileTypeSettings where DistributorId = ?", distId);
            run.Db.Exec("insert into PDistributor (DistributorId, ERPCode, Distributor, IsActive) values (?, ?, ?, 1)", distId, code, "Dist" + code);
            // Three files in the sequence PRODUCT, RETAILER, SALE, with the dd/MMM/yyyy date
            // format, the given cut-off and differential import switched on.
            run.Db.Exec("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension, NoOfFiles, DateFormat, DiffCutOffDate, IsDifferentialImport) values (?, 1, 2, 'PRODUCT,RETAILER,SALE', '2', 3, 'dd/MMM/yyyy', ?, 1)", distId, cutOff);
            foreach (string type in new[] { "PRODUCT", "RETAILER" })
                File.Copy(Path.Combine(run["RECEIVE"], "ABC_D001_" + type + ".txt"), Path.Combine(run["NONFWHC"], "ABC_" + code + "_" + type + ".txt"), true);
            File.WriteAllText(Path.Combine(run["NONFWHC"], "ABC_" + code + "_SALE.txt"), saleLines);
        }

        [Fact]
        public void DifferentialPassSortsTheNonFwhcFilesByCutOffDate()
        {
            // Without this setting the cut-off dates would not sort the files.
            run.Setting("ApplyCutOffDateDiffImport", "true");
            string sale = File.ReadAllText(Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt"));
            DiffDistributor("D001", 1, "2024-04-01", sale);                                                 // sales 01-02 Apr: in
            DiffDistributor("D002", 2, "2024-04-02", sale.Replace("02/Apr/2024\"", "03/Apr/2024\""));     // sales 01-03 Apr: split
            DiffDistributor("D003", 3, "2024-04-01", "DATERANGE,\"01/Apr/2024\",\"02/Apr/2024\"\r\n");    // no sales: blank
            DiffDistributor("D004", 4, "2024-05-01", sale);                                                 // sales before the cut-off
            foreach (string type in new[] { "PRODUCT", "RETAILER", "SALE" })                                // no PDistributor row
                File.Copy(Path.Combine(run["RECEIVE"], "ABC_D001_" + type + ".txt"), Path.Combine(run["NONFWHC"], "ABC_X88_" + type + ".txt"));
            File.WriteAllText(Path.Combine(run["NONFWHC"], "ABC_NOTES.txt"), "no code in its name");              // one underscore
            // RECEIVE is emptied so that only the NONFWHC pass runs.
            foreach (string f in Directory.GetFiles(run["RECEIVE"])) File.Delete(f);

            run.Start();

            Assert.Equal(2, run.Files("VERIFIED", "IN_1_*").Length);
            // Every verified file belongs to distributor 1, D001.
            Assert.Equal(run.Files("VERIFIED", "IN_1_*"), run.Files("VERIFIED", "IN_*"));
            // Files with no known distributor, or no code in their name, stay in NONFWHC.
            Assert.Equal(new[] { "ABC_NOTES.txt", "ABC_X88_PRODUCT.txt", "ABC_X88_RETAILER.txt", "ABC_X88_SALE.txt" }, run.Files("NONFWHC", "ABC_*"));
            Assert.Equal(new[] { "ABC_D001_PRODUCT.txt", "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, run.Files("WHOLEFILE", "ABC_D001_*"));
            Assert.Equal(new[] { "ABC_D002_SALE.txt" }, run.Files("PERIODREJECTEDDIFF"));
            Assert.Equal(new[] { "ABC_D004_SALE.txt" }, run.Files("PERIODREJECTEDOLD"));
            Assert.Equal(new[] { "ABC_D003_SALE.txt" }, run.Files("BLANK"));
            // The differential pass writes no FileWiseHashCode rows.
            Assert.Equal(0, run.Db.Query("select * from FileWiseHashCode").Rows.Count);
        }

        [Fact]
        public void DifferentialSaleWithADateOutOfTheDistributorFormatIsRejected()
        {
            run.Setting("ApplyCutOffDateDiffImport", "true");
            run.Db.Exec("update DistributorFileTypeSettings set IsDifferentialImport = 1, DiffCutOffDate = '2024-04-01' where DistributorId = '000000000000001'");
            // With Voucherdate's layout type set to TEXT, the year-first date passes the layout
            // check and is caught by validateINDNOTFile instead.
            run.SettingsXml("<SALES><NAME>Voucherdate</NAME><WIDTH>10</WIDTH><DATATYPE>DATEPERIOD<", "<SALES><NAME>Voucherdate</NAME><WIDTH>10</WIDTH><DATATYPE>TEXT<");
            string sale = Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt");
            File.WriteAllText(sale, File.ReadAllText(sale).Replace("\"INV003\",\"02/Apr/2024\"", "\"INV003\",\"2024-04-02\""));

            string log = run.Start();

            Assert.Contains("validateINDNOTFile Error", log);
            // The SALE file's single hash row is marked rejected.
            Assert.True((bool)run.Db.Query("select Rejected from FileWiseHashCode where FileName = 'ABC_D001_SALE.txt'").Select().Single()["Rejected"]);
            Assert.Empty(run.Files("VERIFIED", "IN_1_*"));
        }

        /// <summary>CLIENT mode with the sample DistSettings.xml, encrypted; returns its path.</summary>
        string ClientMode()
        {
            // CLIENT mode takes its folder and distributor from DistSettings.xml.
            run.SettingsXml("<IMPORTAT>SERVER", "<IMPORTAT>CLIENT");
            string dist = ToolFile("DistSettings.xml");
            File.WriteAllText(dist, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample", "DistSettings.xml")).Replace("@RUN@", run.Dir));
            // The file is encrypted in place before the run reads it.
            new EncryptDecryptSettings().SetEncryptSchedular(dist);
            return dist;
        }

        [Fact]
        public void ClientModeInspectsTheOneDistributorOfTheEncryptedDistSettings()
        {
            string dist = ClientMode();

            string log = run.Start();

            Assert.Contains("Run At  ### CLIENT", log);
            Assert.Equal(new[] { "ABC_D001_PRODUCT.txt", "ABC_D001_RETAILER.txt", "ABC_D001_SALE.txt" }, run.Files("WHOLEFILE"));
            // D002's three files are not part of the client's settings and stay in RECEIVE.
            Assert.Equal(3, run.Files("RECEIVE", "ABC_D002_*").Length);
            string xml = File.ReadAllText(dist);
            // The run leaves DistSettings.xml encrypted, with no readable FOLDERPATH.
            Assert.Contains("EncryptedData", xml);
            Assert.DoesNotContain("<FOLDERPATH>", xml);
        }

        [Fact]
        public void DistSettingsEncryptedWithATripleDesKeyDecryptsToTheWholeElement()
        {
            string cwd = Environment.CurrentDirectory;
            // EncryptXML and DecryptXML use file names relative to the working directory, so it is
            // switched to the tool folder and restored in finally.
            Environment.CurrentDirectory = run["tool"];
            try
            {
                File.WriteAllText("DistSettings.xml", "<DistSettings><FOLDERPATH>" + run["RECEIVE"] + "</FOLDERPATH><TOTALFILES>3</TOTALFILES></DistSettings>");
                TextToDataTable txtToDt = new TextToDataTable();
                // A freshly generated key; the same key must be used for both calls.
                TripleDES key = TripleDES.Create();

                txtToDt.EncryptXML(key);
                // encxml.xml no longer shows the element names.
                Assert.DoesNotContain("TOTALFILES", File.ReadAllText("encxml.xml"));
                txtToDt.DecryptXML(key);

                DataSet ds = new DataSet();
                ds.ReadXml("decxml.xml");
                // decxml.xml reads back as the original element with its TOTALFILES value.
                Assert.Equal("3", ds.Tables["DistSettings"].Rows[0]["TOTALFILES"]);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void ClientSetWhoseRetailerFollowsAnAdjustmentIsCountedWhole()
        {
            ClientMode();
            // The sequence now ends with RETAILER after ADJUSTMENT, and the SALE file is renamed
            // to match.
            run.SettingsXml("<CHECKFILESEQUENCE>PRODUCT,RETAILER,SALE<", "<CHECKFILESEQUENCE>PRODUCT,ADJUSTMENT,RETAILER<");
            File.Move(Path.Combine(run["RECEIVE"], "ABC_D001_SALE.txt"), Path.Combine(run["RECEIVE"], "ABC_D001_ADJUSTMENT.txt"));

            string log = run.Start();

            Assert.Contains("Perfect RETAILER file", log);
            // All three files of the set are taken as a whole.
            Assert.Equal(new[] { "ABC_D001_ADJUSTMENT.txt", "ABC_D001_PRODUCT.txt", "ABC_D001_RETAILER.txt" }, run.Files("WHOLEFILE"));
        }

        [Fact]
        public void TemplatesAndInactiveDistributorsAreMovedAsideAndRejectedEntriesCarriedForward()
        {
            run.Setting("IsTemplateImporting", "true");
            // Switches on the procedure that carries rejected entries forward.
            run.Setting("CALLREJECTEDFILEMAILPROC", "TRUE");
            // D002 becomes inactive, so its set is moved aside without inspection.
            run.Db.Exec("update PDistributor set IsActive = 0 where ERPCode = ?", "D002");
            File.WriteAllText(Path.Combine(run["RECEIVE"], "ABC_X_TEMPLATE1.txt"), "template");
            // Rejected two days ago: D009's file still, D008's since accepted.
            string entry = "insert into FileWiseHashCode (FileName, HashCode, DistributorId, LastImportDate, FileType, Approved, Rejected) values (?, 'h', '9', ?, 'IN', ?, ?)";
            // D009 has one rejected entry and no later acceptance.
            run.Db.Exec(entry, "ABC_D009_SALE.txt", DateTime.Now.AddDays(-2), 0, 1);
            run.Db.Exec(entry, "ABC_D008_SALE.txt", DateTime.Now.AddDays(-2), 0, 1);
            // D008's rejection is followed by an accepted entry.
            run.Db.Exec(entry, "ABC_D008_SALE.txt", DateTime.Now.AddDays(-1), 1, 0);
            foreach (string f in Directory.GetFiles(run["RECEIVE"], "ABC_D001_*")) File.Delete(f);   // no active set inspected before

            string log = run.Start();

            Assert.Equal(new[] { "ABC_X_TEMPLATE1.txt" }, run.Files("TEMPLATE"));
            Assert.Equal(new[] { "ABC_D002_PRODUCT.txt", "ABC_D002_RETAILER.txt", "ABC_D002_SALE.txt" }, run.Files("INACTIVE"));
            Assert.DoesNotContain("D002 Inspection Started", log);
            Assert.Contains("Start Calling proc for Rejected Mail", log);
            // D009's rejection is carried forward as a second rejected row.
            Assert.Equal(2, run.Db.Query("select * from FileWiseHashCode where FileName = 'ABC_D009_SALE.txt' and Rejected = 1").Rows.Count);
            // D008 keeps its two rows and gets no new entry.
            Assert.Equal(2, run.Db.Query("select * from FileWiseHashCode where FileName = 'ABC_D008_SALE.txt'").Rows.Count);
        }

        [Fact]
        public void MissingSettingStopsTheRunBeforeAnyInspection()
        {
            // Removing LOGFILEMAILID makes the settings check fail.
            run.Db.Exec("delete from SETTINGS where ID = ?", "LOGFILEMAILID");

            string log = run.Start();

            Assert.Contains("Settings does not Exist :LOGFILEMAILID", log);
            Assert.DoesNotContain("Inspection Started", log);
            // All seven sample files are still in RECEIVE.
            Assert.Equal(7, run.Files("RECEIVE").Length);
        }
    }
}
