/*
 * Holds the text-replace rules read from the "TextReplaceConfig" configuration section and caches
 * them in the ASP.NET cache. GetConfig must run inside a web request because it goes through
 * HttpContext.Current.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Configuration;
using Caltenix.Security.Cryptography;

namespace Caltenix.Web.HttpModule
{
    /// <summary>
    /// TextReplaceConfiguration 配置类
    /// </summary>
    [Serializable()]
    [XmlRoot("TextReplaceConfig")]
    public class TextReplaceConfiguration
    {
        private TextReplaceRulesCollection rules;

        /// <summary>
        /// Rules配置集合
        /// </summary>
        public TextReplaceRulesCollection Rules
        {
            get { return rules; }
            set { rules = value; }
        }

        /// <summary>
        /// 从配置文件中获取TextReplaceConfiguration配置类
        /// </summary>
        public static TextReplaceConfiguration GetConfig()
        {
            TextReplaceConfiguration cfg;
            // On a cache miss the section is fetched once for the return value and again for the
            // cache entry; later calls read the cached object instead.
            if (HttpContext.Current.Cache["TextReplaceConfig"] == null)
            {
                cfg = (TextReplaceConfiguration)ConfigurationSettings
                  .GetConfig("TextReplaceConfig");
                HttpContext.Current.Cache.Insert("TextReplaceConfig",
                  ConfigurationSettings
                  .GetConfig("TextReplaceConfig"));
            }
            else
            {
                cfg = (TextReplaceConfiguration)HttpContext.Current.Cache["TextReplaceConfig"];
            }
            return cfg;
        }
    }
}
