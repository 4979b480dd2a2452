/*
 * Builds every provider listed in configuration. Each is checked against a required base type,
 * initialized with its name and a copy of its parameters, and added to the given collection.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;

namespace HeyCacher.Providers.Common
{
    /// <summary>
    /// 按配置创建Provider
    /// </summary>
    public static class ProvidersHelper
    {
        /// <summary>
        /// 创建配置中的全部Provider（每个以其参数的副本初始化）并加入集合
        /// </summary>
        public static void InstantiateProviders(ProviderSettingsCollection configProviders, ProviderCollection providers, Type providerType)
        {
            foreach (ProviderSettings settings in configProviders)
            {
                // Throws instead of returning null when the type cannot be loaded. The type name
                // is matched ignoring case.
                Type type = Type.GetType(settings.Type, true, true);
                if (!providerType.IsAssignableFrom(type))
                {
                    throw new ConfigurationErrorsException("Provider \"" + settings.Name + "\" 必须继承自 " + providerType.ToString());
                }
                ProviderBase provider = (ProviderBase)Activator.CreateInstance(type);
                // The copy keeps changes made inside Initialize away from the configuration's own
                // parameters.
                provider.Initialize(settings.Name, new NameValueCollection(settings.Parameters));
                // A failure stops the loop, and providers added before it stay in the collection.
                providers.Add(provider);
            }
        }
    }
}
