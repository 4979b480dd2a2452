/*
 * Builds one application object per reset from ApplicationSetting.config in the runtime config
 * path and from the site's web.config, and exposes the resulting paths, encodings, language, cache
 * and paging settings as read-only properties. It then creates the modules listed in the
 * PismireModules section. Code subscribes to the typed events declared here, and internal Execute
 * methods raise them by looking up the matching delegate in one EventHandlerList keyed by static
 * marker objects. Instance creates the object lazily, and Reset, hooked to the runtime's
 * SystemReset event, makes the next Instance call rebuild it. Succeed and Error end the current
 * request by storing a result in session state and redirecting to a fixed page.
 */
using System;
using System.Web;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Collections;
using System.ComponentModel;
using Pismire.Events;
using Pismire.Exceptions;

namespace Pismire.Components {
	#region PismireApplication
	/// <summary>
  /// Pismire 核心运行时中的应用程序，您可以调用它的属性了解当前程序的相关信息
	/// </summary>
	public sealed class PismireApplication {
    #region 私有字段
    /// <summary>
    /// 全局唯一的应用程序实例
    /// </summary>
    static PismireApplication m_Application = null;

    /// <summary>
    /// Pismire 核心运行时内的应用程序设置
    /// </summary>
    System.Configuration.Configuration m_Configuration;

    /// <summary>
    /// Pismire 核心运行时内的物理路径
    /// </summary>
    string m_PhysicalPath;

    /// <summary>
    /// Pismire 核心运行时内的上传物理路径
    /// </summary>
    static string m_UploadPhysicalPath;

    /// <summary>
    /// Pismire 核心运行时内的请求编码类型
    /// </summary>
    Encoding m_RequestEncoding;

    /// <summary>
    /// Pismire 核心运行时内的响应编码类型
    /// </summary>
    Encoding m_ResponseEncoding;

    /// <summary>
    /// Pismire 核心运行时内的默认语言
    /// </summary>
    string m_DefaultLanguage;

    /// <summary>
    /// Pismire 核心运行时内的缓存名称
    /// </summary>
    string m_CacheName;

    /// <summary>
    /// Pismire 核心运行时内的索引缓存类型
    /// </summary>
    IndexCache m_IndexCache;

    /// <summary>
    /// Pismire 核心运行时内的对象缓存类型
    /// </summary>
    ObjectCache m_ObjectCache;

    /// <summary>
    /// Pismire 核心运行时内的单页模式使用扩展名
    /// </summary>
    string m_ExtensionName;

    /// <summary>
    /// Pismire 核心运行时内的域名标识名称
    /// </summary>
    string m_DomainID;

    /// <summary>
    /// Pismire 核心运行时内的统一存储间隔计数基数
    /// </summary>
    short m_CountSave;

    /// <summary>
    /// Pismire 核心运行时内的后台列表的页大小
    /// </summary>
    private int _AdminDataPageSize;

    /// <summary>
    /// Pismire 核心运行时内的站点设置名称
    /// </summary>
    string m_CurrentSiteSettingsName;
    #endregion

    #region 事件常量
    //PismireRuntime
    static readonly object e_UrlRewrittenPre = new object();
		/// <summary>
		/// Each key is a distinct object used only for its identity in the Events list. An event's
		/// add and remove accessors and its Execute method must all use the same key, or handlers
		/// would be stored under one key and looked up under another.
		/// </summary>
		static readonly object e_UrlRewriteConfigLoaded = new object();
		static readonly object e_UserKnown = new object();
		static readonly object e_UserValidated = new object();
		static readonly object e_UserUpdatePre = new object();
		static readonly object e_UserUpdated = new object();
		static readonly object e_UserRemoved = new object();
		static readonly object e_MemberUpdatePre = new object();
		static readonly object e_MemberUpdated = new object();
		static readonly object e_MemberRemoved = new object();
		static readonly object e_GroupUpdatePre = new object();
		static readonly object e_GroupUpdated = new object();
		static readonly object e_GroupRemoved = new object();
		static readonly object e_RoleUpdatePre = new object();
		static readonly object e_RoleUpdated = new object();
		static readonly object e_RoleRemoved = new object();
		static readonly object e_OnlineSetPre = new object();
		static readonly object e_OnlineSeted = new object();
		static readonly object e_OnlineRemoved = new object();
		static readonly object e_OnlineClear = new object();
    static readonly object e_ContentRenderPre = new object();
    static readonly object e_ContentProcessPre = new object();
    static readonly object e_ContentUpdatePre = new object();
    static readonly object e_ContentUpdated = new object();
    static readonly object e_ContentRemoved = new object();

		#endregion

