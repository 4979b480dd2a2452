/*
 * Keeps sign-in state with ASP.NET forms authentication: an Identity in the session, an encrypted
 * FormsAuthenticationTicket in a cookie named by IdentityName, or both. SignIn and Update write
 * both. SignOut removes the session entry and overwrites the cookie with an expired one.
 * innerGetIdentity reads the state back, preferring the session copy and caching a decrypted
 * cookie there. Every cookie setting except SessionSupported comes from FormsAuthentication's own
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using Pismire.Components;

namespace Pismire.Passport.Authentication
{
	/// <summary>
	/// 将包装  FormsAuthentication 
	/// </summary>
	public class FormsAuthenticationProvider : AuthenticationProviderBase
	{
		/// <summary>
		/// 是否启用Cookie传递Token
		/// </summary>
		public override bool CookiesSupported
		{
			get { return FormsAuthentication.CookiesSupported; }
		}

		/// <summary>
		/// Cookie 域
		/// </summary>
		public override string CookieDomain
		{
			get { return FormsAuthentication.CookieDomain; }
		}

		/// <summary>
		/// Cookie 路径
		/// </summary>
		public override string CookiePath
		{
			get { return FormsAuthentication.FormsCookiePath; }
		}

		/// <summary>
		/// 标识名称
		/// </summary>
		public override string IdentityName
		{
			get { return FormsAuthentication.FormsCookieName; }
		}

		/// <summary>
		/// 是否在 HTTPS 协议请求的情况下传输token
		/// </summary>
		public override bool RequireSSL
		{
			get { return FormsAuthentication.RequireSSL; }
		}

		/// <summary>
		/// 是否启用无Cookie模式
		/// </summary>
		public override HttpCookieMode CookieMode
		{
			get { return FormsAuthentication.CookieMode; }
		}



		/// <summary>
		/// 登录
		/// </summary>
		/// <param name="UserName">用户名</param>
		/// <param name="Password">密码</param>
		/// <param name="Timeout">超时</param>
		public override void SignIn(string UserName, string Password, int Timeout)
		{
			bool isPersistent = false;
			// Timeout is in seconds. expires is later than now only when Timeout is positive, so
			// Timeout 1800 gives a persistent cookie lasting 30 minutes. A Timeout of 0 or less
			// gives a cookie with no Expires, which the browser keeps only for its session.
			DateTime expires = DateTime.Now.AddSeconds(Timeout);
			if (expires > DateTime.Now)
			{
				isPersistent = true;
			}

			Identity identity = new Identity();
			setAuthenticationType(ref identity, Name);
			setCookieDomain(ref identity, CookieDomain);
			setCookiePath(ref identity, CookiePath);
			setExpires(ref identity, expires);
			setIssueDate(ref identity, DateTime.Now);
			setUserName(ref identity, UserName);
			setTimeout(ref identity, Timeout);
			setIsAuthenticated(ref identity, true);

			//创建Session
			if (SessionSupported)
			{
				HttpContext.Current.Session[IdentityName] = identity;
			}

			//创建Cookie
			if (CookiesSupported)
			{
				//创建票据
				FormsAuthenticationTicket Ticket = new FormsAuthenticationTicket(
						2, UserName, DateTime.Now, expires, isPersistent, String.Empty);

				//加密发放
				string encryptedTicket = FormsAuthentication.Encrypt(Ticket);
				// 创建 cookie.
				HttpCookie authCookie = new HttpCookie(IdentityName, encryptedTicket);

				if (!string.IsNullOrEmpty(CookieDomain))
				{
					authCookie.Domain = CookieDomain;
				}

				// A root path of "/" is not assigned because it is already the HttpCookie default.
				// Update and SignOut assign any non-empty path, including "/".
				if (!string.IsNullOrEmpty(CookiePath) && CookiePath != "/")
				{
					authCookie.Path = CookiePath;
				}

				if (isPersistent)
				{
					authCookie.Expires = expires;
				}
				authCookie.Secure = RequireSSL;
				authCookie.HttpOnly = true;
				HttpContext.Current.Response.Cookies.Add(authCookie);
			}
		}

		/// <summary>
		/// 退出
		/// </summary>
		public override void SignOut()
		{
			//移除session (BeginRequest 时还没有 Session)
			if (SessionSupported && HttpContext.Current.Session != null)
			{
				if (HttpContext.Current.Session[IdentityName] != null)
				{
					HttpContext.Current.Session.Remove(IdentityName);
				}
			}

			//移除Cookie
			if (CookiesSupported)
			{
				// Each removal step swallows its own exceptions, and the outer catch covers
				// building the expiring cookie, so the cookie branch of SignOut never throws.
				try
				{
					try
					{
						HttpContext.Current.Request.Cookies.Remove(IdentityName);

					}
					catch
					{
					}

					try
					{
						HttpContext.Current.Response.Cookies.Remove(IdentityName);
					}
					catch
					{
					}

					HttpCookie cookie = new HttpCookie(IdentityName);
					if (!string.IsNullOrEmpty(CookieDomain))
					{
						cookie.Domain = CookieDomain;
					}
					if (!string.IsNullOrEmpty(CookiePath))
					{
						cookie.Path = CookiePath;
					}
					// A blank cookie with the same name, dated one day back, makes the browser
					// delete its stored ticket. Its domain and path must match the issued cookie
					// for that to happen.
					cookie.Expires = DateTime.Now.AddDays(-1.0);
					HttpContext.Current.Response.Cookies.Add(cookie);
				}
				catch
				{
				}
			}

		}

		/// <summary>
		/// 更新token
		/// </summary>
		public override void Update(Identity identity, bool resetExpires)
		{
			if (resetExpires)
			{
				// With resetExpires, the new expiry is now plus the Identity's Timeout seconds, so
				// a Timeout of 600 pushes Expires ten minutes ahead. Otherwise the stored Expires
				// is reused.
				setExpires(ref identity, DateTime.Now.AddSeconds(identity.Timeout));
			}

			if (SessionSupported && HttpContext.Current.Session[IdentityName] != null)
			{
				HttpContext.Current.Session[IdentityName] = identity;
			}

			//创建Cookie
			if (CookiesSupported)
			{
				bool isPersistent = false;
				if (identity.Expires > DateTime.Now)
				{
					isPersistent = true;
				}
				//创建票据
				System.Web.Security.FormsAuthenticationTicket Ticket = new System.Web.Security.FormsAuthenticationTicket(
						2, identity.UserName, identity.IssueDate, identity.Expires, isPersistent, null);

				//加密发放
				string encryptedTicket = System.Web.Security.FormsAuthentication.Encrypt(Ticket);
				// 创建 cookie.
				System.Web.HttpCookie authCookie = new HttpCookie(IdentityName, encryptedTicket);
				if (!string.IsNullOrEmpty(CookieDomain))
				{
					authCookie.Domain = CookieDomain;
				}

				if (!string.IsNullOrEmpty(CookiePath))
				{
					authCookie.Path = CookiePath;
				}

				if (isPersistent)
				{
					authCookie.Expires = identity.Expires;
				}
				authCookie.Secure = RequireSSL;
				authCookie.HttpOnly = true;

				System.Web.HttpContext.Current.Response.Cookies.Add(authCookie);
			}
		}

		/// <summary>
		/// 获取当前票据
		/// </summary>
		protected override Identity innerGetIdentity()
		{

			Identity identity = null;
			HttpCookie cookie = null;
			if (CookiesSupported)
			{
				// When cookies are in use, a missing or empty cookie means no sign-in even if the
				// session still holds an Identity. The session copy below is consulted only after
				// the cookie is seen.
				cookie = HttpContext.Current.Request.Cookies[IdentityName];
				if (cookie == null || string.IsNullOrEmpty(cookie.Value))
				{
					return null;
				}
			}

			// BeginRequest (PismireHttpModule) and handlers without session state have no Session yet.
			if (SessionSupported && HttpContext.Current.Session != null && HttpContext.Current.Session[IdentityName] != null)
			{
				identity = (Identity)HttpContext.Current.Session[IdentityName];
				if (identity == null)
				{
					HttpContext.Current.Session[IdentityName] = null;
				}
				else
				{
					return identity;
				}
			}


			if (CookiesSupported)
			{
				// 解码票据字符串.
				string ticket = cookie.Value;
				System.Web.Security.FormsAuthenticationTicket FormsTicket = null;
				try
				{
					// A cookie that fails to decrypt (Mono's Decrypt returns null for it rather than
					// throwing) is treated as a bad ticket. SignOut clears
					// both the session entry and the cookie, and the caller gets no identity.
					FormsTicket =
						System.Web.Security.FormsAuthentication.Decrypt(ticket);
				}
				catch
				{
					this.SignOut();
					return null;
				}
				if (FormsTicket == null)
				{
					this.SignOut();
					return null;
				}


				identity = new Identity();
				setAuthenticationType(ref identity, Name);
				setCookieDomain(ref identity, CookieDomain);
				setCookiePath(ref identity, FormsTicket.CookiePath);
				setExpires(ref identity, FormsTicket.Expiration);
				setIssueDate(ref identity, FormsTicket.IssueDate);
				setUserName(ref identity, FormsTicket.Name);
				setTimeout(ref identity, (int)(FormsTicket.Expiration - FormsTicket.IssueDate).TotalSeconds);
				setIsAuthenticated(ref identity, true);


				if (SessionSupported && HttpContext.Current.Session != null)
				{
					// Caching the rebuilt Identity lets the next request take the session early
					// return instead of decrypting again.
					HttpContext.Current.Session[IdentityName] = identity;
				}
				return identity;
			}
			return null;
		}
	}
}
