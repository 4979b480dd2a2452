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

        /// <summary>
        /// A browser signs in; its next request is known by the cookie (and the session copy once
        /// the session holds it); after sign-out it is anonymous again.
        /// </summary>
        [Fact]
        public void SignInKnowsTheNextRequestAndSignOutForgets()
        {
            var session = Site.NewSession();
            HttpContext first = Site.Request(null, session);
            Assert.False(Authentications.GetIdentity().IsAuthenticated);
            Authentications.SignIn("alice", "secret", 1800);
            HttpCookie ticket = first.Response.Cookies[Name];
            Assert.False(string.IsNullOrEmpty(ticket.Value));

            // A new session with the cookie: the identity is rebuilt from the ticket.
            var cookies = new HttpCookieCollection();
            cookies.Add(ticket);
            Site.Request(cookies, Site.NewSession());
            Identity identity = Authentications.GetIdentity();
            Assert.True(identity.IsAuthenticated);
            Assert.Equal("alice", identity.UserName);

            // The session of the sign-in holds it too.
            Site.Request(cookies, session);
            Assert.Equal("alice", Authentications.GetIdentity().UserName);

            HttpContext outRequest = Site.Request(cookies, session);
            Authentications.SignOut();
            HttpCookie expired = outRequest.Response.Cookies[Name];
            Assert.True(expired.Expires < DateTime.Now);
            Assert.Null(Site.Request(null, session).Session[Name]);
            Assert.False(Authentications.GetIdentity().IsAuthenticated);
        }

        [Fact]
        public void UpdateResetsExpiresAndAForgedTicketIsAnonymous()
        {
            var session = Site.NewSession();
            HttpContext signIn = Site.Request(null, session);
            Authentications.SignIn("bob", "secret", 60);
            var cookies = new HttpCookieCollection();
            cookies.Add(signIn.Response.Cookies[Name]);
            Site.Request(cookies, session);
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

            cookies.Set(new HttpCookie(Name, "00FF00FF00FF00FF00FF00FF00FF00FF00FF00FF00FF00FF"));
            Site.Request(cookies, Site.NewSession());
            Assert.False(Authentications.GetIdentity().IsAuthenticated);
        }
    }
}
