// Stands in for the ERP's sign-in component (U8Login.clsLogin): a plain sign-in. An empty user is
// refused with the reason in ShareString; any other login is accepted. The account and metadata
// data sources always point at the SQL Server stand-in, whose address comes from the setting
// U8LOGIN_SQLSERVER (default 127.0.0.1,1433), never at the server or address the caller passes.
using System;

namespace U8Login
{
    public class clsLogin
    {
        /// <summary>The reason of the last refused login.</summary>
        public string ShareString { get; private set; } = string.Empty;

        /// <summary>OLE DB connection string of the account database.</summary>
        public string UfDbName { get; private set; }

        /// <summary>OLE DB connection string of the metadata database.</summary>
        public string UfMetaName { get; private set; }

        public string UserId { get; private set; }

        public string AccId { get; private set; }

        public string LoginDate { get; private set; }

        public bool Login(ref string cUserId, ref string cSubIP, ref string cAccID, ref string cU8DB, ref string cU8UserID, ref string cDate, ref string cIP, ref string cPassword)
        {
            if (string.IsNullOrEmpty(cUserId))
            {
                ShareString = "用户名不能为空.";
                return false;
            }
            string server = Environment.GetEnvironmentVariable("U8LOGIN_SQLSERVER") ?? "127.0.0.1,1433";
            string source = "Provider=SQLOLEDB;Data Source=" + server + ";User ID=sa;Password=sa;Initial Catalog=";
            UfDbName = source + "UFDATA_" + cAccID;
            UfMetaName = source + "UFMeta_" + cAccID;
            UserId = cUserId;
            AccId = cAccID;
            LoginDate = cDate;
            ShareString = string.Empty;
            return true;
        }
    }
}
