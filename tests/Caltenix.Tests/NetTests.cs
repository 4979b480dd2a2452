/*
 * Runs Caltenix network classes against peers that the test starts itself on the loopback
 * interface. Listen binds port 0 so the system hands out a free port, and Port reads that port
 * back for URLs and client settings. ServeHttp answers exactly one connection per call, so the
 * HTTP test starts it again before each request. The mail test also launches a dnsmasq process and
 * changes the static DnsMx settings, then restores them and ends the process in its finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Caltenix.Net;
using Caltenix.Net.DnsQuery;
using SendMail = Caltenix.Net.Mail.SendMail;
using Caltenix.Net.Sockets;
using Xunit;

namespace Caltenix.Tests
{
    // Network jobs against local peers on 127.0.0.1: an HTTP server, dnsmasq answering MX, an SMTP receiver, TCP and UDP peers.
    public class NetTests
    {
        static TcpListener Listen()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        static int Port(TcpListener listener) { return ((IPEndPoint)listener.LocalEndpoint).Port; }

        // Serves one HTTP request, answers "<method> <target>|<body>" and returns the same text.
        static Task<string> ServeHttp(TcpListener listener)
        {
            return Task.Run(delegate
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    // Reads the request line, then the headers up to the blank line; only
                    // Content-Length is used, and without it the body is taken as empty.
                    string requestLine = reader.ReadLine(), line;
                    int length = 0;
                    // Substring(15) skips the 15 characters of "Content-Length:", and int.Parse
                    // accepts the leading space that is left.
                    while ((line = reader.ReadLine()) != "")
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15));
                    char[] body = new char[length];
                    // Read may return fewer characters than asked, so the loop runs until the
                    // whole declared body is in.
                    for (int read = 0; read < length; ) read += reader.Read(body, read, length - read);
                    // Cuts the protocol version after the last space, so a line such as "GET
                    // /page?id=1 HTTP/1.1" becomes "GET /page?id=1", and the body follows the bar.
                    string answer = requestLine.Substring(0, requestLine.LastIndexOf(' ')) + "|" + new string(body);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    // Content-Length counts the UTF-8 bytes of the answer, not its characters.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\nContent-Length: " + bytes.Length + "\r\n\r\n");
                    client.GetStream().Write(head, 0, head.Length);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    return answer;
                }
            });
        }

        [Fact]
        public void CallWebGetPostAndProxy()
        {
            TcpListener listener = Listen();
            try
            {
                string url = "http://127.0.0.1:" + Port(listener) + "/page?id=1";
                // The listener serves one request per ServeHttp call, so a new call precedes each
                // Get.
                Task<string> served = ServeHttp(listener);
                Assert.Equal("GET /page?id=1|", new CallWeb { Url = url }.Get());
                served = ServeHttp(listener);
                CallWeb post = new CallWeb { Url = url, Method = "POST", PostData = new[] { "a=1", "b=2" } };
                // The two PostData entries must reach the server as one body, joined with "&".
                Assert.Equal("POST /page?id=1|a=1&b=2", post.Get());
                served = ServeHttp(listener);
                // With ProxyState 1 the request goes to the local listener acting as proxy, and
                // the request line carries the absolute URL.
                CallWeb proxied = new CallWeb { Url = "http://caltenix.test/p", ProxyState = 1, ProxyAddress = "http://127.0.0.1", ProxyPort = Port(listener).ToString() };
                Assert.Equal("GET http://caltenix.test/p|", proxied.Get());
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SendMailThroughMxFromDnsmasq()
        {
            int dnsPort;
            // Binding a UdpClient to port 0 and closing it yields a UDP port that dnsmasq can then
            // listen on.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) dnsPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            string dnsmasq = File.Exists("/usr/sbin/dnsmasq") ? "/usr/sbin/dnsmasq" : "dnsmasq";
            Process dns = Process.Start(new ProcessStartInfo(dnsmasq, "--keep-in-foreground --log-facility=/dev/null --conf-file=/dev/null --no-resolv --no-hosts --bind-interfaces --listen-address=127.0.0.1 --port=" + dnsPort
                + " --mx-host=caltenix.test,backup.caltenix.test,20 --mx-host=caltenix.test,127.0.0.1,10") { UseShellExecute = false });
            TcpListener smtp = Listen();
            // DnsMx's server and port are static, so the old values are kept and put back in
            // finally for the tests that follow.
            string oldServer = DnsMx.DnsServer;
            int oldPort = DnsMx.DnsPort;
            try
            {
                DnsMx.DnsServer = "127.0.0.1";
                DnsMx.DnsPort = dnsPort;
                string[] mx = null;
                // dnsmasq may not be listening yet, so the lookup is retried up to 20 times while
                // it throws SocketException; a null after that fails the assertion below.
                for (int i = 0; i < 20 && mx == null; i++)
                    try { mx = DnsMx.GetMXRecords("caltenix.test"); } catch (SocketException) { }
                // The preference-10 host is expected first, although it is configured second.
                Assert.Equal(new[] { "127.0.0.1", "backup.caltenix.test" }, mx);

                // A minimal SMTP receiver. It greets with 220 and logs every line. On DATA it
                // answers 354, takes message lines up to a lone ".", and replies 250. On QUIT it
                // stops; every other command gets 250.
                Task<string> received = Task.Run(delegate
                {
                    using (TcpClient client = smtp.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        StringBuilder log = new StringBuilder();
                        writer.WriteLine("220 caltenix.test ready");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            log.AppendLine(line);
                            string cmd = line.ToUpperInvariant();
                            if (cmd == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                while ((line = reader.ReadLine()) != null && line != ".") log.AppendLine(line);
                                writer.WriteLine("250 queued");
                            }
                            else if (cmd == "QUIT") { writer.WriteLine("221 bye"); break; }
                            else writer.WriteLine("250 ok");
                        }
                        return log.ToString();
                    }
                });
                SendMail mail = new SendMail { HostName = "sender.test", FromMail = "from@sender.test", Recipient = "to@caltenix.test", Subject = "Hello", Body = "邮件正文", ServerPort = Port(smtp) };
                // A GUID in the name keeps the attachment from clashing with other temp files; it
                // is deleted whether or not Send succeeds.
                string attachment = Path.Combine(Path.GetTempPath(), "caltenix-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(attachment, "attached text");
                mail.Attachments.Add(attachment);
                try { Assert.True(mail.Send(), mail.ErrorMessage); }
                finally { File.Delete(attachment); }
                // Result blocks until the receiver has seen QUIT or a closed stream, then gives
                // its whole log.
                string text = received.Result;
                Assert.Contains("MAIL FROM: <from@sender.test>", text);
                Assert.Contains("RCPT TO: <to@caltenix.test>", text);
                Assert.Contains("Subject: Hello", text);
                // The body is expected as the Base64 of its GB2312 bytes, computed with the
                // library's own helper.
                Assert.Contains(Text.Encoding.Base64.Encode("邮件正文", "GB2312"), text);
                Assert.Contains("MIME-Version:1.0", text);
                Assert.Contains("filename=\"" + Path.GetFileName(attachment) + "\"", text);
                Assert.Contains(System.Convert.ToBase64String(Encoding.ASCII.GetBytes("attached text")), text);
            }
            finally
            {
                DnsMx.DnsServer = oldServer;
                DnsMx.DnsPort = oldPort;
                smtp.Stop();
                // WaitForExit after Kill makes sure dnsmasq has ended before the test returns.
                dns.Kill();
                dns.WaitForExit();
            }
        }

        [Fact]
        public void TcpSocketConnectSendReceive()
        {
            TcpListener listener = Listen();
            try
            {
                Task peer = Task.Run(delegate
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220-hello");
                        writer.WriteLine("220 ready");
                        writer.WriteLine("250 " + reader.ReadLine());
                        writer.Write(new string('x', 300));
                        reader.ReadLine();
                        writer.Write("end");
                    }
                });
                TcpSocket socket = new TcpSocket();
                Assert.Equal("220-hello\n220 ready\n", socket.Connect(IPAddress.Loopback, Port(listener)));
                // SendCommand returns the one reply line, which the peer builds by echoing the
                // command after "250 ".
                Assert.Equal("250 PING\n", socket.SendCommand("PING\r\n"));
                // The pause lets all 300 bytes arrive, so one ReceiveByte returns them together.
                System.Threading.Thread.Sleep(200);
                Assert.Equal(300, socket.ReceiveByte().Length);
                // Nothing is pending while the peer waits for a line, so ReceiveByte gives up
                // after 300 ms with OperationTimeoutException.
                socket.ReceiveTimeout = 300;
                Assert.Throws<OperationTimeoutException>(delegate { socket.ReceiveByte(); });
                // This ends the peer's ReadLine; the peer then writes "end" and closes, and Wait
                // makes sure that has happened before the final read.
                socket.SendData("bye\r\n");
                peer.Wait();
                Assert.Equal("end", Encoding.ASCII.GetString(socket.ReceiveByte()));
                socket.Close();
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void UdpSocketSendReceive()
        {
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpSocket socket = new UdpSocket())
            {
                socket.remotePoint = peer.Client.LocalEndPoint;
                socket.Send(Encoding.ASCII.GetBytes("ping"));
                IPEndPoint from = null;
                // Receive fills from with the socket's own address, and the replies below go back
                // to it.
                Assert.Equal("ping", Encoding.ASCII.GetString(peer.Receive(ref from)));
                peer.Send(Encoding.ASCII.GetBytes("pong"), 4, from);
                Assert.Equal("pong", Encoding.ASCII.GetString(socket.Receive()));
                socket.ReceiveTimeout = 300;
                // With no datagram pending, the timed Receive throws; the socket still takes the
                // "late" datagram afterwards.
                Assert.Throws<OperationTimeoutException>(delegate { socket.Receive(); });
                peer.Send(Encoding.ASCII.GetBytes("late"), 4, from);
                Assert.Equal("late", Encoding.ASCII.GetString(socket.Receive()));
            }
        }
    }
}
