/*
 * Exposes the modules element of a configuration section as a typed
 * PismireModuleSettingsCollection, read through the ConfigurationSection indexer with the key
 * named in its attribute.
 */
using System.Configuration;

namespace Pismire.Components
{
    /// <summary>
    /// PismireModulesSectionHandler
    /// </summary>
    internal class PismireModulesSectionHandler : ConfigurationSection
    {
        /// <summary>
        /// Modules 
        /// </summary>
        [ConfigurationProperty("modules")]
        public PismireModuleSettingsCollection Modules
        {
            get
            {
                return (PismireModuleSettingsCollection)this["modules"];
            }
        }    
    }
}
