/*
 * Static manager for sign-in, sign-out, identity update and identity lookup across pluggable
 * authentication providers. On first use, Initialize reads the Passport.Authentication
 * configuration section, copies its cookie and session settings, instantiates the providers and
 * picks the default one. Each public operation then targets either a named provider or, depending
 * on the configured mode, the default provider alone or every provider in turn. A system reset
 * clears this state, so the next call reloads the configuration.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Threading;
using System.Web;
using System.Web.Security;
using Pismire.Components;
using Pismire.Utils;
using Pismire.Exceptions;
using Pismire.Helper.Provider;
using Pismire.Passport.Authentication;

namespace Pismire.Passport
{
    /// <summary>
    /// 验证管理器
    /// </summary>
    public class Authentications
    {
        /// <summary>
        /// Runs once, before the class is first used, and hooks Reset to
        /// PismireRuntime.SystemReset.
        /// </summary>
        static Authentications()
        {
            PismireRuntime.SystemReset += new Pismire.Events.SystemResetHandler(Reset);
        }


        /// <summary>
        /// 重设系统
        /// </summary>
        private static void Reset()
        {
            // Clearing both the flag and the saved exception makes the next call rerun Initialize,
            // even after a failed load. The copied settings such as CookieDomain keep their old
            // values until that reload.
            Authentications.s_Initialized = false;
            Authentications.s_InitializeException = null;
            Authentications.m_Providers = null;
            Authentications.m_Provider = null;
        }

        #region 成员数据

        /// <summary>
        /// 初始化是否已完成标志
        /// </summary>
        private static bool s_Initialized = false;

        /// <summary>
        /// 初始化异常信息
        /// </summary>
        private static Exception s_InitializeException = null;

        /// <summary>
        /// 线程安全同步对象
        /// </summary>
        private static object s_lock = new object();

        /// <summary>
        /// 提供验证的提供者列表
        /// </summary>
        private static GenericProviderCollection<AuthenticationProviderBase> m_Providers;

        /// <summary>
        /// 默认使用的验证
        /// </summary>
        private static AuthenticationProviderBase m_Provider;

        #endregion

        #region ConfigContent

        /// <summary>
        /// 工作模式
        /// </summary>
        private static ProviderMode _providerMode;
        /// <summary>
        /// Like the other settings below, this holds its type's default until Initialize has run.
        /// These getters never call Initialize themselves.
        /// </summary>
        public static ProviderMode providerMode
        {
            get { return _providerMode; }
        }

        /// <summary>
        /// 提供者列表
        /// </summary>
        public static GenericProviderCollection<AuthenticationProviderBase> Providers
        {
            // Null before the first initializing call and again after a reset.
            get { return Authentications.m_Providers; }
        }

        /// <summary>
        /// 默认提供者
        /// </summary>
        public static AuthenticationProviderBase Provider
        {
            get { return Authentications.m_Provider; }
        }

        /// <summary>
        /// 是否支持Sessions验证
        /// </summary>
        private static bool _SessionSupported;
        public static bool SessionSupported
        {
            get { return _SessionSupported; }
        }

        /// <summary>
        /// 是否支持Cookies验证
        /// </summary>
        private static bool _CookiesSupported;
        public static bool CookiesSupported
        {
            get { return _CookiesSupported; }
        }

        /// <summary>
        /// Cookie域
        /// </summary>
        private static string _CookieDomain;
        public static string CookieDomain
        {
            get { return _CookieDomain; }
        }

        /// <summary>
        /// Cookie路径
        /// </summary>
        private static string _CookiePath;
        public static string CookiePath
        {
            get { return _CookiePath; }
        }

        /// <summary>
        /// 验证信息的名称
        /// </summary>
        private static string _IdentityName;
        public static string IdentityName
        {
            get { return _IdentityName; }
        }

        /// <summary>
        /// 是否要求为SSL服务(如果是要求安全请求的状态为真)
        /// </summary>
        private static bool _RequireSSL;
        public static bool RequireSSL
        {
            get { return _RequireSSL; }
        }

        /// <summary>
        /// Cookie使用模式
        /// </summary>
        private static HttpCookieMode _CookieMode;
        public static HttpCookieMode CookieMode
        {
            get { return _CookieMode; }
        }

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        private static void Initialize()
        {
            // Fast path; the flag is only set after a fully successful load.
            if (Authentications.s_Initialized)
                return;

            // A failed load is remembered and rethrown on every later call, so a broken
            // configuration is not read again until Reset runs.
            if (Authentications.s_InitializeException != null)
                throw Authentications.s_InitializeException;

            // 锁定线程
            lock (Authentications.s_lock)
            {
                try
                {
                    //初始化配置信息
                    AuthenticationSectionHandler config = (AuthenticationSectionHandler)PismireRuntime.Application.Configuration.GetSection("Passport.Authentication");
                    // A missing default name or an empty provider list is rejected before any
                    // provider is built.
                    if (config.DefaultProvider == null || config.Providers == null || config.Providers.Count < 1)
                    {
                        throw new ProviderException(ResourceManager.GetString("AuthenticationProviderConfigError"));
                    }

                    //配置
                    Authentications._providerMode = config.ProviderMode;
                    Authentications._SessionSupported = config.SessionSupported;
                    Authentications._CookiesSupported = config.CookiesSupported;
                    Authentications._CookieDomain = config.CookieDomain;
                    Authentications._CookiePath = config.CookiePath;
                    Authentications._IdentityName = config.IdentityName;
                    Authentications._RequireSSL = config.RequireSSL;
                    Authentications._CookieMode = config.CookieMode;

                    //初始化提供者
                    Authentications.m_Providers = new GenericProviderCollection<AuthenticationProviderBase>();
                    // Creates each configured provider as an AuthenticationProviderBase and adds
                    // it to the new collection.
                    ProvidersHelper.InstantiateProviders(config.Providers, Authentications.m_Providers, typeof(AuthenticationProviderBase));
                    // The default is looked up by name among the providers just built. A name that
                    // matches none leaves null and is rejected below.
                    Authentications.m_Provider = Authentications.m_Providers[config.DefaultProvider];

                    if (Authentications.m_Provider == null)
                    {
                        throw new ConfigurationErrorsException(ResourceManager.GetString("AuthenticationDefaultProviderConfigError"));
                    }

                    //配置完成锁定
                    Authentications.m_Providers.SetReadOnly();
                }
                catch (Exception e)
                {
                    // Saved for the check at the top of Initialize; throw; then rethrows with the
                    // original stack trace.
                    Authentications.s_InitializeException = e;
                    throw;
                }

                // Reached only when every step above succeeded.
                Authentications.s_Initialized = true;
            }
        }

        /// <summary>
        /// 验证登录
        /// 使用此重载版本前请确保设置对象提供者工作模式！
        /// </summary>
        /// <param name="Name">用户标识</param>
        /// <param name="Password">密码</param>
        /// <param name="Timeout">签入时限</param>
        public static void SignIn(string Name, string Password, int Timeout)
        {
            // 初始化
            Initialize();

            // 判断提供者工作模式
            switch (providerMode)
            {
                // Single mode and any unrecognised mode both go to the default provider only.
                case ProviderMode.Single:
                default:
                    // 单模式
                    Authentications.m_Provider.SignIn(Name, Password, Timeout);
                    break;
                // All mode signs the user in with every provider, not just the default.
                case ProviderMode.All:
                    // 遍历全部提供者
                    Authentications.SignInForAll(Name, Password, Timeout);
                    break;
            }
        }

        /// <summary>
        /// 验证登录
        /// </summary>
        /// <param name="Name">用户标识</param>
        /// <param name="Password">密码</param>
        /// <param name="Timeout">签入时限</param>
        /// <param name="providerName">验证提供者名称</param>
        public static void SignIn(string Name, string Password, int Timeout, string providerName)
        {
            // 初始化
            Initialize();

            // An unknown name throws ArgumentException naming the provider, instead of failing
            // with a null reference.
            if (Authentications.m_Providers[providerName] == null)
            {
                throw new ArgumentException(string.Format(ResourceManager.GetString("AuthenticationProviderIsNull"), providerName), "ProviderName");
            }

            Authentications.m_Providers[providerName].SignIn(Name, Password, Timeout);
        }

        /// <summary>
        /// 遍历全部提供者验证登录
        /// </summary>
        /// <param name="Name">用户标识</param>
        /// <param name="Password">密码</param>
        /// <param name="Timeout">签入时限</param>
        public static void SignInForAll(string Name, string Password, int Timeout)
        {
            // 初始化
            Initialize();

            // Providers are called in collection order. An exception from one ends the loop, so
            // the providers after it are not signed in.
            foreach (AuthenticationProviderBase provider in Authentications.m_Providers)
            {
                provider.SignIn(Name, Password, Timeout);
            }
        }

        /// <summary>
        /// 取消关联验证
        /// 使用此重载版本前请确保设置对象提供者工作模式！
        /// </summary>
        public static void SignOut()
        {
            // 初始化
            Initialize();

            // 判断提供者工作模式
            switch (providerMode)
            {
                // Dispatches on the same mode as SignIn, so a session opened in All mode is closed
                // in every provider.
                case ProviderMode.Single:
                default:
                    // 单模式
                    Authentications.m_Provider.SignOut();
                    break;
                case ProviderMode.All:
                    // 遍历全部提供者
                    Authentications.SignOutForAll();
                    break;
            }
        }

        /// <summary>
        /// 取消关联验证(指定的提供者)
        /// </summary>
        public static void SignOut(string providerName)
        {
            // 初始化
            Initialize();

            // Same unknown-name check as the named SignIn.
            if (Authentications.m_Providers[providerName] == null)
            {
                throw new ArgumentException(string.Format(ResourceManager.GetString("AuthenticationProviderIsNull"), providerName), "ProviderName");
            }

            Authentications.m_Providers[providerName].SignOut();
        }

        /// <summary>
        /// 取消关联验证(全部提供者)
        /// </summary>
        public static void SignOutForAll()
        {
            // 初始化
            Initialize();

            // Every provider's SignOut is called, whether or not it holds a session for this user.
            foreach (AuthenticationProviderBase provider in Authentications.m_Providers)
            {
                provider.SignOut();
            }
        }

        /// <summary>
        /// 更新验证信息
        /// 使用此重载版本前请确保设置对象提供者工作模式！
        /// </summary>
        /// <param name="identity">新的验证信息</param>
        /// <param name="ResetExpires">重设过期时间</param>
        public static void Update(Identity identity, bool ResetExpires)
        {
            // 初始化
            Initialize();

            // 判断提供者工作模式
            switch (providerMode)
            {
                // ResetExpires is passed unchanged to whichever providers the mode selects.
                case ProviderMode.Single:
                default:
                    // 单模式
                    Authentications.m_Provider.Update(identity, ResetExpires);
                    break;
                case ProviderMode.All:
                    // 遍历全部提供者
                    Authentications.UpdateForAll(identity, ResetExpires);
                    break;
            }
        }

        /// <summary>
        /// 更新验证信息(提供者列表的提供者)
        /// </summary>
        /// <param name="identity">新的验证信息</param>
        /// <param name="ResetExpires">重设过期时间</param>
        public static void Update(Identity identity, bool ResetExpires, string providerName)
        {
            // 初始化
            Initialize();

            // Same unknown-name check as the other named overloads.
            if (Authentications.m_Providers[providerName] == null)
            {
                throw new ArgumentException(string.Format(ResourceManager.GetString("AuthenticationProviderIsNull"), providerName), "ProviderName");
            }

            Authentications.m_Providers[providerName].Update(identity, ResetExpires);
        }

        /// <summary>
        /// 更新验证信息(供应商列表中的全部提供者)
        /// </summary>
        /// <param name="identity">新的验证信息</param>
        /// <param name="ResetExpires">重设过期时间</param>
        public static void UpdateForAll(Identity identity, bool ResetExpires)
        {
            // 初始化
            Initialize();

            foreach (AuthenticationProviderBase provider in Authentications.m_Providers)
            {
                // Each provider receives the same Identity object and flag, in collection order.
                provider.Update(identity, ResetExpires);
            }
        }

        /// <summary>
        /// 获取当前验证信息
        /// 使用此重载版本前请确保设置对象提供者工作模式！
        /// </summary>
        public static Identity GetIdentity()
        {
            // 初始化
            Initialize();

            // 判断提供者工作模式
            switch (providerMode)
            {
                // Returns the chosen provider's result directly, so no break is needed.
                case ProviderMode.Single:
                default:
                    // 单模式
                    return Authentications.m_Provider.GetIdentity();
                // In All mode the first provider that reports an authenticated identity wins.
                case ProviderMode.All:
                    // 遍历全部提供者
                    return Authentications.GetIdentityByAll();
            }
        }

        /// <summary>
        /// 获取当前验证信息(获取指定提供者的当前验证信息)
        /// </summary>
        public static Identity GetIdentity(string providerName)
        {
            // 初始化
            Initialize();

            if (Authentications.m_Providers[providerName] == null)
            {
                throw new ArgumentException(string.Format(ResourceManager.GetString("AuthenticationProviderIsNull"), providerName), "ProviderName");
            }

            return Authentications.m_Providers[providerName].GetIdentity();
        }

        /// <summary>
        /// 获取当前验证信息(获取已登录的名称)
        /// </summary>
        public static Identity GetIdentityByAll()
        {
            // 初始化
            Initialize();

            // Stays null if the loop never runs.
            Identity identity = null;

            foreach (AuthenticationProviderBase provider in Authentications.m_Providers)
            {
                // Each provider's result replaces the previous one, so when none is authenticated,
                // the last provider's result is returned, whether that is null or an
                // unauthenticated identity.
                identity = provider.GetIdentity();
                // With providers A, B and C, if A returns null and B returns an authenticated
                // identity, B's identity is returned and C is never asked.
                if (identity != null && identity.IsAuthenticated)
                    break;
            }

            return identity;
        }
    }
}
