/*
 * Static access point for permission data, built on the same pattern as Groups. Calls go to a
 * PermissionProvider that is created on first use from the "PermissionProvider" configuration
 * section and dropped again on a system reset. Unlike Groups, Create, Update and Delete pass
 * straight to the provider, with no CheckMe call and no events.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;

using Pismire.Components;
using Pismire.Events;
using Pismire.Querys;
using Pismire.Providers;

namespace Pismire
{
    public class Permissions
    {
        private static bool s_Initialized = false;
        private static Exception s_InitializeException = null;
        private static object s_lock = new object();
        private static PermissionProvider m_Provider = null;

        /// <summary>
        /// Subscribes Reset once, when the type is first used, so a runtime reset forces the
        /// configuration to be read again.
        /// </summary>
        static Permissions()
        {
            PismireRuntime.SystemReset += new SystemResetHandler(Reset);
        }

        private static void Reset()
        {
            s_Initialized = false;
            s_InitializeException = null;
            m_Provider = null;
        }

        private static PermissionProvider Provider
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

        /// <summary>
        /// Loads the provider once and stores any failure, rethrowing it until Reset. With several
        /// configured providers, the last one whose name matches DefaultProvider is used; with
        /// exactly one, that provider is used regardless of its name.
        /// </summary>
        private static void CreateDefaultInstance()
        {
            if (s_Initialized)
                return;

            if (s_InitializeException != null)
                throw s_InitializeException;

            lock (s_lock)
            {
                try
                {
                    Pismire.Helper.Provider.ProviderSectionHandler section = (Pismire.Helper.Provider.ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("PermissionProvider");
                    if (section.DefaultProvider == null || section.Providers == null || section.Providers.Count < 1)
                    {
                        throw new ProviderException(Pismire.Utils.ResourceManager.GetString("PermissionProviderConfigError"));
                    }

                    System.Configuration.ProviderSettings settings = null;

                    if (section.Providers.Count > 1)
                    {
                        foreach (System.Configuration.ProviderSettings p in section.Providers)
                        {
                            if (p.Name == section.DefaultProvider)
                                settings = p;
                        }
                    }
                    else
                    {
                        foreach (System.Configuration.ProviderSettings p in section.Providers)
                        {
                            settings = p;
                        }
                    }

                    if (settings == null)
                    {
                        throw new ProviderException(Pismire.Utils.ResourceManager.GetString("PermissionDefaultProviderConfigError"));
                    }

                    // A configured type that is not a PermissionProvider fails the cast here, and
                    // that exception becomes the stored error.
                    m_Provider = (PermissionProvider)Pismire.Helper.Provider.ProvidersHelper.InstantiateProvider(settings, typeof(ProviderBase));

                }
                catch (Exception e)
                {
                    s_InitializeException = e;
                    throw;
                }

                s_Initialized = true;
            }
        }

        #region Methods

        public static Permission GetPermission(int permissionID)
        {
            return Provider.GetPermission(permissionID);
        }

        /// <summary>
        /// Looks a permission up by application name and permission name instead of by ID.
        /// </summary>
        public static Permission GetPermission(string applicationName, string permissionName)
        {
            return Provider.GetPermission(applicationName, permissionName);
        }

        /// <summary>
        /// 取得权限集合
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static List<Permission> GetPermissions(PermissionQuery query)
        {
            // This changes the caller's query object; the count the provider returns is then
            // thrown away.
            query.ReadRecordCount = false;
            int recordCount;
            return Provider.GetPermissions(query, out recordCount);
        }

        /// <summary>
        /// 取得权限集合
        /// </summary>
        /// <param name="query"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public static List<Permission> GetPermissions(PermissionQuery query, out int recordCount)
        {
            return Provider.GetPermissions(query, out recordCount);
        }

        /// <summary>
        /// 取得某一个权限的相关操作
        /// </summary>
        /// <param name="permissionID"></param>
        /// <returns></returns>
        public static List<PermissionOperate> GetPermissionOperates(int permissionID)
        {
            return Provider.GetPermissionOperates(permissionID);
        }

        public static void Create(Permission permission)
        {
            Provider.Create(permission);
        }

        public static void Update(Permission permission)
        {
            Provider.Update(permission);
        }

        /// <summary>
        /// deleteChildPermissions is passed through unchanged, so the provider decides what happens
        /// to child permissions.
        /// </summary>
        public static void Delete(Permission permission, bool deleteChildPermissions)
        {
            Provider.Delete(permission, deleteChildPermissions);
        }

        #endregion
    }
}
