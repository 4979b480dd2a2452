/*
 * Gives static access to the configured role provider. The provider is created on first use from
 * the RoleProvider configuration section under a lock and kept in a static field. A failed
 * creation is stored and rethrown on later uses. A SystemReset event clears the provider, the flag
 * and any stored failure, so the next call reads the configuration again. Create and Update check
 * the role and raise events before and after the provider call. Delete raises one event after its
 * call, and the read methods pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;

using Pismire.Components;
using Pismire.Events;
using Pismire.Querys;
using Pismire.Providers;

namespace Pismire
{
    public class Roles
    {
        private static bool s_Initialized = false;
        private static Exception s_InitializeException = null;
        private static object s_lock = new object();
        private static RoleProvider m_Provider = null;

        /// <summary>
        /// Runs once, so every later SystemReset discards the provider.
        /// </summary>
        static Roles()
        {
            PismireRuntime.SystemReset += new SystemResetHandler(Reset);
        }

        private static void Reset()
        {
            s_Initialized = false;
            s_InitializeException = null;
            m_Provider = null;
        }

        private static RoleProvider Provider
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
            // Checked outside the lock. After a success, every call returns here.
            if (s_Initialized)
                return;

            // A stored failure is rethrown as is until a SystemReset clears it, so the
            // configuration is not read again after an error.
            if (s_InitializeException != null)
                throw s_InitializeException;

            lock (s_lock)
            {
                try
                {
                    Pismire.Helper.Provider.ProviderSectionHandler section = (Pismire.Helper.Provider.ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("RoleProvider");
                    // A missing default name or an empty provider list throws before any
                    // selection.
                    if (section.DefaultProvider == null || section.Providers == null || section.Providers.Count < 1)
                    {
                        throw new ProviderException(Pismire.Utils.ResourceManager.GetString("RoleProviderConfigError"));
                    }

                    ProviderSettings settings = null;

                    // With several providers, the one whose Name equals DefaultProvider is used,
                    // the last one if names repeat. With exactly one provider, it is used whatever
                    // its name.
                    if (section.Providers.Count > 1)
                    {
                        foreach (ProviderSettings p in section.Providers)
                        {
                            if (p.Name == section.DefaultProvider)
                                settings = p;
                        }
                    }
                    else
                    {
                        foreach (ProviderSettings p in section.Providers)
                        {
                            settings = p;
                        }
                    }

                    if (settings == null)
                    {
                        throw new ProviderException(Pismire.Utils.ResourceManager.GetString("RoleDefaultProviderConfigError"));
                    }

                    m_Provider = (RoleProvider)Pismire.Helper.Provider.ProvidersHelper.InstantiateProvider(settings, typeof(ProviderBase));

                }
                catch (Exception e)
                {
                    // Kept so later calls fail the same way without retrying.
                    s_InitializeException = e;
                    throw;
                }

                s_Initialized = true;
            }
        }

        #region Methods

        public static Role GetRole(int roleID)
        {
            return Provider.GetRole(roleID);
        }

        public static Role GetRole(string roleName)
        {
            return Provider.GetRole(roleName);
        }

        /// <summary>
        /// 根据角色编号取得角色
        /// </summary>
        /// <param name="roleIDs"></param>
        /// <returns></returns>
        public static List<Role> GetRoles(params int[] roleIDs)
        {
            return Provider.GetRoles(roleIDs);
        }

        /// <summary>
        /// 取得角色
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static List<Role> GetRoles(RolesQuery query)
        {
            // This changes the caller's query object, which keeps ReadRecordCount false
            // afterwards. The count is discarded.
            query.ReadRecordCount = false;
            int recordCount;
            return GetRoles(query, out recordCount);
        }

        /// <summary>
        /// 取得角色
        /// </summary>
        /// <param name="query"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public static List<Role> GetRoles(RolesQuery query, out int recordCount)
        {
            return Provider.GetRoles(query, out recordCount);
        }

        public static Role Create(Role role)
        {
            // CheckMe runs before any event, so an invalid role raises no events and never reaches
            // the provider.
            role.CheckMe();
            PismireEvents.RoleUpdatePre(role, ObjectState.Create);
            role = Provider.Create(role);
            PismireEvents.RoleUpdated(role, ObjectState.Create);
            return role;
        }

        public static Role Update(Role role, params string[] updateFields)
        {
            try
            {
                role.CheckMe();
            }
            catch
            {
                // CheckMe 改过被拒的值: 缓存中的同一对象不再可信, 下次从数据库读取
                PismireRole.Cache.Remove(role.ID);
                throw;
            }
            PismireEvents.RoleUpdatePre(role, ObjectState.Update);
            role = Provider.Update(role, updateFields);
            PismireEvents.RoleUpdated(role, ObjectState.Update);
            return role;
        }

        /// <summary>
        /// There is no validation or pre-event here. RoleRemoved is raised only after the provider
        /// returns without throwing.
        /// </summary>
        public static void Delete(Role role)
        {
            Provider.Delete(role);
            PismireEvents.RoleRemoved(role);
        }

        /// <summary>
        /// 检查角色是否有权限
        /// </summary>
        public static bool PermissionCheck(Role role, PermissionCheckQuery query)
        {
            return Provider.PermissionCheck(role, query);
        }

        #endregion
    }
}
