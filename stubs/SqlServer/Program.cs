// Stand-in of SQL Server (no T-SQL engine): listens on 127.0.0.1 for SqlClient's TDS and runs the statements on
// one in-memory SQLite database shared by all connections, loaded at start from the T-SQL schema (db/schema.sql).
// Settings: sqlserver.settings beside the program (port, schema); arguments --port N and --schema path override them.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(AppContext.BaseDirectory, "sqlserver.settings");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file).Where(l => l.Contains('=') && !l.TrimStart().StartsWith('#')))
                {
                    settings[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }
            int port = int.Parse(settings.GetValueOrDefault("port", "1433"));
            string schema = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, settings.GetValueOrDefault("schema", "schema.sql")));

            // One engine serves every connection, so the database named at login selects nothing
            // and all sessions see the same tables; SQL Server keeps each database apart.
            var engine = new Engine();
            int failed = 0;
            string[] batches = Regex.Split(File.ReadAllText(schema), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                .Where(b => b.Trim().Length > 0).ToArray();
            foreach (string batch in batches)
            {
                try
                {
                    engine.Execute(batch, null, new NoSink());
                }
                catch (SqlError e)
                {
                    failed++;
                    Console.Error.WriteLine("schema: " + e.Message + Environment.NewLine + batch.Trim());
                }
            }
            Console.WriteLine("schema " + schema + ": " + batches.Length + " batches, " + failed + " failed");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsSession(client, engine).Run) { IsBackground = true }.Start();
            }
        }

        private sealed class NoSink : IResultSink
        {
            public void Result(ResultSet rs)
            {
            }

            public void Done(ushort command, long count, bool hasCount)
            {
            }
        }
    }
}
