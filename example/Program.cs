using System;
using System.Data;

// The start: one inspection pass over a receive folder, the favourite-report mailing, or
// the encryption of a plain DistSettings.xml for CLIENT mode (IMPORTAT=CLIENT).
//   Example.exe <receiveFolder> [inspectFlag=false] [logFolder]
//   Example.exe favourites
//   Example.exe encrypt <IFIToolEXEPath>/DistSettings.xml
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example.exe <receiveFolder> [inspectFlag] [logFolder] | favourites | encrypt <file>");
            return 2;
        }
        if (args[0] == "encrypt")
        {
            new FileInspectionLibrary.EncryptDecryptSettings().SetEncryptSchedular(args[1]);
            return 0;
        }
        if (args[0] == "favourites")
        {
            // The favourites table as TestMailImport reads it. Pending POSTFAVOURITEREPORTMASTER rows
            // are added by position: its Id, the FavouriteId, then its columns 1..9.
            var fav = new DataTable("Favourites");
            foreach (var c in new[] { "Id", "FavouriteId", "CONTROLID", "mailto", "outputfilename" }) fav.Columns.Add(c);
            fav.Columns.Add("Executed", typeof(bool));
            fav.Columns.Add("ExecutedOn", typeof(DateTime));
            foreach (var c in new[] { "SendMailAs", "format", "script", "COPYFILETO" }) fav.Columns.Add(c);
            new CallaTo.TestMailImport().processDataUsingPostTableXML("", "", "", "", "", "", fav);
            return 0;
        }
        bool inspectFlag = args.Length > 1 && bool.Parse(args[1]);
        string logPath = args.Length > 2 ? args[2] : "";
        // The inspection log is a Log folder under IFIToolEXEPath + this name, so it starts with a
        // separator; the log folder argument is handed on as given.
        string logFileName = "\\InspectionLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
        new FileInspectionLibrary.MainForm().startProcess(args[0], inspectFlag, logPath, logFileName);
        return 0;
    }
}
