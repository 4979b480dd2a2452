/*
 * Escapes &, < and > as bracketed entity text and reverses it.
 */
using System;
namespace Caltenix.Text
{
    /// <summary>
    /// 将Xml文档中的一些特殊字符转化为Xml标记
    /// </summary>
    public class XmlContent
    {
        /// <summary>
        /// 编码
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string Encode(string Value)
        {
            // '&' goes first so the ampersands added by later replacements are not escaped again,
            // e.g. "a<b" becomes "a[&lt;]b".
            Value = Value.Replace("&", "[&amp;]");
            Value = Value.Replace("<", "[&lt;]");
            Value = Value.Replace(">", "[&gt;]");
            return Value;
        }

        /// <summary>
        /// 解码
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string Decode(string Value)
        {
            // Only the bracketed forms are reversed; plain "&lt;" in the input stays as it is.
            Value = Value.Replace("[&amp;]", "&");
            Value = Value.Replace("[&lt;]", "<");
            Value = Value.Replace("[&gt;]", ">");
            return Value;
        }
    }
}
