/*
 * Base page for success screens. Page_Load reads the last success info from session and chooses
 * the BackTo address that the page links back to.
 */
using System;
using Pismire.Components;

namespace Pismire.UI
{
    public class PismireSucceedPage : PismirePage
    {
        protected SucceedInfo succeedInfo;
        protected string BackTo;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing session value, or one of another type, gives null.
            succeedInfo = System.Web.HttpContext.Current.Session["rafLastSucceedInfo"] as SucceedInfo;
            if (succeedInfo == null)
            {
                // An empty placeholder means the code below needs no null check on succeedInfo.
                succeedInfo = new SucceedInfo(string.Empty, null);
            }

            // Order of choice: the info's SourceUrl, then the request's referrer, then the
            // application root ~/.
            if (!string.IsNullOrEmpty(succeedInfo.SourceUrl))
            {
                BackTo = succeedInfo.SourceUrl;
            }
            else if (this.Context.Request.UrlReferrer != null)
            {
                BackTo = this.Context.Request.UrlReferrer.ToString();
            }
            else
            {
                BackTo = "~/";
            }
        }
    }
}
