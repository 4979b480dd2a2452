/*
 * Reads one named cache policy from configuration. name, cacheProvider and Priority are declared
 * attributes, and every other attribute is taken as an expiration strategy class name with
 * comma-separated parameters. Those strategies are built while the element loads and are collected
 * in ExpirationsCollection. Expirations turns them into an array once and hands each caller its
 * own copy, which ExpirationItem's constructor then initializes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using HeyCacher.Components.Expirations;
using System.Runtime.CompilerServices;

namespace HeyCacher.Components
{
    /// <summary>
    /// 用于缓存过期策略配置
    /// </summary>
    public class PolicySetting : ConfigurationElement
    {
        private readonly ConfigurationProperty _propName;
        private readonly ConfigurationProperty _cacheProvider;
        private readonly ConfigurationProperty _Priority;

        private ICacheItemExpiration[] m_Expirations = null;
        private List<ICacheItemExpiration> m_ExpirationsCollection = new List<ICacheItemExpiration>();

        private ConfigurationPropertyCollection _properties;

        #region 配置属性

        /// <summary>
        /// 策略名称
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public String Name
        {
            get
            {
                return (string)base[_propName];
            }

            set
            {
                base[_propName] = value;
            }
        }

        /// <summary>
        /// 缓存数据提供者名称
        /// </summary>
        [ConfigurationProperty("cacheProvider", IsRequired = false)]
        public string cacheProvider
        {
            get
            {
                return (string)base[_cacheProvider];
            }

            set
            {
                base[_cacheProvider] = value;
            }
        }

        /// <summary>
        /// 缓存释放优先级
        /// </summary>
        [ConfigurationProperty("Priority", IsRequired = false)]
        public CacheItemPriority Priority
        {
            get
            {
                // The Priority attribute is written as a member name, such as "High".
                return (CacheItemPriority)base[_Priority];
            }

            set
            {
                base[_Priority] = value;
            }
        }
        #endregion


        #region 过期策略计算对象

        /// <summary>
        /// 过期策略数组
        /// </summary>
        public ICacheItemExpiration[] Expirations
        {
            get
            {
                // Double-checked locking on this builds the array only once, so strategies added
                // to ExpirationsCollection afterwards are not included.
                if (m_Expirations == null)
                {
                    lock (this)
                    {
                        if (m_Expirations == null)
                        {
                            m_Expirations = new ICacheItemExpiration[ExpirationsCollection.Count];

                            for (int i = 0; i < ExpirationsCollection.Count; i++)
                            {
                                m_Expirations[i] = ExpirationsCollection[i];
                            }
                        }
                    }
                }

                // 每个缓存项各得一份副本，以免一项的滑动过期被另一项续期
                return (ICacheItemExpiration[])Caltenix.Serialization.Deserialize(Caltenix.Serialization.Serialize(m_Expirations, false), false);
            }
        }

        /// <summary>
        /// 过期策略列表
        /// </summary>
        public List<ICacheItemExpiration> ExpirationsCollection
        {
            get
            {
                return this.m_ExpirationsCollection;
            }
        }
        #endregion

        /// <summary>
        /// 构造函数，初始化参数
        /// </summary>
        public PolicySetting()
        {
            _propName = new ConfigurationProperty("name",
                typeof(string),
                null,
                ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);

            // cacheProvider defaults to an empty string rather than null.
            _cacheProvider = new ConfigurationProperty("cacheProvider",
                typeof(string),
                "",
                ConfigurationPropertyOptions.None);

            // Default resolves to Normal, so a policy without Priority gets the value 3.
            _Priority = new ConfigurationProperty("Priority",
                typeof(CacheItemPriority),
                CacheItemPriority.Default,
                ConfigurationPropertyOptions.None);

            _properties = new ConfigurationPropertyCollection();
        }

        /// <summary>
        /// 在加载过程中，解析其他参数
        /// </summary>
        /// <param name="name">过期策略</param>
        /// <param name="value">参数</param>
        /// <returns>成功返回True，否则返回false</returns>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            ConfigurationProperty prop = new ConfigurationProperty(name,
                typeof(string),
                value);

            this._properties.Add(prop);

            // The attribute name picks the class: SlidingTime="00:20:00" loads
            // HeyCacher.Components.Expirations.SlidingTime from the HeyCacher assembly.
            string typeName = "HeyCacher.Components.Expirations." + name + ", HeyCacher";
            // Parameters are split on every comma, which is why ExtendedFormatTime joins them
            // back.
            string[] parameters = value.Split(',');

            Type type = Type.GetType(typeName);

            ICacheItemExpiration expiration;

            try
            {
                // An unknown name leaves type null, so CreateInstance throws, and the exception
                // propagates and fails configuration loading. A class that does not implement
                // ICacheItemExpiration fails at the cast.
                expiration = (ICacheItemExpiration)Activator.CreateInstance(type);
            }
            catch (Exception err)
            {
                throw err;
            }

            // Create receives the split parameters and may throw on values it cannot read.
            expiration.Create(parameters);

            this.m_ExpirationsCollection.Add(expiration);

            // Returning true marks the attribute as handled, so the configuration system does not
            // reject it as unrecognized.
            return true;
        }
    }
}
