/*
 * Static facade over the user providers named in the "Passport.User" configuration section. The
 * first call builds the provider collection and caches the default provider. Every public method
 * calls Initialize and then hands the work to the default provider, or to a named one where a
 * provider name is given. Create and update calls pass the user to CheckMe and fire a
 * PismireEvents notice before and after the provider call. Deletes fire one notice afterwards, and
 * successful validations fire one too. A PismireRuntime.SystemReset clears the cached state, so
 * the next call reads the configuration again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration.Provider;
using Pismire.Helper.Provider;
using System.Configuration;
using System.Web;
using System.Data;
using Pismire.Components;
using Pismire.Utils;
using Pismire.Exceptions;
using Pismire.Querys;
using Pismire.Passport.User;

namespace Pismire.Passport
{
    /// <summary>
    /// 用户管理类
    /// </summary>
    public class Users
    {
        /// <summary>
        /// Set to true only after a full, successful initialization; checked first by Initialize to
        /// skip the lock on the normal path.
        /// </summary>
        private static bool s_Initialized = false;
        /// <summary>
        /// Holds the exception from a failed initialization so later calls rethrow it instead of
        /// retrying; only Reset clears it.
        /// </summary>
        private static Exception s_InitializeException = null;
        private static object s_lock = new object();
        /// <summary>
        /// All configured providers keyed by name; made read-only once the default provider has
        /// been resolved.
        /// </summary>
        private static GenericProviderCollection<UserProviderBase> m_Providers = null;
        /// <summary>
        /// The provider named as the default in configuration; most operations in this class go
        /// through it.
        /// </summary>
        private static UserProviderBase m_Provider = null;

        /// <summary>
        /// 用户提供者集合
        /// </summary>
        public static GenericProviderCollection<UserProviderBase> Providers
        {
            get { Initialize(); return m_Providers; }
        }

        /// <summary>
        /// 当前配置的默认实例
        /// </summary>
        public static UserProviderBase Provider
        {
            get { Initialize(); return m_Provider; }
        }

        //静态构造函数
        static Users()
        {
            // Hooking Reset here means a system reset drops the cached providers, and the next
            // access runs Initialize against the current configuration.
            PismireRuntime.SystemReset += new Events.SystemResetHandler(Reset);
        }

        /// <summary>
        /// 配置更改的时候清空缓存
        /// </summary>
        private static void Reset()
        {
            // Clearing both the flag and the stored exception lets the next Initialize call try
            // again from scratch, even after an earlier failure.
            s_Initialized = false;
            s_InitializeException = null;
            m_Providers = null;
            m_Provider = null;
        }

        /// <summary>
        /// 初始化API
        /// </summary>
        private static void Initialize()
        {
            if (s_Initialized == false)
            {
                // A previous attempt failed, so the same exception is thrown again without taking
                // the lock or reading configuration.
                if (s_InitializeException != null)
                {
                    throw s_InitializeException;
                }
                lock (s_lock)
                {
                    try
                    {

                        //获取配置段配置信息
                        UserSectionHandler config = PismireRuntime.Application.Configuration.GetSection("Passport.User") as UserSectionHandler;
                        // The section must name a default provider and list at least one provider,
                        // or initialization fails with a ProviderException.
                        if ((config.DefaultProvider == null) ||
                            (config.Providers == null) ||
                            (config.Providers.Count < 1))
                        {
                            throw new ProviderException(ResourceManager.GetString("UserProviderConfigError"));
                        }
                        m_Providers = new GenericProviderCollection<UserProviderBase>();
                        // The collection is filled from the configured entries before the default
                        // is looked up by name below.
                        ProvidersHelper.InstantiateProviders(config.Providers, m_Providers, typeof(UserProviderBase));
                        //缓存当前实例
                        m_Provider = m_Providers[config.DefaultProvider];
                        // A null here means the configured default name matches none of the
                        // instantiated providers.
                        if (m_Provider == null)
                        {
                            throw new ConfigurationErrorsException(ResourceManager.GetString("UserDefaultProviderConfigError"));
                        }
                        // Locking the collection comes last, after the default is confirmed, so
                        // callers of Providers get a fixed set.
                        m_Providers.SetReadOnly();
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the block, including a configuration error, is stored and
                        // then rethrown; s_Initialized stays false.
                        s_InitializeException = ex;
                        throw;
                    }
                    // Reached only when no exception escaped the try block.
                    s_Initialized = true;
                }
            }
        }
        #region 用户模块
        /// <summary>
        /// 获得当前登陆用户的用户信息
        /// </summary>
        /// <returns></returns>
        public static Components.User GetUser()
        {
            Initialize();
            Identity identity = Authentications.GetIdentity();
            if (identity == null || !identity.IsAuthenticated)
            {
                // An anonymous or unauthenticated visitor gets a new, unsaved User from the
                // default provider with a fresh random Guid as its key, so two calls give two
                // different keys.
                return new Components.User(m_Provider.Name, Guid.NewGuid());
            }
            // For a signed-in identity the user is loaded by name, and the last activity date is
            // left unchanged.
            return m_Provider.GetUser(identity.UserName, false);
        }

        /// <summary>
        /// 根据用户唯一键获得和更新用户信息
        /// </summary>
        public static Components.User GetUser(object providerUserKey, bool updateLastActivityDate)
        {
            Initialize();
            return m_Provider.GetUser(providerUserKey, updateLastActivityDate);
        }

        /// <summary>
        /// 根据用户唯一键获得和更新用户信息
        /// </summary>
        /// <param name="providerName"></param>
        public static Components.User GetUser(string providerName, object providerUserKey, bool updateLastActivityDate)
        {
            Initialize();
            // An unknown provider name raises an ArgumentException whose parameter name is
            // "ProviderName"; the lookup is repeated below for the actual call.
            if (m_Providers[providerName] == null)
            {
                throw new ArgumentException(string.Format(ResourceManager.GetString("UserProviderIsNull"), providerName), "ProviderName");
            }
            return m_Providers[providerName].GetUser(providerUserKey, updateLastActivityDate);
        }

        /// <summary>
        /// 获得用户信息
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static Components.User GetUser(string username)
        {
            Initialize();
            return m_Provider.GetUser(username, false);
        }

        /// <summary>
        /// 获得用户信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="updateLastActivityDate"></param>
        /// <returns></returns>
        public static Components.User GetUser(string username, bool updateLastActivityDate)
        {
            Initialize();
            return m_Provider.GetUser(username, updateLastActivityDate);
        }

        /// <summary>
        /// 获得用户信息和根据是否更新上一次活动的时间
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="username"></param>
        /// <param name="updateLastActivityDate"></param>
        /// <returns></returns>
        public static Components.User GetUser(string providerName, string username, bool updateLastActivityDate)
        {
            Initialize();
            // Same named-provider check as the key-based overload above, here for lookup by user
            // name.
            if (m_Providers[providerName] == null)
            {
                throw new ArgumentException(string.Format(ResourceManager.GetString("UserProviderIsNull"), providerName), "ProviderName");
            }
            return m_Providers[providerName].GetUser(username, updateLastActivityDate);
        }

        /// <summary>
        /// 根据邮箱得到用户信息
        /// </summary>
        /// <param name="email"></param>
        /// <param name="updateLastActivityDate"></param>
        /// <returns></returns>
        public static Components.User GetUserByEmail(string email, bool updateLastActivityDate)
        {
            Initialize();
            return m_Provider.GetUserByEmail(email, updateLastActivityDate);
        }

        /// <summary>
        /// 获得用户信息集合
        /// </summary>
        /// <param name="query"></param>
        /// <param name="RecordCount"></param>
        /// <returns></returns>
        public static List<Components.User> GetUsers(UserQuery query, out int RecordCount)
        {
            Initialize();
            return m_Provider.GetUsers(query, out RecordCount);
        }

        /// <summary>
        /// 创建用户
        /// </summary>
        /// <param name="username">用户名称</param>
        /// <param name="password">密码</param>
        /// <param name="email">邮箱</param>
        /// <param name="passwordQuestion">密码提示问题</param>
        /// <param name="passwordAnswer">密码提示问题的答案</param>
        /// <param name="Comment">签名/个性/备注</param>
        /// <param name="isApproved">是否激活</param>
        /// <param name="providerUserKey">当OpenAuth为true的时候指定不同登录类型的标识作为用户关联的唯一标识</param>
        /// <returns></returns>
        public Components.User CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, string Comment, bool isApproved, object providerUserKey)
        {
            Initialize();
            // The user is bound to the default provider's name, and providerUserKey becomes its
            // key as given.
            Components.User user = new Components.User(m_Provider.Name, providerUserKey);
            user.UserName = username;
            user.Password = password;
            user.Email = email;
            user.PasswordQuestion = passwordQuestion;
            user.PasswordAnswer = passwordAnswer;
            user.Comment = Comment;
            user.IsApproved = isApproved;
            // Each of the six date fields starts at the current time; the two DateTime.Now reads
            // may differ by a tick or so.
            user.CreationDate = user.LastPasswordChangedDate = user.LastLoginDate = DateTime.Now;
            user.LastActivityDate = user.LastLockoutDate = user.LastAnswerLockDate = DateTime.Now;
            // Validation, events and the provider write all happen in the static overload.
            return CreateUser(user);
        }

        /// <summary>
        /// 创建用户
        /// </summary>
        /// <param name="user">用户对象</param>
        /// <returns></returns>
        public static Components.User CreateUser(Components.User user)
        {
            Initialize();
            // CheckMe runs before any event fires, so a rejected user never reaches the pre-create
            // event or the provider.
            user.CheckMe();
            PismireEvents.UserUpdatePre(user, ObjectState.Create);
            // The reference is replaced with what the provider returns, so the post-create event
            // and the caller see the stored object.
            user = m_Provider.CreateUser(user);
            PismireEvents.UserUpdated(user, ObjectState.Create);
            return user;
        }

        /// <summary>
        /// 更新用户
        /// </summary>
        /// <param name="user"></param>
        public static void UpdateUser(Components.User user)
        {
            Initialize();
            user.CheckMe();
            PismireEvents.UserUpdatePre(user, ObjectState.Update);
            // An empty array is passed as the provider's second argument.
            m_Provider.UpdateUser(user, new string[] { });
            PismireEvents.UserUpdated(user, ObjectState.Update);
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="user"></param>
        /// <param name="deleteAllRelatedData"></param>
        /// <returns></returns>
        public static void DeleteUser(Components.User user, bool deleteAllRelatedData)
        {
            Initialize();
            // Only a post-delete event is raised here; unlike create and update, there is no
            // pre-event and no CheckMe.
            m_Provider.DeleteUser(user, deleteAllRelatedData);
            PismireEvents.UserRemoved(user);
        }
        #endregion
        #region 高级功能
        /// <summary>
        /// 验证用户
        /// </summary>
        public static Components.User ValidateUser(string username, string password)
        {
            Initialize();
            Components.User user = m_Provider.ValidateUser(username, password);
            // A null result from the provider means validation failed; the UserValidated event is
            // raised only on success.
            if (user == null)
            {
                return null;
            }

            PismireEvents.UserValidated(user);

            return user;
        }

        /// <summary>
        /// 为用户解锁
        /// </summary>
        /// <param name="username"></param>
        public static void UnlockUser(string username)
        {
            Initialize();
            m_Provider.UnlockUser(username);
        }

        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="oldPassword">将要修改的密码</param>
        /// <param name="newPassword">新密码</param>
        /// <returns></returns>
        public static void ChangePassword(string username, string oldPassword, string newPassword)
        {
            Initialize();
            m_Provider.ChangePassword(username, oldPassword, newPassword);
        }

        /// <summary>
        /// 修改用户密码提示问题和答案
        /// </summary>
        /// <param name="username">用户名称</param>
        /// <param name="password">密码</param>
        /// <param name="newPasswordQuestion">新密码提示问题</param>
        /// <param name="newPasswordAnswer">新密码提示问题答案</param>
        /// <returns></returns>
        public static void ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            Initialize();
            m_Provider.ChangePasswordQuestionAndAnswer(username, password, newPasswordQuestion, newPasswordAnswer);
        }

        /// <summary>
        /// 根据用户名和用户密码提示答案得到用户密码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static string GetPassword(string username, string answer)
        {
            Initialize();
            return m_Provider.GetPassword(username, answer);
        }

        /// <summary>
        /// 根据用户名重置密码
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static string ResetPassword(string username, string answer)
        {
            Initialize();
            return m_Provider.ResetPassword(username, answer);
        }

        /// <summary>
        /// 检测是否注册账户
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="email"></param>
        public static void AddCheck(string userName, string email)
        {
            // The name check runs before the email check, so if both are taken only the name
            // message is thrown. Initialize is reached through GetUser.
            if (GetUser(userName) != null)
            {
                throw new PismireException(ResourceManager.GetString("UserNameIsReg"));
            }
            if (GetUserByEmail(email, false) != null)
            {
                throw new PismireException(ResourceManager.GetString("UserEmailIsReg"));
            }
        }
        #endregion
    }
}
