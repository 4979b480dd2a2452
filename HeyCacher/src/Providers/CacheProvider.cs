/*
 * Base class for cache stores built on the provider model. Derived classes supply the storage
 * through the abstract lookup, insert, remove, flush and enumeration members, and this class
 * layers the public add, set, get and remove overloads on top of them. Every overload funnels into
 * innerInsert, GetCacheItem or the three-argument Remove, passing a null CacheTack when none is
 * given. Initialize must run first: it creates the shared expiration table and reads the encoding,
 * XML serialization and compression settings, and the XML flag is then used whenever a CacheItem
 * is built here.
 */
namespace HeyCacher.Providers {
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Configuration.Provider;
    using System.Text;
    using HeyCacher.Components;
    using HeyCacher.Components.Expirations;

    /// <summary>
    /// 缓存提供程序的抽象表示形式
    /// </summary>
    public abstract class CacheProvider : ProviderBase, IEnumerable, ICacheOperations {
        /// <summary>
        /// These defaults stay in force when configuration omits the matching key: UTF-8, no XML
        /// serialization, no compression. Only Initialize and code in the same assembly can change
        /// them, because the property setters are internal.
        /// </summary>
        private Encoding m_Encoding = Encoding.UTF8;
        private bool m_XmlSerialize = false;
        private bool m_DataCompress = false;

        /// <summary>
        /// 过期项信息表
        /// </summary>
        protected Hashtable ExpirationItemTable;

        #region 抽象属性
        /// <summary>
        /// 当前缓存项数目
        /// </summary>
        abstract public int Count { get; }
        #endregion

        #region 抽象方法


        /// <summary>
        /// 清空当前缓存
        /// </summary>
        abstract public void Flush();
        /// <summary>
        /// 是否存在标识指定的缓存项
        /// </summary>
        /// <param name="Key">标识字</param>
        /// <returns>如果存在返回True否则返回False</returns>
        abstract public bool Contains(string Key, CacheTack cacheTack);
        /// <summary>
        /// 索引缓存项
        /// </summary>
        /// <param name="Key">Key</param>
        /// <returns>如果存在返回缓存项，否则返回null</returns>
        abstract public CacheItem GetCacheItem(string Key, CacheTack cacheTack);
        /// <summary>
        /// 内部加入
        /// </summary>
        /// <param name="Replace">True强制写入，否则如果存在相同Key时中止写入缓存 </param>
        /// <param name="item">具体缓存项对象</param>
        /// <param name="inserted">buf</param>
        /// <returns>返回旧值，如果不存在返回null</returns>
        abstract protected object innerInsert(bool Replace, CacheItem ci, CacheTack cacheTack, out bool inserted);
        /// <summary>
        /// 删除一个缓存项
        /// </summary>
        /// <param name="Key">标识</param>
        /// <returns>如果存在返回True否则返回False</returns>
        abstract public bool Remove(string Key, CacheTack cacheTack, CacheItemRemovedReason removalReason);

        /// <summary>
        /// Because this abstract member is internal, only classes in the same assembly can override
        /// it, so concrete providers must live there. It backs the explicit IEnumerable
        /// implementation.
        /// </summary>
        abstract internal IDictionaryEnumerator CreateEnumerator();
        #endregion

        #region 缓存提供程序属性
        /// <summary>
        /// 设定编码，缺省为UTF-8
        /// </summary>
        /// <value>要用于此 CacheProvider 实例的编码</value>
        public Encoding Encoding {
            get {
                return this.m_Encoding;
            }
            internal set {
                this.m_Encoding = value;
            }
        }

        /// <summary>
        /// 是否支持Xml序列化
        /// </summary>
        /// <value>是否支持Xml序列化.</value>
        public bool XmlSerialize {
            get {
                return this.m_XmlSerialize;
            }
            internal set {
                this.m_XmlSerialize = value;
            }
        }

        /// <summary>
        /// 是否支持压缩
        /// </summary>
        /// <value>是否支持压缩.</value>
        public bool DataCompress {
            get {
                return this.m_DataCompress;
            }
            internal set {
                this.m_DataCompress = value;
            }
        }

        #endregion

