-- Schema of the program's database: the tables, stored procedures and rows that its jobs need, written
-- for SQL Server. The SQL Server stand-in (stubs/SqlServer) runs this file at start; batches are split on GO.
-- The stand-in runs T-SQL on SQLite: CREATE TABLE with SQL Server types (IDENTITY, PRIMARY KEY, DEFAULT, NOT NULL),
-- INSERT/UPDATE/DELETE/SELECT (TOP n, WITH(NOLOCK), [names], dbo., N'..', alias = expr, + on text, ISNULL, GETDATE,
-- LEN), CREATE PROCEDURE @p type [= default] AS [BEGIN] .. [END], EXEC, IF [NOT] EXISTS/ELSE, BEGIN/END, DECLARE, SET,
-- SELECT @v = .., RETURN, RAISERROR. Not: CONVERT (use CAST), DATEADD/DATEDIFF, CHARINDEX, WHILE, cursors, temp tables,
-- triggers, functions.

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
-- The material-out card '11' (service U8API/MaterialOut/Add): its UAP metadata (uap_vouchers.MetaXml, the head table
-- with the body table nested, one item per field the 003 console writes; the primary keys id/autoid are added by
-- EntityMeta), its tables in vouchers (BTQName head, BWQName body; the body's editprop column comes from the query),
-- the two tables, and an extension BO over its head with the body as sub-entity (Uap_VoucherRelation).
CREATE TABLE uap_vouchers (cardnumber nvarchar(30) NOT NULL PRIMARY KEY, MetaXml nvarchar(max))
GO
INSERT INTO uap_vouchers (cardnumber, MetaXml) VALUES ('11', N'<data><voucher><table id="H" tablename="MaterialOutHead" primarykey="id" primarykeytype="int"><item attributeid="H_A0001" fieldname="ccode" voucheritemtype="0" isnull="1" unique="0" maxlength="30"/><item attributeid="H_A0002" fieldname="ddate" voucheritemtype="7" isnull="1" unique="0" maxlength=""/><item attributeid="H_A0003" fieldname="cwhcode" voucheritemtype="10" isnull="1" unique="0" maxlength="10"/><item attributeid="H_A0004" fieldname="cbustype" voucheritemtype="6" isnull="1" unique="0" maxlength="20"/><item attributeid="H_A0005" fieldname="cmpocode" voucheritemtype="6" isnull="1" unique="0" maxlength="30"/><item attributeid="H_A0006" fieldname="iproorderid" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="H_A0007" fieldname="cpspcode" voucheritemtype="10" isnull="1" unique="0" maxlength="60"/><item attributeid="H_A0008" fieldname="vt_id" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="H_A0009" fieldname="csource" voucheritemtype="6" isnull="1" unique="0" maxlength="20"/><item attributeid="H_A0010" fieldname="cmaker" voucheritemtype="12" isnull="1" unique="0" maxlength="20"/><item attributeid="H_A0011" fieldname="bomfirst" voucheritemtype="9" isnull="1" unique="0" maxlength=""/><item attributeid="H_A0012" fieldname="imquantity" voucheritemtype="4" isnull="1" unique="0" maxlength=""/><table id="B" tablename="MaterialOutBody" primarykey="autoid" primarykeytype="int"><item attributeid="B_A0001" fieldname="cinvcode" voucheritemtype="10" isnull="0" unique="0" maxlength="60" bzeroallowable="0"/><item attributeid="B_A0002" fieldname="editprop" voucheritemtype="6" isnull="1" unique="0" maxlength="1"/><item attributeid="B_A0003" fieldname="iquantity" voucheritemtype="4" isnull="0" unique="0" maxlength="" maxvalue="100000" minvalue="0" numpoint="2"/><item attributeid="B_A0004" fieldname="cinvm_unit" voucheritemtype="6" isnull="1" unique="0" maxlength="20"/><item attributeid="B_A0005" fieldname="cinva_unit" voucheritemtype="6" isnull="1" unique="0" maxlength="20"/><item attributeid="B_A0006" fieldname="iinvexchrate" voucheritemtype="4" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0007" fieldname="inum" voucheritemtype="4" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0008" fieldname="inquantity" voucheritemtype="4" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0009" fieldname="innum" voucheritemtype="4" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0010" fieldname="cassunit" voucheritemtype="6" isnull="1" unique="0" maxlength="20"/><item attributeid="B_A0011" fieldname="impoids" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0012" fieldname="cmocode" voucheritemtype="6" isnull="1" unique="0" maxlength="30"/><item attributeid="B_A0013" fieldname="invcode" voucheritemtype="10" isnull="1" unique="0" maxlength="60"/><item attributeid="B_A0014" fieldname="imoseq" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0015" fieldname="iopseq" voucheritemtype="6" isnull="1" unique="0" maxlength="10"/><item attributeid="B_A0016" fieldname="iexpiratdatecalcu" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0017" fieldname="iorderdid" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0018" fieldname="iordertype" voucheritemtype="2" isnull="1" unique="0" maxlength=""/><item attributeid="B_A0019" fieldname="isotype" voucheritemtype="2" isnull="1" unique="0" maxlength=""/></table></table></voucher></data>')
GO
CREATE TABLE vouchers (cardnumber nvarchar(30) NOT NULL PRIMARY KEY, BTQName nvarchar(60), BWQName nvarchar(60))
GO
INSERT INTO vouchers (cardnumber, BTQName, BWQName) VALUES ('11', 'MaterialOutHead', 'MaterialOutBody')
GO
CREATE TABLE MaterialOutHead (id int NOT NULL PRIMARY KEY, ccode nvarchar(30), ddate datetime, cwhcode nvarchar(10), cbustype nvarchar(20),
    cmpocode nvarchar(30), iproorderid int, cpspcode nvarchar(60), vt_id int, csource nvarchar(20), cmaker nvarchar(20), bomfirst int,
    imquantity decimal(20,6))
GO
CREATE TABLE MaterialOutBody (autoid int NOT NULL PRIMARY KEY, id int, cinvcode nvarchar(60), iquantity decimal(20,6), cinvm_unit nvarchar(20),
    cinva_unit nvarchar(20), iinvexchrate decimal(20,6), inum decimal(20,6), inquantity decimal(20,6), innum decimal(20,6), cassunit nvarchar(20),
    impoids int, cmocode nvarchar(30), invcode nvarchar(60), imoseq int, iopseq nvarchar(10), iexpiratdatecalcu int, iorderdid int,
    iordertype int, isotype int)
GO
CREATE TABLE Uap_VoucherRelation (Id int NOT NULL PRIMARY KEY, Name nvarchar(60), UapMetaId nvarchar(100), ProId nvarchar(30), ParentId int)
GO
INSERT INTO Uap_VoucherRelation (Id, Name, UapMetaId, ProId, ParentId) VALUES (1, 'MaterialOut', '11\H', 'ST', NULL)
INSERT INTO Uap_VoucherRelation (Id, Name, UapMetaId, ProId, ParentId) VALUES (2, 'Rows', '11\B', 'ST', 1)
GO
