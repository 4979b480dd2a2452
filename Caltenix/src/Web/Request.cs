/*
 * Reads one request parameter by name from the current HTTP request and treats a missing or empty
 * value as absent. It works only while HttpContext.Current is set.
 */
using System;
using System.Web;

namespace Caltenix.Web
{
    /// <summary>
    /// Request 参数读取
    /// </summary>
    public class Request
    {
        /// <summary>
        /// 读取请求参数(QueryString、Form、Cookies、ServerVariables)，为空时返回默认值
        /// </summary>
        public static string ReadParamsString(string name, string defaultValue)
        {
            string value = HttpContext.Current.Request.Params[name];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
