/*
 * Validates a string against null, empty and length rules and then cleans it with a chosen set of
 * HTML and script filters. Every public Filter overload forwards to the ten-argument one, filling
 * the flags it omits. The full Filter rejects input by returning defaultValue, and passes accepted
 * text to innerFilter. innerFilter applies each selected pass in a fixed order and records which
 * ones changed the text. Callers get two out values: reasons holds FailReasons bits for rejection
 * or alteration, and failFilterType holds the FilterType bits of the passes that actually rewrote
 * the value.
 */
using System;
using System.Text.RegularExpressions;

namespace Caltenix
{
    public partial class Strings
    {
        #region String 验证过滤

        /// <summary>
        /// 验证失败时丢弃值的调用者所用的默认值
        /// </summary>
        public const string KeepFilterNot = "";
 
        /// <summary>
        /// 验证/过滤 字符串，允许子字符串
        /// </summary>
        public static string Filter(string value, string defaultValue, int minLength, int maxLength, FilterType type,out FailReasons reasons,out FilterType failFilterType)
        {
            // Null and empty are both refused here and over-long input is truncated rather than
            // rejected, since substring is passed as true and thorwAllError as false.
            return Filter(value, defaultValue, minLength, maxLength, type, false, false, true, false, out reasons, out failFilterType);
        }

        /// <summary>
        /// 验证/过滤 字符串，允许子字符串
        /// </summary>
        public static string Filter(string value, string defaultValue, int minLength, int maxLength, FilterType type, bool substring, out FailReasons reasons, out FilterType failFilterType)
        {
            // Same as the shortest overload, except that the caller decides whether over-long
            // input is truncated or replaced by defaultValue.
            return Filter(value, defaultValue, minLength, maxLength, type, false, false, substring, false, out reasons, out failFilterType);
        }

        /// <summary>
        /// 验证/过滤 字符串，允许子字符串
        /// </summary>
        public static string Filter(string value, string defaultValue, int minLength, int maxLength, FilterType type, bool allowNullOrEmpty, bool substring, out FailReasons reasons, out FilterType failFilterType)
        {
            // One flag covers both cases, so null and empty are either both accepted or both
            // refused.
            return Filter(value, defaultValue, minLength, maxLength, type, allowNullOrEmpty, allowNullOrEmpty, substring, false, out reasons, out failFilterType);
        }

        /// <summary>
        /// 验证/过滤 字符串，允许子字符串
        /// </summary>
        /// <param name="allowNull">允许为Null</param>
        /// <param name="allowEmpty">允许为空</param>
        public static string Filter(string value, string defaultValue, int minLength, int maxLength, FilterType type, bool allowNull, bool allowEmpty, bool substring, out FailReasons reasons, out FilterType failFilterType)
        {
            // With thorwAllError false, truncation and filtering leave reasons at Succeed; only
            // null, empty or too-short input is reported.
            return Filter(value, defaultValue, minLength, maxLength, type, allowNull, allowEmpty, substring, false, out reasons, out failFilterType);
        }

