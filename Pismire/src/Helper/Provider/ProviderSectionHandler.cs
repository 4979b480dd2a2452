using System;
using System.Configuration;

using Pismire.Exceptions;
using Caltenix.Text;

namespace Pismire.Helper.Provider
{
    /// <summary>
    /// Provider Section
    /// </summary>
    [Serializable]
    public class ProviderSectionHandler : ConfigurationSection
    {
        /// <summary>
        /// Gets a collection of ProviderSettings objects containing the Provider
        ///    configuration data.
        /// </summary>
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        /// <summary>
        /// Gets or sets a reference to the default Provider.
        /// </summary>
        [ConfigurationProperty("defaultProvider")]
        public string DefaultProvider
        {
            get { return (string)base["defaultProvider"]; }
            set { base["defaultProvider"] = value; }
        }
    }
}
