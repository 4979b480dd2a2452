/*
 * Keeps the online status of one session: who is on the site, where they are, and which address,
 * platform and browser they use. The public constructors fill the record through Init from the
 * member record and the current HTTP request. Each static *_Validate method filters or
 * range-checks one value and throws an input error when it fails. CheckMe runs those validators
 * over the private fields and passes string fields by reference, so the filtered strings replace
 * the stored ones. DbFieldName maps each property to its column name, and the two key formats
 * build cache keys from the application's cache name.
 */
using System;
using System.Text;

using Caltenix;

using Pismire.Exceptions;
using Pismire.Helper;
using Pismire.Querys;

namespace Pismire.Components
{
    /// <summary>
    /// 在线状态
    /// </summary>
    public class Online : SimpleDbComponentBase
    {
        #region 缓存键

        /// <summary>
        /// Composite format for a per-ID cache key: with a cache name of "app" and ID 7,
        /// string.Format gives "app_Components.Online_ID7". The prefix is read from
        /// PismireContext.Current once, when the type is first initialized, so a later change of
        /// cache name does not reach these keys.
        /// </summary>
        public static readonly string IDKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Online_ID{0}";
        /// <summary>
        /// Same scheme, but keyed by session ID instead of the numeric ID.
        /// </summary>
        public static readonly string SessionIDKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Online_SID{0}";

        #endregion

        #region 属性及验证

        private string m_SessionID;
        /// <summary>
        /// 会话ID
        /// </summary>
        public string SessionID
        {
            get { return m_SessionID; }
            set { m_SessionID = value; }
        }

