/*
 * Keeps a registry of application types. Two built-in entries, Unknown and All, exist only in
 * memory; the others are stored as add elements under an ApplicationType root in
 * ApplicationType.config in the runtime config folder. Get first checks a synchronized Hashtable
 * cache and on a miss parses the file, caching what it finds. Save and Remove edit the XML, write
 * the whole file back and call Reload, which empties the cache so that later Get calls read the
 * file again. GetConfigDoc, GetRootNode and GetApplicationTypeNode are the helpers that Get, Save
 * and Remove share.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using Caltenix;
using Caltenix.Text;
using Pismire;

namespace Pismire.Components
{
    public class ApplicationType
    {
        #region Pre-Defined Application Type

        /// <summary>
        /// Built-in entry held only in memory; Reload puts it back into each new cache so Get
        /// always finds it without touching the file.
        /// </summary>
        private static ApplicationType m_Unknown;
        public static ApplicationType Unknown
        {
            get { return m_Unknown; }
        }

        private static ApplicationType m_All;
        public static ApplicationType All
        {
            get { return m_All; }
        }

        #endregion

        private string m_ApplicationName;
        public string ApplicationName
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }

        private string m_DisplayName;
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        private string m_Description;
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        private DateTime m_AddTime;
        public DateTime AddTime
        {
            get { return m_AddTime; }
            set { m_AddTime = value; }
        }

        /// <summary>
        /// Cache keyed by application name; Reload replaces the whole table, so anything Get cached
        /// before a Save or Remove is dropped.
        /// </summary>
        private static Hashtable ApplicationList;
        private static string FilePath;

        //设定程序集的类型信息
        static ApplicationType()
        {
            // Reload runs before m_Unknown and m_All are assigned, so at first it stores nulls
            // under "Unknown" and "All"; the lines below overwrite those keys once the built-ins
            // exist.
            FilePath = string.Format("{0}\\ApplicationType.config", PismireRuntime.ConfigPath);
            Reload();
            m_Unknown = new ApplicationType();
            m_Unknown.ApplicationName = "Unknown";
            m_Unknown.DisplayName = "未知应用程序";
            m_Unknown.Description = "none";
            m_Unknown.AddTime = DateTime.MinValue;
            ApplicationList["Unknown"] = Unknown;

            m_All = new ApplicationType();
            m_All.ApplicationName = "All";
            m_All.DisplayName = "任意应用程序";
            m_All.Description = "none";
            m_All.AddTime = DateTime.MinValue;
            ApplicationList["All"] = All;
        }

        #region Static Methods

        /// <summary>
        /// Returns a cached entry when there is one; otherwise returns null if the config file does
        /// not exist or has no add element whose ApplicationName attribute equals the name. Misses
        /// are not cached, so each later call for the same unknown name reads the file again.
        /// </summary>
        public static ApplicationType Get(string applicationName)
        {
            if (ApplicationList.ContainsKey(applicationName))
            {
                return (ApplicationType)ApplicationList[applicationName];
            }

            if (!File.Exists(FilePath))
            {
                return null;
            }

            XmlDocument doc = GetConfigDoc();
            XmlNode applicationNode = GetApplicationTypeNode(doc, applicationName);
            if (applicationNode == null)
            {
                return null;
            }

            ApplicationType applicationType = new ApplicationType();
            // All four attributes must be present on the element, because a missing one makes the
            // attribute indexer return null and reading Value throws.
            applicationType.ApplicationName = applicationNode.Attributes["ApplicationName"].Value;
            applicationType.DisplayName = applicationNode.Attributes["DisplayName"].Value;
            applicationType.Description = applicationNode.Attributes["Description"].Value;
            applicationType.AddTime = Caltenix.Convert.ToDateTime(applicationNode.Attributes["AddTime"].Value, DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue);
            // Cached under the requested name, which the XPath lookup matched against the
            // element's ApplicationName attribute.
            ApplicationList[applicationName] = applicationType;
            return applicationType;
        }

        /// <summary>
        /// Updates the existing add element for the name, or appends a new one with all four
        /// attributes. It then writes the whole document and clears the cache. AddTime is written
        /// with the default DateTime.ToString, so the stored text follows the current culture, and
        /// Get parses it back with Caltenix.Convert.ToDateTime.
        /// </summary>
        private static void Save(ApplicationType application)
        {
            XmlDocument doc = GetConfigDoc();
            XmlNode applicationNode = GetApplicationTypeNode(doc, application.ApplicationName);
            if (applicationNode == null)
            {
                // GetRootNode adds the ApplicationType root when the file held only a declaration,
                // so the first saved type creates it.
                XmlNode root = GetRootNode(doc);

                XmlNode addNode = doc.CreateNode(XmlNodeType.Element, "add", string.Empty);
                addNode.Attributes.Append(doc.CreateAttribute("ApplicationName"));
                addNode.Attributes.Append(doc.CreateAttribute("DisplayName"));
                addNode.Attributes.Append(doc.CreateAttribute("Description"));
                addNode.Attributes.Append(doc.CreateAttribute("AddTime"));
                addNode.Attributes["ApplicationName"].Value = application.ApplicationName;
                addNode.Attributes["DisplayName"].Value = application.DisplayName;
                addNode.Attributes["Description"].Value = application.Description;
                addNode.Attributes["AddTime"].Value = application.AddTime.ToString();
                root.AppendChild(addNode);
            }
            else
            {
                applicationNode.Attributes["ApplicationName"].Value = application.ApplicationName;
                applicationNode.Attributes["DisplayName"].Value = application.DisplayName;
                applicationNode.Attributes["Description"].Value = application.Description;
                applicationNode.Attributes["AddTime"].Value = application.AddTime.ToString();
            }
            doc.Save(FilePath);
            Reload();
        }

        public void Save()
        {
            ApplicationType.Save(this);
        }

        public void Remove()
        {
            ApplicationType.Remove(ApplicationName);
        }

        /// <summary>
        /// The file is written and the cache cleared even when no element matched; if the file was
        /// missing, GetConfigDoc creates it first.
        /// </summary>
        public static void Remove(string applicationName)
        {
            XmlDocument doc = GetConfigDoc();
            XmlNode applicationNode = GetApplicationTypeNode(doc, applicationName);
            if (applicationNode != null)
            {
                XmlNode root = GetRootNode(doc);
                root.RemoveChild(applicationNode);
            }
            doc.Save(FilePath);
            Reload();
        }

        /// <summary>
        /// Swaps in a fresh synchronized Hashtable that holds only the two built-ins, discarding
        /// every entry Get had cached.
        /// </summary>
        public static void Reload()
        {
            ApplicationList = Hashtable.Synchronized(new Hashtable());
            ApplicationList["Unknown"] = Unknown;
            ApplicationList["All"] = All;
        }

        //获取配置文件
        private static XmlDocument GetConfigDoc()
        {
            // Load needs an existing file, so a missing one is created with zero length and
            // handled by the catch below.
            if (!File.Exists(FilePath))
            {
                File.Create(FilePath).Close();//如果文件不存在则创建
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs or external entities that the file references are not fetched
            // while it loads.
            doc.XmlResolver = null;
            //将文档加载到 XmlDocument 中。
            try
            {
                doc.Load(FilePath);
            }
            catch
            {
                // A zero-length file cannot be parsed, so in that case the load error is dropped
                // and the document starts with only an XML declaration.
                if (new FileInfo(FilePath).Length > 0)
                {
                    throw;//文件有内容却无法加载时不得以空文档覆盖
                }
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            }

            return doc;
        }

        //返回根节点
        private static XmlNode GetRootNode(XmlDocument doc)
        {
            //获取根节点
            XmlNode root = doc.SelectSingleNode("/ApplicationType");
            // The first lookup misses on a new document; after the root is appended, the second
            // select returns it.
            if (root == null)
            {
                doc.AppendChild(doc.CreateNode(XmlNodeType.Element, "ApplicationType", string.Empty));
            }
            root = doc.SelectSingleNode("/ApplicationType");
            return root;
        }

        //获取特定节点
        private static XmlNode GetApplicationTypeNode(XmlDocument doc, string applicationName)
        {
            // Matches the name against the attribute value inside double quotes in the XPath; the
            // name goes through XmlContent.Encode before it is inserted.
            return doc.SelectSingleNode(string.Format("/ApplicationType/add[@ApplicationName=\"{0}\"]", XmlContent.Encode(applicationName)));
        }

        #endregion
    }
}
