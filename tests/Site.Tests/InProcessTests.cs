using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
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
    /// <summary>Site jobs that an HttpContext suffices for, on the site's own PismireConfig.</summary>
    public class InProcessTests
    {
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        public InProcessTests()
        {
            Site.Enter();
        }

        [Fact]
        public void P12_SiteSettingsAreCreatedAndLoaded()
        {
            string file = Path.Combine(Base, "PismireConfig/SiteSettings_p12.config");
            File.Delete(file);
            SiteSettings settings = SiteSettings.GetSiteSettings("p12");
            Assert.True(File.Exists(file));
            Assert.Equal("p12", settings.SiteSettingName);
            Assert.Equal("default", PismireRuntime.CurrentSiteSettings.SiteSettingName);
        }

        [Fact]
        public void P13_ResourceStringsByLanguage()
        {
            Assert.Equal("本页只供会员访问, 请先登录", ResourceManager.GetString("PageIsMemberOnly"));
            Assert.Equal("未知错误", ResourceManager.GetString("UnknowError", "en", false));
            Assert.Equal("NoSuchKey", ResourceManager.GetString("NoSuchKey"));
        }

        [Fact]
        public void P13_NoContextErrorIsReadWithoutRecursion()
        {
            System.Web.HttpContext.Current = null;
            PismireContext.Unload();
            Exception e = Assert.Throws<Exception>(() => ResourceManager.GetString("UnknowError"));
            Assert.Equal("当前环境信息为空", e.Message);
        }

        [Fact]
        public void P14_TestModuleEditsLoadedRewriteRules()
        {
            UrlRewriter.Rules rule = new UrlRewriter.Rules();
            rule.LookFor = @".*/Article/\*\.aspx";
            Caches.Set("P14Rules", new List<UrlRewriter.Rules> { rule }, Components.CacheTack.Normal);
            PismireEvents.UrlRewriteConfigLoaded("P14Rules", Components.CacheTack.Normal);
            Assert.Equal(@".*/Article/(.[^/^\\]{0,32})\.aspx", rule.LookFor);
        }

        [Fact]
        public void P15_EventsReachPlugIns()
        {
            List<string> seen = new List<string>();
            User user = new User("pismire", Guid.NewGuid());
            Member member = new Member();
            PismireRuntime.Application.UserKnown += (s, e) => seen.Add("user:" + (e.User == user));
            PismireRuntime.Application.MemberUpdated += (s, e) => seen.Add("member:" + (e.Member == member) + e.State);
            PismireRuntime.Application.OnlineClear += (s, e) => seen.Add("online");
            PismireEvents.UserKnown(user);
            PismireEvents.MemberUpdated(member, ObjectState.Update);
            PismireEvents.OnlineClear();
            Assert.Equal(new[] { "user:True", "member:TrueUpdate", "online" }, seen);
        }

        [Fact]
        public void P16_LogGoesToTheLogFile()
        {
            string mark = Guid.NewGuid().ToString();
            PismireRuntime.WriteLog(LogType.Warn, mark);
            Assert.Contains("WARN  Framework " + mark, File.ReadAllText(Path.Combine(Base, "App_Data/Pismire.log")));
        }

        [Fact]
        public void P17_SettingsReloadWhenTheFileChanges()
        {
            string file = Path.Combine(Base, "PismireConfig/ApplicationSetting.config");
            string text = File.ReadAllText(file);
            Assert.Equal("default", PismireRuntime.CurrentSiteSettings.SiteSettingName);
            try
            {
                File.WriteAllText(file, text.Replace("\"CurrentSiteSettingsName\" value=\"default\"", "\"CurrentSiteSettingsName\" value=\"p17\""));
                Assert.True(SpinWait.SpinUntil(() => PismireRuntime.CurrentSiteSettings.SiteSettingName == "p17", 10000));
            }
            finally
            {
                File.WriteAllText(file, text);
            }
            Assert.True(SpinWait.SpinUntil(() => PismireRuntime.CurrentSiteSettings.SiteSettingName == "default", 10000));
        }

        [Fact]
        public void P19_TrackbackRdfAndWebRequest()
        {
            string rdf = RDF.Build("Title", "http://127.0.0.1/page", "http://127.0.0.1/ping");
            Assert.Equal("http://127.0.0.1/ping", RDF.Get("<html>" + rdf + "</html>", "http://127.0.0.1/other"));
            Assert.Null(RDF.Get("<html>" + rdf + "</html>", "http://127.0.0.1/ping"));

            HttpListener listener = new HttpListener();
            int port = new Random().Next(20000, 30000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(r =>
            {
                HttpListenerContext c = listener.EndGetContext(r);
                byte[] body = Encoding.UTF8.GetBytes("页面 " + c.Request.UserAgent.StartsWith("Pismire 1.0") + rdf);
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }, null);
            string text = Helper.WebRequest.GetResponseText(Helper.WebRequest.CreateRequest("http://127.0.0.1:" + port + "/"));
            listener.Stop();
            Assert.StartsWith("页面 True", text);
            Assert.Equal("http://127.0.0.1/ping", RDF.Get(text, "http://127.0.0.1/other"));
        }

        [Fact]
        public void P20_FacesIconsFontsFileTypesLinkTargets()
        {
            Assert.Equal(new[] { "Default.gif", "Man.gif", "Woman.gif" }, new SortedSet<string>(Faces.Get().Keys));
            Assert.Equal(new[] { "Default.gif" }, Icons.Get().Keys);
            Assert.Equal(new[] { "宋体", "黑体", "Arial", "Verdana" }, Fonts.Get());
            Assert.Equal("image/gif", FileType.Image[".gif"]);
            Assert.Equal(3, LinkTarget.Get().Count);
            Assert.EndsWith("Member\\Images\\Face\\Man.gif", Faces.ManFace);
        }
    }
}
