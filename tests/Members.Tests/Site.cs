using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using SqlDataProvider.Tests;
using Xunit;

namespace MembersTests
{
    /// <summary>
    /// Pismire hosted in the test domain over the SQL Server stand-in (SqlDataProvider.Tests'
    /// StandIn); each test runs in a request from 127.0.0.1 with a new session.
    /// </summary>
    [CollectionDefinition("site")]
    public class Site : ICollectionFixture<StandIn>
    {
        public static void Enter()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("index.aspx", "", TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        }
    }
}
