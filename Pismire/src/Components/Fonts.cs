/*
 * Loads the list of font names from Fonts.config in the configuration folder, taking the name
 * attribute of each child of the root Fonts element. When the application's cache check for
 * ObjectCache.Low passes, the list is kept in the in-process cache under a key prefixed with the
 * application's cache name.
 */
using System.Collections.Generic;
using System.Xml;
using HeyCacher.Components.Expirations;
using Pismire.Utils;
using HeyCacher;

namespace Pismire.Components
{
    public class Fonts
    {
        public readonly string DefaultValue = "";

        public static IList<string> Get()
        {
            IList<string> fonts = null;
            // When this check fails, no key is built and the file is parsed again on every call.
            bool hasCache = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);
            string cacheKey = null;
            if (hasCache)
            {
                // Prefixing with CacheName keeps the entries apart for different CacheName values.
                cacheKey = PismireRuntime.Application.CacheName + "_Pismire.Components.Fonts";
                fonts = (IList<string>)Caches.Get(cacheKey, CacheTack.Inporc);
            }
            if (fonts == null)
            {
                string file = PismireRuntime.ConfigPath + "\\Fonts.config";
                fonts = new List<string>();
                XmlDocument xml = new XmlDocument();
                xml.Load(file);
                // Children are read in document order, so the list keeps the file's order,
                // duplicates included.
                foreach (XmlNode node in xml.SelectSingleNode("/Fonts").ChildNodes)
                {
                    fonts.Add(node.Attributes["name"].Value);
                }
                if (hasCache)
                {
                    // The same list instance goes into the cache, so every later caller receives
                    // that shared object.
                    Caches.Set(cacheKey, fonts, CacheTack.Inporc);
                }
            }
            return fonts;
        }
    }
}
