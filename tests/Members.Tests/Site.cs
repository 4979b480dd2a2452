using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Pismire.Providers;
using Xunit;

namespace MembersTests
{
    /// <summary>
    /// Hosts Pismire in the test domain as ASP.NET would (see tests/Pismire.Tests/Site.cs), over the
    /// SQL Server stand-in (stubs/SqlServer) started on a free loopback port with a new database whose
    /// schema CreateDataBase makes; each test runs in a request from 127.0.0.1.
    /// </summary>
    public class Site : IDisposable
    {
        readonly Process server;
        readonly string file = Path.GetTempFileName();

        public Site()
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
            server = Process.Start(new ProcessStartInfo("mono", root + "/stubs/SqlServer/bin/Debug/SqlServer.exe " + port + " " + file) { UseShellExecute = false, RedirectStandardOutput = true });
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
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("index.aspx", "", TextWriter.Null));
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            File.Delete(file);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
