/*
 * Starts the HeyCacher server executable under mono on a free loopback port for each test
 * instance. The tests talk to it with raw frames and through Caches in a separate AppDomain. The
 * constructor polls the server with a raw Count until it answers. Dispose closes the server's
 * standard input, which makes it stop, and kills it after 10 s. Frame and Raw speak the wire
 * format directly: a 36-byte header of three 12-byte NUL-padded ASCII number fields, then the
 * command. A reply is a 12-byte length field followed by that many bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HeyCacher;
using HeyCacher.Components.Expirations;
using Xunit;

// The server program on a free loopback port; the client runs in its own AppDomain whose
// HeyCacher.config puts TcpCacheProvider (pointed at that port) behind the default policy.
public class ServerTests : IDisposable
{
    readonly int port;
    readonly Process server;
    AppDomain client;

    public ServerTests()
    {
        port = FreePort();
        server = Start(port);
        // The empty handler with BeginOutputReadLine keeps draining the redirected output, so the
        // server never blocks on a full pipe.
        server.OutputDataReceived += delegate { };
        server.BeginOutputReadLine();
        // Retries every 100 ms while the connection is refused. After about 100 tries, roughly 10
        // s, it rethrows the last SocketException.
        for (int i = 0; ; i++)
        {
            try { Raw("Count"); break; }
            catch (SocketException) { if (i > 100) throw; Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        server.StandardInput.Close();
        if (!server.WaitForExit(10000)) server.Kill();
        if (client != null) AppDomain.Unload(client);
    }

    static int FreePort()
    {
        // Binds port 0 and releases it at once, giving a port with no listener at that moment.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int p = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return p;
    }

    static Process Start(int port)
    {
        // Climbs from the test output directory to the server's Debug build.
        string exe = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../../HeyCacher/Server/bin/Debug/HeyCacher.Server.exe");
        return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
    }

    [Fact]
    public void ASecondServerOnAPortInUseEnds()
    {
        Process second = Start(port);
        try
        {
            Assert.True(second.WaitForExit(10000));
            Assert.NotEqual(0, second.ExitCode);
            Assert.DoesNotContain("listening", second.StandardOutput.ReadToEnd());
        }
        finally { if (!second.HasExited) second.Kill(); }
    }

    [Fact]
    public void AServerStopsAtTheEndOfItsInput()
    {
        // also with a client connected and idle
        using (TcpClient idle = new TcpClient("127.0.0.1", port))
        {
            // The pause lets the server accept the idle connection before its input is closed.
            Thread.Sleep(500);
            server.StandardInput.Close();
            Assert.True(server.WaitForExit(10000));
        }
    }

    [Fact]
    public void AFrameThatArrivesInPieces()
    {
        // cut inside the first size field, then inside the command
        Assert.Equal("0", Raw(Frame("Count"), 5));
        // 38 is the 36-byte header plus "Co"; the server must answer "0" either way.
        Assert.Equal("0", Raw(Frame("Count"), 38));
    }

    [Fact]
    public void TcpCacheProviderThroughCaches()
    {
        InClient(port, "").Run();
    }

    [Fact]
    public void ReadsRenewASlidingTcpItem()
    {
        Assert.Equal("v", InClient(port, "").ReadEveryHalfSecond());
    }

    [Fact]
    public void AddOfANewKeyGivesTheValue()
    {
        Assert.Equal("v", InClient(port, "").Add("a", "v"));
    }

    [Fact]
    public void AServerThatStopsInTheMiddleOfItsReply()
    {
        TcpListener fake = new TcpListener(IPAddress.Loopback, 0);
        fake.Start();
        TcpClient accepted = null;
        Thread peer = new Thread(delegate()
        {
            accepted = fake.AcceptTcpClient();
            accepted.GetStream().Read(new byte[4096], 0, 4096);
            // the header gives 8 bytes, 3 come and the server sends no more
            byte[] reply = Encoding.ASCII.GetBytes("8" + new string('\0', 11) + "1,2");
            accepted.GetStream().Write(reply, 0, reply.Length);
            // Shutting down the send side gives the client end-of-stream after 3 of the 8 promised
            // bytes.
            accepted.Client.Shutdown(SocketShutdown.Send);
        });
        peer.Start();
        // The client is pointed at the fake listener's port, not at the server.
        try { Assert.True(InClient(((IPEndPoint)fake.LocalEndpoint).Port, "").SetFails()); }
        finally
        {
            peer.Join(5000);
            if (accepted != null) accepted.Close();
            fake.Stop();
        }
    }

    [Fact]
    public void WithNoServerFlushEndsAndCountIsMinusOne()
    {
        // With nothing listening on the port, Flush must return and Count must report -1.
        Assert.Equal(-1, InClient(FreePort(), "").FlushAndCount());
    }

    [Fact]
    public void AClientPastTheServersHandlersTimesOut()
    {
        TcpClient[] held = new TcpClient[10];
        // Ten idle connections match the ten handler threads named below. The next client
        // therefore waits with a 1 s ReceiveTimeout, and its Set must fail within 5 s.
        for (int i = 0; i < held.Length; i++) held[i] = new TcpClient("127.0.0.1", port);
        Thread.Sleep(500);
        try { Assert.True(InClient(port, " ReceiveTimeout='1000'").SetFails()); }
        finally { foreach (TcpClient c in held) c.Close(); }
    }

    Client InClient(int serverPort, string attributes)
    {
        // One directory per port; both files are rewritten on each call.
        string dir = Path.Combine(Path.GetTempPath(), "heycacher-client-" + serverPort);
        Directory.CreateDirectory(dir);
        // attributes lands inside the provider element, e.g. " ReceiveTimeout='1000'".
        File.WriteAllText(Path.Combine(dir, "HeyCacher.config"), @"<configuration><configSections>
<section name='HeyCacheProvider' type='HeyCacher.Providers.Common.ProviderSectionHandler, HeyCacher'/>
<section name='HeyCachePolicy' type='HeyCacher.Components.PolicySectionHandler, HeyCacher'/></configSections>
<appSettings><add key='Mark' value='RealStore'/></appSettings>
<HeyCacheProvider defaultProvider='tcp'><providers><add name='tcp' type='HeyCacher.Providers.TcpCacheProvider, HeyCacher' ServerAddress='127.0.0.1' Port='" + serverPort + "'" + attributes + @"/></providers></HeyCacheProvider>
<HeyCachePolicy defaultPolicy='Memory'><PolicySettings><add name='Memory' cacheProvider='tcp'/></PolicySettings></HeyCachePolicy></configuration>");
        // HeyCacherConfigPath points the new domain at the directory holding the config written
        // above.
        File.WriteAllText(Path.Combine(dir, "app.config"), "<configuration><appSettings><add key='HeyCacherConfigPath' value='" + dir + "'/></appSettings></configuration>");
        // A new domain with its own ConfigurationFile gives Caches fresh statics that read this
        // config. The field keeps the domain so that Dispose unloads it.
        client = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(dir, "app.config") });
        // Client derives from MarshalByRefObject, so this is a proxy and its methods run inside
        // the client domain.
        return (Client)client.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
    }

    public class Client : MarshalByRefObject
    {
        public object Add(string key, object value)
        {
            return Caches.Add(key, value);
        }

        public object ReadEveryHalfSecond()
        {
            // With a 1.5 s sliding window, the reads at 0.5, 1.0 and 1.5 s each renew it. The last
            // read at 2.0 s finds "v" only through those renewals; without them the item would
            // have expired at 1.5 s.
            Caches.Set("s", (object)"v", new SlidingTime(TimeSpan.FromSeconds(1.5)));
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(500);
                Caches.Get("s");
            }
            Thread.Sleep(500);
            return Caches.Get("s");
        }

        public int FlushAndCount()
        {
            Caches.Flush();
            return Caches.Count();
        }

        // the Set ends within 5 s and reports failure
        public bool SetFails()
        {
            bool set = true;
            // A background thread with a 5 s Join turns a hanging Set into a failed check. A true
            // result needs the Set to have ended and returned false.
            Thread t = new Thread(delegate() { set = Caches.Set("t", "v"); });
            t.IsBackground = true;
            t.Start();
            return t.Join(5000) && !set;
        }

        public void Run()
        {
            Assert.True(Caches.Set("k", "v"));
            // Over TCP, Add on an existing key is expected to give null, while a new key gives
            // back its value.
            Assert.Null(Caches.Add("k", "w"));
            Assert.Equal("v", Caches.Get("k"));
            Assert.True(Caches.Contains("k"));
            Assert.Equal(1, Caches.Count());
            Assert.True(Caches.Remove("k"));
            Assert.False(Caches.Contains("k"));
            Caches.Set("e", (object)"v", new AbsoluteTime(TimeSpan.FromSeconds(1)));
            // set again without an expiration: the first one no longer holds
            Caches.Set("r", (object)"v", new AbsoluteTime(TimeSpan.FromSeconds(1)));
            Caches.Set("r", "w");
            Assert.Equal("v", Caches.Get("e"));
            Thread.Sleep(1500);
            Assert.Null(Caches.Get("e"));
            // Reading "w" after the sleep shows that the second Set dropped r's 1 s expiration.
            Assert.Equal("w", Caches.Get("r"));
            Caches.Set("f", "v");
            Caches.Flush();
            Assert.Equal(0, Caches.Count());
        }
    }

    [Fact]
    public void ClientsThatDisconnectOrQuitFreeTheirHandlers()
    {
        // ten clients of each kind, as many as the server's handler threads: each must give its slot back.
        // One that quits stays connected: the server ends it. One leaves inside the data its header promised.
        byte[] cut = Frame("Contains");
        // Byte 12 starts the second size field; '9' there promises 9 bytes that never follow.
        cut[12] = (byte)'9';
        List<TcpClient> quit = new List<TcpClient>();
        try
        {
            for (int i = 0; i < 30; i++)
            {
                TcpClient c = new TcpClient("127.0.0.1", port);
                // When i % 3 == 0 the client sends a whole Quit frame, 36 + 4 = 40 bytes, and
                // stays connected. When i % 3 == 1 it sends the cut frame and closes. The rest
                // connect and close at once.
                if (i % 3 == 0)
                {
                    c.GetStream().Write(Frame("Quit"), 0, 40);
                    quit.Add(c);
                    continue;
                }
                if (i % 3 == 1) c.GetStream().Write(cut, 0, cut.Length);
                c.Close();
            }
            Thread.Sleep(1000);
            // An answer of "0" after a second shows that a handler was free again for this new
            // connection.
            Assert.Equal("0", Raw("Count"));
            foreach (TcpClient c in quit)
            {
                c.ReceiveTimeout = 5000;
                // A 0-byte read within 5 s shows that the server closed each quitting client's
                // connection.
                Assert.Equal(0, c.GetStream().Read(new byte[1], 0, 1));
            }
        }
        finally { foreach (TcpClient c in quit) c.Close(); }
    }

    static byte[] Frame(string cmd)
    {
        // The fields start at 0, 12 and 24. The first holds the command length in ASCII and the
        // other two "0"; the rest stays NUL. For example, Frame("Count") is 41 bytes starting with
        // "5".
        byte[] f = new byte[36 + cmd.Length];
        Encoding.ASCII.GetBytes(cmd.Length.ToString()).CopyTo(f, 0);
        f[12] = f[24] = (byte)'0';
        Encoding.ASCII.GetBytes(cmd).CopyTo(f, 36);
        return f;
    }

    string Raw(string cmd)
    {
        return Raw(Frame(cmd), 36 + cmd.Length);
    }

    // sends the frame's first bytes, and after a pause the rest
    string Raw(byte[] frame, int first)
    {
        using (TcpClient c = new TcpClient("127.0.0.1", port))
        {
            c.ReceiveTimeout = 5000;
            NetworkStream s = c.GetStream();
            s.Write(frame, 0, first);
            if (first < frame.Length)
            {
                Thread.Sleep(300);
                s.Write(frame, first, frame.Length - first);
            }
            byte[] buf = new byte[64];
            int n = 0;
            // Reads until the 12-byte length field and then the byte count it names are in. For
            // example, a reply "0" is "1" plus 11 NULs, then "0", 13 bytes in all. The 64-byte
            // buffer limits replies to 52 bytes.
            while (n < 12 || n < 12 + int.Parse(Encoding.ASCII.GetString(buf, 0, 12).TrimEnd('\0')))
            {
                int read = s.Read(buf, n, buf.Length - n);
                // A connection closed before the reply is complete throws instead of looping
                // forever.
                if (read == 0) throw new EndOfStreamException();
                n += read;
            }
            return Encoding.UTF8.GetString(buf, 12, n - 12);
        }
    }
}
