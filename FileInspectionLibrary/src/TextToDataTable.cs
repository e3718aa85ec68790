/*
 * Turns distributor export files, either fixed-width or quote-delimited text, into DataTables and
 * writes the log lines that go with that work. On the driver path, an iniFileCreation method first
 * overwrites schema.ini in the file's folder with that file's layout, and returnTable or
 * returnTableUnicode then queries the file through the Jet OLE DB text driver with a SELECT chosen
 * from the Selection code. On the parsing path, most CSV schema methods also load the column names
 * into dtColumns, and ReadCSVToTable or ReadCSVToTableUNICODE splits each line and names the
 * fields from dtColumns by position. Instance state carries from one call to the next: dtColumns,
 * the public delimiter and customer flag that the caller sets, and the date range found in the
 * last file. The FileStream used by the log methods is static. A separate pair of methods encrypts
 * and decrypts an XML settings file in the current directory with a TripleDES key that the caller
 * supplies.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Globalization;
using System.Data.Odbc;
using System.Configuration;

namespace FileInspectionLibrary
{
    class TextToDataTable
    {
        /// <summary>
        /// Daily log name, built once in the constructor, so an instance kept past midnight keeps
        /// writing to the earlier day's file. Of the callers shown, only iniFileCreationSU passes
        /// this field to WriteToLogFile; the others pass their own logFileName argument.
        /// </summary>
        string logFile;
        /// <summary>
        /// Daily name of the consolidated log, used only by WriteToConsolidatedLogFile. Like
        /// logFile, it starts with a backslash because it is appended directly after the Log folder
        /// path.
        /// </summary>
        string logConsolidatedFile;
        /// <summary>
        /// Fixed name of the fallback log that WriteToAppLogFile appends to. There is one such
        /// file, not one per day.
        /// </summary>
        string strAppLogFile;
        /// <summary>
        /// Static, so every instance of this class shares one FileStream slot. Each log method
        /// overwrites it with the file it opens and closes it in its finally block.
        /// </summary>
        static FileStream writer;
        /// <summary>
        /// Wraps writer for a single log write. Because it is an instance field, a log call that
        /// fails before it creates a new wrapper closes the previous, already closed one again in
        /// finally, and StreamWriter allows that.
        /// </summary>
        StreamWriter streamWriter;
        public string strServerdateFormat;
        public string strDistDateFormat;
        /// <summary>
        /// Quote character that ReadCSVToTable and ReadCSVToTableUNICODE place on each side of a
        /// comma to build the field separator; with a double quote, the separator is quote, comma,
        /// quote. Callers set the field directly. The CSV schema methods take a parameter with the
        /// same name, which hides this field, so calling them does not change it.
        /// </summary>
        public string delimiter;
        /// <summary>
        /// Column template shared by the CSV schema methods and the CSV readers. A schema call
        /// clears and refills it, and a reader takes column names from it by position and clones it
        /// for a file with no data rows. It starts with no columns, so reading before any schema
        /// call fails on the first data row.
        /// </summary>
        DataTable dtColumns;
        /// <summary>
        /// Rebuilt on every log call: from the database path in WriteToLogFile, and from the
        /// assembly folder in the other two log methods. After a call it holds the folder of
        /// whichever log method ran last.
        /// </summary>
        string workingDirectory;
        string logFilePath;
        /// <summary>
        /// Set from the DATERANGE line by ReadCSVToTable and cleared at the start of each of its
        /// calls. The driver readers and ReadCSVToTableUNICODE leave it alone.
        /// </summary>
        public string strFileFromDate;
        public string strFileToDate;
        /// <summary>
        /// True only after ReadCSVToTable has parsed a DATERANGE line in the file it is currently
        /// reading.
        /// </summary>
        public bool isDateRange;
        /// <summary>
        /// After a DATERANGE line is parsed, these hold the same text as strFileFromDate and
        /// strFileToDate.
        /// </summary>
        public string strDateRangeFromDate;
        public string strDateRangeToDate;
        /// <summary>
        /// Static copies, made only when a file turns out to have no data rows, and read back
        /// through GetBlankFileFromDate and GetBlankFileToDate.
        /// </summary>
        static string _strFileFromDate;
        static string _strFileToDate;
        /// <summary>
        /// Read only by ReadCSVToTable when Selection is exactly "AD". When true, the customer name
        /// and location are joined with "&lt;!&gt;"; when false, they are joined with a space. The
        /// caller sets it before the read.
        /// </summary>
        public bool IsCustomerLinkWithoutLocation;

        /// <summary>
        /// Every public string starts as empty rather than null, so the string comparisons and
        /// joins in the readers begin from defined values. The two daily log names use the yyyyMMdd
        /// form of the current date, so each day gets its own file.
        /// </summary>
        public TextToDataTable()
        {
            logFile = @"\InspectionLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
            logConsolidatedFile = @"\InspectionConsolidatedLog_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".txt";
            strAppLogFile = @"\AppErrorLog.txt";
            strServerdateFormat = "";
            strDistDateFormat = "";
            delimiter = "";
            dtColumns = new DataTable();
            workingDirectory = "";
            logFilePath = "";
            strFileFromDate = "";
            strFileToDate = "";
            isDateRange = false;
            strDateRangeFromDate = "";
            strDateRangeToDate = "";
            IsCustomerLinkWithoutLocation = false;
        }

        /// <summary>
        /// Reads a file through the Jet text driver using the schema.ini written beforehand for the
        /// same Selection. Selection picks the query by prefix or keyword, and the first match
        /// wins. On any error it logs and returns null.
        /// </summary>
        public DataTable returnTable(string dirName, string fileName, string distid, 
                                         string Selection, string DISTDATEFORMAT, string logFilePath, string logFileName)
        {
            DataTable dtResult = null;
            string sqlSelect; 
            // ToString with InvariantCulture keeps "/" as a literal slash. With DISTDATEFORMAT
            // "dd/MM/yyyy" the value is "01/01/1900"; with "yyyy-MM-dd" it is "1900-01-01".
            DateTime dt = new DateTime(1900, 1, 1);
            // 1 Jan 1900 in the distributor's format; blank or placeholder challan dates are
            // replaced with it in the query.
            string strFirstDate = dt.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);


            // One try covers opening the connection, running the query and the quote rewriting.
            // dtResult is assigned before Fill, so if the exception comes at or after Fill, the
            // caller gets that table. Null comes back only when the failure happens before the
            // table is created, for example when the connection cannot open.
            try
            {
                // MaxScanRows=0 makes the text driver scan all rows when guessing column types.
                using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dirName + ";Extended Properties=\"Text;MaxScanRows=0;\""))
                {
                    // Data Source is the folder, not the file. The text driver treats each file in
                    // the folder as a table, which is why the queries name fileName in brackets,
                    // and it takes that table's column layout from the folder's schema.ini.
                    con.Open();

                    // The checks run in order: AD/RETAILER, PR/PRODUCT, SU, BL, OS, CL, RT. Any
                    // other Selection falls through to the invoice-style query, so a file whose
                    // columns do not match that query fails inside Fill and is logged.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber, ltrim(rtrim(pincode)) as pincode, ltrim(rtrim(address)) as address  FROM [" + fileName + "]  ";
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                         sqlSelect = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(bpc)) as bpc,'1' as status FROM [" + fileName + "] ";
                    else if (Selection.StartsWith("SU"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber FROM [" + fileName + "] where code + name is not null ";
                    else if (Selection.StartsWith("BL"))
                        sqlSelect = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(invoiceAmount)) as invoiceAmount,ltrim(rtrim(paymentmode)) as paymentmode,paymentrefno,FORMAT(paymentdate,'dd/MM/yyyy') as paymentdate,paymentamount,bankname,discountamount FROM [" + fileName + "]  ";
                    else if (Selection.StartsWith("OS"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code, Outstanding, OutstandingAsOnDate FROM [" + fileName + "] where code is not null ";
                    else if (Selection.StartsWith("CL"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code, ClosingStock, ClosingAsOnDate FROM [" + fileName + "] where code is not null ";
                    else if (Selection.StartsWith("RT"))
                        sqlSelect = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(chalandate is null , '01/01/1900',  iif(chalandate='0         ', '01/01/1900', iif(chalandate='', '01/01/1900', iif(chalandate='  /  /    ', '01/01/1900', iif(chalandate='12:00:00 A', '01/01/1900', chalandate))))) as chalandate,packing,prst,remarks,format(chalandate,'dd/MM/yyyy') as chalandate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                    else
                        sqlSelect = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(chalandate is null , '" + strFirstDate + "',  iif(chalandate='0         ', '" + strFirstDate + "', iif(chalandate='', '" + strFirstDate + "', iif(chalandate='  /  /    ', '" + strFirstDate + "', iif(chalandate='12:00:00 A', '" + strFirstDate + "', chalandate))))) as chalandate,packing,prst,format(chalandate,'dd/MM/yyyy') as chalandate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                    
                    // Each query trims text with ltrim(rtrim()), which removes the padding a
                    // fixed-width column carries. The SU filter "code + name is not null" drops a
                    // row when either field is null, because + in Jet SQL yields null if either
                    // operand is null; OS and CL drop rows that have no code. The RT query puts
                    // the fixed text '01/01/1900' in place of placeholder challan dates, while the
                    // last query uses strFirstDate. Both fill lasteditdate with the day of the
                    // read through date().
                    using (OleDbDataAdapter a = new OleDbDataAdapter(sqlSelect, con))
                    {
                        // Every selection gets a table named "Customer". The name is only the
                        // DataTable's TableName; the column names come from the aliases in the
                        // query.
                        dtResult = new DataTable("Customer");
                        // Fill creates the columns and their types from the driver's result, so
                        // the post-processing below can index columns by the alias names used in
                        // the SELECT.
                        a.Fill(dtResult);
                    }

                    // The filled table is disconnected from the file, so the edits below change
                    // only the in-memory rows and never the source text file.
                    con.Close();
                    // Single quotes in key text fields become double backticks after the read.
                    // Suppliers, bills, outstanding and closing rows are left as read.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        foreach (DataRow dtr in dtResult.Rows)
                        {
                            // For example, a name "Kid's Corner" becomes "Kid``s Corner". ToString
                            // turns a DBNull field into an empty string, so a null code comes back
                            // as empty text rather than DBNull.
                            dtr["code"] = dtr["code"].ToString().Replace("'", "``");
                            dtr["name"] = dtr["name"].ToString().Replace("'", "``");
                            dtr["address"] = dtr["address"].ToString().Replace("'", "``");
                        }

                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                        foreach (DataRow dtr in dtResult.Rows)
                        {
                            // Product rows get the same rewrite on code and name. bpc and the
                            // constant status are left as read.
                            dtr["code"] = dtr["code"].ToString().Replace("'", "``");
                            dtr["name"] = dtr["name"].ToString().Replace("'", "``");
                        }

                    else if ((Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") ||
                         Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT")))
                    {
                        // Unless an earlier prefix or keyword has already matched, these
                        // selections fall to the last query above, and that query's result has the
                        // four columns edited here.
                        foreach (DataRow dtr in dtResult.Rows)
                        {
                            dtr["vendorcode"] = dtr["vendorcode"].ToString().Replace("'", "``");
                            dtr["productcode"] = dtr["productcode"].ToString().Replace("'", "``");
                            dtr["Vouchernumber"] = dtr["Vouchernumber"].ToString().Replace("'", "``");
                            dtr["chalannumber"] = dtr["chalannumber"].ToString().Replace("'", "``");
                        }
                    }
                    // AcceptChanges marks the edited rows unchanged, so the caller sees a table
                    // with no pending edits.
                    dtResult.AcceptChanges();
                }
                
            }
            catch (Exception exp)
            {
                WriteToLogFile("inside  returnTable exception ", exp.Message, logFilePath, logFileName);
            }
            // The result is null when setup failed before the table was created; otherwise it is
            // the table, edited or not.
            return dtResult;
        }

        /// <summary>
        /// Same as returnTable, but the file is read as Unicode. The BL query here formats dates as
        /// yyyy-mm-dd and drops rows with no voucher number.
        /// </summary>
        public DataTable returnTableUnicode(string dirName, string fileName, string distid,
                                         string Selection, string DISTDATEFORMAT, string logFilePath, string logFileName)
        {
            // Works like returnTable: the same branch order, the same post-processing and the same
            // return rule on error.
            DataTable dtResult = null;
            string sqlSelect;
            DateTime dt = new DateTime(1900, 1, 1);
            string strFirstDate = dt.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);
            try
            {
                // CharacterSet=UNICODE makes the text driver read the file as Unicode. This
                // connection leaves out MaxScanRows=0, so the driver's default scan depth is used
                // when it guesses column types.
                using (OleDbConnection con = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dirName + ";Extended Properties=\"Text;CharacterSet=UNICODE;\""))
                {
                    con.Open();

                    // Apart from BL, each query text here matches the one in returnTable for the
                    // same Selection.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber, ltrim(rtrim(pincode)) as pincode, ltrim(rtrim(address)) as address  FROM [" + fileName + "]  ";
                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(bpc)) as bpc,'1' as status FROM [" + fileName + "] ";
                    else if (Selection.StartsWith("SU"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code,ltrim(rtrim(name)) as name,ltrim(rtrim(licencetype)) as licencetype,ltrim(rtrim(licncenumber)) as licncenumber FROM [" + fileName + "] where code + name is not null ";
                    else if (Selection.StartsWith("BL"))
                        sqlSelect = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,FORMAT(Voucherdate,'yyyy-mm-dd') as Voucherdate,ltrim(rtrim(invoiceAmount)) as invoiceAmount,ltrim(rtrim(paymentmode)) as paymentmode,paymentrefno,FORMAT(paymentdate,'yyyy-mm-dd') as paymentdate,paymentamount,bankname,discountamount FROM [" + fileName + "] where vouchernumber is not null ";
                    else if (Selection.StartsWith("OS"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code, Outstanding, OutstandingAsOnDate FROM [" + fileName + "] where code is not null ";
                    else if (Selection.StartsWith("CL"))
                        sqlSelect = "SELECT ltrim(rtrim(code)) as code, ClosingStock, ClosingAsOnDate FROM [" + fileName + "] where code is not null ";
                    else if (Selection.StartsWith("RT"))
                        sqlSelect = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(chalandate is null , '01/01/1900',  iif(chalandate='0         ', '01/01/1900', iif(chalandate='', '01/01/1900', iif(chalandate='  /  /    ', '01/01/1900', iif(chalandate='12:00:00 A', '01/01/1900', chalandate))))) as chalandate,packing,prst,remarks,format(chalandate,'dd/MM/yyyy') as chalandate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";
                    else
                        sqlSelect = "SELECT ltrim(rtrim(Vouchernumber)) as Vouchernumber,Voucherdate,ltrim(rtrim(vendorcode)) as vendorcode,ltrim(rtrim(productcode)) as productcode,salequantity,freequantity,chalannumber,iif(chalandate is null , '" + strFirstDate + "',  iif(chalandate='0         ', '" + strFirstDate + "', iif(chalandate='', '" + strFirstDate + "', iif(chalandate='  /  /    ', '" + strFirstDate + "', iif(chalandate='12:00:00 A','" + strFirstDate + "', chalandate))))) as chalandate,packing,prst,format(chalandate,'dd/MM/yyyy') as chalandate,format(date(),'dd/MM/yyyy') as lasteditdate FROM [" + fileName + "]  ";

                    using (OleDbDataAdapter a = new OleDbDataAdapter(sqlSelect, con))
                    {
                        dtResult = new DataTable("Customer");
                        a.Fill(dtResult);
                    }

                    con.Close();
                    // The quote rewriting repeats returnTable's three branches on the same
                    // columns.
                    if (Selection.StartsWith("AD") || Selection.Contains("RETAILER"))
                        foreach (DataRow dtr in dtResult.Rows)
                        {
                            dtr["code"] = dtr["code"].ToString().Replace("'", "``");
                            dtr["name"] = dtr["name"].ToString().Replace("'", "``");
                            dtr["address"] = dtr["address"].ToString().Replace("'", "``");
                        }

                    else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                        foreach (DataRow dtr in dtResult.Rows)
                        {
                            dtr["code"] = dtr["code"].ToString().Replace("'", "``");
                            dtr["name"] = dtr["name"].ToString().Replace("'", "``");
                        }

                    else if ((Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") ||
                         Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT")))
                    {
                        foreach (DataRow dtr in dtResult.Rows)
                        {
                            dtr["vendorcode"] = dtr["vendorcode"].ToString().Replace("'", "``");
                            dtr["productcode"] = dtr["productcode"].ToString().Replace("'", "``");
                            dtr["Vouchernumber"] = dtr["Vouchernumber"].ToString().Replace("'", "``");
                            dtr["chalannumber"] = dtr["chalannumber"].ToString().Replace("'", "``");
                        }
                    }
                    dtResult.AcceptChanges();
                }

            }
            catch (Exception exp)
            {
                // Errors here are logged under the label "inside  iniFileCreationAD exception ",
                // the same text the AD schema methods use, so the label alone does not show which
                // method failed.
                WriteToLogFile("inside  iniFileCreationAD exception ", exp.Message, logFilePath, logFileName);
            }
            return dtResult;
        }

        /// <summary>
        /// All the iniFileCreation methods overwrite schema.ini in dirName with one section for
        /// filenm. The driver reads only that file, so a second file in the same folder needs the
        /// schema written again before it is read.
        /// </summary>
        public void iniFileCreationPR(string dirName, string filenm)
        {
            // FileMode.Create truncates an existing schema.ini, so a section written earlier for
            // another file in this folder is lost. This method has no catch, so a missing folder
            // or a file held open elsewhere throws to the caller; the same holds for the other
            // schema methods without a try block.
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // The section name must match the table name used in the query, which is the
                    // file name as passed to returnTable.
                    sw.WriteLine("[" + filenm + "]");
                    // ColNameHeader=False makes the driver treat the first line as data and take
                    // the column names from the Col entries below.
                    sw.WriteLine("ColNameHeader=False");
                    // Fixed-width widths must add up to the record layout; each column's start is
                    // the sum of the widths before it. Here code takes characters 1–10 and name
                    // 11–110.
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=code Text Width 10");
                    sw.WriteLine("Col2=name Text Width 100");
                    // Continuing the layout: bpc takes characters 111–113 and status 114–123, so a
                    // record is 123 characters wide.
                    sw.WriteLine("Col3=bpc Double Width 3");
                    sw.WriteLine("Col4=status Double Width 10");
                    // Closing here and again through using does no harm, because disposing a
                    // writer or a stream a second time has no further effect. Closing sw also
                    // closes fs.
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// The CSV variants also reset dtColumns, which ReadCSVToTable uses for column names and
        /// count, so they must be called before it.
        /// </summary>
        public void iniFileCreationPRCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    // Format=Delimited(...) makes the passed character the driver's field
                    // separator for this file.
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=code Text");
                    sw.WriteLine("Col2=name Text");
                    sw.WriteLine("Col3=bpc Double");
                    sw.WriteLine("Col4=status Double");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
            // The names are added in the same order as Col1 to Col4 because ReadCSVToTable assigns
            // them by position: the first field of a line becomes code, the second name, and so
            // on.
            dtColumns.Columns.Clear();
            dtColumns.Columns.Add("code");
            dtColumns.Columns.Add("name");
            dtColumns.Columns.Add("bpc");
            dtColumns.Columns.Add("status");
        }

        public void iniFileCreationOS(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    // Layout: code 1–10, outstanding 11–30, outstandingasondate 31–40, so a record
                    // is 40 characters. The date is Text, so the driver does not parse it, and
                    // DateTimeFormat applies to no column here.
                    sw.WriteLine("Col1=code Text Width 10");
                    sw.WriteLine("Col2=outstanding Double Width 20");
                    sw.WriteLine("Col3=outstandingasondate Text Width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationCL(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    // Layout: code 1–10, ClosingStock 11–20, ClosingAsOnDate 21–30, so a record is
                    // 30 characters.
                    sw.WriteLine("Col1=code Text Width 10");
                    sw.WriteLine("Col2=ClosingStock Double Width 10");
                    sw.WriteLine("Col3=ClosingAsOnDate Text Width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationCLCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    // This layout uses dd/MMM/yyyy, unlike the others.
                    sw.WriteLine("DateTimeFormat=dd/MMM/yyyy");
                    // The delimited layout has six fields and puts the as-on date before the stock
                    // figure, unlike the three-column fixed-width CL layout.
                    sw.WriteLine("Col1=Code Text");
                    sw.WriteLine("Col2=ClosingAsOnDate Text");
                    sw.WriteLine("Col3=ClosingStock Double");
                    sw.WriteLine("Col4=StockInTransit Double");
                    sw.WriteLine("Col5=TrucksWaiting Double");
                    sw.WriteLine("Col6=InterDepotTransfer Double");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
            // dtColumns follows the same six-name order, so the readers map field 2 to
            // ClosingAsOnDate and field 3 to ClosingStock.
            dtColumns.Columns.Clear();
            dtColumns.Columns.Add("Code");
            dtColumns.Columns.Add("ClosingAsOnDate");
            dtColumns.Columns.Add("ClosingStock");
            dtColumns.Columns.Add("StockInTransit");
            dtColumns.Columns.Add("TrucksWaiting");
            dtColumns.Columns.Add("InterDepotTransfer");
        }

        /// <summary>
        /// This CSV variant writes schema.ini only and leaves dtColumns as the last CSV schema call
        /// set it, so a ReadCSVToTable call after it names its columns from that earlier layout.
        /// </summary>
        public void iniFileCreationOSCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=code Text");
                    sw.WriteLine("Col2=outstanding Double");
                    sw.WriteLine("Col3=outstandingasondate Text");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationIN(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    // Layout: eight Text columns of 10 characters (1–80), packing 81–83 and prst
                    // 84–93, so a record is 93 characters. Quantities are Text here but Double in
                    // the delimited IN layout, so the two paths can return different column types.
                    sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    sw.WriteLine("Col2=Voucherdate Text Width 10");
                    sw.WriteLine("Col3=vendorcode Text Width 10");
                    sw.WriteLine("Col4=productcode Text Width 10");
                    sw.WriteLine("Col5=salequantity Text Width 10");
                    sw.WriteLine("Col6=freequantity Text Width 10");
                    sw.WriteLine("Col7=chalannumber Text Width 10");
                    sw.WriteLine("Col8=chalandate Text Width 10");
                    sw.WriteLine("Col9=packing Double Width 3");
                    sw.WriteLine("col10=prst Double width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationINCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text");
                    sw.WriteLine("Col2=Voucherdate Text");
                    sw.WriteLine("Col3=vendorcode Text");
                    sw.WriteLine("Col4=productcode Text");
                    sw.WriteLine("Col5=salequantity Double");
                    sw.WriteLine("Col6=freequantity Double");
                    sw.WriteLine("Col7=chalannumber Text");
                    sw.WriteLine("Col8=chalandate Text");
                    sw.WriteLine("Col9=packing Double");
                    sw.WriteLine("col10=prst Double");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
            // Ten names, in Col order. ReadCSVToTable normalises quantities and dates only when
            // the file's first data row has exactly this many fields.
            dtColumns.Columns.Clear();
            dtColumns.Columns.Add("Vouchernumber");
            dtColumns.Columns.Add("Voucherdate");
            dtColumns.Columns.Add("vendorcode");
            dtColumns.Columns.Add("productcode");
            dtColumns.Columns.Add("salequantity");
            dtColumns.Columns.Add("freequantity");
            dtColumns.Columns.Add("chalannumber");
            dtColumns.Columns.Add("chalandate");
            dtColumns.Columns.Add("packing");
            dtColumns.Columns.Add("prst");
        }

        public void iniFileCreationRT(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    // Layout: eight columns of 10 (1–80), packing 81–83, prst 84–93 and remarks
                    // 94–243, so a record is 243 characters. Quantities are Double here, and
                    // remarks is the one column RT adds to the IN layout.
                    sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    sw.WriteLine("Col2=Voucherdate Text Width 10");
                    sw.WriteLine("Col3=vendorcode Text Width 10");
                    sw.WriteLine("Col4=productcode Text Width 10");
                    sw.WriteLine("Col5=salequantity Double Width 10");
                    sw.WriteLine("Col6=freequantity Double Width 10");
                    sw.WriteLine("Col7=chalannumber Text Width 10");
                    sw.WriteLine("Col8=chalandate Text Width 10");
                    sw.WriteLine("Col9=packing Double Width 3");
                    sw.WriteLine("col10=prst Double width 10");
                    sw.WriteLine("col11=remarks Text width 150");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationRTCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text");
                    sw.WriteLine("Col2=Voucherdate Text");
                    sw.WriteLine("Col3=vendorcode Text");
                    sw.WriteLine("Col4=productcode Text");
                    sw.WriteLine("Col5=salequantity Double");
                    sw.WriteLine("Col6=freequantity Double");
                    sw.WriteLine("Col7=chalannumber Text");
                    sw.WriteLine("Col8=chalandate Text");
                    sw.WriteLine("Col9=packing Double");
                    sw.WriteLine("col10=prst Double");
                    sw.WriteLine("col11=remarks Text");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
            // Eleven names, with remarks last. A Selection of just "RT" matches none of the
            // invoice keywords in ReadCSVToTable, so such rows keep their quantities and challan
            // dates as read.
            dtColumns.Columns.Clear();
            dtColumns.Columns.Add("Vouchernumber");
            dtColumns.Columns.Add("Voucherdate");
            dtColumns.Columns.Add("vendorcode");
            dtColumns.Columns.Add("productcode");
            dtColumns.Columns.Add("salequantity");
            dtColumns.Columns.Add("freequantity");
            dtColumns.Columns.Add("chalannumber");
            dtColumns.Columns.Add("chalandate");
            dtColumns.Columns.Add("packing");
            dtColumns.Columns.Add("prst");
            dtColumns.Columns.Add("remarks");
        }

        public void iniFileCreationBILL(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    // Layout: seven columns of 10 (1–70), bankname 71–170 and discountamount
                    // 171–180, so a record is 180 characters. Only paymentdate is typed DateTime,
                    // so DateTimeFormat=dd/MM/yyyy decides how the driver parses it; the amounts
                    // stay Text.
                    sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    sw.WriteLine("Col2=Voucherdate Text Width 10");
                    sw.WriteLine("Col3=invoiceAmount Text Width 10");
                    sw.WriteLine("Col4=paymentmode Text Width 10");
                    sw.WriteLine("Col5=paymentrefno Text Width 10");
                    sw.WriteLine("Col6=paymentdate DateTime Width 10");
                    sw.WriteLine("Col7=paymentamount Text Width 10");
                    sw.WriteLine("Col8=bankname Text Width 100");
                    sw.WriteLine("Col9=discountamount Text Width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        /// <summary>
        /// Unlike the fixed-width BILL layout, Voucherdate is DateTime here too. This variant does
        /// not touch dtColumns, so a CSV reader run after it names columns from whatever layout an
        /// earlier call left.
        /// </summary>
        public void iniFileCreationBILLCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text");
                    sw.WriteLine("Col2=Voucherdate DateTime");
                    sw.WriteLine("Col3=invoiceAmount Text");
                    sw.WriteLine("Col4=paymentmode Text");
                    sw.WriteLine("Col5=paymentrefno Text");
                    sw.WriteLine("Col6=paymentdate DateTime");
                    sw.WriteLine("Col7=paymentamount Text");
                    sw.WriteLine("Col8=bankname Text");
                    sw.WriteLine("Col9=discountamount Text");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationDN(string dirName, string filenm)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=FixedLength ");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    // Same ten columns as IN, except that chalannumber is 15 wide: Vouchernumber
                    // 1–10 through freequantity 51–60, then chalannumber 61–75, chalandate 76–85,
                    // packing 86–88 and prst 89–98, so a record is 98 characters.
                    sw.WriteLine("Col1=Vouchernumber Text Width 10");
                    sw.WriteLine("Col2=Voucherdate Text Width 10");
                    sw.WriteLine("Col3=vendorcode Text Width 10");
                    sw.WriteLine("Col4=productcode Text Width 10");
                    sw.WriteLine("Col5=salequantity Text Width 10");
                    sw.WriteLine("Col6=freequantity Text Width 10");
                    sw.WriteLine("Col7=chalannumber Text Width 15");
                    sw.WriteLine("Col8=chalandate Text Width 10");
                    sw.WriteLine("Col9=packing Double Width 3");
                    sw.WriteLine("col10=prst Double width 10");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
        }

        public void iniFileCreationDNCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text");
                    sw.WriteLine("Col2=Voucherdate Text");
                    sw.WriteLine("Col3=vendorcode Text");
                    sw.WriteLine("Col4=productcode Text");
                    sw.WriteLine("Col5=salequantity Double");
                    sw.WriteLine("Col6=freequantity Double");
                    sw.WriteLine("Col7=chalannumber Text");
                    sw.WriteLine("Col8=chalandate Text");
                    sw.WriteLine("Col9=packing Double");
                    sw.WriteLine("col10=prst Double");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
            // Identical to the INCSV layout, so the readers treat delimited DN and IN files alike.
            dtColumns.Columns.Clear();
            dtColumns.Columns.Add("Vouchernumber");
            dtColumns.Columns.Add("Voucherdate");
            dtColumns.Columns.Add("vendorcode");
            dtColumns.Columns.Add("productcode");
            dtColumns.Columns.Add("salequantity");
            dtColumns.Columns.Add("freequantity");
            dtColumns.Columns.Add("chalannumber");
            dtColumns.Columns.Add("chalandate");
            dtColumns.Columns.Add("packing");
            dtColumns.Columns.Add("prst");
        }

        /// <summary>
        /// Extends the delimited DN layout with itemname and erpcode, giving twelve fields.
        /// </summary>
        public void iniFileCreationCOMDNCSV(string dirName, string filenm, string delimiter)
        {
            using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("[" + filenm + "]");
                    sw.WriteLine("ColNameHeader=False");
                    sw.WriteLine("Format=Delimited(" + delimiter + ")");
                    sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                    sw.WriteLine("Col1=Vouchernumber Text");
                    sw.WriteLine("Col2=Voucherdate Text");
                    sw.WriteLine("Col3=vendorcode Text");
                    sw.WriteLine("Col4=productcode Text");
                    sw.WriteLine("Col5=salequantity Double");
                    sw.WriteLine("Col6=freequantity Double");
                    sw.WriteLine("Col7=chalannumber Text");
                    sw.WriteLine("Col8=chalandate Text");
                    sw.WriteLine("Col9=packing Double");
                    sw.WriteLine("col10=prst Double");
                    sw.WriteLine("Col11=itemname Text");
                    sw.WriteLine("col12=erpcode Text");
                    sw.Close();
                    sw.Dispose();
                }
                fs.Close();
                fs.Dispose();
            }
            // Twelve names, so a file read after this call must have twelve fields in its first
            // data row for ReadCSVToTable to run the invoice normalisation.
            dtColumns.Columns.Clear();
            dtColumns.Columns.Add("Vouchernumber");
            dtColumns.Columns.Add("Voucherdate");
            dtColumns.Columns.Add("vendorcode");
            dtColumns.Columns.Add("productcode");
            dtColumns.Columns.Add("salequantity");
            dtColumns.Columns.Add("freequantity");
            dtColumns.Columns.Add("chalannumber");
            dtColumns.Columns.Add("chalandate");
            dtColumns.Columns.Add("packing");
            dtColumns.Columns.Add("prst");
            dtColumns.Columns.Add("itemname");
            dtColumns.Columns.Add("erpcode");
        }

        /// <summary>
        /// Unlike the fixed-width PR, OS, CL, IN, RT, BILL and DN schema methods, this one catches
        /// and logs its own errors. A failed write therefore returns normally, and the later read
        /// runs against whatever schema.ini is left in the folder.
        /// </summary>
        public void iniFileCreationAD(string dirName, string filenm, string logFilePath, string logFileName)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("[" + filenm + "]");
                        sw.WriteLine("ColNameHeader=False");
                        sw.WriteLine("Format=FixedLength ");
                        sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        // Layout: code 1–10, name 11–125, licencetype 126–135, licncenumber
                        // 136–145, pincode 146–152, address 153–302, so a record is 302
                        // characters. This fixed-width layout has no location column.
                        sw.WriteLine("Col1=code Text Width 10");
                        sw.WriteLine("Col2=name Text Width 115");
                        sw.WriteLine("Col3=licencetype Text Width 10");
                        sw.WriteLine("Col4=licncenumber Text Width 10");
                        sw.WriteLine("Col5=pincode Text Width 7");
                        sw.WriteLine("Col6=address Text Width 150");
                        sw.Close();
                        sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception exp)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", exp.Message, logFilePath, logFileName);
            }
        }

        /// <summary>
        /// The file gets seven columns including location, but dtColumns gets six, because
        /// ReadCSVToTable merges name and location into one field.
        /// </summary>
        public void iniFileCreationADCSV(string dirName, string filenm, string delimiter, string logFilePath, string logFileName)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("[" + filenm + "]");
                        sw.WriteLine("ColNameHeader=False");
                        sw.WriteLine("Format=Delimited(" + delimiter + ")");
                        sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        sw.WriteLine("Col1=code Text");
                        sw.WriteLine("Col2=name Text");
                        sw.WriteLine("Col3=location Text");
                        sw.WriteLine("Col4=licencetype Text");
                        sw.WriteLine("Col5=licncenumber Text");
                        sw.WriteLine("Col6=pincode Text");
                        sw.WriteLine("Col7=address Text");
                        sw.Close();
                        sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
                // dtColumns is refilled inside the try after the file is written, so if the write
                // throws, dtColumns keeps the previous layout.
                dtColumns.Columns.Clear();
                dtColumns.Columns.Add("code");
                dtColumns.Columns.Add("name");
                dtColumns.Columns.Add("licencetype");
                dtColumns.Columns.Add("licncenumber");
                dtColumns.Columns.Add("pincode");
                dtColumns.Columns.Add("address");
            }

                

            catch (Exception exp)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", exp.Message, logFilePath, logFileName);
            }
        }

        public void iniFileCreationSU(string dirName, string filenm)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("[" + filenm + "]");
                        sw.WriteLine("ColNameHeader=False");
                        sw.WriteLine("Format=FixedLength ");
                        sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        // Layout: code 1–10, name 11–50, licencetype 51–60, licncenumber 61–70, so
                        // a record is 70 characters.
                        sw.WriteLine("Col1=code Text Width 10");
                        sw.WriteLine("Col2=name Text Width 40");
                        sw.WriteLine("Col3=licencetype Text Width 10");
                        sw.WriteLine("Col4=licncenumber Text Width 10");
                        sw.Close();
                        sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception exp)
            {
                // This method takes no log parameters, so the catch passes the instance fields:
                // logFilePath, which the constructor leaves empty, and logFile, the daily
                // InspectionLog name. WriteToLogFile does not read its path argument, so only the
                // name matters.
                WriteToLogFile("inside  iniFileCreationAD exception ", exp.Message, logFilePath, logFile);
            }
        }

        /// <summary>
        /// Writes four delimited columns and, like OSCSV and BILLCSV, leaves dtColumns unchanged.
        /// </summary>
        public void iniFileCreationSUCSV(string dirName, string filenm, string delimiter, string logFilePath, string logFileName)
        {
            try
            {
                using (FileStream fs = new FileStream(dirName + "\\schema.ini", FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("[" + filenm + "]");
                        sw.WriteLine("ColNameHeader=False");
                        sw.WriteLine("Format=Delimited(" + delimiter + ")");
                        sw.WriteLine("DateTimeFormat=dd/MM/yyyy");
                        sw.WriteLine("Col1=code Text");
                        sw.WriteLine("Col2=name Text");
                        sw.WriteLine("Col3=licencetype Text");
                        sw.WriteLine("Col4=licncenumber Text");
                        sw.Close();
                        sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
            }

            catch (Exception exp)
            {
                WriteToLogFile("inside  iniFileCreationAD exception ", exp.Message, logFilePath, logFileName);
            }
        }

        /// <summary>
        /// Appends a timestamped line to a log file named by strLogFileName. The folder is read
        /// from the SETTINGS table through ODBC and has "\ZylemConnect\Log" added. If the settings
        /// read fails, the error goes to the application log.
        /// </summary>
        public void WriteToLogFile(string FunctionName, string message, string strLogPath, string strLogFileName)
        {
            // dccon is declared outside the try so that finally can close it on every path.
            // strLogPath is not read anywhere in this method; the folder always comes from the
            // SETTINGS lookup.
            OdbcConnection dccon = null;
            try
            {
                string strdccon = "";
                string strDirecPath = "";
                // If the config file has no connection string named ConnectionString, the indexer
                // returns null and reading its ConnectionString throws, so the message goes to the
                // application log instead.
                strdccon = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString.ToString();
                if (strdccon != "")
                {
                    dccon = new OdbcConnection(strdccon);
                    dccon.Open();
                    // ExecuteScalar returns the first column of the first row, or null when no row
                    // matches; a NULL column value comes back as DBNull. In either case
                    // strDirecPath stays empty.
                    OdbcCommand dccmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", dccon);
                    object objd = dccmd.ExecuteScalar();
                    if (objd != null && objd != DBNull.Value)
                    {
                        strDirecPath = objd.ToString();
                    }
                    dccon.Close();
                }

                
                // workingDirectory is never empty here because of the appended suffix, so the else
                // branch does not run. If no path is found, the folder is relative to the current
                // directory.
                workingDirectory = strDirecPath + @"\ZylemConnect";

                if (workingDirectory != "")
                {
                    // CreateDirectory also builds any missing parent folders, so a stored path
                    // whose folders do not exist yet still gets its Log folder.
                    if (!Directory.Exists(workingDirectory + @"\Log"))
                    {
                        Directory.CreateDirectory(workingDirectory + @"\Log");
                    }
                    // strLogFileName is joined straight onto the Log folder, so it must start with
                    // a backslash, as logFile does.
                    if (!File.Exists(workingDirectory + @"\Log" + strLogFileName))
                    {
                        // Both branches leave writer at the end of the file: a new file is empty,
                        // and Append moves to the end of an existing one. FileShare.ReadWrite lets
                        // another process keep the log open while this call appends.
                        writer = File.Create(workingDirectory + @"\Log" + strLogFileName);
                    }
                    else
                    {
                        writer = File.Open(workingDirectory + @"\Log" + strLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }

                    // Each call writes one line of the form time, " : ", FunctionName, " ### ",
                    // message, with the time in the current culture's default format. The line
                    // reaches the disk when streamWriter is closed in finally.
                    streamWriter = new StreamWriter(writer);
                    streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
                }
                else
                {
                    if (!Directory.Exists(workingDirectory + @"\Log"))
                    {
                        Directory.CreateDirectory(workingDirectory + @"\Log");
                    }
                    if (!File.Exists(workingDirectory + @"\Log" + strLogFileName))
                    {
                        writer = File.Create(workingDirectory + @"\Log" + strLogFileName);
                    }
                    else
                    {
                        writer = File.Open(workingDirectory + @"\Log" + strLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }

                    streamWriter = new StreamWriter(writer);
                    streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
                }
            }
            catch (Exception exp)
            {
                // Any failure, including one in the settings lookup, goes to the fallback log
                // under a fixed label. The FunctionName and message passed in are not written
                // anywhere in that case.
                WriteToAppLogFile("inside WriteToLogFile exception ", exp.Message);

            }
            finally
            {
                // Closing the connection again here covers a lookup that threw after Open. Closing
                // streamWriter also closes writer, so the second Close does nothing more.
                if (dccon != null)
                    dccon.Close();
                // writer is static and shared by all instances, so the finally block may close a
                // stream that another instance opened.
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();
            }

        }

        /// <summary>
        /// The log folder here is next to the assembly; the path read from the database is never
        /// used for it. The first two replaces turn "&lt;br/&gt;" markers into line breaks.
        /// </summary>
        public void WriteToConsolidatedLogFile(string FunctionName, string message)
        {
            OdbcConnection dccon = null;
            try
            {
                // Example: "a<br/>  <br/>b" becomes "a <br/> b" after the first replace, and "a",
                // a line break, "b" after the second. A marker without a space on each side is
                // left as it is.
                message = message.Replace(@"<br/>  <br/>", " <br/> ");
                message = message.Replace(@" <br/> ", System.Environment.NewLine);
                // workingDirectory is set from the folder holding this assembly before the
                // database lookup, so the log goes there whether or not the lookup succeeds.
                workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string strdccon = "";
                string strDirecPath = "";
                // This method reads appSettings["ConnectionString"], not the connectionStrings
                // section that WriteToLogFile uses. A missing key gives null and ToString throws,
                // which sends the message to the application log.
                strdccon = ConfigurationSettings.AppSettings["ConnectionString"].ToString();
                if (strdccon != "")
                {
                    dccon = new OdbcConnection(strdccon);
                    dccon.Open();
                    OdbcCommand dccmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'IFIToolEXEPath'", dccon);
                    object objd = dccmd.ExecuteScalar();
                    if (objd != null && objd != DBNull.Value)
                    {
                        strDirecPath = objd.ToString();
                    }
                    dccon.Close();
                }


                if (workingDirectory != "")
                {
                    if (!Directory.Exists(workingDirectory + @"\Log"))
                    {
                        Directory.CreateDirectory(workingDirectory + @"\Log");
                    }
                    // The file name comes from logConsolidatedFile, which is fixed to the day the
                    // instance was built.
                    if (!File.Exists(workingDirectory + @"\Log" + logConsolidatedFile))
                    {
                        writer = File.Create(workingDirectory + @"\Log" + logConsolidatedFile);
                    }
                    else
                    {
                        writer = File.Open(workingDirectory + @"\Log" + logConsolidatedFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }

                    streamWriter = new StreamWriter(writer);
                    streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
                }
                else
                {
                    if (!Directory.Exists(workingDirectory + @"\Log"))
                    {
                        Directory.CreateDirectory(workingDirectory + @"\Log");
                    }
                    if (!File.Exists(workingDirectory + @"\Log" + logConsolidatedFile))
                    {
                        writer = File.Create(workingDirectory + @"\Log" + logConsolidatedFile);
                    }
                    else
                    {
                        writer = File.Open(workingDirectory + @"\Log" + logConsolidatedFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }

                    streamWriter = new StreamWriter(writer);
                    streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
                }
            }
            catch (Exception exp)
            {
                // The fallback entry carries the WriteToLogFile label, so failures of the
                // consolidated log appear under that name.
                WriteToAppLogFile("inside WriteToLogFile exception ", exp.Message);

            }
            finally
            {
                if (dccon != null)
                    dccon.Close();
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();
            }

        }

        /// <summary>
        /// Last-resort log next to the assembly. Its own failures are swallowed, so logging never
        /// throws.
        /// </summary>
        public void WriteToAppLogFile(string FunctionName, string message)
        {
            try
            {
                // Uses only the assembly folder, with no database or config lookup, so this method
                // has fewer ways to fail than the other two log methods.
                workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (!Directory.Exists(workingDirectory + @"\Log"))
                {
                    Directory.CreateDirectory(workingDirectory + @"\Log");
                }

                if (!File.Exists(workingDirectory + @"\Log" + strAppLogFile))
                {
                    writer = File.Create(workingDirectory + @"\Log" + strAppLogFile);
                }
                else
                {
                    writer = File.Open(workingDirectory + @"\Log" + strAppLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }

                streamWriter = new StreamWriter(writer);
                streamWriter.WriteLine(DateTime.Now.ToString() + " : " + FunctionName + " ### " + message);
            }
            catch (Exception)
            {

            }
            finally
            {
                // If File.Create or File.Open threw, writer still holds a stream from an earlier
                // call that is already closed, and closing it again has no effect.
                if (streamWriter != null)
                    streamWriter.Close();
                if (writer != null)
                    writer.Close();
            }

        }

        /// <summary>
        /// Encrypts the whole DistSettings root element of DistSettings.xml in the current
        /// directory with the given TripleDES key, and writes the result to encxml.xml. Only
        /// CryptographicException is caught; file or XML errors reach the caller.
        /// </summary>
        public void EncryptXML(TripleDES tdes)
        {

            // No KeyInfo is attached to the EncryptedData element, so the output gives no hint
            // about the key, and DecryptXML must be given the same key.
            try
            {
                // Create a new XML document.
                XmlDocument doc = new XmlDocument();

                // The relative path resolves against the process's current directory, not the
                // assembly folder used by the log methods.
                doc.Load(".\\DistSettings.xml");

                // Create an EncryptedXml object.
                EncryptedXml exml = new EncryptedXml(doc);

                // Encrypt the whole DistSettings element, tags included.
                byte[] rgbOutput = exml.EncryptData(doc.SelectSingleNode("/DistSettings") as XmlElement, tdes, false);

                // Create an EncryptedData object and populate it.
                EncryptedData edElement = new EncryptedData();
                // EncryptData returns only bytes, so the algorithm URI set here is what tells a
                // reader how to decrypt; it has to match the kind of algorithm passed in as tdes.
                edElement.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#tripledes-cbc");
                // The Element type records that the cipher text stands for a whole element rather
                // than only its content, which is how ReplaceData later puts the element back.
                edElement.Type = EncryptedXml.XmlEncElementUrl;
                edElement.CipherData = new CipherData();
                edElement.CipherData.CipherValue = rgbOutput;

                // Replace the element from the original XmlDocument
                // object with the EncryptedData element.
                EncryptedXml.ReplaceElement(doc.SelectSingleNode("/DistSettings") as XmlElement, edElement, false);

                // The source file is left unchanged; the encrypted document goes to a new file in
                // the same directory.
                doc.Save(".\\encxml.xml");

            }
            catch (CryptographicException cryptoExp)
            {
                // A cryptographic failure is only printed to the console, so the caller gets no
                // sign that encxml.xml was not written.
                Console.WriteLine(cryptoExp.ToString());
            }
        }

        /// <summary>
        /// Reverses EncryptXML. It needs the same key and writes the plaintext to decxml.xml. If
        /// encxml.xml has no EncryptedData element, the cast gets null and the failure is not a
        /// CryptographicException, so it is not caught.
        /// </summary>
        public void DecryptXML(TripleDES tdes)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                // Reads the file that EncryptXML writes, from the current directory.
                doc.Load(".\\encxml.xml");


                // Find the EncryptedData element in the XmlDocument.
                XmlElement encryptedElement = (XmlElement)doc.GetElementsByTagName("EncryptedData")[0];

                // Create an EncryptedData object and populate it.
                EncryptedData edElement = new EncryptedData();
                // LoadXml reads the algorithm URI and the cipher value from the element; a
                // malformed element throws here.
                edElement.LoadXml(encryptedElement);

                // Create an EncryptedXml object.
                EncryptedXml exml = new EncryptedXml();
                // DecryptData uses the key from tdes together with the algorithm named in the
                // element.
                byte[] rgbOutput = exml.DecryptData(edElement, tdes);

                // Replace the encryptedData element with the plaintext XML element.
                exml.ReplaceData(encryptedElement, rgbOutput);

                // Save the Xmldocument.
                doc.Save(".\\decxml.xml");
            }
            catch (CryptographicException cryptoExp)
            {
                // As in EncryptXML, a failure that raises a CryptographicException is only
                // printed, and decxml.xml is not written.
                Console.WriteLine(cryptoExp.ToString());
            }
        }

        /// <summary>
        /// Reads a quoted, delimited file line by line into a table whose column names come from
        /// dtColumns, skipping and logging bad lines. It returns null only when the outer step
        /// fails.
        /// </summary>
        public DataTable ReadCSVToTable(string path, string fileName, string Selection, 
            string DISTDATEFORMAT, string logFilePath, string logFileName)
        {
            // dtFinal is the return value. It ends up null only when the outer catch runs, because
            // the steps after the inner catches assign it again.
            DataTable dtFinal = null;
            try
            {
                // The date range is reset on each call, so a file without a DATERANGE line never
                // reports the dates of the previous file.
                strFileFromDate = "";
                strFileToDate = "";
                strDateRangeFromDate = ""; strDateRangeToDate = ""; isDateRange = false;

                // The date below is used only for the challan date replacements in the normalising
                // step.
                DateTime dt = new DateTime(1900, 1, 1);
                string strFirstDate = dt.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);

                // This assignment leaves the value unchanged.
                if (delimiter == "\"")
                    delimiter = "\"";

                // dtText starts with no columns; the first accepted data row decides how many it
                // gets.
                DataTable dtText = new DataTable();
                string tempLine = null;
                string tempStr = null;
                // tempColCount counts columns while the first row builds them and also acts as the
                // flag that the table shape is fixed; after the first row it stays at the column
                // count.
                int tempColCount = 0;
                // Counts lines that passed the quote test, including lines later rejected by the
                // split or by ItemArray, so a file whose data lines all fail is not treated as
                // blank.
                int tempLineInsertedCount = 0;
                int fieldIndex;
                try
                {
                    // File.OpenText reads the file as UTF-8. A missing file throws to the catch
                    // below, and the method continues with an empty dtText.
                    using (StreamReader sr = File.OpenText(path + "\\" + fileName))
                    {
                        while ((tempLine = sr.ReadLine()) != null)
                        {
                            try
                            {
                                // An empty line throws here (Length - 1 is -1), so blank lines are
                                // logged as errors and skipped without stopping the file.
                                string lastChar = tempLine.Substring(tempLine.Length - 1, 1);
                                // A line is a data row only if it starts and ends with a double
                                // quote and is not the DATERANGE line; any other line goes to the
                                // else branch, where it either sets the date range or throws to
                                // the per-line catch and is logged and skipped.
                                if (tempLine.Substring(0, 1) == "\"" && !tempLine.Contains("DATERANGE") && tempLine.Substring(tempLine.Length - 1, 1) == "\"")
                                {
                                    tempLineInsertedCount = tempLineInsertedCount + 1;
                                    tempStr = "";
                                    // Trim runs after the quote test, so a line with a space after
                                    // its last quote fails that test, goes to the else branch and
                                    // is logged as a bad line.
                                    tempLine = tempLine.Trim();
                                    // Strips the outer quotes so that splitting on the quoted
                                    // delimiter sequence leaves clean fields. Example with
                                    // delimiter `"`: `"A1","Shop","X"` becomes `A1","Shop","X`,
                                    // which splits into A1, Shop, X.
                                    tempLine = tempLine.Substring(1, tempLine.Length - 2);
                                    // Single quotes become backticks before the split, so every
                                    // field of the row is rewritten the same way.
                                    tempLine = tempLine.Replace("'", "`");

                                    // This is an exact match on "AD", while the other branches use
                                    // prefixes and keywords, so a Selection such as "ADX" skips
                                    // the merge.
                                    if (Selection == "AD")
                                    {
                                        // Customer rows carry one more field than dtColumns
                                        // (location after name), so fields 1 and 2 are merged into
                                        // one to bring the count back to the six customer columns.
                                        string[] arr1 = tempLine.Split(new string[] { delimiter + "," + delimiter }, StringSplitOptions.None);
                                        // Example with delimiter set to a double quote: the
                                        // stripped line C1","Shop","Town","T1","N1","P1","Addr
                                        // splits into seven fields. Field 0 adds C1 and the
                                        // separator; field 1 adds Shop Town (or Shop<!>Town) and
                                        // jumps to field 3; fields 3 to 6 follow. After the
                                        // trailing separator is cut, six fields remain.
                                        fieldIndex = 0;
                                        while (fieldIndex < arr1.Length)
                                        {
                                            // If the row has exactly two fields, index 2 does not
                                            // exist, and the exception sends the line to the
                                            // per-line catch.
                                            if (fieldIndex == 1)
                                            {
                                                // When the customer is linked without a location,
                                                // name and location are joined with the "<!>" marker
                                                // so the two parts can be split again later;
                                                // otherwise they are joined with a space.
                                                if (IsCustomerLinkWithoutLocation)
                                                    tempStr = tempStr + arr1[fieldIndex] + "<!>" + arr1[fieldIndex + 1] + delimiter + "," + delimiter;
                                                else
                                                    tempStr = tempStr + arr1[fieldIndex] + " " + arr1[fieldIndex + 1] + delimiter + "," + delimiter;
                                                fieldIndex = fieldIndex + 1;
                                                // Moves past both merged fields, so the location
                                                // field is not written a second time.
                                                fieldIndex = fieldIndex + 1;                                                
                                            }
                                            else
                                            {
                                                tempStr = tempStr + arr1[fieldIndex] + delimiter + "," + delimiter;
                                                fieldIndex = fieldIndex + 1;
                                            }
                                        }
                                        // Removes the trailing separator added after the last
                                        // field. The three characters dropped assume the separator
                                        // is delimiter + "," + delimiter with a one-character
                                        // delimiter, such as `","`.
                                        tempLine = tempStr.Substring(0, tempStr.Length - 3);                                       
                                    }

                                    // For AD this splits the rebuilt line again, now six fields;
                                    // for every other selection it is the first and only split.
                                    string[] arr = tempLine.Split(new string[] { delimiter + "," + delimiter }, StringSplitOptions.None);

                                    if (arr.Length != 0)
                                    {
                                        // The first data row fixes the table shape. Column names
                                        // come from dtColumns by position, so a row with more
                                        // fields than dtColumns throws. A later row with more
                                        // fields than the first row fails when ItemArray is set,
                                        // and is logged and skipped.
                                        if (tempColCount == 0)
                                        {
                                            foreach (string str in arr)
                                            {
                                                // dtColumns must already be filled by the matching
                                                // iniFileCreation...CSV call before this runs;
                                                // otherwise this index is out of range.
                                                dtText.Columns.Add(dtColumns.Columns[tempColCount].ColumnName.ToString());
                                                tempColCount++;
                                            }
                                        }

                                        // NewRow creates a row with dtText's columns, and
                                        // ItemArray copies the fields in order, so field n lands
                                        // in column n.
                                        DataRow datarow = dtText.NewRow();
                                        datarow.ItemArray = arr;
                                        dtText.Rows.Add(datarow);

                                    }
                                }
                                else
                                {
                                    // Any line that is not quoted and holds no DATERANGE text is
                                    // thrown out to the per-line catch, which logs it.
                                    if (!tempLine.Contains("DATERANGE"))
                                        throw new Exception();
                                        // Example: for DATERANGE,"F1","T1...", the text after the
                                        // first comma is "F1","T1...". IndexOf(",") is 4 there, so
                                        // the from date is Substring(1, 2), which is F1.
                                        string tempDate = tempLine.Substring(tempLine.IndexOf(",") + 1);
                                        // Parsing expects a line shaped like label,"from","to":
                                        // the from date is the text between the quotes before the
                                        // next comma, and the to date is the 11 characters after
                                        // the opening quote of the third field. A shorter to-date
                                        // makes Substring throw, and the line is logged.
                                        strDateRangeFromDate = tempDate.Substring(1, tempDate.IndexOf(",") - 2);
                                        // The to date starts two characters after that comma,
                                        // skipping the comma and the opening quote.
                                        strDateRangeToDate = tempDate.Substring(tempDate.IndexOf(",") + 2, 11);
                                        // The file dates and the range dates get the same text, so
                                        // callers can read either pair.
                                        strFileFromDate = strDateRangeFromDate;
                                        strFileToDate = strDateRangeToDate;
                                        // A later DATERANGE line in the same file replaces these
                                        // values.
                                        isDateRange = true;                                                                       
                                }


                            }
                            catch (Exception lEx)
                            {
                                // The log entry holds the Selection and the raw line text, not the
                                // exception message, and reading goes on with the next line.
                                WriteToLogFile("Error in file ", Selection + " at Line " + tempLine, logFilePath, logFileName);
                            }
                        }
                        // If the file has no data rows, the result is an empty table with the
                        // dtColumns layout, and the date range is kept in static fields for
                        // GetBlankFileFromDate and GetBlankFileToDate.
                        if (tempLineInsertedCount == 0)
                        {
                            // Clone copies the column set of dtColumns but none of its rows, so
                            // the empty result has the layout of the last CSV schema call.
                            dtText = dtColumns.Clone();
                            _strFileFromDate = strFileFromDate;
                            _strFileToDate = strFileToDate;
                        }
                    }
                }
                catch (Exception exp)
                {
                    // The method does not return here. dtFinal is set to dtText after the
                    // normalising step, so a file that could not be opened gives an empty table
                    // without columns rather than null.
                    WriteToLogFile("Error ReadCSVToTable : " + Selection, exp.Message, logFilePath, logFileName);
                    dtFinal = null;
                }

                // rowIndex tracks the row being normalised so that the log entry can name it if a
                // conversion throws.
                int rowIndex = 0;
                try
                {
                    if ((Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") ||
                         Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT")))
                    {
                        // Normalisation runs only when the row width matched dtColumns. Otherwise
                        // the named columns may not exist and the rows are returned unchanged.
                        if (dtText.Columns.Count == dtColumns.Columns.Count)
                        {
                            for (int i = 0; i < dtText.Rows.Count; i++)
                            {
                                rowIndex = i;
                                if (dtText.Rows[i]["salequantity"].ToString() != "")
                                    dtText.Rows[i]["salequantity"] = string.Format("{0:0.0000}", Convert.ToDouble(dtText.Rows[i]["salequantity"].ToString()));
                                if (dtText.Rows[i]["freequantity"].ToString() != "")
                                    dtText.Rows[i]["freequantity"] = string.Format("{0:0.0000}", Convert.ToDouble(dtText.Rows[i]["freequantity"].ToString()));
                                if (dtText.Rows[i]["prst"].ToString() != "")
                                    dtText.Rows[i]["prst"] = string.Format("{0:0.00}", Convert.ToDouble(dtText.Rows[i]["prst"].ToString()));
                                // Blank or placeholder challan dates are replaced with 1 Jan 1900
                                // in the distributor's date format, so the column always holds a
                                // date string. Only exact matches are replaced; other text is left
                                // as it is.
                                switch (dtText.Rows[i]["chalandate"].ToString())
                                {
                                    case "":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "12:00:00 A":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "0         ":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "  /  /    ":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "12:00:00 AM":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "0":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "/  /":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "-  -":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                    case "00:00:00":
                                        dtText.Rows[i]["chalandate"] = strFirstDate;
                                        break;
                                }
                            }
                        }
                    }
                    else if(Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                    {
                        // Product rows get status "1" whatever the file held, the same constant
                        // the driver query selects for products.
                        for (int i = 0; i < dtText.Rows.Count; i++)
                        {
                            dtText.Rows[i]["status"] = "1";
                        }
                    }
                }
                catch (Exception exp)
                {
                    // The log names the Selection and the row index where the conversion failed;
                    // in the PR loop, rowIndex stays 0.
                    WriteToLogFile("Error ReadCSVToTable : " + Selection + ", at line=" +rowIndex.ToString(), exp.Message, logFilePath, logFileName);
                    dtFinal = null;
                }

                // If the normalising step threw, the rows already changed stay changed, and
                // dtFinal is still set to the partly processed table, not null.
                dtText.AcceptChanges();
                dtFinal = dtText;
            }
            catch (Exception exp)
            {
                // This catch is reached only by failures outside the two inner try blocks, such as
                // the date formatting at the start.
                WriteToLogFile("Error ReadCSVToTable : " + Selection, exp.Message, logFilePath, logFileName);
                dtFinal = null;
            }
            return dtFinal;
        }

        /// <summary>
        /// Same as ReadCSVToTable but with no per-line handling. The first bad line stops reading,
        /// and the rows read so far are kept. It has no DATERANGE or customer-merge handling, and
        /// it does not reset the date range.
        /// </summary>
        public DataTable ReadCSVToTableUNICODE(string path, string fileName, string Selection, 
            string DISTDATEFORMAT, string logFilePath, string logFileName)
        {
            // Every line is treated as a quoted data row here; there is no quote test and no
            // per-line catch.
            DataTable dtFinal = null;
            try
            {
                DateTime dt = new DateTime(1900, 1, 1);
                string strFirstDate = dt.ToString(DISTDATEFORMAT, CultureInfo.InvariantCulture);

                if (delimiter == "\"")
                    delimiter = "\"";

                DataTable dtText = new DataTable();
                string tempLine = null;
                // A DATERANGE line, if present, is handled as an ordinary row: its first and last
                // characters are cut and it is split like data. If it is the first line, it fixes
                // the column count.
                int tempColCount = 0;

                try
                {
                    // Despite the method name, the file is opened with File.OpenText, as in
                    // ReadCSVToTable. StreamReader honours a byte order mark, so a Unicode file
                    // that begins with one is still decoded.
                    using (StreamReader sr = File.OpenText(path + "\\" + fileName))
                    {
                        while ((tempLine = sr.ReadLine()) != null)
                        {
                            // A line shorter than two characters makes Substring throw. That ends
                            // reading for the whole file, and the catch below keeps the rows
                            // already read.
                            tempLine = tempLine.Trim();
                            tempLine = tempLine.Substring(1, tempLine.Length - 2);
                            tempLine = tempLine.Replace("'", "`");
                            string[] arr = tempLine.Split(new string[] { delimiter + "," + delimiter }, StringSplitOptions.None);

                            if (arr.Length != 0)
                            {
                                if (tempColCount == 0)
                                {
                                    foreach (string str in arr)
                                    {
                                        // Naming works by position as in ReadCSVToTable: a first
                                        // row with more fields than dtColumns throws and ends the
                                        // read.
                                        dtText.Columns.Add(dtColumns.Columns[tempColCount].ColumnName.ToString());
                                        tempColCount++;
                                    }
                                }

                                DataRow datarow = dtText.NewRow();
                                datarow.ItemArray = arr;
                                dtText.Rows.Add(datarow);

                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    WriteToLogFile("Error ReadCSVToTable 1 " + Selection + " : ", exp.Message, logFilePath, logFileName);
                    // Reading stops at the failure, but the method goes on, and the rows read
                    // before it are normalised and returned.
                    dtFinal = null;
                }

                // Normalisation here has no guard on the column count and no catch of its own. A
                // missing column or a non-numeric quantity goes to the outer catch, and the method
                // then returns null.
                if ((Selection.StartsWith("IN") || Selection.Contains("SALE") || Selection.StartsWith("DN") ||
                     Selection.Contains("PURCHASE") || Selection.StartsWith("OT") || Selection.Contains("ADJUSTMENT")))
                {
                    for (int i = 0; i < dtText.Rows.Count; i++)
                    {
                        if (dtText.Rows[i]["salequantity"].ToString() != "")
                            dtText.Rows[i]["salequantity"] = string.Format("{0:0.0000}", Convert.ToDouble(dtText.Rows[i]["salequantity"].ToString()));
                        if (dtText.Rows[i]["freequantity"].ToString() != "")
                            dtText.Rows[i]["freequantity"] = string.Format("{0:0.0000}", Convert.ToDouble(dtText.Rows[i]["freequantity"].ToString()));
                        if (dtText.Rows[i]["prst"].ToString() != "")
                            dtText.Rows[i]["prst"] = string.Format("{0:0.00}", Convert.ToDouble(dtText.Rows[i]["prst"].ToString()));
                        // Seven exact values are replaced here. "-  -" and "00:00:00", which
                        // ReadCSVToTable also replaces, are kept as read.
                        switch (dtText.Rows[i]["chalandate"].ToString())
                        {
                            case "":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                            case "12:00:00 A":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                            case "0         ":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                            case "  /  /    ":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                            case "12:00:00 AM":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                            case "0":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                            case "/  /":
                                dtText.Rows[i]["chalandate"] = strFirstDate;
                                break;
                        }
                    }
                }
                else if (Selection.StartsWith("PR") || Selection.Contains("PRODUCT"))
                {
                    for (int i = 0; i < dtText.Rows.Count; i++)
                    {
                        // If the current dtColumns layout has no status column, this throws to the
                        // outer catch and the method returns null.
                        dtText.Rows[i]["status"] = "1";
                    }
                }
                dtText.AcceptChanges();
                dtFinal = dtText;
            }
            catch (Exception exp)
            {
                WriteToLogFile("Error ReadCSVToTable 2 " + Selection + " : ", exp.Message, logFilePath, logFileName);
                dtFinal = null;
            }
            return dtFinal;
        }

        /// <summary>
        /// Returns the date range stored when the last file read had no data rows. The value is
        /// static, so it is shared across all instances.
        /// </summary>
        public string GetBlankFileFromDate()
        {
            // _strFileFromDate changes only when a read finds no data rows. After a file with
            // rows, this still returns the date of the last blank file, or null if no blank file
            // has been read in this process.
            return _strFileFromDate;
        }

        /// <summary>
        /// Returns the stored to date, which has the same static lifetime and is updated under the
        /// same condition.
        /// </summary>
        public string GetBlankFileToDate()
        {
            return _strFileToDate;
        }
    }
}
