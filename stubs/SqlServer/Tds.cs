// Stand-in of SQL Server (no T-SQL engine): the TDS 7.4 side that SqlClient talks to. PRELOGIN (no TLS), LOGIN7,
// SQL batches, RPC (sp_executesql and procedures by name), transaction requests and attention; results go back
// as COLMETADATA/ROW/DONE with the columns' declared SQL Server types, failures as ERROR tokens.
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsSession : IResultSink
    {
        // Chinese_PRC_CI_AS: VARCHAR values in and out use code page 936.
        private static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        private static readonly Encoding Ansi = Encoding.GetEncoding(936);
        private static readonly object TransactionLock = new object();
        private static TdsSession _transactionOwner;

        private readonly NetworkStream _stream;
        private readonly Engine _engine;
        private readonly MemoryStream _out = new MemoryStream();
        private int _packetSize = 4096;
        private bool _inRpc;
        private long _transactionId;

        public TdsSession(TcpClient client, Engine engine)
        {
            _stream = client.GetStream();
            _engine = engine;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] message = ReadMessage(out byte type);
                    if (message == null)
                    {
                        return;
                    }
                    switch (type)
                    {
                        case 0x12: Prelogin(); break;
                        case 0x10: Login(message); break;
                        case 0x01: Request(message, false); break;
                        case 0x03: Request(message, true); break;
                        case 0x0E: Transaction(message); break;
                        // Each request runs to its end before the next message is read, so an
                        // attention message has nothing to cancel here; the only reply is the DONE
                        // with the attention flag that SQL Server also sends when it cancels a
                        // running request.
                        case 0x06: WriteDone(0xFD, 0x20, 0, 0); break;
                    }
                    Flush();
                }
            }
            catch (Exception)
            {
                // the client went away, or sent what the stand-in can't read: the connection ends
            }
            finally
            {
                EndTransaction(false);
                _stream.Dispose();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var data = new byte[length - 8];
                if (!ReadFully(data, data.Length))
                {
                    return null;
                }
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return body.ToArray();
                }
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Flush()
        {
            byte[] data = _out.ToArray();
            _out.SetLength(0);
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(_packetSize - 8, data.Length - offset);
                int length = chunk + 8;
                bool last = offset + chunk >= data.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 };
                _stream.Write(header, 0, 8);
                _stream.Write(data, offset, chunk);
                offset += chunk;
            }
            while (offset < data.Length);
        }

        private void Prelogin()
        {
            // Option table: VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID (empty), MARS; then the data.
            byte[] table = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF };
            _out.Write(table);
            _out.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        /// <summary>
        /// Any login is accepted: the user name and password are never read, whereas SQL Server
        /// checks them and refuses a bad login with an error.
        /// </summary>
        private void Login(byte[] login)
        {
            _packetSize = Math.Clamp(BitConverter.ToInt32(login, 8), 512, 32767);
            int databaseOffset = BitConverter.ToUInt16(login, 68), databaseLength = BitConverter.ToUInt16(login, 70);
            // The database name is only echoed back in the ENVCHANGE; no database is switched,
            // unlike SQL Server.
            string database = databaseLength > 0 ? Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2) : "master";
            EnvChange(1, Token(w => BVarchar(w, database)), Token(w => BVarchar(w, "master")));
            EnvChange(7, Token(w => { w.WriteByte(5); w.Write(Collation); }), new byte[] { 0 });
            EnvChange(4, Token(w => BVarchar(w, _packetSize.ToString(CultureInfo.InvariantCulture))), Token(w => BVarchar(w, "4096")));
            byte[] ack = Token(w =>
            {
                w.WriteByte(0x01);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarchar(w, "SQL Server stand-in");
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            _out.WriteByte(0xAD);
            UShort(_out, ack.Length);
            _out.Write(ack);
            WriteDone(0xFD, 0, 0, 0);
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            _out.WriteByte(0xE3);
            UShort(_out, 1 + newValue.Length + oldValue.Length);
            _out.WriteByte(type);
            _out.Write(newValue);
            _out.Write(oldValue);
        }

        private void Transaction(byte[] message)
        {
            int at = BitConverter.ToInt32(message, 0);
            int request = BitConverter.ToUInt16(message, at);
            byte[] descriptor = Token(w => { w.WriteByte(8); w.Write(BitConverter.GetBytes(_transactionId)); });
            if (request == 5)
            {
                _transactionId = DateTime.UtcNow.Ticks;
                descriptor = Token(w => { w.WriteByte(8); w.Write(BitConverter.GetBytes(_transactionId)); });
                // Only one transaction exists for the whole process. While one session holds it,
                // another session's begin still gets a descriptor but runs outside any
                // transaction, and that session's commit or rollback does nothing. Because the
                // engine is shared, other sessions' statements also run inside the open
                // transaction. SQL Server gives each session its own transaction.
                lock (TransactionLock)
                {
                    if (_transactionOwner == null)
                    {
                        _transactionOwner = this;
                        lock (_engine.Lock)
                        {
                            _engine.RunRaw("BEGIN");
                        }
                    }
                }
                EnvChange(8, descriptor, new byte[] { 0 });
            }
            else if (request == 7 || request == 8)
            {
                EndTransaction(request == 7);
                EnvChange((byte)(request == 7 ? 9 : 10), new byte[] { 0 }, descriptor);
            }
            WriteDone(0xFD, 0, 0, 0);
        }

        private void EndTransaction(bool commit)
        {
            lock (TransactionLock)
            {
                if (_transactionOwner == this)
                {
                    _transactionOwner = null;
                    lock (_engine.Lock)
                    {
                        _engine.RunRaw(commit ? "COMMIT" : "ROLLBACK");
                    }
                }
            }
        }

        private void Request(byte[] message, bool rpc)
        {
            // The ALL_HEADERS block, with its transaction descriptor, is skipped by its total
            // length, so the descriptor is never checked against the session's transaction as SQL
            // Server does.
            int at = BitConverter.ToInt32(message, 0);
            _inRpc = rpc;
            try
            {
                lock (_engine.Lock)
                {
                    if (!rpc)
                    {
                        _engine.Execute(Encoding.Unicode.GetString(message, at, message.Length - at), null, this);
                    }
                    else
                    {
                        Rpc(message, at);
                    }
                }
            }
            catch (Exception e) when (!(e is IOException))
            {
                WriteError(e is SqlError error ? error.Number : 50000, e.Message);
                WriteDone(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                return;
            }
            if (rpc)
            {
                // The return status is always 0, and no RETURNVALUE tokens are written, so output
                // parameters come back unchanged. SQL Server returns the procedure's own status
                // and the values of output parameters.
                _out.WriteByte(0x79);
                _out.Write(BitConverter.GetBytes(0));
                WriteDone(0xFE, 0, 0, 0);
            }
            else
            {
                WriteDone(0xFD, 0, 0, 0);
            }
        }

        private void Rpc(byte[] m, int at)
        {
            int nameLength = BitConverter.ToUInt16(m, at);
            at += 2;
            string procedure = null;
            // A procedure given by ID is always run as sp_executesql, whatever the ID, while SQL
            // Server runs the special procedure that the ID names.
            if (nameLength == 0xFFFF)
            {
                at += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(m, at, nameLength * 2);
                at += nameLength * 2;
            }
            at += 2;
            var arguments = new List<KeyValuePair<string, object>>();
            while (at < m.Length)
            {
                int length = m[at++];
                string name = length == 0 ? null : Encoding.Unicode.GetString(m, at, length * 2);
                at += length * 2 + 1;
                // The parameter's status byte is skipped, so output and default flags have no
                // effect.
                arguments.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref at)));
            }
            if (procedure != null)
            {
                _engine.ExecuteProcedure(procedure.Substring(procedure.LastIndexOf('.') + 1).Trim('[', ']'), arguments, this);
                return;
            }
            // sp_executesql: the statement, the declarations, then the named values.
            var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> argument in arguments.Skip(2))
            {
                variables[argument.Key] = argument.Value;
            }
            _engine.Execute((string)arguments[0].Value, variables, this);
        }

        /// <summary>Reads a parameter's TYPE_INFO and value.</summary>
        private static object ReadValue(byte[] m, ref int at)
        {
            byte type = m[at++];
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                {
                    at++;
                    int length = m[at++];
                    int start = at;
                    at += length;
                    if (length == 0)
                    {
                        return null;
                    }
                    switch (type)
                    {
                        case 0x26: return length == 8 ? BitConverter.ToInt64(m, start) : length == 4 ? BitConverter.ToInt32(m, start)
                            : length == 2 ? BitConverter.ToInt16(m, start) : (object)m[start];
                        case 0x68: return m[start] != 0;
                        case 0x6D: return length == 8 ? BitConverter.ToDouble(m, start) : BitConverter.ToSingle(m, start);
                        case 0x6F: return length == 8
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, start)).AddMilliseconds(BitConverter.ToUInt32(m, start + 4) * 10 / 3.0)
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, start)).AddMinutes(BitConverter.ToUInt16(m, start + 2));
                        case 0x6E: return length == 8
                            ? ((long)BitConverter.ToInt32(m, start) << 32 | BitConverter.ToUInt32(m, start + 4)) / 10000m
                            : BitConverter.ToInt32(m, start) / 10000m;
                        default: return new Guid(new ReadOnlySpan<byte>(m, start, 16)).ToString();
                    }
                }
                case 0x6A: case 0x6C:
                {
                    byte scale = m[at + 2];
                    at += 3;
                    int length = m[at++];
                    int start = at;
                    at += length;
                    if (length == 0)
                    {
                        return null;
                    }
                    var bytes = new byte[16];
                    Array.Copy(m, start + 1, bytes, 0, length - 1);
                    decimal value = new decimal(BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8), m[start] == 0, scale);
                    return value;
                }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = BitConverter.ToUInt16(m, at);
                    at += 2;
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text)
                    {
                        at += 5;
                    }
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        data = ReadPlp(m, ref at);
                    }
                    else
                    {
                        int length = BitConverter.ToUInt16(m, at);
                        at += 2;
                        data = length == 0xFFFF ? null : m.AsSpan(at, length).ToArray();
                        at += data == null ? 0 : length;
                    }
                    return Decode(type, data);
                }
                case 0x22: case 0x23: case 0x63:
                {
                    at += 4;
                    if (type != 0x22)
                    {
                        at += 5;
                    }
                    int length = BitConverter.ToInt32(m, at);
                    at += 4;
                    if (length == -1)
                    {
                        return null;
                    }
                    byte[] data = m.AsSpan(at, length).ToArray();
                    at += length;
                    return Decode(type, data);
                }
                default:
                    // Other parameter types, such as date, time, datetime2, datetimeoffset or
                    // table-valued ones, end the request with this error, where SQL Server accepts
                    // them.
                    throw new SqlError("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private static byte[] ReadPlp(byte[] m, ref int at)
        {
            ulong total = BitConverter.ToUInt64(m, at);
            at += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(m, at)) != 0)
            {
                data.Write(m, at + 4, chunk);
                at += 4 + chunk;
            }
            at += 4;
            return data.ToArray();
        }

        private static object Decode(byte type, byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            switch (type)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
                case 0xA7: case 0xAF: case 0x23: return Ansi.GetString(data);
                default: return data;
            }
        }

        public void Result(ResultSet rs)
        {
            // Written aside first, so that a value that fails leaves no half token behind.
            var w = new MemoryStream();
            var columns = new Column[rs.Names.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = Column.Describe(rs.Types[i], rs.Rows, i);
            }
            w.WriteByte(0x81);
            UShort(w, columns.Length);
            for (int i = 0; i < columns.Length; i++)
            {
                w.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 });
                columns[i].WriteTypeInfo(w);
                BVarchar(w, rs.Names[i]);
            }
            foreach (object[] row in rs.Rows)
            {
                w.WriteByte(0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i].WriteValue(w, row[i]);
                }
            }
            w.Position = 0;
            w.CopyTo(_out);
        }

        public void Done(ushort command, long count, bool hasCount)
        {
            WriteDone(_inRpc ? (byte)0xFF : (byte)0xFD, (ushort)(0x01 | (hasCount ? 0x10 : 0)), command, count);
        }

        private void WriteDone(byte token, ushort status, ushort command, long count)
        {
            _out.WriteByte(token);
            UShort(_out, status);
            UShort(_out, command);
            _out.Write(BitConverter.GetBytes(count));
        }

        private void WriteError(int number, string message)
        {
            byte[] body = Token(w =>
            {
                w.Write(BitConverter.GetBytes(number));
                w.WriteByte(1);
                w.WriteByte(16);
                UShort(w, message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarchar(w, "127.0.0.1");
                BVarchar(w, "");
                w.Write(BitConverter.GetBytes(1));
            });
            _out.WriteByte(0xAA);
            UShort(_out, body.Length);
            _out.Write(body);
        }

        private static byte[] Token(Action<MemoryStream> write)
        {
            var w = new MemoryStream();
            write(w);
            return w.ToArray();
        }

        internal static void UShort(Stream w, int value)
        {
            w.WriteByte((byte)value);
            w.WriteByte((byte)(value >> 8));
        }

        internal static void BVarchar(Stream w, string value)
        {
            w.WriteByte((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>The SQL Server type a result column goes back as, from its declared type or else its values.</summary>
        private sealed class Column
        {
            private static readonly System.Text.RegularExpressions.Regex DateText =
                new System.Text.RegularExpressions.Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");

            private byte _type;
            private int _size;
            private byte _precision, _scale;

            public static Column Describe(string declared, List<object[]> rows, int i)
            {
                string decl = (declared ?? "").ToLowerInvariant();
                int paren = decl.IndexOf('(');
                string name = (paren < 0 ? decl : decl.Substring(0, paren)).Trim();
                int[] args = paren < 0 ? new int[0] : decl.Substring(paren + 1).TrimEnd(')').Split(',')
                    .Select(a => int.TryParse(a.Trim(), out int v) ? v : -1).ToArray();
                var column = new Column();
                switch (name)
                {
                    case "int": case "integer": column.Set(0x26, 4); break;
                    case "bigint": column.Set(0x26, 8); break;
                    case "smallint": column.Set(0x26, 2); break;
                    case "tinyint": column.Set(0x26, 1); break;
                    case "bit": column.Set(0x68, 1); break;
                    case "float": case "double": column.Set(0x6D, 8); break;
                    case "real": column.Set(0x6D, 4); break;
                    case "decimal": case "numeric":
                        column.SetDecimal(args.Length > 0 ? args[0] : 18, args.Length > 1 ? args[1] : 0);
                        break;
                    case "money": column.SetDecimal(19, 4); break;
                    case "smallmoney": column.SetDecimal(10, 4); break;
                    // date, smalldatetime and datetime2 columns all go back as 8-byte datetime, so
                    // their own range and precision are lost. SQL Server sends each of them as its
                    // own type.
                    case "datetime": case "smalldatetime": case "date": case "datetime2": column.Set(0x6F, 8); break;
                    // char, varchar, nchar and uniqueidentifier columns go back as nvarchar, so a
                    // client sees a string instead of char data or a Guid, unlike SQL Server.
                    case "char": case "varchar": case "nchar": case "nvarchar": case "sysname": case "uniqueidentifier":
                        column.Set(0xE7, args.Length > 0 && args[0] > 0 && args[0] <= 4000 ? args[0] * 2 : args.Length > 0 && args[0] > 0 ? 8000 : -1);
                        break;
                    case "text": case "ntext": case "xml": column.Set(0xE7, -1); break;
                    // timestamp and rowversion go back as varbinary, and money and smallmoney
                    // above as decimal, unlike SQL Server, which sends each as its own type.
                    case "binary": case "varbinary": case "timestamp": case "rowversion":
                        column.Set(0xA5, args.Length > 0 && args[0] > 0 ? args[0] : -1);
                        break;
                    case "image": column.Set(0xA5, -1); break;
                    default: column.Infer(rows, i); break;
                }
                foreach (object[] row in rows)
                {
                    // In SQL Server a column's stored values always match its type. Here a single
                    // value that does not convert turns the whole column into nvarchar(4000)
                    // instead of failing.
                    if (!column.Fits(row[i]))
                    {
                        column.Set(0xE7, 8000);
                        break;
                    }
                }
                foreach (object[] row in rows)
                {
                    int length = row[i] is string s ? s.Length * 2 : row[i] is byte[] b ? b.Length : 0;
                    if ((column._type == 0xE7 || column._type == 0xA5) && column._size > 0 && length > column._size)
                    {
                        column._size = length <= 8000 ? 8000 : -1;
                    }
                }
                return column;
            }

            private void Set(byte type, int size)
            {
                _type = type;
                _size = size;
            }

            private void SetDecimal(int precision, int scale)
            {
                _precision = (byte)Math.Clamp(precision, 1, 38);
                _scale = (byte)Math.Clamp(scale, 0, _precision);
                Set(0x6A, _precision <= 9 ? 5 : _precision <= 19 ? 9 : _precision <= 28 ? 13 : 17);
            }

            private void Infer(List<object[]> rows, int i)
            {
                var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
                if (values.Count > 0 && values.All(v => v is long))
                {
                    Set(0x26, values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 4 : 8);
                }
                else if (values.Count > 0 && values.All(v => v is long || v is double))
                {
                    Set(0x6D, 8);
                }
                else if (values.Count > 0 && values.All(v => v is string s && DateText.IsMatch(s)))
                {
                    // GETDATE() and datetime variables, which SQLite keeps as text
                    Set(0x6F, 8);
                }
                else if (values.Count > 0 && values.All(v => v is byte[]))
                {
                    Set(0xA5, -1);
                }
                else
                {
                    Set(0xE7, 8000);
                }
            }

            private bool Fits(object value)
            {
                try
                {
                    return value == null || Convert(value) != null;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return false;
                }
            }

            private object Convert(object value)
            {
                IFormatProvider c = CultureInfo.InvariantCulture;
                switch (_type)
                {
                    case 0x26:
                        long l = value is double d ? (long)d : System.Convert.ToInt64(value, c);
                        return _size == 8 ? l : _size == 4 ? checked((int)l) : _size == 2 ? checked((short)l) : (object)checked((byte)l);
                    case 0x68: return System.Convert.ToInt64(value, c) != 0;
                    case 0x6D: return System.Convert.ToDouble(value, c);
                    case 0x6A: return Math.Round(System.Convert.ToDecimal(value, c), _scale);
                    case 0x6F: return value is string s ? DateTime.Parse(s, c) : System.Convert.ToDateTime(value, c);
                    case 0xA5: return value is byte[]? value : Encoding.UTF8.GetBytes(System.Convert.ToString(value, c));
                    default: return value is byte[] b ? Encoding.UTF8.GetString(b) : System.Convert.ToString(value, c);
                }
            }

            public void WriteTypeInfo(Stream w)
            {
                w.WriteByte(_type);
                switch (_type)
                {
                    case 0xE7:
                        UShort(w, _size < 0 ? 0xFFFF : _size);
                        w.Write(Collation);
                        break;
                    case 0xA5:
                        UShort(w, _size < 0 ? 0xFFFF : _size);
                        break;
                    case 0x6A:
                        w.WriteByte((byte)_size);
                        w.WriteByte(_precision);
                        w.WriteByte(_scale);
                        break;
                    default:
                        w.WriteByte((byte)_size);
                        break;
                }
            }

            public void WriteValue(Stream w, object value)
            {
                if (_type == 0xE7 || _type == 0xA5)
                {
                    byte[] data = value == null ? null : _type == 0xE7 ? Encoding.Unicode.GetBytes((string)Convert(value)) : (byte[])Convert(value);
                    if (_size >= 0)
                    {
                        UShort(w, data == null ? 0xFFFF : data.Length);
                    }
                    else
                    {
                        w.Write(BitConverter.GetBytes(data == null ? ulong.MaxValue : (ulong)data.Length));
                        if (data != null && data.Length > 0)
                        {
                            w.Write(BitConverter.GetBytes(data.Length));
                        }
                        if (data != null)
                        {
                            w.Write(data);
                            w.Write(BitConverter.GetBytes(0));
                        }
                        return;
                    }
                    if (data != null)
                    {
                        w.Write(data);
                    }
                    return;
                }
                if (value == null)
                {
                    w.WriteByte(0);
                    return;
                }
                object v = Convert(value);
                w.WriteByte((byte)_size);
                switch (v)
                {
                    case long l: w.Write(BitConverter.GetBytes(l)); break;
                    case int n: w.Write(BitConverter.GetBytes(n)); break;
                    case short s: w.Write(BitConverter.GetBytes(s)); break;
                    case byte b: w.WriteByte(b); break;
                    case bool b: w.WriteByte(b ? (byte)1 : (byte)0); break;
                    case double d when _size == 4: w.Write(BitConverter.GetBytes((float)d)); break;
                    case double d: w.Write(BitConverter.GetBytes(d)); break;
                    case DateTime t:
                        w.Write(BitConverter.GetBytes((int)(t.Date - new DateTime(1900, 1, 1)).TotalDays));
                        w.Write(BitConverter.GetBytes((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    case decimal m:
                        w.WriteByte(m < 0 ? (byte)0 : (byte)1);
                        int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(m) * Pow10(_scale)));
                        var bytes = new byte[16];
                        Buffer.BlockCopy(bits, 0, bytes, 0, 12);
                        w.Write(bytes, 0, _size - 1);
                        break;
                }
            }

            private static decimal Pow10(int n)
            {
                decimal p = 1;
                for (int i = 0; i < n; i++)
                {
                    p *= 10;
                }
                return p;
            }
        }
    }
}
