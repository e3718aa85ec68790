/*
 * Rebuilds one file per day, for each active distributor, from database rows covering twelve
 * months from FINYEARMONTH, and moves whole files named by COMPANYALIAS and ERPCODE from
 * FOLDERPATH into WHOLEFILEFOLDERPATH. Settings.xml fills the shared path, separator and layout
 * fields first. A reader on conn then yields one row per distributor file setting, and that row's
 * FileSequence tokens choose the sales, purchase, other-transaction, retailer and product steps.
 * Transaction queries run on conn1 with values bound by AddPeriodParameters, and each day file is
 * renamed with a hash of its text. RunningInstance and ProgramFile find another copy of this
 * program in the same client folder.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using CallaTo;
using Ionic.Zip;
using MonitoringProcess;

namespace FileInspectionLibrary
{
    public partial class MainForm
    {
        private void splitFileDaywiseFromDBaseFirstTime()
        {
            try
            {
                txtToDt.WriteToLogFile("splitFileDaywiseFromDBaseFirstTime ", "Create daywise files from database Started", logFilePath, logFileName);
                // ReadXml adds the file's elements to dsXML as tables, which are then looked up by
                // name below.
                if (IFIToolEXEPath != "")
                    dsXML.ReadXml(IFIToolEXEPath + "\\Settings.xml");
                else
                    dsXML.ReadXml(settingsFilePath);
                // A table name missing from the file gives null here, and that fails only where
                // the table is later used, such as Rows[0] or a column count.
                dtXML = dsXML.Tables["Settings"];
                dtXMLRetailer = dsXML.Tables["RETAILER"];
                dtXMLProduct = dsXML.Tables["PRODUCT"];
                dtXMLPurchase = dsXML.Tables["PURCHASE"];
                dtXMLSales = dsXML.Tables["SALES"];
                dtXMLOtherTrans = dsXML.Tables["OTHERTRANS"];
                dtXMLOutstanding = dsXML.Tables["OUTSTANDING"];
                dtXMLBill = dsXML.Tables["BILL"];
                dtXMLClosingStock = dsXML.Tables["CLOSINGSTOCK"];
                dtXMLReturn = dsXML.Tables["RETURNS"];
                dtXMLCompanyPurchase = dsXML.Tables["COMPANYPURCHASE"];
                // Only the first row of the Settings table is used; a Settings table with no rows
                // throws here and ends the run through the catch block.
                IMPORTAT = dtXML.Rows[0]["IMPORTAT"].ToString();

                txtToDt.WriteToLogFile("IMPORTAT =  ", IMPORTAT, logFilePath, logFileName);

                FINYEARMONTH = dtXML.Rows[0]["FINYEARMONTH"].ToString();
                VERIFIEDFOLDERPATH = dtXML.Rows[0]["VERIFIEDFOLDERPATH"].ToString();
                FOLDERPATH = dtXML.Rows[0]["FOLDERPATH"].ToString();
                YEAREXTENSION = dtXML.Rows[0]["YEAREXTENSION"].ToString();
                SPLITFILEPERIOD = dtXML.Rows[0]["SPLITFILEPERIOD"].ToString();
                COLUMNSEPARATOR = dtXML.Rows[0]["COLUMNSEPARATOR"].ToString();
                FIELDSEPARATOR = dtXML.Rows[0]["FIELDSEPARATOR"].ToString();
                WHOLEFILEFOLDERPATH = dtXML.Rows[0]["WHOLEFILEFOLDERPATH"].ToString();

                DateTime dtDocFrom;
                dtDocFrom = new DateTime();
                // DateTime.Parse uses the machine's current culture, so the FINYEARMONTH text must
                // be in a form that culture reads. The end is twelve months on, less one day: a
                // start on 1 April gives an end on 31 March of the following year. Both ends
                // become the query bounds and the range of day files.
                dtDocFrom = System.DateTime.Parse(FINYEARMONTH);
                DateTime dtDocTo;
                dtDocTo = new DateTime();
                dtDocTo = dtDocFrom.AddMonths(12).AddDays(-1);

                // di is searched for whole export files, while diVerifiedDir, created for each
                // row, receives the day files.
                di = new DirectoryInfo(FOLDERPATH);
                FileStream fileStream;
                string query = "";
                string md5Hash = "";
                // dataToWrite is reset after each line and joinedLines after each day, so no text
                // carries from one file into the next.
                string dataToWrite = "";
                string joinedLines = "";
                string competitionQuery = "";
                string filePrefix = "";

                // conn stays open for the whole reader loop below, and the data queries for each
                // row run on conn1 instead.
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                }
                // When the setting row is missing or its NAME is NULL, COMPANYALIAS keeps the
                // value it already had, and that value goes into every whole-file name pattern
                // below.
                OdbcCommand cmdGetCompanyName = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'COMPANYALIAS'", conn);
                object objCompanyName = cmdGetCompanyName.ExecuteScalar();
                if (objCompanyName != null && objCompanyName != DBNull.Value)
                {
                    COMPANYALIAS = objCompanyName.ToString();
                }
                // Returns one row per active distributor and file setting, ordered by distributor
                // and then FileSequence. FileTypeMaster is joined twice: alias a turns the
                // filetype id into the type code, and alias b turns the FileExtension id into the
                // extension text.
                OdbcCommand sqlCommandQuery = new OdbcCommand("select PDistributor.DistributorId as DistributorId,FileSequence,UPCFromTextFile,UnitFromVolume,ERPCODE,NamingConvension, a.controlid as FileType, b.ControlId as FileExtension, DateFormat from DistributorFileTypeSettings,PDistributor, FileTypemaster a, FileTypeMaster b where PDistributor.DistributorId=DistributorFileTypeSettings.Distributorid and a.id=DistributorFileTypeSettings.filetype and b.id=DistributorFileTypeSettings.FileExtension and pdistributor.IsActive=1  order by pdistributor.DISTRIBUTORid,FileSequence", conn);
                OdbcDataReader dataReader = sqlCommandQuery.ExecuteReader(); ;
                while (dataReader.Read())
                {
                    // Uppercased so that a stored type such as csv still matches the CSV checks.
                    FILETYPE = dataReader["FileType"].ToString().ToUpper();
                    // Kept as stored, like the inspection's: file names match case-sensitively off Windows.
                    FILEEXTENSION = dataReader["FileExtension"].ToString();
                    DISTDATEFORMAT = dataReader["DateFormat"].ToString();
                    DirectoryInfo diVerifiedDir = new DirectoryInfo(VERIFIEDFOLDERPATH);
                    // DIST_ID is read by AddPeriodParameters and by every file name below, so it
                    // must be set before those steps for the same row.
                    DIST_ID = dataReader["DistributorId"].ToString();

                    // Contains also matches inside longer tokens, so one row can run more than one
                    // block. "ADJUSTMENT" is taken out before the "AD" test further down, so it
                    // does not run the retailer block.
                    if ((dataReader["FileSequence"].ToString().Contains("IN")) || (dataReader["FileSequence"].ToString().Contains("SALE")))
                    {
                        filePrefix = "IN";
                        txtToDt.WriteToLogFile("Files Creation Started " + dataReader["ERPCODE"].ToString(), filePrefix, logFilePath, logFileName);
                        string qtySale;
                        // The CASE picks one quantity unit. With UPCFromTextFile = 1, a
                        // SaleQuantity of 24 with txtBPC 12 and bpc 24 gives 24*12/24 = 12. With
                        // UPCFromTextFile = 0, the distributor's UNITFROMVOLUME multiplies by
                        // PItem.Volume. Failing that, QuantityInCase = 1 applies the same
                        // txtBPC/bpc scaling, and the item link's UNITFROMVOLUME multiplies by
                        // Volume. Otherwise the raw quantity is kept.
                        qtySale = "case when UPCFromTextFile = 1 then (SaleQuantity*sales.txtBPC) / bpc " +
                        " when UPCFromTextFile =0 then " +
                        " case when Pdistributor.UNITFROMVOLUME = 1 then SaleQuantity*PItem.Volume " +
                        " when Pdistributor.UNITFROMVOLUME = 0 then " +
                        " case when QuantityInCase=1 then (SaleQuantity*sales.txtBPC) / bpc " +
                        " when ItemLink.UNITFROMVOLUME=1 then SaleQuantity*PItem.Volume else SaleQuantity " +
                        " end " +
                        " end end ";

                        string qtyFee;
                        // The same unit choice as qtySale, applied to FreeQuantity.
                        qtyFee = "case when UPCFromTextFile = 1 then (FreeQuantity*sales.txtBPC) / bpc " +
                       " when UPCFromTextFile =0 then " +
                       " case when Pdistributor.UNITFROMVOLUME = 1 then FreeQuantity*PItem.Volume " +
                       " when Pdistributor.UNITFROMVOLUME = 0 then " +
                       " case when QuantityInCase=1 then (FreeQuantity*sales.txtBPC) / bpc " +
                       " when ItemLink.UNITFROMVOLUME=1 then FreeQuantity*PItem.Volume else FreeQuantity " +
                       " end " +
                       " end end ";

                        // Opened here for the sales query and closed again at the end of this
                        // block.
                        if (conn1.State == System.Data.ConnectionState.Closed)
                        {
                            conn1.Open();
                        }

                        if (FILETYPE == "CSV")
                        {
                            // Single quotes in text columns become two backticks. Dates use SQL
                            // Server style 106, whose day, month abbreviation and year are
                            // separated by spaces, and REPLACE turns those spaces into slashes.
                            // Each transaction query returns these ten columns in the same order
                            // and with the same aliases, so the day filter, the sort and the
                            // positional writing below work alike in every block.
                            query = "SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,REPLACE(CONVERT(CHAR(15), voucherdate, 106),' ','/') as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + qtySale + " as numeric(18,4)) as varchar) as salequantity," +
                            "cast(cast(" + qtyFee + " as numeric(18,4)) as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,REPLACE(CONVERT(CHAR(15), chalandate, 106),' ','/') as chalandate,cast(txtBPC as varchar) as packing," +
                            "cast(PriceToStockiest as numeric(18,2)) as prst " +
                            "FROM sales, pitem, itemlink, Pdistributor " +
                            "where voucherdate>=? and  voucherdate<=? and sales.Distributorid=? " +
                            "and pitem.ItemId=itemlink.TargetId and SALES.ItemId=itemlink.TargetId and sales.DistributorId=itemlink.distributorid " +
                             "and sales.ItemId= pitem.ItemId and sales.ItemCode=itemlink.Code and PDistributor.DistributorId=sales.DistributorId and itemlink.DistributorId=PDistributor.DistributorId " +
                             " and itemlink.Status = '1'  ";

                            // The whole text is lowercased before Replace, which matches
                            // case-sensitively. Every sales and pitem reference, including those
                            // inside the CASE expressions, is therefore pointed at
                            // CompetitionSales and PItemCompetition, while itemlink and
                            // pdistributor stay shared. The copy keeps its three ? marks, giving
                            // six in all.
                            competitionQuery = query.ToLower().Replace("sales", "CompetitionSales").Replace("pitem", "PItemCompetition");

                            // UNION drops rows that are identical across both selects, and the
                            // single ORDER BY applies to the combined result.
                            query = query + " union " + competitionQuery + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                        }

                        OdbcDataAdapter da = new OdbcDataAdapter(query, conn1);
                        // Six values are bound, matching the six ? marks of the union.
                        AddPeriodParameters(da.SelectCommand, dtDocFrom, dtDocTo);
                        // A timeout of 0 lets the full-year query run without a time limit.
                        // Only a CSV row has a query, so for any other type nothing is read
                        // and no day file is written below.
                        da.SelectCommand.CommandTimeout = 0;
                        DataTable dt = new DataTable("Customer");
                        if (FILETYPE == "CSV")
                            da.Fill(dt);

                        if (dataReader["FileType"].ToString().ToUpper() == "CSV")
                        {
                            // Every day that EachDay yields between the two bounds gets a file. A
                            // day with no rows still gets one, left empty, whose name carries the
                            // hash of empty text.
                            foreach (DateTime day in EachDay(dtDocFrom, dtDocTo))
                            {
                                // Int32.Parse drops leading zeros, so a DistributorId of 007 gives
                                // the pattern IN_7_<yyyyMMdd>_*.<ext>. A non-numeric id throws and
                                // ends the run through the catch block. The wildcard finds a file
                                // already written and hashed for that day.
                                string fileNamePattern = filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] fi = diVerifiedDir.GetFiles(fileNamePattern);
                                // Only the first hashed match is deleted. In both branches the new
                                // file is created under the plain name and renamed after writing.
                                if (fi.Length == 0)
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + fi[0].Name);
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                // streamWriter is a field so that the finally block can close a
                                // file left open by an exception.
                                streamWriter = new StreamWriter(fileStream);
                                // Rows are matched by text, so strCommonDateFormat must render the
                                // day exactly as the query's voucherdate column, slashes included.
                                // The sort gives each day file a fixed line order.
                                DataRow[] dr = dt.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow row in dr)
                                {
                                    // The SALES settings table supplies the column count. Each of
                                    // its rows stands for one output column, taken by position
                                    // from the ten selected columns, so more than ten rows would
                                    // index past them and throw.
                                    for (int i = 0; i < dtXMLSales.Rows.Count; i++)
                                    {
                                        // Each value is wrapped in COLUMNSEPARATOR and followed by
                                        // FIELDSEPARATOR. With a double quote and a comma, values
                                        // A and B give "A","B", and then Substring drops the one
                                        // trailing comma. FIELDSEPARATOR is therefore expected to
                                        // be a single character.
                                        dataToWrite = dataToWrite + COLUMNSEPARATOR + row[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    dataToWrite = dataToWrite.Substring(0, dataToWrite.Length - 1);
                                    streamWriter.WriteLine(dataToWrite);
                                    // The hashed text is the lines joined with no line breaks, not
                                    // the bytes written to the file.
                                    joinedLines += dataToWrite;
                                    dataToWrite = "";
                                }
                                // The file must be closed before File.Move can rename it.
                                streamWriter.Close();
                                fileStream.Close();
                                md5Hash = getMd5Hash(joinedLines);
                                // The final name adds the hash before the extension, as in
                                // IN_7_<yyyyMMdd>_<hash>.<ext>. This is the form that the wildcard
                                // search above finds on the next run.
                                File.Move(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION,
                                    VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + md5Hash + "." + FILEEXTENSION);

                                joinedLines = "";
                            }
                        }

                        // The whole file for this ERPCODE is copied over any file of the same name
                        // in WHOLEFILEFOLDERPATH and then deleted. This moves it even when the
                        // target already exists.
                        foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_" + dataReader["ERPCODE"].ToString() + "_SALE." + FILEEXTENSION))
                        {
                            if (File.Exists(FOLDERPATH + "/" + fi.Name))
                            {
                                File.Copy(FOLDERPATH + "/" + fi.Name, WHOLEFILEFOLDERPATH + "/" + fi.Name, true);
                                File.Delete(FOLDERPATH + "/" + fi.Name);
                            }
                        }
                        conn1.Close();
                    }

                    // Purchases follow the sales steps but read PURCHASES, with SupplierCode as
                    // vendorcode and billnumber and billdate as the chalan columns. They keep the
                    // sales aliases such as salequantity, so the same day filter and sort apply.
                    if ((dataReader["FileSequence"].ToString().Contains("DN")) || (dataReader["FileSequence"].ToString().Contains("PURCHASE")))
                    {
                        filePrefix = "DN";
                        txtToDt.WriteToLogFile("Files Creation Started " + dataReader["ERPCODE"].ToString(), filePrefix, logFilePath, logFileName);

                        string qtyPurchase;
                        // The same unit choice as qtySale, scaled by PURCHASES.txtBPC for
                        // PurchaseQuantity.
                        qtyPurchase = "case when UPCFromTextFile = 1 then (PurchaseQuantity*PURCHASES.txtBPC) / bpc " +
                        " when UPCFromTextFile =0 then " +
                        " case when Pdistributor.UNITFROMVOLUME = 1 then PurchaseQuantity*PItem.Volume " +
                        " when Pdistributor.UNITFROMVOLUME = 0 then " +
                        " case when QuantityInCase=1 then (PurchaseQuantity*PURCHASES.txtBPC) / bpc " +
                        " when ItemLink.UNITFROMVOLUME=1 then PurchaseQuantity*PItem.Volume else PurchaseQuantity " +
                        " end " +
                        " end end ";
                        string qtyPFee;
                        // The same unit choice applied to the purchase FreeQuantity.
                        qtyPFee = "case when UPCFromTextFile = 1 then (FreeQuantity*PURCHASES.txtBPC) / bpc " +
                       " when UPCFromTextFile =0 then " +
                       " case when Pdistributor.UNITFROMVOLUME = 1 then FreeQuantity*PItem.Volume " +
                       " when Pdistributor.UNITFROMVOLUME = 0 then " +
                       " case when QuantityInCase=1 then (FreeQuantity*PURCHASES.txtBPC) / bpc " +
                       " when ItemLink.UNITFROMVOLUME=1 then FreeQuantity*PItem.Volume else FreeQuantity " +
                       " end " +
                       " end end ";
                        if (conn.State == System.Data.ConnectionState.Closed)
                        {
                            conn1.Open();
                        }

                        if (FILETYPE == "CSV")
                        {
                            query = "SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,REPLACE(CONVERT(CHAR(15), voucherdate, 106),' ','/') as voucherdate,replace(SupplierCode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + qtyPurchase + " as numeric(18,4)) as varchar) as salequantity," +
                            "cast(cast(" + qtyPFee + " as numeric(18,4)) as varchar) as freequantity,replace(billnumber,'''','``') as chalannumber,REPLACE(CONVERT(CHAR(15), billdate, 106),' ','/') as chalandate,cast(txtBPC as varchar) as packing," +
                            "cast(PriceToStockiest as numeric(18,2)) as prst " +
                            "FROM PURCHASES, pitem, itemlink, Pdistributor " +
                            "where voucherdate>=? and  voucherdate<=? and " +
                            "PURCHASES.Distributorid=? and pitem.ItemId=itemlink.TargetId and PURCHASES.ItemId=itemlink.TargetId and PURCHASES.DistributorId=itemlink.distributorid " +
                             " and PURCHASES.ItemId= pitem.ItemId and PURCHASES.ItemCode=itemlink.Code and PDistributor.DistributorId=PURCHASES.DistributorId and itemlink.DistributorId=PDistributor.DistributorId " +
                             " and itemlink.Status = '1' ";

                            // Because the text is lowercased first, each purchases and pitem
                            // reference becomes CompetitionPURCHASES and PItemCompetition.
                            competitionQuery = query.ToLower().Replace("purchases", "CompetitionPURCHASES").Replace("pitem", "PItemCompetition");

                            query = query + " union " + competitionQuery + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                        }

                        // Fill opens conn1 itself if it is closed and closes it again afterwards.
                        // This query therefore runs even though conn1 was closed at the end of the
                        // sales block.
                        OdbcDataAdapter da = new OdbcDataAdapter(query, conn1);
                        AddPeriodParameters(da.SelectCommand, dtDocFrom, dtDocTo);
                        da.SelectCommand.CommandTimeout = 0;
                        DataTable dt = new DataTable("Customer");
                        if (FILETYPE == "CSV")
                            da.Fill(dt);

                        if (dataReader["FileType"].ToString().ToUpper() == "CSV")
                        {
                            foreach (DateTime day in EachDay(dtDocFrom, dtDocTo))
                            {
                                string fileNamePattern = filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] fi = diVerifiedDir.GetFiles(fileNamePattern);
                                if (fi.Length == 0)
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + fi[0].Name);
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fileStream);
                                DataRow[] dr = dt.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow row in dr)
                                {
                                    // The column count here comes from the PURCHASE settings
                                    // table.
                                    for (int i = 0; i < dtXMLPurchase.Rows.Count; i++)
                                    {
                                        dataToWrite = dataToWrite + COLUMNSEPARATOR + row[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    dataToWrite = dataToWrite.Substring(0, dataToWrite.Length - 1);
                                    streamWriter.WriteLine(dataToWrite);
                                    joinedLines += dataToWrite;
                                    dataToWrite = "";
                                }
                                streamWriter.Close();
                                fileStream.Close();
                                md5Hash = getMd5Hash(joinedLines);
                                File.Move(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION,
                                    VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + md5Hash + "." + FILEEXTENSION);

                                joinedLines = "";
                            }
                        }

                        // Each file was just found by GetFileSystemInfos, so it is copied and
                        // deleted without a further existence check.
                        foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_" + dataReader["ERPCODE"].ToString() + "_PURCHASE." + FILEEXTENSION))
                        {
                            File.Copy(FOLDERPATH + "/" + fi.Name, WHOLEFILEFOLDERPATH + "/" + fi.Name, true);
                            File.Delete(FOLDERPATH + "/" + fi.Name);
                        }
                    }

                    // Other transactions read OTHERTRANSACTION with the same column layout as
                    // sales. The whole file searched for here is the one named _ADJUSTMENT.
                    if ((dataReader["FileSequence"].ToString().Contains("OT")) || (dataReader["FileSequence"].ToString().Contains("ADJUSTMENT")))
                    {
                        filePrefix = "OT";
                        txtToDt.WriteToLogFile("Files Creation Started " + dataReader["ERPCODE"].ToString(), filePrefix, logFilePath, logFileName);
                        string qtyTrans;
                        qtyTrans = "case when UPCFromTextFile = 1 then (SaleQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                        " when UPCFromTextFile =0 then " +
                        " case when Pdistributor.UNITFROMVOLUME = 1 then SaleQuantity*PItem.Volume " +
                        " when Pdistributor.UNITFROMVOLUME = 0 then " +
                        " case when QuantityInCase=1 then (SaleQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                        " when ItemLink.UNITFROMVOLUME=1 then SaleQuantity*PItem.Volume else SaleQuantity " +
                        " end " +
                        " end end ";

                        string qtyTFee;
                        qtyTFee = "case when UPCFromTextFile = 1 then (FreeQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                       " when UPCFromTextFile =0 then " +
                       " case when Pdistributor.UNITFROMVOLUME = 1 then FreeQuantity*PItem.Volume " +
                       " when Pdistributor.UNITFROMVOLUME = 0 then " +
                       " case when QuantityInCase=1 then (FreeQuantity*OTHERTRANSACTION.txtBPC) / bpc " +
                       " when ItemLink.UNITFROMVOLUME=1 then FreeQuantity*PItem.Volume else FreeQuantity " +
                       " end " +
                       " end end ";

                        if (conn.State == System.Data.ConnectionState.Closed)
                        {
                            conn1.Open();
                        }

                        if (FILETYPE == "CSV")
                        {
                            query = "SELECT distinct replace(Vouchernumber,'''','``') as Vouchernumber,REPLACE(CONVERT(CHAR(15), voucherdate, 106),' ','/') as voucherdate,replace(customercode,'''','``') as vendorcode,replace(itemcode,'''','``') as productcode,cast(cast(" + qtyTrans + " as numeric(18,4)) as varchar) as salequantity," +
                            "cast(cast(" + qtyTFee + " as numeric(18,4)) as varchar) as freequantity,replace(chalannumber,'''','``') as chalannumber,REPLACE(CONVERT(CHAR(15), chalandate, 106),' ','/') as  chalandate,cast(txtBPC as varchar) as packing," +
                            "cast(PriceToStockiest as numeric(18,2)) as prst " +
                            "FROM OTHERTRANSACTION, pitem, itemlink, Pdistributor " +
                            "where voucherdate>=? and  voucherdate<=? and " +
                            "OTHERTRANSACTION.Distributorid=? and pitem.ItemId=itemlink.TargetId and OTHERTRANSACTION.ItemId=itemlink.TargetId and OTHERTRANSACTION.DistributorId=itemlink.distributorid " +
                             " and OTHERTRANSACTION.ItemId= pitem.ItemId and OTHERTRANSACTION.ItemCode=itemlink.Code and PDistributor.DistributorId=OTHERTRANSACTION.DistributorId and itemlink.DistributorId=PDistributor.DistributorId " +
                             " and itemlink.Status = '1' ";

                            // Each othertransaction and pitem reference in the lowercased text is
                            // pointed at the competition tables.
                            competitionQuery = query.ToLower().Replace("othertransaction", "CompetitionOTHERTRANSACTION").Replace("pitem", "PItemCompetition");

                            query = query + " union " + competitionQuery + " order by voucherdate, vouchernumber, vendorcode, productcode, SaleQuantity ";
                        }


                        OdbcDataAdapter da = new OdbcDataAdapter(query, conn1);
                        AddPeriodParameters(da.SelectCommand, dtDocFrom, dtDocTo);
                        da.SelectCommand.CommandTimeout = 0;
                        DataTable dt = new DataTable("Customer");
                        if (FILETYPE == "CSV")
                            da.Fill(dt);

                        if (dataReader["FileType"].ToString().ToUpper() == "CSV")
                        {
                            foreach (DateTime day in EachDay(dtDocFrom, dtDocTo))
                            {
                                string fileNamePattern = filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_*." + FILEEXTENSION;
                                FileInfo[] fi = diVerifiedDir.GetFiles(fileNamePattern);
                                if (fi.Length == 0)
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                else
                                {
                                    File.Delete(VERIFIEDFOLDERPATH + "\\" + fi[0].Name);
                                    fileStream = File.Create(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION);
                                }
                                streamWriter = new StreamWriter(fileStream);
                                DataRow[] dr = dt.Select(" voucherdate = '" + day.Date.ToString(strCommonDateFormat, CultureInfo.InvariantCulture) + "'", "vouchernumber ASC,voucherdate ASC,vendorcode ASC,productcode ASC,salequantity ASC");
                                foreach (DataRow row in dr)
                                {
                                    // The column count here comes from the OTHERTRANS settings
                                    // table.
                                    for (int i = 0; i < dtXMLOtherTrans.Rows.Count; i++)
                                    {
                                        dataToWrite = dataToWrite + COLUMNSEPARATOR + row[i].ToString() + COLUMNSEPARATOR + FIELDSEPARATOR;
                                    }
                                    dataToWrite = dataToWrite.Substring(0, dataToWrite.Length - 1);
                                    streamWriter.WriteLine(dataToWrite);
                                    joinedLines += dataToWrite;
                                    dataToWrite = "";
                                }
                                streamWriter.Close();
                                fileStream.Close();
                                md5Hash = getMd5Hash(joinedLines);
                                File.Move(VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "." + FILEEXTENSION,
                                    VERIFIEDFOLDERPATH + "\\" + filePrefix + "_" + Int32.Parse(DIST_ID).ToString() + "_" + day.Date.ToString("yyyyMMdd") + "_" + md5Hash + "." + FILEEXTENSION);

                                joinedLines = "";
                            }
                        }

                        foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_" + dataReader["ERPCODE"].ToString() + "_ADJUSTMENT." + FILEEXTENSION))
                        {
                            File.Copy(FOLDERPATH + "/" + fi.Name, WHOLEFILEFOLDERPATH + "/" + fi.Name, true);
                            File.Delete(FOLDERPATH + "/" + fi.Name);
                        }
                        conn1.Close();
                    }
                    if ((dataReader["FileSequence"].ToString().Replace("ADJUSTMENT", "").Contains("AD")) || (dataReader["FileSequence"].ToString().Contains("RETAILER")))
                    {
                        txtToDt.WriteToLogFile("Files Creation Started " + dataReader["ERPCODE"].ToString(), "AD", logFilePath, logFileName);
                        // Retailer files are handled only when NamingConvension is 2 and the type
                        // is CSV. Other rows take no action in this block beyond the log line.
                        if (Convert.ToString(dataReader["NamingConvension"]) == "2")
                        {

                            if (dataReader["FileType"].ToString().ToUpper() == "CSV")
                            {
                                foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_" + dataReader["ERPCODE"].ToString() + "_RETAILER." + FILEEXTENSION))
                                {
                                    // Only a true result from validateADPRFileCSV leads to the
                                    // split and the move. A file that returns false stays in
                                    // FOLDERPATH.
                                    bool validateSuccess = validateADPRFileCSV(FOLDERPATH, CUSTOMER, fi.Name, dtXMLRetailer, "AD");
                                    if (validateSuccess)
                                    {

                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect AD file", logFilePath, logFileName);
                                        // SPLITFILEPERIOD must equal DAY exactly, in upper case,
                                        // for the split to run; otherwise the file is only moved.
                                        // Here the id is padded to two digits, so 7 becomes 07
                                        // while 123 stays 123, unlike the unpadded id in the
                                        // transaction file names.
                                        if (SPLITFILEPERIOD == "DAY")
                                            splitFileDaywiseNewNaming(FOLDERPATH, fi.Name, Int32.Parse(DIST_ID).ToString().PadLeft(2, '0'), dtXMLRetailer, "AD");

                                        // The copy overwrites any existing target before the
                                        // delete, so the file leaves FOLDERPATH only after it has
                                        // passed the check.
                                        File.Copy(FOLDERPATH + "/" + fi.Name, WHOLEFILEFOLDERPATH + "/" + fi.Name, true);
                                        File.Delete(FOLDERPATH + "/" + fi.Name);

                                    }
                                }
                            }
                        }
                    }

                    // "PR" is also found inside PRODUCT, so either token runs this block, and it
                    // runs once.
                    if ((dataReader["FileSequence"].ToString().Contains("PR")) || (dataReader["FileSequence"].ToString().Contains("PRODUCT")))
                    {
                        txtToDt.WriteToLogFile("Files Creation Started " + dataReader["ERPCODE"].ToString(), "PR", logFilePath, logFileName);
                        if (Convert.ToString(dataReader["NamingConvension"]) == "2")
                        {

                            if (dataReader["FileType"].ToString().ToUpper() == "CSV")
                            {
                                foreach (FileInfo fi in di.GetFileSystemInfos(COMPANYALIAS + "_" + dataReader["ERPCODE"].ToString() + "_PRODUCT." + FILEEXTENSION))
                                {

                                    // The same gate as the retailer step, using the PRODUCT layout
                                    // and the PR code.
                                    bool validateSuccess = validateADPRFileCSV(FOLDERPATH, CUSTOMER, fi.Name, dtXMLProduct, "PR");
                                    if (validateSuccess)
                                    {

                                        txtToDt.WriteToLogFile("MainForm_Load ", "Perfect PR file", logFilePath, logFileName);
                                        // The split receives the same two-digit padded id as in
                                        // the retailer step.
                                        if (SPLITFILEPERIOD == "DAY")
                                            splitFileDaywiseNewNaming(FOLDERPATH, fi.Name, Int32.Parse(DIST_ID).ToString().PadLeft(2, '0'), dtXMLProduct, "PR");

                                        File.Copy(FOLDERPATH + "/" + fi.Name, WHOLEFILEFOLDERPATH + "/" + fi.Name, true);
                                        File.Delete(FOLDERPATH + "/" + fi.Name);

                                    }
                                }
                            }
                        }
                    }
                }
                // Reached only when every reader row has finished without an exception.
                txtToDt.WriteToLogFile("splitFileDaywiseFromDBaseFirstTime ", "Ended", logFilePath, logFileName);

                conn.Close();
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining reader rows and is logged under "importFiles".
                // The finally block still closes conn and the day file being written.
                txtToDt.WriteToAppLogFile("importFiles ", ex.Message);
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
                // Closing a writer that the day loop has already closed has no further effect.
                if (streamWriter != null)
                    streamWriter.Close();
            }
        }

        /// <summary>
        /// OdbcCommand binds ? marks by position and ignores parameter names, so only the order
        /// matters. The order is from, to and distributor for the first select, then the same three
        /// for the competition select.
        /// </summary>
        private void AddPeriodParameters(OdbcCommand command, DateTime dtDocFrom, DateTime dtDocTo)
        {
            // The query is a union of two selects, each taking the same three values.
            for (int pass = 0; pass < 2; pass++)
            {
                // Dates are sent as text formatted in the invariant culture, so the month
                // abbreviation is English on any machine. The conversion of that text is left to
                // the database.
                command.Parameters.AddWithValue("@fromDate" + pass, dtDocFrom.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("@toDate" + pass, dtDocTo.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture));
                // DIST_ID belongs to the current reader row and is sent as its original text,
                // leading zeros included.
                command.Parameters.AddWithValue("@distId" + pass, DIST_ID);
            }
        }

        /// <summary>
        /// Returns the first other process with the same process name that runs the same program
        /// file, compared without case, or a program in the same top-level folder under the root.
        /// It returns null when IsFileCheckFromPortal is set or no such process exists. For
        /// example, C:\ClientA\bin\app.exe and D:\ClientA\tools\app.exe differ in path but share
        /// ClientA, so the other process is returned.
        /// </summary>
        public Process RunningInstance()
        {
            if (!IsFileCheckFromPortal)
            {
                Process currentProcess = Process.GetCurrentProcess();
                // GetProcessesByName also returns this process, and the Id check below skips it.
                Process[] allProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
                string strRunningProcess = string.Empty;
                string strCurrentProcess = ProgramFile(currentProcess);
                // The root, such as "C:\" or "/", is removed, so the text up to the next separator
                // is the client folder. "C:\ClientA\bin\x.exe" gives "ClientA". An executable
                // placed directly at the root has no further separator, so IndexOf returns -1 and
                // Substring throws.
                string strCurrentFolderMain = strCurrentProcess.Substring(Path.GetPathRoot(strCurrentProcess).Length);
                string strCurrentClientFolder = strCurrentFolderMain.Substring(0, strCurrentFolderMain.IndexOf(Path.DirectorySeparatorChar));
                foreach (Process process in allProcesses)
                {
                    if (process.Id != currentProcess.Id)
                    {
                        strRunningProcess = ProgramFile(process);
                        string strRunningFolderMain = strRunningProcess.Substring(Path.GetPathRoot(strRunningProcess).Length);
                        string strRunningClientFolder = strRunningFolderMain.Substring(0, strRunningFolderMain.IndexOf(Path.DirectorySeparatorChar));
                        txtToDt.WriteToLogFile("strRunningClientFolder ", strRunningClientFolder, logFilePath, logFileName);
                        txtToDt.WriteToLogFile("strCurrentClientFolder ", strCurrentClientFolder, logFilePath, logFileName);
                        // Full paths are compared ignoring case, but client folders use ordinal,
                        // case-sensitive equality, so ClientA and clienta count as different
                        // clients.
                        if (strCurrentProcess.ToLower() != strRunningProcess.ToLower())
                        {
                            if (strRunningClientFolder == strCurrentClientFolder)
                            {
                                txtToDt.WriteToLogFile("Inside process ", "process client same ", logFilePath, logFileName);
                                return process;
                            }
                        }
                        else
                        {
                            txtToDt.WriteToLogFile("Inside process ", "process path same", logFilePath, logFileName);
                            return process;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The program file a process runs: its main module, or under Mono, where the main module
        /// is the runtime itself, the .exe named on its command line.
        /// </summary>
        static string ProgramFile(Process process)
        {
            // Type.GetType("Mono.Runtime") is non-null only under the Mono runtime. Elsewhere the
            // main module is the program itself.
            if (Type.GetType("Mono.Runtime") == null) return process.MainModule.FileName;
            // /proc/<pid>/cmdline holds the arguments separated by NUL characters, and the first
            // one ending in .exe, in any letter case, is taken.
            string exe = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0').FirstOrDefault(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
            // Path.GetFullPath resolves a relative name against this process's current directory.
            // When no argument ends in .exe, the main module's path is returned.
            return exe == null ? process.MainModule.FileName : Path.GetFullPath(exe);
        }
    }

}
