/*
 * A static facade that routes cache operations to named cache providers chosen through named
 * policies, and removes dependent entries when a key changes. The static constructor configures
 * log4net, opens a separate HeyCacher.config, and subscribes RemoveDependenceCache to
 * Events.CacheRefresh. Every public entry point calls initialize() first. initialize builds the
 * provider collection and the policy list once, under a lock. Calls then resolve a policy to a
 * provider, or loop over each policy in a CacheTack's PolicyNames. When realSet or realRemove
 * succeeds, it raises a refresh event, and the handler removes every key registered against the
 * changed key in the shared dependence table.
 */
using System;
using System.Web;
using System.Text;
using System.Configuration;
using System.Configuration.Provider;
using System.Collections;
using System.Collections.Generic;
using HeyCacher.Providers;
using HeyCacher.Providers.Common;
using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using log4net;

namespace HeyCacher
{
    /// <summary>
    /// The indexers are the only instance members, and they forward to the static methods, so every
    /// instance shares the same providers, policies, dependence table and alias table.
    /// </summary>
    public class Caches
    {
        /// <summary>
        /// Assigned only after log4net has been configured from file, so this logger picks up that
        /// configuration.
        /// </summary>
        internal static readonly ILog log;
        /// <summary>
        /// Opened from HeyCacher.config under the resolved base path, not from the application's
        /// own config file; initialize reads the HeyCacheProvider and HeyCachePolicy sections from
        /// it.
        /// </summary>
        internal static System.Configuration.Configuration config;
        /// <summary>
        /// Runs once before any static member is used. The order matters: log4net must be
        /// configured before the logger is fetched, and the mapped config must be opened before
        /// initialize can read sections from it.
        /// </summary>
        static Caches()
        {
            string appBasePath;
            if (ConfigurationManager.AppSettings["HeyCacherConfigPath"] != null)
            {
                appBasePath = ConfigurationManager.AppSettings["HeyCacherConfigPath"];
                // Every occurrence of "~/" becomes the application base followed by a backslash,
                // so a setting of "~/conf" with base "C:\app" resolves to "C:\app\conf".
                appBasePath = appBasePath.Replace("~/", AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\");
            }
            else
            {
                appBasePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            }
            // The log4net file must sit directly in the resolved base path; the path is joined
            // with a backslash by string concatenation.
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(appBasePath + "\\log4net.config"));
            log = log4net.LogManager.GetLogger("HeyCacher.Caches");
            System.Configuration.ExeConfigurationFileMap configFileMap = new System.Configuration.ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = System.IO.Path.Combine(appBasePath, "HeyCacher.config");
            config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

            // Wires dependency cleanup before any Set or Remove can run, so each refresh event
            // raised by realSet or realRemove reaches RemoveDependenceCache.
            Events.CacheRefresh += new CacheRefreshHandler(RemoveDependenceCache);
        }
        #region internal finals
        /// <summary>
        /// Builds dependence-table keys as provider name, the literal "[t|w]" separator, then the
        /// cache key; provider "mem" and key "user1" give "mem[t|w]user1". RemoveDependenceCache
        /// splits on the same separator, which is why CheckKeyword rejects keys containing it.
        /// </summary>
        private const string DependenceKeyFormat = "{0}[t|w]{1}";

        #endregion

        #region internal privates
        /// <summary>
        /// Resolved afresh on each access from the default policy's provider name. It is therefore
        /// the default policy's provider, which differs from s_Provider unless that policy names an
        /// empty provider or "default". It relies on initialize having set defaultPolicy.
        /// </summary>
        private static CacheProvider defaultProvider { get { return GetProvider(defaultPolicy.cacheProvider); } }
        #endregion

        #region property
        /// <summary>
        /// The getter reads through the default provider. The setter first removes any existing
        /// entry and then calls Set, so a Remove and then an Update refresh event are raised on
        /// overwrite.
        /// </summary>
        public object this[string Key]
        {
            get { return Get(Key); }
            set
            {
                initialize();
                // Uses the provider's one-argument Contains, so no CacheTack takes part in the
                // existence check.
                if (defaultProvider.Contains(Key))
                {
                    // Removing through realRemove raises a Remove refresh event, which clears this
                    // key's dependents before the new value is written.
                    realRemove(defaultProvider, Key, null);
                }
                // The static Set applies the default policy's priority and expirations and rejects
                // reserved keywords in the key.
                Set(Key, value);
            }
        }

        /// <summary>
        /// The getter may search several policies' providers through the tack. The setter checks
        /// and removes only in the default provider, and then Set(Key, value, cacheTack) may write
        /// to every provider named by the tack's policies.
        /// </summary>
        public object this[string Key, CacheTack cacheTack]
        {
            get { return Get(Key, cacheTack); }
            set
            {
                initialize();
                if (defaultProvider.Contains(Key, cacheTack))
                {
                    realRemove(defaultProvider, Key, cacheTack);
                }
                Set(Key, value, cacheTack);
            }
        }

