/*
 * Criteria for searching members. Each optional filter pairs a value property with a Has flag that
 * the value's setter recomputes, so a data layer can test the flag to decide whether to apply that
 * filter. Text filters come with IsLike switches. Date and IP filters come as start and end pairs
 * that share one flag. Key folds every criterion, together with the inherited Order, into one
 * string that identifies the search.
 */
using System;
using Pismire;
using Pismire.Components;

namespace Pismire.Querys
{
    /// <summary>
    /// 用户的搜索情况
    /// </summary>
    public class UserQuery : QueryBase
    {
        #region 字段

        /// <summary>
        /// Bounds of the last-login IP range, held as long values. Only a positive bound sets
        /// HasLastLoginIP, and 0 is the unset default.
        /// </summary>
        private long m_LastLoginIPStart = 0;

        private long m_LastLoginIPEnd = 0;

        #endregion

        #region 标识

        /// <summary>
        /// Flags recomputed by the setters below. Each stays false until its property is assigned,
        /// whatever value the property starts with.
        /// </summary>
        private bool m_HasProviderUserKey = false;
        private bool m_HasUserName = false;
        private bool m_HasEmail = false;
        private bool m_HasComment = false;

        private bool m_HasCreationDate = false;

        private bool m_HasLastActivityDate = false;
        private bool m_HasLastLockoutDate = false;
        private bool m_HasLastLoginDate = false;
        private bool m_HasLastPasswordChangedDate = false;
        private bool m_HasLastLoginIP = false;

        #endregion


        /// <summary>
        /// 实现完整的赋名
        /// </summary>
        public override string Key
        {
            get
            {
                // Placeholders 0 to 22 match the arguments below in order. A new criterion needs
                // both a placeholder here and an argument there, because a placeholder index with
                // no argument makes string.Format throw FormatException.
                string keyFormat = "UserQuery_PUK{0}UN{1}UNI{2}EM{3}EMI{4}CM{5}CMI{6}IAD{7}ILO{8}CDS{9}CDE{10}LADS{11}LADE{12}LLDS{13}LLDE{14}LODS{15}LODE{16}LPCDS{17}LPCDE{18}LLIS{19}LLIE{20}SB{21}OD{22}";
                // Each argument is written with its ToString: null becomes empty text, bools
                // become True or False, enums become their names, and dates use the current
                // culture's format. For example, UserName tom with UserNameIsLike set puts
                // UNtomUNITrue into the key. FirstResult, MaxResults and ReadRecordCount are left
                // out, so two queries that differ only by page produce the same key.
                return string.Format(keyFormat
                , this.ProviderUserKey
                , this.UserName
                , this.UserNameIsLike
                , this.Email
                , this.EmailIsLike
                , this.Comment
                , this.CommentIsLike
                , this.IsApproved
                , this.IsLockedOut
                , this.CreationDateStart
                , this.CreationDateEnd
                , this.LastActivityDateStart
                , this.LastActivityDateEnd
                , this.LastLockoutDateStart
                , this.LastLockoutDateEnd
                , this.LastLoginDateStart
                , this.LastLoginDateEnd
                , this.LastPasswordChangedDateStart
                , this.LastPasswordChangedDateEnd
                , this.LastLoginIPStart
                , this.LastLoginIPEnd
                , this.SortBy
                , this.Order
                );
            }
        }




        #region 成员俱乐部用户标识-可选

        /// <summary>
        /// Typed as object, so a key of any type can be assigned. Only its ToString text is tested
        /// for the flag and placed into Key.
        /// </summary>
        private object m_ProviderUserKey = null;
        /// <summary>
        /// 成员最初的俱乐部用户标识
        /// </summary>
        public object ProviderUserKey
        {
            get
            {
                return this.m_ProviderUserKey;
            }
            set
            {
                this.m_ProviderUserKey = value;
                // Null, empty or whitespace-only text (after ToString().Trim()) leaves the flag
                // false. A Guid always counts as set, while the string "  " does not.
                this.m_HasProviderUserKey = ((value != null) && (value.ToString().Trim().Length > 0));
            }
        }

        /// <summary>
        /// 查询是指从最初的俱乐部用户标识
        /// </summary>
        public bool HasProviderUserKey
        {
            get
            {
                return this.m_HasProviderUserKey;
            }
        }

        #endregion


        #region 会员姓名-可选


