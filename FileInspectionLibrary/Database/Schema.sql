-- Schema of the main database (SQL Server), as the code of CallaTo and
-- FileInspectionLibrary reads and writes it. Only the columns the code uses are declared.
-- Load it into the local stand-in with:
--   mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe --port 14330 --db ifi.db --script FileInspectionLibrary/Database/Schema.sql
-- Batches are separated by GO lines.

-- Key/value settings read by MainForm.StartProcess.cs, TextToDataTable.cs and TestMailImport.cs (select NAME ... where ID = '...').
CREATE TABLE SETTINGS (
    ID    nvarchar(100) NOT NULL PRIMARY KEY,
    NAME  nvarchar(max) NULL
);

-- Distributors; DistributorId is the 15-digit zero-padded id ("000000000000123").
CREATE TABLE PDistributor (
    DistributorId    nvarchar(15)  NOT NULL PRIMARY KEY,
    ERPCode          nvarchar(50)  NULL,
    Distributor      nvarchar(200) NULL,
    IsActive         bit           NULL,
    UPCFromTextFile  bit           NULL,
    UnitFromVolume   bit           NULL
);

-- File types and extensions (ControlId holds e.g. CSV or TXT).
CREATE TABLE FileTypeMaster (
    Id         int          NOT NULL PRIMARY KEY,
    ControlId  nvarchar(50) NULL
);

-- Per-distributor file settings; FileType and FileExtension point at FileTypeMaster.Id.
CREATE TABLE DistributorFileTypeSettings (
    DistributorId         nvarchar(15)  NOT NULL,
    FileType              int           NULL,
    FileExtension         int           NULL,
    FileSequence          nvarchar(200) NULL,
    NamingConvension      nvarchar(10)  NULL,
    NoOfFiles             int           NULL,
    DateFormat            nvarchar(30)  NULL,
    DiffCutOffDate        datetime      NULL,
    IsDifferentialImport  bit           NULL
);

-- One row per inspected file. The code inserts positionally (MainForm.FileWiseHashCode.cs), so the column
-- order is fixed: 22 columns, no identity column.
CREATE TABLE FileWiseHashCode (
    FileName           nvarchar(260) NULL,
    HashCode           nvarchar(50)  NULL,
    DistributorId      nvarchar(15)  NULL,
    LastImportDate     datetime      NULL,
    FileType           nvarchar(20)  NULL,
    FileSize           nvarchar(100) NULL,
    LM_DBSale          float         NULL,
    CM_DBSale          float         NULL,
    LM_FileSale        float         NULL,
    CM_FileSale        float         NULL,
    MinDate            datetime      NULL,
    MaxDate            datetime      NULL,
    Approved           bit           NULL,
    Rejected           bit           NULL,
    ApprovedBy         nvarchar(100) NULL,
    ApprovedOn         datetime      NULL,
    IsDuplicateFile    bit           NULL,
    HasPostDatedData   bit           NULL,
    WinAppImportTime   datetime      NULL,
    DateRangeFromDate  nvarchar(20)  NULL,
    DateRangeToDate    nvarchar(20)  NULL,
    IsDateRange        bit           NULL
);

-- Day-wise split files known to the import (MainForm.DaywiseTransactionCheck.cs, IFICommonClass.cs).
CREATE TABLE SPLITFILEINFO (
    DISTRIBUTOR                nvarchar(15) NULL,
    FILETYPE                   nvarchar(10) NULL,
    DATE                       datetime     NULL,
    HASHCODE                   nvarchar(50) NULL,
    DQDeleteData               bit          NULL,
    DQSpliteFileInfoEntry      bit          NULL,
    DQBackupTXTPathFile        bit          NULL,
    DQCopyFileToBackupTxtPath  bit          NULL
);

-- Products and distributor item codes (first-time split from the database, MainForm.FirstSplit.cs).
CREATE TABLE PItem (
    ItemId  nvarchar(15)  NOT NULL PRIMARY KEY,
    BPC     int           NULL,
    Volume  decimal(18,4) NULL
);

CREATE TABLE PItemCompetition (
    ItemId  nvarchar(15)  NOT NULL PRIMARY KEY,
    BPC     int           NULL,
    Volume  decimal(18,4) NULL
);

CREATE TABLE ItemLink (
    DistributorId   nvarchar(15) NOT NULL,
    Code            nvarchar(50) NULL,
    TargetId        nvarchar(15) NULL,
    Status          nvarchar(10) NULL,
    QuantityInCase  bit          NULL,
    UnitFromVolume  bit          NULL
);

-- Sale transactions: the table, its competition, exception and competition-exception twins,
-- and their *_IFI_Deleted archives (same columns plus the deletion time, IFICommonClass.cs).

