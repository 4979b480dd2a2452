/*
 * Base64-encodes and decodes strings, turning text into bytes with a named character set before
 * encoding and back into text after decoding.
 */
using System;
using System.Text;

namespace Caltenix.Text.Encoding
{
    /// <summary>
    /// Base64编/解码类
    /// </summary>
    public class Base64
    {
        /// <summary>
        /// 对字符串进行Base64编码
        /// </summary>
        /// <param name="Value">需要编码的字符串</param>
        /// <param name="Charset">字符串的编码名称</param>
        public static string Encode(string Value, string Charset)
        {
            // An empty Charset falls back to UTF-8; otherwise it must be a name that
            // Encoding.GetEncoding knows, such as "utf-16".
            if (Charset == string.Empty)
            {
                Charset = "UTF-8";
            }
            byte[] bytes = System.Text.Encoding.GetEncoding(Charset).GetBytes(Value);  // 把给定的字符串转成一个字节数组
            return System.Convert.ToBase64String(bytes); // 返回结果
        }


        /// <summary>
        /// 对字符串进行Base64解码
        /// </summary>
        /// <param name="Value">需要解码的字符串</param>
        /// <param name="Charset">字符串的编码名称</param>
        public static string Decode(string Value, string Charset)
        {
            if (Charset == string.Empty)
            {
                Charset = "UTF-8";
            }
            // Decode must get the same Charset that Encode used, or the bytes are read back as
            // different text.
            byte[] bytes = System.Convert.FromBase64String(Value);     // 转成字节
            return System.Text.Encoding.GetEncoding(Charset).GetString(bytes);            // 转成字符串
        }
    }
}
