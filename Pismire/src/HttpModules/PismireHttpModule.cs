using System;
using System.Web;

using Pismire;
using Pismire.Components;
using Pismire.Utils;

namespace Pismire.HttpModules
{
    /// <summary>
    /// An implementation of the IHttpModule interface (see ASP.NET docs for info)
    /// for Pismire.  This class is the entry point for all requests that need
    /// to be <see cref="UrlRewriter"/>.
    /// </summary>
    public class PismireHttpModule : IHttpModule
    {
        #region IHttpModule Members

        void IHttpModule.Dispose()
        {
        }

        void IHttpModule.Init(HttpApplication application)
        {
            application.BeginRequest += Application_BeginRequest;
            application.AuthorizeRequest += new EventHandler(Application_AuthorizeRequest);
        }

        #endregion

        #region
        private void Application_BeginRequest(Object source, EventArgs e)
        {
            HttpApplication app = (HttpApplication)source;

            HttpContext context = app.Context;
            PismireContext pContext = PismireContext.Current;

            User user = pContext.Member.User;

            PismireEvents.UserKnown(user);

            UrlRewriter.RewriteUrl(pContext);

            context.Response.AddHeader("Pismire", "1.0");
        }

        void Application_AuthorizeRequest(object sender, EventArgs e)
        {
        }

        #endregion

    }
}
