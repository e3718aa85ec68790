// Stand-in for Microsoft Excel's COM object model (Office interop), not part of the product.
// Excel is a host program that is not rebuilt here; this declares only the types and members
// TestMailImport uses. It converts nothing: a saved workbook keeps the opened file's content
// (SaveAs to the same path leaves the file as it is, to another path copies it).
using System.IO;

namespace Excel
{
    public enum XlFileFormat { xlWorkbookNormal = -4143 }

    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public enum XlSaveConflictResolution { xlLocalSessionChanges = 2 }

    public class Application
    {
        public int SheetsInNewWorkbook { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            if (!File.Exists(Filename)) throw new FileNotFoundException("Excel stand-in: file not found", Filename);
            return new Workbook(Filename);
        }

        public void Close()
        {
        }
    }

    public class Workbook
    {
        private readonly string path;

        internal Workbook(string path)
        {
            this.path = path;
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            string target = Filename as string;
            if (target != null && Path.GetFullPath(target) != Path.GetFullPath(path)) File.Copy(path, target, true);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }
}
