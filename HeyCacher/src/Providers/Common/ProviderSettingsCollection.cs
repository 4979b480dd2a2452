/*
 * Typed collection of provider entries, each keyed by its Name, with add, remove-by-key, clear and
 * indexed access.
 */
namespace HeyCacher.Providers.Common {
    using System;
    using System.Configuration;

    [ConfigurationCollection(typeof(ProviderSettings))]
    public class ProviderSettingsCollection : ConfigurationElementCollection {
        protected override ConfigurationElement CreateNewElement() {
            return new ProviderSettings();
        }
        /// <summary>
        /// Name is the key that Remove(String key) matches against.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element) {
            return ((ProviderSettings)element).Name;
        }


        public void Add(ProviderSettings element) {
            BaseAdd(element);
        }
        public void Remove(String key) {
            BaseRemove(key);
        }
        public void Clear() {
            BaseClear();
        }
        public ProviderSettings this[Int32 idx] {
            get { return (ProviderSettings)BaseGet(idx); }
        }
    }
}
