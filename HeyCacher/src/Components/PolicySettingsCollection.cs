using System;
using System.Configuration;

namespace HeyCacher.Components
{
    /// <summary>
    /// Returns a collection of PolicySetting elements, indexed by name. 
    /// Elements are stored as they are added, but in a case insensitive 
    /// sorted order, based on the Name value.
    /// </summary>
    [ConfigurationCollection(typeof(PolicySetting))]
    public sealed class PolicySettingsCollection : ConfigurationElementCollection
    {
        public PolicySettingsCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
        
        public void Add(PolicySetting policy)
        {
            if (policy != null)
            {
                BaseAdd(policy);
            }
        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new PolicySetting();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PolicySetting)element).Name;
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        /// <summary>
        /// Returns the PolicySetting element at the index specified.
        /// Retrieving the element does not change the sort order.
        /// </summary>
        public PolicySetting this[int index]
        {
            get
            {
                return (PolicySetting)BaseGet(index);
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Returns the PolicySetting indexed by name.
        /// </summary>
        public new PolicySetting this[string key]
        {
            get
            {
                return (PolicySetting)BaseGet(key);
            }
        }

        private static ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }
    }
}
