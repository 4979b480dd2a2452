/*
 * Computes one fixed expiry moment, the next minute that matches the pattern, on Create and again
 * on Initialize. HasExpired compares the clock against that moment, and Notify changes nothing, so
 * access never extends it.
 */
using System;

namespace HeyCacher.Components.Expirations
{
    /// <summary>
    /// 扩展格式时间过期策略，格式为"分 时 日 月 星期"，每段为*或以逗号分隔的数值，
    /// 如"0 3 * * *"表示每天3:00过期；到达下一个符合格式的时刻即过期
    /// </summary>
    [Serializable]
    public class ExtendedFormatTime : ICacheItemExpiration
    {
        private string timeFormat;
        private DateTime expirationTime;

        public ExtendedFormatTime() { }

        /// <summary>
        /// 时间格式
        /// </summary>
        public string TimeFormat
        {
            get { return this.timeFormat; }
        }

        /// <summary>
        /// 配置中的值按逗号拆成了多个参数，这里重新合并
        /// </summary>
        public void Create(params string[] Params)
        {
            // PolicySetting splits the attribute value on commas, so "0 3,15 * * *" arrives as "0
            // 3" and "15 * * *" and is joined back here.
            this.timeFormat = string.Join(",", Params).Trim();
            this.expirationTime = NextTime(DateTime.Now);
        }

        public bool HasExpired()
        {
            return DateTime.Now >= this.expirationTime;
        }

        public void Notify() { }

        public void Initialize(ExpirationItem owningCacheItem)
        {
            this.expirationTime = NextTime(DateTime.Now);
        }

        /// <summary>
        /// 取得from之后第一个符合格式的整分钟，一年内没有则永不过期
        /// </summary>
        private DateTime NextTime(DateTime from)
        {
            string[] fields = this.timeFormat.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length != 5)
                throw new FormatException("扩展时间格式应为\"分 时 日 月 星期\"：" + this.timeFormat);

            // The scan starts at the next whole minute: from 02:58:30 with "0 3 * * *" it tries
            // 02:59, then 03:00, which matches.
            DateTime t = new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0).AddMinutes(1);
            // The limit of 366*24*60 = 527040 minutes covers a full leap year.
            for (int i = 0; i < 366 * 24 * 60; i++, t = t.AddMinutes(1))
            {
                // Day of week follows DayOfWeek, so Sunday is 0. Values compare as text, so "05"
                // never matches 5.
                if (Match(fields[0], t.Minute) && Match(fields[1], t.Hour) && Match(fields[2], t.Day)
                    && Match(fields[3], t.Month) && Match(fields[4], (int)t.DayOfWeek))
                    return t;
            }
            return DateTime.MaxValue;
        }

        private static bool Match(string field, int value)
        {
            return field == "*" || Array.IndexOf(field.Split(','), value.ToString()) >= 0;
        }
    }
}
