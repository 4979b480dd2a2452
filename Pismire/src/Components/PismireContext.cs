/*
 * Provides the per-request environment: the current URL, scheme, site root, user and a scratch
 * item dictionary. Current returns the instance stored in HttpContext.Items during a web request,
 * creating and storing one on first access. Outside a web request it returns a thread-static
 * instance that must already exist, or it throws. Construction runs Initialize, which derives the
 * scheme, site URL and upload URL from the request and the app settings. The user identity and
 * member are fetched lazily on first read.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using Pismire;
using Pismire.Passport;
using System.Security.Principal;

namespace Pismire.Components {
	public class PismireContext {
		private const string dataKey = "PismireContextStore";
		/// <summary>
		/// Used only outside web requests; each thread has its own slot, so a context stored on one
		/// thread is not seen by another.
		/// </summary>
		[ThreadStatic]
		private static PismireContext currentContext = null;

		#region ============ (static)Properties ============
		/// <summary>
		/// 取当前环境信息
		/// </summary>
		public static PismireContext Current {
			get {
				System.Web.HttpContext httpContext = System.Web.HttpContext.Current;
				if(httpContext != null) {
					// Storing the context in HttpContext.Items ties its lifetime to the request,
					// so every call within one request gets the same instance.
					if(httpContext.Items.Contains(dataKey)) {
						return httpContext.Items[dataKey] as PismireContext;
					} else {
						PismireContext context = new PismireContext(httpContext);
						PismireContext.SaveContextToStore(context);
						return context;
					}
				} else {
					if(currentContext == null) {
						// With no HttpContext and nothing stored on this thread, there is no
						// request to build a context from, so the call fails.
						throw new Exception(Utils.ResourceManager.GetString("CurrentContextIsNull"));
					}
					return currentContext;
				}
			}
		}

		/// <summary>
		/// 创建当前环境信息
		/// </summary>
		/// <param name="httpContext"></param>
		/// <returns></returns>
		public static PismireContext Create(System.Web.HttpContext httpContext) {
			// Always builds a new context and replaces any one already stored for the request,
			// unlike Current, which reuses it.
			PismireContext context = new PismireContext(httpContext);
			PismireContext.SaveContextToStore(context);
			return context;
		}

		/// <summary>
		/// 保存当前环境信息的数据存储
		/// </summary>
		/// <param name="context"></param>
		private static void SaveContextToStore(PismireContext context) {
			if(context.IsWebRequest) {
				context.HttpContext.Items[dataKey] = context;
			} else {
				currentContext = context;
			}
		}

		/// <summary>
		/// Clears only the thread-static context; a context held in HttpContext.Items is left in
		/// place.
		/// </summary>
		public static void Unload() {
			currentContext = null;
		}

		#endregion

		#region ============ Properties ============
		/// <summary>
		/// 是否是Web请求
		/// </summary>
		public bool IsWebRequest {
			get {
				return (this.HttpContext != null);
			}
		}

		/// <summary>
		/// HTTP请求上下文
		/// </summary>
		public System.Web.HttpContext HttpContext {
			get {
				return m_httpContext;
			}
		}

		/// <summary>
		/// 当前环境URL协议
		/// </summary>
		public string UrlScheme {
			get {
				return m_UrlScheme;
			}
		}

		/// <summary>
		/// 当前环境的URL
		/// </summary>
		public System.Uri Url {
			get {
				return m_Url;
			}
		}

		/// <summary>
		/// 当前环境的RawURL
		/// </summary>
		public string RawUrl {
			get {
				return m_RawUrl;
			}
		}

		/// <summary>
		/// 系统的根URL
		/// </summary>
		public string SiteUrl {
			get {
				return m_SiteUrl;
			}
		}

		/// <summary>
		/// 应用程序路径
		/// </summary>
		public string ApplicationPath {
			get {
				return m_ApplicationPath;
			}
		}

		/// <summary>
		/// 当前用户标识
		/// </summary>
		public Identity Identity {
			get {
				if(m_Identity == null) {
					m_Identity = Authentications.GetIdentity();
				}
				return m_Identity;
			}
		}

		/// <summary>
		/// 当前用户
		/// </summary>
		public Member Member {
			get {
				if(m_Member == null) {
					m_Member = Members.GetMember();
				}
				return m_Member;
			}
		}

		/// <summary>
		/// ** 当前用户是否登录
		/// </summary>
		public bool IsAuthenticated {
			get {
				// Reading this loads Member on first use, so it can trigger a member lookup.
				return !Member.User.IsAnonymous;
			}
		}

		/// <summary>
		/// 当前环境开始时间
		/// </summary>
		public DateTime StartTime {
			get {
				return m_StartTime;
			}
		}

		/// <summary>
		/// 数据集合
		/// </summary>
		public IDictionary Items {
			get {
				return m_Items;
			}
		}

		/// <summary>
		/// 获取或设置数据
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object this[string key] {
			get {
				// Items is a HybridDictionary, so reading a missing key returns null rather than
				// throwing.
				return Items[key];
			}
			set {
				Items[key] = value;
			}
		}

		/// <summary>
		/// 应用程序
		/// </summary>
		public PismireApplication Application {
			get {
				// Returned from PismireRuntime, so it is shared by all contexts rather than being
				// per request.
				return PismireRuntime.Application;
			}
		}

		/// <summary>
		/// 当前站点的设置
		/// </summary>
		internal SiteSettings CurrentSiteSettings {
			get {
				return PismireRuntime.CurrentSiteSettings;
			}
		}

		/// <summary>
		/// 是否进行了URL重写
		/// </summary>
		public bool IsRewrited {
			get { return m_IsRewrited; }
			set { m_IsRewrited = value; }
		}

		#endregion

		#region ============ Fields ============
		/// <summary>
		/// 当前用户
		/// </summary>
		private Member m_Member = null;

		/// <summary>
		/// 当前用户标识
		/// </summary>
		private Identity m_Identity = null;

		/// <summary>
		/// 当前环境开始时间
		/// </summary>
		private DateTime m_StartTime = System.DateTime.Now;

		/// <summary>
		/// Items存储
		/// </summary>
		private HybridDictionary m_Items = new HybridDictionary();

		#endregion

		#region ============ Methods ============
		/// <summary>
		/// 初始化当前环境信息对象
		/// </summary>
		/// <param name="httpContext"></param>
		private PismireContext(System.Web.HttpContext httpContext) {
			m_httpContext = httpContext;
			// Url, RawUrl and ApplicationPath are captured once here; later changes to the request
			// are not reflected in this context.
			this.Initialize(httpContext.Request.Url, httpContext.Request.RawUrl, httpContext.Request.ApplicationPath);
		}

		private PismireContext(Uri uri, string applicationPath) {
			this.Initialize(uri, uri.ToString(), applicationPath);
		}

		private void Initialize(Uri url, string rawUrl, string applicationPath) {
			m_Url = url;
			m_RawUrl = rawUrl;
			m_ApplicationPath = applicationPath;

			if(this.Url != null && this.Url.Scheme != null) {
				m_UrlScheme = this.Url.Scheme + "://";
			} else {
				m_UrlScheme = "http://";
			}

			//SiteUrl
			if(PismireRuntime.Application.Configuration.AppSettings.Settings["SiteUrl"] != null) {
				m_SiteUrl = PismireRuntime.Application.Configuration.AppSettings.Settings["SiteUrl"].Value;
			} else {
				m_SiteUrl = this.UrlScheme + this.Url.Authority + this.ApplicationPath;
				m_SiteUrl = m_SiteUrl.TrimEnd('/');
			}

			//设置上传展示域名
			if(PismireRuntime.Application.Configuration.AppSettings.Settings["UploadUrl"] != null) {
				// UploadUrl follows the same pattern: a configured value wins, or else the site
				// root plus "/Upload" is used.
				m_UploadUrl = PismireRuntime.Application.Configuration.AppSettings.Settings["UploadUrl"].Value;
			} else {
				m_UploadUrl = this.SiteUrl + "/Upload";
			}
		}

		#endregion

		/// <summary>
		/// 根URL
		/// </summary>
		private string m_SiteUrl;

		/// <summary>
		/// 应用程序路径
		/// </summary>
		private string m_ApplicationPath;

		private string m_UploadUrl;

		/// <summary>
		/// HTTP请求上下文
		/// </summary>
		private System.Web.HttpContext m_httpContext;

		/// <summary>
		/// 当前环境URL
		/// </summary>
		private Uri m_Url;

		/// <summary>
		/// 当前环境URL
		/// </summary>
		private string m_RawUrl;

		/// <summary>
		/// URL协议
		/// </summary>
		private string m_UrlScheme;

		/// <summary>
		/// 是否进行了URL重写
		/// </summary>
		private bool m_IsRewrited;
	}
}
