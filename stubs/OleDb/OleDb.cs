// Stands in for System.Data.OleDb (OleDbConnection, OleDbCommand, OleDbDataReader) on net10.0, where
// it is not part of the framework: the members the callers use, handed on to System.Data.SqlClient.
// An OLE DB connection string loses its Provider keyword; positional '?' placeholders become
// SqlClient parameters in the order they were added.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqlConnection Connection;

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Connection == null ? ConnectionState.Closed : Connection.State; }
        }

        public void Open()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            builder.Remove("Provider");
            Connection = new SqlConnection(builder.ConnectionString);
            Connection.Open();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }

        public void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbCommand
    {
        private readonly OleDbConnection _connection;

        internal OleDbCommand(OleDbConnection connection)
        {
            _connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        /// <summary>Runs the text with each '?' outside a quoted literal bound to the next parameter.</summary>
        public OleDbDataReader ExecuteReader()
        {
            StringBuilder text = new StringBuilder();
            bool quoted = false;
            int next = 0;
            foreach (char c in CommandText)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == '?' && !quoted)
                {
                    text.Append("@p").Append(next++);
                }
                else
                {
                    text.Append(c);
                }
            }
            SqlCommand command = new SqlCommand(text.ToString(), _connection.Connection);
            for (int i = 0; i < Parameters.Values.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + i, Parameters.Values[i] ?? DBNull.Value);
            }
            return new OleDbDataReader(command.ExecuteReader());
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>Adds a value; OLE DB binds by position, so the name is not used.</summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbDataReader
    {
        private readonly SqlDataReader _reader;

        internal OleDbDataReader(SqlDataReader reader)
        {
            _reader = reader;
        }

        public bool HasRows
        {
            get { return _reader.HasRows; }
        }

        public object this[int ordinal]
        {
            get { return _reader[ordinal]; }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public string GetString(int ordinal)
        {
            return _reader.GetString(ordinal);
        }

        public void Close()
        {
            _reader.Close();
        }
    }
}