        /// <summary>
        /// Null by default, so HasUserName starts false.
        /// </summary>
        private string m_UserName = null;
        /// <summary>
        /// 会员称
        /// </summary>
        public string UserName
        {
            get
            {
                return this.m_UserName;
            }
            set
            {
                this.m_UserName = value;
                // Same emptiness test as ProviderUserKey. The value is stored exactly as given,
                // untrimmed, and only the flag uses the trimmed form.
                this.m_HasUserName = ((null != value) && (value.Trim().Length > 0));
            }
        }

        /// <summary>
        /// 查询的原因指的是会员称
        /// </summary>
        public bool HasUserName
        {
            get
            {
                return m_HasUserName;
            }
        }
        /// <summary>
        /// A plain switch that leaves HasUserName untouched, so setting it alone does not add a
        /// name criterion.
        /// </summary>
        private bool m_UserNameIsLike = false;
        /// <summary>
        /// 搜索用户名是否采取类似的比较
        /// </summary>
        public bool UserNameIsLike
        {
            get
            {
                return this.m_UserNameIsLike;
            }
            set
            {
                this.m_UserNameIsLike = value;
            }
        }

        #endregion


        #region 邮箱-可选

        private string m_Email = null;
        /// <summary>
        /// 电子邮件地址
        /// </summary>
        public string Email
        {
            get
            {
                return this.m_Email;
            }
            set
            {
                this.m_Email = value;
                // A null or whitespace-only address clears HasEmail, even if an address was set
                // earlier.
                this.m_HasEmail = ((null != value) && (value.Trim().Length > 0));
            }
        }

        /// <summary>
        /// 查询是指的电子邮件地址
        /// </summary>
        public bool HasEmail
        {
            get
            {
                return this.m_HasEmail;
            }
        }

        /// <summary>
        /// 搜索的电子邮件地址是否采取类似的比较
        /// </summary>
        private bool m_EmailIsLike = false;
        /// <summary>
        /// Independent of HasEmail: changing it never marks the address as a criterion.
        /// </summary>
        public bool EmailIsLike
        {
            get
            {
                return this.m_EmailIsLike;
            }
            set
            {
                this.m_EmailIsLike = value;
            }
        }

        #endregion


        #region 附注-可选

        /// <summary>
        /// 的附加用户数据
        /// </summary>
        private string m_Comment = null;
        public string Comment
        {
            get
            {
                return m_Comment;
            }
            set
            {
                this.m_Comment = value;
                // Same null-or-blank test as the other text filters, so " " leaves HasComment
                // false.
                m_HasComment = ((null!=value) && value.Trim().Length>0);
            }
        }

        /// <summary>
        /// 查询是指附加用户数据
        /// </summary>
        public bool HasComment
        {
            get
            {
                return m_HasComment;
            }
        }

        /// <summary>
        /// 查询是否搜索附加用户数据采取类似的比较
        /// </summary>
        private bool m_CommentIsLike = false;
        /// <summary>
        /// Appears in Key but does not affect HasComment.
        /// </summary>
        public bool CommentIsLike
        {
            get
            {
                return m_CommentIsLike;
            }
            set
            {
                m_CommentIsLike = value;
            }
        }

        #endregion


        #region 是否批准-可选

        /// <summary>
        /// Defaults to False rather than Any, so a fresh query already carries an approval
        /// criterion (HasIsApproved is true). Assign Any to drop it.
        /// </summary>
        private QueryBoolComparison m_IsApproved = QueryBoolComparison.False;
        /// <summary>
        /// 搜索到的批准状态的建议
        /// </summary>
        public QueryBoolComparison IsApproved
        {
            get
            {
                return this.m_IsApproved;
            }
            set
            {
                this.m_IsApproved = value;
            }
        }

        /// <summary>
        /// 查询是否指建议查询状态
        /// </summary>
        public bool HasIsApproved
        {
            get
            {
                // Worked out on every read instead of stored: every value except Any counts as a
                // criterion.
                return (this.IsApproved != QueryBoolComparison.Any);
            }
        }


        #endregion


        #region 是否于暂停-可选

        /// <summary>
        /// Like IsApproved, defaults to False, so HasIsLockedOut is true until this is set to Any.
        /// </summary>
        private QueryBoolComparison m_IsLockedOut = QueryBoolComparison.False;
        /// <summary>
        /// 是搜索暂停状态
        /// </summary>
        public QueryBoolComparison IsLockedOut
        {
            get
            {
                return this.m_IsLockedOut;
            }
            set
            {
                this.m_IsLockedOut = value;
            }
        }

