/*
 * Removes the stored data of one distributor's file, both in the database and on disk, and copies
 * received files into a backup folder. DelTransOfDistributor archives and then deletes transaction
 * rows for one file type and voucher date inside a single SQL Server transaction.
 * DelFromSplitFileInfo deletes matching SPLITFILEINFO rows over ODBC, and DelFileFromFolder and
 * CopyFileFromFolder work on files in folders. Each method returns an empty string on success and
 * a message carrying the exception text on failure, so callers must check the returned string.
 * Opening the SQL Server connection in DelTransOfDistributor happens outside its try block and can
 * still throw.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using System.Net.Mail;


namespace FileInspectionLibrary
{
   public class IFICommonClass
    {
       /// <summary>
       /// strError and strQuery belong to the instance and are reset at the start of each method,
       /// so calls on one instance overwrite each other's values.
       /// </summary>
       private String strError;
       private String strQuery;
       private string workingDirectory;
       private static System.IO.FileStream writer;
       private String logFile;
       private System.IO.StreamWriter streamWriter;
       #region 4.   DELETE Data

       #region 4.1  DELETE File Data from Database.
       /// <summary>
       /// This Function is used to delete data of file in Transaction Table as per given file type.
       /// </summary>
       /// <param name="strDistId"></param>
       /// <param name="strFileType"></param>
       /// <param name="strdateTime"></param>
       /// <param name="conn"></param>
       /// <param name="ConString"></param>
       /// <returns></returns>
       public String DelTransOfDistributor(String strDistId, String strFileType, String strdateTime, OdbcConnection conn,String ConString)
       {
           // All statements run through one command, in one transaction, on a new connection built
           // from ConString. An unmatched file type runs no statements, commits an empty
           // transaction and returns an empty string.
           int recordsAffected = 0;
           int id = 0;
           strQuery = String.Empty;
           strError = String.Empty;
           using (SqlConnection SqlConnection = new SqlConnection(ConString))
           {
               // Open and BeginTransaction sit outside the try, so a connection failure throws to
               // the caller instead of coming back as text.
               SqlConnection.Open();
               SqlCommand command = SqlConnection.CreateCommand();
               SqlTransaction transaction = SqlConnection.BeginTransaction();
               command.Connection = SqlConnection;
               command.Transaction = transaction;
               // The two parameters are bound once and reused by every statement below. A null id
               // or date is bound as an empty string rather than as DBNull.
               command.Parameters.AddWithValue("@DistributorId", strDistId ?? String.Empty);
               command.Parameters.AddWithValue("@VoucherDate", strdateTime ?? String.Empty);
               try
               {

                   // ToUpper makes the match case-insensitive, so "in" selects this branch too. A
                   // null file type throws here, inside the try, and comes back as error text
                   // after the rollback.
                   if (strFileType.ToUpper() == "IN")
                   {
                    
                       // Each archive insert copies every column of the source rows and appends
                       // GETDATE() as one more column. Each _IFI_Deleted table therefore needs the
                       // source's columns in the same order, plus one trailing column for the
                       // deletion time.
                       strQuery = "Insert into SALES_IFI_Deleted select *,GETDATE() from Sales where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       // A timeout of 0 lets the statement run without a time limit.
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into CompetitionSALES_IFI_Deleted select *,GETDATE() from CompetitionSALES where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into SALES_EXCEPTION_IFI_Deleted select *,GETDATE() from SALES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into COMPETITIONSALES_EXCEPTION_IFI_Deleted select *,GETDATE() from COMPETITIONSALES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       // The deletes come after all four archive copies, so rows are removed only
                       // once they are saved. If any statement fails, the rollback also undoes the
                       // copies.
                       strQuery = "Delete from Sales where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from CompetitionSALES where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from SALES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from COMPETITIONSALES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();
                   }
                   // DN and OT follow the same archive-then-delete order on the purchase and
                   // other-transaction tables. The three checks are separate ifs, but only one
                   // value can match.
                   if (strFileType.ToUpper() == "DN")
                   {
                       strQuery = "Insert into Purchases_IFI_Deleted select *,GETDATE() from Purchases where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into CompetitionPurchases_IFI_Deleted select *,GETDATE() from CompetitionPurchases where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into PURCHASES_EXCEPTION_IFI_Deleted select *,GETDATE() from PURCHASES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into COMPETITIONPURCHASES_EXCEPTION_IFI_Deleted select *,GETDATE() from COMPETITIONPURCHASES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from Purchases where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from CompetitionPurchases where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from PURCHASES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from COMPETITIONPURCHASES_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();


                   }

                   if (strFileType.ToUpper() == "OT")
                   {
                       strQuery = "Insert into OtherTransaction_IFI_Deleted select *,GETDATE() from OtherTransaction where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into competitionOtherTransaction_IFI_Deleted select *,GETDATE() from competitionOtherTransaction where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into COMPETITIONOTHERTRANSACTION_EXCEPTION_IFI_Deleted select *,GETDATE() from COMPETITIONOTHERTRANSACTION_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Insert into OTHERTRANSACTION_EXCEPTION_IFI_Deleted select *,GETDATE() from OTHERTRANSACTION_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from OtherTransaction where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from competitionOtherTransaction where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from OTHERTRANSACTION_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();

                       strQuery = "Delete from COMPETITIONOTHERTRANSACTION_EXCEPTION where DistributorId = @DistributorId and VoucherDate = @VoucherDate";
                       command.CommandText = strQuery;
                       command.CommandTimeout = 0;
                       command.ExecuteNonQuery();
                   }

                   transaction.Commit();
                   return strError;
               }
               catch (Exception e)
               {
                   // strQuery still holds the statement that was running, so the message names the
                   // query that failed.
                   strError = "Exception Query - " + strQuery + "." + e.ToString();
                   try
                   {

                       // A failure during rollback is swallowed, so the original error text is
                       // still returned.
                       transaction.Rollback();
                   }
                   catch (Exception)
                   {
                   }
                   return strError;
               }

           }
       }
       #endregion

    

       #region 4.2  Delete File from Folder.
       /// <summary>
       /// This Function is used to Delete files from the Specified Path.
       /// </summary>
       /// <param name="strdistId"></param>
       /// <param name="strFileType"></param>
       /// <param name="fileNamedate"></param>
       /// <param name="strFileHashCode"></param>
       /// <param name="backupTxtFilePath"></param>
       /// <returns></returns>
       public String DelFileFromFolder(String strdistId, String strFileType, String fileNamedate, String strFileHashCode, String backupTxtFilePath)
       {
           // Deletes every file in backupTxtFilePath whose name begins with a prefix built from
           // the file type, distributor id and date, joined by underscores, plus the hash when one
           // is given. Example: "IN", "D7", "X" and hash "H1" give the prefix "IN_D7_X_H1".
           // Without a hash, the prefix "IN_D7_X" removes the files for every hash on that date.
           String strfileName = string.Empty;
           strError = String.Empty;
           try
           {

               DirectoryInfo dataDir = new DirectoryInfo(backupTxtFilePath);
               // The listing is taken once, before any deletion. A missing folder throws here and
               // is returned as error text.
               FileInfo[] fileInfo = dataDir.GetFiles("*.*");
               if (!String.IsNullOrEmpty(strFileHashCode))
               {
                   strfileName = strFileType + "_" + strdistId + "_" + fileNamedate + "_" + strFileHashCode;

                   foreach (FileInfo file in fileInfo)
                   {
                       // StartsWith is a plain prefix test, so "IN_D7_X" also matches a name such
                       // as "IN_D7_X9.txt".
                       if (file.Name.ToString().StartsWith(strfileName))
                       {
                           string file1 = backupTxtFilePath + "\\" + file.Name.ToString();
                           // Deletions already done are not undone if a later one fails.
                           File.Delete(file1);
                       }
                   }

               }
               else
               {
                   strfileName = strFileType + "_" + strdistId + "_" + fileNamedate;

                   foreach (FileInfo files in fileInfo)
                   {
                       if (files.Name.ToString().StartsWith(strfileName))
                       {
                           string file1 = backupTxtFilePath + "\\" + files.Name.ToString();
                           File.Delete(file1);
                       }

                   }
               }
               return strError;

           }
           catch (Exception e)
           {
               // The path in the message ends with the prefix, not with the name of the file that
               // failed.
               strError = "Exception in file of path " + backupTxtFilePath + "\\" + strfileName + "." + e.ToString();
               return strError;
           }

       }
       #endregion

       #region 4.3  Delete File from database Table.
       /// <summary>
       /// this function is used to delete file info from database table.
       /// </summary>
       /// <param name="strdistId"></param>
       /// <param name="strFileType"></param>
       /// <param name="fileNamedate"></param>
       /// <param name="strFileHashCode"></param>
       /// <param name="conn"></param>
       /// <param name="ConString"></param>
       /// <returns></returns>
       public String DelFromSplitFileInfo(String strdistId, String strFileType, String fileNamedate, String strFileHashCode, OdbcConnection conn ,string ConString)
       {

           // Opens its own ODBC connection from ConString, replacing the connection passed in, and
           // closes it in finally whether or not the delete succeeds.
           strQuery = String.Empty;
           strError = String.Empty;
           try
           {

               conn = new OdbcConnection(ConString);
               conn.Open();

               if (!String.IsNullOrEmpty(strFileHashCode))
               {
                   // ODBC binds ? placeholders by position, not by name, so the parameters below
                   // must be added in the order DISTRIBUTOR, FILETYPE, DATE, HASHCODE.
                   strQuery = "Delete from SPLITFILEINFO where DISTRIBUTOR = ? and FILETYPE = ? and DATE = ? and HASHCODE = ?";

               }
               else
               {
                   strQuery = "Delete from SPLITFILEINFO where DISTRIBUTOR = ? and FILETYPE = ? and DATE = ?";
               }

               OdbcCommand command = new OdbcCommand();
               command.Connection = conn;
               command.Parameters.AddWithValue("DISTRIBUTOR", strdistId ?? String.Empty);
               command.Parameters.AddWithValue("FILETYPE", strFileType ?? String.Empty);
               command.Parameters.AddWithValue("DATE", fileNamedate ?? String.Empty);
               // The hash parameter is added under the same test that chose the four-placeholder
               // query, which keeps the parameter count equal to the placeholder count.
               if (!String.IsNullOrEmpty(strFileHashCode))
                   command.Parameters.AddWithValue("HASHCODE", strFileHashCode);

               command.CommandText = strQuery;
               command.ExecuteNonQuery();

               return strError;
           }
           catch (Exception e)
           {
               strError = "Exception Query - " + strQuery + "." + e.ToString();
               return strError;
           }

           finally
           {

               // This closes the connection opened above; the caller's variable still refers to
               // its own object.
               conn.Close();

           }


       }
       #endregion

       #region 4.4  COPY file From folder.
       public String CopyFileFromFolder(String strFileDistId, String strFileType, String strFileDate, String strHashcode, String backupTxtFilePath, String strReceiveFinalPath, string strfileName)
       {
           strError = String.Empty;
           try
           {
               // Copies strfileName from strReceiveFinalPath into backupTxtFilePath. The true
               // argument overwrites any backup of the same name.
               File.Copy(strReceiveFinalPath + "\\" + strfileName, backupTxtFilePath + "\\" + strfileName,true);
               return strError;

           }
           catch (Exception e)
           {
               // The message gives both full paths, source and backup, followed by the exception
               // text.
               strError = "source file path " + strReceiveFinalPath + "\\" + strfileName + "  Backup FilePath - " + backupTxtFilePath + "\\" + strfileName + "." + e.ToString();
               return strError;
           }



       }
       #endregion

       #endregion

       public IFICommonClass()
       {
           strError = String.Empty;
           strQuery = string.Empty;
           workingDirectory = String.Empty;
           // The file name is fixed from today's date when the object is built, so an instance
           // kept past midnight still carries the earlier day's name.
           logFile = "\\InspectionLog_" + DateTime.Today.Date.ToString("yyyyMMdd") + ".txt";

       }
    }
}