        /// <summary>
        /// 缓存提供程序的抽象基类（CacheProvider的初始化)
        /// </summary>
        public override void Initialize(String name, NameValueCollection config) {
            // ExpirationItemTable stays null until this method runs, so CurrentCacheState fails if
            // it is called earlier. The Hashtable.Synchronized wrapper lets several threads write
            // to the table.
            base.Initialize(name, config);
            //初始化基本的信息表
            ExpirationItemTable = Hashtable.Synchronized(new Hashtable());
            // Each recognized key is applied only when it is non-empty, and it is then removed
            // from config, so code that reads config after this call no longer sees it. A null
            // config keeps all defaults.
            if (config != null) {
                if (!string.IsNullOrEmpty(config["Encoding"])) {
                    // An unknown encoding name makes GetEncoding throw, which stops Initialize at
                    // this point.
                    this.m_Encoding = Encoding.GetEncoding(config["Encoding"]);
                    config.Remove("Encoding");
                }
                if (!string.IsNullOrEmpty(config["XmlSerialize"])) {
                    // bool.Parse accepts only true or false, ignoring case and surrounding white
                    // space. So XmlSerialize="True" gives true, while "1" or "yes" throws
                    // FormatException.
                    this.m_XmlSerialize = bool.Parse(config["XmlSerialize"]);
                    config.Remove("XmlSerialize");
                }
                if (!string.IsNullOrEmpty(config["DataCompress"])) {
                    this.m_DataCompress = bool.Parse(config["DataCompress"]);
                    config.Remove("DataCompress");
                }
            }
        }
        #region ICacheOperations 接口实现
        #region Contains

        /// <summary>
        /// 确定指定的标识是否存在
        /// </summary>
        /// <param name="Key">要搜索的标识</param>
        /// <returns>如果Cache中存在指定的标识，则为 true；否则为 false</returns>
        public bool Contains(string Key) {
            // This overload and the other convenience overloads below pass a null CacheTack; how
            // that is handled depends on the derived store.
            return Contains(Key, null);
        }
        #endregion

        #region Get

        /// <summary>
        /// 返回那些指定索引处的缓存项
        /// </summary>
        /// <param name="Key">要检查的标识</param>
        /// <returns>如果存在（value）,返回object 对象,，如果不存在，返回NULL</returns>
        public object Get(string Key) {
            // Returns the item's realValue, not the CacheItem itself; call GetCacheItem when the
            // wrapper is needed.
            CacheItem item = GetCacheItem(Key, null);
            if (item == null)
                return null;
            else return item.realValue;
        }
        /// <summary>
        /// 返回那些指定索引处的缓存项
        /// </summary>
        /// <param name="Key">要检查的标识</param>
        /// <param name="cacheTack">当前的cacheTack对象</param>
        /// <returns>如果存在（value）,返回object 对象,，如果不存在，返回NULL</returns>
        public object Get(string Key, CacheTack cacheTack) {
            CacheItem item = GetCacheItem(Key, cacheTack);
            if (item == null)
                return null;
            else return item.realValue;
        }
        #endregion

        #region Add

        /// <summary>
        /// 添加一个缓存项
        /// </summary>
        /// <param name="item">缓存项</param>
        /// <returns>返回旧值，如果不存在返回null</returns>
        public object Add(CacheItem ci) {
            bool succeeded;
            // Passes Replace=false, so an existing entry with the same key is kept. The succeeded
            // flag is dropped, and only innerInsert's return value reaches the caller.
            return innerInsert(false, ci, null, out succeeded);
        }
        /// <summary>
        /// 添加一个缓存项
        /// </summary>
        /// <param name="item">缓存项</param>
        /// <param name="cacheTack">当前的cacheTack对象</param>
        /// <returns>返回旧值，如果不存在返回null</returns>
        public object Add(CacheItem ci, CacheTack cacheTack) {
            bool succeeded;
            return innerInsert(false, ci, cacheTack, out succeeded);
        }
        /// <summary>
        /// 添加一个缓存项
        /// </summary>
        /// <param name="key">用于引用该项的缓存键</param>
        /// <param name="item">要添加到 Cache 的项</param>
        /// <returns>返回旧值，如果不存在返回null</returns>
        public object Add(String key, Object value, PolicySetting Policy, CacheTack cacheTack) {
            bool succeeded;
            // The item is built with the provider's XmlSerialize flag and with the priority and
            // expirations from Policy, with no refresh action. Policy must not be null.
            CacheItem ci = new CacheItem(key, value, XmlSerialize, Policy.Priority, null, Policy.Expirations);
            return innerInsert(false, ci, cacheTack, out succeeded);
        }

        /// <summary>
        /// 添加一个缓存项
        /// </summary>
        /// <param name="Key">标识字</param>
        /// <param name="value">存储的对象</param>
        /// <param name="priority">优先级</param>
        /// <param name="expirations">各种过期策略</param>
        /// <returns>返回旧值，如果不存在返回null</returns>
        public object Add(String key, Object value, CacheTack cacheTack, CacheItemPriority priority, Object RefreshAction, params ICacheItemExpiration[] expirations) {
            bool succeeded;
            // Works like the PolicySetting overload, but priority, refresh action and expirations
            // come straight from the arguments; because of params, expirations may be left empty.
            CacheItem ci = new CacheItem(key, value,XmlSerialize ,priority, RefreshAction, expirations);
            return innerInsert(false, ci, cacheTack, out succeeded);
        }
        #endregion

