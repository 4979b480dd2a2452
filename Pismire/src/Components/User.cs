/*
 * Models a membership user as a MembershipUser subclass whose fields mirror a provider's stored
 * record, keyed by a provider name checked against Passport.Users.Providers. Each text, date or
 * count field has a static *_Validate method that either rewrites the value through a ref
 * parameter or throws a localized input error. CheckMe runs a subset of these validators over the
 * fields in place. Dates are kept in UTC and returned as local time. Password and account
 * operations forward to the named provider by UserName and then call UpdateSelf, which re-reads
 * the stored user and copies its values back into this object.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Configuration.Provider;

using Caltenix;
using Pismire.Exceptions;
using Pismire.Utils;
using Convert = Caltenix.Convert;

namespace Pismire.Components
{
	public class User : MembershipUser, IdbComponent
	{
        public bool IsAnonymous
        {
            get { return m_IsAnonymous; }
        }

        /// <summary>
        /// Stays Guid.Empty unless the anonymous constructor set it.
        /// </summary>
        public Guid AnonymousUserID
        {
            get { return m_AnonymousUserID; }
        }

        /// <summary>
        /// Declared virtual without override, so it hides MembershipUser.ProviderName: code holding
        /// this object as a MembershipUser reads the base property, not m_ProviderName.
        /// </summary>
        public virtual string ProviderName
        {
            get { return m_ProviderName; }
        }

		private bool m_IsAnonymous = false;
		private Guid m_AnonymousUserID = Guid.Empty;
        private string m_ProviderName = null;

		/// <summary>
		/// Protected, so only subclasses can use it; it skips Initialize and its provider check,
		/// leaving the provider name, key and anonymous flag at their defaults.
		/// </summary>
		protected User()
		{ }

		/// <summary>
		/// Registered user: the key is stored as given and the anonymous ID stays Guid.Empty.
		/// </summary>
		public User(string providerName, object providerUserKey)
		{
			Initialize(providerName, providerUserKey, false, Guid.Empty);
		}


		/// <summary>
		/// Anonymous user: the provider key is null, so reading ID on such an object throws.
		/// </summary>
		public User(string providerName, Guid anonymousUserID)
		{
			Initialize(providerName, null, true, anonymousUserID);
		}


		/// <summary>
		/// Shared by both public constructors. It throws ArgumentException before assigning
		/// anything when the name is null or has no entry in Passport.Users.Providers, so a
		/// publicly constructed User always names a registered provider.
		/// </summary>
		private void Initialize(string providerName, object providerUserKey, bool IsAnonymous, Guid AnonymousUserID)
		{
			if (providerName == null || Passport.Users.Providers[providerName] == null)
				throw new System.ArgumentException("Membership_provider_name_invalid", "providerName");

			m_ProviderName = providerName;
			m_ProviderUserKey = providerUserKey;
			m_IsAnonymous = IsAnonymous;
			m_AnonymousUserID = AnonymousUserID;
		}

		public virtual object ProviderUserKey
		{
			get { return m_ProviderUserKey; }
		}
		private object m_ProviderUserKey;

		/// <summary>
		/// Cache key templates prefixed with the application's cache name, with {0} and {1} filled
		/// by callers. Being static readonly, they are computed when the type is first used, so
		/// PismireContext.Current must be available by then.
		/// </summary>
		public static readonly String UserKeyFormat = PismireContext.Current.Application.CacheName + "_Components.User_PN{0}PUK{1}";
		public static readonly String UserNameFormat = PismireContext.Current.Application.CacheName + "_Components.User_PN{0}UN{1}";
		public static readonly String EmailFormat = PismireContext.Current.Application.CacheName + "_Components.User_PN{0}EM{1}";


		public virtual String UserName
		{
			get { return m_UserName; }
			set { m_UserName = value; }
		}
		
		private string m_UserName;

		/// <summary>
		/// Filters the name with bounds 2 and 50 and writes the filtered result back through ref.
		/// AllowUTFName true selects FilterType.Allow_All, otherwise FilterType.All. Any FailReason
		/// other than None throws StringInputError carrying the localized label, the property name
		/// in parentheses and the same bounds.
		/// </summary>
		public static void UserName_Validate(ref string userName)
		{
            Strings.FailReasons FailReason = new Strings.FailReasons();
            Strings.FilterType InvalidInput = new Strings.FilterType();

            Strings.FilterType appendtype = (PismireRuntime.CurrentSiteSettings.AllowUTFName) ? Strings.FilterType.Allow_All : Strings.FilterType.All;

            userName = Strings.Filter(userName, Strings.KeepFilterNot, 2, 50, appendtype, false, false, false, true, out FailReason, out InvalidInput);
            if (FailReason != Strings.FailReasons.None)
            {
                throw new StringInputError(ResourceManager.GetString("UserName") + "(UserName)", 2, 50, FailReason, InvalidInput);
            }
		}

		public virtual String Password
		{
			get { return m_Password; }
			// Marks a change only when a non-empty password was already held. The first
			// assignment, as when loading a record, leaves PasswordIsChange false, and a later
			// assignment sets it. Nothing in this class clears the flag.
			set 
            {
                if (!string.IsNullOrEmpty(m_Password))
                {
                    m_PasswordIsChange = true;
                }

                m_Password = value; 
            }
		}

		public bool PasswordIsChange
		{
			get { return m_PasswordIsChange; }
		}

		private string m_Password;
        private bool m_PasswordIsChange;

		/// <summary>
		/// Same pattern as UserName_Validate, with bounds 6 and 30 and FilterType.None. The
		/// filtered value replaces the caller's string.
		/// </summary>
		public static void Password_Validate(ref string password)
		{
            Strings.FailReasons FailReason = new Strings.FailReasons();
            Strings.FilterType InvalidInput = new Strings.FilterType();

            password = Strings.Filter(password, Strings.KeepFilterNot, 6, 30, Strings.FilterType.None, false, false, false, true, out FailReason, out InvalidInput);
            if (FailReason != Strings.FailReasons.None)
            {
                throw new StringInputError(ResourceManager.GetString("UserPassword") + "(Password)", 6, 30, FailReason, InvalidInput);
            }
		}

		private string m_PasswordFormat;
		public string PasswordFormat
		{
			get { return m_PasswordFormat; }
			set { m_PasswordFormat = value; }
		}

		public virtual String Email
		{
			get { return m_Email; }
			set { m_Email = value; }
		}
		private string m_Email;

		public static void Email_Validate(ref string email)
		{
			if (email.Length < 5 || email.Length > 120 || !Strings.IsEmail(email))
			{
				throw new PismireException(ResourceManager.GetString("UserEmailError"));
			}
		}

		public virtual String PasswordQuestion
		{
			get { return m_PasswordQuestion; }
			set { m_PasswordQuestion = value; }
		}
		private string m_PasswordQuestion;

		/// <summary>
		/// Bounds 2 and 60 with FilterType.All.
		/// </summary>
		public static void PasswordQuestion_Validate(ref string passwordQuestion)
		{
            Strings.FailReasons FailReason = new Strings.FailReasons();
            Strings.FilterType InvalidInput = new Strings.FilterType();

            passwordQuestion = Strings.Filter(passwordQuestion, Strings.KeepFilterNot, 2, 60, Strings.FilterType.All, false, false, false, true, out FailReason, out InvalidInput);
            if (FailReason != Strings.FailReasons.None)
            {
                throw new StringInputError(ResourceManager.GetString("UserPasswordQuestion") + "(PasswordQuestion)", 2, 60, FailReason, InvalidInput);
            }
		}

		public string PasswordAnswer
		{
			get { return m_PasswordAnswer; }
			// Same change-tracking rule as Password: only overwriting a non-empty answer sets
			// PasswordAnswerIsChange.
			set 
			{
                if (!string.IsNullOrEmpty(m_PasswordAnswer))
                {
                    m_PasswordAnswerIsChange = true;
                }
                
                m_PasswordAnswer = value; 
            }
		}

		public bool PasswordAnswerIsChange
		{
			get { return m_PasswordAnswerIsChange; }
		}

		private string m_PasswordAnswer;
        private bool m_PasswordAnswerIsChange;

		/// <summary>
		/// Bounds 2 and 128 with FilterType.All. The error reports the same bounds.
		/// </summary>
		public static void PasswordAnswer_Validate(ref string passwordAnswer)
		{
            Strings.FailReasons FailReason = new Strings.FailReasons();
            Strings.FilterType InvalidInput = new Strings.FilterType();

            passwordAnswer = Strings.Filter(passwordAnswer, Strings.KeepFilterNot, 2, 128, Strings.FilterType.All, false, false, false, true, out FailReason, out InvalidInput);
            if (FailReason != Strings.FailReasons.None)
            {
                throw new StringInputError(ResourceManager.GetString("UserPasswordAnswer") + "(PasswordAnswer)", 2, 128, FailReason, InvalidInput);
            }
		}

		public virtual String Comment
		{
			get { return m_Comment; }
			set { m_Comment = value; }
		}
		private string m_Comment;

		/// <summary>
		/// Bounds 1 and 255 with FilterType.None. Unlike the name and password checks, it passes
		/// true for the first two boolean arguments of Strings.Filter.
		/// </summary>
		public static void Comment_Validate(ref string comment)
		{
			Strings.FailReasons FailReason = new Strings.FailReasons();
			Strings.FilterType InvalidInput = new Strings.FilterType();

			comment = Strings.Filter(comment, Strings.KeepFilterNot, 1, 255, Strings.FilterType.None, true, true, false, true, out FailReason, out InvalidInput);
			if (FailReason != Strings.FailReasons.None)
			{
				throw new StringInputError(ResourceManager.GetString("UserComment") + "(Comment)", 1, 255, FailReason, InvalidInput);
			}
		}

		public String Language
		{
			get { return m_Language; }
			set { m_Language = value; }
		}
		private string m_Language;

		/// <summary>
		/// Bounds 1 and 20 with the same flag pattern as Comment_Validate. CheckMe does not call
		/// it.
		/// </summary>
		public static void Language_Validate(ref string language)
		{
            Strings.FailReasons FailReason = new Strings.FailReasons();
            Strings.FilterType InvalidInput = new Strings.FilterType();

            language = Strings.Filter(language, Strings.KeepFilterNot, 1, 20, Strings.FilterType.All, true, true, false, true, out FailReason, out InvalidInput);
			if (FailReason != Strings.FailReasons.None)
			{
				throw new StringInputError(ResourceManager.GetString("UserLanguage") + "(Language)", 1, 20, FailReason, InvalidInput);
			}
		}

		public bool IsSystem
		{
			get { return m_IsSystem; }
			set { m_IsSystem = value; }
		}
		private bool m_IsSystem;
		

		public virtual bool IsApproved
		{
			get { return m_IsApproved; }
			set { m_IsApproved = value; }
		}
		private bool m_IsApproved;
		

		public virtual bool IsLockedOut
		{
			get { return m_IsLockedOut; }
			set { m_IsLockedOut = value; }
		}
		private bool m_IsLockedOut;

		public bool IsAnswerLocked
		{
			get { return m_IsAnswerLocked; }
			set { m_IsAnswerLocked = value; }
		}
		private bool m_IsAnswerLocked;

		public bool IsOnline
		{
			// Computed on every read. It looks up the Member by provider name and key and returns
			// false when there is none. Otherwise it asks Onlines whether that member's ID is
			// online.
			get
			{
				Member member = Members.GetMember(this.ProviderName, this.ProviderUserKey);
				if (member == null)
					return false;
				return Onlines.IsOnline(member.ID);
			}
		}

		/// <summary>
		/// The setter converts to UTC for storage and the getter converts back to local time. The
		/// other date properties do the same, except LastAnswerLockDate.
		/// </summary>
		public virtual DateTime CreationDate
		{
			get { return m_CreationDate.ToLocalTime(); }
			set { m_CreationDate = value.ToUniversalTime(); }
		}
		private DateTime m_CreationDate;

		/// <summary>
		/// Accepts Convert.MixDateTime through Convert.MaxDateTime inclusive; outside that range it
		/// throws DateTimeInputError with the value and both bounds. The other date validators
		/// apply the same rule.
		/// </summary>
		public static void CreationDate_Validate(DateTime creationDate)
		{
			if (creationDate < Convert.MixDateTime || creationDate > Convert.MaxDateTime)
			{
				throw new DateTimeInputError(ResourceManager.GetString("UserCreationDate") + "(CreationDate)", creationDate, Convert.MixDateTime, Convert.MaxDateTime);
			}
		}

		public virtual DateTime LastPasswordChangedDate
		{
			get { return m_LastPasswordChangedDate.ToLocalTime(); }
			set { m_LastPasswordChangedDate = value.ToUniversalTime(); }
		}
		private DateTime m_LastPasswordChangedDate;
		
		public static void LastPasswordChangedDate_Validate(DateTime lastPasswordChangedDate)
		{
			if (lastPasswordChangedDate < Convert.MixDateTime || lastPasswordChangedDate > Convert.MaxDateTime)
			{
				throw new DateTimeInputError(ResourceManager.GetString("UserLastPasswordChangedDate") + "(LastPasswordChangedDate)", lastPasswordChangedDate, Convert.MixDateTime, Convert.MaxDateTime);
			}
		}

		public virtual DateTime LastLoginDate
		{
			get { return m_LastLoginDate.ToLocalTime(); }
			set { m_LastLoginDate = value.ToUniversalTime(); }
		}
		private DateTime m_LastLoginDate;

		public static void LastLoginDate_Validate(DateTime lastLoginDate)
		{
			if (lastLoginDate < Convert.MixDateTime || lastLoginDate > Convert.MaxDateTime)
			{
				throw new DateTimeInputError(ResourceManager.GetString("UserLastLoginDate") + "(LastLoginDate)", lastLoginDate, Convert.MixDateTime, Convert.MaxDateTime);
			}
		}

		public virtual DateTime LastActivityDate
		{
			get { return m_LastActivityDate.ToLocalTime(); }
			set { m_LastActivityDate = value.ToUniversalTime(); }
		}
		private DateTime m_LastActivityDate;

		public static void LastActivityDate_Validate(DateTime lastActivityDate)
		{
			if (lastActivityDate < Convert.MixDateTime || lastActivityDate > Convert.MaxDateTime)
			{
				throw new DateTimeInputError(ResourceManager.GetString("UserLastActivityDate") + "(LastActivityDate)", lastActivityDate, Convert.MixDateTime, Convert.MaxDateTime);
			}
		}

		public virtual DateTime LastLockoutDate
		{
			get { return m_LastLockoutDate.ToLocalTime(); }
			set { m_LastLockoutDate = value.ToUniversalTime(); }
		}
		private DateTime m_LastLockoutDate;

		public static void LastLockoutDate_Validate(DateTime lastLockoutDate)
		{
			if (lastLockoutDate < Convert.MixDateTime || lastLockoutDate > Convert.MaxDateTime)
			{
				throw new DateTimeInputError(ResourceManager.GetString("UserLastLockoutDate") + "(LastLockoutDate)", lastLockoutDate, Convert.MixDateTime, Convert.MaxDateTime);
			}
		}

		/// <summary>
		/// Stored and returned exactly as assigned, with no UTC or local conversion.
		/// </summary>
		public virtual DateTime LastAnswerLockDate
		{
			get { return m_LastAnswerLockDate; }
			set { m_LastAnswerLockDate = value; }
		}
		private DateTime m_LastAnswerLockDate;

		public static void LastAnswerLockDate_Validate(DateTime lastAnswerLockDate)
		{
			if (lastAnswerLockDate < Convert.MixDateTime || lastAnswerLockDate > Convert.MaxDateTime)
			{
				throw new DateTimeInputError(ResourceManager.GetString("UserLastAnswerLockDate") + "(LastAnswerLockDate)", lastAnswerLockDate, Convert.MixDateTime, Convert.MaxDateTime);
			}
		}

		public int FailedPasswordAttemptCount
		{
			get { return m_FailedPasswordAttemptCount; }
			set { m_FailedPasswordAttemptCount = value; }
		}
		/// <summary>
		/// Accepts 0 through 100 inclusive; for example, -1 or 101 throws Int32InputError with
		/// those bounds. The answer-attempt validator below uses the same range.
		/// </summary>
		public static void FailedPasswordAttemptCount_Validate(int failedPasswordAttemptCount)
		{
			if (failedPasswordAttemptCount < 0 || failedPasswordAttemptCount > 100)
			{
				throw new Int32InputError(ResourceManager.GetString("UserFailedPasswordAttemptCount") + "(FailedPasswordAttemptCount)", failedPasswordAttemptCount, 0, 100);
			}
		}
		private int m_FailedPasswordAttemptCount;

		public int FailedPasswordAnswerAttemptCount
		{
			get { return m_FailedPasswordAnswerAttemptCount; }
			set { m_FailedPasswordAnswerAttemptCount = value; }
		}
		public static void FailedPasswordAnswerAttemptCount_Validate(int failedPasswordAnswerAttemptCount)
		{
			if (failedPasswordAnswerAttemptCount < 0 || failedPasswordAnswerAttemptCount > 100)
			{
				throw new Int32InputError(ResourceManager.GetString("UserFailedPasswordAnswerAttemptCount") + "(FailedPasswordAnswerAttemptCount)", failedPasswordAnswerAttemptCount, 0, 100);
			}
		}
		private int m_FailedPasswordAnswerAttemptCount;

		public string LastLoginIP
		{
			get { return m_LastLoginIP; }
			set { m_LastLoginIP = value; }
		}
		private string m_LastLoginIP;

		/// <summary>
		/// Only tests the value with Strings.IsIPAddress; the ref parameter is never rewritten.
		/// CheckMe does not call it.
		/// </summary>
		public static void LastLoginIP_Validate(ref string lastLoginIP)
		{
			if (!Strings.IsIPAddress(lastLoginIP))
			{
				throw new PismireException(ResourceManager.GetString("UserLastLoginIP"));
			}
		}

        /// <summary>
        /// One instance string field per persisted property, plus lowered forms of user name and
        /// email, so each instance can carry its own column names.
        /// </summary>
        public class DbFieldName
        {
            public String ProviderUserKey;
            public String UserName;
            public String LoweredUserName;
            public String Password;
            public String PasswordFormat;
            public String Email;
            public String LoweredEmail;
            public String PasswordQuestion;
            public String PasswordAnswer;
            public String Comment;
            public String Language;
            public String IsSystem;
            public String IsApproved;
            public String IsLockedOut;
            public String IsAnswerLocked;
            public String FailedPasswordAttemptCount;
            public String FailedPasswordAnswerAttemptCount;
            public String LastLoginIP;
            public String CreationDate;
            public String LastLoginDate;
            public String LastActivityDate;
            public String LastPasswordChangedDate;
            public String LastLockoutDate;
            public String LastAnswerLockDate;
        }

        public int ID
        {
            get
            {
                // Unboxes ProviderUserKey as an int. A null key, as on anonymous users, or a key
                // of any other type makes the cast throw.
                return (int)this.ProviderUserKey;
            }
        }


        /// <summary>
        /// Runs validators directly on the backing fields, so filtered strings replace the stored
        /// ones. The first failure throws and leaves later fields unchecked. Language and
        /// LastLoginIP are skipped, and dates are checked in their stored UTC form.
        /// </summary>
        public void CheckMe()
        {
            UserName_Validate(ref m_UserName);
            Password_Validate(ref m_Password);
            Email_Validate(ref m_Email);
            PasswordQuestion_Validate(ref m_PasswordQuestion);
            PasswordAnswer_Validate(ref m_PasswordAnswer);
            Comment_Validate(ref m_Comment);

            CreationDate_Validate(m_CreationDate);
            LastPasswordChangedDate_Validate(m_LastPasswordChangedDate);
            LastLoginDate_Validate(m_LastLoginDate);
            LastActivityDate_Validate(m_LastActivityDate);
            LastLockoutDate_Validate(m_LastLockoutDate);
            LastAnswerLockDate_Validate(m_LastAnswerLockDate);
            FailedPasswordAttemptCount_Validate(m_FailedPasswordAttemptCount);
            FailedPasswordAnswerAttemptCount_Validate(m_FailedPasswordAnswerAttemptCount);
        }

		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="oldPassword">旧密码</param>
		/// <param name="newPassword">新密码</param>
		public virtual void ChangePassword(string oldPassword, string newPassword)
		{
			// Goes to the provider registered under ProviderName, identified by UserName. If the
			// provider throws, UpdateSelf does not run and this object keeps its old values.
			Passport.Users.Providers[ProviderName].ChangePassword(UserName, oldPassword, newPassword);
            UpdateSelf();
		}
		/// <summary>
		/// 修改密码问题和答案
		/// </summary>
		public virtual void ChangePasswordQuestionAndAnswer(string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			// Same flow as ChangePassword: the provider call comes first, and the refresh runs
			// only if it returns normally.
			Passport.Users.Providers[ProviderName].ChangePasswordQuestionAndAnswer(UserName, password, newPasswordQuestion, newPasswordAnswer);
            UpdateSelf();
		}

		/// <summary>
		/// 解除对用户的锁定
		/// </summary>
		public virtual void UnlockUser()
		{
			// Refreshes afterwards so IsLockedOut and the lockout date reflect the provider's
			// record.
			Passport.Users.Providers[ProviderName].UnlockUser(UserName);
            UpdateSelf();
		}

		/// <summary>
		/// 获取密码
		/// </summary>
		/// <returns>密码</returns>
		public virtual string GetPassword()
		{
			// Passes a null answer to the provider.
			return Passport.Users.Providers[ProviderName].GetPassword(UserName, null);
		}

		/// <summary>
		/// 获取密码
		/// </summary>
		/// <param name="passwordAnswer">密码回答</param>
		/// <returns>密码</returns>
		public virtual string GetPassword(string passwordAnswer)
		{
			return Passport.Users.Providers[ProviderName].GetPassword(UserName, passwordAnswer);
		}

		/// <summary>
		/// 重置密码
		/// </summary>
		/// <returns>重置后的密码</returns>
		public virtual string ResetPassword()
		{
			// Forwards a null answer to the overload below.
			return ResetPassword(null);
		}



		/// <summary>
		/// 重置密码
		/// </summary>
		/// <param name="passwordAnswer">密码回答</param>
		/// <returns>重置后的密码</returns>
		public virtual string ResetPassword(string passwordAnswer)
		{
			string newPassword = Passport.Users.Providers[ProviderName].ResetPassword(UserName, passwordAnswer);
			// Refreshes only when the provider returned a non-empty password; a null or empty
			// result is returned as is and leaves this object unchanged.
			if (!string.IsNullOrEmpty(newPassword))
			{
                UpdateSelf();
			}
			return newPassword;
		}

		public override string ToString()
		{
			// May return null while UserName is unset.
			return UserName;
		}

		#region 在API内部使用的方法
		internal virtual void Update()
		{
			// Writes this object to the provider first and then re-reads it, so values the
			// provider changes or ignores are reflected here afterwards.
			Passport.Users.Providers[ProviderName].UpdateUser(this);
            UpdateSelf();
		}
		#endregion

        private void UpdateSelf()
        {
            // Re-reads the stored user by UserName; if the provider returns null, nothing changes.
            // UserName, Password and PasswordAnswer are not copied, so the change flags stay as
            // they were.
            User user = Passport.Users.Providers[ProviderName].GetUser(UserName, false);
            if (user != null)
            {
                // Each copy sits in its own try block, so a property that throws
                // NotSupportedException keeps this object's current value while the rest still
                // copy.
                try { m_ProviderUserKey = user.ProviderUserKey; }
                catch (NotSupportedException) { ; }
                
                try { Email = user.Email; }
                catch (NotSupportedException) { ; }
                try { m_PasswordQuestion = user.PasswordQuestion; }
                catch (NotSupportedException) { ; }
                try { Comment = user.Comment; }
                catch (NotSupportedException) { ; }
                try { IsApproved = user.IsApproved; }
                catch (NotSupportedException) { ; }
                try { IsLockedOut = user.IsLockedOut; }
                catch (NotSupportedException) { ; }
                
                // These two write the backing fields directly after converting the provider's
                // value to UTC, instead of going through the setters.
                try { m_CreationDate = user.CreationDate.ToUniversalTime(); }
                catch (NotSupportedException) { ; }

                try { m_LastPasswordChangedDate = user.LastPasswordChangedDate.ToUniversalTime(); }
                catch (NotSupportedException) { ; }

                // For the remaining dates the setters do the UTC conversion.
                try { LastLoginDate = user.LastLoginDate; }
                catch (NotSupportedException) { ; }
                try { LastActivityDate = user.LastActivityDate; }
                catch (NotSupportedException) { ; }
                try { LastLockoutDate = user.LastLockoutDate.ToUniversalTime(); }
                catch (NotSupportedException) { ; }
            }
        }
	}
}
