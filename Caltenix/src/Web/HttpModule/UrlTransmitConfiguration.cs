/*
 * Holds the URL redirect rules deserialized from the "UrlTransmitConfig" section and serves them
 * from the ASP.NET cache, so it needs HttpContext.Current.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Configuration;
using Caltenix.Security.Cryptography;

namespace Caltenix.Web.HttpModule
{
    /// <summary>
    /// UrlTransmitConfiguration 配置类
    /// </summary>
    [Serializable()]
    [XmlRoot("UrlTransmitConfig")]
    public class UrlTransmitConfiguration
    {
        private UrlTransmitRulesCollection rules;

        /// <summary>
        /// Rules配置集合
        /// </summary>
        public UrlTransmitRulesCollection Rules
        {
            get { return rules; }
            set { rules = value; }
        }

        /// <summary>
        /// 从配置文件中获取UrlTransmitConfiguration配置类
        /// </summary>
        public static UrlTransmitConfiguration GetConfig()
        {
            // The first call per cache lifetime reads the section and stores it; every call then
            // returns the cached object cast back to this type.
            if (HttpContext.Current.Cache["UrlTransmitConfig"] == null)
            {
                HttpContext.Current.Cache.Insert("UrlTransmitConfig",
                  ConfigurationSettings
                  .GetConfig("UrlTransmitConfig"));
            }
            return (UrlTransmitConfiguration)HttpContext.Current.Cache["UrlTransmitConfig"];
        }
    }
}
