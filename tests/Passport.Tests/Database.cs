using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Pismire.Components;
using Pismire.Helper.Provider;
using Pismire.Providers;

namespace Passport.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port with a new SQLite
    /// file, points the SQL data provider's connection string at it and creates the schema.
    /// </summary>
    public class Database : IDisposable
    {
        readonly Process server;
        readonly string file;

        public Database()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            file = Path.Combine(Path.GetTempPath(), "passport-tests-" + port + ".db");
            server = Process.Start(new ProcessStartInfo("mono", "SqlServer.exe " + port + " " + file)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            server.StandardOutput.ReadLine();

            Site.Request(null, Site.NewSession());
            ProviderSectionHandler config = (ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("PismireDataProvider");
            config.Providers[0].Parameters["connectionString"] = "Data Source=127.0.0.1," + port + ";Initial Catalog=Pismire;User ID=sa;Password=sa";
            PismireDataProvider.Instance().CreateDataBase(null);
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            foreach (string f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(file) + "*"))
            {
                File.Delete(f);
            }
        }
    }
}
