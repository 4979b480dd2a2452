/*
 * Tells whether text parses as an IPv4 or IPv6 address, counting null or empty text as invalid.
 */
using System;

namespace Caltenix.Net.Mail
{
    /// <summary>
    /// IP地址辅助类
    /// </summary>
    public class IPAddress
    {
        /// <summary>
        /// 是否为有效的IP地址
        /// </summary>
        public static bool IsValidIP(string ip)
        {
            System.Net.IPAddress address;
            return !string.IsNullOrEmpty(ip) && System.Net.IPAddress.TryParse(ip, out address);
        }
    }
}
