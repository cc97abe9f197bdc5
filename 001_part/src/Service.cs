/*
 * Exposes SOAP web methods that pass SQL text to BizCommon helpers, store and read binary file or
 * image columns through parameterized ADO.NET commands, and send rows from two stored procedures
 * as JSON to a remote REST endpoint. Each construction stores the "DB" connection string in the
 * static DBService.m_conn, which every SqlConnection opened in this class reads, so construction
 * must finish before any file or image method runs. Table and column names are bracket-quoted
 * before they are formatted into command text, while values go in as parameters. ZZ and CX share
 * one flow: query, build JSON, POST, then mark the source row on success.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CommonAll.DataDB;
using CommonAll.CommonFun;
using CommonAll.DataWeb;
using System.Net;
using System.Text;
using System.IO;


[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]

public class Service : System.Web.Services.WebService
{
    /// <summary>
    /// Runs on every construction, so the static connection string and the DLLReg call are repeated
    /// each time; DataWebService is set only for the duration of DLLReg and cleared right after it.
    /// </summary>
    public Service()
    {
        // If the configuration has no "DB" entry, the indexer returns null and reading
        // ConnectionString throws, so the service cannot be constructed.
        DBService.m_conn = System.Configuration.ConfigurationManager.ConnectionStrings["DB"].ConnectionString;
        BizCommon.DataWebService = new CommonAll.DataWeb.Service();
        BizCommon.DLLReg();
        BizCommon.DataWebService = null;
    }

    /// <summary>
    /// This method and the next two hand the caller's SQL text straight to the matching BizCommon
    /// helper with no checks of their own; results and errors are whatever those helpers produce.
    /// </summary>
    [WebMethod]
    public DataSet SQLSearch(string sql)
    {
        return BizCommon.SQLSearch(sql);
    }

    [WebMethod]
    public string SQLSearchObj(string sql)
    {
        return BizCommon.SQLSearchObj(sql);
    }

    [WebMethod]
    public void SQLSearchNo(string sql)
    {
        BizCommon.SQLSearchNo(sql);
    }

    /// <summary>
    /// BizCommon.DataSave reports failure through ex, and only its Message is copied into msg; when
    /// no exception is set, msg keeps the value the caller sent.
    /// </summary>
    [WebMethod]
    public Boolean DataSave(DataSet dsData, ref string msg)
    {
        Exception ex = null;
        Boolean b = BizCommon.DataSave(dsData, ref ex);
        if (ex != null) { msg = ex.Message; }

        return b;
    }

    /// <summary>
    /// type and conn are passed through unchanged to BizCommon.Remote_SQLSearch, and errors reach
    /// the caller the same way as in DataSave, through msg.
    /// </summary>
    [WebMethod]
    public DataSet Remote_Search(string type, string conn, string sql, ref string msg)
    {
        Exception ex = null;
        DataSet ds = BizCommon.Remote_SQLSearch(type, conn, sql, ref ex);
        if (ex != null) { msg = ex.Message; }
        return ds;
    }

   

    /// <summary>
    /// Inserts one row, with every value bound as a parameter. c_Name gets filename alone and
    /// c_FileName gets filename plus fileExt, so "report" and ".pdf" give "report.pdf". Any
    /// exception, including a null table name thrown from QuoteName, returns false.
    /// </summary>
    [WebMethod]
    public Boolean File_Save(byte[] bytes, string table, string type, string code, string filename, string fileExt, string memo)
    {
        try
        {
            string cmdtext = @"INSERT INTO {0} ( c_Code ,c_Name , c_Type , c_Memo , c_FileName, FileImage ) 
VALUES( @Code,@Name,@Type,@Memo,@FileName,@FileImage)";
            cmdtext = string.Format(cmdtext, QuoteName(table));
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = new SqlConnection(DBService.m_conn);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = cmdtext;
            SqlParameter sqlp = cmd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar);
            sqlp.Value = code;
            sqlp = cmd.Parameters.Add("@Name", System.Data.SqlDbType.VarChar);
            sqlp.Value = filename;
            sqlp = cmd.Parameters.Add("@Type", System.Data.SqlDbType.VarChar);
            sqlp.Value = type;
            sqlp = cmd.Parameters.Add("@Memo", System.Data.SqlDbType.VarChar);
            sqlp.Value = memo;
            sqlp = cmd.Parameters.Add("@FileName", System.Data.SqlDbType.VarChar);
            sqlp.Value = filename + fileExt;
            sqlp = cmd.Parameters.Add("@FileImage", System.Data.SqlDbType.Image);
            sqlp.Value = bytes;
            // The using block disposes the connection even if ExecuteNonQuery throws; that
            // exception then reaches the outer catch and becomes false.
            using (cmd.Connection)
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            return true;
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// id is an int, so it formats as digits only. The table name is bracketed as one identifier
    /// here, so "dbo.Files" becomes "[dbo.Files]" rather than the two parts QuoteName would
    /// produce.
    /// </summary>
    [WebMethod]
    public byte[] File_Load(string table, int id,string filename)
    {
        try
        {
            string sql = "SELECT  TOP 1 FileImage FROM [{0}] WHERE [ID] = {1}";
            sql = string.Format(sql, table.Replace("]", "]]"), id);
            // An empty result, a missing table or a DBNull FileImage makes the row index or the
            // byte[] cast throw, and the catch turns that into null.
            return (byte[])BizCommon.SQLSearch(sql).Tables[0].Rows[0][0];
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// 修改文件
    /// </summary>
    [WebMethod]
    public Boolean File_Modify(string table, int id, byte[] bytes, string memo)
    {
        // Replaces c_Memo and FileImage on the row with the given ID in one UPDATE.
        // ExecuteNonQuery's affected-row count is not checked, so an ID that matches nothing still
        // returns true.
        try
        {
            string cmdtext = @"UPDATE [{0}] 
  SET c_Memo = @Memo
      ,FileImage = @FileImage
  WHERE [ID] = {1}";
            cmdtext = string.Format(cmdtext, table.Replace("]", "]]"),id);
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = new SqlConnection(DBService.m_conn);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = cmdtext;
            SqlParameter sqlp = cmd.Parameters.Add("@Memo", System.Data.SqlDbType.VarChar);
            sqlp.Value = memo;
            sqlp = cmd.Parameters.Add("@FileImage", System.Data.SqlDbType.Image);
            sqlp.Value = bytes;
            using (cmd.Connection)
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes bytes into one column of every row whose key column equals code. Placeholders map by
    /// argument position: {0} table, {1} column to save, {2} code and {3} key column, so {3}
    /// appearing before {2} in the text still gets the key column.
    /// </summary>
    [WebMethod]
    public Boolean Image_Save(byte[] bytes ,string table ,string columsnSave ,string code ,string columsncode)
    {
        string cmdtext;
        SqlCommand cmd;
        SqlParameter sqlp;
        try
        {
            cmdtext = @"UPDATE {0} SET {1} = @Image WHERE {3} = '{2}'";
            cmdtext = BizString.SQLFormat(cmdtext, QuoteName(table), QuoteName(columsnSave), code, QuoteName(columsncode) );
            cmd = new SqlCommand();
            cmd.Connection = new SqlConnection(DBService.m_conn);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = cmdtext;
            sqlp = cmd.Parameters.Add("@Image", System.Data.SqlDbType.Image);
            sqlp.Value = bytes;
            using (cmd.Connection)
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Splits on dots and brackets each part, doubling any ']' so it stays inside the identifier:
    /// "dbo.My]Tab" becomes "[dbo].[My]]Tab]". A null name throws from Split, and each caller's
    /// catch turns that into false.
    /// </summary>
    private static string QuoteName(string name)
    {
        return string.Join(".", name.Split('.').Select(p => "[" + p.Replace("]", "]]") + "]").ToArray());
    }

    [WebMethod]
    public void ZZ(string code)
    {
        try
        {
            string sql = "EXEC P_EBS_ZZ_GetData '{0}'";
            sql = BizString.SQLFormat(sql, code);
            DataSet ds = BizCommon.SQLSearch(sql);
            // Returns without sending when the dataset is null or has no rows; a first cell equal
            // to "N" in the first row also stops the send.
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }
            if (ds.Tables[0].Rows[0][0].ToString() == "N")
            {
                return;
            }
            // This fixed opening nests listdata inside P_DATA, InputParameters, P_MIS_MAIN_Input
            // and the outer object, so the "]}}}}" appended after the loop must keep that same
            // depth.
            var json = @"
{
""P_MIS_MAIN_Input"": {""@xmlns"":""http://erp.example:8001/webservices/rest/CUX_INV_PKG/P_MIS_MAIN/"",""RESTHeader"": {""@xmlns"":""http://erp.example:8001/webservices/rest/CUX_INV_PKG/header"",""Responsibility"":""APPLICATION_DEVELOPER"",""RespApplication"":""FND"",""SecurityGroup"":""STANDARD"",""NLSLanguage"":""SIMPLIFIED CHINESE"",""Org_Id"":""81""},""InputParameters"": {""P_TYPE"":"""",""P_DATA"": {""listdata"":[";
            //格式化查询出来的数据
            bool isfirst = true;
            // Each row becomes one JSON object keyed by column name, and each value is the cell's
            // text escaped by JavaScriptStringEncode, so numbers are sent as strings and DBNull as
            // "". The isfirst flags place commas only between items: two rows with columns A and B
            // give {"A":"1","B":"2"} then ,{"A":"3","B":"4"}.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (isfirst)
                {
                    json += "{";
                }
                else
                {
                    json += ",{";
                }
                bool isfirst2 = true;
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    if (isfirst2)
                    {
                        json += "\"" + dc.ColumnName + "\":\"" + HttpUtility.JavaScriptStringEncode(dr[dc.ColumnName].ToString()) + "\"";
                    }
                    else
                    {
                        json += ",\"" + dc.ColumnName + "\":\"" + HttpUtility.JavaScriptStringEncode(dr[dc.ColumnName].ToString()) + "\"";
                    }
                    isfirst2 = false;
                }
                json += "}\n";
                isfirst = false;
            }
            json += @"
]}}}}
";
          // The endpoint comes from the EbsUrl app setting. ContentLength is taken from the UTF-8
          // byte count, not the string length, so multibyte characters are counted correctly.
          string url = ConfigurationManager.AppSettings["EbsUrl"];
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Credentials = new NetworkCredential("<username>", "<password>");
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            httpWebRequest.ContentLength = bytes.Length;
            Stream stream;
            try
            {
                stream = httpWebRequest.GetRequestStream();
            }
            catch
            {
                stream = null;
            }
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
            HttpWebResponse httpWebResponse;
            // A WebException for an HTTP error status still carries the server's response, so that
            // body is read and checked the same way as a success.
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException ex)
            {
                httpWebResponse = (ex.Response as HttpWebResponse);
            }

          Stream responseStream = httpWebResponse.GetResponseStream();

          StreamReader streamReader = new StreamReader(responseStream);

          string responseText = streamReader.ReadToEnd();

          streamReader.Close();

          // Success is a plain substring match, so the text must match exactly, including the
          // space on each side of the colon and the trailing comma; any other formatting of the
          // same status counts as failure.
          string res = "\"X_RETURN_STATUS\" : \"S\",";

          if (responseText.Contains(res))
          {
              //成功之后记录操作
              string rmemo = @"UPDATE T_ZZ_Main SET c_EBS_Res = 'S' WHERE c_Code = '{0}'";
              // Quotes in code are doubled so it stays inside the string literal. c_EBS_Res is
              // written only on a matched success, so a failed or unparsed send leaves it
              // unchanged, and the outer catch hides every error from the caller.
              rmemo = string.Format(rmemo, code == null ? null : code.Replace("'", "''"));
              BizCommon.SQLSearchNo(rmemo);
          }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Follows the same sequence as ZZ but reads from P_EBS_CX_GetData and marks T_CX_Main; a
    /// change to the JSON building, the request or the success check must be made in both methods.
    /// </summary>
    [WebMethod]
    public void CX(string code)
    {
        try
        {
            string sql = "EXEC P_EBS_CX_GetData '{0}'";
            sql = BizString.SQLFormat(sql, code);
            DataSet ds = BizCommon.SQLSearch(sql);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }
            if (ds.Tables[0].Rows[0][0].ToString() == "N")
            {
                return;
            }
            var json = @"
{
""P_MIS_MAIN_Input"": {""@xmlns"":""http://erp.example:8001/webservices/rest/CUX_INV_PKG/P_MIS_MAIN/"",""RESTHeader"": {""@xmlns"":""http://erp.example:8001/webservices/rest/CUX_INV_PKG/header"",""Responsibility"":""APPLICATION_DEVELOPER"",""RespApplication"":""FND"",""SecurityGroup"":""STANDARD"",""NLSLanguage"":""SIMPLIFIED CHINESE"",""Org_Id"":""81""},""InputParameters"": {""P_TYPE"":"""",""P_DATA"": {""listdata"":[";
            //格式化查询出来的数据
            bool isfirst = true;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (isfirst)
                {
                    json += "{";
                }
                else
                {
                    json += ",{";
                }
                bool isfirst2 = true;
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    if (isfirst2)
                    {
                        json += "\"" + dc.ColumnName + "\":\"" + HttpUtility.JavaScriptStringEncode(dr[dc.ColumnName].ToString()) + "\"";
                    }
                    else
                    {
                        json += ",\"" + dc.ColumnName + "\":\"" + HttpUtility.JavaScriptStringEncode(dr[dc.ColumnName].ToString()) + "\"";
                    }
                    isfirst2 = false;
                }
                json += "}\n";
                isfirst = false;
            }
            json += @"
]}}}}
";
          string url = ConfigurationManager.AppSettings["EbsUrl"];
          HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
          httpWebRequest.Method = "POST";
          httpWebRequest.Accept = "application/json";
          httpWebRequest.ContentType = "application/json";
          httpWebRequest.Credentials = new NetworkCredential("<username>", "<password>");
          byte[] bytes = Encoding.UTF8.GetBytes(json);
          httpWebRequest.ContentLength = bytes.Length;
          Stream stream;
          try
          {
              stream = httpWebRequest.GetRequestStream();
          }
          catch
          {
              stream = null;
          }
          stream.Write(bytes, 0, bytes.Length);
          stream.Close();
          HttpWebResponse httpWebResponse;
          try
          {
              httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
          }
          catch (WebException ex)
          {
              httpWebResponse = (ex.Response as HttpWebResponse);
          }
          
          Stream responseStream = httpWebResponse.GetResponseStream();
          
          StreamReader streamReader = new StreamReader(responseStream);
          
          string responseText = streamReader.ReadToEnd();
          
          streamReader.Close();
          
          string res = "\"X_RETURN_STATUS\" : \"S\",";
          
          if (responseText.Contains(res))
          {
              //成功之后记录操作
              string rmemo = @"UPDATE T_CX_Main SET c_EBS_Res = 'S' WHERE c_Code = '{0}'";
              // Records success on T_CX_Main the same way ZZ does for T_ZZ_Main, with quotes in
              // code doubled before formatting.
              rmemo = string.Format(rmemo, code == null ? null : code.Replace("'", "''"));
              BizCommon.SQLSearchNo(rmemo);
          }
        }
        catch
        {
        }
    }
}
