/*
 * Drives the running site over HTTP through the SiteHost fixture, which xUnit shares across all
 * tests of the class and whose Url is the site root. Get sends one request with redirects off and
 * the test's CookieContainer, and returns error responses instead of throwing, so status codes and
 * Location headers can be asserted. Body reads a whole response as text through Get. xUnit makes a
 * new instance, and so a new container, for each test, so cookies carry over only between requests
 * of the same test. The tests cover the module header, pages and user controls, error and success
 * redirects, the online record, many first visits at once, ranged downloads and URL redirects.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace Pismire.Tests
{
    public class HostTests : IClassFixture<SiteHost>
    {
        readonly string url;
        readonly CookieContainer cookies = new CookieContainer();

        public HostTests(SiteHost host)
        {
            url = host.Url;
        }

        HttpWebResponse Get(string path)
        {
            return Get(path, null);
        }

        /// <summary>
        /// range is either "from-to", sent as AddRange(from, to), or a single number, sent as
        /// AddRange(from), which asks for every byte from that one on; "96" on a 128-byte file
        /// gives 96-127.
        /// </summary>
        HttpWebResponse Get(string path, string range)
        {
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            if (range != null && range.IndexOf('-') > 0) request.AddRange(int.Parse(range.Split('-')[0]), int.Parse(range.Split('-')[1]));
            else if (range != null) request.AddRange(int.Parse(range));
            // A 3xx, 404 or 500 raises WebException, whose Response still carries the status and
            // headers, so it is returned like a success.
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) { return (HttpWebResponse)e.Response; }
        }

        string Body(string path)
        {
            using (HttpWebResponse r = Get(path))
                return new StreamReader(r.GetResponseStream()).ReadToEnd();
        }

        [Fact]
        public void EveryRequestPassesThePismireModule()
        {
            // The module adds a Pismire header to the response, and the article page shows the
            // name taken from the URL, abc here.
            using (HttpWebResponse r = Get("/Article/abc.aspx"))
                Assert.Equal("1.0", r.Headers["Pismire"]);
            string page = Body("/Article/abc.aspx");
            Assert.Contains("<span class=\"article\">abc</span>", page);
            Assert.Contains("<span class=\"member\">游客</span>", page);
        }

        [Fact]
        public void LoginServiceAndLoginControl()
        {
            Assert.Equal("Hello World", Body("/Member/LoginService.ashx"));
            Assert.Contains("href=\"/Member/LoginService.ashx\"", Body("/"));
        }

        [Fact]
        public void ErrorAndSucceedPages()
        {
            // A member-only page sends an anonymous visitor to /Error.aspx; the next request, with
            // the same cookies, shows the message and a link back to the page that was refused.
            using (HttpWebResponse r = Get("/Member/Default.aspx"))
                Assert.Equal("/Error.aspx", r.Headers["Location"]);
            string page = Body("/Error.aspx");
            Assert.Contains("<p class=\"error\">本页只供会员访问, 请先登录</p>", page);
            Assert.Contains("href=\"/Member/Default.aspx\"", page);

            // A Succeed value in the query sends the page to /Succeed.aspx, which shows that
            // value.
            using (HttpWebResponse r = Get("/Default.aspx?Succeed=done"))
                Assert.Equal("/Succeed.aspx", r.Headers["Location"]);
            Assert.Contains("<p class=\"succeed\">done</p>", Body("/Succeed.aspx"));
        }

        [Fact]
        public void PageAndUserControl()
        {
            string page = Body("/Default.aspx?Redirect=/Member/Default.aspx");
            // The form action and the online record keep the full request URL with its query.
            Assert.Contains("action=\"" + url + "/Default.aspx?Redirect=/Member/Default.aspx\"", page);
            Assert.Contains("<span class=\"online\">" + url + "/Default.aspx?Redirect=/Member/Default.aspx</span>", page);
            Assert.Contains("<span class=\"redirect\">/Member/Default.aspx</span>", page);
            // A protocol-relative Redirect to another host is replaced by the site's own url.
            Assert.Contains("<span class=\"redirect\">" + url + "</span>", Body("/Default.aspx?Redirect=//elsewhere.example/"));

            // site/Probe.aspx (laid in for this case): its user control's Page_Init runs, and an error
            // while the page renders goes to the error page
            string bin = AppDomain.CurrentDomain.BaseDirectory, site = Path.Combine(bin, "../../../../site/");
            string[] probe = new string[] { "Probe.aspx", "Probe.ascx" };
            // The probe files are copied into the site folder only for this test and deleted in
            // finally, so a failing assert leaves no extra page behind.
            foreach (string name in probe) File.Copy(Path.Combine(bin, "../../site/" + name), site + name, true);
            try
            {
                page = Body("/Probe.aspx?n=1");
                Assert.Contains("<span class=\"init\">Init</span>", page);
                Assert.Contains("<span class=\"n\">1</span>", page);
                // With n=x the page fails with the FormatException message, and it redirects to
                // the error page, which then shows that text.
                using (HttpWebResponse r = Get("/Probe.aspx?n=x"))
                    Assert.Equal("/Error.aspx", r.Headers["Location"]);
                Assert.Contains("<p class=\"error\">Input string was not in a correct format.</p>", Body("/Error.aspx"));
            }
            finally
            {
                foreach (string name in probe) File.Delete(site + name);
            }
        }

        [Fact]
        public void AQueryOfTwoParametersIsRecordedOnline()
        {
            // The & of the recorded URL appears as &amp; in the HTML.
            Assert.Contains("<span class=\"online\">" + url + "/Default.aspx?a=1&amp;b=2</span>", Body("/Default.aspx?a=1&b=2"));
        }

        [Fact]
        public void TenNewVisitorsAtOnceAndAfter()
        {
            // Three rounds of ten simultaneous new visitors: the first round hits the site all at
            // once, and the later rounds show it still answers after that.
            for (int round = 0; round < 3; round++)
            {
                ManualResetEvent go = new ManualResetEvent(false);
                Thread[] visitors = new Thread[10];
                int answered = 0;
                for (int i = 0; i < visitors.Length; i++)
                {
                    visitors[i] = new Thread(delegate ()
                    {
                        // No CookieContainer is set, so each request comes as a new visitor.
                        HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url + "/");
                        // Raising the ConnectionLimit lets all ten requests run at once instead of
                        // queuing behind the client's default per-host limit.
                        request.ServicePoint.ConnectionLimit = 10;
                        // Each thread builds its request and then blocks on go, so the ten
                        // GetResponse calls start together when go is set.
                        go.WaitOne();
                        // A WebException is swallowed, so a failed request shows up as a count
                        // below 10 rather than as a thread crash.
                        try
                        {
                            using (WebResponse r = request.GetResponse())
                                if (new StreamReader(r.GetResponseStream()).ReadToEnd().Contains("<span class=\"online\">" + url + "/</span>"))
                                    Interlocked.Increment(ref answered);
                        }
                        catch (WebException) { }
                    });
                    visitors[i].Start();
                }
                go.Set();
                foreach (Thread t in visitors) t.Join();
                Assert.Equal(10, answered);
            }
            // Afterwards a plain visit still renders the member span for a visitor who has not
            // signed in.
            Assert.Contains("<span class=\"member\">游客</span>", Body("/"));
        }

        [Fact]
        public void AUsersLanguageIsReadBack()
        {
            Site.Enter();
            Providers.PismireDataProvider db = Providers.PismireDataProvider.Instance();
            Components.User user = new Components.User("pismire", null);
            // Ticks modulo 100000000 gives a name that is new on each run; the user is deleted
            // right after it is created, and the Language checked is that of the object CreateUser
            // returned.
            user.UserName = "lang" + DateTime.Now.Ticks % 100000000;
            user.Email = user.UserName + "@example.com";
            user.Language = "en";
            user.CreationDate = DateTime.Now;
            user = db.CreateUser(user);
            db.DeleteUser(user, true);
            Assert.Equal("en", user.Language);
        }

        [Fact]
        public void DownloadResumesFromARange()
        {
            // readme.txt is 128 bytes, so "96" asks for bytes 96 to the end (32 bytes), which come
            // back with 206 Partial Content.
            using (HttpWebResponse r = Get("/Download.ashx?name=readme.txt", "96"))
            {
                Assert.Equal(HttpStatusCode.PartialContent, r.StatusCode);
                Assert.Equal("bytes 96-127/128", r.Headers["Content-Range"].Trim());
                string text = new StreamReader(r.GetResponseStream()).ReadToEnd();
                Assert.Equal(32, text.Length);
                Assert.StartsWith("0003 Pismire", text);
            }
            // Mono's AddRange sends a negative range as "bytes=0-16", so the last 16 bytes are asked for by hand
            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", new Uri(url).Port))
            {
                // HTTP/1.0 makes the server close the connection after the answer, so ReadToEnd
                // returns; bytes=-16 asks for the last 16 bytes, 112-127, which end the reply
                // after the blank line.
                byte[] request = System.Text.Encoding.ASCII.GetBytes("GET /Download.ashx?name=readme.txt HTTP/1.0\r\nHost: 127.0.0.1\r\nRange: bytes=-16\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                string answer = new StreamReader(client.GetStream()).ReadToEnd();
                Assert.Contains("bytes 112-127/128", answer);
                Assert.EndsWith("\r\n\r\nnload test line\n", answer);
            }
            // An explicit 0-3 range returns exactly four bytes.
            using (HttpWebResponse r = Get("/Download.ashx?name=readme.txt", "0-3"))
            {
                Assert.Equal("bytes 0-3/128", r.Headers["Content-Range"].Trim());
                Assert.Equal("0000", new StreamReader(r.GetResponseStream()).ReadToEnd());
            }
            // An unknown file name gives 404.
            using (HttpWebResponse r = Get("/Download.ashx?name=none.txt"))
                Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
        }

        [Fact]
        public void UrlTransmitRedirects()
        {
            // The old path is answered with a redirect to the same page under the site root.
            using (HttpWebResponse r = Get("/Old/Default.aspx"))
                Assert.Equal(url + "/Default.aspx", r.Headers["Location"]);
        }
    }
}
