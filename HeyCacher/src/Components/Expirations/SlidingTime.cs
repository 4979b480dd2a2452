/*
 * Keeps the time of last use, resets it on Create, Initialize and every Notify, and expires once
 * the configured span has passed since then.
 */
using System;

namespace HeyCacher.Components.Expirations
{
    /// <summary>
    /// 相对时间过期策略：最后一次使用后超过指定时间即过期
    /// </summary>
    [Serializable]
    public class SlidingTime : ICacheItemExpiration
    {
        private TimeSpan itemSlidingExpiration;
        private DateTime timeLastUsed = DateTime.Now;

        public SlidingTime() { }

        public SlidingTime(TimeSpan slidingExpiration)
        {
            this.itemSlidingExpiration = slidingExpiration;
        }

        /// <summary>
        /// 过期时间间隔
        /// </summary>
        public TimeSpan ItemSlidingExpiration
        {
            get { return this.itemSlidingExpiration; }
        }

        /// <summary>
        /// 参数为时间间隔，如 00:20:00
        /// </summary>
        public void Create(params string[] Params)
        {
            // TimeSpan.Parse reads "00:20:00" as 20 minutes, and text it cannot read throws while
            // the configuration loads.
            this.itemSlidingExpiration = TimeSpan.Parse(Params[0]);
            this.timeLastUsed = DateTime.Now;
        }

        public bool HasExpired()
        {
            // The test uses >=, so a zero span makes the item expired at once.
            return DateTime.Now - this.timeLastUsed >= this.itemSlidingExpiration;
        }

        public void Notify()
        {
            this.timeLastUsed = DateTime.Now;
        }

        public void Initialize(ExpirationItem owningCacheItem)
        {
            this.timeLastUsed = DateTime.Now;
        }
    }
}
