/*
 * Abstract base for stores that track online users. Entries are looked up by online ID, session ID
 * or member ID, listed through OnileQuery with paging and a total count, updated with SetOnline
 * and purged with Clear. Its only concrete behaviour is reading a TimeOut setting, which is 30
 * unless configured.
 */
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Collections.Specialized;

using Pismire.Components;
using Pismire.Querys;

namespace Pismire.Providers
{
	/// <summary>
	/// 在线会员的 Provider 的抽象类
	/// </summary>
	public abstract class OnlineProvider : ProviderBase
	{
		private int m_TimeOut = 30;
		/// <summary>
		/// 获取超时值，默认为 30
		/// </summary>
		public int TimeOut
		{
			get
			{
				return m_TimeOut;
			}
		}

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);

			// A null config or a missing key keeps the default of 30.
			if (config != null)
			{
				if (config["TimeOut"] != null)
				{
					// int.Parse throws FormatException for a non-numeric TimeOut such as "30m".
					// The key is removed once it has been read.
					m_TimeOut = int.Parse(config["TimeOut"]);
					config.Remove("TimeOut");
				}
			}
		}

		/// <summary>
		/// 根据在线标识获取 Online
		/// </summary>
		/// <param name="onlineID">在线标识</param>
		public abstract Online GetOnline(int onlineID);

		/// <summary>
		/// 根据会话session标识获取 Online
		/// </summary>
		/// <param name="sessionID">会话标识</param>
		public abstract Online GetOnline(string sessionID);

		/// <summary>
		/// 根据memberID获取 Online
		/// </summary>
		public abstract Online GetOnlineByMemberID(int memberID);

		/// <summary>
		/// 获取记录数，看 OnileQuery
		/// </summary>
		/// <param name="query">查询，详细情况请查看 OnileQuery 释义</param>
		/// <returns>记录数</returns>
		public abstract int RecordCount(OnileQuery query);

		/// <summary>
		/// 根据在线查询获取 Online
		/// </summary>
		/// <param name="query">查询，详细情况请查看 OnileQuery 释义</param>
		/// <param name="recordCount">记录总数</param>
		/// <returns>返回分页的在线用户列表</returns>
		public abstract List<Online> GetOnlines(OnileQuery query,out int recordCount);

		/// <summary>
		/// 更新在线的 Online
		/// </summary>
		/// <param name="online">在线会员</param>
		/// <returns>Online</returns>
		public abstract Online SetOnline(Online online);

		/// <summary>
		/// 清理无效的在线会员
		/// </summary>
		public abstract void Clear();
	}
}
