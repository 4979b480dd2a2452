/*
 * Validates strings against fixed patterns for e-mail addresses, phone numbers and dotted IPv4
 * addresses. It also strips HTML tags, script and style blocks. Substring cuts text to a width in
 * which each common CJK ideograph counts as two units. Each method works only on its arguments and
 * keeps no state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Caltenix
{
    public partial class Strings
    {
        #region 字符串验证

        /// <summary>
        /// 是否为邮箱
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns></returns>
        public static bool IsEmail(string value)
        {
            return Regex.IsMatch(value, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }

        /// <summary>
        /// 是否为电话号码
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns></returns>
        public static bool IsPhone(string value)
        {
            // The pattern allows an optional digits-and-dash prefix, then 4+7 digits, 3+8 digits
            // or a plain 7 to 8 digits, then an optional dash extension; "010-12345678" and
            // "0755-1234567" both match.
            return Regex.IsMatch(value, @"^(\d+-)?(\d{4}-?\d{7}|\d{3}-?\d{8}|\d{7,8})(-\d+)?$");
        }

        /// <summary>
        /// 是否为Ip地址
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns></returns>
        public static bool IsIPAddress(string value)
        {
            string str = @"^(((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))" +
                @"[.](((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))" +
                @"[.](((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))" +
                @"[.](((2[0-4]\d)|(25[0-5]))|(1\d{2})|([1-9]\d)|(\d))$";
            return Regex.IsMatch(value, str);
        }

        #endregion

        #region Html清理
        /// <summary>
        /// Html清理,过滤Html标签、脚本和样式,清理后为空时填充None
        /// </summary>
        /// <param name="value">待清理文本</param>
        /// <returns>清理好的字符串</returns>
        public static string HtmlClean(string value)
        {
            return HtmlClean(value,true,true,true,"None");
        }

        /// <summary>
        /// Html清理
        /// </summary>
        /// <param name="value">待清理文本</param>
        /// <param name="cleanHtml">是否过滤Html标签</param>
        /// <param name="cheanScript">是否过滤脚本</param>
        /// <param name="cleanStyle">是否过滤样式</param>
        /// <param name="fixBlankString">空值填充字符串,为空则不填充</param>
        /// <returns></returns>
        public static string HtmlClean(string value,bool cleanHtml,bool cheanScript,bool cleanStyle,string fixBlankString)
        {
            string regStr=string.Empty;
            if (cleanHtml)
            {
                regStr += "(<[^>]*>)|";
            }
            if(cheanScript)
            {
                // Script and style alternatives go in front so they are tried first at each
                // position. Otherwise the plain tag alternative would remove only the opening tag
                // and leave the script or style body in the text.
                regStr = @"(?<script><script[^>]*?>.*?</script>)|" + regStr;
            }
            if(cleanStyle)
            {
                regStr = @"(?<style><style[^>]*?>.*?</style>)|" + regStr;
            }
            // Singleline lets .*? span line breaks inside a block, and the lazy match stops at the
            // first closing tag.
            value = Regex.Replace(value, regStr, string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            //当文本清空并且待修复字符串不为空时修复字符串
            if (!string.IsNullOrEmpty(fixBlankString) && string.IsNullOrEmpty(value.Trim()))
            {
                value = fixBlankString;
            }
            return value;
        }

        /// <summary>
        /// 截取一定长度的汉字,以fix字符串来补充后面未成文的文字/字母
        /// </summary>
        /// <param name="stringToSub">待截取字符</param>
        /// <param name="length">需要截取的长度</param>
        /// <param name="substr">补充字符串</param>
        /// <returns>string</returns>
        public static string Substring(string stringToSub, int length,string substr)
        {
            Regex regex = new Regex("[\u4e00-\u9fa5]+", RegexOptions.Compiled);
            char[] stringChar = stringToSub.ToCharArray();
            StringBuilder sb = new StringBuilder();
            int nLength = 0;
            for (int i = 0; i < stringChar.Length; i++)
            {
                // Characters from U+4E00 to U+9FA5 count as two units, and all others count as
                // one.
                if (regex.IsMatch((stringChar[i]).ToString()))
                {
                    nLength += 2;
                }
                else
                {
                    nLength = nLength + 1;
                }
                if (nLength <= length)
                {
                    sb.Append(stringChar[i]);
                }
                else
                {
                    // The loop stops at the first character that would exceed length: "中文abc" with
                    // length 5 counts 2, 4, 5, then 6 at "b", giving "中文a".
                    break;
                }
            }
            // The suffix is added only when something was cut off, so an input that fits is
            // returned unchanged.
            if (sb.ToString() != stringToSub)
            {
                sb.Append(substr);
            }
            return sb.ToString();
        }
        #endregion
    }
}
