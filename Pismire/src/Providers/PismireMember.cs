/*
 * Serves members through a read-through cache in front of the data provider. Single-member reads
 * try the nested Cache helper first. That helper stores each member under an ID key and points
 * nickname and user-key aliases at it. On a miss the member is loaded from the data provider and
 * then cached. List reads go through Datas.Get with five handlers bound to the cache helper and
 * the data provider. Create, Update and Delete clear every cached ID index for the Member type, so
 * the next list query rebuilds its index.
 */
using System;
using System.Collections.Generic;
using HeyCacher;
using Pismire.Components;
using Pismire.Passport;
using Pismire.Querys;
using Pismire.Utils;

namespace Pismire.Providers
{
    /// <summary>
    /// 会员提供者: 先读缓存, 再读数据层
    /// </summary>
    public class PismireMember : MemberProvider
    {
        /// <summary>
        /// The five handlers are bound once per instance, to the data provider instance returned at
        /// construction. GetMembers hands all five to Datas.Get, which calls the cache pair for
        /// each ID and the provider methods for index IDs, ID batches or a direct query.
        /// </summary>
        Datas<Member, MemberQuery>.GetCacheHandler GetCacheHandler = new Datas<Member, MemberQuery>.GetCacheHandler(Cache.Get);

        Datas<Member, MemberQuery>.SetCacheHandler SetCacheHandler = new Datas<Member, MemberQuery>.SetCacheHandler(Cache.Set);

        Datas<Member, MemberQuery>.GetIDsHandler GetIDsHandler = new Datas<Member, MemberQuery>.GetIDsHandler(PismireDataProvider.Instance().GetMemberIDs);

        Datas<Member, MemberQuery>.GetDatasByIDsHandler GetDatasByIDsHandler = new Datas<Member, MemberQuery>.GetDatasByIDsHandler(PismireDataProvider.Instance().GetMembers);

        Datas<Member, MemberQuery>.GetDatasByDbHandler GetDatasByDbHandler = new Datas<Member, MemberQuery>.GetDatasByDbHandler(PismireDataProvider.Instance().GetMembers);

        public PismireMember()
        {
        }

        public override Member.DbFieldName DbFieldName
        {
            get
            {
                return PismireDataProvider.Instance().MemberDbFieldNames;
            }
        }

        /// <summary>
        /// 会员缓存协助类
        /// </summary>
        public class Cache
        {
            public static Member Get(int memberID)
            {
                return Caches.Get(string.Format(Member.IDKeyFormat, memberID), CacheTack.Normal) as Member;
            }
            public static Member Get(string nickName)
            {
                // 昵称改过后旧昵称的别名仍指向该会员
                Member member = GetByAliasName(string.Format(Member.NickNameKeyFormat, nickName));
                // Returns the cached member only when its current NickName equals the requested
                // one. For a stale alias it returns null, which makes GetMember(string) read the
                // data provider.
                return member != null && member.NickName == nickName ? member : null;
            }
            public static Member GetByUserKey(object providerUserKey)
            {
                return GetByAliasName(string.Format(Member.UserKeyFormat, providerUserKey));
            }
            private static Member GetByAliasName(string aliasName)
            {
                string key = Caches.GetKeyByAliasName(aliasName);
                if (!string.IsNullOrEmpty(key))
                {
                    return Caches.Get(key, CacheTack.Normal) as Member;
                }
                return null;
            }
            public static void Set(Member member)
            {
                if (member != null)
                {
                    string key = string.Format(Member.IDKeyFormat, member.ID);
                    Caches.Set(key, member, CacheTack.Normal);
                    // Both aliases map to the ID key instead of holding the member, so all three
                    // lookups share one cached object. A null member is ignored.
                    Caches.SetAliasName(key, string.Format(Member.NickNameKeyFormat, member.NickName), string.Format(Member.UserKeyFormat, member.UserProviderKey));
                }
            }
            public static void Remove(int memberID)
            {
                Caches.Remove(string.Format(Member.IDKeyFormat, memberID), CacheTack.Normal);
            }
        }

        public override Member GetMember(int memberID)
        {
            // A miss loads the member from the data provider and caches it. A member that is not
            // found is not cached, so every lookup of a missing ID reaches the data provider.
            Member member = Cache.Get(memberID);
            if (member == null)
            {
                member = PismireDataProvider.Instance().GetMember(memberID);
                if (member == null)
                {
                    return null;
                }
                Cache.Set(member);
            }
            return member;
        }

        public override Member GetMember(string nickName)
        {
            Member member = Cache.Get(nickName);
            if (member == null)
            {
                member = PismireDataProvider.Instance().GetMember(nickName);
                if (member == null)
                {
                    return null;
                }
                Cache.Set(member);
            }
            return member;
        }

