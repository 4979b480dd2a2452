/*
 * Checks that renewing a forms ticket moves its expiry later and that the renewed cookie still
 * signs in. Each step runs as its own request built by Site.Request. The sign-in cookie is carried
 * into the later requests, and the update reuses the sign-in session.
 */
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
            // the ticket is kept from scripts, and from plain HTTP where the configuration asks for SSL
            Assert.True(signIn.Response.Cookies[Name].HttpOnly);
            Assert.Equal(System.Web.Security.FormsAuthentication.RequireSSL, signIn.Response.Cookies[Name].Secure);
            var cookies = new HttpCookieCollection();
            cookies.Add(signIn.Response.Cookies[Name]);
            Site.Request(cookies, Site.NewSession());
            Identity identity = Authentications.GetIdentity();
            DateTime issued = identity.Expires;
            // Waits just over a second so the renewed expiry is measurably later than the first
            // one.
            System.Threading.Thread.Sleep(1100);
            HttpContext update = Site.Request(cookies, session);
            Authentications.Update(identity, true);
            HttpCookie ticket = update.Response.Cookies[Name];
            Assert.True(ticket.Expires > issued);
            Assert.True(ticket.HttpOnly);

            // The renewed cookie replaces the old one for the final request, which must still
            // identify the user.
            cookies.Set(ticket);
            Site.Request(cookies, Site.NewSession());
            Assert.Equal("bob", Authentications.GetIdentity().UserName);
        }
    }
}
