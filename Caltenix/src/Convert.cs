/*
 * Parses strings into bool, Int32, Int16 and DateTime values. It falls back to a caller-supplied
 * default when parsing fails. For the numeric and date forms it also falls back when the value
 * lies outside an inclusive range, and MixDateTime and MaxDateTime give ready bounds for dates.
 */
using System;

namespace Caltenix
{
    /// <summary>
    /// 带范围与默认值的类型转换
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// 可用的最小时间(与SQL Server的datetime一致)
        /// </summary>
        public static readonly DateTime MixDateTime = new DateTime(1753, 1, 1);

        /// <summary>
        /// 可用的最大时间(与SQL Server的datetime一致)
        /// </summary>
        public static readonly DateTime MaxDateTime = new DateTime(9999, 12, 31, 23, 59, 59);

        /// <summary>
        /// 转换为布尔值，无法转换时返回默认值
        /// </summary>
        public static bool ToBoolean(string value, bool defaultValue)
        {
            bool result;
            // bool.TryParse accepts only "true" or "false", in any letter case, so "1" or "yes"
            // yield defaultValue.
            return bool.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// 转换为Int32，无法转换或不在[min,max]内时返回默认值
        /// </summary>
        public static int ToInt32(string value, int min, int max, int defaultValue)
        {
            int result;
            // Both bounds are inclusive: ToInt32("10", 0, 10, -1) gives 10, while "11" or "abc"
            // give -1.
            return int.TryParse(value, out result) && result >= min && result <= max ? result : defaultValue;
        }

        /// <summary>
        /// 转换为Int16，无法转换或不在[min,max]内时返回默认值
        /// </summary>
        public static short ToInt16(string value, short min, short max, short defaultValue)
        {
            short result;
            return short.TryParse(value, out result) && result >= min && result <= max ? result : defaultValue;
        }

        /// <summary>
        /// 转换为DateTime，无法转换或不在[min,max]内时返回默认值
        /// </summary>
        public static DateTime ToDateTime(string value, DateTime min, DateTime max, DateTime defaultValue)
        {
            DateTime result;
            // DateTime.TryParse reads the text with the current culture, so the same string can
            // parse differently under another culture.
            return DateTime.TryParse(value, out result) && result >= min && result <= max ? result : defaultValue;
        }
    }
}
