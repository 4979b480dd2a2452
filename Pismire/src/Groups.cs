/*
 * Static access point for group data. Every call goes to a GroupProvider that is created on first
 * use from the "GroupProvider" configuration section. Create and Update validate the group with
 * CheckMe and raise the pre and post events around the provider call, while Delete raises only the
 * removal event afterwards. A system reset clears the cached provider and any stored startup
 * error, so the next call reads the configuration again.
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
    public class Groups
    {
        private static bool s_Initialized = false;
        private static Exception s_InitializeException = null;
        private static object s_lock = new object();
        private static GroupProvider m_Provider = null;

        /// <summary>
        /// Subscribes Reset once, when the type is first used, so a runtime reset drops the cached
        /// provider.
        /// </summary>
        static Groups()
        {
            PismireRuntime.SystemReset += new SystemResetHandler(Reset);
        }

        private static void Reset()
        {
            s_Initialized = false;
            s_InitializeException = null;
            m_Provider = null;
        }

        private static GroupProvider Provider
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
        /// Loads the provider once. A failure is stored and rethrown by every later call without
        /// reading the configuration again, until Reset clears it. With more than one configured
        /// provider, the one whose name equals DefaultProvider is chosen, and the last match wins.
        /// With exactly one, that provider is used whatever its name, but DefaultProvider must
        /// still be set.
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
                    Pismire.Helper.Provider.ProviderSectionHandler section = (Pismire.Helper.Provider.ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("GroupProvider");
                    if (section.DefaultProvider == null || section.Providers == null || section.Providers.Count < 1)
                    {
                        throw new ProviderException(Pismire.Utils.ResourceManager.GetString("GroupProviderConfigError"));
                    }

                    ProviderSettings settings = null;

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
                        throw new ProviderException(Pismire.Utils.ResourceManager.GetString("GroupDefaultProviderConfigError"));
                    }

                    // The settings are instantiated against ProviderBase and then cast, so a
                    // configured type that does not derive from GroupProvider fails here with
                    // InvalidCastException, which becomes the stored error.
                    m_Provider = (GroupProvider)Pismire.Helper.Provider.ProvidersHelper.InstantiateProvider(settings, typeof(ProviderBase));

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

        public static Group GetGroup(int GroupID)
        {
            return Provider.GetGroup(GroupID);
        }

        /// <summary>
        /// 取得群组
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static List<Group> GetGroups(GroupQuery query)
        {
            // This changes the caller's query object, which keeps ReadRecordCount false
            // afterwards.
            query.ReadRecordCount = false;
            int RecordCount;
            return GetGroups(query, out RecordCount);
        }

        /// <summary>
        /// 取得群组
        /// </summary>
        /// <param name="query"></param>
        /// <param name="RecordCount"></param>
        /// <returns></returns>
        public static List<Group> GetGroups(GroupQuery query, out int RecordCount)
        {
            return Provider.GetGroups(query, out RecordCount);
        }

        public static Group Create(Group group)
        {
            // Validation runs first, so an invalid group throws before any event fires or storage
            // is touched.
            group.CheckMe();
            PismireEvents.GroupUpdatePre(group, ObjectState.Create);
            // The group the provider returns replaces the argument; that instance is what the
            // Updated event and the caller receive.
            group = Provider.Create(group);
            PismireEvents.GroupUpdated(group, ObjectState.Create);
            return group;
        }

        /// <summary>
        /// 更新工作是全会更新
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static Group Update(Group group)
        {
            group.CheckMe();
            PismireEvents.GroupUpdatePre(group, ObjectState.Update);
            // No field names are passed, so the provider receives an empty updateFields array.
            group = Provider.Update(group);
            PismireEvents.GroupUpdated(group, ObjectState.Update);
            return group;
        }

        public static void Delete (Group group, Group memberMoveToGroup)
        {
            // Runs no validation and raises no pre event; GroupRemoved fires only after the
            // provider call returns.
            Provider.Delete(group, memberMoveToGroup);
            PismireEvents.GroupRemoved(group);
        }

        #endregion
    }
}
