/*
 * Implements the role provider by combining PismireDataProvider database calls with HeyCacher
 * caching. Single-role reads check the nested Cache class first and fill it from the database on a
 * miss. List reads hand the Datas helper a set of delegates for cache access and database loading.
 * Writes go to the database and clear the role index cache so that cached lists are rebuilt. Cache
 * stores each role once under an ID key and registers a name alias pointing at it, so a role can
 * be found either way.
 */
namespace Pismire.Providers
{
    using System;
    using System.Configuration.Provider;
    using System.Collections.Generic;

    using Pismire.Components;
    using HeyCacher;
    using Pismire.Querys;
    using Pismire.Utils;
    using Pismire;

    public class PismireRole : RoleProvider
    {
        #region Constructors

        public PismireRole()
        {
        }

        #endregion Constructors

        #region override

        /// <summary>
        /// Column names come from the data provider's RoleDbFieldNames instance.
        /// </summary>
        public override Role.DbFieldName DbFieldName
        {
            get
            {
                return PismireDataProvider.Instance().RoleDbFieldNames;
            }
        }

        /// <summary>
        /// 根据角色编号读取一个角色, 如果缓存中没有读到，则直接读数据库
        /// </summary>
        /// <param name="roleID">角色编号</param>
        /// <returns>角色</returns>
        public override Role GetRole(int roleID)
        {
            // A cache-aside read: a miss goes to the database and a found role is cached. A role
            // that does not exist is not cached, so every lookup for it reaches the database
            // again.
            Role role = Cache.Get(roleID);
            if (role == null)
            {
                role = PismireDataProvider.Instance().GetRole(roleID);
                if (role == null)
                {
                    return null;
                }

                Cache.Set(role);
            }

            return role;
        }

        /// <summary>
        /// 根据角色名读取一个角色
        /// </summary>
        /// <param name="roleName">角色名</param>
        /// <returns>角色</returns>
        public override Role GetRole(string roleName)
        {
            // Same pattern keyed by name; Cache.Get(string) resolves the name alias to the ID key.
            Role role = Cache.Get(roleName);
            if (role == null)
            {
                role = PismireDataProvider.Instance().GetRole(roleName);
                if (role == null)
                {
                    return null;
                }

                Cache.Set(role);
            }

            return role;
        }

        /// <summary>
        /// 获得角色对象列表
        /// </summary>
        /// <param name="query">RolesQuery</param>
        /// <param name="recordCount">总行数</param>
        /// <returns>角色列表</returns>
        public override List<Role> GetRoles(RolesQuery query, out int recordCount)
        {
            // Datas runs the query with these handlers and reports recordCount through its out
            // parameter.
            return Datas<Role,RolesQuery>.Get(query, out recordCount, GetCacheHandler, SetCacheHandler, GetIDsHandler, GetDatasByIDsHandler, GetDatasByDbHandler);
        }

        /// <summary>
        /// 根据角色编号值来获得角色列表
        /// </summary>
        /// <param name="roleIDs">角色编号</param>
        /// <returns>角色列表</returns>
        public override List<Role> GetRoles(params int[] roleIDs)
        {
            return Datas<Role,RolesQuery>.Get(roleIDs, GetCacheHandler, SetCacheHandler, GetDatasByIDsHandler);
        }

        /// <summary>
        /// 创建一个角色
        /// </summary>
        /// <param name="role">Role</param>
        /// <returns>角色对象</returns>
        public override Role Create(Role role)
        {
            role = PismireDataProvider.Instance().CreateRole(role);
            // Only the index cache for the Role type is cleared; the new role enters the entity
            // cache only when it is first read.
            IndexCacheManage<int>.ClearIndex(typeof(Role).ToString());
            return role;
        }

        /// <summary>
        /// 更新一个角色
        /// </summary>
        /// <param name="role">Role</param>
        /// <param name="updateFields">更新字段，如果此参数为空，则更新表的所有字段</param>
        /// <returns>角色对象</returns>
        public override Role Update(Role role, params string[] updateFields)
        {
            //设置缓存
            Cache.Set(role);

            // The caller's object is cached before the database update and the index is cleared.
            // The role returned by UpdateRole is not cached.
            IndexCacheManage<int>.ClearIndex(typeof(Role).ToString());

            role = PismireDataProvider.Instance().UpdateRole(role, updateFields);

            return role;
        }

        /// <summary>
        /// 删除一个角色
        /// </summary>
        /// <param name="role">角色</param>
        public override void Delete(Role role)
        {
            //清除缓存
            Cache.Remove(role.ID);
            // Only the ID entry is removed here; the name alias is not touched.
            IndexCacheManage<int>.ClearIndex(typeof(Role).ToString());

            PismireDataProvider.Instance().DeleteRole(role);
        }

