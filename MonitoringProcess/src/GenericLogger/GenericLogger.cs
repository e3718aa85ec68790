/*
 * Appends delimited rows to a per-day text log in a Log folder beside the executing assembly,
 * creating the folder, and the file with a header row, on first use. The constructor fixes the
 * folder and sets the separator character, client name and project name. Those three are static,
 * so the last logger constructed decides them for every instance. GenericError formats one row of
 * six quoted fields, adding the thrown line number and the exception message when an exception is
 * passed. LineOf pulls that line number from the stack trace.
 */
using System;
using System.IO;
using System.Reflection;

namespace GenericLogger
{
    //Date Time    Project Name    Head name    state    FunctionName     Remark
    public class GenericLogger
    {
        /// <summary>
        /// Folder of the executing assembly, captured once in the constructor; the Log folder is
        /// created under it.
        /// </summary>
        private string strworkingDirectory = string.Empty;
        /// <summary>
        /// strcharacter is a character code, cast to char to separate columns; intcount starts at 1
        /// and goes up by one for each row written.
        /// </summary>
        public static int strcharacter = 0, intcount = 1;
        /// <summary>
        /// Zero only until the first row of the process is written, since the field is static and
        /// shared by every logger.
        /// </summary>
        private static int intcounter = 0;
        public static string strclientname = string.Empty;
        public static string strProjectName = string.Empty;

        public GenericLogger(int character, string clientname, string ProjectName)
        {
            // The assembly location is used rather than the current directory, so the log lands
            // next to the binary.
            strworkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            strcharacter = character; strclientname = clientname;
            strProjectName = ProjectName;
        }
        /// <summary>
        /// GenericError("Missing Mapping Method", "error", STRDATSTATUS, "CheckIntermmappingmethod(DataTable oldDataTable, ERROR)");
        /// </summary>
        public void GenericError(string strdatastatus, string strstate, string FunctionName, Exception exceptiondata)
        {
            String strFilename = "";
            try
            {
                bool exists = System.IO.Directory.Exists(strworkingDirectory + "\\Log");
                if (!exists)
                    System.IO.Directory.CreateDirectory(strworkingDirectory + "\\Log");

                // One file per project per day, named project name, underscore, the date as
                // yyyyMMdd, then .txt, so each new day starts a new file with its own header.
                strFilename = strworkingDirectory + "\\Log\\" + strProjectName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                if (!File.Exists(strFilename))
                {
                    // File.Create returns an open stream that would block AppendAllText, so it is
                    // disposed at once, leaving an empty file for the header.
                    System.IO.File.Create(strFilename).Dispose();
                    System.IO.File.AppendAllText(strFilename, "\"DATE TIME\"" + (char)strcharacter + "\"PROJECT NAME\"" + (char)strcharacter +
                        "\"DISTRIBUTOR NAME\"" + (char)strcharacter + "\"STATE\"" + (char)strcharacter + "\"FunctionName\""
                       + (char)strcharacter + "\"REMARK\"" + Environment.NewLine); //strErrorMessageHeader
                }
                // Both branches write the same six columns; the first call in the process also
                // raises intcounter, which sends every later call to the else branch.
                if (intcounter == 0)
                {
                    if (exceptiondata == null)
                    {
                        System.IO.File.AppendAllText(strFilename, "\"" + DateTime.Now + "\"" + (char)strcharacter + "\"" + strProjectName + "\""
                              + (char)strcharacter + "\"" + strclientname + "\"" + (char)strcharacter + "\"" + strstate + "\"" + (char)strcharacter + "\"" + FunctionName
                             + "\"" + (char)strcharacter + "\"" + strdatastatus + "\" " + Environment.NewLine);
                    }
                    else
                    {
                        // FunctionName and the thrown line are joined by a comma inside one quoted
                        // field, and the remark is the status text followed directly by the
                        // exception message.
                        System.IO.File.AppendAllText(strFilename, "\"" + DateTime.Now + "\"" + (char)strcharacter + "\"" + strProjectName + "\""
                             + (char)strcharacter + "\"" + strclientname + "\"" + (char)strcharacter + "\"" + strstate + "\"" + (char)strcharacter + "\"" + FunctionName
                            + "," + LineOf(exceptiondata)
                            + "\"" + (char)strcharacter + "\"" + strdatastatus + exceptiondata.Message + "\"" + Environment.NewLine);
                    }
                    intcounter++;
                    intcount++;
                }
                else
                {
                    intcount++;
                    if (exceptiondata == null)
                    {
                        System.IO.File.AppendAllText(strFilename, "\"" + DateTime.Now + "\"" + (char)strcharacter + "\"" + strProjectName + "\""
                            + (char)strcharacter + "\"" + strclientname + "\"" + (char)strcharacter + "\"" + strstate + "\"" + (char)strcharacter + "\"" + FunctionName
                           + "\"" + (char)strcharacter + "\"" + strdatastatus + "\"" + Environment.NewLine);
                    }
                    else
                    {
                        System.IO.File.AppendAllText(strFilename, "\"" + DateTime.Now + "\"" + (char)strcharacter + "\"" + strProjectName + "\""
                           + (char)strcharacter + "\"" + strclientname + "\"" + (char)strcharacter + "\"" + strstate + "\"" + (char)strcharacter + "\"" + FunctionName
                          + "," + LineOf(exceptiondata)
                          + "\"" + (char)strcharacter + "\"" + strdatastatus + exceptiondata.Message + "\"" + Environment.NewLine);
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                // Only FileNotFoundException is handled here, and other errors reach the caller;
                // this row goes to whatever path strFilename held when the failure happened.
                System.IO.File.AppendAllText(strFilename, "\"" + DateTime.Now + "\"" + (char)strcharacter + "\"" + strProjectName + "\""
                           + (char)strcharacter + "\"" + strclientname + "\"" + (char)strcharacter + "\"" + strstate + "\"" + (char)strcharacter + "\"" + FunctionName
                          + "," + ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6)
                          + "\"" + (char)strcharacter + "\"" + strdatastatus + ex.Message + "\"" + Environment.NewLine);
                intcount++;
            }
        }

        // The text after the trace's last ":line"; none for an exception built but never thrown,
        // which has no stack trace.
        static string LineOf(Exception e)
        {
            return e.StackTrace == null ? "" : e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line") + 6);
        }
    }
}
