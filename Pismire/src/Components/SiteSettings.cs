/*
 * Holds one named set of site configuration values and stores it as a binary file
 * SiteSettings_{name}.config in the configuration folder. GetSiteSettings looks the name up in a
 * static synchronized Hashtable shared by all threads. On a miss, Load deserializes the file, or
 * creates and saves a default instance when no file exists, and the result is put in the table.
 * Save writes the whole object back to its file, and Clone copies every value into a new, unsaved
 * instance under another name.
 */
using System;
using System.Collections;
using System.IO;
using Caltenix;

namespace Pismire.Components
{
    [Serializable]
    public class SiteSettings
    {
        /// <summary>
        /// Process-wide map from a settings name to its loaded instance. GetSiteSettings adds
        /// entries and nothing here removes them, so later callers get the same object.
        /// </summary>
        private static Hashtable hbSiteSettings;
        private string m_SiteSettingName;
        private string m_SiteName;
        private string m_SiteUrl;
        private string m_Copyright;
        private bool m_AllowCreateUser;
        private bool m_AllowUTFName;
        private bool m_VerifyCodeByRegister;
        private bool m_VerifyCodeByLogin;
        private int m_OnlineTimeOut;
        private int m_ViewCountTimeSpan;
        private string m_SendmailAddress;
        private bool m_SendmailBySmtp;
        private string m_SmtpServer;
        private string m_SmtpAccount;
        private string m_SmtpPassword;
        private bool m_IsHideUrl;
        private bool m_IsPreviewImage;
        private Int16 m_PreviewImageWidth;
        private Int16 m_PreviewImageHeight;
        private Int16 m_PreviewImageType;
        private Int16 m_Watermark;
        private string m_WatermarkText;	
        private Int16 m_WatermarkFontSize;
        private string m_WatermarkFontColor;	
        private string m_WatermarkFontName;	
        private string m_WatermarkImageUrl;	
        private Int16 m_WatermarkAlpha;		
        private bool m_WatermarkCleanBg;
        private Int16 m_WatermarkWidth;		
        private Int16 m_WatermarkHeight;		
        private Int16 m_WatermarkPlace;
        private int m_DefaultGroupID;
        private int[] m_DefaultRolesID;
        private int m_AnonymousGroupID;
        private int[] m_AnonymousRolesID;
        private string m_AnonymousNickName;

        /// <summary>
        /// Private, so instances come only from Load, Clone or deserialization. String fields start
        /// as string.Empty, numeric and bool fields keep their defaults (0 and false), and the two
        /// role ID arrays stay null.
        /// </summary>
        private SiteSettings(string siteSettingsName)
        {
            m_SiteName = string.Empty;
            m_SiteUrl = string.Empty;
            m_Copyright = string.Empty;
            m_SendmailAddress = string.Empty;
            m_SmtpServer = string.Empty;
            m_SmtpAccount = string.Empty;
            m_SmtpPassword = string.Empty;
            m_WatermarkText = string.Empty;
            m_WatermarkFontColor = string.Empty;
            m_WatermarkFontName = string.Empty;
            m_WatermarkImageUrl = string.Empty;
            m_SiteSettingName = siteSettingsName;
            m_AnonymousNickName = string.Empty;
        }

        /// <summary>
        /// Read-only and fixed at construction; it chooses the file that Save writes to.
        /// </summary>
        public string SiteSettingName
        {
            get
            {
                return m_SiteSettingName;
            }
        }

        public string SiteName
        {
            get { return m_SiteName; }
            set { m_SiteName = value; }
        }

        public string SiteUrl
        {
            get { return m_SiteUrl; }
            set { m_SiteUrl = value; }
        }

        public string Copyright
        {
            get { return m_Copyright; }
            set { m_Copyright = value; }
        }

        public bool AllowCreateUser
        {
            get { return m_AllowCreateUser; }
            set { m_AllowCreateUser = value; }
        }

        public bool AllowUTFName
        {
            get { return m_AllowUTFName; }
            set { m_AllowUTFName = value; }
        }

        public bool VerifyCodeByRegister
        {
            get { return m_VerifyCodeByRegister; }
            set { m_VerifyCodeByRegister = value; }
        }

        public bool VerifyCodeByLogin
        {
            get { return m_VerifyCodeByLogin; }
            set { m_VerifyCodeByLogin = value; }
        }

        public int OnlineTimeOut
        {
            get { return m_OnlineTimeOut; }
            set { m_OnlineTimeOut = value; }
        }

        public int ViewCountTimeSpan
        {
            get { return m_ViewCountTimeSpan; }
            set { m_ViewCountTimeSpan = value; }
        }

        public string SendmailAddress
        {
            get { return m_SendmailAddress; }
            set { m_SendmailAddress = value; }
        }

