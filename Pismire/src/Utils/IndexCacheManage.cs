/*
 * Stores ID lists in the shared cache under a key built from the application cache name, a type
 * name and the query's Key. It also records every stored key per type name, so ClearIndex can
 * remove all of a type's lists at once. The static key registry and its lock are separate for each
 * closed generic T, so the int form used for members has its own. Registry access happens only
 * under the lock.
 */
using System;
using System.Collections.Generic;

using Pismire.Components;
using Pismire.Querys;

namespace Pismire.Utils
{
    public class IndexCacheManage<T>
    {
        #region Parameters

        //索引值缓存存储带有类型前辍的命名列表
        private static Dictionary<string, List<string>> IndexCaches = new Dictionary<string, List<string>>();

        //缓存索引值key名称模板
        private const string IndexKeyFormat = "{0}Type{1}Key{2}";

        //创建索引缓存唯一标识
        private static object syncIndexCacheKeys = new object();

        #endregion

        #region Functions

        /// <summary>
        /// 绑定缓存索引集合
        /// </summary>
        /// <param name="TypeName">最好使用泛型的类型作为缓存状态类型前辍</param>
        /// <param name="query">缓存状态</param>
        /// <returns>索引键列表</returns>
        public static List<T> GetIndex(string TypeName, QueryBase query)
        {
            string IndexKey = string.Format(IndexKeyFormat, PismireRuntime.Application.CacheName, TypeName, query.Key);

            return HeyCacher.Caches.Get(IndexKey, CacheTack.Index) as List<T>;
        }

        /// <summary>
        /// 添加缓存索引集合到缓存
        /// </summary>
        /// <param name="TypeName">最好使用泛型的类型作为缓存状态类型前辍</param>
        /// <param name="query">缓存状态</param>
        /// <param name="index">索引集合</param>
        public static void AddIndex(string TypeName, QueryBase query, List<T> index)
        {
            string IndexKey = string.Format(IndexKeyFormat, PismireRuntime.Application.CacheName, TypeName, query.Key);

            HeyCacher.Caches.Set(IndexKey, index, CacheTack.Index);

            lock (syncIndexCacheKeys)
            {
                // Storing the same query twice records its key twice, and ClearIndex then removes
                // it twice.
                GetKeys(TypeName).Add(IndexKey);
            }
        }

        /// <summary>
        /// 清理缓存的所有索引
        /// </summary>
        /// <param name="TypeName">最好使用泛型的类型作为缓存状态类型前辍</param>
        public static void ClearIndex(string TypeName)
        {
            lock (syncIndexCacheKeys)
            {

                //取得所有索引
                List<string> keys = GetKeys(TypeName);

                //添除所有索引
                foreach (string key in keys)
                {
                    // Only keys registered through AddIndex are removed, and the registry list is
                    // emptied afterwards.
                    HeyCacher.Caches.Remove(key, CacheTack.Index);
                }

                //清空列表
                keys.Clear();
            }

        }

        private static List<string> GetKeys(string TypeName)
        {
            
            // Creates an empty list for an unknown type, so ClearIndex on a type that was never
            // indexed does nothing.
            if (!IndexCaches.ContainsKey(TypeName))
            {
                IndexCaches.Add(TypeName, new List<string>());
            }

            return IndexCaches[TypeName];
            
        }

        #endregion
    }


}
