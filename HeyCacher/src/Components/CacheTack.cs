/*
 * Per-call options passed to the providers. SavePath, when set, lets the file provider store an
 * item at that path under its root instead of at a hashed name, and the other providers ignore it.
 * PolicyNames carries policy names. AvailableIn carries the network availability values, which
 * default to AppSetting.Mark unless the constructor receives a non-null array. The shorter
 * constructors chain down to the three-argument one and pass null for what they omit.
 */
using System;

namespace HeyCacher.Components
{
    /// <summary>
    /// 缓存追踪，用于缓存时的追踪
    /// </summary>
    [Serializable]
    public class CacheTack
    {
        #region Conetnt
        private string m_SavePath;
        /// <summary>
        /// 缓存文件物理存储路径
        /// </summary>
        public string SavePath
        {
            get { return m_SavePath; }
            set
            {
                m_SavePath = value;
            }
        }

        private string[] m_PolicyNames;
        /// <summary>
        /// 缓存策略名称
        /// </summary>
        public string[] PolicyNames
        {
            get { return m_PolicyNames; }
            set
            {
                m_PolicyNames = value;
            }
        }

        /// <summary>
        /// 网络缓存判断的依赖项
        /// </summary>
        public string[] AvailableIn
        {
            get { return m_Dependency; }
        }
        #endregion

        /// <summary>
        /// 缓存追踪
        /// </summary>
        /// <param name="SavePath">缓存文件存储路径</param>
        public CacheTack(string SavePath)
            : this(SavePath, null) { }

        /// <summary>
        /// 缓存追踪
        /// </summary>
        /// <param name="SavePath">缓存文件存储路径</param>
        /// <param name="PolicyNames">缓存策略名称</param>
        public CacheTack(string SavePath, params string[] PolicyNames)
            : this(SavePath, null, PolicyNames) { }

        /// <summary>
        /// The field initializer runs before the constructor body, so AppSetting.Mark stays in
        /// place whenever AvailableIn is null.
        /// </summary>
        string[] m_Dependency = AppSetting.Mark;
        /// <summary>
        /// 缓存追踪
        /// </summary>
        /// <param name="SavePath">缓存文件存储路径</param>
        /// <param name="AvailableIn">提供网络缓存判断的依赖项</param>
        /// <param name="PolicyNames">缓存策略名称</param>
        public CacheTack(string SavePath,string[] AvailableIn, params string[] PolicyNames)
        {
            m_SavePath = SavePath;
            m_PolicyNames = PolicyNames;
            if (AvailableIn != null)
            {
                m_Dependency = AvailableIn;
            }
        }
    }
}
