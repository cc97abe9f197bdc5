/*
 * Exposes SOAP web methods that hand SQL text or a DataSet to SqlHelper, with error text returned
 * through the ref string. Each service instance first sets the connection string from the "DB"
 * entry. Userlogin runs one batch that checks user code, password hash and status in turn.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web.Services;
using xx.SqlData;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class WebService : System.Web.Services.WebService
{
    public WebService()
    {
        SqlHelper.Init(ConfigurationManager.ConnectionStrings["DB"].ConnectionString);//初始化连接字符串
    }

    [WebMethod]
    public bool DataSave(System.Data.DataSet dsSource, ref string exstr)
    {
        return SqlHelper.DataSave(dsSource, ref exstr);
    }

    [WebMethod]
    public System.Data.DataSet getds(string sqlstr, ref string exstr)
    {
        return SqlHelper.getds(sqlstr, ref exstr);
    }
    [WebMethod]
    public int getno(string sqlstr, ref string exstr)
    {
        return SqlHelper.getno(sqlstr, ref exstr);
    }
    [WebMethod]
    public string getstring(string sqlstr, ref string exstr)
    {
        return SqlHelper.getstring(sqlstr, ref exstr);
    }
    [WebMethod]
    public System.Data.DataSet Userlogin(string username, string usercode, ref string m_res)
    {
        // Only the empty string stops here; a null username goes on and becomes an empty string
        // below.
        if (username == "")
        {

            m_res = "请输入用户名!";
            return null;
        }

        string sql = @"
IF NOT EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}')
BEGIN
    SELECT '用户名不存在!'
END
ELSE IF NOT EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND (c_Pwd = '{1}' OR (c_Pwd IS NULL AND '{1}' = '{2}') ))
BEGIN
    SELECT '用户名与密码不匹配!'
END
ELSE IF EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND c_Status <> '正常')
BEGIN
    SELECT '此用户已停用!'
END
ELSE IF EXISTS(SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND (c_Pwd = '{1}' OR (c_Pwd IS NULL AND '{1}' = '{2}') ))
BEGIN
    SELECT 'Y'
    SELECT * FROM B_SysUser WHERE c_Code = '{0}' AND (c_Pwd = '{1}' OR (c_Pwd IS NULL AND '{1}' = '{2}') )
    SELECT * FROM B_SysRight
END
ELSE 
BEGIN
    SELECT '错误!'
END
";

        // Single quotes in the username are doubled for the SQL literal; the hash of an empty
        // string lets a user with a null c_Pwd log in with an empty password.
        sql = string.Format(sql, (username ?? "").Replace("'", "''"), xx.Md5.Md5Helper.GetMD5(usercode), xx.Md5.Md5Helper.GetMD5(""));

        System.Data.DataSet ds = SqlHelper.getds(sql);

        // The first cell holds Y or a message; on Y, later tables hold the user row and
        // B_SysRight.
        string res = ds.Tables[0].Rows[0][0].ToString();
        if (res == "Y")
        {
            m_res = "Y";
            return ds;
        }
        m_res = res;
        return null;
    }
}
