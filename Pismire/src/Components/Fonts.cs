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
            IList<string> c = null;
            bool hasCache = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);
            string cacheKey = null;
            if (hasCache)
            {
                cacheKey = PismireRuntime.Application.CacheName + "_Pismire.Components.Fonts";
                c = (IList<string>)Caches.Get(cacheKey, CacheTack.Inporc);
            }
            if (c == null)
            {
                string file = PismireRuntime.ConfigPath + "\\Fonts.config";
                c = new List<string>();
                XmlDocument xml = new XmlDocument();
                xml.Load(file);
                foreach (XmlNode node in xml.SelectSingleNode("/Fonts").ChildNodes)
                {
                    c.Add(node.Attributes["name"].Value);
                }
                if (hasCache)
                {
                    Caches.Set(cacheKey, c, CacheTack.Inporc);
                }
            }
            return c;
        }
    }
}