        /// <summary>
        /// 验证/过滤 字符串，允许子字符串
        /// </summary>
        /// <param name="allowNull">允许为Null</param>
        /// <param name="allowEmpty">允许为空</param>
        /// <param name="thorwAllError">是否抛弃除了失败原因为Succeed时返回值之外的所有值</param>
        public static string Filter(string value, string defaultValue, int minLength, int maxLength, FilterType type, bool allowNull, bool allowEmpty, bool substring,bool thorwAllError, out FailReasons reasons, out FilterType failFilterType)
        {
            // Both outs start at their zero values, so any early return reports success and no
            // filter activity unless a branch adds a bit.
            reasons = FailReasons.Succeed;
            failFilterType = FilterType.NoFilter;
            // Null is handled before any length check, so minLength and maxLength never apply to
            // it.
            if (value == null)
            {
                if (allowNull)
                {
                    // An allowed null is returned as null, not replaced by defaultValue.
                    return value;
                }
                else 
                {
                    reasons |= FailReasons.Null;
                    return defaultValue;
                }
            }
            else if (value == string.Empty)
            {
                // Empty input passes when allowEmpty is set or when minLength is 0 or negative,
                // even if allowEmpty is false. It is returned unchanged without running any
                // filter, so failFilterType stays NoFilter.
                if (allowEmpty || minLength < 1)
                {
                    return value;
                }
                else  
                {
                    reasons |= FailReasons.Empty;
                    return defaultValue;
                }
            }
            else
            {
                // Unaltered copy of the input, compared at the end to detect whether truncation or
                // filtering changed anything.
                string tempValue = value;
                // Too-short input is rejected even when substring is true. For example, minLength
                // 3 and "ab" returns defaultValue with reasons = MixLength.
                if (value.Length < minLength)
                {
                    reasons |= FailReasons.MixLength;
                    return defaultValue;
                }
                else
                {
                    if (value.Length > maxLength)
                    {
                        // thorwAllError only decides whether the overflow is recorded in reasons.
                        // The truncate-or-reject choice below is made either way.
                        if (thorwAllError)
                        {
                            reasons |= FailReasons.MaxLength;
                        }
                        if (substring)
                        {
                            // The truncated text, not the original, is what the filters below
                            // receive.
                            value = Strings.Substring(value, maxLength, string.Empty);                                
                        }
                        else
                        {
                            // Without substring, over-long input is rejected before filtering, so
                            // failFilterType stays NoFilter.
                            return defaultValue;
                        }
                    }
                    // Filtering runs only on non-empty input that passed the length checks. A
                    // filter can shorten or lengthen the text, and the result is not re-checked
                    // against minLength or maxLength.
                    value = innerFilter(value, type, out failFilterType);
                    // This compares against the pre-truncation copy. If Strings.Substring returned
                    // a shorter string, Filter is set together with MaxLength even when no filter
                    // pass changed anything.
                    if (thorwAllError && value != tempValue)
                    {
                        reasons |= FailReasons.Filter;
                    }
                    // The possibly altered value is returned whatever thorwAllError is; that flag
                    // only affects which bits reach reasons.
                    return value;
                }
            }
        }
        /// <summary>
        /// Runs the selected passes in a fixed order: script events, script tags, unsafe tags, HTML
        /// encoding, the separator character, then letters and digits only. Each pass sees the
        /// previous pass's output, so combining flags can compound. For example, with Html,
        /// "&lt;script&gt;" first becomes "&amp;lt;script&amp;gt;" and HtmlEncode then turns its
        /// ampersands into "&amp;amp;".
        /// </summary>
        private static string innerFilter(string value,FilterType type,out FilterType failFilterType)
        {
            // Each pass adds its own bit only when it changed the text, so a selected pass that
            // found nothing to rewrite leaves no trace here.
            failFilterType = FilterType.NoFilter;
            Regex regex;
            // Updated after every pass that changes the text, so each comparison measures only the
            // effect of that one pass.
            string tempValue = value;
            //过滤不安全字符串  
            if ((type & Caltenix.Strings.FilterType.FilterUnSafeString) > 0)
            {
            }

            //过滤脚本事件
            if ((type & FilterType.FilterUnSafeScript) > 0)
            {
                //第一步，去掉 href="javascript:" 部分
                //第二步，去掉 onclik、onmouseover 等事件 
                regex = new System.Text.RegularExpressions.Regex(" href *= *[^>]*script *:", RegexOptions.IgnoreCase);
                // The match must start with a space before href, and the greedy [^>]* runs to the
                // last "script:" inside the tag. For example, <a href="javascript:alert(1)">
                // becomes <a alert(1)">.
                value = regex.Replace(value, "");
                regex = new System.Text.RegularExpressions.Regex(" on\\w* *=", RegexOptions.IgnoreCase);
                // Any attribute name beginning with "on" after a space is renamed rather than
                // removed. For example, ` onclick="x"` becomes ` _disibledevent="x"`, and ` one=`
                // is caught too.
                value = regex.Replace(value, " _disibledevent=");
                regex = null;
                if (value != tempValue)
                {
                    failFilterType |= FilterType.FilterUnSafeScript;
                    tempValue = value;
                }
            }
            //过滤脚本标签
            if ((type & Caltenix.Strings.FilterType.FilterScript) > 0)
            {
                #region 过滤脚本
                regex = new System.Text.RegularExpressions.Regex("<(/?)script([^>]*)>", RegexOptions.IgnoreCase);
                // The tag is escaped instead of deleted. $1 keeps a closing slash and $2 keeps the
                // attributes, so <script src="a.js"> becomes &lt;script src="a.js"&gt;.
                value = regex.Replace(value, "&lt;$1script$2&gt;");
                regex = null;
                if (value != tempValue)
                {
                    failFilterType |= FilterType.FilterScript;
                    tempValue = value;
                }
                #endregion
            }
            //过滤不安全的html标签
            if ((type & Caltenix.Strings.FilterType.FilterUnSafeHtml) > 0)
            {
                #region 过滤不安全的html标签
                regex = new System.Text.RegularExpressions.Regex("<(/?)iframe([^>]*)>", RegexOptions.IgnoreCase);
                // iframe and frameset tags are escaped whole, with slash and attributes kept as in
                // the script pass.
                value = regex.Replace(value, "&lt;$1iframe$2&gt;");
                regex = new System.Text.RegularExpressions.Regex("<(/?)frameset([^>]*)>", RegexOptions.IgnoreCase);
                value = regex.Replace(value, "&lt;$1frameset$2&gt;");
                regex = new System.Text.RegularExpressions.Regex("<meta", RegexOptions.IgnoreCase);
                // Only the opening "<meta" is escaped, and the tag's closing ">" is left as it
                // was.
                value = regex.Replace(value, "&lt;meta");
                regex = null;
                if (value != tempValue)
                {
                    failFilterType |= FilterType.FilterUnSafeHtml;
                    tempValue = value;
                }
                #endregion
            }
            //过滤Html
            if ((type & Caltenix.Strings.FilterType.FilterHtml) > 0)
            {
                // This uses the HttpContext of the current request, so it needs a request context
                // to be available.
                value = System.Web.HttpContext.Current.Server.HtmlEncode(value);
                if (value != tempValue)
                {
                    failFilterType |= FilterType.FilterHtml;
                    tempValue = value;
                }
            }
            //过滤|符
            if ((type & Caltenix.Strings.FilterType.FilterSystemChar) > 0)
            {
                // Each ASCII "|" becomes the full-width "｜", which keeps the text readable while
                // removing the plain character.
                value = value.Replace("|", "｜");
                if (value != tempValue)
                {
                    failFilterType |= FilterType.FilterSystemChar;
                    tempValue = value;
                }
            }
            //只允许字母和数字
            if ((type & Caltenix.Strings.FilterType.FilterNoEnglishAndNumber) > 0)
            {
                // Every character other than ASCII letters, digits and underscore is deleted; the
                // empty matches the * allows replace nothing. For example, "a-b c!" becomes "abc".
                regex = new System.Text.RegularExpressions.Regex(@"[^a-zA-Z0-9_]*");
                value = regex.Replace(value, "");
                regex = null;
                if (value != tempValue)
                {
                    failFilterType |= FilterType.FilterNoEnglishAndNumber;
                    tempValue = value;
                }
            }
            // The result may be an empty string, for example when the letters-and-digits pass
            // removes everything, and the caller returns it as is.
            return value;
        }
       
