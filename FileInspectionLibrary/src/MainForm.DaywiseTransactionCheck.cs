/*
 * Reconciles each IN, DN or OT transaction file in the given receive folder against three sources:
 * rows in SPLITFILEINFO, files in the backup text folder named by the BACKUPTXTPATH setting, and
 * rows in the transaction tables for that file type. For each file name it parses type,
 * distributor, date and hash, collects presence flags from those sources, and then picks one case
 * from a fixed chain. That case deletes database rows, deletes backup files or copies the file to
 * the backup folder through ifiCommonClass. Each call returns a status string, which the matching
 * LogOf method turns into an info or error log entry. The shared connection conn is opened and
 * closed around each query group, and the finally block closes it if an exception left it open.
 */
using Ionic.Zip;
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Security.Cryptography;

namespace FileInspectionLibrary
{
    public partial class MainForm
    {
        /// <summary>
        /// Method is used to check files store in DW Transaction Folder
        /// with respect to SF,BANT,BOTH And NONE
        /// </summary>
        public void DaywiseTransactionCheck(string strReceiveFinalPath)
        {
            // These hold the parts of the current file name and the backup folder path. They are
            // declared once and overwritten for each file in the loop.
            string strFileName = string.Empty,
                strFileType = string.Empty,
                strFilenameDistId = string.Empty,
                strFileNameDate = string.Empty,
                strFileNameHashCode = string.Empty,
                strQuery = string.Empty,
                strFileDayPrefix = string.Empty,
                backupTxtFilePath = string.Empty;
            // recordFlag gates the whole scan on the backup folder existing. The other flags
            // describe a single receive file and are reset to false at the start of each
            // iteration, so values from the previous file never reach the case choice.
            bool recordFlag = true,
                FileInSF = false,
                FileInSF_SFInfoEntry = false,
                fileInBant = false,
                fileInBantTemp = false,
                fileInTransTable = false,
                dbSFInfoEntry = false,
                dbBackupTXTPathFlag = false,
                dbCopyFileToBackupTxtPathFlag = false,
                dbDeleteDataFlag = false;
            string tempSFName;
            try
            {
                genericLogger.GenericError("DayWise Transaction check Started", "Info", "DaywiseTransactionCheck()");

                // conn is a class member shared with the ifiCommonClass calls below. It is closed
                // again right after this lookup because the per-file loop opens it for each query
                // group.
                conn.Open();
                OdbcCommand sqlcmd = new OdbcCommand("SELECT NAME FROM SETTINGS WHERE ID = 'BACKUPTXTPATH'", conn);

                // ExecuteScalar returns null when no settings row matches and DBNull when NAME is
                // null. In both cases backupTxtFilePath stays empty and the Directory.Exists check
                // below fails.
                object backupFileResult = sqlcmd.ExecuteScalar();
                if (backupFileResult != null && backupFileResult != DBNull.Value)
                {
                    backupTxtFilePath = backupFileResult.ToString();
                }
                conn.Close();
                // An empty or missing backup path stops all processing. The two log lines record
                // the same path, once as a missing folder and once as a missing setting.
                if (!Directory.Exists(backupTxtFilePath))
                {
                    recordFlag = false;
                    genericLogger.GenericError("Folder does not Exist :" + backupTxtFilePath, "Caution", "DaywiseTransactionCheck()");
                    genericLogger.GenericError("Settings does not Exist :" + backupTxtFilePath, "Caution", "DaywiseTransactionCheck()");
                }
                if (recordFlag)
                {
                    DirectoryInfo dirInfoBantPath = new DirectoryInfo(backupTxtFilePath);
                    // The backup folder is listed once, before the loop. Files that are deleted
                    // from it or copied into it during this run are therefore not seen by later
                    // iterations.
                    FileInfo[] dirInfoBantFile = dirInfoBantPath.GetFiles("*.*");
                    DirectoryInfo dirInfoReceiveFinalPath = new DirectoryInfo(strReceiveFinalPath);
                    FileInfo[] dirInfoReceiveFinal = dirInfoReceiveFinalPath.GetFiles("*.*");
                    // Only the top level of the receive folder is read, because GetFiles with a
                    // single pattern does not descend into subfolders.
                    foreach (FileInfo fi in dirInfoReceiveFinal)
                    {
                        // A schema.ini describes the text files for the ODBC text driver. It is
                        // not a transaction file, so it is skipped both here and in the backup
                        // folder, as is any name with fewer than four '_'-separated parts.
                        if (fi.Name.ToString().ToUpper() != "SCHEMA.INI" && fi.Name.ToString().Split('_').Length >= 4)
                        {
                            // The flags are reset only for files that pass the name filter above.
                            // Skipped files never change them.
                            FileInSF = false;
                            FileInSF_SFInfoEntry = false;
                            fileInBant = false;
                            fileInBantTemp = false;
                            fileInTransTable = false;
                            dbSFInfoEntry = false;
                            dbBackupTXTPathFlag = false;
                            dbCopyFileToBackupTxtPathFlag = false;
                            dbDeleteDataFlag = false;

                            strFileName = fi.Name.ToString();
                            // Names have at least four '_'-separated parts here, as
                            // type_distributor_yyyyMMdd_hash.ext.
                            string[] arrfilePart = strFileName.Split('_');
                            strFileType = arrfilePart[0];
                            strFilenameDistId = arrfilePart[1];
                            strFileNameDate = arrfilePart[2];
                            // The hash is the text before the first '.' of the fourth part. For
                            // example, a fourth part of abc.txt gives abc, and abc.def.txt also
                            // gives abc. Any parts after the fourth are ignored.
                            strFileNameHashCode = (arrfilePart[3].Split('.'))[0];
                            // Other prefixes are skipped entirely. This comparison is
                            // case-sensitive, unlike the backup folder scan below, which
                            // upper-cases the type before comparing.
                            if (strFileType == "IN" || strFileType == "DN" || strFileType == "OT")
                            {
                                // The queries compare against the distributor id left-padded with
                                // zeros to 15 characters, so 123 becomes twelve zeros followed by
                                // 123. An id that is already 15 or more characters long is
                                // unchanged.
                                string Distributorid = strFilenameDistId.PadLeft(15, '0');
                                // ParseExact throws FormatException for anything that is not
                                // exactly yyyyMMdd. That exception reaches the outer catch, which
                                // ends processing of every remaining file, not just this one.
                                string fileNamedate = DateTime.ParseExact(strFileNameDate, "yyyyMMdd", null).ToString("yyyy-MM-dd");
                                conn.Open();
                                DataTable dtable = new DataTable();
                                // ODBC '?' placeholders are bound by position, so the parameters
                                // must be added in the order distributor, file type, date. The
                                // names given to AddWithValue play no part in matching.
                                OdbcCommand sqlselect1 = new OdbcCommand("SELECT * FROM SPLITFILEINFO WHERE DISTRIBUTOR = ? and FILETYPE = ? and\tDATE = ?", conn);
                                sqlselect1.Parameters.AddWithValue("@distributor", Distributorid);
                                sqlselect1.Parameters.AddWithValue("@filetype", strFileType);
                                sqlselect1.Parameters.AddWithValue("@date", fileNamedate);
                                OdbcDataAdapter objsql = new OdbcDataAdapter();
                                objsql.SelectCommand = sqlselect1;
                                objsql.Fill(dtable);
                                // FileInSF means at least one SPLITFILEINFO row exists for this
                                // distributor, type and date, whatever its hash.
                                if (dtable.Rows.Count > 0)
                                {
                                    FileInSF = true;
                                    // The four DQ flags are ORed across rows. The loop stops at
                                    // the first row whose HASHCODE equals the file's hash, so rows
                                    // after that match add no flags.
                                    for (int i = 0; i < dtable.Rows.Count; i++)
                                    {
                                        // Empty cells are skipped. Convert.ToBoolean accepts
                                        // "True" or "False" in any case and throws for other text
                                        // such as "1", which aborts the whole run through the
                                        // outer catch.
                                        if (!string.IsNullOrEmpty(dtable.Rows[i]["DQDeleteData"].ToString()))
                                        {
                                            if (Convert.ToBoolean(dtable.Rows[i]["DQDeleteData"].ToString()))
                                            {
                                                dbDeleteDataFlag = true;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(dtable.Rows[i]["DQSpliteFileInfoEntry"].ToString()))
                                        {
                                            if (Convert.ToBoolean(dtable.Rows[i]["DQSpliteFileInfoEntry"].ToString()))
                                            {
                                                dbSFInfoEntry = true;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(dtable.Rows[i]["DQBackupTXTPathFile"].ToString()))
                                        {
                                            if (Convert.ToBoolean(dtable.Rows[i]["DQBackupTXTPathFile"].ToString()))
                                            {
                                                dbBackupTXTPathFlag = true;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(dtable.Rows[i]["DQCopyFileToBackupTxtPath"].ToString()))
                                        {
                                            if (Convert.ToBoolean(dtable.Rows[i]["DQCopyFileToBackupTxtPath"].ToString()))
                                            {
                                                dbCopyFileToBackupTxtPathFlag = true;
                                            }
                                        }
                                        // The match is an exact, case-sensitive string comparison
                                        // of the stored hash with the hash part of the file name.
                                        if (dtable.Rows[i]["HASHCODE"].ToString() == strFileNameHashCode)
                                        {
                                            FileInSF_SFInfoEntry = true;
                                            break;
                                        }
                                    }
                                }
                                conn.Close();
                                // The prefix uses the unpadded distributor id from the file name.
                                // It matches any backup file for the same type, distributor and
                                // day, whatever its hash.
                                strFileDayPrefix = strFileType + "_" + strFilenameDistId + "_" + strFileNameDate;
                                tempSFName = string.Empty;
                                string backupFileType = string.Empty;
                                // Two separate facts come out of this scan. fileInBant means a
                                // backup file exists for the same day prefix. fileInBantTemp means
                                // some IN, DN or OT backup file has the same hash, whatever its
                                // day or distributor.
                                foreach (FileInfo fiBackup in dirInfoBantFile)
                                {
                                    if (fiBackup.Name.ToString().ToUpper() != "SCHEMA.INI")
                                    {
                                        tempSFName = string.Empty;
                                        tempSFName = fiBackup.Name.ToString();
                                        string[] arrtempfilePart = tempSFName.Split('_');
                                        // Split always returns at least one element, so index 0
                                        // exists even for names without '_'. The type is
                                        // upper-cased here, so lowercase prefixes count in the
                                        // backup folder.
                                        backupFileType = arrtempfilePart[0].ToString().ToUpper();
                                        if ((backupFileType == "IN" || backupFileType == "DN" || backupFileType == "OT") && arrtempfilePart.Length >= 4)
                                        {
                                            tempSFName = (arrtempfilePart[3].Split('.'))[0];
                                            // StartsWith is case-sensitive, so a backup file whose
                                            // prefix differs only in case from the receive file
                                            // does not set fileInBant.
                                            if (fiBackup.Name.ToString().StartsWith(strFileDayPrefix))
                                            {
                                                fileInBant = true;
                                            }
                                            if (tempSFName == strFileNameHashCode)
                                            {
                                                fileInBantTemp = true;
                                            }
                                        }

                                    }
                                }
                                // One connection spans whichever of the three count queries
                                // matches the file type; exactly one of them applies.
                                conn.Open();
                                //Checking to see if that record already exist in transaction table in DB

                                strQuery = string.Empty;
                                // Each type maps to a regular table and a competition table. UNION
                                // removes duplicate rows before counting, so the result is the
                                // number of distinct rows for that distributor and date across
                                // both tables.
                                if (strFileType.ToString().ToUpper() == "IN")
                                {
                                    strQuery = " Select count(*) from (select * from Sales where DistributorId = ? and VoucherDate = ? UNION select * from CompetitionSALES where DistributorId = ? and VoucherDate = ?) as a ";
                                    sqlselect1 = new OdbcCommand(strQuery, conn);
                                    sqlselect1.Parameters.AddWithValue("@distributor1", Distributorid);
                                    sqlselect1.Parameters.AddWithValue("@date1", fileNamedate);
                                    sqlselect1.Parameters.AddWithValue("@distributor2", Distributorid);
                                    sqlselect1.Parameters.AddWithValue("@date2", fileNamedate);
                                    // A CommandTimeout of zero makes the count query wait with no
                                    // time limit, however large the tables are.
                                    sqlselect1.CommandTimeout = 0;
                                    object resultTherein = sqlselect1.ExecuteScalar();
                                    int iresult = Convert.ToInt32(resultTherein.ToString());
                                    // Any count above zero means the day already has transaction
                                    // rows, and fileInTransTable is set.
                                    if (resultTherein != null && resultTherein != DBNull.Value && iresult > 0)
                                    {
                                        fileInTransTable = true;
                                    }
                                }
                                // The DN count follows the same pattern as IN, over the purchase
                                // tables.
                                if (strFileType.ToString().ToUpper() == "DN")
                                {
                                    strQuery = " Select count(*) from (select * from Purchases where DistributorId = ? and VoucherDate = ? UNION select * from CompetitionPurchases where DistributorId = ? and VoucherDate = ?) as a ";
                                    sqlselect1 = new OdbcCommand(strQuery, conn);
                                    sqlselect1.Parameters.AddWithValue("@distributor1", Distributorid);
                                    sqlselect1.Parameters.AddWithValue("@date1", fileNamedate);
                                    sqlselect1.Parameters.AddWithValue("@distributor2", Distributorid);
                                    sqlselect1.Parameters.AddWithValue("@date2", fileNamedate);
                                    sqlselect1.CommandTimeout = 0;
                                    object resultTherein = sqlselect1.ExecuteScalar();
                                    int iresult = Convert.ToInt32(resultTherein.ToString());
                                    if (resultTherein != null && resultTherein != DBNull.Value && iresult > 0)
                                    {
                                        fileInTransTable = true;
                                    }
                                }
                                // The OT count follows the same pattern, over the
                                // other-transaction tables.
                                if (strFileType.ToString().ToUpper() == "OT")
                                {
                                    strQuery = " Select count(*) from (select * from OtherTransaction where DistributorId = ? and VoucherDate = ? UNION select * from competitionOtherTransaction where DistributorId = ? and VoucherDate = ?) as a ";
                                    sqlselect1 = new OdbcCommand(strQuery, conn);
                                    sqlselect1.Parameters.AddWithValue("@distributor1", Distributorid);
                                    sqlselect1.Parameters.AddWithValue("@date1", fileNamedate);
                                    sqlselect1.Parameters.AddWithValue("@distributor2", Distributorid);
                                    sqlselect1.Parameters.AddWithValue("@date2", fileNamedate);
                                    sqlselect1.CommandTimeout = 0;
                                    object resultTherein = sqlselect1.ExecuteScalar();
                                    int iresult = Convert.ToInt32(resultTherein.ToString());
                                    if (resultTherein != null && resultTherein != DBNull.Value && iresult > 0)
                                    {
                                        fileInTransTable = true;
                                    }
                                }
                                conn.Close();

                                // The branches below are tried in order, and only the first that
                                // matches runs. The logged case label shows which one fired. Case
                                // 1B has no split-file rows and no backup file for the day, but
                                // transactions exist, so that day's transactions of this type are
                                // deleted for the distributor.
                                if (!FileInSF && !FileInSF_SFInfoEntry && !fileInBant && fileInTransTable)
                                {
                                    genericLogger.GenericError("Case 1B", "Info", "DaywiseTransactionCheck()");
                                    string result = ifiCommonClass.DelTransOfDistributor(Distributorid, strFileType, fileNamedate, conn, sqlConString);
                                    LogOfDelTransOfDistributor(result, Distributorid, strFileType, fileNamedate);
                                }
                                else if (!FileInSF && !FileInSF_SFInfoEntry && fileInBant != false && !fileInTransTable)
                                {
                                    // Case 1E has no split-file rows and no transactions, but a
                                    // backup file for the day exists. The hash is cleared before
                                    // the call, so both the delete call and its log entry receive
                                    // an empty hash.
                                    genericLogger.GenericError("Case 1E", "Info", "DaywiseTransactionCheck()");
                                    strFileNameHashCode = string.Empty;
                                    string result = ifiCommonClass.DelFileFromFolder(strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                    LogOfDelFileFromFolder(result, strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                }
                                else if (FileInSF && FileInSF_SFInfoEntry != false && !fileInBant && !fileInTransTable)
                                {
                                    // Case 2A has a SPLITFILEINFO row with this exact hash, but
                                    // there is no backup file for the day and no transactions.
                                    // Only that split-file entry is removed.
                                    genericLogger.GenericError("Case 2A", "Info", "DaywiseTransactionCheck()");
                                    string result = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(result, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                }
                                else if (FileInSF && FileInSF_SFInfoEntry != false && !fileInBant && fileInTransTable != false && dbCopyFileToBackupTxtPathFlag)
                                {
                                    // Case 2B has a matching row and transactions but no backup
                                    // file for the day, and some row has DQCopyFileToBackupTxtPath
                                    // set. The received file is copied to the backup folder.
                                    // Because this branch comes first, Case 2C is reached only
                                    // when the copy flag is not set.
                                    genericLogger.GenericError("Case 2B", "Info", "DaywiseTransactionCheck()");
                                    string result = ifiCommonClass.CopyFileFromFolder(strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath, strReceiveFinalPath, fi.Name.ToString());
                                    LogOfCopyFileFromFolder(result, strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath, strReceiveFinalPath, fi.Name.ToString());

                                    // The LogOf methods treat an empty status as success. The copy
                                    // flag is cleared only on that path, so a failed copy leaves
                                    // the flag set and the copy can run again on a later call.
                                    if (string.IsNullOrEmpty(result))
                                    {
                                        // conn was passed into the copy call, so its state is
                                        // checked first. Calling Open on a connection that is
                                        // already open throws InvalidOperationException.
                                        if (conn.State == ConnectionState.Closed)
                                        {
                                            conn.Open();
                                        }
                                        //Update the entry in SPLITFILEINFO
                                        strQuery = string.Empty;
                                        // The update is limited to the row with this exact hash,
                                        // and its four positional parameters must stay in the
                                        // order distributor, file type, date, hash.
                                        strQuery = "update SPLITFILEINFO set  DQCopyFileToBackupTxtPath = 'False' where " +
                                                            " distributor=? and FileType=? " +
                                                            " and Date=? and Hashcode = ?";
                                        sqlselect1 = new OdbcCommand(strQuery, conn);
                                        sqlselect1.Parameters.AddWithValue("@distributor", Distributorid);
                                        sqlselect1.Parameters.AddWithValue("@filetype", strFileType);
                                        sqlselect1.Parameters.AddWithValue("@date", fileNamedate);
                                        sqlselect1.Parameters.AddWithValue("@hashcode", strFileNameHashCode);
                                        sqlselect1.ExecuteNonQuery();

                                        conn.Close();

                                    }
                                }
                                else if (FileInSF && FileInSF_SFInfoEntry != false && !fileInBant && fileInTransTable != false && dbSFInfoEntry && dbDeleteDataFlag)
                                {
                                    // Case 2C has the same presence pattern as 2B without the copy
                                    // flag, but with both DQSpliteFileInfoEntry and DQDeleteData
                                    // set. The split-file entry is removed first and then the
                                    // day's transactions.
                                    genericLogger.GenericError("Case 2C", "Info", "DaywiseTransactionCheck()");
                                    string SFInfoResult = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(SFInfoResult, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                    string result = ifiCommonClass.DelTransOfDistributor(Distributorid, strFileType, fileNamedate, conn, sqlConString);
                                    LogOfDelTransOfDistributor(result, Distributorid, strFileType, fileNamedate);
                                }
                                else if (FileInSF && FileInSF_SFInfoEntry != false && fileInBant != false && fileInTransTable != false && dbSFInfoEntry && dbDeleteDataFlag && dbBackupTXTPathFlag)
                                {
                                    // Case 2E or 2G has a matching row, a backup file for the day
                                    // and transactions, with all three delete-related flags set.
                                    // It removes the split-file entry, the day's transactions and
                                    // the backup file, passing an empty hash to the folder
                                    // deletion and its log.
                                    genericLogger.GenericError("Case 2E or 2G", "Info", "DaywiseTransactionCheck()");
                                    string SFInfoResult = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(SFInfoResult, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                    string result = ifiCommonClass.DelTransOfDistributor(Distributorid, strFileType, fileNamedate, conn, sqlConString);
                                    LogOfDelTransOfDistributor(result, Distributorid, strFileType, fileNamedate);
                                    string backupResult = ifiCommonClass.DelFileFromFolder(strFilenameDistId, strFileType, strFileNameDate, "", backupTxtFilePath);
                                    LogOfDelFileFromFolder(backupResult, strFilenameDistId, strFileType, strFileNameDate, "", backupTxtFilePath);
                                }
                                else if (FileInSF && FileInSF_SFInfoEntry != false && fileInBant != false && !fileInTransTable)
                                {
                                    // When the hash part equals this fixed value, nothing is done
                                    // and the file is left for a later run. For any other hash,
                                    // Case 2H removes the split-file entry and the backup file for
                                    // this hash.
                                    if (strFileNameHashCode != "d41d8cd98f00b204e9800998ecf8427e")
                                    {
                                        genericLogger.GenericError("Case 2H", "Info", "DaywiseTransactionCheck()");
                                        string SFInfoResult = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                        LogOfDelFromSplitFileInfo(SFInfoResult, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                        string result = ifiCommonClass.DelFileFromFolder(strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                        LogOfDelFileFromFolder(result, strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                    }
                                }
                                else if (FileInSF && !FileInSF_SFInfoEntry && !fileInBant && !fileInBantTemp && !fileInTransTable)
                                {
                                    // Case 3A has rows for the day but none with this hash, no
                                    // backup file for the day or with this hash, and no
                                    // transactions. The hash is cleared first, so the split-file
                                    // deletion and its log receive an empty hash.
                                    genericLogger.GenericError("Case 3A", "Info", "DaywiseTransactionCheck()");
                                    strFileNameHashCode = string.Empty;
                                    string result = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(result, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                }
                                else if (FileInSF && !FileInSF_SFInfoEntry && !fileInBant && !fileInBantTemp && fileInTransTable)
                                {
                                    // Case 3B matches 3A except that transactions exist. With the
                                    // hash cleared, it removes split-file entries and then the
                                    // day's transactions.
                                    genericLogger.GenericError("Case 3B", "Info", "DaywiseTransactionCheck()");
                                    strFileNameHashCode = string.Empty;
                                    string SFInfoResult = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(SFInfoResult, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                    string result = ifiCommonClass.DelTransOfDistributor(Distributorid, strFileType, fileNamedate, conn, sqlConString);
                                    LogOfDelTransOfDistributor(result, Distributorid, strFileType, fileNamedate);
                                }
                                else if (FileInSF && !FileInSF_SFInfoEntry && fileInBant != false && !fileInBantTemp && fileInTransTable != false && dbSFInfoEntry != false && dbDeleteDataFlag != false && dbBackupTXTPathFlag)
                                {
                                    // Case 3D or 3F has no row with this hash and no backup file
                                    // with this hash, but it has a backup file for the day,
                                    // transactions and all three delete-related flags. It removes
                                    // entries, transactions and the backup file, each with the
                                    // hash cleared.
                                    genericLogger.GenericError("Case 3D or 3F", "Info", "DaywiseTransactionCheck()");
                                    strFileNameHashCode = string.Empty;
                                    string SFInfoResult = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(SFInfoResult, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                    string result = ifiCommonClass.DelTransOfDistributor(Distributorid, strFileType, fileNamedate, conn, sqlConString);
                                    LogOfDelTransOfDistributor(result, Distributorid, strFileType, fileNamedate);
                                    string backupResult = ifiCommonClass.DelFileFromFolder(strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                    LogOfDelFileFromFolder(backupResult, strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                }
                                else if (FileInSF && !FileInSF_SFInfoEntry && fileInBant != false && !fileInBantTemp && !fileInTransTable)
                                {
                                    // Case 3G has no row with this hash, a backup file for the day
                                    // that does not carry this hash, and no transactions. It
                                    // removes split-file entries and the backup file with the hash
                                    // cleared. Any combination not listed in this chain falls
                                    // through to the empty else.
                                    genericLogger.GenericError("Case 3G", "Info", "DaywiseTransactionCheck()");
                                    strFileNameHashCode = string.Empty;
                                    string SFInfoResult = ifiCommonClass.DelFromSplitFileInfo(Distributorid, strFileType, fileNamedate, strFileNameHashCode, conn, ConString);
                                    LogOfDelFromSplitFileInfo(SFInfoResult, Distributorid, strFileType, fileNamedate, strFileNameHashCode);
                                    string result = ifiCommonClass.DelFileFromFolder(strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                    LogOfDelFileFromFolder(result, strFilenameDistId, strFileType, strFileNameDate, strFileNameHashCode, backupTxtFilePath);
                                }
                                else
                                {
                                    //Case 3C and 3E
                                }
                            }
                        }
                    }
                }
                // This end message is written only when no exception left the loop.
                genericLogger.GenericError("DayWise Transaction check Ended", "Info", "DaywiseTransactionCheck()");
            }
            catch (Exception ex)
            {
                // Any exception from the settings lookup, name parsing, a boolean conversion or a
                // database call ends the whole run here. Files not yet reached stay unprocessed
                // until the next call.
                genericLogger.GenericError("", "Error", "DaywiseTransactionCheck()", ex);
            }
            finally
            {
                // This closes conn when an exception was thrown between an Open and its matching
                // Close.
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        /// <summary>
        /// An empty status is logged as success, with source and destination paths built as folder
        /// plus '\' plus file name. Otherwise the status is split on '.': the first piece becomes
        /// the log message and the second becomes the message of the attached exception.
        /// </summary>
        private void LogOfCopyFileFromFolder(string logStatus, string strFileDistId, string strFileType, string strFileDate, string strFileHashCode, string backupTxtFilePath, string strReceiveFinalPath, string strFullFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(logStatus))
                {
                    genericLogger.GenericError("source file path " + strReceiveFinalPath + @"\" + strFullFileName + " - Destination path - " + backupTxtFilePath + @"\" + strFullFileName + ". DistributorId = '" + strFileDistId + "' AND FileType = '" + strFileType + "' AND Date = '" + strFileDate + "' AND HashCode = '" + strFileHashCode + "' ", "Info", "CopyFileFromFolder()");
                }
                else
                {
                    // For example, the status "Copy failed.Access denied" logs "Copy failed" with
                    // an exception whose message is "Access denied". Text after a second '.' is
                    // dropped. A status with no '.' makes index 1 throw, and the catch below then
                    // logs under this method's name.
                    Exception ex = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = '" + strFileDistId + "' AND FileType = '" + strFileType + "' AND Date = '" + strFileDate + "' AND HashCode = '" + strFileHashCode + "'", "Error", "CopyFileFromFolder()", ex);
                }
            }
            catch (Exception ex)
            {
                genericLogger.GenericError("", "Error", "LogOfCopyFileFromFolder()", ex);
            }
        }
        /// <summary>
        /// This follows the same status convention as the copy logger. An empty status logs the
        /// split-file deletion as info, and any other status is split on '.' into a message and an
        /// exception text.
        /// </summary>
        private void LogOfDelFromSplitFileInfo(string logStatus, string strdistId, string strFileType, string fileNamedate, string strFileHashCode)
        {
            try
            {
                if (string.IsNullOrEmpty(logStatus))
                {
                    genericLogger.GenericError("Delete record from SPLITFILEINFO table. DistributorId = '" + strdistId + "' AND FileType = '" + strFileType + "' AND Date = '" + fileNamedate + "' AND HashCode = '" + strFileHashCode + "'", "Info", "DelFromSplitFileInfo()");
                }
                else
                {
                    // The hash in the log is the value actually passed to the deletion, so in the
                    // cleared-hash cases it appears as an empty string.
                    Exception ex = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = '" + strdistId + "' AND FileType = '" + strFileType + "' AND Date = '" + fileNamedate + "' AND HashCode = '" + strFileHashCode + "'", "Error", "DelFromSplitFileInfo()", ex);
                }
            }
            catch (Exception ex)
            {
                genericLogger.GenericError("", "Error", "LogOfDelFromSplitFileInfo()", ex);
            }
        }
        /// <summary>
        /// This follows the same status convention, for deletions from the backup folder. Only the
        /// folder path is logged, not a file name.
        /// </summary>
        private void LogOfDelFileFromFolder(string logStatus, string strFileDistId, string strFileType, string strFileDate, string strFileHashCode, string backupTxtFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(logStatus))
                {
                    genericLogger.GenericError("Delete file from path " + backupTxtFilePath + ". DistributorId = '" + strFileDistId + "' AND FileType = '" + strFileType + "' AND Date = '" + strFileDate + "' AND HashCode = '" + strFileHashCode + "'", "Info", "DelFileFromFolder()");
                }
                else
                {
                    // As in the other loggers, only the first two '.'-separated pieces of a
                    // failure status reach the log.
                    Exception ex = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = '" + strFileDistId + "' AND FileType = '" + strFileType + "' AND Date = '" + strFileDate + "' AND HashCode = '" + strFileHashCode + "'", "Error", "DelFileFromFolder()", ex);
                }
            }
            catch (Exception ex)
            {
                genericLogger.GenericError("", "Error", "LogOfDelFileFromFolder()", ex);
            }
        }
        /// <summary>
        /// On success, the info message names a table that depends on the file type. A type other
        /// than IN, DN or OT writes nothing on success. Failures use the same '.'-split convention
        /// as the other loggers.
        /// </summary>
        private void LogOfDelTransOfDistributor(string logStatus, string strdistId, string strFileType, string fileNamedate)
        {
            try
            {
                if (string.IsNullOrEmpty(logStatus))
                {
                    if (strFileType.ToUpper() == "IN")
                        genericLogger.GenericError("Delete record from Sales table. DistributorId = '" + strdistId + "' AND FileType = '" + strFileType + "' AND Date = '" + fileNamedate + "'", "Info", "DelTransOfDistributor()");
                    if (strFileType.ToUpper() == "DN")
                        genericLogger.GenericError("Delete record from Purchase table. DistributorId = '" + strdistId + "' AND FileType = '" + strFileType + "' AND Date = '" + fileNamedate + "'", "Info", "DelTransOfDistributor()");
                    if (strFileType.ToUpper() == "OT")
                        genericLogger.GenericError("Delete record from OtherTransaction table. DistributorId = '" + strdistId + "' AND FileType = '" + strFileType + "' AND Date = '" + fileNamedate + "'", "Info", "DelTransOfDistributor()");

                }
                else
                {
                    // The failure message carries distributor, type and date but no hash, because
                    // transaction deletion works per day rather than per file.
                    Exception ex = new Exception(logStatus.Split('.')[1].ToString());
                    genericLogger.GenericError(logStatus.Split('.')[0] + ". DistributorId = '" + strdistId + "' AND FileType = '" + strFileType + "' AND Date = '" + fileNamedate + "'", "Error", "DelTransOfDistributor()", ex);
                }
            }
            catch (Exception ex)
            {
                genericLogger.GenericError("", "Error", "LogOfDelTransOfDistributor()", ex);
            }
        }

    }
}
