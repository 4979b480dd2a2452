/*
 * Static front for online-visitor records that forwards each call to one OnlineProvider chosen
 * from the "OnlineProvider" configuration section. The provider is created lazily on first use
 * under a lock, and a failed creation is stored and rethrown on later calls. On
 * PismireRuntime.SystemReset the provider, the flag and the stored exception are cleared, so the
 * next call reads the configuration again. SetOnline merges a record with any stored one for the
 * same session and raises PismireEvents before and after the save.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Web;
using Pismire.Components;
using Pismire.Querys;
using Pismire.Utils;
using Pismire.Providers;
using Pismire.Helper.Provider;

namespace Pismire
{
    /// <summary>
    /// 在线管理
    /// </summary>
    public class Onlines
    {
        static Onlines()
        {
            PismireRuntime.SystemReset += new Pismire.Events.SystemResetHandler(Reset);
        }

        private static void Reset()
        {
            s_Initialized = false;
            s_InitializeException = null;
            m_Provider = null;
        }

        /// <summary>
        /// Lazy-initialization state: the flag is set only after a provider is created, and the
        /// exception holds the last failure until a reset clears it.
        /// </summary>
        private static bool s_Initialized = false;
        private static Exception s_InitializeException = null;
        private static object s_lock = new object();
        private static OnlineProvider m_Provider = null;


        private static OnlineProvider Provider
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
            // The unlocked first check lets callers skip the lock once initialized. A stored
            // failure is rethrown without reading the configuration again.
            if (s_Initialized == false)
            {
                if (s_InitializeException != null)
                {
                    throw (s_InitializeException);
                }

                lock (s_lock)
                {
                    // Rechecked inside the lock, so threads that waited while another thread
                    // initialized do not create a second provider.
                    if (s_Initialized) return;
                    try
                    {
                        ProviderSectionHandler section = (ProviderSectionHandler)PismireRuntime.Application.Configuration.GetSection("OnlineProvider");
                        if (section.DefaultProvider == null || section.Providers == null || section.Providers.Count < 1)
                            throw (new ProviderException(ResourceManager.GetString("OnlineProviderConfigError")));

                        ProviderSettings settings = null;
                        // With several providers, the last one whose Name equals DefaultProvider
                        // is chosen, so A and B with default B gives B. With exactly one provider,
                        // it is used whatever its name, so default X with a lone provider A still
                        // gives A.
                        if (section.Providers.Count > 1)
                        {
                            foreach (ProviderSettings item in section.Providers)
                            {
                                if (item.Name == section.DefaultProvider)
                                    settings = item;
                            }
                        }
                        else
                        {
                            foreach (ProviderSettings item in section.Providers)
                            {
                                settings = item;
                            }
                        }

                        if (settings == null)
                            throw (new ProviderException(ResourceManager.GetString("OnlineDefaultProviderConfigError")));

                        // A configured type that is not an OnlineProvider fails this cast, and the
                        // catch stores that failure like any other.
                        m_Provider = (OnlineProvider)ProvidersHelper.InstantiateProvider(settings, typeof(ProviderBase));
                    }
                    catch (Exception e)
                    {
                        s_InitializeException = e;
                        throw;
                    }
                    // Reached only when nothing was thrown, so a failure leaves the flag false.
                    s_Initialized = true;
                }
            }
        }

        #region 调用方法

        /// <summary>
        /// Get 在线资料
        /// </summary>
        /// <param name="onlineID">在线ID</param>
        /// <returns></returns>
        public static Online GetOnline(int onlineID)
        {
            return Provider.GetOnline(onlineID);
        }

        /// <summary>
        /// Get 在线资料
        /// </summary>
        /// <param name="sessionID">SessionID</param>
        /// <returns></returns>
        public static Online GetOnline(string sessionID)
        {
            return Provider.GetOnline(sessionID);
        }

        /// <summary>
        /// Get 在线资料
        /// </summary>
        /// <param name="memberID">会员ID</param>
        /// <returns></returns>
        public static Online GetOnlineByMemberID(int memberID)
        {
            return Provider.GetOnlineByMemberID(memberID);
        }

        /// <summary>
        /// Get 记录数
        /// </summary>
        /// <returns></returns>
        public static int RecordCount(OnileQuery query)
        {
            return Provider.RecordCount(query);
        }

        /// <summary>
        /// 获取在线列表
        /// </summary>
        /// <returns></returns>
        public static List<Online> GetOnlines(OnileQuery query)
        {
            // Record counting is turned off on the caller's own query object, so the change
            // persists after the call; recordCount is discarded.
            query.ReadRecordCount = false;
            int recordCount;

            return Provider.GetOnlines(query, out recordCount);
        }

        /// <summary>
        /// 获取在线列表
        /// </summary>
        /// <returns></returns>
        public static List<Online> GetOnlines(OnileQuery query, out int recordCount)
        {
            return Provider.GetOnlines(query, out recordCount);
        }

        /// <summary>
        /// 设置在线资料
        /// </summary>
        public static void SetOnline(Online online)
        {
            // 已知会话的页面访问更新其原有记录
            Online known = online.ID < 1 ? GetOnline(online.SessionID) : null;
            // On a match the new record takes over the stored ID, SignTime and IsHidden, so a
            // repeat visit becomes an update that keeps the first sign-in time and the hidden
            // choice.
            if (known != null)
            {
                online.ChangeID(known.ID);
                online.SignTime = known.SignTime;
                online.IsHidden = known.IsHidden;
            }

            online.CheckMe();

            ObjectState state;
            // Decided after the merge: a new session gives Create, and a matched or already
            // identified record gives Update.
            if (online.ID < 1)
                state = ObjectState.Create;
            else
                state = ObjectState.Update;

            // Both events get the same state; OnlineSeted is raised only if Provider.SetOnline
            // returns without throwing.
            PismireEvents.OnlineSetPre(online, state);
            Provider.SetOnline(online);
            PismireEvents.OnlineSeted(online, state);
        }

        /// <summary>
        /// 设置 Online 当前的位置.
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="locationText"></param>
        /// <param name="locationUrl"></param>
        /// <returns></returns>
        public static bool SetOnlineLocation(string sessionID, string locationText, string locationUrl)
        {
            Online online = null;

            online = GetOnline(sessionID);
            if (online == null)
                return false;

            online.LocationText = locationText;
            online.LocationUrl = locationUrl;
            // Writes straight to the provider, so neither CheckMe nor the OnlineSetPre/OnlineSeted
            // events run here. An unknown session returns false with nothing saved.
            Provider.SetOnline(online);

            return true;        
        }

        /// <summary>
        /// 设置 Online 隐藏状态.
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="isHidden"></param>
        public static bool SetHiddenState(string sessionID, bool isHidden)
        {
            Online online = GetOnline(sessionID);
            if (online == null)
                return false;

            online.IsHidden = isHidden;
            Provider.SetOnline(online);

            return true;
        }

        /// <summary>
        /// 会员当前是否在线.
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public static bool IsOnline(int memberID)
        {
            if (GetOnlineByMemberID(memberID) != null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// 清空 Online 列表.
        /// </summary>
        public static void Clear()
        {
            Provider.Clear();
            PismireEvents.OnlineClear();
        }

        #endregion
    }
}