    /// <summary>
    /// 静态构造函数，系统重置时重置应用程序实例
    /// </summary>
    static PismireApplication() {
      // This runs once per AppDomain, when the type is first used, and the handler stays attached
      // across resets. Every SystemReset therefore drops the cached instance, and the next
      // Instance() call rereads both configuration files and re-creates the modules.
      PismireRuntime.SystemReset += new SystemResetHandler(Reset);
    }

    #region 公共属性
    /// <summary>
    /// 当前程序中的应用程序配置
    /// </summary>
    public System.Configuration.Configuration Configuration {
      get {
        return this.m_Configuration;
      }
    }

    /// <summary>
    /// 当前程序中的应用程序物理路径
    /// </summary>
    public string PhysicalPath {
      get {
        return this.m_PhysicalPath;
      }
    }

    /// <summary>
    /// 当前程序中的应用程序上传物理路径
    /// </summary>
    public string UploadPhysicalPath {
      get {
        // This property reads a static field, so after Reset it keeps the last constructed
        // instance's value until a new instance's constructor overwrites it.
        return m_UploadPhysicalPath;
      }
    }

    /// <summary>
    /// 当前程序中的请求编码
    /// </summary>
    public Encoding RequestEncoding {
      get {
        return this.m_RequestEncoding;
      }
    }

    /// <summary>
    /// 当前程序中的响应编码
    /// </summary>
    public Encoding ResponseEncoding {
      get {
        return this.m_ResponseEncoding;
      }
    }

    /// <summary>
    /// 当前程序中的默认语言
    /// </summary>
    public string DefaultLanguage {
      get {
        return this.m_DefaultLanguage;
      }
    }

    /// <summary>
    /// 当前程序中的 Cache 名称
    /// </summary>
    public string CacheName {
      get {
        return this.m_CacheName;
      }
    }

    /// <summary>
    /// 当前程序中的索引缓存类型
    /// </summary>
    public IndexCache IndexCache {
      get {
        return this.m_IndexCache;
      }
    }
    /// <summary>
    /// 当前索引缓存类型是否 大于等于 指定的检查缓存
    /// </summary>
    /// <param name="checkIndexCache">指定的检查缓存类型</param>
    /// <returns>真/假</returns>
    public bool CheckIndexCache(IndexCache checkIndexCache) {
      // The check compares underlying integer values and is true when the configured index cache
      // level is at least the requested one. For example, a configured value of 2 and a requested
      // value of 1 gives true, while a requested value of 3 gives false.
      if ((int)this.IndexCache >= (int)checkIndexCache) {
        return true;
      } else {
        return false;
      }
      
    }
    /// <summary>
    /// 当前程序中的对象缓存类型
    /// </summary>
    public ObjectCache ObjectCache {
      get {
        return this.m_ObjectCache;
      }
    }
    /// <summary>
    /// 指定的检查缓存类型是否 大于等于 当前对象缓存类型
    /// </summary>
    /// <param name="checkObjectCache">指定的检查缓存类型</param>
    /// <returns>真/假</returns>
    public bool CheckObjectCache(ObjectCache checkObjectCache) {
      // This comparison runs the opposite way to CheckIndexCache: it is true when the requested
      // level's integer value is at least the configured one. For example, a configured value of 1
      // and a requested value of 2 gives true, while a requested value of 0 gives false.
      if ((int)checkObjectCache >= (int)this.ObjectCache) {
        return true;
      } else {
        return false;
      }

    }
    /// <summary>
    /// 当前程序中的单页模式使用扩展名
    /// </summary>
    public string ExtensionName {
      get {
        return this.m_ExtensionName;
      }
    }

    /// <summary>
    /// 当前程序中的域名标识名称 为应用程序全物理路径
    /// </summary>
    public string DomainID {
      get {
        return this.m_DomainID;
      }
    }

    /// <summary>
    /// 当前程序中的统一存储间隔计数基数
    /// </summary>
    public short CountSave {
      get {
        return this.m_CountSave;
      }
    }

    /// <summary>
    /// 当前程序中的后台的列表页大小
    /// </summary>
    public int AdminDataPageSize {
      get {
        return _AdminDataPageSize;
      }
    }


    /// <summary>
    /// 当前程序中的站点设置名称
    /// </summary>
    internal string CurrentSiteSettingsName {
      get {
        return m_CurrentSiteSettingsName;
      }
    }
    #endregion

    #region 事件

		/// <summary>
		/// URL 预重写
		/// </summary>
		public event UrlRewrittenEventHandler UrlRewrittenPre {
			add {
				// AddHandler combines the delegate with any already stored under the key, so
				// several subscribers can share one event and are invoked in the order they were
				// added.
				this.Events.AddHandler(e_UrlRewrittenPre, value);
			}
			remove {
				// Removing a delegate that was never added leaves the stored delegate unchanged
				// and does not throw.
				this.Events.RemoveHandler(e_UrlRewrittenPre, value);
			}
		}

