/*
 * DBService keeps the program's connection string in m_conn and runs SqlClient work on a given
 * connection string: fill a DataSet, read one scalar as text, run a non-query, and save a
 * DataSet's pending row changes in one transaction. Save builds one parameterised INSERT, UPDATE
 * or DELETE per changed row through RowCommand, which uses Param for values and QuoteName for
 * identifiers. BizCommon runs these calls on m_conn, so m_conn must be set first
 * (UserInfo.ConfigInit does this). BizCommon also queries other databases through any registered
 * ADO.NET provider. Every call opens and closes its own connection; no connection outlives a call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace CommonAll.DataDB
{
    /// <summary>
    /// The database the program works on, and the SqlClient work behind BizCommon.
    /// </summary>
    public class DBService
    {
        /// <summary>
        /// Empty until set; every BizCommon call except Remote_SQLSearch reads it.
        /// </summary>
        public static string m_conn = string.Empty;

        public static DataSet GetDataSet(string conn, string sql)
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter da = new SqlDataAdapter(sql, conn))
            {
                // Fill opens and closes the connection itself; each result set of a batch becomes
                // its own table, named Table, Table1 and so on.
                da.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// The first cell of the first result as text, or an empty string when there is none.
        /// </summary>
        public static string GetString(string conn, string sql)
        {
            using (SqlConnection cn = new SqlConnection(conn))
            {
                cn.Open();
                // ExecuteScalar gives null when there is no row, and a NULL cell gives DBNull,
                // whose ToString is empty, so both cases return "".
                object o = new SqlCommand(sql, cn).ExecuteScalar();
                return o == null ? string.Empty : o.ToString();
            }
        }

        public static int Execute(string conn, string sql)
        {
            using (SqlConnection cn = new SqlConnection(conn))
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the added, changed and deleted rows of each table to the table its TableName names,
        /// changed and deleted rows found by the table's PrimaryKey; all or nothing.
        /// </summary>
        public static void Save(string conn, DataSet ds)
        {
            using (SqlConnection cn = new SqlConnection(conn))
            {
                cn.Open();
                // Every row command runs under this one transaction, so the tables are written all
                // or nothing.
                SqlTransaction tran = cn.BeginTransaction();
                try
                {
                    // Tables and rows are written in the order the DataSet holds them, so a parent
                    // table must come before its children when foreign keys are involved; deleted
                    // rows stay in Rows with the Deleted state until changes are accepted.
                    foreach (DataTable dt in ds.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (dr.RowState == DataRowState.Added || dr.RowState == DataRowState.Modified || dr.RowState == DataRowState.Deleted)
                            {
                                SqlCommand cmd = RowCommand(dr);
                                cmd.Connection = cn;
                                cmd.Transaction = tran;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // AcceptChanges is never called here, so the rows keep their states after the
                    // commit, and saving the same DataSet a second time sends the same commands
                    // again.
                    tran.Commit();
                }
                catch
                {
                    // The first failing statement rolls back the work of every table and rethrows
                    // the original exception to the caller.
                    tran.Rollback();
                    throw;
                }
            }
        }

        private static SqlCommand RowCommand(DataRow dr)
        {
            DataTable dt = dr.Table;
            SqlCommand cmd = new SqlCommand();
            List<string> parts = new List<string>();
            // Auto-increment columns and DBNull values are left out so that identity and default
            // values apply. Example: c_Code "PZ0009" with a null c_Memo gives INSERT INTO [T]
            // ([c_Code]) VALUES (@p0). If every column is skipped, the list is empty, SQL Server
            // rejects "()", and the whole save rolls back.
            if (dr.RowState == DataRowState.Added)
            {
                List<string> values = new List<string>();
                foreach (DataColumn dc in dt.Columns)
                {
                    if (!dc.AutoIncrement && dr[dc] != DBNull.Value)
                    {
                        parts.Add(QuoteName(dc.ColumnName));
                        values.Add(Param(cmd, dr[dc]));
                    }
                }
                cmd.CommandText = "INSERT INTO " + QuoteName(dt.TableName) + " (" + string.Join(",", parts) + ") VALUES (" + string.Join(",", values) + ")";
                return cmd;
            }
            // Updates and deletes find their row only through the primary key, so a table without
            // one fails the save.
            if (dt.PrimaryKey.Length == 0)
            {
                throw new InvalidOperationException("表" + dt.TableName + "没有主键!");
            }
            if (dr.RowState == DataRowState.Modified)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    // Every non-key, non-auto-increment column is written with its current value,
                    // whether it changed or not.
                    if (!dc.AutoIncrement && Array.IndexOf(dt.PrimaryKey, dc) < 0)
                    {
                        parts.Add(QuoteName(dc.ColumnName) + " = " + Param(cmd, dr[dc]));
                    }
                }
            }
            List<string> keys = new List<string>();
            foreach (DataColumn dc in dt.PrimaryKey)
            {
                // Keys are matched by their original values, so a row whose key was edited is
                // still found. A deleted row holds only its original version, so reading its
                // current value would throw.
                keys.Add(QuoteName(dc.ColumnName) + " = " + Param(cmd, dr[dc, DataRowVersion.Original]));
            }
            // Example: a modified T_PZ_Main row keyed on c_Code gives UPDATE [T_PZ_Main] SET
            // [c_UF] = @p0 WHERE [c_Code] = @p1, and a deleted row gives DELETE FROM [T_PZ_Main]
            // WHERE [c_Code] = @p0.
            cmd.CommandText = (dr.RowState == DataRowState.Modified ? "UPDATE " + QuoteName(dt.TableName) + " SET " + string.Join(",", parts) : "DELETE FROM " + QuoteName(dt.TableName))
                + " WHERE " + string.Join(" AND ", keys);
            return cmd;
        }

        private static string Param(SqlCommand cmd, object value)
        {
            // Names come from the current parameter count, so values get @p0, @p1 and so on in the
            // order they are added; AddWithValue infers each SQL type from the .NET value.
            string name = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, value);
            return name;
        }

        private static string QuoteName(string name)
        {
            // Brackets the name and doubles any "]" in it: "a]b" becomes "[a]]b]". A name such as
            // "dbo.T" becomes one identifier, "[dbo.T]", not a schema and a table.
            return "[" + name.Replace("]", "]]") + "]";
        }
    }

    /// <summary>
    /// The program's data calls on DBService.m_conn.
    /// </summary>
    public class BizCommon
    {
        public static CommonAll.DataWeb.Service DataWebService;

        /// <summary>
        /// Nothing in the program shows what this computes; it does nothing.
        /// </summary>
        public static void DLLReg()
        {
        }

        public static DataSet SQLSearch(string sql)
        {
            return DBService.GetDataSet(DBService.m_conn, sql);
        }

        public static string SQLSearchObj(string sql)
        {
            return DBService.GetString(DBService.m_conn, sql);
        }

        /// <summary>
        /// The changed-row count is discarded, and errors reach the caller as exceptions, as they
        /// do from SQLSearch and SQLSearchObj.
        /// </summary>
        public static void SQLSearchNo(string sql)
        {
            DBService.Execute(DBService.m_conn, sql);
        }

        /// <summary>
        /// Returns false with the exception in ex when the save fails; ex is left untouched on
        /// success.
        /// </summary>
        public static bool DataSave(DataSet ds, ref Exception ex)
        {
            try
            {
                DBService.Save(DBService.m_conn, ds);
                return true;
            }
            catch (Exception e)
            {
                ex = e;
                return false;
            }
        }

        /// <summary>
        /// A query against another database: type is the provider's invariant name (e.g. System.Data.SqlClient), conn its connection string.
        /// </summary>
        public static DataSet Remote_SQLSearch(string type, string conn, string sql, ref Exception ex)
        {
            try
            {
                // An invariant name that is not registered throws here, and like every other error
                // it returns null with the exception in ex.
                DbProviderFactory f = DbProviderFactories.GetFactory(type);
                using (DbConnection cn = f.CreateConnection())
                {
                    cn.ConnectionString = conn;
                    DbCommand cmd = cn.CreateCommand();
                    cmd.CommandText = sql;
                    DbDataAdapter da = f.CreateDataAdapter();
                    da.SelectCommand = cmd;
                    DataSet ds = new DataSet();
                    // Fill opens and closes the connection itself, and the command is tied to cn
                    // because cn created it.
                    da.Fill(ds);
                    return ds;
                }
            }
            catch (Exception e)
            {
                ex = e;
                return null;
            }
        }
    }
}
