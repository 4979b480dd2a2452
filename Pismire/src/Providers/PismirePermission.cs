/*
 * PermissionProvider that puts a read-through cache in front of PismireDataProvider for
 * permissions and their operation lists. A single permission is cached under an ID key, with a
 * name key registered as an alias of it, so lookups by ID and by application and name reach the
 * same entry. Each write clears the index cache kept for the Permission type, and updates and
 * deletes also drop the cached operation list for that ID. List queries are handed to Datas
 * together with delegates for cache access and database loading.
 */
using System.Configuration.Provider;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using HeyCacher;
using Pismire;
using Pismire.Components;
using Pismire.Querys;
using Pismire.Utils;


namespace Pismire.Providers
{
    /// <summary>
    /// PismirePermission 操作类
    /// </summary>
    public class PismirePermission : PermissionProvider
    {
        #region 公共

        public override Permission.DbFieldName DbFieldName
        {
            get { return PismireDataProvider.Instance().PermissionDbFieldNames; }
        }

        public override Permission GetPermission(int permissionID)
        {
            // A database miss returns null without caching anything, so repeated lookups of a
            // missing ID reach the database each time.
            Permission permission = Cache.Get(permissionID);

            if (permission == null)
            {
                permission = PismireDataProvider.Instance().GetPermission(permissionID);

                if (permission == null)
                    return null;
                
                Cache.Set(permission);
            }

            return permission;
        }

        public override Permission GetPermission(string applicationName, string permissionName)
        {
            // Found through the name alias, so this hits only for a permission that Cache.Set
            // stored, whichever lookup loaded it.
            Permission permission = Cache.Get(applicationName, permissionName);
            
            if (permission == null)
            {
                permission = PismireDataProvider.Instance().GetPermission(applicationName, permissionName);

                if (permission == null)
                    return null;

                Cache.Set(permission);
            }

            return permission;
        }

        /// <summary>
        /// These delegates are bound when the provider object is constructed, so
        /// PismireDataProvider.Instance() is evaluated then and not on each query.
        /// </summary>
        private Datas<Permission, PermissionQuery>.GetCacheHandler GetCacheHandler = Cache.Get;
        private Datas<Permission, PermissionQuery>.SetCacheHandler SetCacheHandler = Cache.Set;
        private Datas<Permission, PermissionQuery>.GetIDsHandler GetIDsHandler = PismireDataProvider.Instance().GetPermissionIDs;
        private Datas<Permission, PermissionQuery>.GetDatasByIDsHandler GetDatasByIDsHandler = PismireDataProvider.Instance().GetPermissions;
        private Datas<Permission, PermissionQuery>.GetDatasByDbHandler GetDatasByDbHandler = PismireDataProvider.Instance().GetPermissions;

        public override List<Permission> GetPermissions(PermissionQuery query, out int recordCount)
        {
            return Datas<Permission, PermissionQuery>.Get(query, out recordCount, GetCacheHandler, SetCacheHandler, GetIDsHandler, GetDatasByIDsHandler, GetDatasByDbHandler);
        }

        public override List<PermissionOperate> GetPermissionOperates(int permissionID)
        {
            // The key combines the application's cache name with the permission's ID key. A null
            // list from the database is returned without being cached.
            string key = OperatesKey(permissionID);
            
            List<PermissionOperate> ops = Caches.Get(key, CacheTack.Normal) as List<PermissionOperate>;
            if (ops == null)
            {
                ops = PismireDataProvider.Instance().GetPermissionOperates(permissionID);                
                
                if (ops == null)                
                    return null;
                Caches.Set(key, ops, CacheTack.Normal);
            }

            return ops;
        }

        private static string OperatesKey(int permissionID)
        {
            string idKey = string.Format(Pismire.Components.Permission.IDKeyFormat, permissionID);
            return string.Format("{0}_PermissionOperates_Key{1}", PismireRuntime.Application.CacheName, idKey);
        }

        public override Permission Create(Permission permission)
        {
            permission = PismireDataProvider.Instance().CreatePermission(permission);
            // Only the index cache is cleared; no single-permission entry exists until the new
            // permission is first read.
            IndexCacheManage<int>.ClearIndex(typeof(Permission).ToString());

            return permission;
        }

        public override Permission Update(Permission permission, params string[] updateFields)
        {
            // The cache is refreshed with the object passed in before the database update runs.
            // The method returns the object the data provider gives back.
            Cache.Set(permission);
            Caches.Remove(OperatesKey(permission.ID), CacheTack.Normal);
            IndexCacheManage<int>.ClearIndex(typeof(Permission).ToString());
            permission = PismireDataProvider.Instance().UpdatePermission(permission, updateFields);

            return permission;
        }

        public override void Delete(Permission permission, bool deleteChildPermissions)
        {
            // 子权限随之删除时, 其缓存也一并清除
            if (deleteChildPermissions)
            {
                // Each child is handled by this same method, so deeper descendants are removed
                // first. Each level calls DeletePermission with deleteChildPermissions true for
                // its own subtree.
                foreach (Permission child in permission.ChildPermissions)
                {
                    Delete(child, true);
                }
            }
            // Removes the ID-keyed entry, then the operation list and index caches, all before the
            // database delete.
            Cache.Remove(permission.ID);
            Caches.Remove(OperatesKey(permission.ID), CacheTack.Normal);
            IndexCacheManage<int>.ClearIndex(typeof(Permission).ToString());
            PismireDataProvider.Instance().DeletePermission(permission, deleteChildPermissions);
        }
        #endregion

        #region 类型
        
        /// <summary>
        /// 缓存管理
        /// </summary>
        public class Cache
        {
            public static Permission Get(int permissionID)
            {
                string key = string.Format(Permission.IDKeyFormat, permissionID);
                return Caches.Get(key, CacheTack.Normal) as Permission;                
            }

            public static Permission Get(string applicationName, string permissionName)
            {
                string key = string.Format(Permission.NameKeyFormat, applicationName, permissionName);
                // The name key is only an alias and is first turned into the ID key. A null or
                // empty result means the permission is not cached.
                key = Caches.GetKeyByAliasName(key);
                if (!string.IsNullOrEmpty(key))
                {
                    return Caches.Get(key, CacheTack.Normal) as Permission;
                }

                return null;
            }

            public static void Set(Permission permission)
            {
                if (permission != null)
                {
                    string idKey = string.Format(Permission.IDKeyFormat, permission.ID);
                    string nameKey = string.Format(Permission.NameKeyFormat, permission.ApplicationName, permission.Name);

                    Caches.Set(idKey, permission, CacheTack.Normal);
                    // Registering the name key as an alias of the ID key keeps one cached copy
                    // reachable both ways; a null permission is ignored.
                    Caches.SetAliasName(idKey, nameKey);
                }
            }

            public static void Remove(int permissionID)
            {                
                string idKey = string.Format(Permission.IDKeyFormat, permissionID);
                Caches.Remove(idKey, CacheTack.Normal);
            }

            public static void Remove(string applicationName, string permissionName)
            {
                string nameKey = string.Format(Permission.NameKeyFormat, applicationName, permissionName);
                nameKey = Caches.GetKeyByAliasName(nameKey);
                Caches.Remove(nameKey, CacheTack.Normal);
            }
        }

        #endregion

    }
}