CREATE TABLE Sales (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE CompetitionSales (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE SALES_EXCEPTION (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE COMPETITIONSALES_EXCEPTION (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE Sales_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE CompetitionSales_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE SALES_EXCEPTION_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE COMPETITIONSALES_EXCEPTION_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

-- Purchase transactions: the table, its competition, exception and competition-exception twins,
-- and their *_IFI_Deleted archives (same columns plus the deletion time, IFICommonClass.cs).

CREATE TABLE Purchases (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE CompetitionPurchases (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE PURCHASES_EXCEPTION (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE COMPETITIONPURCHASES_EXCEPTION (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE Purchases_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE CompetitionPurchases_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE PURCHASES_EXCEPTION_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE COMPETITIONPURCHASES_EXCEPTION_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    SupplierCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    PurchaseQuantity  decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    BillNumber        nvarchar(50)  NULL,
    BillDate          datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

-- Other transactions: the table, its competition, exception and competition-exception twins,
-- and their *_IFI_Deleted archives (same columns plus the deletion time, IFICommonClass.cs).

CREATE TABLE OtherTransaction (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE CompetitionOtherTransaction (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE OTHERTRANSACTION_EXCEPTION (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE COMPETITIONOTHERTRANSACTION_EXCEPTION (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL
);

CREATE TABLE OtherTransaction_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE CompetitionOtherTransaction_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE OTHERTRANSACTION_EXCEPTION_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

CREATE TABLE COMPETITIONOTHERTRANSACTION_EXCEPTION_IFI_Deleted (
    DistributorId     nvarchar(15)  NOT NULL,
    VoucherNumber     nvarchar(50)  NULL,
    VoucherDate       datetime      NULL,
    CustomerCode      nvarchar(50)  NULL,
    ItemId            nvarchar(15)  NULL,
    ItemCode          nvarchar(50)  NULL,
    SaleQuantity      decimal(18,4) NULL,
    FreeQuantity      decimal(18,4) NULL,
    ChalanNumber      nvarchar(50)  NULL,
    ChalanDate        datetime      NULL,
    txtBPC            int           NULL,
    PriceToStockiest  decimal(18,4) NULL,
    DeletedOn         datetime      NULL
);

-- Manual favourite-report requests (TestMailImport.cs). The code reads columns 0 to 9 by
-- position: 3 and 6-9 as String, 4 as Boolean, 5 as DateTime.
CREATE TABLE POSTFAVOURITEREPORTMASTER (
    Id              int           NOT NULL PRIMARY KEY,
    ControlId       numeric(18,3) NULL,
    MailTo          nvarchar(500) NULL,
    OutputFileName  nvarchar(200) NOT NULL,
    Executed        bit           NOT NULL DEFAULT 0,
    ExecutedOn      datetime      NOT NULL DEFAULT '1900-01-01',
    SendMailAs      nvarchar(50)  NOT NULL DEFAULT '',
    Format          nvarchar(10)  NOT NULL DEFAULT '',
    Script          nvarchar(max) NOT NULL,
    CopyFileTo      nvarchar(500) NOT NULL DEFAULT ''
);
GO

-- Called after each new FileWiseHashCode row (MainForm.FileWiseHashCode.cs): newer content of a file supersedes
-- older pending (not yet imported) rows of the same file, which lose their approval.
CREATE PROCEDURE prUpdateFileImportApproval
    @DistributorId nvarchar(15),
    @FileType nvarchar(20),
    @HashCode nvarchar(50),
    @FileName nvarchar(260)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE FileWiseHashCode SET Approved = 0
     WHERE DistributorId = @DistributorId AND FileType = @FileType AND FileName = @FileName
       AND HashCode <> @HashCode AND WinAppImportTime IS NULL;
END
GO

-- Called at the end of a SERVER run when CALLREJECTEDFILEMAILPROC is TRUE (MainForm.StartProcess.cs), for the
-- rejected-files mail: a file whose latest entry is a rejection from an earlier day gets a rejected
-- entry for today, so today's rejected entries list every file still waiting for a good copy.
CREATE PROCEDURE prInsertRejectedEntriesInFWHC
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO FileWiseHashCode
    SELECT FileName, HashCode, DistributorId, GETDATE(), FileType, FileSize, LM_DBSale, CM_DBSale, LM_FileSale, CM_FileSale,
           MinDate, MaxDate, 'false', 'true', NULL, NULL, IsDuplicateFile, HasPostDatedData, NULL, DateRangeFromDate, DateRangeToDate, IsDateRange
      FROM FileWiseHashCode f
     WHERE Rejected = 1 AND CONVERT(varchar(10), LastImportDate, 120) < CONVERT(varchar(10), GETDATE(), 120)
       AND NOT EXISTS (SELECT 1 FROM FileWiseHashCode n WHERE n.FileName = f.FileName AND n.DistributorId = f.DistributorId
                       AND n.FileType = f.FileType AND n.LastImportDate > f.LastImportDate);
END
GO

-- Called before the pending manual requests are read (TestMailImport.cs): counts them.
CREATE PROCEDURE prDealerwiseFavouriteReport
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM POSTFAVOURITEREPORTMASTER WHERE Executed = 0;
END
GO
