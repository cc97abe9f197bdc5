// Stand-in of SQL Server (no T-SQL engine): runs the T-SQL that the program sends on an in-memory SQLite database.
// Microsoft.SqlServer.TransactSql.ScriptDom parses each batch; IF/ELSE, BEGIN/END, EXEC, CREATE PROCEDURE,
// DECLARE/SET and CREATE TABLE are carried out here, every other statement is rewritten token by token into
// SQLite's dialect ([names], N'..', TOP n, WITH(NOLOCK), ISNULL, + on text, alias = expr) and run there.
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>A failed statement: sent to the client as an ERROR token.</summary>
    internal sealed class SqlError : Exception
    {
        public SqlError(string message, int number = 50000) : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>One result set: column names, the declared SQLite column types (null for expressions) and the rows.</summary>
    internal sealed class ResultSet
    {
        public string[] Names;
        public string[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>Where the results of a statement go (the TDS session, or nowhere when the schema loads).</summary>
    internal interface IResultSink
    {
        void Result(ResultSet rs);

        void Done(ushort command, long count, bool hasCount);
    }

    internal sealed class Engine
    {
        private const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

        private readonly SqliteConnection _connection;
        private readonly sqlite3 _db;
        private readonly Dictionary<string, ProcedureStatementBody> _procedures =
            new Dictionary<string, ProcedureStatementBody>(StringComparer.OrdinalIgnoreCase);

        public readonly object Lock = new object();

        public Engine()
        {
            _connection = new SqliteConnection("Data Source=:memory:");
            _connection.Open();
            _db = _connection.Handle;
            // getdate gives the local time as text to the millisecond, and newid an upper-case
            // GUID string, unlike SQL Server, where GETDATE returns datetime and NEWID a
            // uniqueidentifier.
            _connection.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), false);
            _connection.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            _connection.CreateFunction("len", (string s) => s == null ? (int?)null : s.TrimEnd(' ').Length);
            _connection.CreateFunction("tsql_add", (object a, object b) => Add(a, b));
        }

        /// <summary>Runs one statement as SQLite has it (the transaction requests of the client).</summary>
        public void RunRaw(string sql)
        {
            Query(sql, null);
        }

        /// <summary>Runs a batch of T-SQL with the given variables (parameters of sp_executesql).</summary>
        public void Execute(string sql, Dictionary<string, object> variables, IResultSink sink)
        {
            TSqlFragment fragment = new TSql160Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0)
            {
                throw new SqlError(errors[0].Message + " (line " + errors[0].Line + ")", 102);
            }
            var scope = new Scope(variables, sink);
            foreach (TSqlBatch batch in ((TSqlScript)fragment).Batches)
            {
                foreach (TSqlStatement statement in batch.Statements)
                {
                    Run(statement, scope);
                }
            }
        }

        /// <summary>Runs a procedure of the schema with positional (null name) or named arguments.</summary>
        public void ExecuteProcedure(string name, List<KeyValuePair<string, object>> arguments, IResultSink sink)
        {
            if (!_procedures.TryGetValue(name, out ProcedureStatementBody procedure))
            {
                throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
            }
            var scope = new Scope(new Dictionary<string, object>(), sink);
            IList<ProcedureParameter> parameters = procedure.Parameters;
            for (int i = 0; i < parameters.Count; i++)
            {
                string pname = parameters[i].VariableName.Value;
                int at = arguments.FindIndex(a => string.Equals(a.Key, pname, StringComparison.OrdinalIgnoreCase));
                // Arguments that match no parameter, and surplus positional ones, are ignored in
                // this stub, unlike SQL Server, which fails with too many arguments or an unknown
                // parameter name.
                if (at < 0 && i < arguments.Count && arguments[i].Key == null)
                {
                    at = i;
                }
                object value;
                if (at >= 0)
                {
                    value = arguments[at].Value;
                }
                else if (parameters[i].Value != null)
                {
                    value = Evaluate(parameters[i].Value, scope);
                }
                else
                {
                    throw new SqlError("Procedure or function '" + name + "' expects parameter '" + pname + "', which was not supplied.", 201);
                }
                scope.Variables[pname] = Coerce(value, parameters[i].DataType);
            }
            foreach (TSqlStatement statement in procedure.StatementList.Statements)
            {
                Run(statement, scope);
                // The value of a RETURN is not evaluated here, so a procedure's return status is
                // lost, unlike SQL Server, which hands it to the caller.
                if (scope.Returned)
                {
                    break;
                }
            }
        }

        private sealed class Scope
        {
            public Scope(Dictionary<string, object> variables, IResultSink sink)
            {
                Variables = new Dictionary<string, object>(variables ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
                Sink = sink;
            }

            public readonly Dictionary<string, object> Variables;
            public readonly IResultSink Sink;
            public bool Returned;
        }

        private void Run(TSqlStatement statement, Scope scope)
        {
            if (scope.Returned)
            {
                return;
            }
            switch (statement)
            {
                case BeginEndBlockStatement block:
                    foreach (TSqlStatement s in block.StatementList.Statements)
                    {
                        Run(s, scope);
                    }
                    break;
                case IfStatement ifStatement:
                    if (Convert.ToInt64(Query("SELECT CASE WHEN " + Translate(ifStatement.Predicate, scope) + " THEN 1 ELSE 0 END", scope).Rows[0][0]) == 1)
                    {
                        Run(ifStatement.ThenStatement, scope);
                    }
                    else if (ifStatement.ElseStatement != null)
                    {
                        Run(ifStatement.ElseStatement, scope);
                    }
                    break;
                case ExecuteStatement exec:
                    Exec(exec.ExecuteSpecification, scope);
                    break;
                case ProcedureStatementBody procedure:
                    // A second CREATE PROCEDURE of the same name replaces the first, and the
                    // schema is ignored, unlike SQL Server, which refuses an object name already
                    // in use.
                    _procedures[procedure.ProcedureReference.Name.BaseIdentifier.Value] = procedure;
                    break;
                case DeclareVariableStatement declare:
                    foreach (DeclareVariableElement element in declare.Declarations)
                    {
                        scope.Variables[element.VariableName.Value] =
                            Coerce(element.Value == null ? null : Evaluate(element.Value, scope), element.DataType);
                    }
                    break;
                case SetVariableStatement set:
                    // SET keeps the value as evaluated, without the declared type's conversion,
                    // and creates a variable never declared, unlike SQL Server, which converts and
                    // fails on an undeclared variable.
                    scope.Variables[set.Variable.Name] = Evaluate(set.Expression, scope);
                    break;
                case RaiseErrorStatement raise:
                    // Every RAISERROR stops the batch with number 50000; severity and state are
                    // ignored and %s arguments are not filled in, unlike SQL Server, where
                    // severities up to 10 only inform.
                    throw new SqlError(Convert.ToString(Evaluate(raise.FirstParameter, scope), CultureInfo.InvariantCulture));
                case ReturnStatement _:
                    scope.Returned = true;
                    break;
                case CreateTableStatement create:
                    Query(CreateTable(create, scope), scope);
                    break;
                case SelectStatement select when select.QueryExpression is QuerySpecification spec
                        && spec.SelectElements.Count > 0 && spec.SelectElements.All(e => e is SelectSetVariable):
                    SelectIntoVariables(select, spec, scope);
                    break;
                case PredicateSetStatement _:
                case SetOnOffStatement _:
                case PrintStatement _:
                // BEGIN TRAN, COMMIT and ROLLBACK inside a batch do nothing here, so a ROLLBACK
                // keeps the changes, unlike SQL Server.
                case TransactionStatement _:
                case CreateIndexStatement _:
                    break;
                default:
                    Leaf(statement, scope);
                    break;
            }
        }

        private void Exec(ExecuteSpecification spec, Scope scope)
        {
            if (spec.ExecutableEntity is ExecutableStringList strings)
            {
                string text = string.Concat(strings.Strings.Select(s => Convert.ToString(Evaluate(s, scope), CultureInfo.InvariantCulture)));
                Execute(text, null, scope.Sink);
                return;
            }
            var reference = (ExecutableProcedureReference)spec.ExecutableEntity;
            var arguments = new List<KeyValuePair<string, object>>();
            foreach (ExecuteParameter parameter in reference.Parameters)
            {
                arguments.Add(new KeyValuePair<string, object>(parameter.Variable?.Name, Evaluate(parameter.ParameterValue, scope)));
            }
            ExecuteProcedure(reference.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, arguments, scope.Sink);
        }

        private void SelectIntoVariables(SelectStatement select, QuerySpecification spec, Scope scope)
        {
            // SELECT @a = x, @b = y FROM ...: the last row's values are kept, as SQL Server does.
            var columns = spec.SelectElements.Cast<SelectSetVariable>().ToList();
            var edits = new Edits(select, scope, this);
            for (int i = 0; i < columns.Count; i++)
            {
                edits.Replace(columns[i].FirstTokenIndex, columns[i].Expression.FirstTokenIndex - 1, "");
            }
            ResultSet rs = Query(edits.Text(), scope);
            if (rs.Rows.Count > 0)
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    scope.Variables[columns[i].Variable.Name] = rs.Rows[rs.Rows.Count - 1][i];
                }
            }
        }

        private void Leaf(TSqlStatement statement, Scope scope)
        {
            ResultSet rs = Query(Translate(statement, scope), scope, out long changes);
            ushort command = statement switch
            {
                InsertStatement _ => CmdInsert,
                UpdateStatement _ => CmdUpdate,
                DeleteStatement _ => CmdDelete,
                SelectStatement _ => CmdSelect,
                _ => 0,
            };
            if (rs.Names.Length > 0)
            {
                // As in SQL Server, an expression without an alias gives a column without a name.
                if (statement is SelectStatement select && select.QueryExpression is QuerySpecification spec
                    && spec.SelectElements.Count == rs.Names.Length && !spec.SelectElements.Any(e => e is SelectStarExpression))
                {
                    for (int i = 0; i < rs.Names.Length; i++)
                    {
                        if (spec.SelectElements[i] is SelectScalarExpression e && e.ColumnName == null && !(e.Expression is ColumnReferenceExpression))
                        {
                            rs.Names[i] = "";
                        }
                    }
                }
                scope.Sink.Result(rs);
                scope.Sink.Done(CmdSelect, rs.Rows.Count, true);
            }
            else
            {
                scope.Sink.Done(command, changes, command != 0);
            }
        }

        private object Evaluate(ScalarExpression expression, Scope scope)
        {
            return Query("SELECT " + Translate(expression, scope), scope).Rows[0][0];
        }

        private ResultSet Query(string sql, Scope scope)
        {
            return Query(sql, scope, out _);
        }

        /// <summary>Runs one SQLite statement, binding @names from the scope's variables.</summary>
        private ResultSet Query(string sql, Scope scope, out long changes)
        {
            if (raw.sqlite3_prepare_v2(_db, sql, out sqlite3_stmt stmt) != raw.SQLITE_OK)
            {
                throw new SqlError(raw.sqlite3_errmsg(_db).utf8_to_string());
            }
            using (stmt)
            {
                for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                    if (scope == null || !scope.Variables.TryGetValue(name, out object value))
                    {
                        throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
                    }
                    Bind(stmt, i, value);
                }
                int count = raw.sqlite3_column_count(stmt);
                var rs = new ResultSet { Names = new string[count], Types = new string[count] };
                for (int i = 0; i < count; i++)
                {
                    rs.Names[i] = raw.sqlite3_column_name(stmt, i).utf8_to_string();
                    rs.Types[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                }
                int rc;
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                {
                    var row = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        switch (raw.sqlite3_column_type(stmt, i))
                        {
                            case raw.SQLITE_INTEGER: row[i] = raw.sqlite3_column_int64(stmt, i); break;
                            case raw.SQLITE_FLOAT: row[i] = raw.sqlite3_column_double(stmt, i); break;
                            case raw.SQLITE_TEXT: row[i] = raw.sqlite3_column_text(stmt, i).utf8_to_string(); break;
                            case raw.SQLITE_BLOB: row[i] = raw.sqlite3_column_blob(stmt, i).ToArray(); break;
                        }
                    }
                    rs.Rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE)
                {
                    throw new SqlError(raw.sqlite3_errmsg(_db).utf8_to_string());
                }
                changes = raw.sqlite3_changes(_db);
                return rs;
            }
        }

        private static void Bind(sqlite3_stmt stmt, int i, object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    raw.sqlite3_bind_null(stmt, i);
                    break;
                case string s:
                    raw.sqlite3_bind_text(stmt, i, s);
                    break;
                case byte[] b:
                    raw.sqlite3_bind_blob(stmt, i, b);
                    break;
                case bool b:
                    raw.sqlite3_bind_int64(stmt, i, b ? 1 : 0);
                    break;
                case double _:
                case float _:
                case decimal _:
                    // decimal values are bound as double, so a value such as 0.1 is no longer
                    // exact, unlike SQL Server's decimal.
                    raw.sqlite3_bind_double(stmt, i, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case DateTime d:
                    raw.sqlite3_bind_text(stmt, i, d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    break;
                case IConvertible _:
                    raw.sqlite3_bind_int64(stmt, i, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    raw.sqlite3_bind_text(stmt, i, value.ToString());
                    break;
            }
        }

        /// <summary>Converts a value to a variable's declared type where SQLite would not (numbers and text).</summary>
        private static object Coerce(object value, DataTypeReference type)
        {
            string name = (type as SqlDataTypeReference)?.SqlDataTypeOption.ToString() ?? "";
            if (value == null || value is DBNull)
            {
                return null;
            }
            // Text is not cut to the declared length, e.g. 'abcdef' into varchar(3) stays whole,
            // unlike SQL Server, which keeps 'abc'.
            if (name.EndsWith("Char", StringComparison.Ordinal) || name.EndsWith("Text", StringComparison.Ordinal))
            {
                return value is byte[] ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (name.EndsWith("Int", StringComparison.Ordinal) || name == "Bit")
            {
                return value is string s ? long.Parse(s.Trim(), CultureInfo.InvariantCulture) : Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            // Decimal and numeric become double without rounding to the declared scale, unlike SQL
            // Server, where 1.005 in decimal(18,2) becomes 1.01.
            if (name == "Decimal" || name == "Numeric" || name == "Float" || name == "Real" || name == "Money")
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>T-SQL's +: text joins text, numbers add.</summary>
        private static object Add(object a, object b)
        {
            if (a == null || b == null || a is DBNull || b is DBNull)
            {
                return null;
            }
            if (a is string || b is string)
            {
                // Text that does not parse as a number is joined to the other side, e.g. 'A' + 1
                // gives 'A1', unlike SQL Server, which fails converting 'A' to int.
                if (a is string && b is string || !double.TryParse(Convert.ToString(a is string ? a : b, CultureInfo.InvariantCulture),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
                }
            }
            if (a is long && b is long)
            {
                return (long)a + (long)b;
            }
            if (a is long || a is string)
            {
                a = Convert.ToDouble(a, CultureInfo.InvariantCulture);
            }
            return (double)a + Convert.ToDouble(b, CultureInfo.InvariantCulture);
        }

        /// <summary>CREATE TABLE in SQLite's form; the declared type is kept so that results carry it.</summary>
        private string CreateTable(CreateTableStatement create, Scope scope)
        {
            var parts = new List<string>();
            bool identity = create.Definition.ColumnDefinitions.Any(c => c.IdentityOptions != null);
            foreach (ColumnDefinition column in create.Definition.ColumnDefinitions)
            {
                string type = TypeName(column.DataType);
                string text = Quote(column.ColumnIdentifier.Value) + " ";
                if (column.IdentityOptions != null)
                {
                    // The identity seed and increment are ignored; SQLite numbers from 1 upward,
                    // unlike SQL Server, which starts at the declared seed.
                    parts.Add(text + "INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                text += type;
                if (column.DataType is SqlDataTypeReference sqlType && (sqlType.SqlDataTypeOption.ToString().EndsWith("Char", StringComparison.Ordinal)
                    || sqlType.SqlDataTypeOption.ToString().EndsWith("Text", StringComparison.Ordinal)))
                {
                    // NOCASE folds only ASCII letters and trailing spaces count, so 'a' = 'a ' is
                    // false here, unlike SQL Server, which pads before comparing.
                    text += " COLLATE NOCASE";
                }
                if (column.DefaultConstraint != null)
                {
                    text += " DEFAULT (" + Translate(column.DefaultConstraint.Expression, scope) + ")";
                }
                // Only NOT NULL, UNIQUE and PRIMARY KEY survive; CHECK and FOREIGN KEY constraints
                // are dropped, so SQL Server would reject rows this stub accepts.
                foreach (ConstraintDefinition constraint in column.Constraints)
                {
                    if (constraint is NullableConstraintDefinition nullable && !nullable.Nullable)
                    {
                        text += " NOT NULL";
                    }
                    else if (constraint is UniqueConstraintDefinition unique)
                    {
                        text += unique.IsPrimaryKey && !identity ? " PRIMARY KEY" : " UNIQUE";
                    }
                }
                parts.Add(text);
            }
            foreach (ConstraintDefinition constraint in create.Definition.TableConstraints)
            {
                if (constraint is UniqueConstraintDefinition unique)
                {
                    string columns = string.Join(", ", unique.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value)));
                    bool onIdentity = identity && unique.Columns.Count == 1 && create.Definition.ColumnDefinitions.Any(c => c.IdentityOptions != null
                        && string.Equals(c.ColumnIdentifier.Value, unique.Columns[0].Column.MultiPartIdentifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase));
                    if (!onIdentity)
                    {
                        parts.Add((unique.IsPrimaryKey && !identity ? "PRIMARY KEY (" : "UNIQUE (") + columns + ")");
                    }
                }
            }
            return "CREATE TABLE " + Quote(create.SchemaObjectName.BaseIdentifier.Value) + " (" + string.Join(", ", parts) + ")";
        }

        /// <summary>varchar(50), decimal(18,2), nvarchar(-1) for max.</summary>
        private static string TypeName(DataTypeReference type)
        {
            if (type is SqlDataTypeReference sqlType)
            {
                string name = sqlType.SqlDataTypeOption.ToString().ToLowerInvariant();
                if (sqlType.Parameters.Count == 0)
                {
                    return name;
                }
                return name + "(" + string.Join(",", sqlType.Parameters.Select(p => p is MaxLiteral ? "-1" : p.Value)) + ")";
            }
            return type.Name.BaseIdentifier.Value.ToLowerInvariant();
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private string Translate(TSqlFragment fragment, Scope scope)
        {
            return new Edits(fragment, scope, this).Text();
        }

        /// <summary>The token-by-token rewrite of one fragment into SQLite's dialect.</summary>
        private sealed class Edits : TSqlFragmentVisitor
        {
            private readonly TSqlFragment _fragment;
            private readonly IList<TSqlParserToken> _tokens;
            private readonly Dictionary<int, string> _before = new Dictionary<int, string>();
            private readonly Dictionary<int, string> _after = new Dictionary<int, string>();
            private readonly Dictionary<int, string> _replaced = new Dictionary<int, string>();
            private readonly Scope _scope;
            private readonly Engine _engine;

            public Edits(TSqlFragment fragment, Scope scope, Engine engine)
            {
                _fragment = fragment;
                _tokens = fragment.ScriptTokenStream;
                _scope = scope;
                _engine = engine;
                fragment.Accept(this);
                if (fragment is ExistsPredicate && TextAt(fragment.FirstTokenIndex) == "(")
                {
                    // IF EXISTS (...): the predicate starts at the parenthesis, after the keyword.
                    Wrap(fragment.FirstTokenIndex, "EXISTS", fragment.FirstTokenIndex, "");
                }
            }

            public void Replace(int first, int last, string text)
            {
                for (int i = first; i <= last; i++)
                {
                    _replaced[i] = i == first ? text : "";
                }
            }

            private void Wrap(int first, string before, int last, string after)
            {
                // Fragments are visited outer first, so a later (inner) wrap goes nearer the tokens.
                _before[first] = (_before.TryGetValue(first, out string b) ? b : "") + before;
                _after[last] = after + (_after.TryGetValue(last, out string a) ? a : "");
            }

            private int Next(int i, int step)
            {
                for (i += step; i >= 0 && i < _tokens.Count; i += step)
                {
                    TSqlTokenType type = _tokens[i].TokenType;
                    if (type != TSqlTokenType.WhiteSpace && type != TSqlTokenType.SingleLineComment && type != TSqlTokenType.MultilineComment)
                    {
                        return i;
                    }
                }
                return -1;
            }

            private string TextAt(int i)
            {
                return i < 0 || i >= _tokens.Count ? "" : _tokens[i].Text;
            }

            public string Text()
            {
                var sb = new System.Text.StringBuilder();
                for (int i = _fragment.FirstTokenIndex; i <= _fragment.LastTokenIndex; i++)
                {
                    if (_before.TryGetValue(i, out string before))
                    {
                        sb.Append(before);
                    }
                    if (_replaced.TryGetValue(i, out string replaced))
                    {
                        sb.Append(replaced);
                    }
                    else
                    {
                        sb.Append(Token(i));
                    }
                    if (_after.TryGetValue(i, out string after))
                    {
                        sb.Append(after);
                    }
                }
                return sb.ToString();
            }

            private string Token(int i)
            {
                TSqlParserToken token = _tokens[i];
                string text = token.Text;
                switch (token.TokenType)
                {
                    case TSqlTokenType.QuotedIdentifier:
                        return text[0] == '[' ? Quote(text.Substring(1, text.Length - 2).Replace("]]", "]")) : text;
                    case TSqlTokenType.UnicodeStringLiteral:
                        return text.Substring(1);
                    case TSqlTokenType.SingleLineComment:
                    case TSqlTokenType.MultilineComment:
                        return " ";
                    case TSqlTokenType.Variable:
                        // @@IDENTITY and SCOPE_IDENTITY both become SQLite's last insert rowid,
                        // which also covers tables without an identity column, unlike SQL Server,
                        // where they differ by scope and give NULL then.
                        return text.StartsWith("@@", StringComparison.Ordinal) && text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)
                            ? "last_insert_rowid()" : text;
                }
                // A #table is an ordinary table of the one shared database here, seen by every
                // session and kept after it, unlike SQL Server's session-scoped temporary tables.
                if (text.StartsWith("#", StringComparison.Ordinal))
                {
                    return Quote(text);
                }
                string next = TextAt(Next(i, 1));
                if (next == "(" && (text.Equals("ISNULL", StringComparison.OrdinalIgnoreCase)))
                {
                    return "ifnull";
                }
                if (next == "(" && text.Equals("SCOPE_IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    return "last_insert_rowid";
                }
                if (next == ")" && text.Equals("max", StringComparison.OrdinalIgnoreCase) && TextAt(Next(i, -1)) == "(")
                {
                    return "-1";
                }
                return text;
            }

            public override void ExplicitVisit(BinaryExpression node)
            {
                if (node.BinaryExpressionType == BinaryExpressionType.Add)
                {
                    Wrap(node.FirstExpression.FirstTokenIndex, "tsql_add(", node.SecondExpression.LastTokenIndex, ")");
                    for (int i = node.FirstExpression.LastTokenIndex + 1; i < node.SecondExpression.FirstTokenIndex; i++)
                    {
                        if (_tokens[i].TokenType == TSqlTokenType.Plus)
                        {
                            _replaced[i] = ",";
                        }
                    }
                }
                base.ExplicitVisit(node);
            }

            public override void ExplicitVisit(QuerySpecification node)
            {
                if (node.TopRowFilter != null)
                {
                    TopRowFilter top = node.TopRowFilter;
                    Replace(top.FirstTokenIndex, top.LastTokenIndex, "");
                    if (!top.Percent)
                    {
                        // TOP n PERCENT is dropped with no LIMIT, so all rows come back, unlike
                        // SQL Server, which returns that share of them.
                        Wrap(node.FirstTokenIndex, "", node.LastTokenIndex, " LIMIT " + new Edits(top.Expression, _scope, _engine).Text());
                    }
                }
                base.ExplicitVisit(node);
            }

            public override void ExplicitVisit(SelectScalarExpression node)
            {
                // alias = expression becomes expression AS alias
                if (node.ColumnName != null && node.ColumnName.FirstTokenIndex >= 0 && node.ColumnName.FirstTokenIndex < node.Expression.FirstTokenIndex)
                {
                    Replace(node.ColumnName.FirstTokenIndex, node.Expression.FirstTokenIndex - 1, "");
                    Wrap(node.Expression.FirstTokenIndex, "", node.Expression.LastTokenIndex, " AS " + Quote(node.ColumnName.Value));
                }
                base.ExplicitVisit(node);
            }

            public override void ExplicitVisit(NamedTableReference node)
            {
                if (node.TableHints.Count > 0)
                {
                    int last = Math.Max(node.SchemaObject.LastTokenIndex, node.Alias?.LastTokenIndex ?? -1);
                    // Table hints such as NOLOCK are removed, with no effect on locking.
                    Replace(last + 1, node.LastTokenIndex, " ");
                }
                base.ExplicitVisit(node);
            }

            public override void ExplicitVisit(SchemaObjectName node)
            {
                if (node.BaseIdentifier != null && node.Identifiers.Count > 1)
                {
                    // Database and schema prefixes are dropped, so dbo.T and x.T name the same
                    // table here, unlike SQL Server.
                    Replace(node.FirstTokenIndex, node.BaseIdentifier.FirstTokenIndex - 1, "");
                }
                base.ExplicitVisit(node);
            }

            public override void ExplicitVisit(InsertSpecification node)
            {
                if (!TextAt(Next(node.FirstTokenIndex, 1)).Equals("INTO", StringComparison.OrdinalIgnoreCase))
                {
                    Wrap(node.FirstTokenIndex, "", node.FirstTokenIndex, " INTO");
                }
                base.ExplicitVisit(node);
            }

            public override void ExplicitVisit(DeleteSpecification node)
            {
                if (!TextAt(Next(node.FirstTokenIndex, 1)).Equals("FROM", StringComparison.OrdinalIgnoreCase))
                {
                    Wrap(node.FirstTokenIndex, "", node.FirstTokenIndex, " FROM");
                }
                base.ExplicitVisit(node);
            }
        }
    }
}