		/// <summary>
		/// 配置文件载入
		/// </summary>
		public event UrlRewriteConfigHandler UrlRewriteConfigLoaded {
			add {
				// Handlers receive the cache key and CacheTack given to
				// ExecuteUrlRewriteConfigLoaded, with ObjectState.Runtime and
				// ApplicationType.Unknown.
				this.Events.AddHandler(e_UrlRewriteConfigLoaded, value);
			}
			remove {
				this.Events.RemoveHandler(e_UrlRewriteConfigLoaded, value);
			}
		}

		/// <summary>
		/// 用户已获知
		/// </summary>
		public event UserEventHandler UserKnown {
			add {
				// This event is raised through the two-argument ExecuteUserEvent overload, so
				// handlers always see ObjectState.None, unlike the update events, which pass on
				// the caller's state.
				this.Events.AddHandler(e_UserKnown, value);
			}
			remove {
				this.Events.RemoveHandler(e_UserKnown, value);
			}
		}
		/// <summary>
		/// 用户已验证
		/// </summary>
		public event UserEventHandler UserValidated {
			add {
				this.Events.AddHandler(e_UserValidated, value);
			}
			remove {
				this.Events.RemoveHandler(e_UserValidated, value);
			}
		}

		/// <summary>
		/// 用户修改前
		/// </summary>
		public event UserEventHandler UserUpdatePre {
			add {
				// Handlers receive whatever ObjectState the caller passes to ExecuteUserUpdatePre,
				// and the application type is always Unknown.
				this.Events.AddHandler(e_UserUpdatePre, value);
			}
			remove {
				this.Events.RemoveHandler(e_UserUpdatePre, value);
			}
		}
		/// <summary>
		/// 用户已修改
		/// </summary>
		public event UserEventHandler UserUpdated {
			add {
				this.Events.AddHandler(e_UserUpdated, value);
			}
			remove {
				this.Events.RemoveHandler(e_UserUpdated, value);
			}
		}
		/// <summary>
		/// 用户已删除
		/// </summary>
		public event UserEventHandler UserRemoved {
			add {
				// Handlers of this event always see ObjectState.Delete, whatever the caller's
				// situation.
				this.Events.AddHandler(e_UserRemoved, value);
			}
			remove {
				this.Events.RemoveHandler(e_UserRemoved, value);
			}
		}

		/// <summary>
		/// 会员修改前
		/// </summary>
		public event MemberEventHandler MemberUpdatePre {
			add {
				this.Events.AddHandler(e_MemberUpdatePre, value);
			}
			remove {
				this.Events.RemoveHandler(e_MemberUpdatePre, value);
			}
		}
		/// <summary>
		/// 会员已修改
		/// </summary>
		public event MemberEventHandler MemberUpdated {
			add {
				this.Events.AddHandler(e_MemberUpdated, value);
			}
			remove {
				this.Events.RemoveHandler(e_MemberUpdated, value);
			}
		}
		/// <summary>
		/// 会员已删除
		/// </summary>
		public event MemberEventHandler MemberRemoved {
			add {
				this.Events.AddHandler(e_MemberRemoved, value);
			}
			remove {
				this.Events.RemoveHandler(e_MemberRemoved, value);
			}
		}

		/// <summary>
		/// 组修改前
		/// </summary>
		public event GroupEventHandler GroupUpdatePre {
			add {
				this.Events.AddHandler(e_GroupUpdatePre, value);
			}
			remove {
				this.Events.RemoveHandler(e_GroupUpdatePre, value);
			}
		}
		/// <summary>
		/// 组已修改
		/// </summary>
		public event GroupEventHandler GroupUpdated {
			add {
				this.Events.AddHandler(e_GroupUpdated, value);
			}
			remove {
				this.Events.RemoveHandler(e_GroupUpdated, value);
			}
		}
		/// <summary>
		/// 组已删除
		/// </summary>
		public event GroupEventHandler GroupRemoved {
			add {
				this.Events.AddHandler(e_GroupRemoved, value);
			}
			remove {
				this.Events.RemoveHandler(e_GroupRemoved, value);
			}
		}
		/// <summary>
		/// 角色修改前
		/// </summary>
		public event RoleEventHandler RoleUpdatePre {
			add {
				this.Events.AddHandler(e_RoleUpdatePre, value);
			}
			remove {
				this.Events.RemoveHandler(e_RoleUpdatePre, value);
			}
		}
		/// <summary>
		/// 角色已修改
		/// </summary>
		public event RoleEventHandler RoleUpdated {
			add {
				this.Events.AddHandler(e_RoleUpdated, value);
			}
			remove {
				this.Events.RemoveHandler(e_RoleUpdated, value);
			}
		}
		/// <summary>
		/// 角色已删除
		/// </summary>
		public event RoleEventHandler RoleRemoved {
			add {
				this.Events.AddHandler(e_RoleRemoved, value);
			}
			remove {
				this.Events.RemoveHandler(e_RoleRemoved, value);
			}
		}

