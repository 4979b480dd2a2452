/*
 * Serializable holder for what a login authentication cookie carries about the user, how the user
 * was authenticated, and the cookie itself. Each property wraps one private field and adds no
 * logic. Every setter except UserData's is internal, so outside this assembly the object is
 * read-only apart from UserData.
 */
using System;

namespace Pismire.Components
{
    /// <summary>
    /// 登录身份验证Cookie实体类
    /// </summary>
    [Serializable()]
    public class Identity
    {
        //身份验证类型
        private string _AuthenticationType;
        /// <summary>
        /// The internal setter means values are assigned by code in this assembly when the identity
        /// is built; other assemblies can only read them.
        /// </summary>
        public string AuthenticationType
        {
            get { return this._AuthenticationType; }
            internal set { this._AuthenticationType = value; }
        }

        //是否通过身份验证
        private bool m_IsAuthenticated;
        public bool IsAuthenticated
        {
            get { return m_IsAuthenticated; }
            internal set { m_IsAuthenticated = value; }
        }

        //用户名称
        private string _UserName;
        public string UserName
        {
            get { return this._UserName; }
            internal set { this._UserName = value; }
        }

        //登录验证方式
        private IdentityLoadMode _IdentityLoadMode;
        public IdentityLoadMode IdentityLoadMode
        {
            get { return this._IdentityLoadMode; }
            internal set { this._IdentityLoadMode = value; }
        }

        //客户端是否支持cookie
        private bool _CookiesSupported;
        public bool CookiesSupported
        {
            get { return this._CookiesSupported; }
            internal set { this._CookiesSupported = value; }
        }

        //客户端cookie的域名
        private string _CookieDomain;
        public string CookieDomain
        {
            get { return this._CookieDomain; }
            internal set { this._CookieDomain = value; }
        }

        //客户端cookie的路径
        private string _CookiePath;
        public string CookiePath
        {
            get { return this._CookiePath; }
            internal set { this._CookiePath = value; }
        }


        private DateTime _Expires;
        public DateTime Expires
        {
            get { return this._Expires; }
            internal set { this._Expires = value; }
        }

        private int _Timeout;
        public int Timeout
        {
            get { return this._Timeout; }
            internal set { this._Timeout = value; }
        }

        private DateTime _IssueDate;
        public DateTime IssueDate
        {
            get { return this._IssueDate; }
            internal set { this._IssueDate = value; }
        }

        private string _UserData;
        /// <summary>
        /// UserData has the only public setter, so callers outside this assembly can attach their
        /// own data to the identity.
        /// </summary>
        public string UserData
        {
            get { return this._UserData; }

            set { this._UserData = value; }

        }

    }
}
