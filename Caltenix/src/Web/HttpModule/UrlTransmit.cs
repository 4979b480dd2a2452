/*
 * HTTP module that redirects requests by substring replacement in the URL. Init hooks
 * BeginRequest, and each request walks the configured LookFor/SendTo rules in order. The request
 * is redirected to the first rewritten URL that differs from the original.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Collections;

namespace Caltenix.Web.HttpModule
{
    /********************************************
    * web.config 需要配置如下：
    *<configuration>
    *    <configSections>
    *        <section
    *          name="UrlTransmitConfig"
    *          type="Caltenix.Web.HttpModule.UrlTransmitSerializerSectionHandler, Caltenix"
    *        />
    *    </configSections>
    *    <UrlTransmitConfig>
    *        <Rules>
    *            <UrlTransmitRules><LookFor>123</LookFor><SendTo>aaa</SendTo></UrlTransmitRules>
    *        </Rules>
    *    </UrlTransmitConfig>
    *
    *    <system.web>
    *        <httpModules>
    *            <add name="UrlTransmit" type="Caltenix.Web.HttpModule.UrlTransmit, Caltenix" />
    *        </httpModules>
    *    </system.web>
    *</configuration>
     * ******************************************/

    /// <summary>
    /// UrlTransmit 转发类
    /// </summary>
    public class UrlTransmit : IHttpModule
    {
        public virtual void Init(HttpApplication context)
        {
            // Registered through the httpModules entry shown above, so this runs once per
            // application instance.
            context.BeginRequest += new EventHandler(this.context_BeginRequest);
        }

        public void context_BeginRequest(Object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpContext context = app.Context;

            //获取当前请求的URL
            string url = context.Request.Url.AbsoluteUri;

            //查看匹配的地方
            IEnumerator enumerator = UrlTransmitConfiguration.GetConfig().Rules.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Replace is a plain, case-sensitive substring swap on the absolute URL. With
                // LookFor "123" and SendTo "aaa", a URL ending in "/123.aspx" becomes "/aaa.aspx",
                // and the request is redirected there.
                UrlTransmitRules rule = (UrlTransmitRules)enumerator.Current;

                //根据匹配替换后的URL
                string location = url.Replace(rule.LookFor, rule.SendTo);

                //如果地址发生了改变就不要继续往下找了
                if (location != url)
                {
                    context.Response.Redirect(location);
                    break;
                }
            }

            // The enumerator of the rules list may not be disposable, so disposal goes through an
            // as-cast.
            IDisposable disposable = enumerator as IDisposable;

            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        public virtual void Dispose() { }
    }

    // 规则类
    public class UrlTransmitRules
    {
        /// <summary>
        /// LookFor and SendTo map to the child elements of each UrlTransmitRules entry in the
        /// section XML.
        /// </summary>
        private string _LookFor;
        private string _SendTo;

        public string LookFor
        {
            get { return _LookFor; }
            set { _LookFor = value; }
        }

        public string SendTo
        {
            get { return _SendTo; }
            set { _SendTo = value; }
        }
    }
}
