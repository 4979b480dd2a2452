/*
 * Expiration policy tied to one fixed moment. Both value constructors and Create go through
 * innerCreate, which accepts only a future time and stores it in UTC. HasExpired compares the
 * current UTC time against it by ticks, and the getter converts it back to local time. Notify and
 * Initialize do nothing, so the policy never changes after creation.
 */
using System;
using System.Security.Permissions;
using Microsoft.Practices.EnterpriseLibrary.Caching.Properties;
using System.Runtime.Serialization.Formatters.Binary;

namespace HeyCacher.Components.Expirations
{
    /// <summary>
    /// 该类用于定义绝对时间过期策略
    /// </summary>
    [Serializable]
    public class AbsoluteTime : ICacheItemExpiration
    {
        /// <summary>
        /// If only the parameterless constructor runs and Create is never called, this keeps
        /// DateTime's default value, so HasExpired reports true at once.
        /// </summary>
        private DateTime absoluteExpirationTime;

        /// <summary>
        /// 获取绝对过期时间
        /// </summary>
        public DateTime AbsoluteExpirationTime
        {
            get
            {
                return this.absoluteExpirationTime.ToLocalTime();
            }
        }

        /// <summary>
        /// 构造函数，初始化绝对过期时间策略
        /// </summary>
        public AbsoluteTime() { }

        /// <summary>
        /// 构造函数，通过时间间隔初始化绝对过期时间策略
        /// </summary>
        /// <param name="timeFromNow">从当前时间算起的时间间隔</param>
        public AbsoluteTime(TimeSpan timeFromNow) : this(DateTime.Now + timeFromNow) { }

        /// <summary>
        /// 构造函数，通过特定时间点，初始化绝对过期时间策略
        /// </summary>
        /// <param name="absoluteTime">绝对过期时间点</param>
        public AbsoluteTime(DateTime absoluteTime)
        {
            this.innerCreate(absoluteTime);
        }

        /// <summary>
        /// 根据设定好的参数，对绝对时间过期策略进行构造
        /// </summary>
        /// <param name="Params">参数列表</param>
        public void Create(params string[] Params)
        {
            // Only the first entry is used, parsed by DateTime.Parse under the current culture; an
            // empty array throws IndexOutOfRangeException.
            innerCreate(DateTime.Parse(Params[0]));
        }

        /// <summary>
        /// 内部方法，根据时间点，构造绝对过期时间策略
        /// </summary>
        /// <param name="absoluteTime">绝对过期时间，必须大于当前时间，否则抛出异常</param>
        /// <exception cref="ArgumentOutOfRangeException">当参数小于当前时间时，抛出此异常</exception>
        private void innerCreate(DateTime absoluteTime)
        {
            // The time must be strictly later than now: AbsoluteTime(TimeSpan.Zero) reads
            // DateTime.Now first, which is not later than the DateTime.Now read here, so it
            // throws.
            if (absoluteTime > DateTime.Now)
                this.absoluteExpirationTime = absoluteTime.ToUniversalTime();
            else
                throw new ArgumentOutOfRangeException("absoluteTime",
                    Resources.ExceptionRangeAbsoluteTime);
        }

        /// <summary>
        /// 判定绝对过期时间是否已失效
        /// </summary>
        /// <returns>如果失效返回true，否则返回false</returns>
        public bool HasExpired()
        {
            DateTime now = DateTime.Now.ToUniversalTime();

            // Using >= makes the item count as expired from the exact stored tick onward.
            return now.Ticks >= this.absoluteExpirationTime.Ticks;
        }

        /// <summary>
        /// 通知策略，不做任何操作
        /// </summary>
        public void Notify() { }

        /// <summary>
        /// 初始化绝对过期时间策略，不做任何操作
        /// </summary>
        /// <param name="owningCacheItem">ExpirationItem对象实例</param>
        public void Initialize(ExpirationItem owningCacheItem) { }
    }
}
