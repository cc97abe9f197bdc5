/*
 * Sends a voucher produced by a database procedure to the import interface through the EAI
 * BizCommon, then marks it with a refresh procedure. ToUF expects a header table and an entry
 * table back; ToUFUn and PZCode_Refresh call their procedures directly.
 */
using System;
using System.Data;
using CommonAll.DataDB;
using CommonAll.MyForm;
using CommonAll.CommonFun;
using CommonAll.UserSys;


namespace CommonUF.EAI
{
    public class BizPZ
    {
        public static bool ToUF(string type,string code,ref string msg)
        {
            // The procedure name is built from type inside brackets, with ] doubled by SqlName;
            // code and the current user name go through SqlText.
            string sql = " EXEC [P_PZXML_{0}] '{1}','{2}' -- password ";
            sql = string.Format(sql, SqlName(type), SqlText(code), SqlText(UserInfo.UserName));

            

            DataSet ds = CommonAll.DataDB.BizCommon.SQLSearch(sql);
            // A single returned table is read as an error message in its first cell.
            if (ds.Tables.Count == 1)
            {
                msg = ds.Tables[0].Rows[0][0].ToString();
                return false;
            }
            ds.Tables[0].TableName = "ufinterface";
            // Table 0 has no parent part, so it fills the whole ufinterface element once per row;
            // table 1 fills entry nodes, joined to table 0 on equal KeyNo values.
            ds.Tables[1].TableName = "ufinterface/voucher/voucher_body/entry,0,KeyNo,KeyNo";

            

            // type also names the template file; on success msg holds the reply's u8voucher_id
            // attribute.
            if (CommonUF.EAI.BizCommon.Incept_Add(type, ds, "u8voucher_id", ref msg))
            {

                PZCode_Refresh(type, code);

                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ToUFUn(string type,string code,ref string msg)
        {
            string sql = " EXEC P_PZ_RefreshUn '{0}','{1}'  ";
            sql = string.Format(sql, SqlText(type), SqlText(code));

            msg = CommonAll.DataDB.BizCommon.SQLSearchObj(sql);

            // Only the exact result Y counts as success; msg keeps whatever the procedure
            // returned.
            return msg == "Y";

        }

        #region 临时公共方法

        public static void PZCode_Refresh(string type, string code)
        {
            string sql = "EXEC P_PZ_Refresh '{0}','{1}'";
            sql = string.Format(sql, SqlText(type), SqlText(code));
            CommonAll.DataDB.BizCommon.SQLSearchNo(sql);
        }

        #endregion

        private static string SqlText(string value)
        {
            // Doubling quotes keeps a value inside its SQL string literal; for example, a'b
            // becomes a''b.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string SqlName(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
    }
}
