using System.Collections;

namespace HeyCacher.Components
{
    /// <summary>
    /// 清道夫对缓存的操作
    /// </summary>
    public interface ICacheOperations
    {
        /// <summary>
        /// 过期项信息表（键为缓存键，值为ExpirationItem）
        /// </summary>
        Hashtable CurrentCacheState { get; }

        /// <summary>
        /// 从缓存中移除一项
        /// </summary>
        void RemoveItemFromCache(string key, CacheItemRemovedReason removalReason);
    }
}
