/*
 * Configuration section holding a collection of named cache policies under "PolicySettings" and
 * the name of the default policy in the "defaultPolicy" attribute, both read through the base
 * configuration indexer.
 */
using System;
using System.Configuration;
namespace HeyCacher.Components
{
    /// <summary>
    /// 缓存配置节点
    /// </summary>
    [Serializable]
    public class PolicySectionHandler : ConfigurationSection
    {
        /// <summary>
        /// 缓存策略
        /// </summary>
        [ConfigurationProperty("PolicySettings")]
        public PolicySettingsCollection PolicySettings
        {
            get
            {
                return (PolicySettingsCollection)base["PolicySettings"];
            }
        }

        /// <summary>
        /// 缓存策略
        /// </summary>
        [ConfigurationProperty("defaultPolicy")]
        public string DefaultPolicy
        {
            get
            {
                return (string)base["defaultPolicy"];
            }
            set
            {
                base["defaultPolicy"] = value;
            }
        }
    }
}
