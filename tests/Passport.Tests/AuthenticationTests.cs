using System;
using System.Web;
using Pismire.Components;
using Pismire.Passport;
using Xunit;

namespace Passport.Tests
{
    [Collection("passport")]
    public class AuthenticationTests
    {
        static string Name { get { return System.Web.Security.FormsAuthentication.FormsCookieName; } }

        [Fact]
        public void UpdateResetsExpiresOfTheIdentityFromTheCookie()
        {
            var session = Site.NewSession();
            HttpContext signIn = Site.Request(null, session);
            Authentications.SignIn("bob", "secret", 60);
            var cookies = new HttpCookieCollection();
            cookies.Add(signIn.Response.Cookies[Name]);
            Site.Request(cookies, Site.NewSession());
            Identity identity = Authentications.GetIdentity();
            DateTime issued = identity.Expires;
            System.Threading.Thread.Sleep(1100);
            HttpContext update = Site.Request(cookies, session);
            Authentications.Update(identity, true);
            HttpCookie ticket = update.Response.Cookies[Name];
            Assert.True(ticket.Expires > issued);

            cookies.Set(ticket);
            Site.Request(cookies, Site.NewSession());
            Assert.Equal("bob", Authentications.GetIdentity().UserName);
        }
    }
}
