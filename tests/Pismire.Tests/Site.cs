using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;

namespace Pismire.Tests
{
    /// <summary>
    /// Hosts Pismire in the test domain as ASP.NET would: HeyCacher reads its config path from
    /// App.config before System.Web takes over the configuration system, the application path is
    /// the test folder (web.config, HeyCacher.config, PismireConfig), and each test runs in a request.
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
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
        }
    }
}
