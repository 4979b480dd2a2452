/*
 * Runs site features inside the test process, with each test first entering a request through
 * Site. Files under the output folder, PismireConfig and App_Data/Pismire.log, are shared state.
 * Several tests edit a config file, wait with SpinWait for the runtime to notice, and write the
 * original text back in finally. Tests cover settings, resources, rewrite rules, module loading,
 * events and logging. The trackback RDF helper and Helper.WebRequest are tested against an
 * HttpListener that Listen opens on a free loopback port and Serve answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HeyCacher;
using Pismire.Components;
using Pismire.Events;
using Pismire.Helper.Trackback;
using Pismire.Utils;
using Xunit;

namespace Pismire.Tests
{
    /// <summary>Site features that an HttpContext suffices for, on the site's own PismireConfig.</summary>
    public class InProcessTests
    {
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        public InProcessTests()
        {
            Site.Enter();
        }

        [Fact]
        public void SiteSettingsAreCreatedAndLoaded()
        {
            string file = Path.Combine(Base, "PismireConfig/SiteSettings_created.config");
            // The file is deleted first, so GetSiteSettings must create it; loading another name
            // leaves CurrentSiteSettings at default.
            File.Delete(file);
            SiteSettings settings = SiteSettings.GetSiteSettings("created");
            Assert.True(File.Exists(file));
            Assert.Equal("created", settings.SiteSettingName);
            Assert.Equal("default", PismireRuntime.CurrentSiteSettings.SiteSettingName);
        }

        [Fact]
        public void SettingsReadTogetherAfterAStart()
        {
            // Save writes the default file before it is copied under the name together, which ten
            // threads then load at once; any ArgumentException among them counts as a failure.
            PismireRuntime.CurrentSiteSettings.Save();
            File.Copy(Path.Combine(Base, "PismireConfig/SiteSettings_default.config"), Path.Combine(Base, "PismireConfig/SiteSettings_together.config"), true);
            ManualResetEvent go = new ManualResetEvent(false);
            List<Thread> threads = new List<Thread>();
            int failed = 0;
            for (int i = 0; i < 10; i++)
            {
                threads.Add(new Thread(delegate ()
                {
                    go.WaitOne();
                    try { SiteSettings.GetSiteSettings("together"); }
                    catch (ArgumentException) { Interlocked.Increment(ref failed); }
                }));
                threads[i].Start();
            }
            go.Set();
            foreach (Thread t in threads) t.Join();
            Assert.Equal(0, failed);
        }

        [Fact]
        public void ResourceStringsByLanguage()
        {
            Assert.Equal("本页只供会员访问, 请先登录", ResourceManager.GetString("PageIsMemberOnly"));
            // Asking for en, with false as the third argument, still returns the Chinese text, and
            // an unknown key comes back as the key itself.
            Assert.Equal("未知错误", ResourceManager.GetString("UnknowError", "en", false));
            Assert.Equal("NoSuchKey", ResourceManager.GetString("NoSuchKey"));
        }

        [Fact]
        public void NoContextErrorIsReadWithoutRecursion()
        {
            // With no HttpContext and PismireContext unloaded, GetString throws a plain Exception
            // whose message is a fixed text.
            System.Web.HttpContext.Current = null;
            PismireContext.Unload();
            Exception e = Assert.Throws<Exception>(delegate { ResourceManager.GetString("UnknowError"); });
            Assert.Equal("当前环境信息为空", e.Message);
        }

        [Fact]
        public void TestModuleEditsLoadedRewriteRules()
        {
            UrlRewriter.Rules rule = new UrlRewriter.Rules();
            // LookFor holds the placeholder \* where the article name goes.
            rule.LookFor = @".*/Article/\*\.aspx";
            Caches.Set("TestModuleRules", new List<UrlRewriter.Rules> { rule }, Components.CacheTack.Normal);
            PismireEvents.UrlRewriteConfigLoaded("TestModuleRules", Components.CacheTack.Normal);
            // The handler for UrlRewriteConfigLoaded edits the cached rule objects in place, so
            // the local rule now captures one character and up to 32 more that are not /, ^ or \.
            Assert.Equal(@".*/Article/(.[^/^\\]{0,32})\.aspx", rule.LookFor);
        }

        [Fact]
        public void AModuleThatDoesNotLoadIsLogged()
        {
            string file = Path.Combine(Base, "PismireConfig/ApplicationSetting.config");
            string text = File.ReadAllText(file);
            try
            {
                // A module entry whose type does not exist is added to the file, and within 10
                // seconds Application must be set and the log must name the missing type.
                File.WriteAllText(file, text.Replace("<modules>", "<modules><add name=\"missing\" type=\"Missing.Module, Pismire\" />"));
                Assert.True(SpinWait.SpinUntil(delegate { return PismireRuntime.Application != null && File.ReadAllText(Path.Combine(Base, "App_Data/Pismire.log")).Contains("Missing.Module"); }, 10000));
            }
            finally
            {
                File.WriteAllText(file, text);
            }
        }

        [Fact]
        public void EventsReachPlugIns()
        {
            List<string> seen = new List<string>();
            User user = new User("pismire", Guid.NewGuid());
            Member member = new Member();
            // Handlers attach to the runtime's Application, and each PismireEvents call must reach
            // its handler in the order raised, with State printing as Update.
            PismireRuntime.Application.UserKnown += delegate (object s, UserEventArgs e) { seen.Add("user:" + (e.User == user)); };
            PismireRuntime.Application.MemberUpdated += delegate (object s, MemberEventArgs e) { seen.Add("member:" + (e.Member == member) + e.State); };
            PismireRuntime.Application.OnlineClear += delegate (object s, OnlineEventArgs e) { seen.Add("online"); };
            PismireRuntime.Application.ContentUpdated += delegate (object s, PostEventArgs e) { seen.Add("content:" + e.Content.Title); };
            PismireEvents.UserKnown(user);
            PismireEvents.MemberUpdated(member, ObjectState.Update);
            PismireEvents.OnlineClear();
            Content content = new Content();
            content.Title = "Post";
            PismireEvents.ContentUpdated(content, ObjectState.Update, null);
            Assert.Equal(new[] { "user:True", "member:TrueUpdate", "online", "content:Post" }, seen);
        }

        /// <summary>
        /// Just enough IContent for ContentUpdated; RenderedBody ignores the target and returns
        /// Body.
        /// </summary>
        class Content : IContent
        {
            public string Title { get; set; }
            public string Body { get; set; }
            public string FormattedBody { get; set; }
            public string RenderedBody(PostTarget target) { return Body; }
            public string Tag { get; set; }
        }

        [Fact]
        public void LogGoesToTheLogFile()
        {
            // A new Guid makes sure the matched log line is the one written here; the expected
            // text is the level, two spaces, Framework and the message.
            string mark = Guid.NewGuid().ToString();
            PismireRuntime.WriteLog(LogType.Warn, mark);
            Assert.Contains("WARN  Framework " + mark, File.ReadAllText(Path.Combine(Base, "App_Data/Pismire.log")));
        }

        [Fact]
        public void SettingsReloadWhenTheFileChanges()
        {
            string file = Path.Combine(Base, "PismireConfig/ApplicationSetting.config");
            string text = File.ReadAllText(file);
            Assert.Equal("default", PismireRuntime.CurrentSiteSettings.SiteSettingName);
            try
            {
                // Changing CurrentSiteSettingsName in the file must reload the settings within 10
                // seconds; the original text is then written back and the wait repeated, so later
                // tests see default again.
                File.WriteAllText(file, text.Replace("\"CurrentSiteSettingsName\" value=\"default\"", "\"CurrentSiteSettingsName\" value=\"reloaded\""));
                Assert.True(SpinWait.SpinUntil(delegate { return PismireRuntime.CurrentSiteSettings.SiteSettingName == "reloaded"; }, 10000));
            }
            finally
            {
                File.WriteAllText(file, text);
            }
            Assert.True(SpinWait.SpinUntil(delegate { return PismireRuntime.CurrentSiteSettings.SiteSettingName == "default"; }, 10000));
        }

        /// <summary>
        /// Each test instance gets its own listener and the RDF block that Serve appends to every
        /// page, naming a page URL with a query and a ping URL.
        /// </summary>
        HttpListener listener = new HttpListener();
        string rdf = RDF.Build("Title", "http://127.0.0.1/page?id=1", "http://127.0.0.1/ping");

        void Serve(IAsyncResult r)
        {
            HttpListenerContext c = listener.EndGetContext(r);
            // /gbk is encoded as GBK and says so in Content-Type, while other paths are UTF-8 with
            // no charset; the body reports True when the User-Agent starts with Pismire 1.0. Only
            // one BeginGetContext is issued, so one request is served.
            Encoding encoding = c.Request.Url.AbsolutePath == "/gbk" ? Encoding.GetEncoding("gbk") : Encoding.UTF8;
            if (encoding != Encoding.UTF8) c.Response.ContentType = "text/html; charset=gbk";
            byte[] body = encoding.GetBytes("页面 " + c.Request.UserAgent.StartsWith("Pismire 1.0") + rdf);
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }

        string Listen()
        {
            // Binding port 0 lets the system pick a free port, which is released and given to
            // HttpListener as its prefix.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            listener.BeginGetContext(Serve, null);
            return url;
        }

        [Fact]
        public void TrackbackRdfAndWebRequest()
        {
            // Get returns the ping URL when asked about another page, and null when the URL given
            // is the ping URL itself.
            Assert.Equal("http://127.0.0.1/ping", RDF.Get("<html>" + rdf + "</html>", "http://127.0.0.1/other"));
            Assert.Null(RDF.Get("<html>" + rdf + "</html>", "http://127.0.0.1/ping"));

            // CreateRequest and GetResponseText fetch the served page, and the True after the
            // prefix shows the request carried the Pismire user agent.
            string text = Helper.WebRequest.GetResponseText(Helper.WebRequest.CreateRequest(Listen()));
            listener.Stop();
            Assert.StartsWith("页面 True", text);
            Assert.Equal("http://127.0.0.1/ping", RDF.Get(text, "http://127.0.0.1/other"));
        }

        [Fact]
        public void TheCharsetOfTheResponseIsRead()
        {
            // The Chinese prefix matches only if GetResponseText decodes with the charset from
            // Content-Type.
            string text = Helper.WebRequest.GetResponseText(Helper.WebRequest.CreateRequest(Listen() + "gbk"));
            listener.Stop();
            Assert.StartsWith("页面 True", text);
        }

        [Fact]
        public void APageThatHoldsTheUrlWithAQueryIsFound()
        {
            // Given the page URL with its id query, Get returns null.
            Assert.Null(RDF.Get("<html>" + rdf + "</html>", "http://127.0.0.1/page?id=1"));
        }

        [Fact]
        public void FacesIconsFontsFileTypesLinkTargets()
        {
            // The face keys are sorted before comparing, Fonts is compared in its returned order,
            // and ManFace is a path ending in backslash-separated folders under Member.
            Assert.Equal(new[] { "Default.gif", "Man.gif", "Woman.gif" }, new SortedSet<string>(Faces.Get().Keys));
            Assert.Equal(new[] { "Default.gif" }, Icons.Get().Keys);
            Assert.Equal(new[] { "宋体", "黑体", "Arial", "Verdana" }, Fonts.Get());
            Assert.Equal("image/gif", FileType.Image[".gif"]);
            Assert.Equal(3, LinkTarget.Get().Count);
            Assert.EndsWith("Member\\Images\\Face\\Man.gif", Faces.ManFace);
        }
    }
}