        /// <summary>
        /// The getter passes a null tack to the policy-based Get. The setter removes and writes
        /// only in the named policy's provider, using that policy's priority and expirations.
        /// </summary>
        public object this[string Key, string PolicyName]
        {
            get { return Get(PolicyName, Key, null); }
            set
            {
                initialize();
                PolicySetting policySetting = GetPolicy(PolicyName);
                CacheProvider provider = GetProvider(policySetting.cacheProvider);
                if (provider.Contains(Key, null))
                {
                    realRemove(provider, Key, null);
                }
                // Only the policy's expirations are passed, so the merged expiration list is
                // exactly the policy's list.
                realSet(provider, Key, value, null, policySetting.Priority, null, policySetting.Expirations, null);

            }
        }
        /// <summary>
        /// The named policy picks a single provider. The tack is handed to that provider but is not
        /// used to reach other policies.
        /// </summary>
        public object this[string Key, string PolicyName, CacheTack cacheTack]
        {
            get { return Get(PolicyName, Key, cacheTack); }
            set
            {
                initialize();
                PolicySetting policySetting = GetPolicy(PolicyName);
                CacheProvider provider = GetProvider(policySetting.cacheProvider);
                if (provider.Contains(Key, cacheTack))
                {
                    realRemove(provider, Key, cacheTack);
                }
                realSet(provider, Key, value, cacheTack, policySetting.Priority, null, policySetting.Expirations, null);

            }
        }
        #endregion

        #region initialize
        /// <summary>
        /// Becomes true only after a fully successful initialization, which the code inside and
        /// outside the lock relies on.
        /// </summary>
        private static bool s_Initialized = false;
        private static object s_lock = new object();
        /// <summary>
        /// Holds the first initialization failure so that later calls rethrow it without reading
        /// the configuration again.
        /// </summary>
        private static Exception s_InitializeException = null;
        /// <summary>
        /// The provider named by the section's DefaultProvider; GetProvider returns it for empty or
        /// "default" provider names.
        /// </summary>
        private static CacheProvider s_Provider = null;
        /// <summary>
        /// Made read-only once setup finishes, so providers cannot be added after initialization.
        /// </summary>
        private static GenericProviderCollection<CacheProvider> s_Providers = null;