        /// <summary>
        /// 验证/过滤 字符串失败的原因
        /// </summary>
        public enum FailReasons
        {
            /// <summary>
            /// 成功
            /// </summary>
            Succeed = 0,
            /// <summary>
            /// 为Null
            /// </summary>
            Null = 1,
            /// <summary>
            /// 为空字符串
            /// </summary>
            Empty = 2,
            /// <summary>
            /// 字符串过短
            /// </summary>
            MixLength = 4,
            /// <summary>
            /// 字符串过长
            /// </summary>
            MaxLength = 8,
            /// <summary>
            /// 字符串不合法(过滤)
            /// </summary>
            Filter = 16,
            /// <summary>
            /// 成功(Succeed)
            /// </summary>
            None = Succeed,
            /// <summary>
            /// 成功(Succeed)
            /// </summary>
            Okay = Succeed,
            /// <summary>
            /// 字符串过短(MixLength)
            /// </summary>
            TooShort = MixLength,
            /// <summary>
            /// 字符串过长(MaxLength)
            /// </summary>
            TooLong = MaxLength,
            /// <summary>
            /// 字符串不合法(Filter)
            /// </summary>
            UnSafe = Filter
        }
        /// <summary>
        /// 验证过滤条件
        /// </summary>
        [Flags]
        public enum FilterType
        {
            /// <summary>
            /// 不安全字符串
            /// </summary>
            FilterUnSafeString = 1,
            /// <summary>
            /// 不执行危险事件{onmouseover,onclick,onfocus} 
            /// </summary>
            FilterUnSafeScript = 2,
            /// <summary>
            /// 过滤脚本标签{<script></script>} 
            /// </summary>
            FilterScript = 4,
            /// <summary>
            /// 不允许不和谐的html标签 {<iframe></iframe>}
            /// </summary>
            FilterUnSafeHtml = 8,
            /// <summary>
            /// 禁止全部html字符串
            /// </summary>
            FilterHtml = 16,
            /// <summary>
            /// 禁止系统用到的分割符，{|}
            /// </summary>
            FilterSystemChar = 32,
            /// <summary>
            /// 只允许字符和数字 {0-9,a-z,A-Z}
            /// </summary>
            FilterNoEnglishAndNumber = 64,
            /// <summary>
            /// 不执行任何过滤
            /// </summary>
            NoFilter = 0,
            /// <summary>
            /// 安全(FilterUnSafeString)
            /// </summary>
            Safe = FilterUnSafeString,
            /// <summary>
            /// 正常、不和谐字符(FilterUnSafeString + FilterUnSafeScript)
            /// </summary>
            SafeScript = FilterUnSafeString + FilterUnSafeScript,
            /// <summary>
            /// 不和谐脚本(FilterUnSafeString + FilterUnSafeScript + FilterScript)
            /// </summary>
            AllScript = FilterUnSafeString + FilterUnSafeScript + FilterScript,
            /// <summary>
            /// 不和谐Html(FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml)
            /// </summary>
            SafeHtml = FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml,
            /// <summary>
            /// Html(FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml + FilterHtml)
            /// </summary>
            Html = FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml + FilterHtml,
            /// <summary>
            /// 所有限制(FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml + FilterHtml + FilterSystemChar + FilterNoEnglishAndNumber)
            /// </summary>
            Normal = FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml + FilterHtml + FilterSystemChar + FilterNoEnglishAndNumber,
            /// <summary>
            /// 英文和数字(FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml + FilterHtml + FilterSystemChar)
            /// </summary>
            OnlyEnglishAndNumber = FilterUnSafeString + FilterUnSafeScript + FilterScript + FilterUnSafeHtml + FilterHtml + FilterSystemChar,
            /// <summary>
            /// 不执行任何过滤(NoFilter)
            /// </summary>
            None = NoFilter,
            /// <summary>
            /// 不执行任何过滤(NoFilter)
            /// </summary>
            Null = NoFilter,
            /// <summary>
            /// 不安全字符串(FilterUnSafeString)
            /// </summary>
            UnSafeString = FilterUnSafeString,
            /// <summary>
            /// 不执行危险事件(FilterUnSafeScript)
            /// </summary>
            UnSafeScript = FilterUnSafeScript,
            /// <summary>
            /// 过滤脚本标签(FilterScript)
            /// </summary>
            Script = FilterScript,
            /// <summary>
            /// 不和谐的html标签(FilterUnSafeHtml)
            /// </summary>
            UnSafeHtml = FilterUnSafeHtml,
            /// <summary>
            /// 系统分割符(FilterSystemChar)
            /// </summary>
            SystemChar = FilterSystemChar,
            /// <summary>
            /// 只允许字母和数字(FilterNoEnglishAndNumber)
            /// </summary>
            NoEnglishAndNumber = FilterNoEnglishAndNumber,
            /// <summary>
            /// 只允许字母和数字(FilterNoEnglishAndNumber)
            /// </summary>
            AllEnglishAndNumber = FilterNoEnglishAndNumber,
            /// <summary>
            /// 所有限制(Normal)
            /// </summary>
            All = Normal,
            /// <summary>
            /// 所有限制(Normal)
            /// </summary>
            ALL = Normal,
            /// <summary>
            /// 所有限制，但允许字母和数字以外的字符(Normal - FilterNoEnglishAndNumber)
            /// </summary>
            Allow_All = Normal - FilterNoEnglishAndNumber,
            /// <summary>
            /// 不和谐的html标签(FilterUnSafeHtml)
            /// </summary>
            HTMLTag = FilterUnSafeHtml,
            /// <summary>
            /// 不和谐的html代码(FilterUnSafeHtml)
            /// </summary>
            HtmlCode = FilterUnSafeHtml,
            /// <summary>
            /// 脚本标签(FilterScript)
            /// </summary>
            Label = FilterScript,
            /// <summary>
            /// 脚本事件(FilterUnSafeScript)
            /// </summary>
            ForumCode = FilterUnSafeScript,
            /// <summary>
            /// 不安全字符串(FilterUnSafeString)
            /// </summary>
            SqlChar = FilterUnSafeString,
            /// <summary>
            /// 不安全字符串(FilterUnSafeString)
            /// </summary>
            SubQuery = FilterUnSafeString
        }
        #endregion
    }
}
