/*
 * Checks delimited data files against a layout table that gives each column's DATATYPE, REQUIRED
 * flag and WIDTH, mails or queues an error report, and splits an accepted file into dated text
 * files named with an MD5 hash. Each reading method first opens the file with a StreamReader only
 * to learn its encoding, then has txtToDt parse it into a DataTable, and the checks take that
 * table's column order to match the order of the layout rows. Problems go to the log through
 * txtToDt.WriteToLogFile and, in validateOSFileCSV, also into the shared MailErrorBody string,
 * which uses HTML line breaks to match the HTML bodies that sendMail sends. The methods share form
 * fields such as FOLDERPATH, FIELDSEPARATOR, DISTDATEFORMAT and txtToDt.delimiter, which the two
 * validators set before parsing. A successful validateOSFileCSV leaves its table in dtOUTSTANDING
 * for later use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Ionic.Zip;
using System.Reflection;

using System.Net;     
using System.Security;  
using CallaTo ;
using System.Globalization;

namespace FileInspectionLibrary
{
	public partial class MainForm
	{
        /// <summary>
        /// Returns true only if every check passes; each problem is logged and clears the result,
        /// while scanning goes on with other rows and columns. dtCommon holds one row per file
        /// column in file order, and its row index is used directly as the column index into the
        /// parsed table. The file is located through the FOLDERPATH field.
        /// </summary>
        public bool validateCLFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            int totalWidth = 0;
            bool retErrorStatus = true;
            try
            {
                string pathData = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
              
                // Each string collects the indexes of dtCommon rows with that DATATYPE as a
                // comma-terminated list: with INTEGER at rows 0 and 3 and DECIMAL at row 2,
                // VERIFYINTEGER becomes "0,3," and VERIFYDECIMAL becomes "2,".
                string VERIFYINTEGER = "";
                string VERIFYDECIMAL = "";
                string VERIFYDATE = "";
                for (int i = 0; i < dtCommon.Rows.Count; i++)
                {
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "INTEGER")
                        VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DECIMAL")
                        VERIFYDECIMAL = VERIFYDECIMAL + Convert.ToString(i) + ",";
                    if (dtCommon.Rows[i]["DATATYPE"].ToString() == "DATE")
                        VERIFYDATE = VERIFYDATE + Convert.ToString(i) + ",";
                }

                // Splitting a comma-terminated list leaves an empty last element, so "0,3," gives
                // {"0","3",""}, which is why the loops below stop at Length - 1; an empty list
                // gives {""} and those loops do not run at all.
                string[] strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                string[] strArrVERIFYDECIMAL = VERIFYDECIMAL.Split(',');
                string[] strArrVERIFYDATE = VERIFYDATE.Split(',');

				// txtToDt is prepared for this file and FIELDSEPARATOR before ReadCSVToTable is
				// called below.
				txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                DataTable dtAfterFileReadProper = new DataTable();
                string strDateList = "";
                string strFileEncoding = "";
                string strDATA = "";
                // The whole file is read only to learn its encoding. StreamReader starts with
                // Encoding.Default and switches CurrentEncoding when the file begins with a byte
                // order mark, so a file with a UTF-8 or UTF-16 mark reports a different WebName;
                // the text itself is thrown away.
                using (r = new StreamReader(FOLDERPATH + "/" + filename, System.Text.Encoding.Default))
                {
                    strDATA = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    strFileEncoding = _Detected.WebName;
                }
                r.Close();
                r.Dispose();

				strDATA = "";
				txtToDt.delimiter = "\"";
                // Only a file whose reported encoding is "Windows-1252" is parsed; any other
                // encoding leaves the table null and falls to the invalid-file branch, which logs
                // the encoding name.
                if (strFileEncoding == "Windows-1252")
                {
                    dtAfterFileReadProper = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT,logFilePath,logFileName);
                }
                else
                {
                    dtAfterFileReadProper = null;
                }

				if (dtAfterFileReadProper != null)
                {
                    // The outer loop walks layout columns and the inner loop walks data rows, so a
                    // break leaves only the row scan of the current column, and the next column
                    // starts again at row 0.
                    for (int colCount = 0; colCount < dtCommon.Rows.Count; colCount++)
                    {
                        for (int rowCount = 0; rowCount < dtAfterFileReadProper.Rows.Count; rowCount++)
                        {
                            bool valcheck = true;
                            string strFileRowData = dtAfterFileReadProper.Rows[rowCount][colCount].ToString().Trim();

                            // A row with a blank CODE fails the file. Because this check sits
                            // inside the column loop, such a row is logged once per column, each
                            // time ending that column's row scan.
                            if (dtAfterFileReadProper.Rows[rowCount]["CODE"].ToString() == "")
                            {
                                valcheck = false;
                                retErrorStatus = false;
                                txtToDt.WriteToLogFile("validate File ", "CODE is blank at row= " + Convert.ToString(rowCount + 1),logFilePath,logFileName);
                                break;
                            }
                            if (valcheck)
                            {
                                //checked for the blank entries 
                                if (dtAfterFileReadProper.Rows[rowCount][colCount].ToString().Trim() == "" && dtCommon.Rows[colCount]["REQUIRED"].ToString() == "YES")
                                {
                                    txtToDt.WriteToLogFile("validate File ", "Required data is blank at column=" + dtAfterFileReadProper.Columns[colCount].ColumnName + " : row= " + Convert.ToString(rowCount + 1),logFilePath,logFileName);
                                    retErrorStatus = false;
                                    break;
                                }

                                // A column whose index is in the DECIMAL list must parse as a
                                // float; this break ends only the index loop, so scanning goes on
                                // with the next row. A blank cell in such a column fails too, even
                                // when REQUIRED is not YES.
                                for (int k = 0; k < strArrVERIFYDECIMAL.Length - 1; k++)
                                {
                                    if (strArrVERIFYDECIMAL[k] == colCount.ToString())
                                    {

                                        float decimalVal = 0;
                                        // float.TryParse uses the current culture, so whether a
                                        // value like "1,5" is accepted depends on the machine's
                                        // decimal separator.
                                        if (!float.TryParse(dtAfterFileReadProper.Rows[rowCount][colCount].ToString(), out decimalVal))
                                        {
                                            txtToDt.WriteToLogFile("validate File ", "Invalid Decimal Number is at column=" + dtAfterFileReadProper.Columns[int.Parse(strArrVERIFYDECIMAL[k])].ColumnName + " : row= " + Convert.ToString(rowCount + 1),logFilePath,logFileName);
                                            retErrorStatus = false;
                                            break;
                                        }
                                    }
                                }


                                // DATE columns are checked only when the cell is non-blank, so an
                                // empty date passes unless REQUIRED is YES, and the exact text
                                // "01/01/1900" skips the format checks. As above, a break here
                                // leaves only this index loop.
                                for (int k = 0; k < strArrVERIFYDATE.Length - 1; k++)
                                {
                                    if (strArrVERIFYDATE[k] == colCount.ToString())
                                    {
                                        if (dtAfterFileReadProper.Rows[rowCount][colCount].ToString().Trim() != "")
                                        {
                                            DateTime dt;

                                            // strDateList gathers each distinct date text with a
                                            // comma after it; Contains is a substring test, so a
                                            // value found inside an earlier entry is not added
                                            // again.
                                            if (!strDateList.Contains(dtAfterFileReadProper.Rows[rowCount][colCount].ToString()))
                                                strDateList = strDateList + dtAfterFileReadProper.Rows[rowCount][colCount].ToString() + ",";

                                            if (dtAfterFileReadProper.Rows[rowCount][colCount].ToString() != "01/01/1900")
                                            {
                                                // The length must match DISTDATEFORMAT before the
                                                // exact parse: with "dd/MM/yyyy" (10 characters),
                                                // "7/3/2024" is rejected as Invalid Date 6, while
                                                // "31/02/2024" has the right length but fails
                                                // TryParseExact as Invalid Date 5.
                                                if (dtAfterFileReadProper.Rows[rowCount][colCount].ToString().Length == DISTDATEFORMAT.Length)
                                                {
                                                    if (!DateTime.TryParseExact(dtAfterFileReadProper.Rows[rowCount][colCount].ToString(), DISTDATEFORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                                                    {
                                                        txtToDt.WriteToLogFile("validate File ", "Invalid Date 5 in " + filename + "  at column=" + dtAfterFileReadProper.Columns[colCount].ColumnName + " : row= " + Convert.ToString(rowCount + 1),logFilePath,logFileName);
                                                        retErrorStatus = false;
                                                        break;
                                                    }
                                                   
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("validate File ", "Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtAfterFileReadProper.Columns[colCount].ColumnName + " : row= " + Convert.ToString(rowCount + 1),logFilePath,logFileName);
                                                    retErrorStatus = false;
                                                    break;
                                                }
                                            }


                                        }
                                    }



                                }
								 

                            }
                        }
                    }
                }
                else
                {
                    // A null table from a Windows-1252 file means ReadCSVToTable itself returned
                    // null; any other encoding never reached the parser.
                    if (strFileEncoding == "Windows-1252")
                    {
                        txtToDt.WriteToLogFile("validate File ", "Invalid file " + filename + " ",logFilePath,logFileName);
                        retErrorStatus = false;
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("validate File ", "Invalid file "+filename +", with Unicode characters and encoding = " + strFileEncoding,logFilePath,logFileName);
                        retErrorStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be checked, for example one with fewer columns than its
                // layout, is invalid.
                txtToDt.WriteToLogFile("validateCLFileCSV Exception: ", ex.Message + Environment.NewLine,logFilePath,logFileName);
                retErrorStatus = false;
            }
            return retErrorStatus;
        }


        /// <summary>
        /// Only CSV files, judged by the FILETYPE field rather than by any argument, are checked;
        /// for any other FILETYPE this returns true without opening the file.
        /// </summary>
        public bool validateOSFile(string folderpath, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            int totalWidth = 0;
            bool retErrorStatus = true;
            if (FILETYPE.ToUpper()=="CSV")
            {
                retErrorStatus = validateOSFileCSV(folderpath, customer, filename, dtCommon,strFileType);
            }
            return retErrorStatus;
        }
 
        /// <summary>
        /// Checks an OS or CL file only for blank CODE values and blank required cells; no data
        /// type checks are made here. Unlike validateCLFile it catches no exceptions, so an
        /// unreadable file or a non-numeric WIDTH in dtCommon throws to the caller. On success the
        /// parsed table is kept in dtOUTSTANDING.
        /// </summary>
        public bool validateOSFileCSV(string FOLDERPATH, string customer, string filename, DataTable dtCommon, string strFileType)
        {
            int totalWidth = 0;
            bool retErrorStatus = true;

            // Fills the shared VERIFYINTEGER and strArrVERIFYINTEGER fields with the INTEGER
            // column indexes in the same comma-terminated form as validateCLFile, and sums WIDTH
            // over all layout rows; int.Parse throws on a blank or non-numeric WIDTH.
            VERIFYINTEGER = "";
            for (int l = 0; l < dtCommon.Rows.Count; l++)
            {
                totalWidth += int.Parse(dtCommon.Rows[l]["WIDTH"].ToString());
                if (dtCommon.Rows[l]["DATATYPE"].ToString() == "INTEGER") VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(l) + ",";
            }

            strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
			// strFileType picks which preparation call runs; a value other than "OS" or "CL" skips
			// both and reads the file without one.
			if(strFileType=="OS")
            txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
            else if (strFileType == "CL")
            txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
			
            DataTable dtAfterFileReadProper = new DataTable();
            string strFileEncoding = "";
            string strDATA = "";
            using (r = new StreamReader(FOLDERPATH + "/" + filename, System.Text.Encoding.Default))
            {
                strDATA = r.ReadToEnd();
                _Detected = r.CurrentEncoding;
                strFileEncoding = _Detected.WebName;
            }
            r.Close();
            r.Dispose();

			strDATA = "";
			// Here the parser gets the COLUMNSEPARATOR field as delimiter, where validateCLFile
			// sets a double quote.
			txtToDt.delimiter = COLUMNSEPARATOR;
            if (strFileEncoding == "Windows-1252")
            {
                dtAfterFileReadProper = txtToDt.ReadCSVToTable(FOLDERPATH, filename, strFileType, DISTDATEFORMAT,logFilePath,logFileName);
            }
            else
            {
				dtAfterFileReadProper = null;
            }

            if (dtAfterFileReadProper != null)
            {
                // Once any error is recorded, the check at the end of the body breaks after the
                // first row, so each later column is still checked on row 0 only and may add more
                // messages.
                for (int colCount = 0; colCount < dtCommon.Rows.Count; colCount++)
                {
                    for (int rowCount = 0; rowCount < dtAfterFileReadProper.Rows.Count; rowCount++)
                    {
                        bool valcheck = true;
                        string getRequired = dtCommon.Rows[colCount]["REQUIRED"].ToString();
                        
                        string strFileRowData = dtAfterFileReadProper.Rows[rowCount][colCount].ToString().Trim();
                        
                        if (dtAfterFileReadProper.Rows[rowCount]["CODE"].ToString() == "")
                        {
                            valcheck = false;
                            retErrorStatus = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "CODE is blank at row= " + Convert.ToString(rowCount + 1),logFilePath,logFileName);
                            break;
                        }
						
                        if (valcheck)
                        {
                            //checked for the blank entries if required
                            if (dtAfterFileReadProper.Rows[rowCount][colCount].ToString().Trim() == "" && dtCommon.Rows[colCount]["REQUIRED"].ToString() == "YES")
                            {
                                // Rows are reported as rowCount + 2 here, one higher than in
                                // validateCLFile, and the same text goes into MailErrorBody
                                // prefixed by distName and ended by an HTML line break, since mail
                                // bodies are sent as HTML.
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data in " + filename + " is blank at column=" + dtAfterFileReadProper.Columns[colCount].ColumnName + " : row= " + Convert.ToString(rowCount+2),logFilePath,logFileName);
                                MailErrorBody += distName + ": Required data in " + filename + " is blank at column=" + dtAfterFileReadProper.Columns[colCount].ColumnName + " : row= " + Convert.ToString(rowCount+2)+" <br/> ";
                                retErrorStatus = false;
                                break;
                            }
                        }
                        if (retErrorStatus == false)
                        {
                           break;
                        }
                    }
					
					
                }
                // dtOUTSTANDING is replaced only on success; after a failed check it keeps
                // whatever table an earlier call stored.
                if (retErrorStatus)
                {
                    dtOUTSTANDING = dtAfterFileReadProper;
                }
            }
            else
            {
                if (strFileEncoding == "Windows-1252")
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + " ",logFilePath,logFileName);
                    retErrorStatus = false;
                }
                else
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + strFileEncoding,logFilePath,logFileName);
                    retErrorStatus = false;
                }
            }
            return retErrorStatus;
        }

        /// <summary>
        /// Returns false when str is null or holds at least one character in the Unicode Control
        /// category, such as tab, carriage return or line feed, and true otherwise, including for
        /// an empty string. Only control characters count; letters are not required.
        /// </summary>
        public bool isAlpha(string str,string filename)
        {
            int characterFindCount = 0;
            if (str == null)
            {
                return false;
            }

            int len = str.Length;
            for (int i = 0; i < len; i++)
            {
                UnicodeCategory uc = UnicodeCategory.UppercaseLetter;
                uc = char.GetUnicodeCategory(str, i);
                if (uc.ToString() == "Control")
                {
                    characterFindCount++;
                    // Each hit logs a window of up to 20 characters that starts up to five before
                    // it: in a 30-character string a control character at index 2 gives start 0
                    // and logs characters 0 to 19; at index 28 it gives start 23 and logs the last
                    // 7.
                    int start = Math.Max(0, i - 5);
                    txtToDt.WriteToLogFile("Invalid Character in " + filename, " " + str.Substring(start, Math.Min(20, len - start)),logFilePath,logFileName);
                }

            }
            if (characterFindCount > 0)
                return false;
            else return true;
        }

        /// <summary>
        /// Joins each row's trimmed cell texts with no separator between cells and a comma after
        /// every row: rows ("A ", "1") and ("B", "2") give "A1,B2,". A null table or one with no
        /// rows gives an empty string.
        /// </summary>
        public static string ConvertDataTableToString(DataTable dt)
        {
            StringBuilder strB = new StringBuilder();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        if (j < dt.Columns.Count - 1)
                        {
                            strB.Append(dt.Rows[i][j].ToString().Trim());
                        }
                        else if (j == dt.Columns.Count - 1)
                        {
                            strB.Append(dt.Rows[i][j].ToString().Trim());
                        }
                    }
                    strB.Append(",");
                }
                return strB.ToString();
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// Sends body as an HTML mail from SMTPUSERID over SSL to one address or a comma-separated
        /// list, with reportTitle defaulting to "Error Report". An empty body or missing SMTP
        /// credentials sends nothing but still returns true; only an exception while building or
        /// sending returns false.
        /// </summary>
        public bool sendMail(string emailId, String fullFilePath, string reportTitle, string body)
        {
            string fromEmailId = "";
            string pwd = "";
            try
            {
                if (body != "")
                {
                    if (reportTitle == "")
                        reportTitle = "Error Report";

                    fromEmailId = SMTPUSERID;
                    pwd = SMTPPWD;

                    txtToDt.WriteToLogFile("LOG File Mail Body - ", body,logFilePath,logFileName);
                    if (fromEmailId != "" && pwd != "")
                    {
                        MailMessage mailObj = new MailMessage();
                        // Entries go to MailAddress as split, without trimming; an empty entry, as
                        // from a trailing comma, makes the MailAddress constructor throw, and the
                        // outer catch returns false.
                        if (emailId.Contains(","))
                        {
                            string[] arrOfEmailIDs = emailId.Split(',');
                            for (int emailCount = 0; emailCount < arrOfEmailIDs.Length; emailCount++)
                            {
                                mailObj.To.Add(new MailAddress(arrOfEmailIDs[emailCount], ""));
                            }
                        }
                        else
                            mailObj.To.Add(new MailAddress(emailId, ""));

                        mailObj.From = new MailAddress(SMTPUSERID, "");
                        mailObj.Subject = reportTitle;
                        mailObj.Body = body;
                        mailObj.IsBodyHtml = true;

                        SmtpClient smtpObj = new SmtpClient();
                        smtpObj.UseDefaultCredentials = false;
                        smtpObj.Credentials = new System.Net.NetworkCredential(fromEmailId, pwd);

                        // int.Parse throws on a non-numeric SMTPSERVERPORT, which the outer catch
                        // turns into a false result.
                        smtpObj.Port = int.Parse(SMTPSERVERPORT);
                        smtpObj.Host = SMTPSERVER;
                        smtpObj.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtpObj.EnableSsl = true;
                        // A send failure is logged here and returns false, like an error while
                        // building the message.
                        try
                        {
                            smtpObj.Send(mailObj);
                            txtToDt.WriteToLogFile("LOG File Mail Sent Succesufully to ", emailId + " at " + DateTime.Now.ToString(),logFilePath,logFileName);
                        }
                        catch (Exception ex)
                        {
                            txtToDt.WriteToLogFile(ex.ToString(), emailId + " at " + DateTime.Now.ToString(),logFilePath,logFileName);
                            return false;
                        }
                        finally
                        {
                            // The finally block disposes client and message on both the success
                            // and the failure path.
                            smtpObj.Dispose();
                            mailObj.Dispose();
                        }
                    }
                    else
                    {
                        txtToDt.WriteToLogFile("Credentials Missing ", DateTime.Now.ToString(),logFilePath,logFileName);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The inner exception, when present, is logged in place of the wrapper, in full in
                // the file log and by message in the application log.
                Exception logged = ex.InnerException != null ? ex.InnerException : ex;
                txtToDt.WriteToLogFile("Error Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), logged.ToString(),logFilePath,logFileName);
                txtToDt.WriteToAppLogFile("Error  Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), logged.Message);
                return false;
            }
        }


        /// <summary>
        /// Instead of sending, records the mail as a node in the pending-mail XML under
        /// SAPLMAILERPATH, with no CC, BCC or attachments. As in sendMail, an empty body writes
        /// nothing yet returns true, and any exception is logged and returns false.
        /// </summary>
        public bool AddEntryInPendingXMLFile(string emailId, String fullFilePath, string reportTitle, string body)
        {
            try
            {
                if (body != "")
                {
                    if (reportTitle == "")
                        reportTitle = "Error Report";

                    TestMailImport obj = new TestMailImport();
                    ImportXmlData.PenddingXml obxPenddingXml = new ImportXmlData.PenddingXml();
                    ImportXmlData objImportXml = new ImportXmlData();

                    // ID and ScheduledDateTime both take the current local time in the current
                    // culture's default format, which stops at seconds, so two entries written
                    // within the same second share an ID.
                    obxPenddingXml.ID = System.DateTime.Now.ToString();
                    obxPenddingXml.ScheduledDateTime = System.DateTime.Now.ToString();
                    obxPenddingXml.MailForm = SMTPUSERID;
                    obxPenddingXml.MailTo = emailId;
                    obxPenddingXml.MailCC = "";
                    obxPenddingXml.MailBCC = "";
                    obxPenddingXml.MailImportance = "NORMAL";
                    obxPenddingXml.MailSubjet = reportTitle;
                    obxPenddingXml.MailBody = body;
                    obxPenddingXml.MailAs = "BODY";
                    obxPenddingXml.MailBodyFormat = "HTML";
                    obxPenddingXml.MailAttachmentsPath = "";
                    obxPenddingXml.SentOn = "";
                    obxPenddingXml.ZipAttachement = "";
                   
                    txtToDt.WriteToLogFile("LOG File Mail Body - ", body,logFilePath,logFileName);


                    txtToDt.WriteToLogFile("Befor write mail details in Pending.xml file - ", "",logFilePath,logFileName);
                    // The log lines on either side show whether insertXmlNodePendingMail returned;
                    // if it throws, only the first appears and the catch logs the error.
                    objImportXml.insertXmlNodePendingMail(SAPLMAILERPATH, obxPenddingXml);
                    txtToDt.WriteToLogFile("After write mail details in Pending.xml file - ", "",logFilePath,logFileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                Exception logged = ex.InnerException != null ? ex.InnerException : ex;
                txtToDt.WriteToLogFile("Error Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), logged.ToString(),logFilePath,logFileName);
                txtToDt.WriteToAppLogFile("Error  Mail Not Sent to " + emailId + " at " + DateTime.Now.ToString(), logged.Message);
                return false;
            }
        }


        /// <summary>
        /// Yields every calendar day from from to thru, both ends included and times of day
        /// ignored: from 3 March 10:00 to 5 March 08:00 gives 3, 4 and 5 March at midnight. If from
        /// is after thru nothing is yielded, and days are produced lazily as the caller enumerates.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }
		 
        /// <summary>
        /// Writes a parsed CSV file's rows into VERIFIEDFOLDERPATH as text files named by
        /// selection, DIST_ID as an integer, a date and an MD5 hash of the content. For "BL" the
        /// rows are split by voucher date into one fixed-width file per day; other selections copy
        /// the source .txt file as it is under today's date. Nothing happens unless FILETYPE is
        /// CSV, no output is written when IsFileCheckFromPortal is set, and exceptions reach the
        /// caller.
        /// </summary>
        private void splitFileDaywiseNewNamingBILL(string FOLDERPATH, string filename,string DIST_ID, DataTable dtCommon,string selection)
        {
            if (FILETYPE.ToUpper() == "CSV")
            {
                FileStream fileHandle1;
                string line = "";
                string hashCode = "";
                string tmpdata = "";
                txtToDt.WriteToLogFile("splitFileDaywiseNewNamingBILL "," called ",logFilePath,logFileName);
                // The two ifs pick the preparation call for OS or CL; BL and other selections are
                // read without one.
                if (selection=="OS")
                txtToDt.iniFileCreationOSCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                if (selection == "CL")
                txtToDt.iniFileCreationCLCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                DataTable dtAfterFileReadProper = new DataTable();
                string strFileEncoding = "";
                string strDATA = "";
                using (r = new StreamReader(FOLDERPATH + "/" + filename, System.Text.Encoding.Default))
                {
                    strDATA = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    strFileEncoding = _Detected.WebName;
                }
                r.Close();
                r.Dispose();
                strDATA = "";
                // Unlike the validators, a file whose encoding is not "Windows-1252" is still
                // read, through ReadCSVToTableUNICODE.
                if (strFileEncoding == "Windows-1252")
                {
                    dtAfterFileReadProper=txtToDt.ReadCSVToTable(FOLDERPATH, filename,selection,DISTDATEFORMAT,logFilePath, logFileName);
                    
                }
                else
                {
                    //if extra charactors are UNICODE
                    dtAfterFileReadProper = txtToDt.ReadCSVToTableUNICODE(FOLDERPATH, filename, selection, DISTDATEFORMAT,logFilePath,logFileName);
                }



                if (selection == "BL")
                {
                    //Deleting two or three records from top
                    
                    {
                        // Trims leading filler rows: row 0 is examined up to three times and
                        // removed while its Vouchernumber or VoucherDate is blank, so at most
                        // three leading rows go, and only when the table started with more than
                        // two rows. DataTable column lookup falls back to ignoring case, so
                        // Vouchernumber and vouchernumber reach the same column.
                        if (dtAfterFileReadProper.Rows.Count > 2)
                        {
                            for (int m = 0; m <= 2; m++)
                            {

                                if (dtAfterFileReadProper.Rows.Count > 0)                                
                                    if (dtAfterFileReadProper.Rows[0]["Vouchernumber"].ToString() == "" || dtAfterFileReadProper.Rows[0]["VoucherDate"].ToString() == "")
                                        dtAfterFileReadProper.Rows.Remove(dtAfterFileReadProper.Rows[0]);
                                
                            }
                        }

                        //Deleting two or three records from botton
                        if (dtAfterFileReadProper.Rows.Count > 0)
                        {
                            // The same trim from the end: the last row is removed, up to three
                            // times, while its Vouchernumber or VoucherDate is blank.
                            for (int m = 0; m <= 2; m++)
                            {

                                if (dtAfterFileReadProper.Rows.Count > 0)
                                    if (dtAfterFileReadProper.Rows[dtAfterFileReadProper.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtAfterFileReadProper.Rows[dtAfterFileReadProper.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                        dtAfterFileReadProper.Rows.Remove(dtAfterFileReadProper.Rows[dtAfterFileReadProper.Rows.Count - 1]);
                                
                            }
                        }

                        // Keeps the name up to its first dot, so "bill.01.csv" becomes "bill"; a
                        // name with no dot makes Substring throw.
                        filename = filename.Substring(0, filename.IndexOf('.'));

                        if (!Directory.Exists(VERIFIEDFOLDERPATH))
                        {
                            Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                        }
                        DateTime minDate = default(DateTime), maxDate = default(DateTime);

                        if (dtAfterFileReadProper.Rows.Count >0)
                        {
                            // A temporary DateTime column is filled from voucherdate by position,
                            // day from characters 0-1, month from 3-4 and year from 6-9, so
                            // "07/03/2024" becomes 7 March 2024; a shorter value or non-digits
                            // there throw. The column exists only so Compute can take MIN and MAX,
                            // and is removed right after.
                            dtAfterFileReadProper.Columns.Add("DateStr", typeof(System.DateTime));
                            foreach (DataRow drow in dtAfterFileReadProper.Rows)
                            {
                                DateTime dt = new DateTime(Convert.ToInt32(drow["voucherdate"].ToString().Substring(6, 4), 10), Convert.ToInt32(drow["voucherdate"].ToString().Substring(3, 2), 10), Convert.ToInt32(drow["voucherdate"].ToString().Substring(0, 2), 10));
                                drow["DateStr"] = dt;
                            }

                           
                           // The minimum and maximum go through text and back: Compute's result is
                           // converted with the current culture, formatted as dd/MMM/yyyy and
                           // parsed again; those strings are never empty, so both checks below
                           // assign.
                           DateTime dtMinMax = Convert.ToDateTime(dtAfterFileReadProper.Compute("MIN(DateStr)", "").ToString());
                           string strMinDt = dtMinMax.ToString("dd/MMM/yyyy");
                            dtMinMax = Convert.ToDateTime(dtAfterFileReadProper.Compute("MAX(DateStr)", "").ToString());
                            string strMaxDt = dtMinMax.ToString("dd/MMM/yyyy");
                            dtAfterFileReadProper.Columns.Remove("DateStr");
                            

                            minDate = default(DateTime);
                            maxDate = default(DateTime);
                            if (strMinDt != "")
                            {
                                minDate = DateTime.Parse(strMinDt);
                            }

                            if (strMaxDt != "")
                            {
                                maxDate = DateTime.Parse(strMaxDt);
                            }

                            if (!IsFileCheckFromPortal)                            
                            {
                                // Every day between the first and last voucher date gets a file,
                                // including days without rows, which produce a file with no lines.
                                foreach (DateTime day in EachDay(minDate, maxDate))
                                {
                                    DirectoryInfo d = new DirectoryInfo(VERIFIEDFOLDERPATH);
                                    // An earlier file for the same selection, DIST_ID and day is
                                    // found by the pattern with any hash suffix, and the first
                                    // match is deleted before the new file is created. DIST_ID
                                    // goes through int.Parse, so "007" gives "BL_7_20240307.txt"
                                    // and a non-numeric value throws.
                                    FileInfo[] Files = d.GetFiles(selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*.txt"); //Getting Text files

                                    if (Files.Length == 0)
                                    {
                                        fileHandle1 = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt");
                                    }
                                    else
                                    {
                                        File.Delete(VERIFIEDFOLDERPATH + "\\" + Files[0].Name);
                                        fileHandle1 = File.Create(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt");
                                    }
                                    streamWriter = new StreamWriter(fileHandle1);
                                    
                                    // Rows are picked by comparing voucherdate with the day in
                                    // dd/MM/yyyy form and sorted by vouchernumber; each cell is
                                    // padded on the right to the WIDTH of its dtCommon row, so a
                                    // line is the fields laid end to end at fixed positions.
                                    // PadRight does not shorten a longer value, which then shifts
                                    // the fields after it.
                                    foreach (DataRow row in dtAfterFileReadProper.Select(" voucherdate = '" + day.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "'"
                                        ,  "vouchernumber ASC,voucherdate ASC"))
                                    {

                                        for (int i = 0; i < dtCommon.Rows.Count; i++)
                                        {
                                            line += row[i].ToString().PadRight(int.Parse(dtCommon.Rows[i]["WIDTH"].ToString()));
                                        }
                                        streamWriter.WriteLine(line);
                                        // tmpdata collects the lines without line breaks, so the
                                        // hash covers the field text of the day's rows, not the
                                        // exact bytes written.
                                        tmpdata += line;
                                        line = "";
                                    }
                                    streamWriter.Close();
                                    fileHandle1.Close();
                                    hashCode = getMd5Hash(tmpdata);
                                    
                                    // After both handles are closed, the file is renamed to
                                    // BL_7_20240307_ followed by the hash and .txt, the form that
                                    // the search pattern above matches on the next run.
                                    File.Move(VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + ".txt"
                                        , VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + hashCode + ".txt");
                                    
                                    tmpdata = "";
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Deleting two or three records from top
                    {
                        // Same trim as for BL, but here a row counts as filler when its CODE is
                        // blank.
                        if (dtAfterFileReadProper.Rows.Count > 2)
                        {
                            for (int m = 0; m <= 2; m++)
                            {

                                if (dtAfterFileReadProper.Rows.Count > 0)
                                {
                                    if (dtAfterFileReadProper.Rows[0]["CODE"].ToString() == "")
                                        dtAfterFileReadProper.Rows.Remove(dtAfterFileReadProper.Rows[0]);
                                }
                            }
                        }

                        //Deleting two or three records from botton
                        if (dtAfterFileReadProper.Rows.Count > 0)
                        {
                            for (int m = 0; m <= 2; m++)
                            {

                                if (dtAfterFileReadProper.Rows.Count > 0)
                                {
                                    if (dtAfterFileReadProper.Rows[dtAfterFileReadProper.Rows.Count - 1]["CODE"].ToString() == "")
                                        dtAfterFileReadProper.Rows.Remove(dtAfterFileReadProper.Rows[dtAfterFileReadProper.Rows.Count - 1]);

                                }
                            }
                        }

                        filename = filename.Substring(0, filename.IndexOf('.'));

                        if (!IsFileCheckFromPortal)
                        {
                            if (!Directory.Exists(VERIFIEDFOLDERPATH))
                            {
                                Directory.CreateDirectory(VERIFIEDFOLDERPATH);
                            }
                            if (dtAfterFileReadProper.Rows.Count > 0)
                            {
                                // The trimmed table only decides whether anything is left; what is
                                // hashed and copied is the whole source file
                                // FOLDERPATH\filename.txt, read as text, whatever the extension of
                                // the name given. The copy is dated today, not by any date in the
                                // data, and overwrites an existing file of the same name.
                                using (StreamReader inp = File.OpenText(FOLDERPATH + "\\" + filename + ".txt"))
                                {
                                    line = inp.ReadToEnd();
                                    inp.Close();
                                }
                                hashCode = getMd5Hash(line);
                                File.Copy(FOLDERPATH + "\\" + filename + ".txt", VERIFIEDFOLDERPATH + "\\" + selection + "_" + int.Parse(DIST_ID).ToString() + "_" + System.DateTime.Today.Date.ToString("yyyyMMdd") + "_" + hashCode + ".txt", true);
                                tmpdata = "";
                            }
                        }
                    }
                }
            }
        }



    }
}