        public override Member GetMember(string providerName, object providerUserKey)
        {
            Member member = Cache.GetByUserKey(providerUserKey);
            // A cached member with the same user key but another provider name counts as a miss,
            // and the data provider is asked with both values.
            if (member == null || member.UserProviderName != providerName)
            {
                member = PismireDataProvider.Instance().GetMember(providerName, providerUserKey);
                if (member == null)
                {
                    return null;
                }
                Cache.Set(member);
            }
            return member;
        }

        public override List<Member> GetMembers(MemberQuery query, out int recordCount)
        {
            return Datas<Member, MemberQuery>.Get(query, out recordCount,
                GetCacheHandler, SetCacheHandler, GetIDsHandler, GetDatasByIDsHandler, GetDatasByDbHandler);
        }

        public override void AddCheckForLocal(string nickName)
        {
            PismireDataProvider.Instance().AddCheckForLocal(nickName);
        }

        /// <summary>
        /// 创建会员, createPassport 为真时先创建其通行证用户
        /// </summary>
        public override Member Create(Member member, bool createPassport)
        {
            // With createPassport the passport user is created first. Its provider name and key
            // are copied onto the member before the member row is written, so the row links to
            // that user.
            if (createPassport)
            {
                User user = Users.CreateUser(member.User);
                member.UserProviderName = user.ProviderName;
                member.ChangeUserProviderKey(user.ProviderUserKey);
                member.User = user;
            }
            member = PismireDataProvider.Instance().CreateMember(member);
            // Any cached member ID list may now lack the new member, so every member index is
            // dropped. The new member itself is not cached here.
            IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());
            return member;
        }

        public override Member Update(Member member, params string[] updateFields)
        {
            // The cache gets the changed object and the indexes are cleared before the data
            // provider writes, since the changed fields may move the member within sorted or
            // filtered lists.
            Cache.Set(member);
            IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());
            member = PismireDataProvider.Instance().UpdateMember(member, updateFields);
            return member;
        }

        public override void Delete(Member member)
        {
            Cache.Remove(member.ID);
            IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());
            PismireDataProvider.Instance().DeleteMember(member);
        }

        /// <summary>
        /// 更新会员上传的总大小和今日上传数
        /// </summary>
        public override void UpdateUploadInfo(Member member, int uploadSize, bool isDelete)
        {
            if (isDelete)
            {
                // Example: with UploadSize 100 and uploadSize 30, a delete gives 70 and leaves
                // UploadOnToday unchanged, while an upload gives 130 and raises UploadOnToday by
                // one.
                member.UploadSize -= uploadSize;
            }
            else
            {
                member.UploadSize += uploadSize;
                member.UploadOnToday++;
            }
            member.UpdateTime = DateTime.Now;
            Update(member, DbFieldName.UploadSize, DbFieldName.UploadOnToday, DbFieldName.UpdateTime);
        }

        /// <summary>
        /// 更新会员的今日信息: 日期变了则今日上传数从零算起
        /// </summary>
        public override void UpdateTodayInfo(Member member)
        {
            // Compares calendar dates only. An UpdateTime of yesterday at 23:59 resets the day
            // count at 00:01 today, while an earlier time on the same day keeps it.
            if (member.UpdateTime.Date != DateTime.Today)
            {
                member.UploadOnToday = 0;
            }
            member.UpdateTime = DateTime.Now;
            Update(member, DbFieldName.UploadOnToday, DbFieldName.UpdateTime);
        }

        /// <summary>
        /// 会员的任一角色有此权限即有权限
        /// </summary>
        public override bool PermissionCheck(Member member, PermissionCheckQuery query)
        {
            // Stops at the first role that passes. A member with an empty role list gets false.
            return member.Roles.Exists(delegate(Role role) { return Roles.PermissionCheck(role, query); });
        }

        internal override List<Role> GetRolesInMember(int memberID, bool isAnonymous)
        {
            // Anonymous visitors get the site's anonymous roles, and memberID is not used.
            if (isAnonymous)
            {
                return Roles.GetRoles(PismireRuntime.CurrentSiteSettings.AnonymousRolesID);
            }
            // 没有角色的会员取站点的默认角色, 如同没有用户组时取默认用户组
            List<int> roleIDs = PismireDataProvider.Instance().GetRolesIDsInMember(memberID);
            return Roles.GetRoles(roleIDs.Count > 0 ? roleIDs.ToArray() : PismireRuntime.CurrentSiteSettings.DefaultRolesID);
        }
    }
}
