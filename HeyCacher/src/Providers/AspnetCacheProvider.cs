/*
 * Stores items in the application's ASP.NET cache (HttpRuntime.Cache), which lives for the
 * lifetime of the application domain. Insert turns this component's expirations into the arguments
 * Cache.Insert takes: one absolute time, one sliding span and one file dependency. Priority is
 * matched by enum name. Lookups ignore CacheTack and use the key alone. Flush and the enumerator
 * cover the whole application cache, not only the entries this provider added.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Caching;
using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using CacheItemPriority = System.Web.Caching.CacheItemPriority;
using CacheItemRemovedReason = HeyCacher.Components.CacheItemRemovedReason;
namespace HeyCacher.Providers
{
    public class AspnetCacheProvider : CacheProvider
    {
        Cache cacheManager;
        public AspnetCacheProvider()
        {
            // HttpRuntime.Cache is used rather than HttpContext.Current.Cache, so it is available
            // outside a request as well.
            this.cacheManager = HttpRuntime.Cache;
        }

        public override int Count
        {
            get { return cacheManager.Count; }
        }

        public override bool Contains(string Key,CacheTack cacheTack)
        {
            return !(cacheManager[Key] == null);
        }

        public override CacheItem GetCacheItem(string Key,CacheTack cacheTack)
        {
            return (CacheItem)cacheManager.Get(Key);
        }

        protected override object innerInsert(bool Replace, CacheItem ci,CacheTack cacheTack, out bool inserted)
        {
            inserted = false;
            // Same existing-key rule as the other providers: without Replace the stored value is
            // returned and inserted stays false.
            if (Contains(ci.Key))
            {
                if (Replace)
                {
                    Remove(ci.Key);
                }
                else
                {
                    return GetCacheItem(ci.Key, null).realValue;
                }
            }
            CacheDependency fileDependency = null;
            DateTime absoluteExpiration = Cache.NoAbsoluteExpiration;
            TimeSpan slidingExpiration = Cache.NoSlidingExpiration;

            // The first absolute or sliding entry holds (the caller's come before the policy's), as
            // Cache.Insert takes only one of them. NeverExpired and other types leave the
            // no-expiration defaults.
            for(int i = 0; ci.Expirations != null && i<ci.Expirations.Length; i++)
            {
                if (ci.Expirations[i] == null) continue;

                if (ci.Expirations[i] is HeyCacher.Components.Expirations.AbsoluteTime && absoluteExpiration == Cache.NoAbsoluteExpiration && slidingExpiration == Cache.NoSlidingExpiration)
                {
                    absoluteExpiration = ((HeyCacher.Components.Expirations.AbsoluteTime)ci.Expirations[i]).AbsoluteExpirationTime;
                }
                else if (ci.Expirations[i] is HeyCacher.Components.Expirations.SlidingTime && absoluteExpiration == Cache.NoAbsoluteExpiration && slidingExpiration == Cache.NoSlidingExpiration)
                {
                    slidingExpiration = ((HeyCacher.Components.Expirations.SlidingTime)ci.Expirations[i]).ItemSlidingExpiration;
                }
                else if (ci.Expirations[i] is HeyCacher.Components.Expirations.FileDependency)
                {
                    fileDependency = new CacheDependency(((HeyCacher.Components.Expirations.FileDependency)ci.Expirations[i]).FileName);
                }
                
            }
            CacheItemPriority priority = ConvertPriority(ci.Priority);
            CacheItemRemovedCallback onRemovedCallback = null;


            // no items exists, simply add
            cacheManager.Insert(ci.Key, ci, fileDependency, absoluteExpiration, slidingExpiration, priority, onRemovedCallback);
            inserted = true;
            return ci.realValue;
        }

        /// <summary>
        /// True only when ASP.NET actually removed an entry for the key.
        /// </summary>
        public override bool Remove(string Key,CacheTack cacheTack, CacheItemRemovedReason removalReason)
        {
            if (cacheManager.Remove(Key) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every key in the application cache, including entries added by other code.
        /// </summary>
        public override void Flush()
        {
            IDictionaryEnumerator CacheEnum = cacheManager.GetEnumerator();
            while (CacheEnum.MoveNext())
            {
                HttpRuntime.Cache.Remove(CacheEnum.Key.ToString());
            }
        }

        internal override IDictionaryEnumerator CreateEnumerator()
        {
            return cacheManager.GetEnumerator();
        }


        /// <summary>
        /// Matches by name. A Components priority named, for example, High maps to System.Web High,
        /// and any name System.Web does not have falls back to Normal.
        /// </summary>
        private CacheItemPriority ConvertPriority(Components.CacheItemPriority priority)
        {
            CacheItemPriority basePriority = CacheItemPriority.Normal;
            try
            {
                basePriority = (CacheItemPriority)Enum.Parse(typeof(CacheItemPriority), priority.ToString());
            }
            catch
            { }
            return basePriority;
        }


    }
}
