/*
 * On every page load, sets HandlerUrl to the app-relative path of the login service handler; the
 * field is protected, so the control's markup class can read it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Pismire.UI
{
    public partial class LoginControl : System.Web.UI.UserControl
    {

        protected string HandlerUrl;

        protected void Page_Load(object sender, EventArgs e)
        {
            HandlerUrl = "~/Member/LoginService.ashx";
        }

    }
}
