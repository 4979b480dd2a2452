/*
 * HTTP handler that answers every request with the plain-text body Hello World. IsReusable returns
 * false, so ASP.NET does not share one instance across requests.
 */
using System.Web;
using System.Web.UI;
using Pismire.Helper;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Passport;
using System.Web.Security;

namespace Pismire.HttpHandlers
{
    public class LoginService : IHttpHandler
    {
        /// <summary>
        /// 处理HTTP请求
        /// </summary>
        /// <param name="context">当前HTTP请求的HttpContext对象</param>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("Hello World");
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

    }
}
