/*
 * Typed ProviderCollection for providers of type T. Add rejects null and anything that is not a T,
 * so every provider stored through it can be cast back, and the indexer and CopyTo hand out T
 * instead of ProviderBase.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;

namespace HeyCacher.Providers.Common
{
    /// <summary>
    /// Provider工厂辅助类
    /// </summary>
    public class GenericProviderCollection<T> : ProviderCollection where T : ProviderBase
    {
        /// <summary>
        /// 通过Provider的名称，获取Provider对象
        /// </summary>
        /// <param name="name">Provider的名称</param>
        /// <returns>Provider对象</returns>
        public new T this[string name]
        {
            get
            {
                // A name that is not present yields null from the base indexer, and the cast
                // passes null through.
                return (T)base[name];
            }
        }

        /// <summary>
        /// 添加Provider至集合
        /// </summary>
        /// <param name="provider">ProviderBase派生对象</param>
        /// <exception cref="ArgumentNullException">参数为Null时抛出。</exception>
        /// <exception cref="ArgumentException">参数对象无效时抛出。</exception>
        public override void Add(ProviderBase provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");

            // For example, adding a ProviderBase subclass unrelated to T throws here before
            // anything is stored.
            if (!(provider is T)) throw new ArgumentException("Invalid provider type", "provider");

            base.Add(provider);
        }

        /// <summary>
        /// 从具体索引开始，复制内部ProviderCollection至传入的数组中。
        /// </summary>
        /// <param name="array">被赋值数组</param>
        /// <param name="index">数组起始索引</param>
        public void CopyTo(T[] array, int index)
        {
            base.CopyTo(array, index);
        }
    }
}
