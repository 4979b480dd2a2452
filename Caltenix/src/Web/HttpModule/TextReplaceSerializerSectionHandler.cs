/*
 * Configuration section handler that turns the raw section XML into a TextReplaceConfiguration
 * with XmlSerializer.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Configuration;

namespace Caltenix.Web.HttpModule
{
    /// <summary>
    /// TextReplaceSerializerSectionHandler 序列化器
    /// </summary>
    public class TextReplaceSerializerSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// 序列化器实现函数
        /// </summary>
        public virtual object Create(object parent, object configContext,
          XmlNode section)
        {
            XmlSerializer xser = new XmlSerializer(typeof(TextReplaceConfiguration));
            // The root element of the section must be named TextReplaceConfig to match the XmlRoot
            // on the target class.
            return xser.Deserialize(new XmlNodeReader(section));
        }
    }
}
