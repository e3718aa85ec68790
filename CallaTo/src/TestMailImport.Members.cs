using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Net;
using Ionic.Zip;

namespace CallaTo
{
    public partial class TestMailImport
    {
        // The one connection string serves ODBC (settings, POSTFAVOURITEREPORTMASTER) and SqlClient (report scripts).
        public String connectionString = ConfigurationManager.AppSettings["ConnectionString"];
        public String SqlConnectionString = ConfigurationManager.AppSettings["ConnectionString"];
        public String pubReportId;
        public String strSql;
        public String rptName;
        public String rptTitle;
        public String format;
        public String strSendMailAs;
        public String strOutput;
        public String compname;
        public String excelHeader;
        public String logPath;
        // Folder the report files are written to, ending in a separator.
        public String rptPath;
        public bool IsZipFavouriteAttachment;
        public decimal ControlId;
        public DataSet dsSP;
        public DataTable dtSMS;

        /// <summary>
        /// Reads the folders and the zip flag from the settings table: IMPORTPATH (the log goes to
        /// its Log folder), REPORTPATH and IsZipFavouriteAttachment ("true" in any letter case).
        /// </summary>
        public TestMailImport()
        {
            logPath = getSettings("IMPORTPATH");
            rptPath = getSettings("REPORTPATH").TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            IsZipFavouriteAttachment = getSettings("IsZipFavouriteAttachment").ToUpper() == "TRUE";
        }

