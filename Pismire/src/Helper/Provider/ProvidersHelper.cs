/*
 * Turns provider configuration entries into initialized provider objects. InstantiateProvider
 * validates and loads one entry's type, creates it through its parameterless constructor, and
 * initializes it with a key-by-key copy of its parameters. InstantiateProviders applies this to
 * each entry and fills a collection.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;

namespace Pismire.Helper.Provider
{
    /// <summary>
    /// 根据配置创建提供者
    /// </summary>
    public class ProvidersHelper
    {
        /// <summary>
        /// 创建并初始化一个提供者(参数为配置的副本)
        /// </summary>
        /// <param name="providerSettings">提供者配置</param>
        /// <param name="providerType">提供者须继承的类型</param>
        /// <returns>提供者</returns>
        public static ProviderBase InstantiateProvider(ProviderSettings providerSettings, Type providerType)
        {
            // Surrounding whitespace is trimmed, so a blank or whitespace-only type is rejected as
            // having no type.
            string typeName = (providerSettings.Type == null) ? null : providerSettings.Type.Trim();
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ConfigurationErrorsException(string.Format("Provider '{0}' has no type", providerSettings.Name));
            }

            // Throws when the type cannot be loaded. The type name is matched ignoring case.
            Type type = Type.GetType(typeName, true, true);
            if (!providerType.IsAssignableFrom(type))
            {
                throw new ConfigurationErrorsException(string.Format("Provider '{0}' must be of type {1}", providerSettings.Name, providerType));
            }

            ProviderBase provider = (ProviderBase)Activator.CreateInstance(type);
            // The copy uses an ordinal comparer, so keys become case-sensitive, unlike in a
            // default NameValueCollection. DataProviderBase, for example, finds its value only
            // under the exact key connectionString.
            NameValueCollection config = new NameValueCollection(providerSettings.Parameters.Count, StringComparer.Ordinal);
            foreach (string key in providerSettings.Parameters)
            {
                config[key] = providerSettings.Parameters[key];
            }
            provider.Initialize(providerSettings.Name, config);
            return provider;
        }

        /// <summary>
        /// 创建配置中的全部提供者并加入集合
        /// </summary>
        /// <param name="configProviders">提供者配置集合</param>
        /// <param name="providers">提供者集合</param>
        /// <param name="providerType">提供者须继承的类型</param>
        public static void InstantiateProviders(ProviderSettingsCollection configProviders, ProviderCollection providers, Type providerType)
        {
            foreach (ProviderSettings providerSettings in configProviders)
            {
                // The first entry that fails throws out of the loop, and providers added before it
                // remain in the collection.
                providers.Add(InstantiateProvider(providerSettings, providerType));
            }
        }
    }
}