		/// <summary>
		/// 在线设置前
		/// </summary>
		public event OnlineEventHandler OnlineSetPre {
			add {
				this.Events.AddHandler(e_OnlineSetPre, value);
			}
			remove {
				this.Events.RemoveHandler(e_OnlineSetPre, value);
			}
		}
		/// <summary>
		/// 在线设置后
		/// </summary>
		public event OnlineEventHandler OnlineSeted {
			add {
				this.Events.AddHandler(e_OnlineSeted, value);
			}
			remove {
				this.Events.RemoveHandler(e_OnlineSeted, value);
			}
		}
		/// <summary>
		/// 在线删除后
		/// </summary>
		public event OnlineEventHandler OnlineRemoved {
			add {
				this.Events.AddHandler(e_OnlineRemoved, value);
			}
			remove {
				this.Events.RemoveHandler(e_OnlineRemoved, value);
			}
		}
		/// <summary>
		/// 在线清除
		/// </summary>
		public event OnlineEventHandler OnlineClear {
			add {
				// Handlers of this event receive a null Online object with ObjectState.Runtime, so
				// they must not dereference the args' online object.
				this.Events.AddHandler(e_OnlineClear, value);
			}
			remove {
				this.Events.RemoveHandler(e_OnlineClear, value);
			}
		}
    /// <summary>
    /// 内容呈现前
    /// </summary>
    public event PostEventHandler ContentRenderPre {
      add {
        // Only render handlers receive a real PostTarget; the other content events are raised with
        // PostTarget.Unknown.
        this.Events.AddHandler(e_ContentRenderPre, value);
      }
      remove {
        this.Events.RemoveHandler(e_ContentRenderPre, value);
      }
    }
    /// <summary>
    /// 内容处理前
    /// </summary>
    public event PostEventHandler ContentProcessPre {
      add {
        this.Events.AddHandler(e_ContentProcessPre, value);
      }
      remove {
        this.Events.RemoveHandler(e_ContentProcessPre, value);
      }
    }
    /// <summary>
    /// 内容修改前
    /// </summary>
    public event PostEventHandler ContentUpdatePre {
      add {
        this.Events.AddHandler(e_ContentUpdatePre, value);
      }
      remove {
        this.Events.RemoveHandler(e_ContentUpdatePre, value);
      }
    }
    /// <summary>
    /// 内容已修改
    /// </summary>
    public event PostEventHandler ContentUpdated {
      add {
        this.Events.AddHandler(e_ContentUpdated, value);
      }
      remove {
        this.Events.RemoveHandler(e_ContentUpdated, value);
      }
    }
    /// <summary>
    /// 内容已删除
    /// </summary>
    public event PostEventHandler ContentRemoved {
      add {
        this.Events.AddHandler(e_ContentRemoved, value);
      }
      remove {
        this.Events.RemoveHandler(e_ContentRemoved, value);
      }
    }
    #endregion

    #region 内部方法
    /// <summary>
    /// 获取全局唯一应用程序信息
    /// </summary>
    /// <returns>系统程序实例</returns>
    internal static PismireApplication Instance() {
      // The field is set before LoadModules runs, so a module whose Init reaches Instance() gets
      // this same configured object and does not start a second construction. If the constructor
      // throws, the field stays null and the next call tries again.
      if (m_Application == null) {
        m_Application = new PismireApplication();
        m_Application.LoadModules();
      }
      return m_Application;
    }

    /// <summary>
    /// 重置系统程序实例
    /// </summary>
    internal static void Reset() {
      // Only the reference is cleared. The handlers and modules held by the old instance are not
      // carried over: the rebuilt instance starts with an empty event list and runs module Init
      // again.
      m_Application = null;
    }
    #endregion

    //事件列表
    private EventHandlerList Events = new EventHandlerList();
		//模块信息
		private Hashtable m_Modules = new Hashtable();

