/*
 * Runs end-to-end tests against two SOAP services that a shared collection fixture starts once
 * before the "web" tests and stops after the last of them. Two hand-written SoapHttpClientProtocol
 * proxies map each operation onto Invoke, which returns the return value at index 0 and then each
 * ref argument in declaration order. The tests write rows through one operation and read them back
 * through another, so they depend on the database keeping state between calls. Tests that insert
 * rows use their own codes to keep those rows apart. The last two tests call the shared library
 * directly and first set its static connection, which stays set for later tests.
 */
using System;
using System.Data;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using CommonAll.DataDB;
using CommonAll.UserSys;
using Xunit;

namespace Net48.Tests
{
    /// <summary>Starts the 001 web services with scripts/start-web.sh (SQL Server, EBS and import stand-ins too) and stops them.</summary>
    public class WebHost : IDisposable
    {
        /// <summary>
        /// Run throws InvalidOperationException on a nonzero exit, so a failed start fails the
        /// collection instead of letting tests reach a dead endpoint.
        /// </summary>
        public WebHost()
        {
            SqlServerFixture.Run("start-web.sh");
        }

        /// <summary>
        /// xunit calls this once, after the collection's last test; unlike SqlServerFixture it
        /// always stops the stack, even one that was already running.
        /// </summary>
        public void Dispose()
        {
            SqlServerFixture.Run("stop-web.sh");
        }
    }

    /// <summary>
    /// The name must match the [Collection("web")] attribute on the test class. That pairing gives
    /// the tests one WebHost and makes tests in the collection run one at a time over the same
    /// database.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebHost>
    {
    }

    /// <summary>
    /// The namespace has to match the service's, because it qualifies the SOAP element names for
    /// every call made through this proxy.
    /// </summary>
    [WebServiceBinding(Namespace = "http://tempuri.org/")]
    public class WebServiceClient : SoapHttpClientProtocol
    {
        public WebServiceClient() { Url = "http://127.0.0.1:8080/UFWeb/1.asmx"; }

        [SoapDocumentMethod("http://tempuri.org/Userlogin")]
        public DataSet Userlogin(string username, string usercode, ref string m_res)
        {
            // m_res is sent as input too. The reply array holds the DataSet at index 0 and the
            // updated m_res at index 1.
            object[] r = Invoke("Userlogin", new object[] { username, usercode, m_res });
            // Assigning to the ref parameter hands the server's message back to the caller.
            m_res = (string)r[1];
            return (DataSet)r[0];
        }

        [SoapDocumentMethod("http://tempuri.org/getds")]
        public DataSet getds(string sqlstr, ref string exstr)
        {
            object[] r = Invoke("getds", new object[] { sqlstr, exstr });
            exstr = (string)r[1];
            return (DataSet)r[0];
        }

        [SoapDocumentMethod("http://tempuri.org/getno")]
        public int getno(string sqlstr, ref string exstr)
        {
            object[] r = Invoke("getno", new object[] { sqlstr, exstr });
            exstr = (string)r[1];
            // The cast unboxes the returned value and throws InvalidCastException if the reply
            // holds anything other than an int.
            return (int)r[0];
        }

        [SoapDocumentMethod("http://tempuri.org/getstring")]
        public string getstring(string sqlstr, ref string exstr)
        {
            object[] r = Invoke("getstring", new object[] { sqlstr, exstr });
            exstr = (string)r[1];
            return (string)r[0];
        }

        [SoapDocumentMethod("http://tempuri.org/DataSave")]
        public bool DataSave(DataSet dsSource, ref string exstr)
        {
            object[] r = Invoke("DataSave", new object[] { dsSource, exstr });
            exstr = (string)r[1];
            return (bool)r[0];
        }
    }

    [WebServiceBinding(Namespace = "http://tempuri.org/")]
    public class ServiceClient : SoapHttpClientProtocol
    {
        public ServiceClient() { Url = "http://127.0.0.1:8080/UFWeb/Service.asmx"; }

        [SoapDocumentMethod("http://tempuri.org/SQLSearch")]
        public DataSet SQLSearch(string sql) { return (DataSet)Invoke("SQLSearch", new object[] { sql })[0]; }

        [SoapDocumentMethod("http://tempuri.org/SQLSearchObj")]
        public string SQLSearchObj(string sql) { return (string)Invoke("SQLSearchObj", new object[] { sql })[0]; }

        /// <summary>
        /// The reply is ignored, so callers confirm the effect with a later query.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SQLSearchNo")]
        public void SQLSearchNo(string sql) { Invoke("SQLSearchNo", new object[] { sql }); }

