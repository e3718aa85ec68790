/*
 * Appends quoted, delimiter-separated log rows to daily text files in a Log folder beside the
 * executing assembly. The three-argument constructor stores the company name, application name and
 * delimiter in static fields, so every GenericLogger instance writes with the values from the most
 * recent such construction. GenericError writes to one daily file and DebugError to a separate
 * debug file. Both share one static counter, so the column header line is written only by the
 * first call of either method in the process. A FileNotFoundException while logging is written as
 * a row and rethrown, a FileLoadException is ignored, and any other exception reaches the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace FileInspectionLibrary
{
   public  class GenericLogger
    {
        #region Global Variable

        /// <summary>
        /// Character code of the field delimiter. Each write turns it into a char with
        /// Convert.ToChar, so 9 gives a tab and 44 gives a comma.
        /// </summary>
        public static int  charecter = 0;
        public static string distributorname = string.Empty;
        public static string strAppName =string.Empty;
        /// <summary>
        /// Set only by the three-argument constructor. After the parameterless constructor it stays
        /// empty, so the log folder path becomes just "\Log".
        /// </summary>
        private string strworkingDirectory = string.Empty;

        #endregion
        #region Constructor
        public GenericLogger()
        { }
        /// <summary>
        /// separator is a character code, not a character. It and both names overwrite static
        /// fields shared by all instances, while the assembly directory is kept per instance.
        /// </summary>
        public GenericLogger(string companyName, string AppName,int separator)
        {
            strworkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                distributorname = companyName;
              strAppName = AppName;
              charecter = separator;
        }
        #endregion
        #region ERROR LOG
        /// <summary>
        /// Incremented once for each call that reaches a normal write, including the first. It
        /// starts at 1, so after n such calls it reads n + 1.
        /// </summary>
        public static int intcount = 1;
        /// <summary>
        /// Zero until the first call of GenericError or DebugError writes the header. After that no
        /// header is written again in this process, even into a new day's file.
        /// </summary>
        static int intcounter = 0;
        /// <summary>
        /// Each row holds the date and time, application name, company name, strstate, FunctionName
        /// and a remark, each in double quotes. With an exception, the FunctionName field becomes
        /// FunctionName, a comma and the line text from LineOf, and the exception message is
        /// appended directly after strdatastatus in the remark.
        /// </summary>
        public void GenericError(string strdatastatus,string strstate,string FunctionName, Exception exceptiondata = null)
        {
            string LoggerStreamFilename = "";
            try
            {

                bool blnExists = System.IO.Directory.Exists(strworkingDirectory + "\\Log");
                if (!blnExists) System.IO.Directory.CreateDirectory(strworkingDirectory + "\\Log");
                // One file per day, named from strAppName, an underscore and the current date as
                // yyyyMMdd, so a call after midnight starts a new file.
                LoggerStreamFilename = strworkingDirectory + "\\Log\\" + strAppName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                // Creating and disposing the empty file releases its handle before
                // File.AppendAllText opens it again.
                if (!System.IO.File.Exists(LoggerStreamFilename)) File.Create(LoggerStreamFilename).Dispose();

                if (intcounter == 0)
                {

                    // The header names the six columns in the same order as the data rows written
                    // after it.
                    File.AppendAllText(LoggerStreamFilename, "\"DATE TIME\"" + Convert.ToChar(charecter) + "\"PROJECT NAME\"" + Convert.ToChar(charecter) + "\"Company Name\"" + Convert.ToChar(charecter) + "\"ERROR/INFO\"" + Convert.ToChar(charecter) + "\"FunctionName\"" + Convert.ToChar(charecter) + "\"REMARK\"" + Environment.NewLine);
                    if (exceptiondata == null)
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + "\" " + Environment.NewLine);
                    else
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "," + LineOf(exceptiondata) + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + exceptiondata.Message + "\"" + Environment.NewLine);
                    intcounter++;
                    intcount++;
                }
                else
                {
                    intcount++;
                    if (exceptiondata == null)
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + "\" " + Environment.NewLine);
                    else
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "," + LineOf(exceptiondata) + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + exceptiondata.Message + "\"" + Environment.NewLine);
                }
            }
            catch (FileNotFoundException exce)
            {
                // Writes the logging failure itself as a row, with the line text taken from its
                // own stack trace, then rethrows it to the caller.
                File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "," + exce.StackTrace.Substring(exce.StackTrace.LastIndexOf(":line") + 6) + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + exce.Message + "\"" + Environment.NewLine);
                throw exce;
            }
            catch (FileLoadException)
            { }
           
            
        }

        // The text after the trace's last ":line"; none for an exception built but never thrown
        // (the status exceptions of MainForm.DaywiseTransactionCheck.cs), which has no stack trace.
        static string LineOf(Exception e)
        {
            return e.StackTrace == null ? "" : e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line") + 6);
        }
        #endregion
        #region DEBUG LOG

        /// <summary>
        /// Uses the same row format, the same header rule and the same counters as GenericError,
        /// but writes to a separate file whose name joins strAppName and "_DebugMode" directly to
        /// the date.
        /// </summary>
        public void DebugError(string strdatastatus, string strstate, string FunctionName, Exception exceptiondata)
        {

            string LoggerStreamFilename = "";
            try
            {
                bool blnExists = System.IO.Directory.Exists(strworkingDirectory + "\\Log");
                if (!blnExists) System.IO.Directory.CreateDirectory(strworkingDirectory + "\\Log");
                LoggerStreamFilename = strworkingDirectory + "\\Log\\" + strAppName + "_DebugMode" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                if (!System.IO.File.Exists(LoggerStreamFilename)) File.Create(LoggerStreamFilename).Dispose();

                // The counter is shared with GenericError, so a header already written by
                // GenericError suppresses this one, and a debug file started later in the process
                // gets no header row.
                if (intcounter == 0)
                {

                    File.AppendAllText(LoggerStreamFilename, "\"DATE TIME\"" + Convert.ToChar(charecter) + "\"PROJECT NAME\"" + Convert.ToChar(charecter) + "\"Company Name\"" + Convert.ToChar(charecter) + "\"ERROR/INFO\"" + Convert.ToChar(charecter) + "\"FunctionName\"" + Convert.ToChar(charecter) + "\"REMARK\"" + Environment.NewLine);
                    if (exceptiondata == null)
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + "\" " + Environment.NewLine);
                    else
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "," + exceptiondata.StackTrace.Substring(exceptiondata.StackTrace.LastIndexOf(":line") + 6) + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + exceptiondata.Message + "\"" + Environment.NewLine);
                    intcounter++;
                    intcount++;
                }
                else
                {
                    intcount++;
                    if (exceptiondata == null)
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + "\" " + Environment.NewLine);
                    else
                        File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "," + exceptiondata.StackTrace.Substring(exceptiondata.StackTrace.LastIndexOf(":line") + 6) + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + exceptiondata.Message + "\"" + Environment.NewLine);

                }
            }
            catch (FileNotFoundException exce)
            {
                File.AppendAllText(LoggerStreamFilename, "\"" + DateTime.Now + "\"" + Convert.ToChar(charecter) + "\"" + strAppName + "\"" + Convert.ToChar(charecter) + "\"" + distributorname + "\"" + Convert.ToChar(charecter) + "\"" + strstate + "\"" + Convert.ToChar(charecter) + "\"" + FunctionName + "," + exce.StackTrace.Substring(exce.StackTrace.LastIndexOf(":line") + 6) + "\"" + Convert.ToChar(charecter) + "\"" + strdatastatus + exce.Message + "\"" + Environment.NewLine);
                throw exce;
            }
            catch (FileLoadException)
            { }
            
        }

        #endregion
    }
}