		#region 私有函数
    /// <summary>
    /// 私有构造函数，以保证初始化时获取全局唯一 PismireApplication 对象
    /// </summary>
    private PismireApplication() {
      //读取配置文件
      ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
      // Settings are read from ApplicationSetting.config in the runtime's config directory, opened
      // through a file map rather than as the web application's own configuration.
      fileMap.ExeConfigFilename = PismireRuntime.ConfigPath + @"\ApplicationSetting.config";
      this.m_Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

      //按配置文件获得物理路径
      if (this.m_Configuration.AppSettings.Settings["PhysicalPath"] != null) {
        this.m_PhysicalPath = this.m_Configuration.AppSettings.Settings["PhysicalPath"].Value;
      } else {
        // Without a PhysicalPath setting, the AppDomain's base directory is used.
        this.m_PhysicalPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
      }
      // Trailing separators are stripped so that later paths can be built by appending one, as for
      // Upload and web.config below. TrimEnd removes every trailing copy of its character, and the
      // order matters for mixed endings: 'C:\Site\/' loses '/' and then '\' to give 'C:\Site',
      // while 'C:\Site/\' keeps its '/' after the backslash pass.
      this.m_PhysicalPath = this.m_PhysicalPath.TrimEnd('/');
      this.m_PhysicalPath = this.m_PhysicalPath.TrimEnd('\\');

      //按配置文件获得上传物理路径
      if (this.m_Configuration.AppSettings.Settings["UploadPhysicalPath"] != null) {
        // A configured upload path is used exactly as given, without the trimming applied to
        // PhysicalPath.
        m_UploadPhysicalPath = this.m_Configuration.AppSettings.Settings["UploadPhysicalPath"].Value;
      } else {
        // For example, a PhysicalPath of 'D:\Web' gives 'D:\Web\Upload'.
        m_UploadPhysicalPath = this.PhysicalPath + @"\Upload";
      }

      //获取网站的编码信息
      XmlDocument xmlDoc = new XmlDocument();
      // With XmlResolver set to null, XmlDocument does not fetch external DTDs or entities while
      // loading web.config.
      xmlDoc.XmlResolver = null;
      // Load sits outside any try block, so a missing or malformed web.config throws out of the
      // constructor and therefore out of Instance().
      xmlDoc.Load(this.PhysicalPath + "/web.config");
      XmlNode globalizationNode = xmlDoc.SelectSingleNode("/configuration/system.web/globalization");
      //获取请求编码
      try {
        // Any failure along this chain falls back to UTF-8. A missing configuration, system.web or
        // globalization element, or a missing requestEncoding attribute, makes the indexer return
        // null and the next member access throw, and an unknown encoding name makes GetEncoding
        // throw.
        this.m_RequestEncoding = System.Text.Encoding.GetEncoding(xmlDoc["configuration"]["system.web"]["globalization"].Attributes["requestEncoding"].Value);
      } catch {
        this.m_RequestEncoding = System.Text.Encoding.UTF8;
      }
      //获取响应编码
      try {
        // The response encoding is resolved independently with the same fallback, so one attribute
        // can be valid while the other falls back to UTF-8.
        this.m_ResponseEncoding = System.Text.Encoding.GetEncoding(xmlDoc["configuration"]["system.web"]["globalization"].Attributes["responseEncoding"].Value);
      } catch {
        this.m_ResponseEncoding = System.Text.Encoding.UTF8;
      }

      //按配置文件获得默认语言
      if (this.m_Configuration.AppSettings.Settings["DefaultLanguage"] != null) {
        this.m_DefaultLanguage = this.m_Configuration.AppSettings.Settings["DefaultLanguage"].Value;
      } else {
        // ResourceManager also falls back to this language's files when the requested language has
        // none.
        this.m_DefaultLanguage = "zh-cn";
      }

      //获取 Cache 名称
      if (this.m_Configuration.AppSettings.Settings["CacheName"] != null) {
        this.m_CacheName = this.m_Configuration.AppSettings.Settings["CacheName"].Value;
      } else {
        // This name prefixes every resource cache key that ResourceManager.GetResource builds.
        this.m_CacheName = "PismireCache";
      }
      //获取索引缓存类型
      if (this.m_Configuration.AppSettings.Settings["IndexCache"] != null) {
        // Enum.Parse here is case-sensitive and accepts a member name or a numeric string. Any
        // other value throws, and nothing catches it, so a bad IndexCache setting stops
        // construction.
        this.m_IndexCache = (IndexCache)Enum.Parse(typeof(IndexCache), this.m_Configuration.AppSettings.Settings["IndexCache"].Value);
      } else {
        this.m_IndexCache = IndexCache.Normal;
      }
      //获取对象缓存类型
      if (this.m_Configuration.AppSettings.Settings["ObjectCache"] != null) {
        // Parsing and failure behave the same as for IndexCache above.
        this.m_ObjectCache = (ObjectCache)Enum.Parse(typeof(ObjectCache), this.m_Configuration.AppSettings.Settings["ObjectCache"].Value);
      } else {
        this.m_ObjectCache = ObjectCache.Normal;
      }

      //获取单页模式使用扩展名
      if (this.m_Configuration.AppSettings.Settings["ExtensionName"] != null) {
        this.m_ExtensionName = this.m_Configuration.AppSettings.Settings["ExtensionName"].Value;
      } else {
        this.m_ExtensionName = ".aspx";
      }

      //获取域名标识名称
      if (this.m_Configuration.AppSettings.Settings["DomainID"] != null) {
        this.m_DomainID = this.m_Configuration.AppSettings.Settings["DomainID"].Value;
      } else {
        // The fallback uses the already trimmed physical path, so the trimming above must run
        // before this line.
        this.m_DomainID = this.PhysicalPath;
      }

      //获取统一存储间隔计数基数
      this.m_CountSave = Caltenix.Convert.ToInt16(this.m_Configuration.AppSettings.Settings["CountSave"]?.Value, 1, short.MaxValue, 10);

      //获取后台的列表页大小
      this._AdminDataPageSize = Caltenix.Convert.ToInt32(this.m_Configuration.AppSettings.Settings["AdminDataPageSize"]?.Value, 1, Int32.MaxValue, 20);

      //获取站点设置名称
      if (this.m_Configuration.AppSettings.Settings["CurrentSiteSettingsName"] != null) {
        this.m_CurrentSiteSettingsName = this.m_Configuration.AppSettings.Settings["CurrentSiteSettingsName"].Value;
      } else {
        // 'default' is used when no site settings name is configured.
        this.m_CurrentSiteSettingsName = "default";
      }

    }
		#endregion

