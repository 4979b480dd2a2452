/*
 * Holds one member's profile fields, each paired with a static validator, and lazily loads the
 * related User, Group and Roles from Passport.Users and Members. CheckMe runs the validators one
 * after another over the backing fields. Most validators take the value by ref and store the
 * result of Strings.Filter, so validation can change stored values. The User load matters beyond
 * the User property: Group and Roles both read User.IsAnonymous, so touching either one also
 * fetches the user. DbFieldName gives the column names used for persistence, and the static key
 * formats build cache keys under the application's cache name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pismire;
using Pismire.Exceptions;
using Pismire.Passport;
using Pismire.Utils;
using Caltenix;

namespace Pismire.Components
{
    public class Member : dbComponentBase
    {
        /// <summary>
        /// Cache key templates whose {0} the caller fills in. The prefix is read from
        /// PismireContext.Current.Application.CacheName when the type initializes, so a current
        /// context must exist by then. For example, prefix "site" gives
        /// "site_Components.Member_ID{0}".
        /// </summary>
        public static readonly string IDKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Member_ID{0}";
        public static readonly string NickNameKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Member_NN{0}";
        public static readonly string UserKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Member_PUK{0}";

        #region Define Filed

        /// <summary>
        /// MinValue means no birthday is set, and Birthday_Validate accepts it as such.
        /// </summary>
        private DateTime m_Birthday = DateTime.MinValue;

        #endregion

        #region Properties
        // Type User
        private User m_User;
        /// <summary>
        /// Fetched on first read with the provider name and key and then kept. Assigning null makes
        /// the next read fetch it again, which is how ChangeUserProviderKey forces a lookup under
        /// the new key.
        /// </summary>
        public User User
        {
            get
            {
                if (m_User == null)
                {
                    m_User = Passport.Users.GetUser(UserProviderName, UserProviderKey, false);
                }
                return m_User;
            }
            set { m_User = value; }
        }
        /// <summary>
        /// Hands the check to the user's own CheckMe; the argument must not be null, and CheckMe
        /// calls this only when a User is already cached.
        /// </summary>
        public static void User_Validate(ref User user)
        {
            user.CheckMe();
        }

        // Type string
        private string m_UserProviderName;
        public string UserProviderName
        {
            get { return m_UserProviderName; }
            set { m_UserProviderName = value; }
        }

        // Type object
        // UserProviderKey有副作用的，需要通过ChangeUserProviderKey方法改变UserProviderKey
        private object m_UserProviderKey;
        /// <summary>
        /// The setter takes effect only while the key is still null, so the first assignment sticks
        /// and later ones are silently ignored; ChangeUserProviderKey is the way to replace it.
        /// </summary>
        public object UserProviderKey
        {
            get { return m_UserProviderKey; }
            set
            {
                if (m_UserProviderKey == null)
                {
                    m_UserProviderKey = value;
                }
            }
        }
        /// <summary>
        /// 改变UserProviderKey，此方法会重置User缓存
        /// </summary>
        /// <param name="newUserProviderKey"></param>
        public void ChangeUserProviderKey(object newUserProviderKey)
        {
            m_UserProviderKey = newUserProviderKey;
            this.User = null;
        }
        /// <summary>
        /// Null passes, but any other value must have a non-blank ToString: "  " trims to length 0
        /// and throws, while the int 0 becomes "0" and passes.
        /// </summary>
        public static void UserProviderKey_Validate(ref object userProviderKey)
        {
            if (userProviderKey != null && userProviderKey.ToString().Trim().Length < 1)
            {
                throw new PismireException(ResourceManager.GetString("MemberUserProviderKey"));
            }
        }

        // Type string
        private string m_NickName;
        public string NickName
        {
            get { return m_NickName; }
            set { m_NickName = value; }
        }
        /// <summary>
        /// Strings.Filter's result is written back through ref, so the stored nickname may change.
        /// A length outside 2 to 50 or any other failure reason becomes a StringInputError carrying
        /// the bounds and the reasons. Work, Address, RealName, MSN, QQ, Signature, Like and Intro
        /// follow this same pattern with their own bounds and flags.
        /// </summary>
        public static void NickName_Validate(ref string nickName)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            nickName = Strings.Filter(nickName, string.Empty, 2, 50
                , Strings.FilterType.Normal, false, false, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberNickName") + "(NickName)", 2, 50, FailReasons, FilterType);
            }
        }

        // Type int
        private int m_GroupID;
        public int GroupID
        {
            get { return m_GroupID; }
            // Clearing the cached Group makes the next Group read load the group for the new ID.
            set { m_GroupID = value; m_Group = null; }
        }
        /// <summary>
        /// Zero and negative IDs are rejected, so 1 is the lowest valid group.
        /// </summary>
        public static void GroupID_Validate(int groupID)
        {
            if (groupID < 1)
            {
                throw new Int32InputError(ResourceManager.GetString("MemberGroupID") + "(GroupID)", groupID, 1);
            }
        }

        // Type Group
        private Group m_Group;
        /// <summary>
        /// Loaded through Members.GetGroupInMember with the current GroupID and whether the user is
        /// anonymous, then cached until GroupID or Group is set.
        /// </summary>
        public Group Group
        {
            get
            {
                if (m_Group == null)
                {
                    m_Group = Members.GetGroupInMember(GroupID, User.IsAnonymous);
                }
                return m_Group;
            }
            // Only value.ID is kept and the cache is cleared, so the next read returns the group
            // loaded by Members rather than the instance passed in; a null value throws
            // NullReferenceException.
            set { m_GroupID = value.ID; m_Group = null; }
        }

        // Type int
        private int m_UploadSize;
        public int UploadSize
        {
            get { return m_UploadSize; }
            set { m_UploadSize = value; }
        }
        /// <summary>
        /// Zero is allowed; only negative sizes fail.
        /// </summary>
        public static void UploadSize_Validate(int uploadSize)
        {
            if (uploadSize < 0)
            {
                throw new Int32InputError(ResourceManager.GetString("MemberUploadSize") + "(UploadSize)", uploadSize, 0);
            }
        }

        // Type short
        private short m_UploadOnToday;
        public short UploadOnToday
        {
            get { return m_UploadOnToday; }
            set { m_UploadOnToday = value; }
        }
        public static void UploadOnToday_Validate(short uploadOnToday)
        {
            if (uploadOnToday < 0)
            {
                throw new Int32InputError(ResourceManager.GetString("MemberUploadOnToday") + "(UploadOnToday)", uploadOnToday, 0);
            }
        }

        // Type Sex
        private Sex m_Sex;
        public Sex Sex
        {
            get { return m_Sex; }
            set { m_Sex = value; }
        }

        // Type Wedlock
        private Wedlock m_Wedlock;
        public Wedlock Wedlock
        {
            get { return m_Wedlock; }
            set { m_Wedlock = value; }
        }

        // Type string
        private string m_Work;
        public string Work
        {
            get { return m_Work; }
            set { m_Work = value; }
        }
        /// <summary>
        /// Work must be 2 to 60 characters after filtering; it is stored in the MyWork column.
        /// </summary>
        public static void Work_Validate(ref string work)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            work = Strings.Filter(work, string.Empty, 2, 60
                , Strings.FilterType.Normal, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberWork") + "(Work)", 2, 60, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_Address;
        public string Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }
        /// <summary>
        /// Address is the longest short field, at 10 to 255 characters after filtering.
        /// </summary>
        public static void Address_Validate(ref string address)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            address = Strings.Filter(address, string.Empty, 10, 255
                , Strings.FilterType.Normal, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberAddress") + "(Address)", 10, 255, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_RealName;
        public string RealName
        {
            get { return m_RealName; }
            set { m_RealName = value; }
        }
        public static void RealName_Validate(ref string realName)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            realName = Strings.Filter(realName, string.Empty, 2, 20
                , Strings.FilterType.Normal, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberRealName") + "(RealName)", 2, 20, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_Phone;
        public string Phone
        {
            get { return m_Phone; }
            set { m_Phone = value; }
        }
        /// <summary>
        /// Null or empty passes; any other text must satisfy Strings.IsPhone. Mobile_Validate uses
        /// the same check with its own message.
        /// </summary>
        public static void Phone_Validate(ref string phone)
        {
            if (!string.IsNullOrEmpty(phone) && !Strings.IsPhone(phone))
            {
                throw new PismireException(ResourceManager.GetString("MemberPhoneError"));
            }
        }

        // Type string
        private string m_Mobile;
        public string Mobile
        {
            get { return m_Mobile; }
            set { m_Mobile = value; }
        }
        public static void Mobile_Validate(ref string mobile)
        {
            if (!string.IsNullOrEmpty(mobile) && !Strings.IsPhone(mobile))
            {
                throw new PismireException(ResourceManager.GetString("MemberMobileError"));
            }
        }

        // Type string
        private string m_MSN;
        public string MSN
        {
            get { return m_MSN; }
            set { m_MSN = value; }
        }
        public static void MSN_Validate(ref string msn)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            msn = Strings.Filter(msn, string.Empty, 6, 120
                , Strings.FilterType.Normal, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberMSN") + "(MSN)", 6, 120, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_QQ;
        public string QQ
        {
            get { return m_QQ; }
            set { m_QQ = value; }
        }
        public static void QQ_Validate(ref string qq)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            qq = Strings.Filter(qq, string.Empty, 4, 20
                , Strings.FilterType.Normal, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberQQ") + "(QQ)", 4, 20, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_Face;
        public string Face
        {
            get { return m_Face; }
            set { m_Face = value; }
        }
        /// <summary>
        /// Helper.Validate.ImgSrc gets the field name and a resource label, and the ref lets it
        /// rewrite the stored path; Photo_Validate calls it the same way.
        /// </summary>
        public static void Face_Validate(ref string face)
        {
            Helper.Validate.ImgSrc(ref face, "Face", ResourceManager.GetString("MemberFace"), true);
        }

        // Type string
        private string m_Photo;
        public string Photo
        {
            get { return m_Photo; }
            set { m_Photo = value; }
        }
        public static void Photo_Validate(ref string photo)
        {
            Helper.Validate.ImgSrc(ref photo, "Photo", ResourceManager.GetString("MemberPhoto"), true);
        }

        // Type string
        private string m_Signature;
        public string Signature
        {
            get { return m_Signature; }
            set { m_Signature = value; }
        }
        /// <summary>
        /// Signature and Like are filtered with FilterType.Html within 1 to 2000 characters, while
        /// Intro uses FilterType.Normal with up to 4000.
        /// </summary>
        public static void Signature_Validate(ref string signature)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            signature = Strings.Filter(signature, string.Empty, 1, 2000
                , Strings.FilterType.Html, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberSignature") + "(Signature)", 1, 2000, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_MyLike;
        public string Like
        {
            get { return m_MyLike; }
            set { m_MyLike = value; }
        }
        public static void Like_Validate(ref string like)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            like = Strings.Filter(like, string.Empty, 1, 2000
                , Strings.FilterType.Html, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberLike") + "(Like)", 1, 2000, FailReasons, FilterType);
            }
        }

        // Type string
        private string m_Intro;
        public string Intro
        {
            get { return m_Intro; }
            set { m_Intro = value; }
        }
        public static void Intro_Validate(ref string intro)
        {
            Strings.FailReasons FailReasons; Strings.FilterType FilterType;
            intro = Strings.Filter(intro, string.Empty, 1, 4000
                , Strings.FilterType.Normal, true, true, false, true
                , out FailReasons, out FilterType);
            if (FailReasons != Strings.FailReasons.Okay)
            {
                throw new StringInputError(ResourceManager.GetString("MemberIntro") + "(Intro)", 1, 4000, FailReasons, FilterType);
            }
        }

        // Type DateTime
        public DateTime Birthday
        {
            get { return m_Birthday; }
            set { m_Birthday = value; }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so MinValue passes as unset, other dates below
        /// Caltenix.Convert.MixDateTime fail, and any date above MaxDateTime fails.
        /// </summary>
        public static void Birthday_Validate(DateTime birthday)
        {
            if (birthday != DateTime.MinValue && birthday < Caltenix.Convert.MixDateTime || birthday > Caltenix.Convert.MaxDateTime)
            {
                throw new DateTimeInputError(ResourceManager.GetString("MemberBirthday") + "(Birthday)", birthday, Caltenix.Convert.MixDateTime, Caltenix.Convert.MaxDateTime);
            }
        }

        // Type int
        private int m_Score;
        public int Score
        {
            get { return m_Score; }
            set { m_Score = value; }
        }
        /// <summary>
        /// Negative scores are rejected; zero is allowed.
        /// </summary>
        public static void Score_Validate(int score)
        {
            if (score < 0)
            {
                throw new Int32InputError(ResourceManager.GetString("MemberScore") + "(Score)", score, 0);
            }
        }

        //角色
        private List<Role> m_Roles;
        /// <summary>
        /// Loaded through Members.GetRolesInMember using the inherited ID and User.IsAnonymous,
        /// then cached; assigning null forces a reload on the next read.
        /// </summary>
        public List<Role> Roles
        {
            get
            {
                if (m_Roles == null)
                {
                    m_Roles = Members.GetRolesInMember(ID, User.IsAnonymous);
                }
                return m_Roles;
            }
            set { m_Roles = value; }
        }

        #endregion

        #region Field Table
        /// <summary>
        /// Column names for persistence. Work maps to MyWork and Like maps to MyLike; every other
        /// column shares its property's name.
        /// </summary>
        public class DbFieldName : DbFieldNameBase
        {
            public string UserProviderName = "UserProviderName";
            public string UserProviderKey = "UserProviderKey";
            public string NickName = "NickName";
            public string GroupID = "GroupID";
            public string UploadSize = "UploadSize";
            public string UploadOnToday = "UploadOnToday";
            public string Sex = "Sex";
            public string Wedlock = "Wedlock";
            public string MyWork = "MyWork";
            public string Address = "Address";
            public string RealName = "RealName";
            public string Phone = "Phone";
            public string Mobile = "Mobile";
            public string MSN = "MSN";
            public string QQ = "QQ";
            public string Face = "Face";
            public string Photo = "Photo";
            public string Signature = "Signature";
            public string MyLike = "MyLike";
            public string Intro = "Intro";
            public string Birthday = "Birthday";
            public string Score = "Score";
        }
        /// <summary>
        /// Runs the validators in a fixed order, and the first failure throws, leaving later fields
        /// unchecked while earlier ones may already be rewritten by their filters. User is
        /// validated only if already loaded, so validation never triggers a lookup. Sex, Wedlock,
        /// Group and Roles are not checked here.
        /// </summary>
        public override void CheckMe()
        {
            if (m_User != null) User_Validate(ref m_User);
            UserProviderKey_Validate(ref m_UserProviderKey);
            NickName_Validate(ref m_NickName);
            GroupID_Validate(m_GroupID);
            UploadSize_Validate(m_UploadSize);
            UploadOnToday_Validate(m_UploadOnToday);
            Work_Validate(ref m_Work);
            Address_Validate(ref m_Address);
            RealName_Validate(ref m_RealName);
            Phone_Validate(ref m_Phone);
            Mobile_Validate(ref m_Mobile);
            MSN_Validate(ref m_MSN);
            QQ_Validate(ref m_QQ);
            Face_Validate(ref m_Face);
            Photo_Validate(ref m_Photo);
            Signature_Validate(ref m_Signature);
            Like_Validate(ref m_MyLike);
            Intro_Validate(ref m_Intro);
            Birthday_Validate(m_Birthday);
            Score_Validate(m_Score);
        } 
        #endregion
    }
}
