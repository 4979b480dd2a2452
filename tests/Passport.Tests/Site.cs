using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Xunit;

namespace Passport.Tests
{
    /// <summary>
    /// Pismire hosted in the test domain over the SQL Server stand-in (SqlDataProvider.Tests'
    /// StandIn). Request gives each step a request of one browser: the cookies it kept and its
    /// session.
    /// </summary>
    [CollectionDefinition("passport")]
    public class Site : ICollectionFixture<SqlDataProvider.Tests.StandIn>
    {
        public static HttpContext Request(HttpCookieCollection cookies, HttpSessionStateContainer session)
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            if (cookies != null)
            {
                foreach (string name in cookies)
                {
                    context.Request.Cookies.Add(cookies[name]);
                }
            }
            if (session != null)
            {
                SessionStateUtility.AddHttpSessionStateToContext(context, session);
            }
            HttpContext.Current = context;
            return context;
        }

        public static HttpSessionStateContainer NewSession()
        {
            return new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        }
    }
}
