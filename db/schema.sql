-- Schema of the program's database: the tables, stored procedures and rows that its jobs need, written
-- for SQL Server. The SQL Server stand-in (stubs/SqlServer) runs this file at start; batches are split on GO.

-- ==== 001 web services: users, rights, files, EBS exports ====
-- Users (c_Pwd is xx.Md5.x.GetMD5 of the password: '123' here), their rights, a file table for
-- Service.File_Save/File_Load/File_Modify/Image_Save, and the documents that Service.ZZ/CX send to EBS.
CREATE TABLE B_SysUser (c_Code varchar(50) NOT NULL PRIMARY KEY, c_Name nvarchar(50), c_Pwd varchar(50), c_Status nvarchar(10))
GO
INSERT INTO B_SysUser (c_Code, c_Name, c_Pwd, c_Status) VALUES ('admin', N'管理员', '202CB962AC59075B964B07152D234B70', N'正常')
INSERT INTO B_SysUser (c_Code, c_Name, c_Pwd, c_Status) VALUES ('stop', N'停用者', '202CB962AC59075B964B07152D234B70', N'停用')
GO
CREATE TABLE B_SysRight (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, c_UserCode varchar(50), c_FunCode varchar(50), c_FunName nvarchar(50))
GO
INSERT INTO B_SysRight (c_UserCode, c_FunCode, c_FunName) VALUES ('admin', 'ZZ', N'组装单')
INSERT INTO B_SysRight (c_UserCode, c_FunCode, c_FunName) VALUES ('admin', 'CX', N'拆卸单')
GO
CREATE TABLE T_File (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, c_Code varchar(50), c_Name varchar(200), c_Type varchar(50), c_Memo varchar(200), c_FileName varchar(200), FileImage image)
GO
CREATE TABLE T_ZZ_Main (c_Code varchar(50) NOT NULL PRIMARY KEY, c_Org varchar(20), c_Item varchar(50), c_ItemName nvarchar(100), n_Qty int, c_EBS_Res varchar(10))
GO
INSERT INTO T_ZZ_Main (c_Code, c_Org, c_Item, c_ItemName, n_Qty, c_EBS_Res) VALUES ('ZZ001', 'M1', '1001', N'主机', 5, NULL)
INSERT INTO T_ZZ_Main (c_Code, c_Org, c_Item, c_ItemName, n_Qty, c_EBS_Res) VALUES ('ZZ002', 'M1', '1002', N'显示器 19"', 2, NULL)
GO
CREATE TABLE T_CX_Main (c_Code varchar(50) NOT NULL PRIMARY KEY, c_Org varchar(20), c_Item varchar(50), c_ItemName nvarchar(100), n_Qty int, c_EBS_Res varchar(10))
GO
INSERT INTO T_CX_Main (c_Code, c_Org, c_Item, c_ItemName, n_Qty, c_EBS_Res) VALUES ('CX001', 'M1', '1001', N'主机', 1, NULL)
GO
-- The document's rows for the EBS listdata, or a single 'N' when there is nothing to send.
CREATE PROCEDURE P_EBS_ZZ_GetData @Code varchar(50)
AS
BEGIN
    IF EXISTS (SELECT * FROM T_ZZ_Main WHERE c_Code = @Code AND (c_EBS_Res IS NULL OR c_EBS_Res <> 'S'))
        SELECT 'ZZ' AS TRX_TYPE, c_Code AS SOURCE_CODE, c_Org AS ORG_CODE, c_Item AS ITEM_CODE, c_ItemName AS ITEM_NAME, n_Qty AS QUANTITY
        FROM T_ZZ_Main WHERE c_Code = @Code
    ELSE
        SELECT 'N'
END
GO
CREATE PROCEDURE P_EBS_CX_GetData @Code varchar(50)
AS
BEGIN
    IF EXISTS (SELECT * FROM T_CX_Main WHERE c_Code = @Code AND (c_EBS_Res IS NULL OR c_EBS_Res <> 'S'))
        SELECT 'CX' AS TRX_TYPE, c_Code AS SOURCE_CODE, c_Org AS ORG_CODE, c_Item AS ITEM_CODE, c_ItemName AS ITEM_NAME, n_Qty AS QUANTITY
        FROM T_CX_Main WHERE c_Code = @Code
    ELSE
        SELECT 'N'
END
GO


