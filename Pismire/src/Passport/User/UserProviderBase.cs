/*
 * Holds the password policy settings, read once in Initialize from the provider configuration and
 * exposed through read-only properties. Declares the abstract user operations a concrete provider
 * implements. Supplies password encoding, decoding and random generation for derived classes:
 * encoding and decoding pick a PasswordEncodeProvider by the lower-cased format name, and
 * generation uses the length and non-alphanumeric settings. Initialize has to run before the
 * properties carry configured values; until then they hold field defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;

using Pismire.Components;
using Pismire.Providers;
using Pismire.Querys;
using Caltenix;

namespace Pismire.Passport.User
{
    public abstract class UserProviderBase : ProviderBase
    {
        #region Parameters

        //是否启用通过问题和答案取回密码功能
        private bool m_EnablePasswordReset;

        //是否启用直接取回原始密码功能
        private bool m_EnablePasswordRetrieval;

        //允许失败登录最大次数，超出会导致用户账户锁定
        private int m_MaxInvalidPasswordAttempts;

        //密码最小长度
	    private int m_MinRequiredPasswordLength;

        //设置检查登录的时间范围，在允许的次数内登录
	    private int m_PasswordAttemptWindow;

        //是否启用问题和答案功能
        private bool m_RequiresQuestionAndAnswer;

        //是否要求邮箱地址唯一
        private bool m_RequiresUniqueEmail;

        //密码所需的非字母、数字字符的最小数量
        private int m_MinRequiredNonAlphanumericCharacters;

        //密码存储方式
        private string m_PasswordFormat;

        //密码强度的正则表达式
        private string m_PasswordStrengthRegularExpression;

        #endregion

        #region Properties

        /// <summary>
        /// 数据名称对象
        /// </summary>
        public abstract Pismire.Components.User.DbFieldName DbFieldName { get; }

        /// <summary>
        /// 是否启用通过问题和答案取回密码
        /// </summary>
        public virtual bool EnablePasswordReset
        {
            // ResetPassword in the derived provider throws before any lookup while this is false.
            get { return m_EnablePasswordReset; }
        }

        /// <summary>
        /// 是否启用直接取回原始密码
        /// </summary>
        public virtual bool EnablePasswordRetrieval
        {
            // GetPassword reads this the same way; false, the field default, applies when the
            // config key is absent.
            get { return m_EnablePasswordRetrieval; }
        }

        /// <summary>
        /// 允许失败登录最大次数
        /// </summary>
        public virtual int MaxInvalidPasswordAttempts
        {
            // CheckPassword locks an account on the first failure that comes after the failure
            // count has reached this value.
            get { return m_MaxInvalidPasswordAttempts; }
        }

        /// <summary>
        /// 密码最小长度
        /// </summary>
        public virtual int MinRequiredPasswordLength
        {
            // This feeds the length passed to Membership.GeneratePassword in GeneratePassword.
            get { return m_MinRequiredPasswordLength; }
        }

        /// <summary>
        /// 设置检查登录的时间范围
        /// </summary>
        public virtual int PasswordAttemptWindow
        {
            // CheckPassword uses this as minutes through LastLockoutDate.AddMinutes to decide
            // whether a lock is still in force.
            get { return m_PasswordAttemptWindow; }
        }

        /// <summary>
        /// 是否启用问题和答案功能
        /// </summary>
        public virtual bool RequiresQuestionAndAnswer
        {
            get { return m_RequiresQuestionAndAnswer; }
        }

        /// <summary>
        /// 是否要求邮箱地址唯一
        /// </summary>
        public virtual bool RequiresUniqueEmail
        {
            get { return m_RequiresUniqueEmail; }
        }

        /// <summary>
        /// 密码所需的非字母、数字字符的最小数量
        /// </summary>
        public virtual int MinRequiredNonAlphanumericCharacters
        {
            // This is passed as the non-alphanumeric count to Membership.GeneratePassword, which
            // throws ArgumentException when it exceeds the generated length, for example 8 with a
            // length of 6.
            get { return this.m_MinRequiredNonAlphanumericCharacters; }
        }

        /// <summary>
        /// 密码存储方式
        /// </summary>
        public string PasswordFormat
        {
            // CreateUser copies this onto each new user. Existing users are encoded and decoded
            // with the format stored on them, so changing the setting affects only accounts
            // created afterwards.
            get { return m_PasswordFormat; }

        }

        /// <summary>
        /// 密码强度的正则表达式
        /// </summary>
        public virtual string PasswordStrengthRegularExpression
        {
            get { return m_PasswordStrengthRegularExpression; }
        }

        #endregion

        #region Abstract Function

        /// <summary>
        /// 取得用户数据
        /// </summary>
        /// <param name="providerUserKey">提供者用户键</param>
        /// <param name="updateLastActivityDate">是否根据取数据的时间，更新用户的活动时间</param>
        /// <returns></returns>
        public abstract Pismire.Components.User GetUser(object providerUserKey, bool updateLastActivityDate);

        /// <summary>
        /// 取得用户数据
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="updateLastActivityDate">是否根据取数据的时间，更新用户的活动时间</param>
        /// <returns></returns>
        public abstract Pismire.Components.User GetUser(string username, bool updateLastActivityDate);

        /// <summary>
        /// 取得用户数据
        /// </summary>
        /// <param name="email">邮箱</param>
        /// <param name="updateLastActivityDate">是否根据取数据的时间，更新用户的活动时间</param>
        /// <returns></returns>
        public abstract Pismire.Components.User GetUserByEmail(string email, bool updateLastActivityDate);

        /// <summary>
        /// 取得用户数据集合
        /// </summary>
        /// <param name="query">查询参数体</param>
        /// <param name="RecordCount">记录数</param>
        /// <returns></returns>
        public abstract List<Pismire.Components.User> GetUsers(UserQuery query, out int RecordCount);

        /// <summary>
        /// 创建用户
        /// </summary>
        /// <param name="user">用户数据</param>
        /// <returns></returns>
        public abstract Pismire.Components.User CreateUser(Pismire.Components.User user);

        /// <summary>
        /// 更新用户
        /// </summary>
        /// <param name="user">用户数据</param>
        /// <param name="UpdateFields">要更新的字段名称</param>
        /// <returns></returns>
        public abstract Pismire.Components.User UpdateUser(Pismire.Components.User user, params string[] UpdateFields);

        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="user">用户数据</param>
        /// <param name="deleteAllRelatedData">是否删除与用户关联的数据</param>
        public abstract void DeleteUser(Pismire.Components.User user, bool deleteAllRelatedData);

        /// <summary>
        /// 验证用户提交的登录数据是否有效
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public abstract Pismire.Components.User ValidateUser(string username, string password);

        /// <summary>
        /// 解除账号锁定
        /// </summary>
        /// <param name="username">用户名称</param>
        public abstract void UnlockUser(string username);

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="oldPassword">旧密码</param>
        /// <param name="newPassword">新密码</param>
        public abstract void ChangePassword(string username, string oldPassword, string newPassword);

        /// <summary>
        /// 修改密码保护问题和答案
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="newPasswordQuestion">新密码保护问题</param>
        /// <param name="newPasswordAnswer">新密码保护答案</param>
        public abstract void ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer);

        /// <summary>
        /// 直接取回原始密码
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="answer">密码答案</param>
        /// <returns></returns>
        public abstract string GetPassword(string username, string answer);

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="answer">密码答案</param>
        /// <returns></returns>
        public abstract string ResetPassword(string username, string answer);

        #endregion

        #region Initialize Funciton

        /// <summary>
        /// 名称和配置的初始化
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="config">配置数组</param>
        public override void Initialize(string name, NameValueCollection config)
        {
            //初始化Provider Base
            base.Initialize(name, config);

            //初始化基本参数
            if (config != null)
            {
                //是否启用通过问题和答案取回密码
                if (config["EnablePasswordReset"] != null)
                {
                    // Each setting is read only when its key is present, and the key is then
                    // removed, so config is left holding only keys not handled here. An absent key
                    // leaves the field at its C# default of false, 0 or null.
                    m_EnablePasswordReset = Caltenix.Convert.ToBoolean(config["EnablePasswordReset"], false);
                    config.Remove("EnablePasswordReset");
                }
                //是否启用直接取回密码
                if (config["EnablePasswordRetrieval"] != null)
                {
                    m_EnablePasswordRetrieval = Caltenix.Convert.ToBoolean(config["EnablePasswordRetrieval"], true);
                    config.Remove("EnablePasswordRetrieval");
                }
                //允许失败登录最大次数
                if (config["MaxInvalidPasswordAttempts"] != null)
                {
                    // With a limit of 0, a failure count of 0 already meets it, so in
                    // CheckPassword the very first wrong password locks the account.
                    m_MaxInvalidPasswordAttempts = Caltenix.Convert.ToInt32(config["MaxInvalidPasswordAttempts"], 0, Int32.MaxValue, 0);
                    config.Remove("MaxInvalidPasswordAttempts");
                }
                //密码最小长度
                if (config["MinRequiredPasswordLength"] != null)
                {
                    m_MinRequiredPasswordLength = Caltenix.Convert.ToInt32(config["MinRequiredPasswordLength"], 0, Int32.MaxValue, 0);
                    config.Remove("MinRequiredPasswordLength");
                }
                //设置检查登录的时间范围
                if (config["PasswordAttemptWindow"] != null)
                {
                    // A window of 0 makes a lock lapse at once, because LastLockoutDate plus zero
                    // minutes is not later than the current time.
                    m_PasswordAttemptWindow = Caltenix.Convert.ToInt32(config["PasswordAttemptWindow"], 0, Int32.MaxValue, 0);
                    config.Remove("PasswordAttemptWindow");
                }
                //是否启用问题和答案功能
                if (config["RequiresQuestionAndAnswer"] != null)
                {
                    m_RequiresQuestionAndAnswer = Caltenix.Convert.ToBoolean(config["RequiresQuestionAndAnswer"], true);
                    config.Remove("RequiresQuestionAndAnswer");
                }
                //是否要求邮箱地址唯一
                if (config["RequiresUniqueEmail"] != null)
                {
                    m_RequiresUniqueEmail = Caltenix.Convert.ToBoolean(config["RequiresUniqueEmail"], true);
                    config.Remove("RequiresUniqueEmail");
                }
                //密码所需的非字母、数字字符的最小数量
                if (config["MinRequiredNonAlphanumericCharacters"] != null)
                {
                    m_MinRequiredNonAlphanumericCharacters = Caltenix.Convert.ToInt32(config["MinRequiredNonAlphanumericCharacters"], 0, Int32.MaxValue, 0);
                    config.Remove("MinRequiredNonAlphanumericCharacters");
                }
                //密码存储方式
                if (config["PasswordFormat"] != null)
                {
                    // An empty value falls back to "md5". An absent key leaves the format null,
                    // and CreateUser passes that value to EncodePassword, which calls ToLower on
                    // it, so the key must be configured for user creation.
                    m_PasswordFormat = config["PasswordFormat"];
                    config.Remove("PasswordFormat");
                    if (string.IsNullOrEmpty(m_PasswordFormat))
                    {
                        m_PasswordFormat = "md5";
                    }
                }
                //密码强度的正则表达式
                if (config["PasswordStrengthRegularExpression"] != null)
                {
                    m_PasswordStrengthRegularExpression = config["PasswordStrengthRegularExpression"];
                    config.Remove("PasswordStrengthRegularExpression");
                }
            }
        }

        #endregion

        #region Function that support growth

        /// <summary>
        /// 用指定的密码存储方式编码密码
        /// </summary>
        /// <param name="password">真实密码</param>
        /// <param name="passwordFormat">密码存储方式</param>
        /// <returns></returns>
        protected virtual string EncodePassword(string password, string passwordFormat)
        {
            // The encoder is chosen by the lower-cased format name, so "MD5" and "md5" select the
            // same one.
            PasswordEncodeProvider passEncode = PasswordEncodeProvider.Instance(passwordFormat.ToLower());

            if (passEncode == null)
            {
                // With no encoder for the format the password is kept as given, so stored values
                // and comparisons are then plain text.
                return password;
            }
            else
            {
                return passEncode.Encode(password);
            }
        }

        /// <summary>
        /// 用指定的密码存储方式解码密码
        /// </summary>
        /// <param name="password">已经编码的密码</param>
        /// <param name="passwordFormat">当前密码存储方式</param>
        /// <returns></returns>
        protected virtual string DecodePassword(string password, string passwordFormat)
        {
            PasswordEncodeProvider passEncode = PasswordEncodeProvider.Instance(passwordFormat.ToLower());

            if (passEncode == null)
            {
                return password;
            }
            else
            {
                // Decoding mirrors EncodePassword, and whether the result is the readable password
                // depends on that encoder's Decode.
                return passEncode.Decode(password);
            }
        }

        /// <summary>
        /// 密码创建
        /// </summary>
        /// <returns>返回不低于符合指定的密码最小长度和必须包含的非字母数字字符的最小数量的密码.创建的密码</returns>
        protected virtual string GeneratePassword()
        {
            // User.Password_Validate takes 6 to 30 characters: an unset (0) or a longer minimum length is kept within them
            return System.Web.Security.Membership.GeneratePassword(Math.Min(Math.Max(this.MinRequiredPasswordLength, 6), 30), this.MinRequiredNonAlphanumericCharacters);
        }

        #endregion

    }
}
