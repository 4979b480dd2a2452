/*
 * Error page that shows the last error saved in session state under "rafLastError" and works out
 * where the back link points.
 */
using System;
using System.Web.UI;

using Pismire.Exceptions;
using Pismire.Helper;
using Pismire.Components;

namespace Pismire.UI
{
    public class PismireErrorPage : Page
    {
        protected PismireException exception;
        protected string BackTo;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing entry, or one of another type, gives the generic unknown-error
                // message. Any exception while reading, such as a null Session, is wrapped using
                // its message and its inner exception.
                exception = System.Web.HttpContext.Current.Session["rafLastError"] as PismireException;
                if (exception == null)
                {
                    exception = new PismireException(Pismire.Utils.ResourceManager.GetString("UnknowError"));
                }
            }
            catch (Exception ex)
            {
                exception = new PismireException(ex.Message, ex.InnerException);
            }

            // The back link prefers the error's source URL, then the referrer, then the site root
            // "~/".
            if (!string.IsNullOrEmpty(exception.SourceUrl))
            {
                BackTo = exception.SourceUrl;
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
