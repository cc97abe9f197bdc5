/*
 * Static data access built on two connection strings held in static fields. One string is for the
 * metadata database (Uap_VoucherRelation, uap_vouchers) and the other is for the UFDATA database
 * (vouchers). SetDbConnection or the two properties must assign them before any query runs, and
 * every later call in the process then uses those values. The relation queries map rows into
 * MetaInfo objects, and QueryMetaXmlByCardNumber returns the raw XML that EntityMetaFactory
 * parses. GetMetaSchemaXml reads a voucher's header or body table name over OLE DB, then saves an
 * empty ADODB recordset of that table as XML. Each method opens and disposes its own connection.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.IO;
namespace UFIDA.U8.U8APIFramework.DBAccess
{
    public class UAPMetaDbAccessor
    {
        // 构造函数
        private UAPMetaDbAccessor()
        {
        }

        #region data member
        /// <summary>
        /// Starts empty; holds the metadata database string used by the three SqlClient queries.
        /// </summary>
        private static string _metaConnectionStr = "";
        /// <summary>
        /// Starts empty; holds the UFDATA string, which is used both as an OLE DB and as an ADODB
        /// connection string, so it must suit both providers.
        /// </summary>
        private static string _ufDataConnectionStr = "";
        #endregion

        #region 扩展信息
        /// <summary>
        /// 设置连接串
        /// </summary>
        /// <param name="metaConStr">
        /// 元数据库连接串
        /// </param>
        /// <param name="ufDataConStr">
        /// UFDATA库连接串
        /// </param>
        public static void SetDbConnection(string metaConStr, string ufDataConStr)
        {
            // Both strings are replaced together and the change applies to every caller, because
            // the fields are static.
            _metaConnectionStr = metaConStr;
            _ufDataConnectionStr = ufDataConStr;
        }

        /// <summary>
        /// 元数据库连接串
        /// </summary>
        public static string MetaConStr
        {
            get { return _metaConnectionStr; }
            set { _metaConnectionStr = value; }
        }

        /// <summary>
        /// UFDATA 库连接串
        /// </summary>
        public static string UfDataConStr
        {
            get { return _ufDataConnectionStr; }
            set { _ufDataConnectionStr = value; }
        }
        #endregion

        /// <summary>
        /// 返回子Meta集合，返回的MetaInfo属性:
        /// Id、Name、UapMetaId、ProId
        /// </summary>
        public static ArrayList GetSubMetaInfosByMetaId(int metaId)
        {
            // The list is only returned when it has entries, because the no-rows case below
            // returns null instead.
            ArrayList alResult = new ArrayList();

            using (SqlConnection conn = new SqlConnection(_metaConnectionStr))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select Id,Name,UapMetaId,ProId from Uap_VoucherRelation where ParentId=@ParentId";
                cmd.Parameters.AddWithValue("@ParentId", metaId);

                SqlDataReader dr = cmd.ExecuteReader();
                if (!dr.HasRows)
                {
                    // Callers get null, not an empty list, when no child rows exist for this
                    // ParentId.
                    return null;
                }
                while (dr.Read())
                {
                    MetaInfo mi = new MetaInfo();
                    // The int cast throws if Id is DBNull or not an int; the `as string` reads
                    // turn DBNull into null instead.
                    mi.Id = (int)dr["Id"];
                    mi.Name = dr["Name"] as string;
                    mi.UapMetaId = dr["UapMetaId"] as string;
                    mi.ProId = dr["ProId"] as string;
                    alResult.Add(mi);
                }
            }
            return alResult;
        }

        /// <summary>
        /// 返回Meta信息，返回的MetaInfo属性:
        /// Id、Name、UapMetaId、ProId
        /// </summary>
        public static MetaInfo QueryMetaInfoByMetaId(int metaId)
        {
            using (SqlConnection con = new SqlConnection())
            {
                con.ConnectionString = _metaConnectionStr;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandText = "select Id,Name,UapMetaId,ProId from Uap_VoucherRelation where Id=@Id";
                cmd.Parameters.AddWithValue("@Id", metaId);
                SqlDataReader dr = cmd.ExecuteReader();
                // The MetaInfo is never null; when no row matches, it keeps its default values.
                MetaInfo mi = new MetaInfo();
                if (dr.HasRows)
                {
                    // Only the first row is read even if several rows share the Id.
                    dr.Read();
                    mi.Id = (int)dr["Id"];
                    mi.Name = dr["Name"] as string;
                    mi.UapMetaId = dr["UapMetaId"] as string;
                    mi.ProId = dr["ProId"] as string;
                }
                return mi;
            }
        }

        /// <summary>
        /// 根据单据编码获得对应Uap Meta XML
        /// </summary>
        public static string QueryMetaXmlByCardNumber(string cardNumber)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = _metaConnectionStr;
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select MetaXml from uap_vouchers where cardnumber=@cardnumber";
                // A null card number is sent as DBNull.Value, because a parameter whose Value is
                // null is not sent to the server at all.
                cmd.Parameters.AddWithValue("@cardnumber", (object)cardNumber ?? DBNull.Value);
                // ExecuteScalar gives null for no row and DBNull for a NULL column; `as string`
                // maps both to null, which EntityMetaFactory reports as missing meta.
                return cmd.ExecuteScalar() as string;
            }
        }

        //ADO连接
        public static XmlDocument GetMetaSchemaXml(string cardNumber, bool isHead)
        {
          

            // Only the text after the last underscore is looked up; for example "AB_01" becomes
            // "01", and a number without '_' is used whole. A null cardNumber throws here, before
            // any try block.
            string[] tempArray = cardNumber.Split('_');
            string realCardNumber = tempArray[tempArray.Length - 1];

            // OLE DB binds '?' placeholders by position, so the name given at the AddWithValue
            // call does not matter, only the order.
            string strSQL = "select BTQName,BWQName from vouchers where cardnumber=?";
            
            //使用Ado连接访问U8DATA
            using (OleDbConnection conn = new OleDbConnection())
            {
                conn.ConnectionString = _ufDataConnectionStr;
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                try
                {

                    OleDbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = strSQL;
                    cmd.Parameters.AddWithValue("?", realCardNumber);
                    OleDbDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        //表的名称
                        string sTableName = "";
                        //完整的sql
                        string sRealSQL = "";
                        bool hasTable = false;
                        // isHead picks column 0 (BTQName) as the header table, otherwise column 1
                        // (BWQName); a NULL name leaves hasTable false and the method returns
                        // null.
                        if (isHead)
                        {
                            if (dr[0] != System.DBNull.Value)
                            {
                                sTableName = dr.GetString(0);
                                //主表 
                                sRealSQL = string.Format("select * from {0} with(nolock) where 1=0", sTableName);
                                hasTable = true;
                            }
                        }
                        else
                        {
                            if (dr[1] != DBNull.Value)
                            {
                                sTableName = dr.GetString(1);
                                //附表 
                                sRealSQL = string.Format("select ' ' as editprop, * from {0} with(nolock) where 1=0", sTableName);
                                hasTable = true;
                            }
                        }

                        if (hasTable)
                        {
                            // The OLE DB reader and connection are closed before the separate
                            // ADODB connection is opened for the schema query.
                            dr.Close();
                            conn.Close();

                            //利用ADO 得到XmlSchema
                            ADODB.ConnectionClass conn_ado = new ADODB.ConnectionClass();
                            try
                            {
                                //这里的第四个参数:第四个参数表示连接类型:仅 3.5 版及更高版本。指定一个值来指示 Open 方法应异步建立连接，还是同步建立连接（默认类型是同步连接）
                                conn_ado.Open(_ufDataConnectionStr, "", "", 0);
                                Object recordsAffected = null;
                                //如果遇到问题可以把表结构改写成SQL语言
                                ADODB.Recordset rs = conn_ado.Execute(sRealSQL, out recordsAffected, 0);

                                // A new GUID name keeps concurrent calls from writing the same
                                // file; the path is relative, so it lands in the process's current
                                // directory.
                                string sFileName = Guid.NewGuid().ToString() + ".xml";
                                // adPersistXML writes the recordset's column schema together with
                                // its (empty) rows, which is what the caller receives as the
                                // XmlDocument.
                                rs.Save(sFileName, ADODB.PersistFormatEnum.adPersistXML);
                                rs.Close();
                                // FinalReleaseComObject drops the COM references at once rather
                                // than waiting for garbage collection.
                                if (Marshal.IsComObject(rs)) Marshal.FinalReleaseComObject(rs);

                                conn_ado.Close();
                                if (Marshal.IsComObject(conn_ado)) Marshal.FinalReleaseComObject(conn_ado);
                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                doc.Load(sFileName);

                                // A failed delete is ignored, so a file left on disk does not cost
                                // the caller the loaded document.
                                try
                                {
                                    System.IO.File.Delete(sFileName);
                                }
                                catch
                                {
                                }

                                return doc;
                            }
                            catch (Exception)
                            {
                                // On any ADODB failure the connection is closed and released, and
                                // execution falls through to the code that returns null.
                                try
                                {
                                    conn_ado.Close();
                                    if (Marshal.IsComObject(conn_ado)) Marshal.FinalReleaseComObject(conn_ado);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    dr.Close();
                    conn.Close();
                    // A null result covers three cases: no vouchers row, a NULL table name for the
                    // chosen part, or a failed ADODB step.
                    return null;
                }
                catch (Exception ex)
                {
                    // Every OLE DB error is swallowed here, so callers see null without the
                    // exception.
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                    return null;
                }
            }
        }


    }

}
