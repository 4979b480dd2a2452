/*
 * Stand-in for Microsoft Enterprise Library's Caching Application Block, which no registry here
 * serves. It holds only what HeyCacher's EnterpriseLibraryProvider and AbsoluteTime use: the
 * in-process CacheManagers from CacheFactory (the default one and one per name), each keeping its
 * items in memory with their expirations (checked on every access; an expired item is dropped),
 * the priority enum, and the expiration types AbsoluteTime, SlidingTime, FileDependency,
 * NeverExpired and ExtendedFormatTime.
 */
using System;
using System.Collections;
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    /// <summary>
    /// Imitates the Enterprise Library caching block with in-memory managers held per name, where
    /// each item's expirations are checked when it is read, and an expired item is dropped then.
    /// </summary>
    public enum CacheItemPriority
    {
        None = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        NotRemovable = 4
    }

    public interface ICacheItemExpiration
    {
        bool HasExpired();
        void Notify();
    }

    public interface ICacheItemRefreshAction
    {
    }

    public static class CacheFactory
    {
        private static readonly Hashtable managers = new Hashtable();

        public static CacheManager GetCacheManager()
        {
            return GetCacheManager("");
        }

        /// <summary>
        /// Any name, even one never set up, gets a fresh empty manager here, whereas Enterprise
        /// Library reads managers from configuration and throws for a name it does not find.
        /// </summary>
        public static CacheManager GetCacheManager(string cacheManagerName)
        {
            lock (managers)
            {
                if (managers[cacheManagerName] == null) managers[cacheManagerName] = new CacheManager();
                return (CacheManager)managers[cacheManagerName];
            }
        }
    }

    public class CacheManager
    {
        private class Entry
        {
            public object Value;
            public ICacheItemExpiration[] Expirations;
        }

        private readonly Hashtable items = new Hashtable();

        public int Count
        {
            get
            {
                lock (items)
                {
                    foreach (string key in new ArrayList(items.Keys)) Find(key, false);
                    return items.Count;
                }
            }
        }

        public bool Contains(string key)
        {
            lock (items) return Find(key, false) != null;
        }

        public object GetData(string key)
        {
            lock (items)
            {
                Entry entry = Find(key, true);
                return entry == null ? null : entry.Value;
            }
        }

        /// <summary>
        /// The priority and refresh action are ignored here, whereas Enterprise Library scavenges
        /// low-priority items under load and calls the refresh action when an item is removed. A
        /// null or empty key is also accepted here but rejected by the library.
        /// </summary>
        public void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
        {
            lock (items)
            {
                items[key] = new Entry { Value = value, Expirations = expirations ?? new ICacheItemExpiration[0] };
            }
        }

        public void Remove(string key)
        {
            lock (items) items.Remove(key);
        }

        public void Flush()
        {
            lock (items) items.Clear();
        }

        private Entry Find(string key, bool touched)
        {
            Entry entry = (Entry)items[key];
            if (entry == null) return null;
            foreach (ICacheItemExpiration expiration in entry.Expirations)
            {
                if (expiration != null && expiration.HasExpired())
                {
                    items.Remove(key);
                    return null;
                }
            }
            if (touched)
            {
                foreach (ICacheItemExpiration expiration in entry.Expirations)
                {
                    if (expiration != null) expiration.Notify();
                }
            }
            return entry;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Properties
{
    public static class Resources
    {
        public static string ExceptionRangeAbsoluteTime
        {
            get { return "The absolute expiration time must be later than the current time."; }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Expirations
{
    [Serializable]
    public class AbsoluteTime : ICacheItemExpiration
    {
        private readonly DateTime absoluteExpirationTime;

        public AbsoluteTime(DateTime absoluteTime)
        {
            if (absoluteTime <= DateTime.Now)
                throw new ArgumentOutOfRangeException("absoluteTime", Properties.Resources.ExceptionRangeAbsoluteTime);
            absoluteExpirationTime = absoluteTime.ToUniversalTime();
        }

        public bool HasExpired() { return DateTime.UtcNow >= absoluteExpirationTime; }

        public void Notify() { }
    }

    [Serializable]
    public class SlidingTime : ICacheItemExpiration
    {
        private readonly TimeSpan itemSlidingExpiration;
        private DateTime timeLastUsed = DateTime.UtcNow;

        public SlidingTime(TimeSpan slidingExpiration)
        {
            itemSlidingExpiration = slidingExpiration;
        }

        public bool HasExpired() { return DateTime.UtcNow - timeLastUsed >= itemSlidingExpiration; }

        public void Notify() { timeLastUsed = DateTime.UtcNow; }
    }

    [Serializable]
    public class FileDependency : ICacheItemExpiration
    {
        private readonly string fileName;
        private readonly DateTime lastModifiedTime;

        public FileDependency(string fullFileName)
        {
            if (!File.Exists(fullFileName)) throw new FileNotFoundException(null, fullFileName);
            fileName = Path.GetFullPath(fullFileName);
            lastModifiedTime = File.GetLastWriteTime(fileName);
        }

        public bool HasExpired() { return !File.Exists(fileName) || File.GetLastWriteTime(fileName) != lastModifiedTime; }

        public void Notify() { }
    }

    [Serializable]
    public class NeverExpired : ICacheItemExpiration
    {
        public bool HasExpired() { return false; }

        public void Notify() { }
    }

    /// <summary>
    /// "minute hour day month weekday", each field * or a comma list of numbers: the item expires
    /// at the first whole minute after it was added that fits.
    /// </summary>
    [Serializable]
    public class ExtendedFormatTime : ICacheItemExpiration
    {
        private readonly DateTime expirationTime = DateTime.MaxValue;

        public ExtendedFormatTime(string timeFormat)
        {
            string[] fields = timeFormat.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length != 5) throw new ArgumentException("Invalid extended format: " + timeFormat, "timeFormat");
            DateTime now = DateTime.Now;
            DateTime t = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1);
            for (int i = 0; i < 366 * 24 * 60; i++, t = t.AddMinutes(1))
            {
                if (Fits(fields[0], t.Minute) && Fits(fields[1], t.Hour) && Fits(fields[2], t.Day) && Fits(fields[3], t.Month) && Fits(fields[4], (int)t.DayOfWeek))
                {
                    expirationTime = t;
                    break;
                }
            }
        }

        private static bool Fits(string field, int value)
        {
            return field == "*" || Array.IndexOf(field.Split(','), value.ToString()) >= 0;
        }

        public bool HasExpired() { return DateTime.Now >= expirationTime; }

        public void Notify() { }
    }
}
