using System;
using System.Configuration.Provider;
using HeyCacher.Providers.Common;

namespace HeyCacher.Components
{
    /// <summary>
    /// 定义了缓存刷新事件处理
    /// </summary>
    public delegate void CacheRefreshHandler(object sender, RefreshEventArgs e);

    /// <summary>
    /// 用于传递刷新事件对象参数
    /// </summary>
    public class RefreshEventArgs : EventArgs
    {
        /// <summary>
        /// 缓存数据提供者的名字
        /// </summary>
        public string ProviderName;

        /// <summary>
        /// 缓存对象的键
        /// </summary>
        public string CacheKey;

        /// <summary>
        /// 事件类型
        /// </summary>
        public RefreshType RefreshType;

        /// <summary>
        /// 当前获取缓存对象时，使用的跟踪信息
        /// </summary>
        public CacheTack CacheTack;

        /// <summary>
        /// 构造函数，初始化RefreshEventArgs参数。
        /// </summary>
        /// <param name="providerName">缓存数据提供者的名字</param>
        /// <param name="cacheKey">缓存对象的键</param>
        /// <param name="cacheTack">获取缓存对象时使用的跟踪信息</param>
        /// <param name="refreshType">事件类型</param>
        public RefreshEventArgs(string providerName, string cacheKey, CacheTack cacheTack, RefreshType refreshType)
        {
            this.ProviderName = providerName;
            this.CacheKey = cacheKey;
            this.CacheTack = cacheTack;
            this.RefreshType = refreshType;
        }
    }

    /// <summary>
    /// 提供对程序相关事件的获取
    /// </summary>
    public class Events
    {
        #region 缓存刷新方法

        /// <summary>
        /// 当某个缓存对象被刷新时出发的事件
        /// </summary>
        public static event CacheRefreshHandler CacheRefresh;

        /// <summary>
        /// 触发缓存刷新事件
        /// </summary>
        /// <param name="sender">
        /// 触发该方法的对象。
        /// </param>
        /// <param name="e">
        /// 用于传递事件时使用的参数
        /// </param>
        public static void OnCacheRefresh(object sender, RefreshEventArgs e)
        {
            if (null != CacheRefresh)
            {
                CacheRefresh(sender, e);
            }
        }

        #endregion
    }
}
