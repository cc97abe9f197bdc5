// Stands in for the ADODB COM library's Connection / ConnectionClass: an ADO-style connection
// handed on to System.Data.SqlClient. An OLE DB connection string ("Provider=SQLOLEDB;SERVER=…;
// UID=…;PWD=…;DATABASE=…;") loses its Provider keyword; SqlClient reads the rest.
using System.Data.Common;
using System.Data.SqlClient;

namespace ADODB
{
    public class Connection
    {
        private SqlConnection _connection;

        public string ConnectionString { get; set; }

        /// <summary>Opens the connection; an empty string keeps ConnectionString, a user or password given overrides it.</summary>
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                this.ConnectionString = ConnectionString;
            }
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = this.ConnectionString;
            builder.Remove("Provider");
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(builder.ConnectionString);
            if (!string.IsNullOrEmpty(UserID))
            {
                sqlBuilder.UserID = UserID;
            }
            if (!string.IsNullOrEmpty(Password))
            {
                sqlBuilder.Password = Password;
            }
            _connection = new SqlConnection(sqlBuilder.ConnectionString);
            _connection.Open();
        }

        /// <summary>Runs the command text and returns its first result as a recordset.</summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options)
        {
            using (SqlCommand command = new SqlCommand(CommandText, _connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                Recordset recordset = new Recordset();
                recordset.Load(reader);
                reader.Close();
                RecordsAffected = reader.RecordsAffected;
                return recordset;
            }
        }

        public void Close()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection = null;
            }
        }
    }

    public class ConnectionClass : Connection
    {
    }
}