        public bool SendmailBySmtp
        {
            get { return m_SendmailBySmtp; }
            set { m_SendmailBySmtp = value; }
        }

        public string SmtpServer
        {
            get { return m_SmtpServer; }
            set { m_SmtpServer = value; }
        }

        public string SmtpAccount
        {
            get { return m_SmtpAccount; }
            set { m_SmtpAccount = value; }
        }

        /// <summary>
        /// Stored like every other field, so it ends up in the serialized file.
        /// </summary>
        public string SmtpPassword
        {
            get { return m_SmtpPassword; }
            set { m_SmtpPassword = value; }
        }

        public bool IsHideUrl
        {
            get { return m_IsHideUrl; }
            set { m_IsHideUrl = value; }
        }

        public bool IsPreviewImage
        {
            get { return m_IsPreviewImage; }
            set { m_IsPreviewImage = value; }
        }

        public Int16 PreviewImageWidth
        {
            get { return m_PreviewImageWidth; }
            set { m_PreviewImageWidth = value; }
        }

        public Int16 PreviewImageHeight
        {
            get { return m_PreviewImageHeight; }
            set { m_PreviewImageHeight = value; }
        }

        public Int16 PreviewImageType
        {
            get { return m_PreviewImageType; }
            set { m_PreviewImageType = value; }
        }

        public Int16 Watermark
        {
            get { return m_Watermark; }
            set
            {
                m_Watermark = value;
            }
        }

        public string WatermarkText
        {
            get { return m_WatermarkText; }
            set { m_WatermarkText = value; }
        }

        public Int16 WatermarkFontSize
        {
            get { return m_WatermarkFontSize; }
            set { m_WatermarkFontSize = value; }
        }

        public string WatermarkFontColor
        {
            get { return m_WatermarkFontColor; }
            set { m_WatermarkFontColor = value; }
        }

        public string WatermarkFontName
        {
            get { return m_WatermarkFontName; }
            set { m_WatermarkFontName = value; }
        }

        public string WatermarkImageUrl
        {
            get { return m_WatermarkImageUrl; }
            set { m_WatermarkImageUrl = value; }
        }

        public Int16 WatermarkAlpha
        {
            get { return m_WatermarkAlpha; }
            set { m_WatermarkAlpha = value; }
        }

        public bool WatermarkCleanBg
        {
            get { return m_WatermarkCleanBg; }
            set { m_WatermarkCleanBg = value; }
        }

        public Int16 WatermarkWidth
        {
            get { return m_WatermarkWidth; }
            set { m_WatermarkWidth = value; }
        }

        public Int16 WatermarkHeight
        {
            get { return m_WatermarkHeight; }
            set { m_WatermarkHeight = value; }
        }

        public Int16 WatermarkPlace
        {
            get { return m_WatermarkPlace; }
            set { m_WatermarkPlace = value; }
        }

        public int DefaultGroupID
        {
            get { return m_DefaultGroupID; }
            set { m_DefaultGroupID = value; }
        }

        /// <summary>
        /// The array reference is kept as given, not copied.
        /// </summary>
        public int[] DefaultRolesID
        {
            get { return m_DefaultRolesID; }
            set { m_DefaultRolesID = value; }
        }

        public int AnonymousGroupID
        {
            get { return m_AnonymousGroupID; }
            set { m_AnonymousGroupID = value; }
        }

        public int[] AnonymousRolesID
        {
            get { return m_AnonymousRolesID; }
            set { m_AnonymousRolesID = value; }
        }

        public string AnonymousNickName
        {
            get { return m_AnonymousNickName; }
            set { m_AnonymousNickName = value; }
        }

        /// <summary>
        /// Writes this instance to its own file without touching hbSiteSettings. An instance
        /// obtained from GetSiteSettings is the same object the table holds, so changes already
        /// show there.
        /// </summary>
        public void Save()
        {
            Save(this);
        }

