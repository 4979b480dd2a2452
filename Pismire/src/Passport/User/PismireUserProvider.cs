/*
 * Implements the user account operations of UserProviderBase over two stores. The nested Cache
 * class keeps each user under a key built from provider name and user key, with user-name and
 * email aliases; PismireDataProvider handles the database. Single-user reads try the cache first,
 * fall back to the data provider and cache whatever they find. Writes encode the password or
 * answer when it is flagged as changed, refresh the cache entry, clear the cached user list index
 * and then write to the database. Login, password change and recovery fetch the user through
 * GetUser and compare encoded values, while CheckPassword keeps the failed-attempt count and
 * lockout state.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Pismire.Components;
using Pismire.Querys;
using Pismire.Providers;
using Pismire.Utils;

using HeyCacher;
using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using CacheTack = Pismire.Components.CacheTack;

namespace Pismire.Passport.User
{
    public class PismireUserProvider : UserProviderBase
    {
        #region Properties

        /// <summary>
        /// 数据名称对象
        /// </summary>
        public override Components.User.DbFieldName DbFieldName
        {
            // Field names come from the data provider singleton and are passed to UpdateUser to
            // pick which columns a partial update writes.
            get { return Providers.PismireDataProvider.Instance().UserDbFieldNames; }
        }

        #endregion

        #region Mplement public abstract Function

        /// <summary>
        /// 取得用户数据
        /// </summary>
        /// <param name="providerUserKey">提供者用户键</param>
        /// <param name="updateLastActivityDate">是否根据取数据的时间，更新用户的活动时间</param>
        /// <returns></returns>
        public override Pismire.Components.User GetUser(object providerUserKey, bool updateLastActivityDate)
        {
            //从缓存获取
            Pismire.Components.User user = Cache.Get(this.Name, (int)providerUserKey);

            //尝试从数据库获取
            if (user == null)
            {
                // On a cache miss the user is loaded from the data provider.
                // updateLastActivityDate reaches only this call, so a cache hit leaves the
                // activity date as it is. The (int) cast above unboxes providerUserKey, so a key
                // boxed as any other type throws InvalidCastException.
                user = PismireDataProvider.Instance().GetUser(this.Name, providerUserKey, updateLastActivityDate);

                if (user == null)
                {
                    // Not-found results are not cached, so every lookup of a missing key goes to
                    // the data provider again.
                    return null;
                }

                // Cache.Set stores the user under its provider key and registers user-name and
                // email aliases, so a user loaded here is also found by the other two lookups.
                Cache.Set(user);
            }

            return user;
        }

        /// <summary>
        /// 取得用户数据
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="updateLastActivityDate">是否根据取数据的时间，更新用户的活动时间</param>
        /// <returns></returns>
        public override Pismire.Components.User GetUser(string username, bool updateLastActivityDate)
        {
            //从缓存获取
            Pismire.Components.User user = Cache.Get(this.Name, username);

            //尝试从数据库获取
            if (user == null)
            {
                // The cache lookup by user name resolves an alias first; a miss falls through to
                // the data provider in the same way as the key overload.
                user = PismireDataProvider.Instance().GetUser(this.Name, username, updateLastActivityDate);

                if (user == null)
                {
                    return null;
                }

                Cache.Set(user);
            }

            return user;
        }

        /// <summary>
        /// 取得用户数据
        /// </summary>
        /// <param name="email">邮箱</param>
        /// <param name="updateLastActivityDate">是否根据取数据的时间，更新用户的活动时间</param>
        /// <returns></returns>
        public override Pismire.Components.User GetUserByEmail(string email, bool updateLastActivityDate)
        {
            //从缓存获取
            Pismire.Components.User user = Cache.GetByEmail(this.Name, email);

            //尝试从数据库获取
            if (user == null)
            {
                // The cache lookup by email also returns null when the cached user's current email
                // differs, and that case lands here too and reloads from the data provider.
                user = PismireDataProvider.Instance().GetUserByEmail(this.Name, email, updateLastActivityDate);

                if (user == null)
                {
                    return null;
                }

                Cache.Set(user);
            }

            return user;
        }

        /// <summary>
        /// 取得用户数据集合
        /// </summary>
        /// <param name="query">查询参数体</param>
        /// <param name="recordCount">记录数</param>
        /// <returns></returns>
        public override List<Pismire.Components.User> GetUsers(UserQuery query, out int recordCount)
        {
            // Datas.Get receives the query, the record count output and the five delegate fields
            // below. Those delegates wrap Cache.Get, Cache.Set and the data provider's GetUserKeys
            // and GetUsers.
            return Datas<Pismire.Components.User, UserQuery>.Get(
                query
                , out recordCount
                , GetCacheHandler
                , SetCacheHandler
                , GetIDsHandler
                , GetDatasByIDsHandler
                , GetDatasByDbHandler);
        }

        /// <summary>
        /// 创建用户
        /// </summary>
        /// <param name="user">用户数据</param>
        /// <returns></returns>
        public override Pismire.Components.User CreateUser(Pismire.Components.User user)
        {
            //将密码和密码答案经过转换存储
            user.PasswordFormat = PasswordFormat;
            // The provider's configured format is copied onto the user before encoding, so the
            // format stored with the account is the one later used by EncodePassword and
            // DecodePassword for it.
            user.Password = EncodePassword(user.Password, user.PasswordFormat);
            user.PasswordAnswer = EncodePassword(user.PasswordAnswer, user.PasswordFormat);

            user = PismireDataProvider.Instance().CreateUser(user);

            // The new user is not put into the cache here; clearing the user index makes later
            // GetUsers calls rebuild lists that include it.
            IndexCacheManage<int>.ClearIndex(typeof(Pismire.Components.User).ToString());

            return user;
        }

        /// <summary>
        /// 更新用户
        /// </summary>
        /// <param name="user">用户数据</param>
        /// <param name="UpdateFields">要更新的字段名称</param>
        /// <returns></returns>
        public override Pismire.Components.User UpdateUser(Pismire.Components.User user, params string[] UpdateFields)
        {

            // Only a password flagged as changed is encoded, so a user whose Password already
            // holds the encoded value can be saved without encoding it twice.
            if (user.PasswordIsChange == true)
            {
                //将密码经过转换存储
                user.Password = EncodePassword(user.Password, user.PasswordFormat);

                user.LastPasswordChangedDate = DateTime.Now;

                List<string> UpdateFieldList = new List<string>(UpdateFields);

                // A non-empty field list gets LastPasswordChangedDate appended once; for example,
                // {Password} becomes {Password, LastPasswordChangedDate}. An empty list stays
                // empty, and a list that already names the field is left as it is.
                if (UpdateFieldList.Count > 0 && !UpdateFieldList.Contains(DbFieldName.LastPasswordChangedDate))
                {
                    UpdateFieldList.Add(DbFieldName.LastPasswordChangedDate);
                }

                UpdateFields = UpdateFieldList.ToArray();
            }

            if (user.PasswordAnswerIsChange == true)
            {
                //将密码答案转换存储
                user.PasswordAnswer = EncodePassword(user.PasswordAnswer, user.PasswordFormat);
            }

            // The cache gets the user as it stands after encoding and before the database write.
            // The user index is cleared because list results may change with the update.
            Cache.Set(user);

            IndexCacheManage<int>.ClearIndex(typeof(Pismire.Components.User).ToString());

            // The object returned by the data provider is handed back to the caller without being
            // put into the cache.
            user = PismireDataProvider.Instance().UpdateUser(user, UpdateFields);

            return user;
        }

        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="user">用户数据</param>
        /// <param name="deleteAllRelatedData">是否删除与用户关联的数据</param>
        public override void DeleteUser(Pismire.Components.User user, bool deleteAllRelatedData)
        {
            // Cache entries for the user, the user index, the linked member and the member index
            // are all dropped before the database delete runs.
            Cache.Remove(user.ProviderName, user.ProviderUserKey);

            IndexCacheManage<int>.ClearIndex(typeof(Pismire.Components.User).ToString());

            //会员缓存
            Member member = PismireMember.Cache.GetByUserKey(user.ProviderUserKey);
            // A user may have no member record. Only a found member's cache entry is removed,
            // while the member index is cleared either way.
            if (member != null)
            {
                PismireMember.Cache.Remove(member.ID);
            }
            IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());

            PismireDataProvider.Instance().DeleteUser(user, deleteAllRelatedData);
        }

        /// <summary>
        /// 验证用户提交的登录数据是否有效
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public override Pismire.Components.User ValidateUser(string username, string password)
        {
            //对名和密码进行合理化验证
            Pismire.Components.User.UserName_Validate(ref username);
            // Both values are passed by ref, so whatever the User validation helpers change in
            // them is what CheckPassword looks up and encodes.
            Pismire.Components.User.Password_Validate(ref password);

            Pismire.Components.User user;

            //验证密码，和登录日志
            //后一个参数是否根据取数据的时间，更新用户的活动时间
            if (CheckPassword(username, password, true, true, out user))
            {
                //用户名和密码验证成功
                return user;
            }

            //用户名和密码验证失败
            return null;
        }

        /// <summary>
        /// 解除账号锁定
        /// </summary>
        /// <param name="username">用户名称</param>
        public override void UnlockUser(string username)
        {
            // The lookup passes false, so unlocking does not change the activity date; an unknown
            // user name throws instead of returning.
            Pismire.Components.User user = GetUser(username, false);

            if (user == null)
            {
                throw new Exception(string.Format(ResourceManager.GetString("UserDataIsNullForUsername"), username));
            }

            // Both lock flags and both failure counters are reset, and only those four columns are
            // written. Without the counter reset, a count left at the limit would make
            // CheckPassword relock the account on the next wrong password.
            user.IsLockedOut = false;
            user.IsAnswerLocked = false;
            user.FailedPasswordAttemptCount = 0;
            user.FailedPasswordAnswerAttemptCount = 0;

            //更新，解锁用户账号
            this.UpdateUser(user
                , DbFieldName.IsLockedOut
                , DbFieldName.IsAnswerLocked
                , DbFieldName.FailedPasswordAttemptCount
                , DbFieldName.FailedPasswordAnswerAttemptCount);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="oldPassword">旧密码</param>
        /// <param name="newPassword">新密码</param>
        public override void ChangePassword(string username, string oldPassword, string newPassword)
        {
            Pismire.Components.User user = GetUser(username, false);

            if (user == null)
            {
                throw new Exception(string.Format(ResourceManager.GetString("UserDataIsNullForUsername"), username));
            }

            //验证旧密码
            if (user.Password != EncodePassword(oldPassword, user.PasswordFormat))
            {
                // The check compares the encoded old password with the stored value, so the
                // encoder must give the same output for the same input.
                throw new Exception(ResourceManager.GetString("OldPasswordErrorForChangePassword"));
            }

            // The new password is assigned as given. UpdateUser encodes it only when
            // user.PasswordIsChange is true, and in that case it also sets LastPasswordChangedDate
            // and adds that field to the one-field list.
            user.Password = newPassword;

            //更新新密码，保将最后密码变更日期一起更新
            UpdateUser(user, DbFieldName.Password);
        }

        /// <summary>
        /// 修改密码保护问题和答案
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="newPasswordQuestion">新密码保护问题</param>
        /// <param name="newPasswordAnswer">新密码保护答案</param>
        public override void ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            Pismire.Components.User user = GetUser(username, false);

            if (user == null)
            {
                throw new Exception(string.Format(ResourceManager.GetString("UserDataIsNullForUsername"), username));
            }

            //验证密码
            if (user.Password != EncodePassword(password, user.PasswordFormat))
            {
                throw new Exception(ResourceManager.GetString("OldPasswordErrorForChangePasswordQuestionAndAnswer"));
            }

            user.PasswordQuestion = newPasswordQuestion;
            // The question and answer are assigned as given; UpdateUser encodes the answer only
            // when user.PasswordAnswerIsChange is true.
            user.PasswordAnswer = newPasswordAnswer;

            //更新新密码问题和答案
            UpdateUser(user, DbFieldName.PasswordQuestion, DbFieldName.PasswordAnswer);
        }

        /// <summary>
        /// 直接取回原始密码
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="answer">密码答案</param>
        /// <returns></returns>
        public override string GetPassword(string username, string answer)
        {
            // This is checked before the lookup, so with retrieval disabled every call throws the
            // same exception whatever the user name.
            if (!EnablePasswordRetrieval)
            {
                throw new Exception(ResourceManager.GetString("GetPasswordErrorOfSystemImpermissible"));
            }

            Pismire.Components.User user = GetUser(username, false);

            if (user == null)
            {
                throw new Exception(string.Format(ResourceManager.GetString("UserDataIsNullForUsername"), username));
            }

            //验证密码答案
            if (user.PasswordAnswer != EncodePassword(answer, user.PasswordFormat))
            {
                throw new Exception(ResourceManager.GetString("GetPasswordErrorOfAnswerError"));
            }

            // The stored password is passed through the decoder for the account's own format; with
            // no encoder for that format the stored value comes back unchanged.
            return DecodePassword(user.Password, user.PasswordFormat);
        }

        /// <summary>
        /// 重置密码，用随机生成的密码重置当前账户
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="answer">密码答案</param>
        /// <returns></returns>
        public override string ResetPassword(string username, string answer)
        {
            // Like GetPassword, this checks the configuration switch and then the encoded answer
            // before touching the password.
            if (!EnablePasswordReset)
            {
                throw new Exception(ResourceManager.GetString("ResetPasswordErrorOfSystemImpermissible"));
            }

            Pismire.Components.User user = GetUser(username, false);

            if (user == null)
            {
                throw new Exception(string.Format(ResourceManager.GetString("UserDataIsNullForUsername"), username));
            }

            //验证密码答案
            if (user.PasswordAnswer != EncodePassword(answer, user.PasswordFormat))
            {
                throw new Exception(ResourceManager.GetString("ResetPasswordErrorOfAnswerError"));
            }

            //通过基类生成符合复杂规范的随机密码
            string newPassword = GeneratePassword();
            // The plain generated password is set here and also returned, so the caller receives
            // it. LastPasswordChangedDate is set here and named in the field list explicitly.
            user.Password = newPassword;
            user.LastPasswordChangedDate = DateTime.Now;

            //更新新密码
            UpdateUser(user, DbFieldName.Password, DbFieldName.LastPasswordChangedDate);

            return newPassword;
        }

        #endregion

        #region Mplement public Function that support growth

        /// <summary>
        /// 验证提交的用户密码，是否有效
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="CheckLockedOut">是否检查账户被锁定的状态</param>
        /// <param name="updateLastLoginActivityDate">是否更新最后的登录活动时间</param>
        /// <param name="user">如果验证成功，返回用户数据.</param>
        /// <returns>如果密码和用户名匹配返回 true</returns>
        private bool CheckPassword(string username, string password, bool CheckLockedOut, bool updateLastLoginActivityDate, out Pismire.Components.User user)
        {
            // An unknown user name throws rather than returning false, so ValidateUser passes the
            // exception on for a missing account.
            user = GetUser(username, false);

            if (user == null)
            {
                throw new Exception(string.Format(ResourceManager.GetString("UserDataIsNullForUsername"), username));
            }

            //加密密码
            string encodedPassword = EncodePassword(password, user.PasswordFormat);

            //账户被锁定且仍在检查登录的时间范围内时，验证失败
            bool CheckPasswordResult = !(CheckLockedOut
                && user.IsLockedOut
                && (user.LastLockoutDate.AddMinutes(PasswordAttemptWindow)) > DateTime.Now);

            //验证密码是否成功
            if (CheckPasswordResult)
            {
                // The stored password is compared only when the lock test passes. With
                // PasswordAttemptWindow 10, an attempt made 5 minutes after LastLockoutDate fails
                // without comparing, while one made 11 minutes after it has the password checked.
                // With CheckLockedOut false the lock is ignored.
                CheckPasswordResult = (user.Password == encodedPassword);
            }

            if (CheckPasswordResult)
            {
                //根据是否更新最后的登录活动时间
                if (updateLastLoginActivityDate)
                {
                    // The activity date and the lockout reset are written only when the caller
                    // asks for them; ValidateUser always passes true.
                    user.LastActivityDate = DateTime.Now;
                    // a successful login clears the earlier failures and a lockout whose window has passed
                    user.FailedPasswordAttemptCount = 0;
                    user.IsLockedOut = false;

                    //更新最后的登录活动时间
                    UpdateUser(user, DbFieldName.LastActivityDate, DbFieldName.FailedPasswordAttemptCount, DbFieldName.IsLockedOut);
                }
            }
            else
            {
                //最后登录日志可更新数据集合
                string[] failedUpdateFields = null;

                //处理登录失败日志
                if (user.FailedPasswordAttemptCount >= this.MaxInvalidPasswordAttempts)
                {
                    // Once the count has reached MaxInvalidPasswordAttempts, the next failure
                    // locks the account. With a limit of 3, failures take the count 0→1→2→3 and
                    // the fourth locks. The count stays at 3, so any later failure sets
                    // LastLockoutDate again and the window restarts from that attempt.
                    user.IsLockedOut = true;
                    user.LastLockoutDate = DateTime.Now;

                    failedUpdateFields = new string[] { DbFieldName.IsLockedOut, DbFieldName.LastLockoutDate };
                }
                else
                {
                    // Below the limit a failure only raises the counter, and just that column is
                    // written.
                    user.FailedPasswordAttemptCount++;

                    failedUpdateFields = new string[] { DbFieldName.FailedPasswordAttemptCount };
                }

                //更新登录日志
                UpdateUser(user, failedUpdateFields);
            }

            //返回验证密码的结果
            return CheckPasswordResult;
        }

        #endregion

        #region Function for cache

        //直接将要调用的方法，作为委托事件参数存储.

        private Datas<Components.User, UserQuery>.GetCacheHandler GetCacheHandler = new Datas<Components.User, UserQuery>.GetCacheHandler(Cache.Get);

        /// <summary>
        /// The Cache.Get and Cache.Set overloads wrapped here are the ones whose signatures match
        /// the Datas delegate types.
        /// </summary>
        private Datas<Components.User, UserQuery>.SetCacheHandler SetCacheHandler = new Datas<Components.User, UserQuery>.SetCacheHandler(Cache.Set);

        /// <summary>
        /// As instance field initializers these run when the provider object is constructed;
        /// PismireDataProvider.Instance() is called then, and the delegates stay bound to the
        /// instance it returns.
        /// </summary>
        private Datas<Components.User, UserQuery>.GetIDsHandler GetIDsHandler = new Datas<Components.User, UserQuery>.GetIDsHandler(PismireDataProvider.Instance().GetUserKeys);

        private Datas<Components.User, UserQuery>.GetDatasByIDsHandler GetDatasByIDsHandler = new Datas<Components.User, UserQuery>.GetDatasByIDsHandler(PismireDataProvider.Instance().GetUsers);

        /// <summary>
        /// GetUsers is bound here and in the field above; each delegate type selects the GetUsers
        /// overload matching its own signature.
        /// </summary>
        private Datas<Components.User, UserQuery>.GetDatasByDbHandler GetDatasByDbHandler = new Datas<Components.User, UserQuery>.GetDatasByDbHandler(PismireDataProvider.Instance().GetUsers);

        public class Cache
        {
            /// <summary>
            /// 取得用户数据
            /// </summary>
            /// <param name="providerUserKey">提供者用户键</param>
            /// <returns></returns>
            public static Pismire.Components.User Get(int providerUserKey)
            {
                // This is a shortcut for the default provider, whose name is read from
                // Users.Provider.
                return Pismire.Passport.User.PismireUserProvider.Cache.Get(Users.Provider.Name, providerUserKey);
            }

            /// <summary>
            /// 取得用户数据
            /// </summary>
            /// <param name="providerName">提供者名称</param>
            /// <param name="providerUserKey">提供者用户键</param>
            /// <returns></returns>
            public static Pismire.Components.User Get(string providerName, int providerUserKey)
            {
                // The primary cache entry lives under UserKeyFormat filled with the provider name
                // and key. A value of another type under that key yields null through the as cast.
                return Caches.Get(string.Format(Pismire.Components.User.UserKeyFormat, providerName, providerUserKey), CacheTack.Normal) as Pismire.Components.User;

            }

            /// <summary>
            /// 取得用户数据
            /// </summary>
            /// <param name="providerName">提供者名称</param>
            /// <param name="userName">用户名</param>
            /// <returns></returns>
            public static Pismire.Components.User Get(string providerName, string userName)
            {
                // User names are not primary keys: the alias registered by Set maps the formatted
                // user-name key to the primary key. An unknown alias returns null without a cache
                // read.
                string userKey = Caches.GetKeyByAliasName(string.Format(Pismire.Components.User.UserNameFormat, providerName, userName));

                if (!string.IsNullOrEmpty(userKey))
                {
                    return Caches.Get(userKey, CacheTack.Normal) as Pismire.Components.User;
                }
                else
                {
                    return null;
                }
                
            }

            /// <summary>
            /// 取得用户数据
            /// </summary>
            /// <param name="providerName">提供者名称</param>
            /// <param name="email">邮箱</param>
            /// <returns></returns>
            public static Pismire.Components.User GetByEmail(string providerName, string email)
            {
                string userKey = Caches.GetKeyByAliasName(string.Format(Pismire.Components.User.EmailFormat, providerName, email));

                if (!string.IsNullOrEmpty(userKey))
                {
                    // 邮箱改过后旧邮箱的别名仍指向该用户
                    Pismire.Components.User user = (Pismire.Components.User)Caches.Get(userKey, CacheTack.Normal);
                    // Unlike Get, this uses a direct cast, so a non-User value under the key
                    // throws InvalidCastException. The email comparison is exact and
                    // case-sensitive.
                    return user != null && user.Email == email ? user : null;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// 添加用户数据
            /// </summary>
            /// <param name="user">用户数据</param>
            public static void Set(Pismire.Components.User user)
            {
                if (user != null)
                {

                    // All three keys include the provider name, so users of different providers
                    // with the same key, name or email do not collide.
                    string keyByProviderUserKey = string.Format(Pismire.Components.User.UserKeyFormat, user.ProviderName, user.ProviderUserKey);
                    string keyByUserName = string.Format(Pismire.Components.User.UserNameFormat, user.ProviderName, user.UserName);
                    string keyByEmail = string.Format(Pismire.Components.User.EmailFormat, user.ProviderName, user.Email);

                    // The user is stored once under the primary key with an empty expiration list;
                    // the user-name and email keys are registered only as aliases of this entry.
                    Caches.Set(keyByProviderUserKey, user, CacheTack.Normal, new ICacheItemExpiration[] { });

                    Caches.SetAliasName(keyByProviderUserKey, new string[]{
                                        keyByUserName
                                        , keyByEmail
                    });

                }
            }

            /// <summary>
            /// 删除用户数据
            /// </summary>
            /// <param name="providerName">提供者名称</param>
            /// <param name="providerUserKey">提供者用户键</param>
            public static void Remove(string providerName, object providerUserKey)
            {
                // The key is built the same way as in Set, with providerUserKey formatted through
                // its own ToString.
                string userKey = string.Format(Pismire.Components.User.UserKeyFormat, providerName, providerUserKey);

                if (!string.IsNullOrEmpty(userKey))
                {
                    Caches.Remove(userKey, CacheTack.Normal);
                }
            }

            /// <summary>
            /// 删除用户数据
            /// </summary>
            /// <param name="providerName">提供者名称</param>
            /// <param name="userName">用户名</param>
            public static void Remove(string providerName, string userName)
            {
                string userKey = string.Format(Pismire.Components.User.UserNameFormat, providerName, userName);

                // The user-name key is resolved through its alias to the primary key; nothing is
                // removed when no alias is registered.
                userKey = Caches.GetKeyByAliasName(userKey);

                if (!string.IsNullOrEmpty(userKey))
                {
                    Caches.Remove(userKey, CacheTack.Normal);
                }
            }
        }

        #endregion
    }
}
