using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.SessionState;

namespace Passport.Tests
{
    /// <summary>
    /// Hosts Pismire in the test domain as ASP.NET would (as in Pismire.Tests): HeyCacher reads its
    /// config path from App.config, the application path is the test folder (web.config,
    /// HeyCacher.config, PismireConfig). Request gives each step a request of one browser: the
    /// cookies it kept and its session.
    /// </summary>
    static class Site
    {
        static Site()
        {
            RuntimeHelpers.RunClassConstructor(typeof(HeyCacher.Caches).TypeHandle);
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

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