        /// <summary>
        /// Copies the values field by field. The two role ID arrays are assigned by reference, so
        /// the copy and the original share them. The copy is neither saved nor put in
        /// hbSiteSettings; call Save on it to create its file.
        /// </summary>
        public SiteSettings Clone(string newSiteSettingsName)
        {
            SiteSettings newSiteSettings = new SiteSettings(newSiteSettingsName);
            newSiteSettings.SiteName = SiteName;
            newSiteSettings.SiteUrl = SiteUrl;
            newSiteSettings.Copyright = Copyright;
            newSiteSettings.AllowCreateUser = AllowCreateUser;
            newSiteSettings.AllowUTFName = AllowUTFName;
            newSiteSettings.VerifyCodeByRegister = VerifyCodeByRegister;
            newSiteSettings.VerifyCodeByLogin = VerifyCodeByLogin;
            newSiteSettings.OnlineTimeOut = OnlineTimeOut;
            newSiteSettings.ViewCountTimeSpan = ViewCountTimeSpan;
            newSiteSettings.SendmailAddress = SendmailAddress;
            newSiteSettings.SendmailBySmtp = SendmailBySmtp;
            newSiteSettings.SmtpServer = SmtpServer;
            newSiteSettings.SmtpAccount = SmtpAccount;
            newSiteSettings.SmtpPassword = SmtpPassword;
            newSiteSettings.IsHideUrl = IsHideUrl;
            newSiteSettings.IsPreviewImage = IsPreviewImage;
            newSiteSettings.PreviewImageWidth = PreviewImageWidth;
            newSiteSettings.PreviewImageHeight = PreviewImageHeight;
            newSiteSettings.PreviewImageType = PreviewImageType;
            newSiteSettings.Watermark = Watermark;
            newSiteSettings.WatermarkText = WatermarkText;
            newSiteSettings.WatermarkFontSize = WatermarkFontSize;
            newSiteSettings.WatermarkFontColor = WatermarkFontColor;
            newSiteSettings.WatermarkFontName = WatermarkFontName;
            newSiteSettings.WatermarkImageUrl = WatermarkImageUrl;
            newSiteSettings.WatermarkAlpha = WatermarkAlpha;
            newSiteSettings.WatermarkCleanBg = WatermarkCleanBg;
            newSiteSettings.WatermarkWidth = WatermarkWidth;
            newSiteSettings.WatermarkHeight = WatermarkHeight;
            newSiteSettings.WatermarkPlace = WatermarkPlace;
            newSiteSettings.DefaultGroupID = DefaultGroupID;
            newSiteSettings.DefaultRolesID = DefaultRolesID;
            newSiteSettings.AnonymousGroupID = AnonymousGroupID;
            newSiteSettings.AnonymousRolesID = AnonymousRolesID;
            newSiteSettings.AnonymousNickName = AnonymousNickName;
            return newSiteSettings;
        }

        /// <summary>
        /// Hashtable.Synchronized makes single reads and writes on the table thread-safe.
        /// </summary>
        static SiteSettings()
        {
            hbSiteSettings = Hashtable.Synchronized(new Hashtable());
        }

        public static SiteSettings GetSiteSettings()
        {
            // Uses the settings name currently selected on the application.
            return GetSiteSettings(PismireRuntime.Application.CurrentSiteSettingsName);
        }

        public static SiteSettings GetSiteSettings(string settingsName)
        {
            SiteSettings setting = null;
            // A stored null counts the same as a missing key, and both lead to Load.
            if (hbSiteSettings.ContainsKey(settingsName))
            {
                setting = (SiteSettings)hbSiteSettings[settingsName];
            }
            if (setting == null)
            {
                // Two threads that miss the same name at the same time can both run Load; the
                // later assignment replaces the earlier one in the table.
                setting = Load(settingsName);
                if (setting == null)
                {
                    // Reached when the file exists but does not deserialize to a SiteSettings. A
                    // missing file never gets here, because Load then returns a fresh default.
                    throw new Exception("加载SiteSettings错误");
                }
                // Locking SyncRoot serializes this write with any other writer that locks the same
                // root.
                lock (hbSiteSettings.SyncRoot)
                {
                    hbSiteSettings[settingsName] = setting;
                }
            }
            return setting;
        }

        private static SiteSettings Load(string settingsName)
        {
            // For example, with ConfigPath C:\cfg and the name Default, the path is
            // C:\cfg\SiteSettings_Default.config.
            string fname = string.Format("{0}\\SiteSettings_{1}.config", PismireRuntime.ConfigPath, settingsName);
            if (!File.Exists(fname))
            {
                // The first access to an unknown name writes a default file, so the next Load
                // reads that file instead of creating another default.
                SiteSettings setting = new SiteSettings(settingsName);
                setting.Save();
                return setting;
            }
            byte[] buffer = File.ReadAllBytes(fname);
            object obj = Serialization.Deserialize(buffer, true);
            // Returns null rather than throwing for foreign content, and GetSiteSettings turns
            // that null into its exception.
            if (obj == null || !(obj is SiteSettings))
            {
                return null;
            }
            return (SiteSettings)obj;
        }

        private static void Save(SiteSettings setting)
        {
            string fname = string.Format("{0}\\SiteSettings_{1}.config", PismireRuntime.ConfigPath, setting.SiteSettingName);
            // The whole object, private fields included, is turned into bytes, and WriteAllBytes
            // replaces any existing file.
            byte[] buffer =  Serialization.Serialize(setting, true);
            File.WriteAllBytes(fname, buffer);
        }
    }
}
