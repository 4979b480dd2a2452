/*
 * Defines the shared base for authentication providers that sign users in and out and return the
 * current Identity. Initialize copies cookie and session settings from the provider configuration
 * into private fields, which start from the Authentications defaults. The virtual getters expose
 * these settings, so a subclass can take them from another source. GetIdentity wraps the
 * subclass's innerGetIdentity and replaces a null result with an unauthenticated Identity. The
 * protected set helpers let subclasses fill in an Identity field by field.
 */
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web;
using Pismire.Components;
using Caltenix;

namespace Pismire.Passport.Authentication
{
	/// <summary>
	/// 所有 Provider Model 的界面声明。
	/// </summary>
	public abstract class AuthenticationProviderBase : ProviderBase
	{
		/// <summary>
		/// 获当前用户标识
		/// </summary>
		protected abstract Identity innerGetIdentity();


		/// <summary>
		/// 登录
		/// </summary>
		public abstract void SignIn(string UserName, string Password, int Timeout);


		/// <summary>
		/// 退出
		/// </summary>
		public abstract void SignOut();

		/// <summary>
		/// 更新token
		/// </summary>
		public abstract void Update(Identity identity, bool resetExpires);


		/// <summary>
		/// 是否启用Session传递票据
		/// </summary>
		public virtual bool SessionSupported
		{
			// These getters are virtual, so a subclass that overrides one returns its own value.
			// Whatever Initialize stored for that setting is then not what callers see.
			get { return _SessionSupported; }
		}
		/// <summary>
		/// 是否启用Cookie传递票据
		/// </summary>
		public virtual bool CookiesSupported
		{
			get { return _CookiesSupported; }
		}

		/// <summary>
		/// 获取 Cookie 的域。
		/// </summary>
		public virtual string CookieDomain
		{
			get { return _CookieDomain; }
		}

		/// <summary>
		/// 获取 Cookie 的有效 URL 路径。
		/// </summary>
		public virtual string CookiePath
		{
			get { return _CookiePath; }
		}

		/// <summary>
		/// Cookie 的名称。
		/// </summary>
		public virtual string IdentityName
		{
			get { return _IdentityName; }
		}

		/// <summary>
		/// 获取一个值，该值指示 Cookie 是否只允许通过安全套接字层 (SSL) 连接方式传输。
		/// </summary>
		public virtual bool RequireSSL
		{
			get { return _RequireSSL; }
		}

		/// <summary>
		/// 获取一个 HttpCookieMode 值，该值确定 Cookie 是否无 Cookie。
		/// </summary>
		public virtual HttpCookieMode CookieMode
		{
			get { return _CookieMode; }
		}


		/// <summary>
		/// 初始化值
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			// The ProviderBase call runs first so the provider name is recorded. Each key read
			// below is then removed from config, so only keys this class does not handle remain
			// afterwards.
			base.Initialize(name, config);

			// A null config leaves every setting at the Authentications default it was given when
			// the field was declared.
			if (config != null)
			{
				if (config["SessionSupported"] != null)
				{
					_SessionSupported = Caltenix.Convert.ToBoolean(config["SessionSupported"], Authentications.SessionSupported);
					config.Remove("SessionSupported");
				}

				if (config["CookiesSupported"] != null)
				{
					_CookiesSupported = Caltenix.Convert.ToBoolean(config["CookiesSupported"], Authentications.CookiesSupported);
					config.Remove("CookiesSupported");
				}

				if (config["CookieDomain"] != null)
				{
					_CookieDomain = config["CookieDomain"];
					config.Remove("CookieDomain");
				}

				if (config["CookiePath"] != null)
				{
					_CookiePath = config["CookiePath"];
					config.Remove("CookiePath");
				}

				if (config["IdentityName"] != null)
				{
					_IdentityName = config["IdentityName"];
					config.Remove("IdentityName");
				}

				if (config["RequireSSL"] != null)
				{
					_RequireSSL = Caltenix.Convert.ToBoolean(config["RequireSSL"], Authentications.CookiesSupported);
					config.Remove("RequireSSL");
				}

				if (config["CookieMode"] != null)
				{
					// Enum.Parse is case-sensitive here and throws ArgumentException for a name
					// that is not a HttpCookieMode member, such as a misspelled UseCookies. A bad
					// CookieMode value therefore stops initialization.
					_CookieMode = (HttpCookieMode)Enum.Parse(typeof(HttpCookieMode), config["CookieMode"]);
					config.Remove("CookieMode");
				}
			}

		}



