/*
 * Validates delimited sales and BILL files against a layout table, dtCommon, whose rows describe
 * the file's columns in order through DATATYPE, REQUIRED, DEFAULTVALUE and WIDTH. Each check works
 * in the same order. txtToDt first runs a preparation step for the file type. The file is then
 * read once to learn its encoding, and txtToDt.ReadCSVToTable parses it only when the encoding
 * name is exactly "Windows-1252". After that the cells are walked column by column. Failures are
 * written through txtToDt.WriteToLogFile, and most are also appended to MailErrorBody with the
 * distName prefix. The parsed table is stored in the shared dtSALES or dtBILL only when the result
 * is true. The index-list fields are rewritten on every call, so two calls on one form should not
 * run at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.IO;

using MonitoringProcess;

namespace FileInspectionLibrary
{
    public partial class MainForm
    {
        #region Validate INDN/NOT & OTDN Files

        // Validate INDN/NOT & OTDN Files common function
        [Description("Common function to Validate INDN/NOT & OTDN Files Data & create DataTables")]
        public Boolean validateINOTDNFileCSV(string FOLDERPATH, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            // flag is the method's result. The checks only clear it, apart from the null-table
            // branch near the end, which can set it to true when no table was read.
            Boolean flag = true;
            string strEncoding = "";
            string header = "";
            string strDefaultCols = string.Empty;
            string strDefaultValue = string.Empty;
            try
            {
                int totalWidth = 0;
                // The five index lists are shared fields. They are reset here so that indices from
                // an earlier layout do not carry over, and each one ends up as text such as "2,5,"
                // with a trailing comma.
                VERIFYNUMERIC = "";
                DATEFORMATVERIFY = "";
                VERIFYINTEGER = "";
                DATEVERIFY = "";
                VERIFYDECIMAL = "";
                // Row ii of dtCommon describes column ii of the parsed table, so its index is what
                // gets listed. The DATATYPE comparisons are case-sensitive, and a type outside the
                // five names listed adds the column to no list.
                for (int ii = 0; ii < dtCommon.Rows.Count; ii++)
                {
                    // WIDTH must parse as an int, or the exception goes to the catch at the end
                    // and the method returns false.
                    totalWidth = totalWidth + (int.Parse(dtCommon.Rows[ii]["WIDTH"].ToString()));
                    if (dtCommon.Rows[ii]["DATATYPE"].ToString() == "NUMERIC") VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(ii) + ",";
                    if (dtCommon.Rows[ii]["DATATYPE"].ToString() == "DATE") DATEVERIFY = DATEVERIFY + Convert.ToString(ii) + ",";
                    if (dtCommon.Rows[ii]["DATATYPE"].ToString() == "DATEPERIOD") DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(ii) + ",";
                    if (dtCommon.Rows[ii]["DATATYPE"].ToString() == "INTEGER") VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(ii) + ",";
                    if (dtCommon.Rows[ii]["DATATYPE"].ToString() == "DECIMAL") VERIFYDECIMAL = VERIFYDECIMAL + Convert.ToString(ii) + ",";

                    // strDefaultCols collects the index of every column that has a default value. strDefaultValue
                    // keeps only the last default seen; it only tells whether there is any.
                    if (!string.IsNullOrEmpty(dtCommon.Rows[ii]["DEFAULTVALUE"].ToString()))
                    {
                        strDefaultValue = dtCommon.Rows[ii]["DEFAULTVALUE"].ToString();
                        strDefaultCols = strDefaultCols + Convert.ToString(ii) + ",";
                    }
                }
                // Split keeps the trailing empty element, so "2,5," gives "2", "5" and "". That is
                // why every check below loops only to Length - 1. An empty list gives a single
                // empty element, and its loop runs zero times.
                strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
                strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
                strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
                strArrDATEVERIFY = DATEVERIFY.Split(',');
                strArrVERIFYDECIMAL = VERIFYDECIMAL.Split(',');

                // dtINDN stays null when the encoding name does not match or the DATERANGE header
                // is missing. The branch at the end of the method relies on that null.
                DataTable dtINDN = new DataTable();

                if (flag)
                {
                    // strFileType picks txtToDt's preparation step. DN, RT and CP each have their
                    // own step, and every other value, IN included, uses the IN step.
                    // FIELDSEPARATOR is passed to it here, while parsing later uses
                    // COLUMNSEPARATOR.
                    if (strFileType == "DN")
                        txtToDt.iniFileCreationDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    else if (strFileType == "RT")
                        txtToDt.iniFileCreationRTCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    else if (strFileType == "CP")
                        txtToDt.iniFileCreationCOMDNCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                    else
                        txtToDt.iniFileCreationINCSV(FOLDERPATH, filename, FIELDSEPARATOR);

                    string firstLine = "";
                    // The whole file is read only to learn its encoding and to keep the text in
                    // header for the DATERANGE search. The StreamReader(path, Encoding)
                    // constructor also detects byte order marks, so CurrentEncoding can differ
                    // from Encoding.Default.
                    using (r = new StreamReader((@FOLDERPATH + "/" + filename), System.Text.Encoding.Default))
                    {
                        firstLine = r.ReadLine();
                        header = firstLine + r.ReadToEnd();
                        _Detected = r.CurrentEncoding;
                        strEncoding = _Detected.WebName;
                    }
                    r.Close();
                    r.Dispose();

                    // ReadLine returns null on an empty file. Replacing that with an empty string
                    // keeps the Split below from throwing, and it sends the file to the general
                    // branch, since the split then has a single element.
                    if (string.IsNullOrEmpty(firstLine)) firstLine = "";
                    // A first line with exactly three comma-separated fields is treated as a
                    // period header. The whole text must then contain DATERANGE, matched in any
                    // case through ToUpper. The split here uses a literal comma, not
                    // COLUMNSEPARATOR.
                    if (firstLine.Split(',').Length == 3)
                    {
                        if (header.ToUpper().Contains("DATERANGE"))
                        {
                            header = "";
                            txtToDt.delimiter = COLUMNSEPARATOR;
                            // Parsing runs only when the encoding name equals "Windows-1252"
                            // exactly. Any other name leaves dtINDN null, and the branch at the
                            // end reports that as a Unicode file.
                            if (strEncoding == "Windows-1252")
                            {
                                dtINDN = txtToDt.ReadCSVToTable(@FOLDERPATH, filename, strFileType, DISTDATEFORMAT, logFilePath, logFileName);
                            }
                            else
                            {
                                dtINDN = null;
                            }
                        }
                        else
                        {
                            // The INVALID_DATERANGE marker lets the null-table branch at the end
                            // tell this failure apart from a table the parser did not return.
                            header = "INVALID_DATERANGE";
                            dtINDN = null;
                            flag = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data with keyword DATERANGE not provided at line 1", logFilePath, logFileName);
                            MailErrorBody = MailErrorBody + distName + ": Required data with keyword DATERANGE not provided at line 1 <br/> ";
                        }
                    }
                    else
                    {
                        // Files without a three-field first line go straight to the parser, with
                        // no header requirement.
                        header = "";
                        txtToDt.delimiter = COLUMNSEPARATOR;
                        if (strEncoding == "Windows-1252")
                        {
                            dtINDN = txtToDt.ReadCSVToTable(@FOLDERPATH, filename, strFileType, DISTDATEFORMAT, logFilePath, logFileName);
                        }
                        else
                        {
                            dtINDN = null;
                        }
                    }
                }



                if (dtINDN != null)
                {
                    // dtCommon has one row per expected column, so a layout of 12 rows needs a
                    // parsed table of exactly 12 columns. A file that does not match fails before
                    // any cell is checked.
                    if (dtINDN.Columns.Count == dtCommon.Rows.Count)
                    {

                        // Leading rows are trimmed only when there are more than two rows. Up to
                        // three times, the first row is dropped if both Vouchernumber and
                        // VoucherDate are blank. Example: with rows 1 and 2 blank and row 3
                        // holding a voucher number, the table then starts at row 3.
                        if (dtINDN.Rows.Count > 2)
                        {
                            for (int h1 = 0; h1 <= 2; h1++)
                            {
                                if (dtINDN.Rows.Count > 0)
                                    if (dtINDN.Rows[0]["Vouchernumber"].ToString() == "" && dtINDN.Rows[0]["VoucherDate"].ToString() == "")
                                        dtINDN.Rows.Remove(dtINDN.Rows[0]);
                            }
                        }
                        // Trailing rows are trimmed more strictly. Up to three times, the last row
                        // is dropped if either Vouchernumber or VoucherDate is blank, so a closing
                        // total line with only amounts is removed. Row numbers reported below
                        // count from this trimmed table.
                        if (dtINDN.Rows.Count > 0)
                        {
                            for (int h1 = 0; h1 <= 2; h1++)
                            {
                                if (dtINDN.Rows.Count > 0)
                                    if (dtINDN.Rows[dtINDN.Rows.Count - 1]["Vouchernumber"].ToString() == "" || dtINDN.Rows[dtINDN.Rows.Count - 1]["VoucherDate"].ToString() == "")
                                        dtINDN.Rows.Remove(dtINDN.Rows[dtINDN.Rows.Count - 1]);
                            }
                        }
                        


                        // The walk goes column by column. For each layout row ll, every data row k
                        // is checked in that column. Messages report k + 1, the one-based row
                        // number after trimming.
                        for (int ll = 0; ll < dtCommon.Rows.Count; ll++)
                        {
                            for (int k = 0; k < dtINDN.Rows.Count; k++)
                            {
                                bool ifValid = true;
                                string req = dtCommon.Rows[ll]["REQUIRED"].ToString();
                                string CellValue = dtINDN.Rows[k][ll].ToString().Trim();
                                // A blank VOUCHERNUMBER together with a blank cell, or a cell
                                // equal to test_string, fails only when the column's REQUIRED is
                                // YES in any case. This failure goes to the log but not to
                                // MailErrorBody.
                                if (dtINDN.Rows[k]["VOUCHERNUMBER"].ToString() == "" && (CellValue == "" || CellValue == test_string))
                                {
                                    if (req.ToUpper() == "YES")
                                    {
                                        ifValid = false;
                                        flag = false;
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                        break;
                                    }
                                }

                                if (ifValid)
                                {
                                    // Here REQUIRED must be exactly "YES". With a lower-case yes,
                                    // a blank cell passes this check but can still fail one of the
                                    // type checks below.
                                    if (dtINDN.Rows[k][ll].ToString().Trim() == "" && dtCommon.Rows[ll]["REQUIRED"].ToString() == "YES")
                                    {
                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                        MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                        flag = false;
                                        break;
                                    }

                                    // The quantity rules run once per row, when the walk reaches
                                    // the column named salequantity with that exact case. They
                                    // also read freequantity and prst from the same row, whatever
                                    // the current column.
                                    if (dtINDN.Columns[ll].ColumnName == "salequantity")
                                    {
                                        double parsedQty = 0;
                                        // parsedQty only receives the TryParse outputs. Both sale
                                        // and free must parse before the total is taken. Example:
                                        // sale 0 and free 0 fail as a zero total, while sale 0 and
                                        // free 2 pass.
                                        if (double.TryParse(dtINDN.Rows[k]["salequantity"].ToString(), out parsedQty) && double.TryParse(dtINDN.Rows[k]["freequantity"].ToString(), out parsedQty))
                                        {
                                            double totalQty = double.Parse(dtINDN.Rows[k]["salequantity"].ToString()) + (string.IsNullOrEmpty(dtINDN.Rows[k]["freequantity"].ToString()) ? 0 : double.Parse(dtINDN.Rows[k]["freequantity"].ToString()));
                                            if (totalQty == 0)
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale & Free is 0 at row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + " (" + strFileType + "): Sale & Free is 0 at row= " + Convert.ToString(k + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // This branch writes the log and mail lines but leaves
                                            // flag and the loop as they are, so the sale and prst
                                            // test below still runs for this row.
                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Sale or Free is not Numeric at row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                            MailErrorBody = MailErrorBody + distName + " (" + strFileType + "): Sale or Free is not Numeric at row= " + Convert.ToString(k + 1) +" <br/> ";
                                        }
                                        // A sale that parses also needs a non-blank prst, and
                                        // double.Parse throws on a non-numeric prst, which the
                                        // outer catch turns into a false result. Example: sale -3
                                        // with prst 40 fails, sale -3 with prst -40 passes, and
                                        // any positive sale passes.
                                        if (double.TryParse(dtINDN.Rows[k]["salequantity"].ToString(), out parsedQty))
                                        {
                                            double saleQty = double.Parse(dtINDN.Rows[k]["salequantity"].ToString());
                                            if(!string.IsNullOrEmpty(dtINDN.Rows[k]["prst"].ToString()))
                                            {
                                                double prst = double.Parse(dtINDN.Rows[k]["prst"].ToString());
                                                if (saleQty < 0 && prst > 0)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "When Qty < 0, Amount must be < 0 at row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                    MailErrorBody = MailErrorBody + distName + " (" + strFileType + "): When Qty < 0, Amount must be < 0 at row= " + Convert.ToString(k + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=PRST : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=PRST : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                    }
                                    
                                    //Check Validate Numeric Value for Columns.
                                    for (int vll = 0; vll < strArrVERIFYNUMERIC.Length - 1; vll++)
                                    {
                                        double n = 0;
                                        // Each list entry is compared as text with the current
                                        // column index, so the test applies only to the column
                                        // being walked. double.TryParse uses the current culture
                                        // and fails on a blank cell, so a NUMERIC column cannot be
                                        // empty even when it is not required.
                                        if (strArrVERIFYNUMERIC[vll] == ll.ToString())
                                        {
                                            if (!double.TryParse(dtINDN.Rows[k][ll].ToString(), out n))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrVERIFYNUMERIC[vll])].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrVERIFYNUMERIC[vll])].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                flag = false;
                                                // This break leaves only the list loop. The
                                                // remaining checks on this cell still run, and the
                                                // flag test at the end of the row then ends the row
                                                // loop.
                                                break;
                                            }
                                        }
                                    }

                                    // INTEGER columns use int.TryParse, so values such as 4.5,
                                    // blanks and anything outside the Int32 range fail.
                                    for (int vll = 0; vll < strArrVERIFYINTEGER.Length - 1; vll++)
                                    {
                                        if (strArrVERIFYINTEGER[vll] == ll.ToString())
                                        {
                                            int n = 0;
                                            if (!int.TryParse(dtINDN.Rows[k][ll].ToString(), out n))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Number in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrVERIFYINTEGER[vll])].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Number in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrVERIFYINTEGER[vll])].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                    }

                                    // DECIMAL columns are parsed as float in the current culture,
                                    // and blanks fail here as well.
                                    for (int vll = 0; vll < strArrVERIFYDECIMAL.Length - 1; vll++)
                                    {
                                        if (strArrVERIFYDECIMAL[vll] == ll.ToString())
                                        {
                                            float m = 0;
                                            if (!float.TryParse(dtINDN.Rows[k][ll].ToString(), out m))
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Decimal Number in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrVERIFYDECIMAL[vll])].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Decimal Number in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrVERIFYDECIMAL[vll])].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(strDefaultValue))
                                    {
                                        
                                        string[] strArrDefaultCols = strDefaultCols.Split(',');
                                        for (int vll = 0; vll < strArrDefaultCols.Length - 1; vll++)
                                        {
                                            if (strArrDefaultCols[vll] == ll.ToString())
                                            {
                                                // A mismatch is logged but not added to
                                                // MailErrorBody.
                                                if (Convert.ToDouble(dtINDN.Rows[k][ll].ToString()) != Convert.ToDouble(dtCommon.Rows[ll]["DEFAULTVALUE"].ToString()))
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Value of PriceToStockiest is not equal to 0 in " + filename + " is at column=" + dtINDN.Columns[int.Parse(strArrDefaultCols[vll])].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                        } 
                                    }


                                    // DATEPERIOD columns get the full set of date rules: fixed
                                    // length, exact format, the future-date policy, the year-1900
                                    // floor, the valid-from date and the file's own period, in
                                    // that order.
                                    for (int vll = 0; vll < strArrDATEFORMATVERIFY.Length - 1; vll++)
                                    {
                                        if (strArrDATEFORMATVERIFY[vll] == ll.ToString())
                                        {
                                            DateTime dtll;
                                            dtll = new DateTime();
                                            // strArrValidDates is a shared field set outside this
                                            // method. Its first entry is parsed with the current
                                            // culture for every cell checked here, and a value
                                            // that does not parse throws into the catch.
                                            DateTime dtValidFrom = DateTime.Parse(strArrValidDates[0]);

                                            // The length test comes first. For example, a format
                                            // of ten characters rejects a nine-character cell as
                                            // Invalid Date 3 without trying to parse it.
                                            if (dtINDN.Rows[k][ll].ToString().Length == DISTDATEFORMAT.Length)
                                            {
                                                string strCellDate = dtINDN.Rows[k][ll].ToString();
                                                // Parsing uses the invariant culture and no styles,
                                                // so the cell must match DISTDATEFORMAT exactly,
                                                // separators included.
                                                if (!DateTime.TryParseExact(dtINDN.Rows[k][ll].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtll))
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 1 in " + filename + " is at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 1 in " + filename + " is at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }

                                                // With POSTDATECHECK set to YES in any case, a date
                                                // after today fails. Otherwise such a date passes
                                                // but still marks IsPostDatedData. That field is
                                                // only ever set to true here, never cleared.
                                                if (POSTDATECHECK.ToUpper().Equals("YES"))
                                                {
                                                    if (dtll > System.DateTime.Today)
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 2 in " + filename + " can not be greater than today at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 2 in " + filename + " can not be greater than today at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                        IsPostDatedData = true;
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (dtll > System.DateTime.Today)
                                                    {
                                                        IsPostDatedData = true;
                                                    }
                                                }

                                                // A date before the year-1900 floor fails as Invalid
                                                // Date 5. Any other date must not fall before
                                                // dtValidFrom. Both comparisons use the date part
                                                // only.
                                                DateTime minDate = new DateTime(1900, 01, 01);
                                                if (dtll.Date >= minDate)
                                                {
                                                    if (dtll.Date < dtValidFrom.Date)
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 4, Not allowed date " + dtll.ToString("dd/MMM/yyyy") + " Less than " + dtValidFrom.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 4, Not allowed date " + dtll.ToString("dd/MMM/yyyy") + " Less than " + dtValidFrom.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5, " + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 5," + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 3, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                MailErrorBody = MailErrorBody + distName + ": Invalid Date 3, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                flag = false;
                                                break;
                                            }
                                            // The file period comes from txtToDt after parsing and
                                            // is read again for every cell. A blank value becomes
                                            // default(DateTime), which equals DateTime.MinValue,
                                            // and ParseExact throws on a value that is not in
                                            // strCommonDateFormat.
                                            if (!string.IsNullOrEmpty(txtToDt.strFileFromDate))
                                                FileStartDate = DateTime.ParseExact(txtToDt.strFileFromDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                            else
                                                FileStartDate = default(DateTime);

                                            if (!string.IsNullOrEmpty(txtToDt.strFileToDate))
                                                FileToDate = DateTime.ParseExact(txtToDt.strFileToDate, strCommonDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                            else
                                                FileToDate = default(DateTime);

                                            // The period test applies only when both ends are set.
                                            // The range is inclusive: a date equal to FileToDate
                                            // passes, and a date one day later fails.
                                            if (FileStartDate > DateTime.MinValue && FileToDate > DateTime.MinValue)
                                            {
                                                if (dtll.Date < FileStartDate.Date || dtll.Date > FileToDate.Date)
                                                {
                                                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5, Not allowed date " + dtll.ToString("dd/MMM/yyyy") + " Less than " + FileStartDate.ToString("dd/MMM/yyyy") + " or greater than " + FileToDate.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                    MailErrorBody = MailErrorBody + distName + ": Invalid Date 5, Not allowed date " + dtll.ToString("dd/MMM/yyyy") + " Less than " + FileStartDate.ToString("dd/MMM/yyyy") + " or greater than " + FileToDate.ToString("dd/MMM/yyyy") + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                    flag = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // DATE columns are looser than DATEPERIOD. A blank cell
                                    // passes, and so does the literal placeholder compared below,
                                    // with no further checks. Any other value gets only the
                                    // length, exact-format and year-1900 tests, with no future or
                                    // valid-from rules.
                                    for (int vll = 0; vll < strArrDATEVERIFY.Length - 1; vll++)
                                    {
                                        if (strArrDATEVERIFY[vll] == ll.ToString())
                                        {
                                            if (dtINDN.Rows[k][ll].ToString().Trim() != "")
                                            {
                                                DateTime dtll;
                                                var strCellDate = dtINDN.Rows[k][ll].ToString();
                                                if (dtINDN.Rows[k][ll].ToString() != "01/01/1900")
                                                {
                                                    if (dtINDN.Rows[k][ll].ToString().Length == DISTDATEFORMAT.Length )
                                                    {
                                                        if (!DateTime.TryParseExact(dtINDN.Rows[k][ll].ToString(), DISTDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtll))
                                                        {
                                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5 in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                            MailErrorBody = MailErrorBody + distName + ": Invalid Date 5 in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                            flag = false;
                                                            break;
                                                        }
                                                        // The floor uses the same date-only comparison as in
                                                        // the DATEPERIOD check.
                                                        DateTime minDate = new DateTime(1900, 1, 1);
                                                        if (dtll.Date < minDate)
                                                        {
                                                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 5, " + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                            MailErrorBody = MailErrorBody + distName + ": Invalid Date 5," + strCellDate + " less than 01/Jan/1900 in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                            flag = false;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                                        MailErrorBody = MailErrorBody + distName + ": Invalid Date 6, not in expected format " + DISTDATEFORMAT + " in " + filename + "  at column=" + dtINDN.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Nothing sets flag back to true, so once it is false this break
                                // also ends each later column's row loop after that column's first
                                // row. After the first failure, the remaining columns are checked
                                // only on row 0.
                                if (!flag)
                                {
                                    break;
                                }
                            }
                        }

                        if (flag)
                        {
                            // The parsed table reaches the shared dtSALES only on success. On a
                            // failed check dtSALES is not assigned anywhere in this method.
                            dtSALES = dtINDN;
                        }
                    }
                    else
                    {
                        // A column-count mismatch is reported by file name only, without saying
                        // which count was found.
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid no. of Columns in " + filename + " ", logFilePath, logFileName);
                        MailErrorBody = MailErrorBody + distName + ": Invalid no. of Columns in " + filename +" <br/> ";
                        flag = false;
                    }
                }
                else
                {
                    // This branch runs when no table was read. With the Windows-1252 name, the
                    // DATERANGE failure stays false, but a null table from the parser returns true
                    // with dtSALES null, so callers must handle a true result that carries no
                    // data.
                    if (strEncoding == "Windows-1252")
                    {
                        if (header == "INVALID_DATERANGE")
                        {
                            flag = false;
                            dtSALES = null;
                        }
                        else
                        {
                            flag = true;
                            dtSALES = null;
                        }

                    }
                    else
                    {
                        // Any other encoding name is reported as a Unicode file. This failure is
                        // logged but not mailed.
                        txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + strEncoding, logFilePath, logFileName);
                        flag = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception, including those from the Parse, ParseExact and Convert calls
                // above, ends here as a false result with only its message logged. dtSALES is not
                // changed on this path.
                txtToDt.WriteToLogFile("validateINDNOTFileCSV Error " + strFileType + ": ", e.Message, logFilePath, logFileName);
                flag = false;
            }
            return flag;
        }
        #endregion

        #region Validate BILL File

        // Validate BILL File
        [Description("Function Validate BILL File")]
        public bool validateBILLFile(string folderpath, string sales, string filename, System.Data.DataTable dtCommon, string strFileType)
        {
            bool flag = true;
            // dtEmpty is what dtBILL holds for non-CSV file types, so callers then get a table
            // with no columns and no rows.
            DataTable dtEmpty = new DataTable();

            // Only CSV files are validated, and the CSV check sets dtBILL itself. For any other
            // FILETYPE, flag stays true and dtBILL is an empty table.
            if (FILETYPE.ToUpper() == "CSV")
            {
                flag = validateBILLFileCSV(folderpath, sales, filename, dtCommon, strFileType);
            }
            else if (flag)
            {
                dtBILL = dtEmpty;
            }

            return flag;
        }
        // Validate BILL File CSV
        [Description("Function Validate Closing File CSV")]
        public bool validateBILLFileCSV(string FOLDERPATH, string sales, string filename, DataTable dtCommon, string strFileType)
        {
            // The BILL check is lighter than the sales check: it tests only blank-voucher rows and
            // REQUIRED cells, with no column count, row trimming, quantity, type, default or date
            // rules. It has no try/catch, so an exception such as a non-numeric WIDTH reaches the
            // caller.
            bool flag = true;
            string strEncoding = "";
            int totalWidth = 0;
            // The index lists are rebuilt in the shared fields as in the sales check, but without
            // a DECIMAL list. The checks in this method read only REQUIRED.
            VERIFYNUMERIC = "";
            DATEFORMATVERIFY = "";
            VERIFYINTEGER = "";
            DATEVERIFY = "";

            for (int ll = 0; ll < dtCommon.Rows.Count; ll++)
            {
                totalWidth = totalWidth + (int.Parse(dtCommon.Rows[ll]["WIDTH"].ToString()));
                if (dtCommon.Rows[ll]["DATATYPE"].ToString() == "NUMERIC") VERIFYNUMERIC = VERIFYNUMERIC + Convert.ToString(ll) + ",";
                if (dtCommon.Rows[ll]["DATATYPE"].ToString() == "DATE") DATEVERIFY = DATEVERIFY + Convert.ToString(ll) + ",";
                if (dtCommon.Rows[ll]["DATATYPE"].ToString() == "DATEPERIOD") DATEFORMATVERIFY = DATEFORMATVERIFY + Convert.ToString(ll) + ",";
                if (dtCommon.Rows[ll]["DATATYPE"].ToString() == "INTEGER") VERIFYINTEGER = VERIFYINTEGER + Convert.ToString(ll) + ",";

            }
            strArrVERIFYINTEGER = VERIFYINTEGER.Split(',');
            strArrVERIFYNUMERIC = VERIFYNUMERIC.Split(',');
            strArrDATEFORMATVERIFY = DATEFORMATVERIFY.Split(',');
            strArrDATEVERIFY = DATEVERIFY.Split(',');

            DataTable dtDIST = new DataTable();

            if (flag)
            {
                // There is a single preparation step for BILL files, so strFileType does not
                // choose it here and is only passed on to the parser.
                txtToDt.iniFileCreationBILLCSV(FOLDERPATH, filename, FIELDSEPARATOR);
                string fileContent = "";
                // The whole file is read to learn the encoding, with the same byte-order-mark
                // detection as in the sales check. There is no DATERANGE header test here.
                using (r = new StreamReader((@FOLDERPATH + "/" + filename), System.Text.Encoding.Default))
                {
                    fileContent = r.ReadToEnd();
                    _Detected = r.CurrentEncoding;
                    strEncoding = _Detected.WebName;
                }

                r.Close();
                r.Dispose();
                // Parsing again depends on the encoding name being exactly "Windows-1252".
                if (strEncoding == "Windows-1252")
                {
                    dtDIST = txtToDt.ReadCSVToTable(@FOLDERPATH, filename, strFileType, DISTDATEFORMAT,logFilePath,logFileName );
                }
                else
                {
                    dtDIST = null;
                }
            }
            if (dtDIST != null)
            {
                for (int ll = 0; ll < dtCommon.Rows.Count; ll++)
                {
                    for (int k = 0; k < dtDIST.Rows.Count; k++)
                    {
                        bool ifValid = true;
                        string req = dtCommon.Rows[ll]["REQUIRED"].ToString();
                        string CellValue = dtDIST.Rows[k][ll].ToString().Trim();
                        // Unlike the sales check, REQUIRED is not consulted here. On a row with a
                        // blank VOUCHERNUMBER, any cell that is blank or equal to test_string
                        // fails the row, so such a row fails at the first blank cell the walk
                        // reaches, at the voucher column at the latest.
                        if (dtDIST.Rows[k]["VOUCHERNUMBER"].ToString() == "" && (CellValue == "" || CellValue == test_string))
                        {
                            ifValid = false;
                            flag = false;
                            txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Voucher Number is blank at row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                            break;
                        }

                        if (ifValid)
                        {
                            // REQUIRED must be exactly "YES", as in the sales check. Both failures
                            // in this method break the row loop directly, and only this one is
                            // mailed.
                            if (dtDIST.Rows[k][ll].ToString().Trim() == "" && dtCommon.Rows[ll]["REQUIRED"].ToString() == "YES")
                            {
                                txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Required data blank in " + filename + " is at column=" + dtDIST.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1), logFilePath, logFileName);
                                MailErrorBody = MailErrorBody + distName + ": Required data blank in " + filename + " is at column=" + dtDIST.Columns[ll].ColumnName + " : row= " + Convert.ToString(k + 1) + " <br/> ";
                                flag = false;
                                break;
                            }
                        }

                        // As in the sales check, a cleared flag also ends each later column's row
                        // loop after its first row.
                        if (!flag)
                        {
                            break;
                        }
                    }
                }

                if (flag)
                {
                    // dtBILL is set only when every checked cell passed. On failure it keeps
                    // whatever it held before the call.
                    dtBILL = dtDIST;
                }
            }
            else
            {
                // A null table with the Windows-1252 name means the parser returned nothing, and
                // it fails as an invalid file, unlike the sales check, which returns true there.
                // Other encoding names fail as Unicode files. Neither message is mailed.
                if (strEncoding == "Windows-1252")
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + " ", logFilePath, logFileName);
                    flag = false;

                }
                else
                {
                    txtToDt.WriteToLogFile("validate" + strFileType + "File ", "Invalid file " + filename + ", with Unicode characters and encoding = " + strEncoding, logFilePath, logFileName);
                    flag = false;

                }
            }
            return flag;
        }
        #endregion
    }
}
