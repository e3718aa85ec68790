using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FileInspectionLibrary;

namespace FileInspection.Tests
{
    /// <summary>
    /// The example's run, as tools/start.sh lays it out: the sample SETTINGS and distributor rows
    /// in a fresh stand-in, the folders they name, the sample settings XML and receive files.
    /// </summary>
    public sealed class InspectionRun : IDisposable
    {
        static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
        public readonly StandIn Db;
        public readonly string Dir;

        public InspectionRun()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ifirun" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string data = Path.Combine(dir, "SampleData.sql");
            File.WriteAllText(data, Filled("SampleData.sql", dir));
            Db = new StandIn(data);
            Dir = dir;
            foreach (string d in new[] { "tool", "RECEIVE", "NONFWHC", "IMPORT/Log", "INSPECTED", "PERIODREJECTEDDIFF", "PERIODREJECTEDOLD",
                "RECEIVEFINAL", "MAILER", "REJECTED", "TEMPLATE", "INACTIVE", "INCOMPLETE", "CLOSINGSTOCK", "OTHER", "BLANK", "MAILDATA",
                "VERIFIED", "WHOLEFILE", "BACKUP", "REPORTS" })
                Directory.CreateDirectory(Path.Combine(Dir, d));
            File.WriteAllText(Path.Combine(Dir, "tool", "ABC_Settings.xml"), Filled("ABC_Settings.xml", Dir));
            foreach (string f in Directory.GetFiles(Path.Combine(Sample, "receive")))
                File.Copy(f, Path.Combine(Dir, "RECEIVE", Path.GetFileName(f)));
        }

        static string Filled(string sampleFile, string dir) { return File.ReadAllText(Path.Combine(Sample, sampleFile)).Replace("@RUN@", dir); }

        /// <summary>The MD5 that names a split file: of its lines joined, in hex.</summary>
        public static string Md5(string text) { return string.Concat(MD5.Create().ComputeHash(Encoding.Default.GetBytes(text)).Select(b => b.ToString("x2"))); }

        public string this[string folder] { get { return Path.Combine(Dir, folder); } }

        public void Setting(string id, string name) { Db.Exec("update SETTINGS set NAME = ? where ID = ?", name, id); }

        /// <summary>Replaces text in the run's tool/ABC_Settings.xml.</summary>
        public void SettingsXml(string from, string to)
        {
            string xml = Path.Combine(this["tool"], "ABC_Settings.xml");
            File.WriteAllText(xml, File.ReadAllText(xml).Replace(from, to));
        }

        /// <summary>The names of a run folder's files, sorted.</summary>
        public string[] Files(string folder, string pattern = "*") { return Directory.GetFiles(this[folder], pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray(); }

        /// <summary>One pass over a folder, as the example program starts it.</summary>
        public string Start(string folder = "RECEIVE", bool inspectFlag = false)
        {
            string logFileName = "\\InspectionLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            new MainForm().startProcess(this[folder], inspectFlag, "", logFileName);
            string log = Directory.GetFiles(this["tool"], "InspectionLog_*.txt", SearchOption.AllDirectories)[0];
            return File.ReadAllText(log);
        }

        public void Dispose()
        {
            Db.Dispose();
            Directory.Delete(Dir, true);
        }
    }
}