        /// <summary>
        /// Runs the session ID through Strings.Filter, accepting 1 to 255 characters, and writes
        /// the filtered result back through the ref parameter. A fail reason other than None
        /// becomes a StringInputError that carries the localized field label, the bounds and the
        /// filter type that was hit.
        /// </summary>
        public static void SessionID_Validate(ref string sessionID)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            sessionID = Strings.Filter(sessionID,
                string.Empty, 1, 255, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.Label | Strings.FilterType.SubQuery,
                false, false, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineSessionID"), "(SessionID)"),
                    1, 255, failResult, filterType);
            }
        }

        private int m_MemberID;
        /// <summary>
        /// 会员ID
        /// </summary>
        public int MemberID
        {
            get { return m_MemberID; }
            set { m_MemberID = value; }
        }

        /// <summary>
        /// Zero is allowed because the Member getter and Init both treat any ID below 1 as the
        /// anonymous member; only negative values throw.
        /// </summary>
        public static void MemberID_Validate(int memberID)
        {
            if (memberID < 0)
            {
                throw new Int32InputError(
                    Pismire.Utils.ResourceManager.GetString("OnlineMemberID") + "(MemberID)",
                    memberID, 0);
            }
        }

        private Member m_Member;
        /// <summary>
        /// While m_Member is null, every read resolves the member from MemberID: an ID above 0 goes
        /// to Members.GetMember, and anything else goes to the anonymous member. The result is not
        /// kept in m_Member, so repeated reads query Members again.
        /// </summary>
        public Member Member
        {
            get
            {
                if (m_Member == null)
                {
                    if (MemberID > 0)
                    {
                        return Members.GetMember(MemberID);
                    }
                    else
                    {
                        return Members.GetAnonymousMember();
                    }
                }
                else
                    return m_Member;
            }
            // Stores only the ID and clears m_Member, so the next read resolves the member afresh.
            // For example, assigning a member with ID 42 makes the getter call
            // Members.GetMember(42), while assigning null sets MemberID to 0 and yields the
            // anonymous member.
            set
            {
                m_Member = null;
                if (value != null)
                {
                    MemberID = value.ID;
                }
                else MemberID = 0;
            }
        }

        private string m_NickName;
        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName
        {
            get { return m_NickName; }
            set { m_NickName = value; }
        }

        /// <summary>
        /// The nickname must be 2 to 120 characters after filtering. Unlike the session ID filter,
        /// the mask also includes forum code and HTML code.
        /// </summary>
        public static void NickName_Validate(ref string nickName)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            nickName = Strings.Filter(nickName,
                string.Empty, 2, 120, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.ForumCode | Strings.FilterType.HtmlCode | Strings.FilterType.SubQuery | Strings.FilterType.Label,
                false, false, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineNickName"), "(NickName)"),
                    2, 120, failResult, filterType);
            }
        }

        private bool m_IsHidden;
        /// <summary>
        /// 隐身
        /// </summary>
        public bool IsHidden
        {
            get { return m_IsHidden; }
            set { m_IsHidden = value; }
        }

        private bool m_IsAnonymous;
        /// <summary>
        /// 是否为匿名用户
        /// </summary>
        public bool IsAnonymous
        {
            get { return m_IsAnonymous; }
            set { m_IsAnonymous = value; }
        }

        private string m_OnlineIcon;
        /// <summary>
        /// 在线图标
        /// </summary>
        public string OnlineIcon
        {
            get { return m_OnlineIcon; }
            set { m_OnlineIcon = value; }
        }

        /// <summary>
        /// The icon path accepts 5 to 255 characters, with the same filter mask as the nickname.
        /// </summary>
        public static void OnlineIcon_Validate(ref string onlineIcon)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            onlineIcon = Strings.Filter(onlineIcon,
                string.Empty, 5, 255, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.ForumCode | Strings.FilterType.HtmlCode | Strings.FilterType.SubQuery | Strings.FilterType.Label,
                false, false, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineIcon"), "(OnlineIcon)"),
                    5, 255, failResult, filterType);
            }
        }

        private string m_LocationText;
        /// <summary>
        /// 当前位置(描述)
        /// </summary>
        public string LocationText
        {
            get { return m_LocationText; }
            set { m_LocationText = value; }
        }

        /// <summary>
        /// Uses the same 1 to 255 range as the session ID, but passes true for the first two
        /// boolean options of Strings.Filter, where the other string validators pass false.
        /// </summary>
        public static void LocationText_Validate(ref string locationText)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            locationText = Strings.Filter(locationText,
                string.Empty, 1, 255, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.ForumCode | Strings.FilterType.HtmlCode | Strings.FilterType.SubQuery | Strings.FilterType.Label,
                true, true, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineLocationText"), "(LocationText)"),
                    1, 255, failResult, filterType);
            }
        }

        private string m_LocationUrl;
        /// <summary>
        /// 当前位置(Url)
        /// </summary>
        public string LocationUrl
        {
            get { return m_LocationUrl; }
            set { m_LocationUrl = value; }
        }

        /// <summary>
        /// URLs shorter than 4 characters are rejected; the filter mask matches the nickname's.
        /// </summary>
        public static void LocationUrl_Validate(ref string locationUrl)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            locationUrl = Strings.Filter(locationUrl,
                string.Empty, 4, 255, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.ForumCode | Strings.FilterType.HtmlCode | Strings.FilterType.SubQuery | Strings.FilterType.Label,
                false, false, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineLocationUrl"), "(LocationUrl)"),
                    4, 255, failResult, filterType);
            }
        }

        private string m_SignIP;
        /// <summary>
        /// 登录Ip
        /// </summary>
        public string SignIP
        {
            get { return m_SignIP; }
            set { m_SignIP = value; }
        }

        /// <summary>
        /// Only checks the value with Strings.IsIPAddress; the string is not rewritten even though
        /// it is passed by reference.
        /// </summary>
        public static void SignIP_Validate(ref string signIP)
        {
            if (! Strings.IsIPAddress(signIP))
            {
                throw new PismireException(Pismire.Utils.ResourceManager.GetString("OnlineSignIPError"));
            }
        }

        private DateTime m_SignTime;
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime SignTime
        {
            get { return m_SignTime; }
            set { m_SignTime = value; }
        }

        /// <summary>
        /// Accepts times from Caltenix.Convert.MixDateTime to MaxDateTime inclusive; anything
        /// outside that range throws DateTimeInputError, which carries both bounds.
        /// </summary>
        public static void SignTime_Validate(DateTime signTime)
        {
            if (signTime < Caltenix.Convert.MixDateTime || signTime > Caltenix.Convert.MaxDateTime)
            {
                throw new DateTimeInputError(
                    Pismire.Utils.ResourceManager.GetString("OnlineSignTime") + "(SignTime)",
                    signTime, Caltenix.Convert.MixDateTime, Caltenix.Convert.MaxDateTime);
            }
        }

        private DateTime m_LastActivityTime;
        /// <summary>
        /// 最近活动时间
        /// </summary>
        public DateTime LastActivityTime
        {
            get { return m_LastActivityTime; }
            set { m_LastActivityTime = value; }
        }

        /// <summary>
        /// Uses the same bounds as SignTime.
        /// </summary>
        public static void LastActivityTime_Validate(DateTime lastActivityTime)
        {
            if (lastActivityTime < Caltenix.Convert.MixDateTime || lastActivityTime > Caltenix.Convert.MaxDateTime)
            {
                throw new DateTimeInputError(
                    Pismire.Utils.ResourceManager.GetString("OnlineLastActivityTime") + "(LastActivityTime)",
                    lastActivityTime, Caltenix.Convert.MixDateTime, Caltenix.Convert.MaxDateTime);
            }
        }

        private string m_Os;
        /// <summary>
        /// os
        /// </summary>
        public string Os
        {
            get { return m_Os; }
            set { m_Os = value; }
        }

        /// <summary>
        /// Uses the same 1 to 255 range and filter mask as the browser name.
        /// </summary>
        public static void Os_Validate(ref string os)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            os = Strings.Filter(os,
                string.Empty, 1, 255, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.ForumCode | Strings.FilterType.HtmlCode | Strings.FilterType.SubQuery | Strings.FilterType.Label,
                false, false, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineOs"), "(Os)"),
                    1, 255, failResult, filterType);
            }
        }

        private string m_Broswer;
        /// <summary>
        /// 浏览器名称
        /// </summary>
        public string Broswer
        {
            get { return m_Broswer; }
            set { m_Broswer = value; }
        }

        /// <summary>
        /// Checks the browser name taken from the request; it is filtered to 1 to 255 characters.
        /// </summary>
        public static void Broswer_Validate(ref string broswer)
        {
            Strings.FailReasons failResult = default(Strings.FailReasons);
            Strings.FilterType filterType = default(Strings.FilterType);
            broswer = Strings.Filter(broswer,
                string.Empty, 1, 255, Strings.FilterType.HTMLTag | Strings.FilterType.SqlChar | Strings.FilterType.ForumCode | Strings.FilterType.HtmlCode | Strings.FilterType.SubQuery | Strings.FilterType.Label,
                false, false, false, true, out failResult, out filterType);

            if (failResult != Strings.FailReasons.None)
            {
                throw new StringInputError(
                    string.Concat(Pismire.Utils.ResourceManager.GetString("OnlineBroswer"), "(Broswer)"),
                    1, 255, failResult, filterType);
            }
        }

        #endregion

        #region IComponent接口实现

        /// <summary>
        /// Runs each field's validator in turn and stops at the first failure, since every
        /// validator throws. String fields are passed by reference, so after a successful call they
        /// hold the filtered values that will be stored. IsHidden and IsAnonymous have no validator
        /// here.
        /// </summary>
        public override void CheckMe()
        {
            Online.SessionID_Validate(ref m_SessionID);
            Online.MemberID_Validate(m_MemberID);
            Online.NickName_Validate(ref m_NickName);
            Online.NickName_Validate(ref m_NickName);
            Online.OnlineIcon_Validate(ref m_OnlineIcon);
            Online.LocationText_Validate(ref m_LocationText);
            Online.LocationUrl_Validate(ref m_LocationUrl);
            Online.SignIP_Validate(ref m_SignIP);
            Online.SignTime_Validate(m_SignTime);
            Online.LastActivityTime_Validate(m_LastActivityTime);
            Online.Os_Validate(ref m_Os);
            Online.Broswer_Validate(ref m_Broswer);
        }

        #endregion

        #region Constractor

        /// <summary>
        /// Leaves every field at its default value; unlike the public constructors, it reads
        /// neither the member record nor the HTTP request.
        /// </summary>
        internal Online() { }

        /// <summary>
        /// 在线状态(游客)
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="locationText"></param>
        /// <param name="locationUrl"></param>
        public Online(string sessionID, string locationText, string locationUrl)
        {
            // The guest form passes member ID 0, so Init picks the anonymous member and sets
            // IsAnonymous.
            Init(sessionID, 0, locationText, locationUrl);
        }

        /// <summary>
        /// 在线状态
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="memberID"></param>
        /// <param name="locationText"></param>
        /// <param name="locationUrl"></param>
        public Online(string sessionID, int memberID, string locationText, string locationUrl)
        {
            Init(sessionID, memberID, locationText, locationUrl);
        }

        /// <summary>
        /// Must run inside an HTTP request, because it reads HttpContext.Current.Request for the
        /// address, platform and browser. The member is resolved from the ID stored just before, so
        /// that ID must be assigned before Member is read. The nickname and the online icon come
        /// from that member and its group.
        /// </summary>
        private void Init(string sessionID, int memberID, string locationText, string locationUrl)
        {
            this.m_SessionID = sessionID;
            this.m_MemberID = memberID;
            this.m_LocationText = locationText;
            this.m_LocationUrl = locationUrl;
            Member member = this.Member;
            this.m_OnlineIcon = member.Group.OnlineIcon;
            this.m_NickName = member.NickName;
            // The ID alone decides this flag: 0 or any negative ID gives true, and 1 or above
            // gives false.
            this.m_IsAnonymous = memberID < 1;
            // The sign-in time and the last-activity time start out equal, both set to the local
            // time of construction.
            this.m_SignTime = this.m_LastActivityTime = DateTime.Now;
            System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
            this.m_SignIP = request.UserHostAddress;
            this.m_Os = request.Browser.Platform;
            this.m_Broswer = request.Browser.Browser;
        }

        #endregion

        // 数据库字段名称类
        public class DbFieldName:DbFieldNameBase
        {
            /// <summary>
            /// Column names used when reading or writing this record; each one equals its property
            /// name.
            /// </summary>
            public string SessionID = "SessionID";
            public string MemberID = "MemberID";
            public string NickName = "NickName";
            public string IsHidden = "IsHidden";
            public string IsAnonymous = "IsAnonymous";
            public string OnlineIcon = "OnlineIcon";
            public string LocationText = "LocationText";
            public string LocationUrl = "LocationUrl";
            public string SignIP = "SignIP";
            public string SignTime = "SignTime";
            public string LastActivityTime = "LastActivityTime";
            public string Os = "Os";
            public string Broswer = "Broswer";
        }
    }
}