        [SoapDocumentMethod("http://tempuri.org/DataSave")]
        public bool DataSave(DataSet dsData, ref string msg)
        {
            object[] r = Invoke("DataSave", new object[] { dsData, msg });
            msg = (string)r[1];
            return (bool)r[0];
        }

        [SoapDocumentMethod("http://tempuri.org/Remote_Search")]
        public DataSet Remote_Search(string type, string conn, string sql, ref string msg)
        {
            object[] r = Invoke("Remote_Search", new object[] { type, conn, sql, msg });
            msg = (string)r[1];
            return (DataSet)r[0];
        }

        [SoapDocumentMethod("http://tempuri.org/File_Save")]
        public bool File_Save(byte[] bytes, string table, string type, string code, string filename, string fileExt, string memo)
        {
            return (bool)Invoke("File_Save", new object[] { bytes, table, type, code, filename, fileExt, memo })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/File_Load")]
        public byte[] File_Load(string table, int id, string filename) { return (byte[])Invoke("File_Load", new object[] { table, id, filename })[0]; }

        [SoapDocumentMethod("http://tempuri.org/File_Modify")]
        public bool File_Modify(string table, int id, byte[] bytes, string memo) { return (bool)Invoke("File_Modify", new object[] { table, id, bytes, memo })[0]; }

        [SoapDocumentMethod("http://tempuri.org/Image_Save")]
        public bool Image_Save(byte[] bytes, string table, string columsnSave, string code, string columsncode)
        {
            return (bool)Invoke("Image_Save", new object[] { bytes, table, columsnSave, code, columsncode })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/ZZ")]
        public void ZZ(string code) { Invoke("ZZ", new object[] { code }); }

        [SoapDocumentMethod("http://tempuri.org/CX")]
        public void CX(string code) { Invoke("CX", new object[] { code }); }
    }

    [Collection("web")]
    public class WebServiceTests
    {
        /// <summary>
        /// The remote-search test and the library tests use this connection; it is the same text as
        /// SqlServerFixture.ConnectionString.
        /// </summary>
        private const string Conn = "Data Source=127.0.0.1,1433;Initial Catalog=UFDATA;User ID=sa;Password=sa;";
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets fresh proxies.
        /// </summary>
        private readonly WebServiceClient ws = new WebServiceClient();
        private readonly ServiceClient svc = new ServiceClient();

        [Fact]
        public void W1_Userlogin_AnswersEachCase()
        {
            // The same res is overwritten by every call, so each assertion checks the message from
            // the call just before it.
            string res = null;
            Assert.Null(ws.Userlogin("", "123", ref res));
            Assert.Equal("请输入用户名!", res);
            // Only the message is checked here; the returned DataSet is not.
            ws.Userlogin("nobody", "123", ref res);
            Assert.Equal("用户名不存在!", res);
            ws.Userlogin("admin", "124", ref res);
            Assert.Equal("用户名与密码不匹配!", res);
            Assert.Null(ws.Userlogin("stop", "123", ref res));
            Assert.Equal("此用户已停用!", res);
            // On success res is "Y", table 1 holds the user's row and table 2 must have at least
            // one row.
            DataSet ds = ws.Userlogin("admin", "123", ref res);
            Assert.Equal("Y", res);
            Assert.Equal("管理员", ds.Tables[1].Rows[0]["c_Name"]);
            Assert.NotEmpty(ds.Tables[2].Rows);
            // A user without a password logs in with an empty one only.
            ws.getno("INSERT INTO B_SysUser (c_Code, c_Name, c_Pwd, c_Status) VALUES ('nopwd', 'n', NULL, N'正常')", ref res);
            // The INSERT's return value is ignored; the call only sets up a row whose password is
            // NULL.
            Assert.Null(ws.Userlogin("nopwd", "999", ref res));
            Assert.Equal("用户名与密码不匹配!", res);
            Assert.NotNull(ws.Userlogin("nopwd", "", ref res));
            Assert.Equal("Y", res);
        }

        [Fact]
        public void W2_GetdsGetnoGetstring()
        {
            string ex = null;
            // The test expects getno to return the affected-row count, which is 1 for this
            // single-row INSERT.
            Assert.Equal(1, ws.getno("INSERT INTO B_SysRight (c_UserCode, c_FunCode, c_FunName) VALUES ('w2', 'W2', N'查')", ref ex));
            Assert.Equal("查", ws.getstring("SELECT c_FunName FROM B_SysRight WHERE c_UserCode = 'w2'", ref ex));
            Assert.Single(ws.getds("SELECT * FROM B_SysRight WHERE c_UserCode = 'w2'", ref ex).Tables[0].Rows);
            // ex went in null and stays null because none of the three calls failed.
            Assert.Null(ex);
            Assert.Null(ws.getds("SELECT * FROM NoSuchTable", ref ex));
            Assert.NotNull(ex);
        }

        [Fact]
        public void W3_DataSave_AddsChangesDeletes()
        {
            string ex = null;
            string sql = "SELECT * FROM B_SysRight WHERE c_UserCode = 'w3' ORDER BY c_FunCode";
            // Keyed is needed because Rows.Add passes a null ID, which then takes -1 and -2.
            // Values go in column order: ID, c_UserCode, c_FunCode, c_FunName.
            DataSet ds = Keyed(ws.getds(sql, ref ex));
            ds.Tables[0].Rows.Add(null, "w3", "A", "a");
            ds.Tables[0].Rows.Add(null, "w3", "B", "b");
            // The second argument is the failure message, so a refused save shows the service's
            // text.
            Assert.True(ws.DataSave(ds, ref ex), ex);
            // Reloading gives rows their server IDs and an unchanged state. ORDER BY c_FunCode
            // puts A at index 0, where it is edited, and B at index 1, where it is deleted.
            ds = Keyed(ws.getds(sql, ref ex));
            ds.Tables[0].Rows[0]["c_FunName"] = "a2";
            // Delete only marks the row as Deleted and keeps it in the table, so DataSave still
            // sees it and can remove it on the server.
            ds.Tables[0].Rows[1].Delete();
            Assert.True(ws.DataSave(ds, ref ex), ex);
            DataTable t = ws.getds(sql, ref ex).Tables[0];
            Assert.Single(t.Rows);
            Assert.Equal("a2", t.Rows[0]["c_FunName"]);
        }

        [Fact]
        public void S1_SQLSearch()
        {
            // SQLSearchNo returns nothing, so the insert is checked by the two reads after it.
            svc.SQLSearchNo("INSERT INTO B_SysRight (c_UserCode, c_FunCode, c_FunName) VALUES ('s1', 'S1', N'查询')");
            Assert.Equal("查询", svc.SQLSearchObj("SELECT c_FunName FROM B_SysRight WHERE c_UserCode = 's1'"));
            Assert.Single(svc.SQLSearch("SELECT * FROM B_SysRight WHERE c_UserCode = 's1'").Tables[0].Rows);
        }

        [Fact]
        public void S2_DataSave()
        {
            string msg = null;
            // No 's2' rows exist yet, but the empty result still carries the columns Keyed needs.
            DataSet ds = Keyed(svc.SQLSearch("SELECT * FROM B_SysRight WHERE c_UserCode = 's2'"));
            ds.Tables[0].Rows.Add(null, "s2", "S2", "存");
            Assert.True(svc.DataSave(ds, ref msg), msg);
            Assert.Equal("存", svc.SQLSearchObj("SELECT c_FunName FROM B_SysRight WHERE c_UserCode = 's2'"));
        }

        [Fact]
        public void S3_Remote_Search()
        {
            string msg = null;
            // The service receives a provider invariant name and a connection string; the check
            // reads the first cell of the first row.
            DataSet ds = svc.Remote_Search("System.Data.SqlClient", Conn, "SELECT c_Name FROM B_SysUser WHERE c_Code = 'admin'", ref msg);
            Assert.Equal("管理员", ds.Tables[0].Rows[0][0]);
            // An unknown provider gives a null DataSet and fills msg.
            Assert.Null(svc.Remote_Search("No.Such.Provider", Conn, "SELECT 1", ref msg));
            Assert.NotNull(msg);
        }

        [Fact]
        public void S4_File_SaveLoadModify()
        {
            // The values 0 and 255 check that bytes at both ends of the range survive the round
            // trip.
            byte[] first = { 0, 1, 2, 255 }, second = { 9, 8, 7 };
            Assert.True(svc.File_Save(first, "T_File", "doc", "F4", "a", ".txt", "m"));
            // The scalar comes back as a string; int.Parse throws if the query finds no row.
            int id = int.Parse(svc.SQLSearchObj("SELECT ID FROM T_File WHERE c_Code = 'F4'"));
            Assert.Equal(first, svc.File_Load("T_File", id, "a.txt"));
            Assert.True(svc.File_Modify("T_File", id, second, "m2"));
            Assert.Equal(second, svc.File_Load("T_File", id, "a.txt"));
        }

        [Fact]
        public void S5_Image_Save_OnQuotedCode()
        {
            // The code holds a single quote, so the lookup below writes it doubled, as a SQL
            // literal needs.
            Assert.True(svc.File_Save(new byte[] { 1 }, "T_File", "img", "F'5", "p", ".png", ""));
            Assert.True(svc.Image_Save(new byte[] { 5, 0, 5 }, "T_File", "FileImage", "F'5", "c_Code"));
            int id = int.Parse(svc.SQLSearchObj("SELECT ID FROM T_File WHERE c_Code = 'F''5'"));
            // The test expects File_Load to return the three bytes Image_Save wrote, not the
            // single byte File_Save stored.
            Assert.Equal(new byte[] { 5, 0, 5 }, svc.File_Load("T_File", id, "p.png"));
        }

        [Fact]
        public void S6_ZZ_CX_MarkOnEbsS()
        {
            // ZZ and CX return nothing; each one's effect shows as "S" in the result column of its
            // row.
            svc.ZZ("ZZ001");
            svc.ZZ("ZZ002");
            svc.CX("CX001");
            Assert.Equal("S", svc.SQLSearchObj("SELECT c_EBS_Res FROM T_ZZ_Main WHERE c_Code = 'ZZ001'"));
            // ZZ002's item name holds a double quote, which goes into the JSON escaped.
            Assert.Equal("S", svc.SQLSearchObj("SELECT c_EBS_Res FROM T_ZZ_Main WHERE c_Code = 'ZZ002'"));
            Assert.Equal("S", svc.SQLSearchObj("SELECT c_EBS_Res FROM T_CX_Main WHERE c_Code = 'CX001'"));
        }

        [Fact]
        public void CommonAll_ConfigInit_LoginRefusesAStoppedUser()
        {
            string msg;
            // m_conn is static and the last test sets it, so clearing it keeps this test from
            // running on a connection left by another test.
            DBService.m_conn = null;
            UserInfo.ConfigInit(Path.Combine(SqlServerFixture.Root, "config"));
            Assert.False(UserInfo.Login("stop", out msg));
            Assert.Equal("此用户已停用!", msg);
        }

        [Fact]
        public void CommonAll_DataSave_AllOrNothing_AndKeyNeeded()
        {
            Exception ex = null;
            // This sets the static connection that BizCommon uses.
            DBService.m_conn = Conn;
            DataSet ds = BizCommon.SQLSearch("SELECT * FROM B_SysRight WHERE c_UserCode = 'tx'");
            ds.Tables[0].TableName = "B_SysRight";
            ds.Tables[0].Rows.Add(null, "tx", "A", "a");
            // The second table names a table the database lacks, so its insert fails inside the
            // same save as the B_SysRight row.
            DataTable bad = ds.Tables.Add("NoSuchTable");
            bad.Columns.Add("x");
            bad.Rows.Add("1");
            Assert.False(BizCommon.DataSave(ds, ref ex));
            Assert.NotNull(ex);
            // A count of "0" shows that the B_SysRight row was not kept after the other table
            // failed.
            Assert.Equal("0", BizCommon.SQLSearchObj("SELECT COUNT(*) FROM B_SysRight WHERE c_UserCode = 'tx'"));
            // No primary key is set on this table, and the test expects DataSave to refuse the
            // changed row with a message about the key.
            ds = BizCommon.SQLSearch("SELECT * FROM B_SysUser");
            ds.Tables[0].TableName = "B_SysUser";
            ds.Tables[0].Rows[0]["c_Name"] = "x";
            ex = null;
            Assert.False(BizCommon.DataSave(ds, ref ex));
            Assert.Contains("主键", ex.Message);
        }

        /// <summary>
        /// Names the table and makes ID its key, so DataSave can match rows to B_SysRight.
        /// </summary>
        private static DataSet Keyed(DataSet ds)
        {
            DataTable t = ds.Tables[0];
            t.TableName = "B_SysRight";
            t.Columns["ID"].AutoIncrement = true;
            // A seed and step of -1 give new rows IDs of -1, -2 and so on, which cannot collide
            // with positive IDs loaded from the server.
            t.Columns["ID"].AutoIncrementSeed = -1;
            t.Columns["ID"].AutoIncrementStep = -1;
            t.PrimaryKey = new[] { t.Columns["ID"] };
            return ds;
        }
    }
}
