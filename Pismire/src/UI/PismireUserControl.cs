/*
 * Base user control that requires a PismirePage host. OnInit stores the host in a typed Page field
 * that hides the base property, and reports an error through PismireRuntime.Error when the host is
 * another page type.
 */
using System;
using System.Web;
using System.Web.UI;

using Caltenix.Web;

using Pismire.Components;

namespace Pismire.UI
{
    public class PismireUserControl : UserControl
    {
        protected PismirePage Page;

        protected override void OnInit(EventArgs e)
        {
            this.Page = base.Page as PismirePage;
            if (this.Page == null)
            {
                PismireRuntime.Error(new Pismire.Exceptions.PismireException (Pismire.Utils.ResourceManager.GetString ("UserControlNotInPismirePage")));
            }

            base.OnInit(e);
        }
    }
}
