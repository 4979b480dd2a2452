/*
 * Provides group data by putting a per-ID cache in front of the data provider. GetGroup checks the
 * cache before the database and caches what it loads. GetGroups hands Datas<Group, GroupQuery>.Get
 * five delegates: cache read, cache write, ID query, loading by IDs and loading from the database.
 * Create, Update and Delete call the data provider and clear the index cache kept under the Group
 * type name; Delete also drops the cached entries of members in the deleted group.
 */
using System.Collections.Generic;
using HeyCacher;
using Pismire.Components;
using Pismire.Querys;
using Pismire.Utils;

namespace Pismire.Providers
{
    public class PismireGroup : GroupProvider
    {
        /// <summary>
        /// These delegates are built once per provider instance and reused on every GetGroups call.
        /// The two that target PismireDataProvider bind to the instance returned at construction
        /// time.
        /// </summary>
        Datas<Group, GroupQuery>.GetCacheHandler GetCacheHandler = new Datas<Group, GroupQuery>.GetCacheHandler(Cache.Get);

        Datas<Group, GroupQuery>.SetCacheHandler SetCacheHandler = new Datas<Group, GroupQuery>.SetCacheHandler(Cache.Set);

        Datas<Group, GroupQuery>.GetIDsHandler GetIDsHandler = new Datas<Group, GroupQuery>.GetIDsHandler(PismireDataProvider.Instance().GetGroupIDs);

        Datas<Group, GroupQuery>.GetDatasByIDsHandler GetDatasByIDsHandler = new Datas<Group, GroupQuery>.GetDatasByIDsHandler(GetGroupsByIDs);

        Datas<Group, GroupQuery>.GetDatasByDbHandler GetDatasByDbHandler = new Datas<Group, GroupQuery>.GetDatasByDbHandler(PismireDataProvider.Instance().GetGroups);

        public PismireGroup()
        {
        }
        
        public override Group.DbFieldName DbFieldName
        {
            get
            {
                return PismireDataProvider.Instance().GroupDbFieldNames;
            }
        }

        /// <summary>
        /// 用户组缓存协助类
        /// </summary>
        public class Cache
        {
            public static Group Get(int groupID)
            {
                // The key comes from Group.IDKeyFormat and the ID; a missing entry, or a value of
                // another type, yields null.
                return Caches.Get(string.Format(Group.IDKeyFormat, groupID), CacheTack.Normal) as Group;
            }
            public static void Set(Group group)
            {
                // Null groups are ignored, so callers may pass a failed lookup result straight in.
                if (group != null)
                {
                    string key = string.Format(Group.IDKeyFormat, group.ID);
                    Caches.Set(key, group, CacheTack.Normal);
                }
            }
            public static void Remove(int groupID)
            {
                Caches.Remove(string.Format(Group.IDKeyFormat, groupID), CacheTack.Normal);
            }
        }

        /// <summary>
        /// 取得用户组
        /// </summary>
        /// <param name="groupID">用户组Id</param>
        /// <returns></returns>
        public override Group GetGroup(int groupID)
        {
            // On a miss the record is loaded and then cached. An ID with no record is not cached,
            // so each request for it reaches the database again.
            Group group = Cache.Get(groupID);
            if (group == null)
            {
                group = PismireDataProvider.Instance().GetGroup(groupID);
                if (group == null)
                {
                    return null;
                }
                Cache.Set(group);
            }
            return group;
        }

        /// <summary>
        /// 列表中的用户组逐个读取完整记录再缓存: 数据层按编号批量读取时只取编号和名称
        /// </summary>
        private static List<Group> GetGroupsByIDs(params int[] groupIDs)
        {
            // Loads each ID one at a time through the data provider's GetGroup, keeps the input
            // order and drops IDs with no record. For example, IDs 3, 9, 4 with no group 9 give
            // groups 3 and 4.
            return new List<int>(groupIDs).ConvertAll(PismireDataProvider.Instance().GetGroup).FindAll(delegate(Group group) { return group != null; });
        }

        public override List<Group> GetGroups(GroupQuery query, out int recordCount)
        {
            return Datas<Group, GroupQuery>.Get(query, out recordCount, 
                GetCacheHandler, SetCacheHandler, GetIDsHandler, GetDatasByIDsHandler, GetDatasByDbHandler);
        }

        #region Create

        public override Group Create(Group group)
        {
            group = PismireDataProvider.Instance().CreateGroup(group);
            // Only the Group index cache is cleared here. The new group enters the per-ID cache on
            // its first GetGroup.
            IndexCacheManage<int>.ClearIndex(typeof(Group).ToString());
            return group;
        }

        #endregion

        #region Update

        public override Group Update(Group group, params string[] updateFields)
        {
            // The cache is set from the passed object before the database update runs, so it holds
            // the caller's object rather than the value UpdateGroup returns.
            Cache.Set(group);
            IndexCacheManage<int>.ClearIndex(typeof(Group).ToString());
            group = PismireDataProvider.Instance().UpdateGroup(group, updateFields);
            return group;
        }

        #endregion

        #region Delete
        
        public override void Delete(Group group, Group memberMoveToGroup)
        {
            // The cache entry and the index are cleared first. Member IDs are then read while the
            // members still belong to this group, before DeleteGroup runs.
            Cache.Remove(group.ID);
            IndexCacheManage<int>.ClearIndex(typeof(Group).ToString());
            // 该组的会员移到别的组: 清除其缓存
            MemberQuery query = new MemberQuery();
            query.GroupID = group.ID;
            foreach (int memberID in PismireDataProvider.Instance().GetMemberIDs(query))
            {
                PismireMember.Cache.Remove(memberID);
            }
            // The Member index cache is cleared as well, because those members change group.
            IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());
            PismireDataProvider.Instance().DeleteGroup(group, memberMoveToGroup);
        }

        #endregion
    }
}