        #region Set
        /// <summary>
        /// 强制向Cache添加指定的项
        /// </summary>
        /// <param name="ci">CacheItem</param>
        /// <returns>
        ///操作是否成功,如果不存在具有相同关键字的缓存项，false。
        /// </returns>
        public bool Set(CacheItem ci) {
            // Passes Replace=true, so an existing entry is overwritten. Returns innerInsert's
            // succeeded flag and discards the old value that innerInsert returns.
            bool succeeded;
            innerInsert(true, ci, null, out succeeded);
            return succeeded;

        }

        /// <summary>
        /// 强制向Cache添加指定的项
        /// </summary>
        /// <param name="ci">CacheItem</param>
        /// <param name="cacheTack">当前的cacheTack对象</param>
        /// <returns>
        ///操作是否成功,如果不存在具有相同关键字的缓存项，false。
        /// </returns>
        public bool Set(CacheItem ci, CacheTack cacheTack) {
            bool succeeded;
            innerInsert(true, ci, cacheTack, out succeeded);
            return succeeded;

        }


        /// <summary>
        /// 强制向Cache添加指定的项
        /// </summary>
        /// <param name="key">用于引用该项的缓存键</param>
        /// <param name="item">要添加到 Cache 的项</param>
        /// <returns>
        ///操作是否成功,如果不存在具有相同关键字的缓存项，false。
        /// </returns>
        public bool Set(String key, Object value, PolicySetting Policy, CacheTack cacheTack) {
            bool succeeded;
            // Builds the item exactly as the matching Add overload does; only the Replace flag and
            // the returned value differ.
            CacheItem ci = new CacheItem(key, value, XmlSerialize, Policy.Priority, null, Policy.Expirations);
            innerInsert(true, ci, cacheTack, out succeeded);
            return succeeded;
        }

        /// <summary>
        /// 强制向Cache添加指定的项
        /// </summary>
        /// <param name="Key">标识字</param>
        /// <param name="value">存储的对象</param>
        /// <param name="priority">优先级</param>
        /// <param name="expirations">各种过期策略</param>
        /// <returns>
        ///操作是否成功,如果不存在具有相同关键字的缓存项，false。
        /// </returns>
        public bool Set(String key, Object value, CacheTack cacheTack, CacheItemPriority priority, Object RefreshAction, params ICacheItemExpiration[] expirations) {
            bool succeeded;
            CacheItem ci = new CacheItem(key, value,XmlSerialize,priority, RefreshAction, expirations);
            innerInsert(true, ci, cacheTack, out succeeded);
            return succeeded;
        }
        #endregion

        #region Remove
        /// <summary>
        /// 通过关键字在缓存中删除一个缓存项
        /// </summary>
        /// <param name="Key">标识字</param>
        public bool Remove(string Key) {
            // Explicit removals report CacheItemRemovedReason.Removed; RemoveItemFromCache is the
            // path that lets a caller supply another reason.
            return Remove(Key, null, CacheItemRemovedReason.Removed);
        }
        /// <summary>
        /// 通过关键字在缓存中删除一个缓存项
        /// </summary>
        /// <param name="Key">标识字</param>
        /// <param name="cacheTack">当前的cacheTack对象</param>
        public bool Remove(string Key, CacheTack cacheTack) {
            return Remove(Key, cacheTack, CacheItemRemovedReason.Removed);
        }
        #endregion

        #endregion
        #region IEnumerable 接口显式实现

        /// <summary>
        /// Explicit implementation, so foreach works on a provider while GetEnumerator stays off
        /// its public members; each call delegates to CreateEnumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return CreateEnumerator();
        }


        #endregion
        #region 扩展方法

        /// <summary>
        /// 返回过期项信息表的副本
        /// </summary>
        public Hashtable CurrentCacheState {
            get {
                // Clone makes a shallow copy: the returned table can change without touching the
                // live one, but its keys and values are the same objects. Later changes to the
                // cache do not appear in it.
                return (Hashtable)this.ExpirationItemTable.Clone();
            }
        }

        /// <summary>
        /// 通知到期策略
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="removalReason">移除的原因，请参阅<see cref="CacheItemRemovedReason"/>.</param>
        public void RemoveItemFromCache(string key, CacheItemRemovedReason removalReason) {
            // Unlike Remove(key), this lets the caller choose the reason. The reason is forwarded
            // with a null CacheTack to the derived Remove, and the bool result is dropped.
            Remove(key, null, removalReason);
        }
        #endregion
    }
}
