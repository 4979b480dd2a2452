/*
 * Base page for the site. OnPreInit runs first: it builds CurrentUrl, picks RedirectUrl and sends
 * anonymous visitors away from member-only pages. OnLoad then records an Online entry from the
 * session, member, location and URL. Render swaps the writer for one of the form-rewriting writers
 * below and turns any failure other than a redirect into a Pismire error.
 */
using System;
using System.Web;
using System.Web.UI;

using Caltenix.Web;

using Pismire.Helper;
using Pismire.Exceptions;
using Pismire.Components;

namespace Pismire.UI
{
    public class PismirePage : Page
    {
        #region Members

        private bool m_MemberPage = false;

        private bool m_AdminPage;
        private string m_Title;
        private string m_RedirectUrl;
        /// <summary>
        /// OnPreInit sets this when it accepts the Redirect parameter; once set, it stops the
        /// referrer from replacing RedirectUrl.
        /// </summary>
        private bool m_IsCustomRedirectUrl = false;

        private string m_CurrentUrl = string.Empty;
        private string m_CurrentLocation = string.Empty;

        #endregion

        #region Propertys
        public bool MemberPage
        {
            get { return m_MemberPage; }
            set { m_MemberPage = value; }
        }

        public bool AdminPage
        {
            get { return m_AdminPage; }
            set { m_AdminPage = value; }
        }

        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        /// <summary>
        /// 扩展名
        /// </summary>
        public string ExtensionName
        {
            get { return PismireRuntime.Application.ExtensionName; }
        }

        /// <summary>
        /// 跳转地址
        /// </summary>
        public string RedirectUrl
        {
            get { return m_RedirectUrl; }
            set { m_RedirectUrl = value; }
        }

        /// <summary>
        ///RedirectUrl 是否为自定义的跳转地址
        /// </summary>
        public bool IsCustomRedirectUrl
        {
            get { return m_IsCustomRedirectUrl; }
            set { m_IsCustomRedirectUrl = value; }
        }

        /// <summary>
        /// 当前的URL
        /// </summary>
        public string CurrentUrl
        {
            // Stays empty until OnPreInit builds it, and keeps that value when the context has no
            // Url or RawUrl.
            get { return m_CurrentUrl; }
        }

        /// <summary>
        /// 当前位置（如：某个论坛|某版块|某某）
        /// </summary>
        public string CurrentLocation
        {
            get { return m_CurrentLocation; }
            set { m_CurrentLocation = value; }
        }

        public PismireContext PismireContext
        {
            get
            {
                // Cached per page instance; the first read takes PismireContext.Current.
                if (m_PismireContext == null)
                {
                    m_PismireContext = PismireContext.Current;
                }

                return m_PismireContext;
            }
        }
        #endregion

        #region Other Propertys

        private PismireContext m_PismireContext;

        public bool IsAuthenticated
        {
            // Follows the context's member, so an anonymous user gives false.
            get { return !this.Member.User.IsAnonymous; }
        }

        public Member Member
        {
            get { return this.PismireContext.Member; }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            // Pages with no explicit location fall back to their title, so the online record still
            // shows where the visitor is.
            if (string.IsNullOrEmpty(this.CurrentLocation) && !string.IsNullOrEmpty(this.Title))
            {
                this.CurrentLocation = this.Title;
            }

            // Runs on every load, postbacks included, and creates a fresh Online from the session
            // ID and member ID; a member ID of 0 or less marks the record as anonymous.
            Onlines.SetOnline(new Online(this.Session.SessionID, Member.ID, this.CurrentLocation, this.CurrentUrl));

            base.OnLoad(e);
        }

        protected override void OnPreInit(EventArgs e)
        {
            if (PismireContext.Current.Url != null && PismireContext.Current.RawUrl != null)
            {
                // Builds an absolute URL from the scheme, the host-and-port authority and the raw
                // URL.
                m_CurrentUrl = PismireContext.Current.UrlScheme + PismireContext.Current.Url.Authority + PismireContext.Current.RawUrl;
            }

            // 跳转地址
            m_RedirectUrl = Caltenix.Web.Request.ReadParamsString("Redirect", string.Empty);
            // The Redirect parameter is used only when it is non-empty and IsLocalRedirectUrl
            // accepts it; otherwise the site URL becomes the target.
            if (string.IsNullOrEmpty(m_RedirectUrl) || !IsLocalRedirectUrl(m_RedirectUrl))
            {
                m_RedirectUrl = this.PismireContext.SiteUrl;
            }
            else
            {
                m_IsCustomRedirectUrl = true;
            }

            // When there is no custom redirect, the referrer, if present, takes precedence over
            // the site URL.
            if (Request.UrlReferrer != null && !m_IsCustomRedirectUrl)
            {
                m_RedirectUrl = Request.UrlReferrer.ToString();
            }

            //成员
            if (MemberPage && !IsAuthenticated)
            {
                // Anonymous visitors on a member-only page go to error handling before the rest of
                // the page lifecycle runs.
                PismireRuntime.Error(new PismireException(Pismire.Utils.ResourceManager.GetString( "PageIsMemberOnly")));
            }

            base.OnPreInit(e);
        }