		//设置token
		#region

		/// <summary>
		/// 获取当前票据
		/// </summary>
		public Identity GetIdentity()
		{
			// innerGetIdentity returns null when it finds no ticket. GetIdentity turns that into
			// an unauthenticated Identity, so callers never receive null from it.
			Identity identity = innerGetIdentity();
			if (identity == null)
			{
				identity = GetEmptyIdentity();
			}
			return identity;

		}

		internal Identity GetEmptyIdentity()
		{
			// A new Identity with IsAuthenticated false and every other member left at its
			// default.
			Identity identity = new Identity();
			identity.IsAuthenticated = false;
			return identity;
		}

		/// <summary>
		/// 设置认证标记
		/// </summary>
		protected void setIsAuthenticated(ref Identity identity, bool IsAuthenticated)
		{
			// The protected set helpers are how subclasses such as FormsAuthenticationProvider
			// fill an Identity piece by piece in SignIn, Update and innerGetIdentity.
			identity.IsAuthenticated = IsAuthenticated;
		}

		/// <summary>
		/// 设置用户名
		/// </summary>
		protected void setUserName(ref Identity identity, string UserName)
		{
			identity.UserName = UserName;
		}

		/// <summary>
		/// 设置认证类型
		/// </summary>
		protected void setAuthenticationType(ref Identity identity, string AuthenticationType)
		{
			identity.AuthenticationType = AuthenticationType;
		}

		/// <summary>
		/// 设置是否使用Cookie 传递token
		/// </summary>
		protected void setUseCookie(ref Identity identity, bool UseCookie)
		{
			// The flag is stored on the Identity as CookiesSupported, whatever the parameter is
			// called.
			identity.CookiesSupported = UseCookie;
		}

		/// <summary>
		/// 设置Cookie 域值
		/// </summary>
		protected void setCookieDomain(ref Identity identity, string CookieDomain)
		{
			identity.CookieDomain = CookieDomain;
		}

		/// <summary>
		/// 设置Cookie 路径
		/// </summary>
		protected void setCookiePath(ref Identity identity, string CookiePath)
		{
			identity.CookiePath = CookiePath;
		}

		/// <summary>
		/// 设置过期时间
		/// </summary>
		protected void setExpires(ref Identity identity, DateTime Expires)
		{
			identity.Expires = Expires;
		}

		/// <summary>
		/// 设置超时秒数
		/// </summary>
		protected void setTimeout(ref Identity identity, int Timeout)
		{
			identity.Timeout = Timeout;
		}

		/// <summary>
		/// 设置发放时间
		/// </summary>
		protected void setIssueDate(ref Identity identity, DateTime IssueDate)
		{
			identity.IssueDate = IssueDate;
		}

		#endregion



		//启用Session传递Token
		private bool _SessionSupported = Authentications.SessionSupported;
		//启用Cookie传递Token
		private bool _CookiesSupported = Authentications.CookiesSupported;
		//Cookie 域
		private string _CookieDomain = Authentications.CookieDomain;
		//Cookie 路径
		private string _CookiePath = Authentications.CookiePath;
		//标识名称
		private string _IdentityName = Authentications.IdentityName;
		//是否在 HTTPS 协议请求的情况下传输token
		private bool _RequireSSL = Authentications.RequireSSL;
		//是否启用无Cookie模式
		private HttpCookieMode _CookieMode = Authentications.CookieMode;
	}
}
