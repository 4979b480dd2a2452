/*
 * An immutable message plus a return address, shown by the success page. The class is marked
 * serializable.
 */
using System;

namespace Pismire.Components
{
    /// <summary>
    /// 业务完成信息, 由 ~/Succeed.aspx 显示
    /// </summary>
    [Serializable]
    public class SucceedInfo
    {
        private string m_Message;
        private string m_SourceUrl;

        /// <summary>
        /// Uses the current request's raw URL as the return address, so this overload needs
        /// PismireContext.Current to be available.
        /// </summary>
        public SucceedInfo(string message)
            : this(message, PismireContext.Current.RawUrl)
        {
        }

        public SucceedInfo(string message, string sourceUrl)
        {
            m_Message = message;
            m_SourceUrl = sourceUrl;
        }

        /// <summary>
        /// 信息
        /// </summary>
        public string Message
        {
            get { return m_Message; }
        }

        /// <summary>
        /// 返回地址
        /// </summary>
        public string SourceUrl
        {
            get { return m_SourceUrl; }
        }
    }
}
