/*
 * Describes a query over the online list: an anonymity filter plus sort settings, with the sort
 * field defaulting to last activity time.
 */
using System;
using Pismire;
using Pismire.Components;

namespace Pismire.Querys {
	/// <summary>
	/// 在线列表查询条件
	/// </summary>
	[Serializable]
	public class OnileQuery : QueryBase {
		#region ============ (override)Properties ============
		/// <summary>
		/// 缓存键名
		/// </summary>
		public override string Key {
			get {
				// Paging values are not part of the key; for example, True, LastActivityTime and
				// Descending give "OnileQuery_IATrueSBLastActivityTimeODDescending".
				return string.Format("OnileQuery_IA{0}SB{1}OD{2}", IsAnonymous, SortBy, Order);
			}
		}
		#endregion

		#region ============ Fields ============
		private QueryBoolComparison m_IsAnonymous;
		#endregion

		#region ============ Properties ============
		/// <summary>
		/// 匿名
		/// </summary>
		public QueryBoolComparison IsAnonymous {
			get {
				return m_IsAnonymous;
			}
			set {
				m_IsAnonymous = value;
			}
		}

		private SortOnlineBy m_SortBy = SortOnlineBy.LastActivityTime;

		/// <summary>
		/// 排序字段
		/// </summary>
		public SortOnlineBy SortBy {
			get {
				return m_SortBy;
			}
			set {
				m_SortBy = value;
			}
		}
		#endregion
	}
}
