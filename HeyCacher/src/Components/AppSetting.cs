/*
 * Loads the comma-separated "Mark" app setting once from the static constructor and exposes it as
 * a string array; if the setting is absent or empty, the first read of Mark fills it with a
 * one-element array holding Machine.GetCPUID().
 */
using System;
using Caltenix.Management;

namespace HeyCacher.Components
{
    /// <summary>
    /// 配置文件的项目
    /// </summary>
    public class AppSetting
    {
        static AppSetting()
        {
            Initialize();
        }

        /// <summary>
        /// 初始化配置文件
        /// </summary>
        private static void Initialize()
        {
            if (Caches.config.AppSettings.Settings["Mark"] != null && !string.IsNullOrEmpty(Caches.config.AppSettings.Settings["Mark"].Value))
            {
                // For example "a,b" gives {"a","b"}.
                m_Mark = Caches.config.AppSettings.Settings["Mark"].Value.Split(',');
            }
        }

        private static string[] m_Mark;
        /// <summary>
        /// 对客户端验证的字符串
        /// </summary>
        public static string[] Mark
        {
            get
            {
                if (m_Mark == null)
                {
                    m_Mark = new string[] { Machine.GetCPUID() };
                }
                return m_Mark;
            }
        }

    }
}
