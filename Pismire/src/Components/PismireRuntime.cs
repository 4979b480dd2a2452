/*
 * Holds process-wide framework state: the configuration folder, the application instance and a
 * watcher over that folder. The static constructor resolves the folder first because the log4net
 * setup, PismireApplication startup and the FileSystemWatcher all depend on it. A change to
 * ApplicationSetting.config or ApplicationType.config raises the static SystemReset event.
 * Onlines, for one, subscribes to that event to drop its provider. Error and the WriteLog
 * overloads forward to the current application instance or to log4net.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Web;
using System.Configuration;
using HeyCacher;
using Pismire.Exceptions;
using Pismire.Events;



namespace Pismire.Components
{
    /// <summary>
    /// Pismire运行时
    /// </summary>
    public sealed class PismireRuntime
    {
        #region 变量

        /// <summary>
        /// Absolute configuration folder with no trailing slash or backslash; it is set once in the
        /// static constructor and read through ConfigPath.
        /// </summary>
        private static string m_ConfigPath = null;
        private static PismireApplication m_Application = null;
        private static FileSystemWatcher m_MasterConfigWatcher = null;

        #endregion

        #region 属性

        /// <summary>
        /// 公告 Pismire 运行时
        /// </summary>
        public static PismireApplication Application 
        {
            // 系统重置后重新读取配置
            get { return m_Application = PismireApplication.Instance(); }
        }

        /// <summary>
        /// 公告当前站点设置
        /// </summary>
        public static SiteSettings CurrentSiteSettings
        {
            get { return SiteSettings.GetSiteSettings(); }
        }

        /// <summary>
        /// 获取程序配置目录路径
        /// </summary>
        public static string ConfigPath
        {
            get { return m_ConfigPath; }
        }

        #endregion

        static PismireRuntime()
        {
            
            // A "~/" in the configured value is replaced by the application base folder plus a
            // backslash, so "~/Config/" under a base of "D:\Web\" becomes "D:\Web\Config/" and,
            // after the trims below, "D:\Web\Config". Without the setting, the folder
            // PismireConfig under the base is used.
            if (ConfigurationManager.AppSettings["PismireConfigPath"] != null)
            {
                //加载配置文件路径
                m_ConfigPath = ConfigurationManager.AppSettings["PismireConfigPath"];

                //判断是否为相对路径
                m_ConfigPath = m_ConfigPath.Replace("~/", AppDomain.CurrentDomain.SetupInformation.ApplicationBase.TrimEnd(new char[] { '\\' }) + "\\");
            }
            else
            {
                //默认配置文件为 "项目目录\\PismireConfig"
                m_ConfigPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase.TrimEnd(new char[] { '\\' }) + "\\" + "PismireConfig";
            }

            //去掉最右边的 '/' 以及 '\'
            m_ConfigPath = m_ConfigPath.TrimEnd(new char[] { '/' });
            // Trailing slashes are trimmed before trailing backslashes, so a path ending in a
            // backslash then a slash loses both, while one ending in a slash then a backslash
            // keeps its slash.
            m_ConfigPath = m_ConfigPath.TrimEnd(new char[] { '\\' });

            //初始化日志文件
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ConfigPath + "\\log4net.config"));

            //初始化Pismire运行时
            m_Application = PismireApplication.Instance();

            //监听主配置文件发生改变时
            m_MasterConfigWatcher = new FileSystemWatcher(
                ConfigPath.Replace('\\', Path.DirectorySeparatorChar),
                "*.config"
            );
            // Every *.config file directly in the folder is watched, but only Changed is handled.
            // Its handler runs on a thread-pool thread, not on a request thread.
            m_MasterConfigWatcher.Changed += new FileSystemEventHandler(ApplicationSettingWatcher_Run);
            m_MasterConfigWatcher.EnableRaisingEvents = true;
        }



        /// <summary>
        /// 当配置文件发生改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ApplicationSettingWatcher_Run(object sender, FileSystemEventArgs e)
        {
            // Only these two names, compared case-insensitively, trigger a reset; edits to other
            // .config files here, such as log4net.config, are ignored.
            if (string.Equals(e.Name, "ApplicationSetting.config", StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.Name, "ApplicationType.config", StringComparison.OrdinalIgnoreCase))
                OnSystemReset();
        }



        /// <summary>
        /// 推送一条业务完成信息
        /// </summary>
        /// <param name="info"></param>
        public void Succeed(SucceedInfo info)
        {
            Application.Succeed(info);
        }

        /// <summary>
        /// 推送一条异常信息
        /// </summary>
        /// <param name="exception"></param>
        public static void Error(PismireException exception)
        {
            Application.Error(exception);                            
        }

        /// <summary>
        /// 写入一条日志记录到系统日志文件中
        /// </summary>
        ///<param name="type">日志类型</param>
        /// <param name="message">日志消息内容</param>
        public static void WriteLog(LogType type, string message)
        {
            WriteLog("Framework", type, message, null);
        }

        /// <summary>
        /// 写入一条日志记录到系统日志文件中
        /// </summary>
        ///<param name="type">日志类型</param>
        /// <param name="message">日志消息内容</param>
        /// <param name="ex">ex</param>
        public static void WriteLog(LogType type, string message, Exception ex)
        {
            WriteLog("Framework", type, message, ex);
        }

        /// <summary>
        /// 写入一条日志记录到系统日志文件中
        /// </summary>
        /// <param name="applicationName">应用程序名称:str</param>
        ///<param name="type">日志类型</param>
        /// <param name="message">日志消息内容</param>
        /// <param name="ex">ex</param>
        public static void WriteLog(string applicationName,LogType type, string message, Exception ex)
        {
            // Entries go to the logger with this name, and a LogType other than the four cases
            // below writes nothing.
            log4net.ILog log = log4net.LogManager.GetLogger(applicationName);
            switch (type)
            {
                case LogType.Info:
                    log.Info(message, ex);
                    break;
                case LogType.Error:
                    log.Error(message, ex);
                    break;
                case LogType.Warn:
                    log.Warn(message, ex);
                    break;
                case LogType.Debug:
                    log.Debug(message, ex);
                    break;

            }
        }

        #region 事件

        /// <summary>
        /// 系统重置事件
        /// </summary>
        public static event SystemResetHandler SystemReset;

        /// <summary>
        /// 调用系统重置事件
        /// </summary>
        private static void OnSystemReset()
        {
            // The null check covers the case where no class has subscribed; handlers then run
            // synchronously on the watcher's thread.
            if (SystemReset != null)
                SystemReset();
        }

        #endregion



    }
}
