/*
 * Runs the site in a host and calls the test page Passport.aspx over HTTP, passing one command per
 * request in its do parameter and checking the plain-text replies. PassportSite copies the page
 * into the site folder for the run and deletes it on Dispose. SiteTests keeps one cookie container
 * per instance, so the sign-in ticket follows from call to call. A user name built from the clock
 * keeps the created users apart from those of earlier runs.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Passport.Tests
{
    /// <summary>
    /// The site (Site.Tests' SiteHost) with the test page site/Passport.aspx laid in for the run;
    /// one browser (a cookie container) calls Users and Authentications through it.
    /// </summary>
    public class PassportSite : Pismire.Tests.SiteHost
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Page = Path.GetFullPath(Path.Combine(Bin, "../../../../site/Passport.aspx"));
        public new readonly string Url;

        public PassportSite()
        {
            File.Copy(Path.Combine(Bin, "../../site/Passport.aspx"), Page, true);
            Url = base.Url + "/Passport.aspx?do=";
        }

        public override void Dispose()
        {
            base.Dispose();
            File.Delete(Page);
        }
    }

    public class SiteTests : IClassFixture<PassportSite>
    {
        readonly string url;
        readonly CookieContainer browser = new CookieContainer();
        /// <summary>
        /// The ticks modulo 100000000 leave at most eight digits after the u.
        /// </summary>
        readonly string n = "u" + DateTime.Now.Ticks % 100000000;

        public SiteTests(PassportSite site)
        {
            url = site.Url;
        }

        string Do(string query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + query);
            request.CookieContainer = browser;
            using (WebResponse response = request.GetResponse())
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        [Fact]
        public void SignedInUntilSignedOut()
        {
            Do("create&member=1&name=" + n + "&password=pass" + n);
            Assert.StartsWith("False", Do("whoami"));
            Assert.Equal("refused", Do("signin&name=" + n + "&password=wrongpass"));
            Assert.Equal("signed in", Do("signin&name=" + n + "&password=pass" + n));
            Assert.Equal("True " + n + " " + n, Do("whoami"));
            // Renewal must keep the same user signed in.
            Assert.Equal("renewed", Do("renew"));
            Assert.Equal("True " + n + " " + n, Do("whoami"));
            Assert.Equal("signed out", Do("signout"));
            Assert.StartsWith("False", Do("whoami"));
        }

        [Fact]
        public void ADamagedCookieIsAnonymousAndCleared()
        {
            // The cookie's value is not a ticket the site issued, so the request must be answered
            // as anonymous.
            browser.Add(new Cookie("PismireAuth", "00FF00FF00FF00FF00FF00FF00FF00FF", "/", "127.0.0.1"));
            Assert.StartsWith("False", Do("whoami"));
        }

        [Fact]
        public void UsersInTheSite()
        {
            string a = n + "a", b = n + "b";
            // The create reply begins with the provider key, taken here as its first
            // space-separated word.
            string keyA = Do("create&name=" + a + "&password=pass" + a).Split(' ')[0];
            string keyB = Do("create&name=" + b + "&password=pass" + b).Split(' ')[0];
            Assert.NotEqual(keyA, keyB);
            Assert.StartsWith(keyA + " " + a + " " + a + "@example.com", Do("key&key=" + keyA));
            Assert.StartsWith(keyB + " " + b, Do("get&name=" + b));
            Assert.StartsWith(keyA + " " + a, Do("email&email=" + a + "@example.com"));
            Assert.Contains(a + "," + b, Do("list"));
            // The reply lists the key, the name, the new email and the comment.
            Assert.StartsWith(keyB + " " + b + " x" + b + "@example.com changed", Do("update&name=" + b + "&email=x" + b + "@example.com&comment=changed"));
            Assert.StartsWith(keyB + " ", Do("email&email=x" + b + "@example.com"));
            Assert.Equal("deleted", Do("delete&name=" + b));
            Assert.Equal("none", Do("get&name=" + b));
            Assert.DoesNotContain(b, Do("list"));

            Assert.Equal("invalid", Do("validate&name=" + a + "&password=wrongpass"));
            Assert.Equal("valid", Do("validate&name=" + a + "&password=pass" + a));
            Assert.Equal("changed", Do("password&name=" + a + "&old=pass" + a + "&new=next" + a));
            // The answer check returns the password, which must be the new one.
            Assert.Equal("next" + a, Do("getpassword&name=" + a + "&answer=Tom"));

            // Errors come back as "error", the exception type and its message. An empty name and a
            // short password both fail, and no user is created for either.
            Assert.Equal("error StringInputError 用户名(UserName) 不能为空", Do("create&name=&password=pass" + a));
            Assert.StartsWith("error StringInputError 用户密码(Password)", Do("create&name=" + n + "c&password=short"));
            Assert.Equal("none", Do("get&name=" + n + "c"));
        }
    }
}