        /// <summary>
        /// Accepts a redirect only when it stays on this site, and any control character rejects
        /// it. An absolute non-file URI must use http or https, and its authority must match,
        /// ignoring case, either the request's authority or the configured site URL's. Anything
        /// else is treated as a path: leading whitespace is trimmed, backslashes become slashes,
        /// and the result must not start with "//" or contain a colon. For example,
        /// "/forum/list.aspx" passes, while "\\host/x" becomes "//host/x" and fails.
        /// </summary>
        private bool IsLocalRedirectUrl(string url)
        {
            foreach (char c in url)
            {
                if (char.IsControl(c))
                    return false;
            }

            Uri uri;
            // Mono takes "/path" for an absolute file URI: such a URL is checked as a path below
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    return false;

                if (Request.Url != null && string.Equals(uri.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase))
                    return true;

                Uri siteUri;
                return Uri.TryCreate(this.PismireContext.SiteUrl, UriKind.Absolute, out siteUri)
                    && string.Equals(uri.Authority, siteUri.Authority, StringComparison.OrdinalIgnoreCase);
            }

            string path = url.TrimStart().Replace('\\', '/');
            return !path.StartsWith("//") && path.IndexOf(':') < 0;
        }

        protected override void Render (HtmlTextWriter writer)
        {
            try
            {
                // An Html32TextWriter is replaced by the 3.2 variant so the writer kind stays the
                // same; both variants wrap the same inner writer.
                if (writer is Html32TextWriter)
                {
                    writer = new FormFixerHtml32TextWriter(writer.InnerWriter);
                }
                else
                {
                    writer = new FormFixerHtmlTextWriter(writer.InnerWriter);
                }

                base.Render(writer);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // a redirect (PismireRuntime.Error, Succeed) ends the request
                throw;
            }
            catch (Exception ex)
            {
                // Pismire exceptions pass through unchanged; any other exception is wrapped, with
                // the original kept as the inner exception.
                PismireRuntime.Error(ex as PismireException ?? new PismireException(ex.Message, ex));
            }
        }
    }

    /// <summary>
    /// Writer that replaces the value of any attribute named "action", matched without regard to
    /// case, with the current absolute URL, so forms post back to the raw URL the visitor
    /// requested.
    /// </summary>
    internal class FormFixerHtml32TextWriter : Html32TextWriter
    {
        private string _url;

        internal FormFixerHtml32TextWriter(System.IO.TextWriter writer) : base(writer)
        {
            // The URL is built from PismireContext.Current, so the context's Url must be set when
            // the writer is created.
            this._url =  PismireContext.Current.UrlScheme + PismireContext.Current.Url.Authority + PismireContext.Current.RawUrl;
        }

        #region Overrides of HtmlTextWriter

        public override void WriteAttribute(string name, string value, bool encode)
        {
            if (this._url != null && string.Compare(name, "action", true) == 0)
                value = this._url;
            base.WriteAttribute(name, value, encode);
        }

        #endregion
    }

    /// <summary>
    /// Applies the same action rewriting to the standard HtmlTextWriter.
    /// </summary>
    internal class FormFixerHtmlTextWriter : HtmlTextWriter
    {
        private string _url;

        internal FormFixerHtmlTextWriter(System.IO.TextWriter writer) : base(writer)
        {
            this._url = PismireContext.Current.UrlScheme + PismireContext.Current.Url.Authority + PismireContext.Current.RawUrl;
        }

        #region Overrides of HtmlTextWriter

        public override void WriteAttribute(string name, string value, bool encode)
        {
            if (this._url != null && string.Compare(name, "action", true) == 0)
                value = this._url;
            base.WriteAttribute(name, value, encode);
        }

        #endregion
    }
}