		#region 模块的加载
		/// <summary>
		/// 模块加载
		/// </summary>
		private void LoadModules() {
			// GetSection returns null when the section is not present. That case, like a section
			// without a Modules collection, simply loads no modules.
			PismireModulesSectionHandler modulesConfiguration = (PismireModulesSectionHandler)this.m_Configuration.GetSection("PismireModules");
			if (modulesConfiguration != null && modulesConfiguration.Modules != null) {
				foreach (ProviderSettings moduleConfiguration in modulesConfiguration.Modules) {
					// Type.GetType returns null instead of throwing when the named type cannot be
					// found. A name that is not assembly-qualified is searched only in the calling
					// assembly and mscorlib. Such entries are logged as warnings and skipped.
					Type moduleType = Type.GetType(moduleConfiguration.Type);
					if (moduleType == null) {
						PismireRuntime.WriteLog(LogType.Warn, string.Format(Utils.ResourceManager.GetString("IModuleTypeError"), moduleConfiguration.Name, moduleConfiguration.Type));
					} else {
						// The 'as' cast yields null for a type that does not implement
						// IPismireModule. CreateInstance itself still throws if the type has no
						// public parameterless constructor, and that exception is not caught here.
						IPismireModule module = Activator.CreateInstance(moduleType) as IPismireModule;
						if (module == null) {
							PismireRuntime.WriteLog(LogType.Warn, string.Format(Utils.ResourceManager.GetString("IModuleActivatorError"), moduleConfiguration.Name, moduleConfiguration.Type));
						} else {
							// Init receives this instance, which Instance() has already stored in
							// m_Application. Module names become Hashtable keys, so a second
							// module with the same name makes Add throw, which ends the loop.
							module.Init(this, moduleConfiguration.Parameters);
							this.m_Modules.Add(moduleConfiguration.Name, module);
						}
					}
				}
			}
		}

		#endregion
    #region 公共方法
    /// <summary>
    /// 终止请求并返回成功页
    /// </summary>
    /// <param name="info">本次请求的成功信息</param>
    public void Succeed(SucceedInfo info) {
      // Session is used because the redirect starts a new request, so the info cannot travel in
      // the current context. Unlike in Error, a request without session state makes this line
      // throw.
      HttpContext.Current.Session["rafLastSucceedInfo"] = info;
      // Clearing drops any output already buffered, so only the redirect is sent.
      HttpContext.Current.Response.Clear();
      // Redirect(string) ends the response, so code after a call to Succeed does not normally run.
      HttpContext.Current.Response.Redirect("~/Succeed.aspx");
    }
    /// <summary>
    /// 终止请求并返回页
    /// </summary>
    /// <param name="exception">本次请求的结果错误</param>
    public void Error(PismireException exception) {
      // Storing the exception may fail, for example when the request has no session state. Any
      // such failure is ignored so that the redirect to the error page still happens.
      try {
        HttpContext.Current.Session["rafLastError"] = exception;
      } catch {
        //Nothing
      }
      HttpContext.Current.Response.Clear();
      // As in Succeed, the redirect ends the response.
      HttpContext.Current.Response.Redirect("~/Error.aspx");
    }
    #endregion

    #region 公布事件

    internal void ExecuteUrlRewriteConfigLoaded(string cacheKey, HeyCacher.Components.CacheTack cacheTack) {
			ExecuteUrlRewriteConfigEvent(e_UrlRewriteConfigLoaded, cacheKey, cacheTack);
		}
		internal void ExecuteUrlRewrittenPre(HttpContext httpContext) {
			ExecuteUrlRewrittenEvent(e_UrlRewrittenPre, httpContext);
		}

