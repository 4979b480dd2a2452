/*
 * Loads a page of entities either through a cached ID index plus a per-ID entity cache, or
 * straight from the database. The caller supplies every cache and data access as a delegate. On
 * the index path, the query's ID list is taken from IndexCacheManage, or built with getIDs and
 * stored. The requested slice of IDs is then read from the entity cache, and the misses are
 * fetched in one batch, cached and put back in their slots. The ID-array overload does the same
 * for a fixed list of IDs.
 */
using System;
using System.Collections.Generic;
using Pismire;
using Pismire.Querys;
using Pismire.Components;

namespace Pismire.Utils {
	/// <summary>
	/// 实体数据集
	/// </summary>
	/// <typeparam name="DataType">实体类型</typeparam>
	/// <typeparam name="QueryType">查询类型</typeparam>
	public class Datas<DataType, QueryType> where DataType : IdbComponent where QueryType : QueryBase {
		/// <summary>
		/// 取缓存的委托
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public delegate DataType GetCacheHandler(int id);

		/// <summary>
		/// 设置缓存的委托
		/// </summary>
		/// <param name="data"></param>
		public delegate void SetCacheHandler(DataType data);

		/// <summary>
		/// 获取查询IDS的委托
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public delegate List<int> GetIDsHandler(QueryType query);

		/// <summary>
		/// 根据IDs获取数据的委托
		/// </summary>
		/// <param name="ids"></param>
		/// <returns></returns>
		public delegate List<DataType> GetDatasByIDsHandler(params int[] ids);

		/// <summary>
		/// 根据数据库获取数据的委托
		/// </summary>
		/// <param name="query"></param>
		/// <param name="recordCount"></param>
		/// <returns></returns>
		public delegate List<DataType> GetDatasByDbHandler(QueryType query, out int recordCount);

		#region ============ Methods ============
		/// <summary>
		/// 根据查询条件获取数据
		/// </summary>
		/// <param name="query">查询条件</param>
		/// <param name="recordCount">记录条数</param>
		/// <param name="getCache">取缓存</param>
		/// <param name="setCache">设置缓存</param>
		/// <param name="getIDs">获取IDs</param>
		/// <param name="getDatasByIDs">根据IDs获取数据</param>
		/// <param name="getDatasByDb">根据数据库获取数据</param>
		/// <returns></returns>
		public static List<DataType> Get(QueryType query, out int recordCount, GetCacheHandler getCache, SetCacheHandler setCache, GetIDsHandler getIDs, GetDatasByIDsHandler getDatasByIDs, GetDatasByDbHandler getDatasByDb) {
			// Stays -1 unless a count is read. On the index path that happens only when
			// query.ReadRecordCount is true.
			recordCount = -1;
			string dataTypeString = typeof(DataType).ToString();
			List<DataType> items = new List<DataType>();
			
			if(PismireContext.Current.Application.CheckIndexCache(IndexCache.Disable)) {
				//启用索引缓存
				List<int> indexIDs = IndexCacheManage<int>.GetIndex(dataTypeString, query);
				if(indexIDs == null) {
					//查询数据条件没有缓存,根据查询条件获取数据ID索引
					indexIDs = getIDs(query);
					// A null ID list returns null, not an empty list, and nothing is stored in the
					// index.
					if(indexIDs == null) {
						return null;
					}
					IndexCacheManage<int>.AddIndex(dataTypeString, query, indexIDs);
				}
				if(query.ReadRecordCount) {
					recordCount = indexIDs.Count;
				}

				//取记录缓存
				Dictionary<int, int> dbIDs = new Dictionary<int, int>();
				// Example: FirstResult 10, MaxResults 5 and 12 IDs visit indexes 10 and 11,
				// filling slots 0 and 1. A FirstResult past the end yields an empty list.
				for(int i = query.FirstResult; i < indexIDs.Count && i - query.FirstResult < query.MaxResults; i++) {
					DataType data = getCache(indexIDs[i]);
					items.Add(data);
					if(data == null) {
						// Maps each missing ID to its slot. Dictionary.Add throws on a repeated
						// ID, so the IDs within one page must be distinct.
						dbIDs.Add(indexIDs[i], i - query.FirstResult);//需要从数据库查询
					}
				}

				//数据库查询
				if(dbIDs.Count > 0) {
					int[] idsArray = new int[dbIDs.Count];
					dbIDs.Keys.CopyTo(idsArray, 0);
					List<DataType> dbItems = getDatasByIDs(idsArray);
					foreach(DataType dataItem in dbItems) {
						setCache(dataItem);
						// A missing ID that the batch does not return keeps null in its slot.
						items[dbIDs[dataItem.ID]] = dataItem;
					}
				}
			} else {
				//直接传查数据库
				items = getDatasByDb(query, out recordCount);
			}
			return items;
		}

		/// <summary>
		/// 根据IDs获取数据
		/// </summary>
		/// <param name="ids">IDs</param>
		/// <param name="getCache">取缓存</param>
		/// <param name="setCache">设置缓存</param>
		/// <param name="getDatasByIDs">根据IDs获取数据</param>
		/// <returns></returns>
		public static List<DataType> Get(int[] ids, GetCacheHandler getCache, SetCacheHandler setCache, GetDatasByIDsHandler getDatasByIDs) {
			List<DataType> items = new List<DataType>();
			// A null or empty array gives an empty list without calling any handler.
			if(ids != null && ids.Length > 0) {
				Dictionary<int, int> dbIDs = new Dictionary<int, int>();
				for(int i = 0; i < ids.Length; i++) {
					DataType data = getCache(ids[i]);
					items.Add(data);
					if(data == null) {
						dbIDs.Add(ids[i], i);//需要从数据库查询
					}
				}
				if(dbIDs.Count > 0) {
					int[] idsArray = new int[dbIDs.Count];
					dbIDs.Keys.CopyTo(idsArray, 0);
					List<DataType> dbItems = getDatasByIDs(idsArray);
					foreach(DataType dataItem in dbItems) {
						setCache(dataItem);
						items[dbIDs[dataItem.ID]] = dataItem;
					}
				}
			}
			return items;
		}
		#endregion
	}
}
