/*
 * Exposes the typed attributes of the authentication configuration section, alongside the provider
 * settings it inherits from ProviderSectionHandler. Each property reads the section's value by
 * attribute name and casts it. The declared defaults apply when an attribute is omitted. With none
 * set, cookies are on, sessions are off, SSL is not required, the cookie path is "/", the cookie
 * mode is UseCookies and the provider mode is Single.
 */
using System.Configuration;
using System.Web;
using Pismire.Helper.Provider;

namespace Pismire.Passport.Authentication
{
    /// <summary>
    /// 验证配置节(Passport.Authentication)
    /// </summary>
    public class AuthenticationSectionHandler : ProviderSectionHandler
    {
        /// <summary>
        /// 提供者工作模式
        /// </summary>
        [ConfigurationProperty("providerMode", DefaultValue = ProviderMode.Single)]
        public ProviderMode ProviderMode
        {
            // The name used in each indexer must stay identical to the one in the attribute above
            // it. Enum-typed attributes are converted from their text in configuration, so the
            // value must name a member of the enum.
            get { return (ProviderMode)base["providerMode"]; }
        }

        /// <summary>
        /// 是否支持Sessions验证
        /// </summary>
        [ConfigurationProperty("sessionSupported", DefaultValue = false)]
        public bool SessionSupported
        {
            get { return (bool)base["sessionSupported"]; }
        }

        /// <summary>
        /// 是否支持Cookies验证
        /// </summary>
        [ConfigurationProperty("cookiesSupported", DefaultValue = true)]
        public bool CookiesSupported
        {
            get { return (bool)base["cookiesSupported"]; }
        }

        /// <summary>
        /// Cookie域
        /// </summary>
        [ConfigurationProperty("cookieDomain")]
        public string CookieDomain
        {
            // cookieDomain, like identityName, declares no default value.
            get { return (string)base["cookieDomain"]; }
        }

        /// <summary>
        /// Cookie路径
        /// </summary>
        [ConfigurationProperty("cookiePath", DefaultValue = "/")]
        public string CookiePath
        {
            get { return (string)base["cookiePath"]; }
        }

        /// <summary>
        /// 验证信息的名称
        /// </summary>
        [ConfigurationProperty("identityName")]
        public string IdentityName
        {
            get { return (string)base["identityName"]; }
        }

        /// <summary>
        /// 是否要求为SSL服务
        /// </summary>
        [ConfigurationProperty("requireSSL", DefaultValue = false)]
        public bool RequireSSL
        {
            get { return (bool)base["requireSSL"]; }
        }

        /// <summary>
        /// Cookie使用模式
        /// </summary>
        [ConfigurationProperty("cookieMode", DefaultValue = HttpCookieMode.UseCookies)]
        public HttpCookieMode CookieMode
        {
            get { return (HttpCookieMode)base["cookieMode"]; }
        }
    }
}