        /// <summary>
        /// caches的初始化方法
        /// </summary>
        private static void initialize()
        {
            // This is double-checked locking. The unlocked test is the fast path, and the test
            // inside the lock stops a second thread from repeating the setup.
            if (!s_Initialized)
            {
                // Logs on every call made while not initialized, including calls that go on to
                // rethrow a stored failure.
                log.Info("初始化caches.cs");
                // Nothing in this class clears a recorded failure, so once setup fails every later
                // call throws the same exception object.
                if (s_InitializeException != null)
                    throw s_InitializeException;
                lock (s_lock)
                {
                    if (s_Initialized) return;
                    try
                    {
                        // Runs inside the try, so any failure while reading or casting the section
                        // is logged, recorded and rethrown.
                        ProviderSectionHandler section = (ProviderSectionHandler)config.GetSection("HeyCacheProvider");
                        // Requires a default provider name and at least one provider entry;
                        // otherwise setup fails with ProviderException.
                        if (section.DefaultProvider == null || section.Providers == null || section.Providers.Count < 1)
                        {
                            throw new ProviderException("CacheProvider配置有误,请检查!");
                        }

                        s_Providers = new GenericProviderCollection<CacheProvider>();
                        // System.Web's ProvidersHelper creates and initializes each configured
                        // provider and checks that it is a CacheProvider before it is added.
                        ProvidersHelper.InstantiateProviders(section.Providers, s_Providers, typeof(CacheProvider));
                        foreach (CacheProvider provider in s_Providers)
                        {
                            // When the section sets a defaultEncoding, it overrides the Encoding
                            // of every provider.
                            if (section.defaultEncoding != null)
                                provider.Encoding = section.defaultEncoding;
                        }
                        // The name lookup yields null for an unknown name, which the next check
                        // turns into a configuration error.
                        s_Provider = s_Providers[section.DefaultProvider];
                        if (s_Provider == null)
                        {
                            throw new ConfigurationErrorsException("默认提供源不存在或者配置错误");
                        }
                        s_Providers.SetReadOnly();

                        PolicySectionHandler policySection = (PolicySectionHandler)config.GetSection("HeyCachePolicy");
                        // The configured DefaultPolicy wins; otherwise the first policy is used.
                        // If there are no policies, defaultPolicy stays null.
                        s_Policies = policySection.PolicySettings;
                        if (s_Policies[policySection.DefaultPolicy] != null)
                        {
                            defaultPolicy = s_Policies[policySection.DefaultPolicy];
                        }
                        else if (s_Policies.Count > 0)
                        {
                            defaultPolicy = s_Policies[0];
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Fatal("HeyCacher.Caches初始化的时候发生错误", ex);
                        s_InitializeException = ex;

                        // A bare throw keeps the original stack trace; s_Initialized stays false
                        // and the exception is kept for later calls.
                        throw;
                    }

                    // Set only after every step above has succeeded, still inside the lock, so a
                    // thread that waited on the lock returns at the inner check.
                    s_Initialized = true;
                }
            }
        }
        #endregion

        #region  policy setting && provider
        /// <summary>
        /// 策略的集合
        /// </summary>
        private static PolicySettingsCollection s_Policies;

        /// <summary>
        /// Returned by GetPolicy for empty or "default" names; chosen during initialize.
        /// </summary>
        private static PolicySetting defaultPolicy;

        /// <summary>
        /// Maps null, empty or "default" to defaultPolicy; any other name must exist in s_Policies.
        /// An unknown name is logged and thrown, so the callers' later pc != null checks only
        /// matter when defaultPolicy itself is null.
        /// </summary>
        private static PolicySetting GetPolicy(string PolicyName)
        {
            if (string.IsNullOrEmpty(PolicyName) || PolicyName == "default")
                return defaultPolicy;
            PolicySetting policySetting = null;
            if (s_Policies[PolicyName] != null)
            {
                policySetting = s_Policies[PolicyName];

            }
            else
            {
                string msg = "指定的策略: \"" + PolicyName + "\" 无效";
                log.Error(msg);
                throw new Exception(msg);
            }

            return policySetting;
        }

        /// <summary>
        /// Rejects names containing the reserved markers, then maps empty or "default" to
        /// s_Provider; any other name must be a configured provider or an exception is thrown. The
        /// second condition repeats the first, so in effect only the lookup decides it.
        /// </summary>
        private static CacheProvider GetProvider(string ProviderName)
        {
            if (!CheckKeyword(ProviderName))
            {
                throw new Exception("供应程序的名字中包含了以下系统关键字之一:|*");
            }

            CacheProvider provider = null;
            if (string.IsNullOrEmpty(ProviderName) || ProviderName == "default")
                return s_Provider;
            if (!string.IsNullOrEmpty(ProviderName) && ProviderName != "default" && s_Providers[ProviderName] != null)
            {
                provider = s_Providers[ProviderName];

            }
            else
            {
                string msg = "策略中所指定的provider: \"" + ProviderName + "\" 无效";
                log.Error(msg);
                throw new Exception(msg);
            }

            return provider;
        }
        #endregion

        #region Count
        public static int Count()
        {
            // Counts the default policy's provider, not all providers.
            initialize();
            return defaultProvider.Count;
        }


        /// <summary>
        /// 取得缓存项的总数量
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <returns></returns>
        public static int Count(string PolicyName)
        {
            // Counts only the provider of the resolved policy; an empty name or "default" means
            // the default policy.
            initialize();
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            return provider.Count;
        }
        #endregion

        #region Contains
        public static bool Contains(string Key)
        {
            initialize();
            // Asks only the default policy's provider; no CacheTack is involved.
            return defaultProvider.Contains(Key);
        }
        /// <summary>
        /// With a valid tack, the policies' providers are checked in list order and the loop stops
        /// at the first hit. For PolicyNames ["a","b"] with the key only in b's provider, a answers
        /// false, b answers true, and the result is true. An unknown policy name throws before the
        /// later names are tried.
        /// </summary>
        public static bool Contains(string Key, CacheTack cacheTack)
        {
            initialize();

            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回
                bool result = false;
                // The initial value is overwritten inside the loop. When PolicyNames is empty, the
                // result is false and the default provider is never asked.
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            if (provider.Contains(Key, cacheTack))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                return result;
            }

            else
            {
                // A null tack, null PolicyNames or an AvailableIn that fails validation sends the
                // check to the default provider with the tack as given.
                return defaultProvider.Contains(Key, cacheTack);
            }
        }


        /// <summary>
        /// Policy name comes first; this overload differs from Contains(Key, CacheTack) only by the
        /// type of its second argument.
        /// </summary>
        public static bool Contains(string PolicyName, string Key)
        {
            initialize();
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            return provider.Contains(Key);
        }

        public static bool Contains(string PolicyName, string Key, CacheTack cacheTack)
        {
            initialize();
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            return provider.Contains(Key, cacheTack);
        }
        #endregion

        #region Get
        public static object Get(string Key)
        {
            initialize();
            // Returns the unwrapped value, or null when the default provider has no item.
            return realGet(defaultProvider, Key, null);

        }
        public static object Get(string Key, CacheTack cacheTack)
        {
            initialize();

