/*
 * Declares three enums: cache item priorities, where Default equals Normal (3); the two reasons an
 * item leaves the cache; and the two kinds of refresh event.
 */
namespace HeyCacher.Components
{
    /// <summary>
    /// 缓存项的优先级，名称与System.Web.Caching.CacheItemPriority相同（按名称从配置中读取）
    /// </summary>
    public enum CacheItemPriority
    {
        None = 0,
        Low = 1,
        BelowNormal = 2,
        Normal = 3,
        AboveNormal = 4,
        High = 5,
        NotRemovable = 6,
        Default = Normal
    }

    /// <summary>
    /// 缓存项被移除的原因
    /// </summary>
    public enum CacheItemRemovedReason
    {
        Removed,
        Expired
    }

    /// <summary>
    /// 缓存刷新事件的类型
    /// </summary>
    public enum RefreshType
    {
        Update,
        Remove
    }
}