    private void ExecuteUrlRewriteConfigEvent(Object EventKey, string cacheKey, HeyCacher.Components.CacheTack cacheTack) {
      // The 'as' cast gives null when nothing is subscribed under the key, and then no event is
      // raised.
      UrlRewriteConfigHandler handler = (this.Events[EventKey] as UrlRewriteConfigHandler);
      if (handler != null) {
        // Handlers always see ObjectState.Runtime and ApplicationType.Unknown; the cache key and
        // CacheTack are passed through unchanged.
        handler(this, new UrlRewriteConfigEventArgs(ObjectState.Runtime, ApplicationType.Unknown, cacheKey, cacheTack));
      }
    }
    private void ExecuteUrlRewrittenEvent(Object EventKey, HttpContext httpContext) {
			UrlRewrittenEventHandler handler = (this.Events[EventKey] as UrlRewrittenEventHandler);
			if (handler != null) {
				// The current HttpContext is handed to handlers, so they act on the request before
				// it is rewritten.
				handler(this, new UrlRewrittenEventArgs(ObjectState.Runtime, ApplicationType.Unknown, httpContext));
			}
		}
		#endregion

		#region 公布用户事件
		internal void ExecuteUserKnown(User user) {
			ExecuteUserEvent(e_UserKnown, user);
		}
		internal void ExecuteUserValidated(User user) {
			ExecuteUserEvent(e_UserValidated, user);
		}
		internal void ExecuteUserUpdatePre(User user, ObjectState state) {
			ExecuteUserEvent(e_UserUpdatePre, user, state, ApplicationType.Unknown);
		}
		internal void ExecuteUserUpdated(User user, ObjectState state) {
			ExecuteUserEvent(e_UserUpdated, user, state, ApplicationType.Unknown);
		}
		internal void ExecuteUserRemoved(User user) {
			// Removal always reports ObjectState.Delete.
			ExecuteUserEvent(e_UserRemoved, user, ObjectState.Delete, ApplicationType.Unknown);
		}
		private void ExecuteUserEvent(Object EventKey, User user) {
			// The Known and Validated events use this overload, so they carry ObjectState.None.
			ExecuteUserEvent(EventKey, user, ObjectState.None, ApplicationType.Unknown);
		}
		private void ExecuteUserEvent(Object EventKey, User user, ObjectState state, ApplicationType appType) {
			UserEventHandler handler = (this.Events[EventKey] as UserEventHandler);
			if (handler != null) {
				// All subscribers run synchronously on the calling thread in the order they were
				// added. An exception from one handler stops the remaining handlers and propagates
				// to the caller of the Execute method.
				handler(this, new UserEventArgs(state, appType, user));
			}
		}


		/// <summary>
		/// 更新会员信息
		/// </summary>
		internal void ExecuteMemberUpdatePre(Member member, ObjectState state) {
			ExecuteMemberEvent(e_MemberUpdatePre, member, state, ApplicationType.Unknown);
		}
		internal void ExecuteMemberUpdated(Member member, ObjectState state) {
			ExecuteMemberEvent(e_MemberUpdated, member, state, ApplicationType.Unknown);
		}
		internal void ExecuteMemberRemoved(Member member) {
			// As with users, member removal is always reported as ObjectState.Delete.
			ExecuteMemberEvent(e_MemberRemoved, member, ObjectState.Delete, ApplicationType.Unknown);
		}
		private void ExecuteMemberEvent(Object EventKey, Member member) {
			ExecuteMemberEvent(EventKey, member, ObjectState.None, ApplicationType.Unknown);
		}
		private void ExecuteMemberEvent(Object EventKey, Member member, ObjectState state, ApplicationType appType) {
			MemberEventHandler handler = (this.Events[EventKey] as MemberEventHandler);
			if (handler != null) {
				handler(this, new MemberEventArgs(state, appType, member));
			}
		}

		/// <summary>
		/// 更新组信息
		/// </summary>
		internal void ExecuteGroupUpdatePre(Group group, ObjectState state) {
			ExecuteGroupEvent(e_GroupUpdatePre, group, state, ApplicationType.Unknown);
		}
		internal void ExecuteGroupUpdated(Group group, ObjectState state) {
			ExecuteGroupEvent(e_GroupUpdated, group, state, ApplicationType.Unknown);
		}
		internal void ExecuteGroupRemoved(Group group) {
			// Group removal is always reported as ObjectState.Delete.
			ExecuteGroupEvent(e_GroupRemoved, group, ObjectState.Delete, ApplicationType.Unknown);
		}
		private void ExecuteGroupEvent(Object EventKey, Group group) {
			ExecuteGroupEvent(EventKey, group, ObjectState.None, ApplicationType.Unknown);
		}
		private void ExecuteGroupEvent(Object EventKey, Group group, ObjectState state, ApplicationType appType) {
			GroupEventHandler handler = (this.Events[EventKey] as GroupEventHandler);
			if (handler != null) {
				handler(this, new GroupEventArgs(state, appType, group));
			}
		}