            // Same fan-out as Contains: the first policy whose provider yields a non-null value
            // wins, and later policies are not read.
            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回
                object result = null;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            result = realGet(provider, Key, cacheTack);
                            if (result != null)
                                break;
                        }
                    }
                }
                return result;
            }

            // Used when the tack is missing, has no PolicyNames, or fails
            // Helper.ValidateAvailableIn.
            return realGet(defaultProvider, Key, cacheTack);

        }
        /// <summary>
        /// 获取缓存
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static object Get(string PolicyName, string Key, CacheTack cacheTack)
        {
            initialize();
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            // Reads only the resolved policy's provider, passing the tack through.
            return realGet(provider, Key, cacheTack);

        }

        /// <summary>
        /// Unwraps the provider's CacheItem into its realValue and returns null when no item comes
        /// back. The initialize call here takes the fast path once setup has succeeded.
        /// </summary>
        private static object realGet(CacheProvider provider, string Key, CacheTack cacheTack)
        {
            initialize();
            CacheItem cacheItem = provider.GetCacheItem(Key, cacheTack);
            if (cacheItem == null)
                return null;
            return cacheItem.realValue;

        }
        #endregion

        #region GetCacheItem
        public static CacheItem GetCacheItem(string Key)
        {
            initialize();
            // Returns the whole CacheItem instead of its value, with no tack.
            return defaultProvider.GetCacheItem(Key, null);

        }
        /// <summary>
        /// Walks the tack's policies in order and returns the first non-null item. Before stopping,
        /// it re-sets that item into each provider held in listProviders, using the same tack.
        /// </summary>
        public static CacheItem GetCacheItem(string Key, CacheTack cacheTack)
        {
            initialize();
            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回
                CacheItem cacheItem = null;
                CacheProvider provider = defaultProvider;
                List<CacheProvider> listProviders = new List<CacheProvider>();
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            cacheItem = provider.GetCacheItem(Key, cacheTack);
                            if (cacheItem != null)
                            {
                                foreach (CacheProvider item in listProviders)
                                {
                                    item.Set(cacheItem, cacheTack);
                                }
                                break;
                            }

                        }
                        else
                        {
                            listProviders.Add(provider);
                        }
                    }
                }

                return cacheItem;
            }

            // Used when the tack is missing, has no PolicyNames, or fails AvailableIn validation.
            return defaultProvider.GetCacheItem(Key, cacheTack);
        }
        public static CacheItem GetCacheItem(string PolicyName, string Key, CacheTack cacheTack)
        {
            initialize();
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            // Reads only the provider of the resolved policy.
            return provider.GetCacheItem(Key, cacheTack);
        }

        #endregion

        #region add
        /// <summary>
        /// 添加一个指定的缓存项和将它插入到缓存中相关的依赖项、过期和优先级策略
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object Add(string key, object value)
        {
            // Adds to the default policy's provider with that policy's priority and expirations.
            // Unlike the Set path, no refresh event is raised.
            initialize();
            // Keys with the "[t|w]" separator or the "{t*w}" marker are rejected, because
            // dependence-table keys are built from them and split on the separator.
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            return realAdd(defaultProvider, key, value, null, defaultPolicy.Priority, null, defaultPolicy.Expirations, null);

        }
        /// <summary>
        /// 添加一个指定的缓存项和将它插入到缓存中相关的依赖项、过期和优先级策略
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expirations"></param>
        /// <returns></returns>
        public static object Add(string key, object value, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            // The caller's expirations come first and the default policy's second;
            // Helper.CombinationICacheItemExpiration merges them into one list.
            return realAdd(defaultProvider, key, value, null, defaultPolicy.Priority, null, expirations, defaultPolicy.Expirations);

        }
        /// <summary>
        /// 添加一个指定的缓存项，该项将缓存依赖项、过期和优先级策略插入到缓存中指定的相关部门。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cacheTack"></param>
        /// <param name="expirations"></param>
        /// <returns></returns>
        public static object Add(string key, object value, CacheTack cacheTack, params ICacheItemExpiration[] expirations)
        {
            // With a valid tack, the item is added to every provider of the tack's policies, with
            // no early stop. Each add uses that policy's priority and expirations, and the first
            // non-null provider result is returned. For PolicyNames ["a","b"] where a returns null
            // and b returns an object, both adds run and b's object is returned.
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回,且set所有取得成功的provider
                object result = null;
                object subResult = null;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            // Priority and policy expirations come from each listed policy, not
                            // from the default policy.
                            subResult = realAdd(provider, key, value, cacheTack, pc.Priority, null, expirations, pc.Expirations);
                            if (result == null && subResult != null)
                                result = subResult;
                        }
                    }
                }
                return result;
            }
            // Used when no valid tack applies; the caller's expirations are merged with the
            // default policy's.
            return realAdd(defaultProvider, key, value, cacheTack, defaultPolicy.Priority, null, expirations, defaultPolicy.Expirations);
        }

        /// <summary>
        /// 添加一个指定的缓存项，该项将缓存依赖项、过期和优先级策略插入到缓存中指定的相关部门。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cacheTack"></param>
        /// <param name="priority"></param>
        /// <param name="RefreshAction"></param>
        /// <param name="expirations"></param>
        /// <returns></returns>
        public static object Add(string key, object value, CacheTack cacheTack, CacheItemPriority priority, object RefreshAction, params ICacheItemExpiration[] expirations)
        {
            // The caller's priority and RefreshAction replace the policy values, and no policy
            // expirations are merged in either branch; only the caller's expirations reach the
            // provider.
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回,且set所有取得成功的provider
                object result = null;
                object subResult = null;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            // Each provider in the fan-out gets the same priority, RefreshAction
                            // and expirations, because the loop reads no policy values apart from
                            // the provider name.
                            subResult = realAdd(provider, key, value, cacheTack, priority, RefreshAction, expirations, null);
                            if (result == null && subResult != null)
                                result = subResult;
                        }
                    }
                }
                return result;
            }

            return realAdd(defaultProvider, key, value, cacheTack, priority, RefreshAction, expirations, null);
        }


        /// <summary>
        /// 向指定的缓存提供器提供条目添加
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object Add(string PolicyName, string key, object value)
        {
            // Targets only the resolved policy's provider, with its priority and expirations.
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);

            // A null tack is passed, so only the policy's provider receives the entry.
            return realAdd(provider, key, value, null, policySetting.Priority, null, policySetting.Expirations, null);

        }
        /// <summary>
        /// 向指定的缓存提供器提供条目添加
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expirations"></param>
        /// <returns></returns>
        public static object Add(string PolicyName, string key, object value, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);

            // The caller's expirations are merged with the named policy's.
            return realAdd(provider, key, value, null, policySetting.Priority, null, expirations, policySetting.Expirations);
        }


        /// <summary>
        /// 向指定的缓存提供器提供条目添加
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cacheTack"></param>
        /// <param name="expirations"></param>
        /// <returns></returns>
        public static object Add(string PolicyName, string key, object value, CacheTack cacheTack, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            // The tack goes to the single provider of the named policy, with no fan-out across the
            // tack's own policies.
            return realAdd(provider, key, value, cacheTack, policySetting.Priority, null, expirations, policySetting.Expirations);

        }

        /// <summary>
        /// 最底层的 添加
        /// </summary>
        /// <param name="ci"></param>
        /// <returns></returns>
        public static object Add(CacheItem ci)
        {
            // The CacheItem is passed on as it is; no policy priority or expirations are applied.
            initialize();
            if (!CheckKeyword(ci.Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            return realAdd(defaultProvider, ci, null);
        }

        /// <summary>
        /// With a valid tack, the same CacheItem is added to each policy's provider, and the first
        /// non-null result is returned.
        /// </summary>
        public static object Add(CacheItem ci, CacheTack cacheTack)
        {
            initialize();
            if (!CheckKeyword(ci.Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回,且set所有取得成功的provider
                object result = null;
                object subResult = null;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            subResult = realAdd(provider, ci, cacheTack);
                            if (result == null && subResult != null)
                                result = subResult;
                        }
                    }
                }
                return result;
            }

            return realAdd(defaultProvider, ci, cacheTack);

        }

        /// <summary>
        /// Calls provider.Add directly and raises no refresh event, so dependents of the key are
        /// not removed on Add.
        /// </summary>
        private static object realAdd(CacheProvider provider, CacheItem ci, CacheTack cacheTack)
        {
            return provider.Add(ci, cacheTack);
        }
        /// <summary>
        /// Merges the two expiration lists and then calls provider.Add; as with the CacheItem form,
        /// no refresh event is raised.
        /// </summary>
        private static object realAdd(CacheProvider provider, string key, object value, CacheTack cacheTack, CacheItemPriority priority, object RefreshAction, ICacheItemExpiration[] expirations1, ICacheItemExpiration[] expirations2)
        {
            ICacheItemExpiration[] mergedExpirations = Helper.CombinationICacheItemExpiration(expirations1, expirations2);
            return provider.Add(key, value, cacheTack, priority, RefreshAction, mergedExpirations);
        }
        #endregion

        #region set

        /// <summary>
        /// 设置缓存对象数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Set(string key, object value)
        {
            // Writes through realSet, so a successful write raises an Update refresh event that
            // clears this key's dependents.
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            return realSet(defaultProvider, key, value, null, defaultPolicy.Priority, null, defaultPolicy.Expirations, null);

        }
        public static bool Set(string key, object value, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            // The caller's expirations are merged with the default policy's.
            return realSet(defaultProvider, key, value, null, defaultPolicy.Priority, null, expirations, defaultPolicy.Expirations);

        }
        /// <summary>
        /// With a valid tack, the value is written to every policy's provider, and true is returned
        /// if any write succeeded. Each success raises its own event. The first event removes the
        /// host's dependence entry, so the later events find nothing left to cascade.
        /// </summary>
        public static bool Set(string key, object value, CacheTack cacheTack, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回,且set所有取得成功的provider
                bool result = false;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            // Each provider uses its own policy's priority and expirations.
                            if (realSet(provider, key, value, cacheTack, pc.Priority, null, expirations, pc.Expirations))
                            {
                                result = true;
                            }
                        }
                    }
                }
                return result;
            }
            else
            {
                return realSet(defaultProvider, key, value, cacheTack, defaultPolicy.Priority, null, expirations, defaultPolicy.Expirations);
            }

        }
        /// <summary>
        /// Like the tack overload above, but the caller's priority and RefreshAction apply to every
        /// provider and no policy expirations are merged in.
        /// </summary>
        public static bool Set(string key, object value, CacheTack cacheTack, CacheItemPriority priority, object RefreshAction, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回,且set所有取得成功的provider
                bool result = false;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            if (realSet(provider, key, value, cacheTack, priority, RefreshAction, expirations, null))
                            {
                                result = true;
                            }
                        }
                    }
                }
                return result;
            }
            else
            {
                return realSet(defaultProvider, key, value, cacheTack, priority, RefreshAction, expirations, null);
            }

        }


        /// <summary>
        /// 向指定的缓存提供器设置条目
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Set(string PolicyName, string key, object value)
        {
            // Writes only to the named policy's provider, with its priority and expirations.
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);

            return realSet(provider, key, value, null, policySetting.Priority, null, policySetting.Expirations, null);

        }
        /// <summary>
        /// 向指定的缓存提供器设置条目
        /// </summary>
        /// <param name="PolicyName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expirations"></param>
        /// <returns></returns>
        public static bool Set(string PolicyName, string key, object value, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);


            // The caller's expirations are merged with the named policy's.
            return realSet(provider, key, value, null, policySetting.Priority, null, expirations, policySetting.Expirations);

        }
        public static bool Set(string PolicyName, string key, object value, CacheTack cacheTack, params ICacheItemExpiration[] expirations)
        {
            initialize();
            if (!CheckKeyword(key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);


            // The tack is passed to the single resolved provider.
            return realSet(provider, key, value, cacheTack, policySetting.Priority, null, expirations, policySetting.Expirations);

        }

        public static bool Set(CacheItem ci)
        {
            // Writes the CacheItem to the default policy's provider unchanged.
            initialize();
            if (!CheckKeyword(ci.Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            return realSet(defaultProvider, ci, null);
        }
        /// <summary>
        /// With a valid tack, the item is written to each policy's provider, and true is returned
        /// if any write succeeded.
        /// </summary>
        public static bool Set(CacheItem ci, CacheTack cacheTack)
        {
            initialize();
            if (!CheckKeyword(ci.Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }

            if (cacheTack != null && cacheTack.PolicyNames != null && Helper.ValidateAvailableIn(cacheTack.AvailableIn))
            {
                //如果有个多个取决于，只要有一个取得成功就返回,且set所有取得成功的provider
                bool result = false;
                CacheProvider provider = defaultProvider;
                foreach (string policyName in cacheTack.PolicyNames)
                {
                    PolicySetting pc = GetPolicy(policyName);
                    if (pc != null)
                    {
                        provider = GetProvider(pc.cacheProvider);
                        if (provider != null)
                        {
                            if (realSet(provider, ci, cacheTack))
                            {
                                result = true;
                            }
                        }
                    }
                }
                return result;
            }

            else
            {
                return realSet(defaultProvider, ci, cacheTack);
            }
        }
        /// <summary>
        /// The named policy only selects the provider; its priority and expirations are not applied
        /// to the CacheItem.
        /// </summary>
        public static bool Set(string PolicyName, CacheItem ci)
        {
            initialize();
            if (!CheckKeyword(ci.Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);

            return realSet(provider, ci, null);
        }
        public static bool Set(string PolicyName, CacheItem ci, CacheTack cacheTack)
        {
            initialize();
            if (!CheckKeyword(ci.Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);

            return realSet(provider, ci, cacheTack);
        }
        /// <summary>
        /// The event carries the provider's Name and the item's Key, which RemoveDependenceCache
        /// uses to build both lookup keys.
        /// </summary>
        private static bool realSet(CacheProvider provider, CacheItem ci, CacheTack cacheTack)
        {
            bool result = provider.Set(ci, cacheTack);
            // Raised only on success, so a failed write leaves dependents in place.
            if (result)
                Events.OnCacheRefresh(null, new RefreshEventArgs(provider.Name, ci.Key, cacheTack, RefreshType.Update));
            return result;
        }
        private static bool realSet(CacheProvider provider, string key, object value, CacheTack cacheTack, CacheItemPriority priority, object RefreshAction, ICacheItemExpiration[] expirations1, ICacheItemExpiration[] expirations2)
        {
            // The merged list is the first list followed by the second, as built by Helper.
            ICacheItemExpiration[] mergedExpirations = Helper.CombinationICacheItemExpiration(expirations1, expirations2);
            bool result = provider.Set(key, value, cacheTack, priority, RefreshAction, mergedExpirations);
            // The Update event fires once per successful provider write; the sender is null.
            if (result)
                Events.OnCacheRefresh(null, new RefreshEventArgs(provider.Name, key, cacheTack, RefreshType.Update));
            return result;
        }
        #endregion

        #region Remove
        /// <summary>
        /// 从缓存中移除指定值
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static bool Remove(string Key)
        {
            // Removes from the default policy's provider; a successful removal cascades to
            // dependents through the Remove event.
            initialize();
            if (!CheckKeyword(Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            return realRemove(defaultProvider, Key, null);
        }
        /// <summary>
        /// 随对象依存一起移除
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static bool Remove(string Key, CacheTack cacheTack)
        {
            // The tack is handed to the default provider only; this overload does not fan out over
            // the tack's policies.
            initialize();
            if (!CheckKeyword(Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            return realRemove(defaultProvider, Key, cacheTack);

        }


        public static bool Remove(string PolicyName, string Key)
        {
            // Forwards with a null tack.
            return Remove(PolicyName, Key, null);
        }
        public static bool Remove(string PolicyName, string Key, CacheTack cacheTack)
        {
            initialize();
            if (!CheckKeyword(Key))
            {
                throw new Exception("Key中包含了以下系统关键字之一:|*");
            }
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            // Removes from the single provider of the named policy.
            return realRemove(provider, Key, cacheTack);
        }

        /// <summary>
        /// Raises the Remove event only when the provider reports that something was removed, so
        /// removing a missing key does not cascade.
        /// </summary>
        private static bool realRemove(CacheProvider provider, string Key, CacheTack cacheTack)
        {
            bool result = provider.Remove(Key, cacheTack);
            if (result)
                Events.OnCacheRefresh(null, new RefreshEventArgs(provider.Name, Key, cacheTack, RefreshType.Remove));
            return result;

        }

        #endregion

        #region Flush
        /// <summary>
        /// 清空全部
        /// </summary>
        public static void Flush()
        {
            // Flushes only the default policy's provider.
            initialize();
            realFlush(defaultProvider);
        }
        /// <summary>
        /// 清空指定策略中的全部
        /// </summary>
        /// <param name="PolicyName"></param>
        public static void Flush(string PolicyName)
        {
            initialize();
            PolicySetting policySetting = GetPolicy(PolicyName);
            CacheProvider provider = GetProvider(policySetting.cacheProvider);
            // Flushing raises no refresh event and leaves the dependence and alias tables
            // untouched.
            realFlush(provider);

        }

        private static void realFlush(CacheProvider provider)
        {
            provider.Flush();

        }
        #endregion

        #region SetDependency
        /// <summary>
        /// 设定对象的外部条件
        /// </summary>
        /// <param name="dependencyCacheKey"></param>
        /// <param name="hostCacheKey"></param>
        /// <returns></returns>
        public static bool SetDependency(string dependencyCacheKey, string hostCacheKey)
        {
            // The default is false, so the dependency is registered under the "{t*w}" marker for
            // all providers.
            return SetDependency(dependencyCacheKey, hostCacheKey, false);
        }
        /// <summary>
        /// 设定对象的外部条件
        /// </summary>
        /// <param name="dependencyCacheKey"></param>
        /// <param name="hostCacheKey"></param>
        /// <param name="onlySetDefaultProvider"></param>
        /// <returns></returns>
        public static bool SetDependency(string dependencyCacheKey, string hostCacheKey, bool onlySetDefaultProvider)
        {
            // A single name is used for both host and dependency: either s_Provider's name or
            // "{t*w}". With false, SetDependency("child","parent") maps "{t*w}[t|w]parent" to a
            // list holding "{t*w}[t|w]child".
            initialize();
            string[] providerNames = new string[1];
            if (onlySetDefaultProvider)
            {
                // This is the section's default provider, which can differ from the default
                // policy's provider.
                providerNames[0] = s_Provider.Name;
            }
            else
            {
                providerNames[0] = "{t*w}";
            }
            return SetDependency(dependencyCacheKey, providerNames, hostCacheKey, providerNames);
        }

        /// <summary>
        /// For each host provider name, the method fetches or creates the dependent list stored
        /// under the host's composite key, then appends one composite key per dependency provider
        /// name. Repeated calls append duplicate entries. Neither initialize nor CheckKeyword is
        /// called here, and the result is always true.
        /// </summary>
        public static bool SetDependency(string dependencyCacheKey, string[] dependencyCacheProviderNames, string hostCacheKey, string[] hostCacheProviderNames)
        {
            string realCacheKey;
            string realDependencyCacheKey;
            List<string> dependentKeys = null;

            // Locking SyncRoot around the whole loop makes the create-or-append on each List
            // atomic with respect to RemoveDependenceCache, which takes the same lock. The
            // synchronized Hashtable wrapper only guards single table calls.
            lock (CacheDependenceTable.SyncRoot)
            foreach (string hostProviderName in hostCacheProviderNames)
            {
                realCacheKey = string.Format(DependenceKeyFormat, hostProviderName, hostCacheKey);
                if (CacheDependenceTable.ContainsKey(realCacheKey))
                {
                    dependentKeys = (List<string>)CacheDependenceTable[realCacheKey];
                }
                else
                {
                    dependentKeys = new List<string>();
                    CacheDependenceTable.Add(realCacheKey, dependentKeys);
                }

                foreach (string dependencyProviderName in dependencyCacheProviderNames)
                {
                    realDependencyCacheKey = string.Format(DependenceKeyFormat, dependencyProviderName, dependencyCacheKey);
                    dependentKeys.Add(realDependencyCacheKey);
                }
            }



            return true;

        }

        /// <summary>
        /// Handles every refresh event. It clears dependents registered under the event's provider
        /// name and then those registered under "{t*w}". A Set of "parent" in provider "mem" looks
        /// up "mem[t|w]parent" and then "{t*w}[t|w]parent".
        /// </summary>
        internal static void RemoveDependenceCache(object sender, RefreshEventArgs e)
        {
            string realCacheKey;
            realCacheKey = string.Format(DependenceKeyFormat, e.ProviderName, e.CacheKey);
            RemoveDependenceCache(realCacheKey, e.CacheTack);
            realCacheKey = string.Format(DependenceKeyFormat, "{t*w}", e.CacheKey);
            RemoveDependenceCache(realCacheKey, e.CacheTack);

        }

        /// <summary>
        /// Removes every dependent recorded for one host key, then drops the host's entry. Each
        /// realRemove can raise another event that re-enters here on the same thread. Monitor locks
        /// are reentrant, so chains such as parent to child to grandchild are cleared in one call.
        /// </summary>
        private static void RemoveDependenceCache(string realCacheKey, CacheTack cacheTack)
        {
            string[] keyParts;
            CacheProvider provider;
            List<string> dependentKeys = null;
            // An unlocked check skips the lock when there are no dependents, which is the usual
            // case; it is repeated inside the lock because another thread may have removed the
            // entry meanwhile.
            if (CacheDependenceTable.ContainsKey(realCacheKey))
            {
                lock (CacheDependenceTable.SyncRoot)
                {
                    if (!CacheDependenceTable.ContainsKey(realCacheKey)) return;
                    dependentKeys = (List<string>)CacheDependenceTable[realCacheKey];
                    foreach (string val in dependentKeys)
                    {
                        // "mem[t|w]child" splits into "mem" and "child". Entries that do not split
                        // into exactly two parts are skipped.
                        keyParts = val.Split(new string[] { "[t|w]" }, StringSplitOptions.None);
                        if (keyParts.Length == 2)
                        {
                            // The "{t*w}" marker means the dependent key is removed from every
                            // configured provider.
                            if (keyParts[0] == "{t*w}")
                            {
                                foreach (CacheProvider p in s_Providers)
                                {
                                    realRemove(p, keyParts[1], cacheTack);
                                }
                            }
                            else
                            {
                                // An unknown provider name yields null and the entry is skipped.
                                provider = s_Providers[keyParts[0]];
                                if (provider != null)
                                {
                                    realRemove(provider, keyParts[1], cacheTack);
                                }
                            }


                        }
                    }


                    // The dependency is one-shot: after this, later changes to the host do not
                    // remove the dependents again until SetDependency is called again.
                    CacheDependenceTable.Remove(realCacheKey);
                }



            }

        }
        #endregion

        #region alias
        /// <summary>
        /// Returns the host key stored for the alias, or null; it does not touch any provider and
        /// does not call initialize.
        /// </summary>
        public static string GetKeyByAliasName(string aliasName)
        {
            if (AliasNameTable.ContainsKey(aliasName))
                return AliasNameTable[aliasName].ToString();
            return null;
        }

        /// <summary>
        /// Each alias maps to the host key, and an existing alias with the same name is
        /// overwritten. Aliases are never checked against the reserved markers.
        /// </summary>
        public static void SetAliasName(string hostCacheKey, params string[] aliasNames)
        {
            lock (AliasNameTable.SyncRoot)
            {
                foreach (string name in aliasNames)
                {
                    AliasNameTable[name] = hostCacheKey;

                }
            }

        }

        /// <summary>
        /// Maps a host composite key to a List of dependent composite keys. Compound updates lock
        /// SyncRoot, because the synchronized wrapper only covers single operations.
        /// </summary>
        private static Hashtable CacheDependenceTable = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Maps an alias name to a host cache key, stored as an object and read back with ToString.
        /// </summary>
        private static Hashtable AliasNameTable = Hashtable.Synchronized(new Hashtable());


        #endregion

        #region keyword

        /// <summary>
        /// Returns false when the value contains the "[t|w]" separator or the "{t*w}" marker;
        /// "a[t|w]b" fails and "user1" passes. It is applied to keys and to provider names.
        /// </summary>
        private static bool CheckKeyword(string value)
        {
            if (value.IndexOf("[t|w]") > -1 || value.IndexOf("{t*w}") > -1)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
