-- Sample rows for one SERVER-mode inspection, loaded after Database/Schema.sql.
-- @RUN@ is the run folder; tools/start.sh fills it in and lays out the folders named here.

INSERT INTO SETTINGS (ID, NAME) VALUES
 ('COMPANYALIAS', 'ABC'),
 ('IMPORTINGPROCESS', '0'),
 ('FIRSTSPLITIMP', 'false'),
 ('ApplyCutOffDateDiffImport', 'false'),
 ('IFIToolEXEPath', '@RUN@/tool'),
 ('LOGFILEMAILID', 'ifi-errors@example.com'),
 ('ADUNKLimit', '25'),
 ('PRUNKLimit', '25'),
 ('DateFormat', 'dd/MMM/yyyy'),
 ('ApprovalRequired', 'false'),
 ('IsDifferentialImport', 'true'),
 ('CMP_PRIMARYFILE', 'CMP'),
 ('CALLREJECTEDFILEMAILPROC', 'FALSE'),
 ('IsTemplateImporting', 'false'),
 ('InactiveDistributors', 'false'),
 ('IsCreateZipForMailData', 'false'),
 ('IsCustomerLinkWithoutLocation', 'false'),
 ('IsAlertSystem', 'false'),
 -- Folders; the receive folder ends with a separator, as the code joins file names straight onto it.
 ('RECEIVEFOLDERPATH', '@RUN@/RECEIVE/'),
 ('IMPORTPATH', '@RUN@/IMPORT'),
 ('NONFWHCPATH', '@RUN@/NONFWHC'),
 ('InspectedFilePath', '@RUN@/INSPECTED'),
 ('PeriodRejectedDiffPath', '@RUN@/PERIODREJECTEDDIFF'),
 ('PeriodRejectedOldPath', '@RUN@/PERIODREJECTEDOLD'),
 ('RECEIVEPATH', '@RUN@/RECEIVEFINAL'),
 ('SAPLMAILERPATH', '@RUN@/MAILER'),
 ('RejectedFilePath', '@RUN@/REJECTED'),
 ('TemplateImportPath', '@RUN@/TEMPLATE'),
 ('InactiveDistributorPath', '@RUN@/INACTIVE'),
 ('MovedReceiveIncompleteSets', '@RUN@/INCOMPLETE'),
 ('MovedClosingStockFiles', '@RUN@/CLOSINGSTOCK'),
 ('MovedOtherFiles', '@RUN@/OTHER'),
 ('MovedBlankFiles', '@RUN@/BLANK'),
 ('MailUploadedData', '@RUN@/MAILDATA'),
 ('BACKUPTXTPATH', '@RUN@/BACKUP'),
 -- Favourite-report mailing (CallaTo).
 ('REPORTPATH', '@RUN@/REPORTS'),
 ('MAILFROM', 'ifi@example.com'),
 ('IsZipFavouriteAttachment', 'false'),
 ('IsExcelErrorDebug', 'false');

INSERT INTO FileTypeMaster (Id, ControlId) VALUES (1, 'CSV'), (2, 'txt');

INSERT INTO PDistributor (DistributorId, ERPCode, Distributor, IsActive) VALUES
 ('000000000000001', 'D001', 'AlphaTraders', 1),
 ('000000000000002', 'D002', 'BetaAgencies', 1);

INSERT INTO DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension,
    NoOfFiles, DateFormat, DiffCutOffDate, IsDifferentialImport) VALUES
 ('000000000000001', 1, 2, 'PRODUCT,RETAILER,SALE', '2', 3, 'dd/MMM/yyyy', NULL, 0),
 ('000000000000002', 1, 2, 'PRODUCT,RETAILER,SALE', '2', 3, 'dd/MMM/yyyy', NULL, 0);