        /// <summary>
        /// PermissionCheck
        /// </summary>
        /// <param name="role">Role</param>
        /// <param name="query">PermissionCheckQuery</param>
        /// <returns>是否有权限</returns>
        public override bool PermissionCheck(Role role, PermissionCheckQuery query)
        {
            // One cache key per role and permission key. For example, CacheName App, role 3 and
            // key edit give App_PermissionCheck_RoleID3_Keyedit.
            string key = string.Format("{0}_PermissionCheck_RoleID{1}_Key{2}"
                , PismireRuntime.Application.CacheName, role.ID, query.Key);

            object cached = Caches.Get(key, CacheTack.Index);

            // Both true and false results are cached, and the type test ignores any non-bool value
            // stored under the key.
            if (cached != null && cached is bool)
            {
                return (bool)cached;
            }

            bool hasPermission = PismireDataProvider.Instance().PermissionCheck(role, query);
            Caches.Set(key, hasPermission, CacheTack.Index);

            //设置对角色key的依赖
            string roleKey = Cache.GetKey(role.ID);
            // Links this result to the role's ID key from Cache.GetKey.
            Caches.SetDependency(key, roleKey);

            return hasPermission;
        }

        #endregion override

        #region Delegate

        /// <summary>
        /// Instance field initializers run when a PismireRole is constructed, binding the three
        /// database handlers to the PismireDataProvider instance returned at that moment. The two
        /// GetRoles bindings pick different overloads by delegate signature.
        /// </summary>
        private Datas<Role, RolesQuery>.GetCacheHandler GetCacheHandler = Cache.Get;
        private Datas<Role, RolesQuery>.SetCacheHandler SetCacheHandler = Cache.Set;
        private Datas<Role, RolesQuery>.GetIDsHandler GetIDsHandler = PismireDataProvider.Instance().GetRoleIDs;
        private Datas<Role, RolesQuery>.GetDatasByIDsHandler GetDatasByIDsHandler = PismireDataProvider.Instance().GetRoles;
        private Datas<Role, RolesQuery>.GetDatasByDbHandler GetDatasByDbHandler = PismireDataProvider.Instance().GetRoles;

        #endregion Delegate

        /// <summary>
        /// 角色缓存
        /// </summary>
        public class Cache
        {
            /// <summary>
            /// 根据角色 Id 获得角色缓存 Key
            /// </summary>
            /// <param name="roleID">角色 Id</param>
            /// <returns>角色缓存 Key</returns>
            public static string GetKey(int roleID)
            {
                // For example, with IDKeyFormat ending in Roles_ID{0}, role 12 gives a key ending
                // in Roles_ID12.
                return string.Format(Role.IDKeyFormat, roleID);
            }

            /// <summary>
            /// 根据角色 Id 从缓存中获得角色
            /// </summary>
            /// <param name="roleID">角色 Id</param>
            /// <returns>角色</returns>
            public static Role Get(int roleID)
            {
                return Caches.Get(GetKey(roleID), CacheTack.Normal) as Role;
            }

            /// <summary>
            /// 根据角色 RolesName 从缓存中获得角色
            /// </summary>
            /// <param name="roleName">角色 RolesName</param>
            /// <returns>角色</returns>
            public static Role Get(string roleName)
            {
                // The formatted name is an alias, not a stored key; GetKeyByAliasName turns it
                // into the ID key.
                string key = Caches.GetKeyByAliasName(string.Format(Role.NameKeyFormat, roleName));
                if (!string.IsNullOrEmpty(key))
                {
                    // 角色名改过后旧名的别名仍指向该角色
                    Role role = Caches.Get(key, CacheTack.Normal) as Role;
                    return role != null && role.Name == roleName ? role : null;
                }
                else
                    return null;
            }

            /// <summary>
            /// 设置角色缓存
            /// </summary>
            /// <param name="role">角色</param>
            public static void Set(Role role)
            {
                // Null roles are ignored. The role is stored once under its ID key, and its
                // current name is then registered as an alias of that key.
                if (role != null)
                {
                    string key = GetKey(role.ID);
                    string aliasName = string.Format(Role.NameKeyFormat, role.Name);

                    Caches.Set(key, role, CacheTack.Normal);
                    Caches.SetAliasName(key, aliasName);
                }
            }

            /// <summary>
            /// 清理缓存
            /// </summary>
            /// <param name="roleID">角色 Id</param>
            public static void Remove(int roleID)
            {
                string key = GetKey(roleID);
                if (!string.IsNullOrEmpty(key))
                {
                    Caches.Remove(key, CacheTack.Normal);
                }
            }

            /// <summary>
            /// 清理缓存
            /// </summary>
            /// <param name="roleName">角色名</param>
            public static void Remove(string roleName)
            {
                // Resolves the name alias to the ID key and removes the role stored there.
                string key = string.Format(Role.NameKeyFormat, roleName);
                key = Caches.GetKeyByAliasName(key);
                if (!string.IsNullOrEmpty(key))
                {
                    Caches.Remove(key, CacheTack.Normal);
                }
            }
        }
    }
}
