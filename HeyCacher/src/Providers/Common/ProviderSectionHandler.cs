/*
 * Maps a configuration section that holds a collection of provider entries, the name of the
 * default provider and a default encoding name, which is turned into an Encoding each time it is
 * read.
 */
namespace HeyCacher.Providers.Common {
    using System;
    using System.Configuration;
    using System.Text;

    [Serializable]
    public class ProviderSectionHandler : ConfigurationSection {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        [ConfigurationProperty("defaultProvider")]
        public String DefaultProvider {
            get { return (string)base["defaultProvider"]; }
            set { base["defaultProvider"] = value; }
        }

        [ConfigurationProperty("defaultEncoding")]
        public  String defaultEncodingName {
            get { return (string)base["defaultEncoding"]; }
            set { base["defaultEncoding"] = value; }
        }

        /// <summary>
        /// Any failure in GetEncoding falls back to UTF-8 instead of throwing, including a missing
        /// attribute that leaves the name null and an unknown name.
        /// </summary>
        public Encoding defaultEncoding {
            get {
                try {
                    return Encoding.GetEncoding(defaultEncodingName);
                }
                catch {
                    return Encoding.UTF8;
                }
            }
        }
    }
}
