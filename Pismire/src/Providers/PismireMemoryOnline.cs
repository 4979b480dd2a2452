/*
 * Keeps the online-user list in an in-memory DataTable held in the in-process cache, under a name
 * that includes the domain ID. Every public method takes the static sync lock before touching the
 * table, and the OnlineTable property creates and caches the table on first use. Lookups run
 * DataTable.Select filters over current rows and map the first match to an Online object.
 * SetOnline inserts or updates a row and commits with AcceptChanges, while Clear marks stale rows
 * deleted.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Pismire;
using Pismire.Querys;
using HeyCacher;
using Pismire.Components;

namespace Pismire.Providers {
	/// <summary>
	/// 内存在线列表提供者
	/// </summary>
	public class PismireMemoryOnline : OnlineProvider {
		#region ============ Fields ============
		/// <summary>
		/// There is one lock object for all instances, because the table itself is static and
		/// shared.
		/// </summary>
		private static object sync = new object();
		/// <summary> 在线表名 </summary>
		private static readonly string OnlineTableName = PismireRuntime.Application.DomainID + "_OnlineTable";

		/// <summary>
		/// 内存在线表
		/// </summary>
		private static DataTable m_OnlineTable;

		#endregion

		public override Online GetOnline(int onlineID) {
			lock(sync) {
				// Only CurrentRows are searched, so rows that Clear has marked deleted are
				// skipped.
				DataRow[] drs = OnlineTable.Select("ID = '" + onlineID + "'", string.Empty, DataViewRowState.CurrentRows);
				if(drs == null || drs.Length < 1) {
					return null;
				}
				return PopulateOnline(drs[0]);
			}
		}

		public override Online GetOnline(string sessionID) {
			lock(sync) {
				// Quotes in the session ID are doubled so the value stays a single string literal
				// in the filter expression.
				DataRow[] drs = OnlineTable.Select("SessionID = '" + EscapeFilterValue(sessionID) + "'", string.Empty, DataViewRowState.CurrentRows);
				if(drs == null || drs.Length < 1) {
					return null;
				}
				return PopulateOnline(drs[0]);
			}
		}

		public override Online GetOnlineByMemberID(int memberID) {
			lock(sync) {
				DataRow[] drs = OnlineTable.Select("MemberID = '" + memberID + "'", string.Empty, DataViewRowState.CurrentRows);
				if(drs == null || drs.Length < 1) {
					return null;
				}
				return PopulateOnline(drs[0]);
			}
		}

		/// <summary>
		/// An empty filter from GetSelectSql matches every row, so with no anonymity condition this
		/// counts all current rows.
		/// </summary>
		public override int RecordCount(OnileQuery query) {
			lock(sync) {
				DataRow[] drs = OnlineTable.Select(GetSelectSql(query), string.Empty, DataViewRowState.CurrentRows);
				if(drs != null && drs.Length > 0) {
					return drs.Length;
				}
				return 0;
			}
		}

		public override List<Online> GetOnlines(OnileQuery query, out int recordCount) {
			lock(sync) {
				recordCount = 0;
				List<Online> items = new List<Online>();
				DataRow[] drs = OnlineTable.Select(GetSelectSql(query), GetOrderSql(query), DataViewRowState.CurrentRows);
				if(drs != null && drs.Length > 0) {
					if(query.ReadRecordCount) {
						recordCount = drs.Length;
					}
					// Paging is done in memory. With FirstResult 20, MaxResults 10 and 45 matching
					// rows, rows 20 to 29 are returned, and a FirstResult past the end returns an
					// empty list. recordCount stays 0 unless ReadRecordCount is set.
					for(int i = query.FirstResult; i < drs.Length && i - query.FirstResult < query.MaxResults; i++) {
						items.Add(PopulateOnline(drs[i]));
					}
				}
				return items;
			}
		}

		public override Online SetOnline(Online online) {
			lock(sync) {
				bool isNew = false;

				DataRow dr = null;
				DataRow[] drs = null;
				// An existing row is reused only when the ID matches exactly one current row. If a
				// positive ID is not found, any rows with the same SessionID are deleted so the
				// session gets one fresh row. An ID of 0 or less skips this and always inserts.
				if(online.ID > 0) {
					drs = OnlineTable.Select("ID = '" + online.ID + "'", string.Empty, DataViewRowState.CurrentRows);
					if(drs != null && drs.Length == 1) {
						dr = drs[0];
					}
					drs = null;
					//如果操作记录不存在，则加行，否则修改DataTable中对应的行
					if(dr == null) {
						drs = OnlineTable.Select("SessionID = '" + EscapeFilterValue(online.SessionID) + "'", string.Empty, DataViewRowState.CurrentRows);
						//如果SessionID有重复，则清除原来的记录
						if(drs != null && drs.Length > 0) {
							// Monitor locks are reentrant, so taking sync again on the thread that
							// already holds it does not block.
							lock(sync) {
								for(int j = 0; j < drs.Length; j++) {
									drs[j].Delete();
								}
							}
						}
					}
				}

				if(dr == null) {
					isNew = true;
					// NewRow assigns the next auto-increment ID at once, so the caller's object
					// gets its ID before the row is added; with seed 1 and step 1 the first row
					// gets 1.
					dr = OnlineTable.NewRow();
					online.ID = (int)dr["ID"];
					// SessionID is written only for new rows; an update keeps the stored session.
					dr["SessionID"] = online.SessionID;
				}

				dr["MemberID"] = online.MemberID;
				dr["NickName"] = online.NickName;
				dr["IsHidden"] = online.IsHidden;
				dr["IsAnonymous"] = online.IsAnonymous;
				dr["OnlineIcon"] = online.OnlineIcon;
				dr["LocationText"] = online.LocationText;
				dr["LocationUrl"] = online.LocationUrl;
				dr["SignIP"] = online.SignIP;
				dr["SignTime"] = online.SignTime;
				dr["LastActivityTime"] = online.LastActivityTime;
				dr["Os"] = online.Os;
				dr["Broswer"] = online.Broswer;

				if(isNew) {
					lock(sync) {
						OnlineTable.BeginLoadData();
						OnlineTable.Rows.Add(dr);
						OnlineTable.EndLoadData();
					}
				}
				// AcceptChanges commits the insert or update and also removes any rows marked
				// deleted earlier, including those marked by Clear.
				OnlineTable.AcceptChanges();
				return online;
			}
		}

		public override void Clear() {
			lock(sync) {
				// TimeOut is in minutes. With TimeOut 20, rows whose last activity is more than 20
				// minutes old are marked deleted. They stay in the table, hidden from CurrentRows,
				// until the next AcceptChanges.
				DateTime clearTime = DateTime.Now.AddMinutes(-TimeOut);
				DataRow[] drs = OnlineTable.Select("LastActivityTime < '" + clearTime + "'", string.Empty, DataViewRowState.CurrentRows);
				if(drs != null && drs.Length > 0) {
					lock(sync) {
						for(int i = 0; i < drs.Length; i++) {
							drs[i].Delete();
						}
					}
				}
			}
		}

		/// <summary>
		/// 返回对应于当前Domain的缓存在线表
		/// </summary>
		private static DataTable OnlineTable {
			get {
				// The table is taken from the cache once and then kept in the static field, so
				// later reads use that reference without consulting the cache.
				if(m_OnlineTable == null) {
					//如果Cache中无数据，则初始化
					InitializeOnline(false);
					m_OnlineTable = (DataTable)Caches.Get(OnlineTableName, CacheTack.Inporc);
				}
				return m_OnlineTable;
			}
			set {
				m_OnlineTable = value;
			}
		}

		/// <summary>
		/// 初始化在线列表
		/// </summary>
		/// <param name="CleanOnline"></param>
		private static void InitializeOnline(bool CleanOnline) {
			//如果存在Domain的缓存在线表，则使用这个在线数据表，否则初始化 | Is Exist
			if(Caches.Get(OnlineTableName, CacheTack.Inporc) != null) {
				if(CleanOnline) {
					Caches.Remove(OnlineTableName, CacheTack.Inporc);
				}
				return;
			}

			//创建在线数据表
			DataTable dt = new DataTable();
			//ID
			dt.Columns.Add("ID").DataType = typeof(int);
			// ID is a unique auto-increment primary key starting at 1 with step 1, so new rows get
			// IDs without any input from the caller.
			dt.Columns["ID"].Unique = true;
			dt.Columns["ID"].AutoIncrement = true;
			dt.Columns["ID"].AutoIncrementSeed = 1;
			dt.Columns["ID"].AutoIncrementStep = 1;
			//Columns
			dt.Columns.Add("SessionID").DataType = typeof(string);
			dt.Columns.Add("MemberID").DataType = typeof(int);
			dt.Columns.Add("NickName").DataType = typeof(string);
			dt.Columns.Add("IsHidden").DataType = typeof(bool);
			dt.Columns.Add("IsAnonymous").DataType = typeof(bool);
			dt.Columns.Add("OnlineIcon").DataType = typeof(string);
			dt.Columns.Add("LocationText").DataType = typeof(string);
			dt.Columns.Add("LocationUrl").DataType = typeof(string);
			dt.Columns.Add("SignIP").DataType = typeof(string);
			dt.Columns.Add("SignTime").DataType = typeof(DateTime);
			dt.Columns.Add("LastActivityTime").DataType = typeof(DateTime);
			dt.Columns.Add("Os").DataType = typeof(string);
			dt.Columns.Add("Broswer").DataType = typeof(string);
			//PrimaryKey => ID
			dt.PrimaryKey = new DataColumn[] { dt.Columns["ID"] };
			//缓存
			Caches.Set(OnlineTableName, dt, CacheTack.Inporc);
		}

		/// <summary>
		/// 填充记录
		/// </summary>
		/// <param name="dr"></param>
		/// <returns></returns>
		private static Online PopulateOnline(DataRow dr) {
			// Value columns are cast directly, so a DBNull in an int, bool or DateTime column
			// would throw; string columns go through ToString, which turns DBNull into an empty
			// string.
			Online online = new Online();
			online.ID = (int)dr["ID"];
			online.SessionID = dr["SessionID"].ToString();
			online.MemberID = (int)dr["MemberID"];
			online.NickName = dr["NickName"].ToString();
			online.IsHidden = (bool)dr["IsHidden"];
			online.IsAnonymous = (bool)dr["IsAnonymous"];
			online.OnlineIcon = dr["OnlineIcon"].ToString();
			online.LocationText = dr["LocationText"].ToString();
			online.LocationUrl = dr["LocationUrl"].ToString();
			online.SignIP = dr["SignIP"].ToString();
			online.SignTime = (DateTime)dr["SignTime"];
			online.LastActivityTime = (DateTime)dr["LastActivityTime"];
			online.Os = dr["Os"].ToString();
			online.Broswer = dr["Broswer"].ToString();
			return online;
		}

		/// <summary>
		/// 转义过滤表达式中的字符串值
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string EscapeFilterValue(string value) {
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// 查询过滤SQL语句
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		private static string GetSelectSql(OnileQuery query) {
			//匿名用户
			string andSql = "";
			// The bool is concatenated as "True" or "False", giving for example "IsAnonymous =
			// True"; any other comparison value leaves the filter empty, which matches all rows.
			if(query.IsAnonymous == QueryBoolComparison.True) {
				andSql += "IsAnonymous = " + true;
			} else if(query.IsAnonymous == QueryBoolComparison.False) {
				andSql += "IsAnonymous = " + false;
			}
			return andSql;
		}

		/// <summary>
		/// 查询排序条件SQL语句
		/// </summary>
		/// <param name="query"></param>
		/// <returns>SQL语句</returns>
		private static string GetOrderSql(OnileQuery query) {
			// The enum name is used as the column name; for example, SortBy LastActivityTime with
			// Descending gives "LastActivityTime DESC".
			return query.SortBy + (query.Order == SortOrder.Descending ? " DESC" : " ASC");
		}
	}
}
