using System.Configuration;

namespace Pismire.Components
{
    /// <summary>
    /// Methods and properties for Pismire Message Settings Configuration Section
    /// </summary>
    [ConfigurationCollection(typeof(System.Configuration.ProviderSettings), AddItemName = "add")]
    internal class PismireModuleSettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ProviderSettings();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ProviderSettings)element).Name;
        }

        /// <summary>
        /// Public method that addes collection instance to the Message Settings Configuration Section
        /// </summary>
        /// <param name="element"></param>
        public new void Add(ProviderSettings element)
        {
            BaseAdd(element);
        }

        /// <summary>
        /// Public method that removes collection instance to the Message Settings Configuration Section
        /// </summary>
        /// <param name="key"></param>
        public new void Remove(string key)
        {
            BaseRemove(key);
        }

        /// <summary>
        /// Public method that clears collection instance of the Message Settings Configuration Section
        /// 
        /// </summary>
        public new void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Public method that retreives collection instance from the Message Settings Configuration Section
        /// </summary>
        public new ProviderSettings this[int idx]
        {
            get
            {
                return (ProviderSettings)BaseGet(idx);
            }
        }
    }
}
