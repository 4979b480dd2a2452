/*
 * Builds the table of link-target choices, mapping each HTML target value to its display label.
 * When the application's object-cache level allows it, the built table is kept in the in-process
 * cache, so later calls reuse the same dictionary.
 */
using System.Collections.Generic;
using Pismire.Utils;
using HeyCacher;

namespace Pismire.Components
{
    public class LinkTarget
    {
        /// <summary>
        /// 默认值
        /// </summary>
        public const string DefaultValue = "";

        public static Dictionary<string, string> Get()
        {
            Dictionary<string, string> dictLinkTarget = null;
            // The cache is used only when the application allows caching at the Low level;
            // otherwise a fresh dictionary is built on every call.
            bool useCache = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);
            string cachekey = null;
            if (useCache)
            {
                cachekey = PismireRuntime.Application.CacheName + "_Pismire.Components.LinkTarget";
                dictLinkTarget = Caches.Get(cachekey, CacheTack.Inporc) as Dictionary<string, string>;
            }
            // A cache miss and a disabled cache both end here, so the table is rebuilt whenever
            // nothing was found.
            if (dictLinkTarget == null)
            {
                dictLinkTarget = new Dictionary<string, string>();
                dictLinkTarget.Add("", "无");
                dictLinkTarget.Add("_blank", "新窗口");
                dictLinkTarget.Add("_top", "_top");

                if (useCache)
                {
                    Caches.Set(cachekey, dictLinkTarget, CacheTack.Inporc);
                }

            }
            return dictLinkTarget;
        }
    }
}
