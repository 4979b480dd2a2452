using System;

namespace HeyCacher.Components.Expirations
{
    /// <summary>
    /// 过期策略，实现类须可序列化并有无参构造函数（配置中按名称创建后调用Create）
    /// </summary>
    public interface ICacheItemExpiration
    {
        /// <summary>
        /// 用配置中的参数构造策略
        /// </summary>
        void Create(params string[] Params);

        /// <summary>
        /// 是否已过期
        /// </summary>
        bool HasExpired();

        /// <summary>
        /// 缓存项被访问时的通知
        /// </summary>
        void Notify();

        /// <summary>
        /// 缓存项登记到过期项信息表时的初始化
        /// </summary>
        void Initialize(ExpirationItem owningCacheItem);
    }

    /// <summary>
    /// 网络缓存的过期策略：只在AvailableIn与本机Mark相符的一端生效
    /// </summary>
    public interface INetCacheItemExpiration
    {
        string[] AvailableIn();
    }
}
