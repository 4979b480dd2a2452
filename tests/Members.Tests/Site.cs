using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Hosting;

namespace Members.Tests
{
    /// <summary>
    /// Hosts Pismire in the test domain as ASP.NET would (see tests/Pismire.Tests/Site.cs); each test
    /// runs in a request from 127.0.0.1.
    /// </summary>
    static class Site
    {
        static Site()
        {
            RuntimeHelpers.RunClassConstructor(typeof(HeyCacher.Caches).TypeHandle);
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public static void Enter()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("index.aspx", "", TextWriter.Null));
        }
    }
}