        /// <summary>
        /// 查询是搜索指状态查询
        /// </summary>
        public bool HasIsLockedOut
        {
            get
            {
                return (this.IsLockedOut != QueryBoolComparison.Any);
            }
        }


        #endregion


        #region 创建日期-可选

        /// <summary>
        /// The start defaults to Caltenix.Convert.MixDateTime and the end to
        /// Caltenix.Convert.MaxDateTime. Both setters write the same m_HasCreationDate: it is set
        /// while the start is later than MixDateTime or the end earlier than MaxDateTime.
        /// </summary>
        private DateTime m_CreationDateStart = Caltenix.Convert.MixDateTime;
        /// <summary>
        /// 开始搜索到创建日期
        /// </summary>
        public DateTime CreationDateStart
        {
            get
            {
                return this.m_CreationDateStart;
            }
            set
            {
                this.m_CreationDateStart = value;
                this.m_HasCreationDate = ((this.m_CreationDateStart > Caltenix.Convert.MixDateTime) || (this.m_CreationDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        private DateTime m_CreationDateEnd = Caltenix.Convert.MaxDateTime;
        /// <summary>
        /// 搜索的创建日期的结束日期
        /// </summary>
        public DateTime CreationDateEnd
        {
            get
            {
                return this.m_CreationDateEnd;
            }
            set
            {
                this.m_CreationDateEnd = value;
                this.m_HasCreationDate = ((this.m_CreationDateStart > Caltenix.Convert.MixDateTime) || (this.m_CreationDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        /// <summary>
        /// 指的搜索创建的日期范围
        /// </summary>
        public bool HasCreationDate
        {
            get
            {
                return this.m_HasCreationDate;
            }
        }


        #endregion


        #region 上次活动的日期-可选

        /// <summary>
        /// Same start and end pattern as the creation date: the bounds default to
        /// Caltenix.Convert.MixDateTime and MaxDateTime, and either bound narrowed sets
        /// m_HasLastActivityDate.
        /// </summary>
        private DateTime m_LastActivityDateStart = Caltenix.Convert.MixDateTime;
        /// <summary>
        /// 开始搜索的日期在开展其活动
        /// </summary>
        public DateTime LastActivityDateStart
        {
            get
            {
                return this.m_LastActivityDateStart;
            }
            set
            {
                this.m_LastActivityDateStart = value;
                this.m_HasLastActivityDate = ((this.m_LastActivityDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastActivityDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        private DateTime m_LastActivityDateEnd = Caltenix.Convert.MaxDateTime;
        /// <summary>
        /// 上一次搜索活动的日期,最后日期
        /// </summary>
        public DateTime LastActivityDateEnd
        {
            get
            {
                return this.m_LastActivityDateEnd;
            }
            set
            {
                this.m_LastActivityDateEnd = value;
                this.m_HasLastActivityDate = ((this.m_LastActivityDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastActivityDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        /// <summary>
        /// 上一次搜索活动的日期范围
        /// </summary>
        public bool HasLastActivityDate
        {
            get
            {
                return this.m_HasLastActivityDate;
            }
        }


        #endregion


        #region 上一次封锁时期-可选

        /// <summary>
        /// Lockout bounds follow the same pattern. Each setter recomputes m_HasLastLockoutDate from
        /// both bounds.
        /// </summary>
        private DateTime m_LastLockoutDateStart = Caltenix.Convert.MixDateTime;
        /// <summary>
        /// 开始搜索最后的日子里，锁定
        /// </summary>
        public DateTime LastLockoutDateStart
        {
            get
            {
                return this.m_LastLockoutDateStart;
            }
            set
            {
                this.m_LastLockoutDateStart = value;
                this.m_HasLastLockoutDate = ((this.m_LastLockoutDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastLockoutDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        private DateTime m_LastLockoutDateEnd = Caltenix.Convert.MaxDateTime;
        /// <summary>
        /// 搜索的最后日期，结束时间，封锁
        /// </summary>
        public DateTime LastLockoutDateEnd
        {
            get
            {
                return this.m_LastLockoutDateEnd;
            }
            set
            {
                this.m_LastLockoutDateEnd = value;
                this.m_HasLastLockoutDate = ((this.m_LastLockoutDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastLockoutDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        /// <summary>
        /// 上一次搜索日期，锁定
        /// </summary>
        public bool HasLastLockoutDate
        {
            get
            {
                return this.m_HasLastLockoutDate;
            }
        }


        #endregion


        #region 上次登录日期-可选

        /// <summary>
        /// Login date bounds share m_HasLastLoginDate in the same way, so the order of assignment
        /// does not matter.
        /// </summary>
        private DateTime m_LastLoginDateStart = Caltenix.Convert.MixDateTime;
        /// <summary>
        /// 开始搜索的最后日期登录日期
        /// </summary>
        public DateTime LastLoginDateStart
        {
            get
            {
                return this.m_LastLoginDateStart;
            }
            set
            {
                this.m_LastLoginDateStart = value;
                this.m_HasLastLoginDate = ((this.m_LastLoginDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastLoginDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        private DateTime m_LastLoginDateEnd = Caltenix.Convert.MaxDateTime;
        /// <summary>
        /// 最后一次搜索的日子，结束时间登录
        /// </summary>
        public DateTime LastLoginDateEnd
        {
            get
            {
                return this.m_LastLoginDateEnd;
            }
            set
            {
                this.m_LastLoginDateEnd = value;
                this.m_HasLastLoginDate = ((this.m_LastLoginDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastLoginDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        /// <summary>
        /// 搜索最后登录日期的
        /// </summary>
        public bool HasLastLoginDate
        {
            get
            {
                return this.m_HasLastLoginDate;
            }
        }

        #endregion


        #region 上次密码更改日期-可选

        /// <summary>
        /// Password-change bounds likewise default to the widest pair and share
        /// m_HasLastPasswordChangedDate.
        /// </summary>
        private DateTime m_LastPasswordChangedDateStart = Caltenix.Convert.MixDateTime;
        /// <summary>
        /// 搜索的开始日子，以获取密码的日期
        /// </summary>
        public DateTime LastPasswordChangedDateStart
        {
            get
            {
                return this.m_LastPasswordChangedDateStart;
            }
            set
            {
                this.m_LastPasswordChangedDateStart = value;
                this.m_HasLastPasswordChangedDate = ((this.m_LastPasswordChangedDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastPasswordChangedDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        private DateTime m_LastPasswordChangedDateEnd = Caltenix.Convert.MaxDateTime;
        /// <summary>
        /// 搜索最后的密码更改日期 - 最后一天
        /// </summary>
        public DateTime LastPasswordChangedDateEnd
        {
            get
            {
                return this.m_LastPasswordChangedDateEnd;
            }
            set
            {
                this.m_LastPasswordChangedDateEnd = value;
                this.m_HasLastPasswordChangedDate = ((this.m_LastPasswordChangedDateStart > Caltenix.Convert.MixDateTime) || (this.m_LastPasswordChangedDateEnd < Caltenix.Convert.MaxDateTime));
            }
        }

        /// <summary>
        /// 搜索最后的密码更改日期范围内
        /// </summary>
        public bool HasLastPasswordChangedDate
        {
            get
            {
                return this.m_HasLastPasswordChangedDate;
            }
        }


        #endregion


        #region 最后登录IP-可选

        /// <summary>
        /// 开始搜索最后登录的IP地址
        /// </summary>
        public long LastLoginIPStart
        {
            get
            {
                return this.m_LastLoginIPStart;
            }
            set
            {
                this.m_LastLoginIPStart = value;
                // A positive start sets the flag, while 0 or a negative value clears it.
                this.m_HasLastLoginIP = (value > 0);
            }
        }

        /// <summary>
        /// 最后一次搜索登录IP地址的结束
        /// </summary>
        public long LastLoginIPEnd
        {
            get
            {
                return this.m_LastLoginIPEnd;
            }
            set
            {
                this.m_LastLoginIPEnd = value;
                // The end setter overwrites the same flag. Setting the start to 100 and then the
                // end to 0 leaves HasLastLoginIP false. Setting the end to 200 after a start of 0
                // makes it true.
                this.m_HasLastLoginIP = (value > 0);
            }
        }

        /// <summary>
        /// 搜索最后登录IP地址范围
        /// </summary>
        public bool HasLastLoginIP
        {
            get
            {
                return this.m_HasLastLoginIP;
            }
        }
        #endregion


        #region 排序方式-可选

        /// <summary>
        /// 以按会员排序规
        /// </summary>
        private SortUsersBy m_SortBy = SortUsersBy.JoinedDate;
        /// <summary>
        /// Defaults to JoinedDate. Written into Key just before Order.
        /// </summary>
        public SortUsersBy SortBy
        {
            get
            {
                return m_SortBy;
            }
            set
            {
                m_SortBy = value;
            }
        }
        #endregion
    }
}
