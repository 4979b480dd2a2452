/*
 * Runs the site's start script through bash with a free loopback port in PORT and NOBUILD set to
 * 1, failing the test if the script exits non-zero, and exposes the resulting address as Url;
 * disposing runs the same script with "stop" under the same PORT.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Pismire.Tests
{
    /// <summary>The site started by its start script (nginx, fastcgi-mono-server4, SQL Server stand-in) on free ports.</summary>
    public class SiteHost : IDisposable
    {
        static readonly string Start = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../site/start"));
        public readonly string Url;
        readonly int port;

        public SiteHost()
        {
            // Port 0 makes the OS pick a free loopback port, which is read and released so the
            // script can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Assert.True(Run("") == 0, Start);
            Url = "http://127.0.0.1:" + port;
        }

        int Run(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", Start + " " + args);
            info.UseShellExecute = false;
            info.EnvironmentVariables["PORT"] = port.ToString();
            info.EnvironmentVariables["NOBUILD"] = "1";
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public virtual void Dispose()
        {
            // The stop run's exit code is ignored.
            Run("stop");
        }
    }
}
