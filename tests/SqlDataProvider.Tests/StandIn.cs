using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using Pismire.Providers;

namespace SqlDataProvider.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port over a new SQLite
    /// file, points the SQL provider's connection string in PismireConfig/ApplicationSetting.config
    /// at it, hosts Pismire in the test domain as Pismire.Tests does and creates the schema through
    /// CreateDataBase. Stops the stand-in at the end.
    /// </summary>
    public class StandIn : IDisposable
    {
        readonly Process server;
        readonly string file = Path.GetTempFileName();

        public StandIn()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, root = bin;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ProcessStartInfo info = new ProcessStartInfo("mono", root + "/stubs/SqlServer/bin/Debug/SqlServer.exe " + port + " " + file);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            server.StandardOutput.ReadLine();
            string config = Path.Combine(bin, "PismireConfig/ApplicationSetting.config");
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), @"127\.0\.0\.1,\d+", "127.0.0.1," + port));

            RuntimeHelpers.RunClassConstructor(typeof(HeyCacher.Caches).TypeHandle);
            AppDomain.CurrentDomain.SetData(".appPath", bin.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            Enter();
            PismireDataProvider.Instance().CreateDataBase("Pismire");
        }

        public static void Enter()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            File.Delete(file);
        }
    }
}
