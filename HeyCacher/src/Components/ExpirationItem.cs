/*
 * Pairs a cache key with its expiration strategies and the scavenger's WillBeExpired mark. The
 * item counts as expired as soon as any one strategy reports expiry.
 */
using HeyCacher.Components.Expirations;

namespace HeyCacher.Components
{
    /// <summary>
    /// 过期项信息：一个缓存键和它的过期策略，由清道夫标记和删除
    /// </summary>
    public class ExpirationItem
    {
        private string m_Key;
        private ICacheItemExpiration[] m_Expirations;

        public ExpirationItem(string key, CacheItemPriority priority, object refreshAction, ICacheItemExpiration[] expirations)
        {
            m_Key = key;
            // A null array becomes empty, so such an item never reports expiry. Null entries are
            // skipped here and in every loop below.
            m_Expirations = expirations ?? new ICacheItemExpiration[0];
            foreach (ICacheItemExpiration expiration in m_Expirations)
            {
                // Initialize lets a strategy reset its clock when the item is registered, as
                // SlidingTime and ExtendedFormatTime do.
                if (expiration != null) expiration.Initialize(this);
            }
        }

        public string Key
        {
            get { return m_Key; }
        }

        /// <summary>
        /// 已被清道夫标记为将要删除
        /// </summary>
        public bool WillBeExpired;

        /// <summary>
        /// 任一过期策略到期即为过期
        /// </summary>
        public bool HasExpired()
        {
            foreach (ICacheItemExpiration expiration in m_Expirations)
            {
                if (expiration != null && expiration.HasExpired()) return true;
            }
            return false;
        }

        /// <summary>
        /// 用户访问或删除了该项：删除时取消标记，否则通知各过期策略并重新判断
        /// </summary>
        public void TouchedByUserAction(bool objectRemoved)
        {
            if (!objectRemoved)
            {
                foreach (ICacheItemExpiration expiration in m_Expirations)
                {
                    if (expiration != null) expiration.Notify();
                }
            }
            // Touching renews sliding strategies through Notify, so a marked item can lose its
            // mark, while a removed item is always unmarked.
            WillBeExpired = objectRemoved ? false : HasExpired();
        }
    }
}
