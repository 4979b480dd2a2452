/*
 * Hands caching to the Enterprise Library Caching block's cache manager named by ManagerName (the
 * default one when it is not given). Initialize gets the manager once. The manager then does all
 * storage, lookup, expiration and flushing.
 * Insert converts this component's priority and expiration types into the block's own types before
 * adding. The CacheTack argument is ignored throughout, so items are found by key alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Collections;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using log4net;
using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using CacheItem = HeyCacher.Components.CacheItem;
using CacheItemRemovedReason = HeyCacher.Components.CacheItemRemovedReason;

namespace HeyCacher.Providers
{
    public class EnterpriseLibraryProvider : CacheProvider
    {
        /// <summary>
        /// Read from ManagerName during Initialize.
        /// </summary>
        private string m_ManagerName;

        #region Method

        /// <summary>
        /// Created in Initialize; every other member depends on it, and it stays null when creation
        /// fails.
        /// </summary>
        CacheManager cacheManager;

        /// <summary>
        /// 系统init的时候创建，主要是创建一个缓存管理器
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);

            if (config != null)
            {
                if (config["ManagerName"] != null)
                {
                    m_ManagerName = config["ManagerName"];
                    config.Remove("ManagerName");
                }
            }

            try
            {
                // A failure is logged as fatal and not rethrown, so initialization completes, but
                // later calls find cacheManager null.
                cacheManager = m_ManagerName == null ? CacheFactory.GetCacheManager() : CacheFactory.GetCacheManager(m_ManagerName);
            }
            catch (Exception ex)
            {
                Caches.log.Fatal("建立基于EnterpriseLibrary的缓存管理器的时候发生了致命错误。", ex);
            }
        }

        public override int Count
        {
            get { return cacheManager.Count; }
        }

        public override bool Contains(string Key, CacheTack cacheTack)
        {
            return cacheManager.Contains(Key);
        }

        public override CacheItem GetCacheItem(string Key, CacheTack cacheTack)
        {
            return (CacheItem)cacheManager.GetData(Key);
        }

        /// <summary>
        /// Follows the same existing-key rule as the other providers: without Replace the stored
        /// value is returned unchanged, with Replace the old entry is removed first. The CacheItem
        /// wrapper itself is stored, so GetCacheItem can cast the result straight back. No refresh
        /// action is passed to the block.
        /// </summary>
        protected override object innerInsert(bool Replace, CacheItem ci, CacheTack cacheTack, out bool inserted)
        {
            inserted = false;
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
            
            Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority priority = this.ConvertPriority(ci.Priority);

            Microsoft.Practices.EnterpriseLibrary.Caching.ICacheItemExpiration[] expirations = this.ConvertExpiration(ci.Expirations);

            // no items exists, simply add
            cacheManager.Add(ci.Key, ci, priority, null, expirations);
            inserted = true;
            return ci.realValue;
                
        }

        /// <summary>
        /// Returns true whenever the block's Remove does not throw, including for a key that was
        /// never present; any exception becomes false.
        /// </summary>
        public override bool Remove(string Key, CacheTack cacheTack, CacheItemRemovedReason removalReason)
        {
            try
            {
                cacheManager.Remove(Key);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void Flush()
        {
            cacheManager.Flush();
        }

        internal override IDictionaryEnumerator CreateEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Maps by meaning, not by name: BelowNormal becomes Low and Normal, High and NotRemovable
        /// keep their names. Any other value falls back to None.
        /// </summary>
        private Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority ConvertPriority(HeyCacher.Components.CacheItemPriority priority)
        {
            Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority basePriority = Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority.None;
            switch(priority)
            {
                case HeyCacher.Components.CacheItemPriority.BelowNormal:
                    basePriority = Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority.Low;
                    break;
                case HeyCacher.Components.CacheItemPriority.Normal:
                    basePriority = Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority.Normal;
                    break;
                case HeyCacher.Components.CacheItemPriority.High:
                    basePriority = Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority.High;
                    break;
                case HeyCacher.Components.CacheItemPriority.NotRemovable:
                    basePriority = Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority.NotRemovable;
                    break;
            }
            return basePriority;
        }

        /// <summary>
        /// Returns an array the same length as the input. Null entries and types not listed here
        /// leave a null slot, so the block receives positional nulls rather than a shorter array. A
        /// null input returns null.
        /// </summary>
        private Microsoft.Practices.EnterpriseLibrary.Caching.ICacheItemExpiration[] ConvertExpiration(params HeyCacher.Components.Expirations.ICacheItemExpiration[] expirations)
        {
            if (expirations == null)
            {
                return null;
            }
            else
            {
                Microsoft.Practices.EnterpriseLibrary.Caching.ICacheItemExpiration[] bExpirations = new Microsoft.Practices.EnterpriseLibrary.Caching.ICacheItemExpiration[expirations.Length];

                for (int i = 0; i < expirations.Length; i++)
                {
                    if (expirations[i] == null) continue;

                    if (expirations[i] is AbsoluteTime)
                    {
                        bExpirations[i] = new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime(((AbsoluteTime)expirations[i]).AbsoluteExpirationTime);
                    }
                    else if (expirations[i] is SlidingTime)
                    {
                        bExpirations[i] = new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.SlidingTime(((SlidingTime)expirations[i]).ItemSlidingExpiration);
                    }
                    else if (expirations[i] is FileDependency)
                    {
                        bExpirations[i] = new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.FileDependency(((FileDependency)expirations[i]).FileName);
                    }
                    else if (expirations[i] is NeverExpired)
                    {
                        bExpirations[i] = new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.NeverExpired();
                    }
                    else if (expirations[i] is ExtendedFormatTime)
                    {
                        bExpirations[i] = new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.ExtendedFormatTime(((ExtendedFormatTime)expirations[i]).TimeFormat);
                    }
                    
                }
                return bExpirations;
            }
        }
        #endregion
    }
}
