/*
 * Provides the static entry point for member data by forwarding every call to a MemberProvider.
 * That provider is created lazily on first use from the "MemberProvider" configuration section.
 * Creation is guarded by a lock and a stored failure. PismireRuntime.SystemReset clears all three
 * static fields, so the next call builds the provider again. Create, Update and Delete wrap the
 * provider call in PismireEvents notifications, and the batch methods repeat the single-member
 * operations for each ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using Caltenix;
using Pismire.Utils;
using Pismire.Components;
using Pismire.Passport;
using Pismire.Passport.Authentication;
using Pismire.Querys;

namespace Pismire
{
	/// <summary>
	/// 实现了用户数据访问的方法和属性
	/// </summary>
	public class Members
	{
		//是否已初始化
		private static bool s_Initialized = false;
		//异常信息
		private static Exception s_InitializeException = null;
		//锁定对象
		private static object s_lock = new object();

		private static Providers.MemberProvider m_Provider = null;

		static Members()
		{

			// Subscribing in the static constructor hooks Reset to the runtime once, the first
			// time Members is touched.
			PismireRuntime.SystemReset += Reset;
		}

		static void Reset()
		{
			s_Initialized = false;
			s_InitializeException = null;
			m_Provider = null;
		}

		private static Providers.MemberProvider Provider
		{
			get
			{
				if (m_Provider == null)
				{
					CreateDefaultInstance();
				}

				return m_Provider;
			}
		}

		private static void CreateDefaultInstance()
		{
			if (!s_Initialized)
			{
				// A failure from an earlier attempt is rethrown unchanged, so a broken
				// configuration fails every call the same way until Reset clears it.
				if (s_InitializeException != null)
				{
					throw s_InitializeException;
				}

				lock (s_lock)
				{
					try
					{
						//获取配置节
						Pismire.Helper.Provider.ProviderSectionHandler section = (Pismire.Helper.Provider.ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("MemberProvider");

						//检查默认配置是否正常
						if (section.DefaultProvider == null || section.Providers == null || section.Providers.Count < 1)
						{
							throw new System.Configuration.Provider.ProviderException(ResourceManager.GetString("MemberProviderConfigError"));
						}


						//生成配置
						System.Configuration.ProviderSettings config = null;
						// With several providers, the one whose Name equals DefaultProvider is
						// chosen. With exactly one, it is used whatever DefaultProvider says. For
						// example, providers A and B with default B picks B, while a lone provider
						// A with default B still picks A.
						if (section.Providers.Count > 1)
						{
							foreach (System.Configuration.ProviderSettings setting in section.Providers)
							{
								if (setting.Name == section.DefaultProvider)
								{
									config = setting;
								}
							}
						}
						else
						{
							foreach (System.Configuration.ProviderSettings setting in section.Providers)
							{
								config = setting;
							}
						}

						if (config == null)
						{
							throw new System.Configuration.Provider.ProviderException(ResourceManager.GetString("MemberDefaultProviderConfigError"));
						}


						// The explicit cast means a configured type that is not a MemberProvider
						// throws InvalidCastException here. That exception is stored as the
						// initialization failure like any other.
						m_Provider = (Providers.MemberProvider)Pismire.Helper.Provider.ProvidersHelper.InstantiateProvider(config, typeof(System.Configuration.Provider.ProviderBase));
					}
					catch (System.Exception e)
					{
						s_InitializeException = e;
						throw;
					}


					// The flag is set only after success, so a failed attempt never marks the
					// class initialized.
					s_Initialized = true;
				}
			}

		}


		/// <summary>
		/// 获取匿名用户
		/// </summary>
		public static Member GetAnonymousMember()
		{
			return Provider.GetAnonymousMember();
		}


		/// <summary>
		/// 根据当前用户上下文获取
		/// </summary>
		/// <returns>用户信息</returns>
		public static Member GetMember()
		{
			User user = Pismire.Passport.Users.GetUser();
			// A missing or anonymous user maps to the provider's anonymous member rather than to
			// null.
			if (user == null || user.IsAnonymous)
			{
				return GetAnonymousMember();
			}

			return GetMember(user.ProviderName, user.ProviderUserKey);
		}


		/// <summary>
		/// 根据会员 MemberID 获取 Member
		/// </summary>
		/// <returns>用户信息Member</returns>
		public static Member GetMember(int memberID)
		{
			return Provider.GetMember(memberID);
		}


		/// <summary>
		/// 根据 会员 NickName 获取 Member
		/// </summary>
		/// <returns>返回 Member</returns>
		public static Member GetMember(string nickName)
		{
			return Provider.GetMember(nickName);
		}


		/// <summary>
		/// 根据 会员 ProviderName 提供者名称 和 providerUserKey 提供者标识即 PassportID 获取 Member
		/// </summary>
		/// <param name="providerName">提供者名称</param>
		/// <param name="providerUserKey">提供者标识标识</param>
		public static Member GetMember(string providerName, object providerUserKey)
		{
			return Provider.GetMember(providerName, providerUserKey);
		}

		/// <summary>
		/// 获取用户列表 
		/// </summary>
		/// <param name="query">查询，详细情况请查看 MemberQuery 释义</param>
		/// <returns>返回分页的用户列表</returns>
		public static List<Member> GetMembers(MemberQuery query)
		{
			// This overload asks the provider not to read the total count and discards it. The
			// flag stays false on the caller's query object afterwards.
			query.ReadRecordCount = false;
			int recordCount;
			return Provider.GetMembers(query, out recordCount);

		}

		/// <summary>
		/// 获取用户列表 
		/// </summary>
		/// <param name="query">查询，详细情况请查看 MemberQuery 释义</param>
		/// <param name="recordCount">记录总数</param>
		/// <returns>返回分页的用户列表</returns>
		public static List<Member> GetMembers(MemberQuery query, out int recordCount)
		{
			return Provider.GetMembers(query, out recordCount);
		}


		/// <summary>
		/// 添加前检查应用程序名称是否已经被占用,如果被占用将抛到异常
		/// </summary>
		/// <param name="userName">用户名</param>
		/// <param name="nickName">昵称</param>
		/// <param name="email">邮件</param>
		public static void AddCheck(string userName, string nickName, string email)
		{
			AddCheck(userName, nickName, email, MemberAddCheckType.Full);
		}

		/// <summary>
		/// 添加前检查应用程序名称是否已经被占用,如果被占用将抛到异常
		/// </summary>
		/// <param name="userName">用户名</param>
		/// <param name="nickName">昵称</param>
		/// <param name="email">邮件</param>
		public static void AddCheck(string userName, string nickName, string email, MemberAddCheckType checkType)
		{
			// Full runs both checks with the passport check first, so a user name or email clash
			// is reported before a nickname clash. Each check throws rather than returning a
			// result.
			if (checkType == MemberAddCheckType.OnlyPassport || checkType == MemberAddCheckType.Full)
			{
				//检查通行证
				Pismire.Passport.Users.AddCheck(userName, email);

			}

			if (checkType == MemberAddCheckType.OnlyLocal || checkType == MemberAddCheckType.Full)
			{
				//本地检查
				AddCheckForLocal(nickName);
			}
		}

		/// <summary>
		/// 添加前检查本地应用程序名称是否已经被占用,如果被占用将抛到异常
		/// </summary>
		public static void AddCheckForLocal(string nickName)
		{
			Provider.AddCheckForLocal(nickName);
		}

		/// <summary>
		/// 创建 Member
		/// </summary>
		public static Member Create(Member member, bool createPassport)
		{
			// CheckMe validates before the pre-update event fires, so listeners see only a member
			// that passed validation. The member returned by the provider replaces the argument
			// and is what the post-update event and the caller receive.
			member.CheckMe();

			PismireEvents.MemberUpdatePre(member, ObjectState.Create);
			member = Provider.Create(member, createPassport);
			PismireEvents.MemberUpdated(member, ObjectState.Create);

			return member;
		}

		/// <summary>
		/// 更新 Member
		/// </summary>
		/// <param name="member">会员</param>
		public static Member Update(Member member, params string[] updateFields)
		{
			member.CheckMe();


			PismireEvents.MemberUpdatePre(member, ObjectState.Update);
			member = Provider.Update(member, updateFields);

			PismireEvents.MemberUpdated(member, ObjectState.Update);

			return member;
		}

		/// <summary>
		/// 删除会员
		/// </summary>
		/// <param name="member">会员</param>
		public static void Delete(Member member)
		{
			// The removal event fires only after the provider delete returns without throwing.
			Provider.Delete(member);
			PismireEvents.MemberRemoved(member);
		}

		/// <summary>
		/// 更新会员的上传附件总数，大小等
		/// </summary>
		public static void UpdateUploadInfo(Member member, int uploadSize, bool isDelete)
		{
			Provider.UpdateUploadInfo(member, uploadSize, isDelete);
		}

		/// <summary>
		/// 更新会员的今日发帖或登录信息
		/// </summary>
		public static void UpdateTodayInfo(Member member)
		{
			Provider.UpdateTodayInfo(member);

		}

		/// <summary>
		/// 检查会员是否有权限
		/// </summary>
		public static bool PermissionCheck(Member member, PermissionCheckQuery query)
		{
			return Provider.PermissionCheck(member, query);
		}


		#region 批量处理

		/// <summary>
		/// 删除会员
		/// </summary>
		public static void Delete(params int[] memberIDList)
		{
			foreach (int memberID in memberIDList)
			{
				// Members are deleted one at a time, so an exception partway through leaves the
				// earlier IDs already deleted.
				Delete(GetMember(memberID));
			}
		}

		/// <summary>
		/// 转移会员的用户组
		/// </summary>
		public static void MemberGroupChange(int moveToMemberGroupID, params int[] memberIDList)
		{
			Group group = Groups.GetGroup(moveToMemberGroupID);

			// The target group is checked once before the loop, so a missing group throws before
			// any member changes.
			if (group == null)
			{
				throw new Exception("");
			}

			foreach (int memberID in memberIDList)
			{
				Member member = GetMember(memberID);

				//清空缓存
				IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());

				// Only GroupID and UpdateTime are named as update fields for each member.
				member.GroupID = moveToMemberGroupID;
				member.UpdateTime = DateTime.Now;

				Update(member, Provider.DbFieldName.GroupID, Provider.DbFieldName.UpdateTime);
			}
		}


		#endregion


		internal static List<Role> GetRolesInMember(int memberID, bool isAnonymous)
		{
			return Provider.GetRolesInMember(memberID, isAnonymous);
		}

		internal static Group GetGroupInMember(int groupID, bool isAnonymous)
		{
			// Anonymous users always get the site's anonymous group. A signed-in member whose
			// group ID is below 1, such as 0, falls back to the site default group.
			if (isAnonymous)
			{
				return Groups.GetGroup(PismireRuntime.CurrentSiteSettings.AnonymousGroupID);
			}
			else
			{
				//这里的 groupID 应该从 member 传入
				//这样是为了用户变动时用户头部权限有更新的时间反延
				if (groupID < 1)
				{
					return Groups.GetGroup(PismireRuntime.CurrentSiteSettings.DefaultGroupID);
				}
				else
				{
					return Groups.GetGroup(groupID);
				}
			}
		}

	}
}
