/*
 * Defines the abstract password encoding provider, whose Encode and Decode are supplied by
 * subclasses, and a lazily built, read-only static collection of configured instances. Instance
 * calls CreateInstance on first use, which reads the PasswordEncodeProvider configuration section
 * and instantiates every listed provider. A failure is stored and rethrown on later calls. The
 * static constructor hooks PismireRuntime.SystemReset so that Reset clears the collection and the
 * stored error, forcing the next Instance call to rebuild.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Configuration;

using Pismire.Helper.Provider;
using Pismire.Components;
using Pismire.Utils;

namespace Pismire.Providers
{
    /// <summary>
    /// 密码加密提供者基类
    /// </summary>
    public abstract class PasswordEncodeProvider:ProviderBase
    {
        /// <summary>
        /// 加密函数
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public abstract string Encode(string Value);

        /// <summary>
        /// 解密函数
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public abstract string Decode(string Value);        

        #region
        /// <summary>
        /// 是否初始化过？
        /// </summary>
        static bool s_Initialized = false;

        /// <summary>
        /// 如果重置时出错了, 保存初始化时出现的异常
        /// </summary>
        static Exception s_InitializeException = null;

        /// <summary>
        /// CreateInstance时所必须的锁
        /// </summary>
        static object s_lock = new object();

        static GenericProviderCollection<PasswordEncodeProvider> m_Providers;
        #endregion

        #region 静态初始化

        /// <summary>
        /// 静态初始化
        /// </summary>
        static PasswordEncodeProvider()
        {
            PismireRuntime.SystemReset += Reset;
        }

        #endregion

        #region
        /// <summary>
        /// 重置内置的服务提供者
        /// </summary>
        static void Reset()
        {
            s_Initialized = false;
            s_InitializeException = null;
            m_Providers = null;

        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        public virtual void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
        }

        #endregion

        #region CreateInstance

        /// <summary>
        /// 创建 PasswordEncodeProvider 实例
        /// </summary>
        static void CreateInstance()
        {
            if (!s_Initialized)
            {
                // A previous failed build is rethrown as the same exception object, with no retry
                // until Reset runs.
                if (s_InitializeException != null)
                {
                    throw s_InitializeException;
                }

                lock (s_lock)
                {
                    try
                    {
                        ProviderSectionHandler providerConfiguration = (ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("PasswordEncodeProvider");
                        // The section must name a default provider and list at least one provider.
                        // Otherwise a ProviderException with a localized message is thrown and
                        // remembered.
                        if (providerConfiguration.DefaultProvider == null || providerConfiguration.Providers == null || providerConfiguration.Providers.Count < 1)
                        {
                            throw new ProviderException(ResourceManager.GetString("PasswordEncodeProviderConfigError"));
                        }

                        foreach (ProviderSettings item in providerConfiguration.Providers)
                        {
                            // Provider names are lowercased in the configuration before the
                            // providers are created from them.
                            item.Name = item.Name.ToLower();
                        }

                        m_Providers = new GenericProviderCollection<PasswordEncodeProvider>();
                        ProvidersHelper.InstantiateProviders(providerConfiguration.Providers, m_Providers, typeof(PasswordEncodeProvider));
                        // The collection is read-only after building, so later code cannot add or
                        // remove providers.
                        m_Providers.SetReadOnly();
                    }
                    catch (Exception e)
                    {
                        // Stored so that later calls fail fast with the same error; throw; then
                        // rethrows with the original stack.
                        s_InitializeException = e;
                        throw;
                    }

                    s_Initialized = true;
                }
            }
        }

        #endregion

        #region

        /// <summary>
        /// 获取基础服务提供者
        /// </summary>
        /// <param name="providerName">服务提供者名称</param>
        /// <returns></returns>
        public static PasswordEncodeProvider Instance(string providerName)
        {
            // The null check on the collection, not s_Initialized, decides whether to build; Reset
            // clears both.
            if (m_Providers == null)
            {
                CreateInstance();
            }

            return m_Providers[providerName];
        }

        #endregion
    }
}