        /// <summary>
        /// Appends an entry to the daily file ErrorLog_yyyyMMdd.txt in the Log folder under
        /// IMPORTPATH. That folder must exist. Failures are swallowed so logging never breaks a report.
        /// </summary>
        public void WriteToLog(String FunctionName, String message)
        {
            try
            {
                File.AppendAllText(Path.Combine(logPath, "Log", "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now + " ### " + FunctionName + " ### " + message + Environment.NewLine);
            }
            catch (Exception ex)
            {
                String exMsgErrLog = ex.Message;
            }
        }

        /// <summary>
        /// Returns the NAME of the settings row with the given ID, or "" if it is missing or cannot be read.
        /// </summary>
        public String getSettings(String id)
        {
            try
            {
                using (OdbcConnection myCn = new OdbcConnection(connectionString))
                {
                    myCn.Open();
                    OdbcCommand MydrCmd = new OdbcCommand("select name from settings where id=?", myCn);
                    MydrCmd.Parameters.AddWithValue("@id", id);
                    return Convert.ToString(MydrCmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                WriteToLog("getSettings " + id, ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Packs the file into a .zip of the same name next to it. Returns the zip path, or "" on failure.
        /// </summary>
        public String Zip(String filePath)
        {
            try
            {
                String zipPath = Path.ChangeExtension(filePath, ".zip");
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddFile(filePath, "");
                    zip.Save(zipPath);
                }
                return zipPath;
            }
            catch (Exception ex)
            {
                WriteToLog("Zip " + filePath, ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Sets excelHeader, the quoted style attribute of the header rows.
        /// </summary>
        public void fetchExcelCss()
        {
            excelHeader = "\"background-color:#336699;color:#FFFFFF;font-weight:bold;font-family:Verdana, Arial, Helvetica, sans-serif;font-size:10pt;\"";
        }

        /// <summary>
        /// Writes every table of the DataSet to the file as CSV with a header line, values quoted;
        /// tables are separated by an empty line.
        /// </summary>
        public void CreateCSV(DataSet ds, String filePath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataTable dt in ds.Tables)
            {
                if (sb.Length > 0) sb.AppendLine();
                foreach (DataColumn dc in dt.Columns)
                {
                    sb.Append((dc.Ordinal > 0 ? "," : "") + "\"" + dc.ColumnName.Replace("\"", "\"\"") + "\"");
                }
                sb.AppendLine();
                foreach (DataRow row in dt.Rows)
                {
                    for (int k = 0; k < dt.Columns.Count; k++)
                    {
                        sb.Append((k > 0 ? "," : "") + "\"" + row[k].ToString().Replace("\"", "\"\"") + "\"");
                    }
                    sb.AppendLine();
                }
            }
            File.WriteAllText(filePath, sb.ToString());
        }

        /// <summary>
        /// Builds the HTML that Excel opens as a sheet: the non-empty heading lines, then one
        /// bordered table per DataSet table, with a header row and a serial-number column if asked.
        /// </summary>
        private String buildExcelHtml(String[] headings, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            fetchExcelCss();
            StringBuilder sb = new StringBuilder("<table>");
            foreach (String heading in headings)
            {
                if (!String.IsNullOrEmpty(heading)) sb.Append("<tr><td><FONT face=\"Verdana, Arial, Helvetica, sans-serif\" color=\"Navy\" size=\"2\">" + WebUtility.HtmlEncode(heading) + "</FONT></td></tr>");
            }
            sb.Append("</table>");
            foreach (DataTable dt in oDS.Tables)
            {
                sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\" style=\"font-family: Verdana, Arial, Helvetica, sans-serif;font-size:10pt;\">");
                if (isColumnHeader)
                {
                    sb.Append("<tr style=" + excelHeader + ">" + (isSrno ? "<td>Sr. No.</td>" : ""));
                    foreach (DataColumn dc in dt.Columns) sb.Append("<td>" + WebUtility.HtmlEncode(dc.ColumnName) + "</td>");
                    sb.Append("</tr>");
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<tr>" + (isSrno ? "<td>" + (i + 1) + "</td>" : ""));
                    foreach (object value in dt.Rows[i].ItemArray) sb.Append("<td>" + WebUtility.HtmlEncode(value.ToString()) + "</td>");
                    sb.Append("</tr>");
                }
                sb.Append("</table><br>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the report file rptPath + fileName + extension and sets rptName to that name. The
        /// extension is the format, xls for an empty format or "10" (the combined dump). A csv format
        /// gets CreateCSV, any other the HTML table. The file is also copied into the folder
        /// copyFileTo if one is given. Returns the text written ("" for csv).
        /// </summary>
        private String writeReport(DataSet ds, String fileName, String criteria, String title, String format, String copyFileTo)
        {
            String ext = (format == "" || format == "10") ? "xls" : format.ToLower();
            String output = "";
            rptName = fileName + "." + ext;
            if (ext == "csv") CreateCSV(ds, rptPath + rptName);
            else
            {
                output = buildExcelHtml(new String[] { title, criteria }, ds, true, true);
                File.WriteAllText(rptPath + rptName, output);
            }
            if (copyFileTo != "") File.Copy(rptPath + rptName, Path.Combine(copyFileTo, rptName), true);
            return output;
        }

        public String excel(DataSet ds, String fileName, String criteria, String title, String format)
        {
            return writeReport(ds, fileName, criteria, title, format, "");
        }

        // Several statements in the script give several tables; each gets its own table in the file.
        public String excelPrimVsSec(DataSet ds, String fileName, String criteria, String title, String format)
        {
            return writeReport(ds, fileName, criteria, title, format, "");
        }

        public String excelNewBrand(DataSet ds, String fileName, String criteria, String title, String format)
        {
            return writeReport(ds, fileName, criteria, title, format, "");
        }

        public String excelCopyFileTo(DataSet ds, String fileName, String criteria, String title, String format, String copyFileTo)
        {
            return writeReport(ds, fileName, criteria, title, format, copyFileTo);
        }

        public String excelPrimVsSecCopyFileTo(DataSet ds, String fileName, String criteria, String title, String format, String copyFileTo)
        {
            return writeReport(ds, fileName, criteria, title, format, copyFileTo);
        }

        // The string exporters below return the HTML; their callers write it to the report file.
        public String exportMarketPerformanceReports(String ReportTitle, String Control, String Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            return buildExcelHtml(new String[] { ReportTitle, Control, Criteria }, oDS, isColumnHeader, isSrno);
        }

        public String CreateExportString(String ReportTitle, String Control, String Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            return buildExcelHtml(new String[] { ReportTitle, Control, Criteria }, oDS, isColumnHeader, isSrno);
        }

        public String NewFormatAuditLog(String CName, String ReportTitle, String Control, String WC, String Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            return buildExcelHtml(new String[] { CName, ReportTitle, Control, WC, Criteria }, oDS, isColumnHeader, isSrno);
        }

        public String KPIStockNorms(String CName, String ReportTitle, String Control, String WC, String Criteria, DataSet oDS, bool isColumnHeader, bool isSrno)
        {
            return buildExcelHtml(new String[] { CName, ReportTitle, Control, WC, Criteria }, oDS, isColumnHeader, isSrno);
        }
    }
}