		/// <summary>
		/// 更新角色信息
		/// </summary>
		internal void ExecuteRoleUpdatePre(Role role, ObjectState state) {
			ExecuteRoleEvent(e_RoleUpdatePre, role, state, ApplicationType.Unknown);
		}
		internal void ExecuteRoleUpdated(Role role, ObjectState state) {
			ExecuteRoleEvent(e_RoleUpdated, role, state, ApplicationType.Unknown);
		}
		internal void ExecuteRoleRemoved(Role role) {
			// Role removal is always reported as ObjectState.Delete.
			ExecuteRoleEvent(e_RoleRemoved, role, ObjectState.Delete, ApplicationType.Unknown);
		}
		private void ExecuteRoleEvent(Object EventKey, Role role) {
			ExecuteRoleEvent(EventKey, role, ObjectState.None, ApplicationType.Unknown);
		}
		private void ExecuteRoleEvent(Object EventKey, Role role, ObjectState state, ApplicationType appType) {
			RoleEventHandler handler = (this.Events[EventKey] as RoleEventHandler);
			if (handler != null) {
				handler(this, new RoleEventArgs(state, appType, role));
			}
		}

		/// <summary>
		/// 更新在线信息
		/// </summary>
		internal void ExecuteOnlineSetPre(Online online, ObjectState state) {
			ExecuteOnlineEvent(e_OnlineSetPre, online, state, ApplicationType.Unknown);
		}
		internal void ExecuteOnlineSeted(Online online, ObjectState state) {
			ExecuteOnlineEvent(e_OnlineSeted, online, state, ApplicationType.Unknown);
		}
		internal void ExecuteOnlineRemoved(Online online) {
			ExecuteOnlineEvent(e_OnlineRemoved, online, ObjectState.Delete, ApplicationType.Unknown);
		}
		internal void ExecuteOnlineClear() {
			OnlineEventHandler handler = (this.Events[e_OnlineClear] as OnlineEventHandler);
			if (handler != null) {
				// A clear affects no single record, so the Online argument is null here.
				handler(this, new OnlineEventArgs(ObjectState.Runtime, ApplicationType.Unknown, null));
			}
		}
		private void ExecuteOnlineEvent(Object EventKey, Online online) {
			ExecuteOnlineEvent(EventKey, online, ObjectState.None, ApplicationType.Unknown);
		}
		private void ExecuteOnlineEvent(Object EventKey, Online online, ObjectState state, ApplicationType appType) {
			OnlineEventHandler handler = (this.Events[EventKey] as OnlineEventHandler);
			if (handler != null) {
				handler(this, new OnlineEventArgs(state, appType, online));
			}
		}
		#endregion

    #region 公布内容事件
    internal void ExecuteContentRenderPre(IContent content, ApplicationType appType, PostTarget target) {
      // Render events always report ObjectState.Runtime and forward the caller's target. The other
      // content events go through the four-argument overload, which supplies PostTarget.Unknown.
      ExecutePostEvent(e_ContentRenderPre, content, ObjectState.Runtime, appType, target);
    }
    internal void ExecuteContentProcessPre(IContent content, ObjectState state, ApplicationType appType) {
      ExecutePostEvent(e_ContentProcessPre, content, state, appType);
    }
    internal void ExecuteContentUpdatePre(IContent content, ObjectState state, ApplicationType appType) {
      ExecutePostEvent(e_ContentUpdatePre, content, state, appType);
    }
    internal void ExecuteContentUpdated(IContent content, ObjectState state, ApplicationType appType) {
      ExecutePostEvent(e_ContentUpdated, content, state, appType);
    }
    internal void ExecuteContentRemoved(IContent content, ApplicationType appType) {
      // Content removal is always reported as ObjectState.Delete.
      ExecutePostEvent(e_ContentRemoved, content, ObjectState.Delete, appType);
    }

    private void ExecutePostEvent(Object EventKey, IContent content, ObjectState state, ApplicationType appType) {
      ExecutePostEvent(EventKey, content, state, appType, PostTarget.Unknown);
    }
    private void ExecutePostEvent(Object EventKey, IContent content, ObjectState state, ApplicationType appType, PostTarget target) {
      PostEventHandler handler = (this.Events[EventKey] as PostEventHandler);
      if (handler != null) {
        // As with the other events, an exception thrown by a handler reaches the Execute caller
        // and skips the remaining handlers.
        handler(this, new PostEventArgs(state, appType, target, content));
      }
    }
    #endregion
  }
  #endregion
}
