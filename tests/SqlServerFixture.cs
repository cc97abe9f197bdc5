// The SQL Server stand-in for the tests that need it, as the xunit collection "SqlServer": a test class marked
// [Collection("SqlServer")] (its constructor may take a SqlServerFixture) runs after scripts/start-sqlserver.sh has
// started the stand-in (stubs/SqlServer, db/schema.sql loaded fresh), and scripts/stop-sqlserver.sh stops it after the
// collection's last test. A stand-in already listening on 127.0.0.1:1433 is used as it is and left running.
// Connection string: SqlServerFixture.ConnectionString. Both test projects compile this one file.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

[CollectionDefinition("SqlServer")]
public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
{
}

public class SqlServerFixture : IDisposable
{
    public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=UFDATA;User ID=sa;Password=sa;";

    private readonly bool _started;

    public SqlServerFixture()
    {
        try
        {
            using (new TcpClient("127.0.0.1", 1433))
            {
            }
        }
        catch (SocketException)
        {
            Run("start-sqlserver.sh");
            _started = true;
        }
    }

    public void Dispose()
    {
        if (_started)
        {
            Run("stop-sqlserver.sh");
        }
    }

    /// <summary>The repository's root folder.</summary>
    public static readonly string Root = FindRoot();

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "All.slnx")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        return dir;
    }

    /// <summary>Runs one of the scripts/ start and stop scripts and waits for it.</summary>
    public static void Run(string script)
    {
        using (Process p = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "scripts", script)) { UseShellExecute = false }))
        {
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new InvalidOperationException(script + " failed");
            }
        }
    }
}