-- ==== 002 EAI: voucher procedures of BizPZ ====
-- Vouchers to send (type 'voucher', template config/UFXML/voucher.XML): header and entry rows joined on KeyNo;
-- c_UF is 'Y' once the voucher has gone to the ERP.
CREATE TABLE T_PZ_Main (
    KeyNo int NOT NULL PRIMARY KEY,
    c_Code varchar(30) NOT NULL,
    c_Type nvarchar(10) NULL,
    i_Year int NULL,
    i_Period int NULL,
    d_Date varchar(10) NULL,
    i_Attach int NULL,
    c_Maker nvarchar(30) NULL,
    c_UF varchar(1) NULL
)
GO
CREATE TABLE T_PZ_Entry (
    KeyNo int NOT NULL,
    i_Row int NOT NULL,
    c_Account varchar(30) NULL,
    c_Abstract nvarchar(100) NULL,
    n_Debit decimal(18, 2) NULL,
    n_Credit decimal(18, 2) NULL
)
GO
INSERT INTO T_PZ_Main (KeyNo, c_Code, c_Type, i_Year, i_Period, d_Date, i_Attach, c_Maker, c_UF) VALUES (1, 'PZ0001', N'记', 2026, 12, '2026-12-01', 1, N'张三', NULL)
INSERT INTO T_PZ_Main (KeyNo, c_Code, c_Type, i_Year, i_Period, d_Date, i_Attach, c_Maker, c_UF) VALUES (2, 'PZ0002', N'记', 2026, 12, '2026-12-02', 2, N'张三', NULL)
INSERT INTO T_PZ_Entry (KeyNo, i_Row, c_Account, c_Abstract, n_Debit, n_Credit) VALUES (1, 1, '1002', N'收到货款', 1000, 0)
INSERT INTO T_PZ_Entry (KeyNo, i_Row, c_Account, c_Abstract, n_Debit, n_Credit) VALUES (1, 2, '1122', N'收到货款', 0, 1000)
INSERT INTO T_PZ_Entry (KeyNo, i_Row, c_Account, c_Abstract, n_Debit, n_Credit) VALUES (2, 1, '6602', N'报销差旅费', 300, 0)
INSERT INTO T_PZ_Entry (KeyNo, i_Row, c_Account, c_Abstract, n_Debit, n_Credit) VALUES (2, 2, '1001', N'报销差旅费', 0, 300)
GO
-- BizPZ.ToUF: the voucher's header and entry rows, or one table with the reason it can't be sent.
CREATE PROCEDURE P_PZXML_voucher @code varchar(30), @user nvarchar(30)
AS
BEGIN
    IF NOT EXISTS (SELECT * FROM T_PZ_Main WHERE c_Code = @code)
    BEGIN
        SELECT N'凭证不存在!' AS msg
    END
    ELSE IF EXISTS (SELECT * FROM T_PZ_Main WHERE c_Code = @code AND c_UF = 'Y')
    BEGIN
        SELECT N'凭证已传入!' AS msg
    END
    ELSE
    BEGIN
        SELECT KeyNo, c_Code, c_Type, i_Year, i_Period, d_Date, i_Attach, c_Maker, @user AS c_Sender FROM T_PZ_Main WHERE c_Code = @code
        SELECT e.KeyNo, e.i_Row, e.c_Account, e.c_Abstract, e.n_Debit, e.n_Credit FROM T_PZ_Entry e INNER JOIN T_PZ_Main m ON m.KeyNo = e.KeyNo WHERE m.c_Code = @code ORDER BY e.i_Row
    END
END
GO
-- BizPZ.ToUF after a successful send: the voucher is marked as sent.
CREATE PROCEDURE P_PZ_Refresh @type varchar(30), @code varchar(30)
AS
BEGIN
    UPDATE T_PZ_Main SET c_UF = 'Y' WHERE c_Code = @code
END
GO
-- BizPZ.ToUFUn: a sent voucher is marked as not sent ("Y"), else the reason.
CREATE PROCEDURE P_PZ_RefreshUn @type varchar(30), @code varchar(30)
AS
BEGIN
    IF EXISTS (SELECT * FROM T_PZ_Main WHERE c_Code = @code AND c_UF = 'Y')
    BEGIN
        UPDATE T_PZ_Main SET c_UF = NULL WHERE c_Code = @code
        SELECT 'Y'
    END
    ELSE
    BEGIN
        SELECT N'凭证未传入!'
    END
END
GO


-- ==== 004 API framework and 003 console: UAP metadata, vouchers and the card tables ====
