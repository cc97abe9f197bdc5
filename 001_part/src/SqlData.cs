using System;
using System.Data;
using CommonAll.DataDB;

namespace xx.SqlData
{
    /// <summary>
    /// WebService's data calls on the connection string Init was given; errors come back in exstr.
    /// </summary>
    public class SqlHelper
    {
        private static string conn = string.Empty;

        public static void Init(string connectionString)
        {
            conn = connectionString;
        }

        public static bool DataSave(DataSet ds, ref string exstr)
        {
            try
            {
                DBService.Save(conn, ds);
                return true;
            }
            catch (Exception ex)
            {
                exstr = ex.Message;
                return false;
            }
        }

        public static DataSet getds(string sql, ref string exstr)
        {
            try
            {
                return DBService.GetDataSet(conn, sql);
            }
            catch (Exception ex)
            {
                exstr = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Every result set of the batch, one table each.
        /// </summary>
        public static DataSet getds(string sql)
        {
            return DBService.GetDataSet(conn, sql);
        }

        /// <summary>
        /// Runs the statement for no result set and gives the number of rows it changed (-1 for a statement that changes none,
        /// as for SELECT); -1 also on error.
        /// </summary>
        public static int getno(string sql, ref string exstr)
        {
            try
            {
                return DBService.Execute(conn, sql);
            }
            catch (Exception ex)
            {
                exstr = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// The first cell of the first result as text (empty when there is none).
        /// </summary>
        public static string getstring(string sql, ref string exstr)
        {
            try
            {
                return DBService.GetString(conn, sql);
            }
            catch (Exception ex)
            {
                exstr = ex.Message;
                return string.Empty;
            }
        }
    }
}
