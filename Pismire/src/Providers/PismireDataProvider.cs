/*
 * Defines the abstract data layer for users, members, groups, roles, permissions and online
 * records. It also holds one shared provider, built lazily from the PismireDataProvider
 * configuration section. Instance returns the cached provider and builds it under a lock on first
 * use. A build failure is stored and rethrown on later calls until a system reset clears the
 * cached state. The protected Populate helpers map reader rows onto models by column name; most
 * map one row and return null when no row is left.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Data;
using System.Configuration;
using Pismire.Helper.Provider;
using Pismire.Components;
using Pismire.Utils;
using Pismire.Querys;

namespace Pismire.Providers
{
    /// <summary>
    /// 数据层基类
    /// </summary>
    public abstract class PismireDataProvider : DataProviderBase
    {
        /// <summary>
        /// Set only after a provider was built without error. Together with s_InitializeException,
        /// it decides whether CreateDefaultInstance builds at all.
        /// </summary>
        private static bool s_Initialized = false;
        /// <summary>
        /// Holds the build failure so later calls rethrow it without reading configuration again,
        /// until Reset clears it.
        /// </summary>
        private static Exception s_InitializeException = null;
        /// <summary>
        /// Serializes reading the configuration and constructing the provider.
        /// </summary>
        private static object s_lock = new object();
        /// <summary>
        /// The shared provider returned by Instance. It is null until built and again after Reset.
        /// </summary>
        private static PismireDataProvider m_Provider = null;

        #region 用户
        /// <summary>
        /// 用户表字段名称
        /// </summary>
        public abstract User.DbFieldName UserDbFieldNames { get; }

        /// <summary>
        /// The key is typed object, matching the untyped ProviderUserKey column read in
        /// PopulateUserFromIDataReader. A call with a string literal binds to the string overload
        /// below, while an object-typed variable binds here.
        /// </summary>
        public abstract User GetUser(string providerName, object providerUserKey, bool updateLastActivityDate);

        public abstract User GetUser(string providerName, string userName, bool updateLastActivityDate);

        /// <summary>
        /// Has its own name because GetUser(string, string, bool) already takes that signature.
        /// </summary>
        public abstract User GetUserByEmail(string providerName, string email, bool updateLastActivityDate);

        /// <summary>
        /// Returns only keys for a query. These can be passed to GetUsers(params int[]) to load the
        /// objects.
        /// </summary>
        public abstract List<int> GetUserKeys(UserQuery query);

        /// <summary>
        /// With params, callers may pass keys one by one or as an array. Passing none gives an
        /// empty array, not null.
        /// </summary>
        public abstract List<User> GetUsers(params int[] userKeys);

        /// <summary>
        /// Besides the list, this overload hands back a count through its out parameter.
        /// </summary>
        public abstract List<User> GetUsers(UserQuery query, out int recordCount);

        public abstract User CreateUser(User user);

        public abstract User UpdateUser(User user, string[] updateFields);

        public abstract void DeleteUser(User user, bool deleteAllRelatedData);
        #endregion

        #region 会员
        /// <summary>
        /// 会员表字段名称
        /// </summary>
        public abstract Member.DbFieldName MemberDbFieldNames { get; }

        /// <summary>
        /// The int, string and (string, object) overloads are chosen by the static types of the
        /// arguments.
        /// </summary>
        public abstract Member GetMember(int memberID);

        public abstract Member GetMember(string nickName);

        /// <summary>
        /// Looks a member up by the same provider name and key pair that
        /// PopulateMemberFromIDataReader stores on each Member.
        /// </summary>
        public abstract Member GetMember(string providerName, object providerUserKey);

        public abstract List<int> GetMemberIDs(MemberQuery query);

        public abstract List<Member> GetMembers(params int[] MemberIDs);

        public abstract List<Member> GetMembers(MemberQuery query, out int recordCount);

        public abstract void AddCheckForLocal(string nickName);

        public abstract Member CreateMember(Member member);

        public abstract Member UpdateMember(Member member, string[] updateFields);

        public abstract void DeleteMember(Member member);

        /// <summary>
        /// PermissionCheck is overloaded for Member and Role. Both take the same query type.
        /// </summary>
        public abstract bool PermissionCheck(Member member, PermissionCheckQuery query);

        public abstract List<int> GetRolesIDsInMember(int memberID);
        #endregion

        #region 用户组
        /// <summary>
        /// 用户组表字段名称
        /// </summary>
        public abstract Group.DbFieldName GroupDbFieldNames { get; }

        public abstract Group GetGroup(int groupID);

        public abstract List<int> GetGroupIDs(GroupQuery query);

        public abstract List<Group> GetGroups(params int[] GroupIDs);

        public abstract List<Group> GetGroups(GroupQuery query, out int recordCount);

        public abstract Group CreateGroup(Group group);

        public abstract Group UpdateGroup(Group group, string[] updateFields);

        public abstract void DeleteGroup(Group group, Group memberMoveToGroup);
        #endregion

        #region 角色
        /// <summary>
        /// 角色表字段名称
        /// </summary>
        public abstract Role.DbFieldName RoleDbFieldNames { get; }

        public abstract Role GetRole(int roleID);

        public abstract Role GetRole(string roleName);

        public abstract List<int> GetRoleIDs(RolesQuery query);

        public abstract List<Role> GetRoles(params int[] RoleIDs);

        public abstract List<Role> GetRoles(RolesQuery query, out int recordCount);

        public abstract Role CreateRole(Role role);

        public abstract Role UpdateRole(Role role, string[] updateFields);

        public abstract void DeleteRole(Role role);

        public abstract bool PermissionCheck(Role role, PermissionCheckQuery query);
        #endregion

        #region 权限
        /// <summary>
        /// 权限表字段名称
        /// </summary>
        public abstract Permission.DbFieldName PermissionDbFieldNames { get; }

        public abstract Permission GetPermission(int PermissionID);

        /// <summary>
        /// A permission can be found by its ID or by an application name together with a permission
        /// name.
        /// </summary>
        public abstract Permission GetPermission(string ApplicationName, string PermissionName);

        public abstract List<int> GetPermissionIDs(PermissionQuery query);

        public abstract List<Permission> GetPermissions(params int[] PermissionIDs);

        public abstract List<Permission> GetPermissions(PermissionQuery query, out int recordCount);

        /// <summary>
        /// Returns the operate entries of one permission, the shape built by
        /// PopulatePermissionOperatesFromIDataReader.
        /// </summary>
        public abstract List<PermissionOperate> GetPermissionOperates(int PermissionID);

        public abstract Permission CreatePermission(Permission permission);

        public abstract Permission UpdatePermission(Permission permission, string[] updateFields);

        public abstract void DeletePermission(Permission permission, bool deleteChildPermissions);
        #endregion

        #region 在线
        /// <summary>
        /// 在线表字段名称
        /// </summary>
        public abstract Online.DbFieldName OnlineDbFieldNames { get; }

        /// <summary>
        /// Online records can be fetched by row ID, by session ID string, or by member ID. The
        /// member lookup has its own name because GetOnline(int) already takes the row ID.
        /// </summary>
        public abstract Online GetOnline(int onlineID);

        public abstract Online GetOnline(string sessionID);

        public abstract Online GetOnlineByMemberID(int memberID);

        public abstract int OnlineRecordCount(OnileQuery query);

        public abstract List<Online> GetOnlines(OnileQuery query, out int recordCount);

        public abstract Online SetOnline(Online online);

        public abstract void OnlineClear(int timeout);
        #endregion

        #region 数据库
        /// <summary>
        /// 创建数据库
        /// </summary>
        public abstract void CreateDataBase(string dbName);
        #endregion

        //静态构造函数
        static PismireDataProvider()
        {
            // Runs once, when the type is first used. It subscribes Reset so that a system reset
            // drops the cached provider.
            PismireRuntime.SystemReset += new Events.SystemResetHandler(Reset);
        }

        /// <summary>
        /// 配置更改的时候清空缓存
        /// </summary>
        private static void Reset()
        {
            // All three fields are cleared together. A leftover s_InitializeException would make
            // the next Instance call rethrow the old error. A leftover m_Provider would skip the
            // rebuild.
            s_Initialized = false;
            s_InitializeException = null;
            m_Provider = null;
        }

        #region 获取数据层提供者
        /// <summary>
        /// 获取配置的提供工程
        /// </summary>
        public static PismireDataProvider Instance()
        {
            // Only m_Provider is tested here, so once a provider exists, neither the flags nor the
            // lock are touched. After Reset it is null again, and the next call rebuilds it.
            if (m_Provider ==null)
            {
                CreateDefaultInstance();
            }
            return m_Provider;
        }

        /// <summary>
        /// 获取默认的提供工程实例
        /// </summary>
        private static void CreateDefaultInstance()
        {
            if (s_Initialized == false)
            {
                // A stored failure is rethrown before taking the lock, so a broken configuration
                // fails on every call until Reset.
                if (s_InitializeException != null)
                {
                    throw s_InitializeException;
                }
                lock (s_lock)
                {
                    try
                    {
                        //获取配置段配置信息
                        ProviderSectionHandler config = PismireRuntime.Application.Configuration
                            .GetSection("PismireDataProvider") as ProviderSectionHandler;
                        // Requires a default provider name and at least one provider entry. If the
                        // cast above yielded null, this test throws, and the catch stores that
                        // exception like any other.
                        if ((config.DefaultProvider == null) ||
                            (config.Providers == null) ||
                            (config.Providers.Count < 1))
                        {
                            throw new ProviderException(ResourceManager.GetString("PismireDataProviderConfigError"));
                        }
                        ProviderSettings setting = null;
                        // With several entries, the one whose Name equals DefaultProvider by
                        // exact, case-sensitive comparison is chosen; if names repeat, the last
                        // match wins. With entries A and B and DefaultProvider "b", nothing
                        // matches, setting stays null, and the error below is thrown.
                        if (config.Providers.Count > 1)
                        {
                            foreach (ProviderSettings item in config.Providers)
                                if (item.Name == config.DefaultProvider)
                                    setting = item;
                        }
                        else
                        {
                            // With exactly one entry, that entry is used whatever its name, so
                            // DefaultProvider only has to be non-null.
                            foreach (ProviderSettings item in config.Providers)
                                setting = item;
                        }
                        //获取实例
                        if (setting == null)
                        {
                            // Reached only when several providers exist and none has the
                            // DefaultProvider name.
                            throw new ProviderException(ResourceManager.GetString("PismireDataDefaultProviderConfigError"));
                        }                        
                        // The helper checks only that the type derives from ProviderBase. The cast
                        // to PismireDataProvider is what rejects other provider types, and its
                        // InvalidCastException is stored like any other failure.
                        m_Provider = (PismireDataProvider)ProvidersHelper.InstantiateProvider(setting, typeof(ProviderBase));
                    }
                    catch (Exception ex)
                    {
                        // Every failure, including type-loading errors, is remembered before
                        // rethrowing, so later calls go straight to the rethrow near the top.
                        s_InitializeException = ex;
                        throw;
                    }
                    // Reached only when nothing escaped the try block.
                    s_Initialized = true;
                }
            }
        }
        #endregion

        #region 数据格式转换
        /// <summary>
        /// 给IDataReader映射用户对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static User PopulateUserFromIDataReader(string providerName, IDataReader reader)
        {
            User model = null;
            // The helper advances the reader itself, so a caller that has already called Read
            // would lose that row. A null or exhausted reader yields null.
            if (reader != null && reader.Read())
            {
                object providerKey = reader["ProviderUserKey"];
                if (providerKey != null)
                {
                    model = new User(providerName, providerKey);
                    // These direct casts require non-null values of exactly the cast type. A
                    // DBNull in any of these columns throws InvalidCastException.
                    model.UserName = (string)reader["UserName"];
                    model.Password = (string)reader["Password"];
                    model.PasswordFormat = (string)reader["PasswordFormat"];
                    model.Email = (string)reader["Email"];
                    model.PasswordQuestion = (string)reader["PasswordQuestion"];
                    model.PasswordAnswer = (string)reader["PasswordAnswer"];
                    model.Comment = (string)reader["Comment"];
                    model.Language = (string)reader["Language"];
                    model.IsSystem = (bool)reader["IsSystem"];
                    model.IsApproved = (bool)reader["IsApproved"];
                    model.IsLockedOut = (bool)reader["IsLockedOut"];
                    model.IsAnswerLocked = (bool)reader["IsAnswerLocked"];
                    model.FailedPasswordAttemptCount = (int)reader["FailedPasswordAttemptCount"];
                    model.FailedPasswordAnswerAttemptCount = (int)reader["FailedPasswordAnswerAttemptCount"];
                    // Nullable columns fall back to string.Empty, or to DateTime.MinValue for
                    // dates. A user who has never logged in gets an empty LastLoginIP and a
                    // LastLoginDate of DateTime.MinValue, so callers test for those values rather
                    // than null.
                    model.LastLoginIP = reader["LastLoginIP"] != DBNull.Value ? (string)reader["LastLoginIP"] : string.Empty;
                    // Convert.ToDateTime accepts any convertible value, but this column has no
                    // DBNull fallback, so it must be set.
                    model.CreationDate = Convert.ToDateTime(reader["CreationDate"]);
                    model.LastLoginDate = reader["LastLoginDate"] != DBNull.Value ? Convert.ToDateTime(reader["LastLoginDate"]) : DateTime.MinValue;
                    model.LastActivityDate = reader["LastActivityDate"] != DBNull.Value ? Convert.ToDateTime(reader["LastActivityDate"]) : DateTime.MinValue;
                    model.LastPasswordChangedDate = reader["LastPasswordChangedDate"] != DBNull.Value ? Convert.ToDateTime(reader["LastPasswordChangedDate"]) : DateTime.MinValue;
                    model.LastLockoutDate = reader["LastLockoutDate"] != DBNull.Value ? Convert.ToDateTime(reader["LastLockoutDate"]) : DateTime.MinValue;
                    model.LastAnswerLockDate = reader["LastAnswerLockDate"] != DBNull.Value ? Convert.ToDateTime(reader["LastAnswerLockDate"]) : DateTime.MinValue;
                }
            }
            return model;
        }

        /// <summary>
        /// 给IDataReader映射用户对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static Member PopulateMemberFromIDataReader(IDataReader reader)
        {
            Member model = null;
            if (reader != null && reader.Read())
            {
                // Unlike the user mapper, there is no key check here: any row produces a Member.
                model = new Member();
                model.ID = (int)reader["ID"];
                // Some column names differ from the property names (ProviderName, MyLike), so
                // renaming either side means updating this mapping.
                model.UserProviderName = (string)reader["ProviderName"];
                // Kept untyped. If the column is null, the value stored is DBNull.Value.
                model.UserProviderKey = reader["ProviderUserKey"];
                model.NickName = (string)reader["NickName"];
                model.GroupID = (int)reader["GroupID"];
                model.UploadSize = (int)reader["UploadSize"];
                // Unboxing with (Int16) succeeds only when the column's value is a 16-bit integer.
                // An int value would throw.
                model.UploadOnToday = (Int16)reader["UploadOnToday"];
                // Unboxing straight to the enum works only when the boxed value's type matches the
                // enum's underlying type.
                model.Sex = (Sex)reader["Sex"];
                model.Wedlock = (Wedlock)reader["Wedlock"];
                model.Work = (string)reader["Work"];
                model.Address = (string)reader["Address"];
                model.RealName = (string)reader["RealName"];
                model.Phone = (string)reader["Phone"];
                model.Mobile = (string)reader["Mobile"];
                model.MSN = (string)reader["MSN"];
                model.QQ = (string)reader["QQ"];
                model.Face = (string)reader["Face"];
                model.Photo = (string)reader["Photo"];
                model.Signature = (string)reader["Signature"];
                model.Like = (string)reader["MyLike"];
                model.Intro = (string)reader["Intro"];
                // An unset birthday becomes DateTime.MinValue.
                model.Birthday = reader["Birthday"] != DBNull.Value ? Convert.ToDateTime(reader["Birthday"]) : DateTime.MinValue;
                model.Score = (int)reader["Score"];
                model.AddTime = Convert.ToDateTime(reader["AddTime"]);
                model.UpdateTime = Convert.ToDateTime(reader["UpdateTime"]);
            }
            return model;
        }

        /// <summary>
        /// 给IDataReader映射用户组对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static Group PopulateGroupFromIDataReader(IDataReader reader)
        {
            Group model = null;
            if (reader != null && reader.Read())
            {
                // Every column here is required to be non-null.
                model = new Group();
                model.ID = (int)reader["ID"];
                model.Name = (string)reader["Name"];
                model.Description = (string)reader["Description"];
                model.OnlineShow = (bool)reader["OnlineShow"];
                model.OnlineIcon = (string)reader["OnlineIcon"];
                model.UploadFileType = (string)reader["UploadFileType"];
                model.UploadMaxSize = (int)reader["UploadMaxSize"];
                model.UploadMaxNumOfDay = (int)reader["UploadMaxNumOfDay"];
                model.EditTimeOut = (int)reader["EditTimeOut"];
                // EditShowTimeOut is unboxed as short, so its column must be a 16-bit integer.
                model.EditShowTimeOut = (short)reader["EditShowTimeOut"];
                model.GroupOrder = (int)reader["GroupOrder"];
                model.IsSystem = (bool)reader["IsSystem"];
                model.AddTime = Convert.ToDateTime(reader["AddTime"]);
                model.UpdateTime = Convert.ToDateTime(reader["UpdateTime"]);
            }
            return model;
        }

        /// <summary>
        /// 给IDataReader映射角色对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static Role PopulateRolesFromIDataReader(IDataReader reader)
        {
            Role model = null;
            if (reader != null && reader.Read())
            {
                // ParentID and the other fields have no null fallback, so each column must hold a
                // value.
                model = new Role();
                model.ID = (int)reader["ID"];
                model.ParentID = (int)reader["ParentID"];
                model.Name = (string)reader["Name"];
                model.DisplayName = (string)reader["DisplayName"];
                model.AddTime = Convert.ToDateTime(reader["AddTime"]);
                model.UpdateTime = Convert.ToDateTime(reader["UpdateTime"]);
            }
            return model;
        }

        /// <summary>
        /// 给IDataReader映射权限对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static Permission PopulatePermissionFromIDataReader(IDataReader reader)
        {
            Permission model = null;
            if (reader != null && reader.Read())
            {
                // This mapper allows more nulls than most: Description and both timestamps have
                // fallbacks. ID, ParentID, ApplicationName, CheckPosition and Name must be set.
                model = new Permission();
                model.ID = (int)reader["ID"];
                model.ParentID = (int)reader["ParentID"];
                model.ApplicationName = (string)reader["ApplicationName"];
                model.CheckPosition = (int)reader["CheckPosition"];
                model.Name = (string)reader["Name"];
                model.Description = reader["Description"] != DBNull.Value ? (string)reader["Description"] : string.Empty;
                model.AddTime = reader["AddTime"] != DBNull.Value ? Convert.ToDateTime(reader["AddTime"]) : DateTime.MinValue;
                model.UpdateTime = reader["UpdateTime"] != DBNull.Value ? Convert.ToDateTime(reader["UpdateTime"]) : DateTime.MinValue;
            }
            return model;
        }

        /// <summary>
        /// 给IDataReader映射权限操作值对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static List<PermissionOperate> PopulatePermissionOperatesFromIDataReader(IDataReader reader)
        {
            // Unlike the single-object mappers, this reads every remaining row. It returns an
            // empty list, never null, for a null or empty reader.
            List<PermissionOperate> models = new List<PermissionOperate>();
            if (reader != null)
            {
                while (reader.Read())
                {
                    PermissionOperate model = new PermissionOperate();
                    model.ID = (int)reader["ID"];
                    model.PermissionID = (int)reader["PermissionID"];
                    model.CheckBit = (int)reader["CheckBit"];
                    model.Name = (string)reader["Name"];
                    model.Description = reader["Description"] != DBNull.Value ? (string)reader["Description"] : string.Empty;
                    model.AddTime = reader["AddTime"] != DBNull.Value ? Convert.ToDateTime(reader["AddTime"]) : DateTime.MinValue;
                    model.UpdateTime = reader["UpdateTime"] != DBNull.Value ? Convert.ToDateTime(reader["UpdateTime"]) : DateTime.MinValue;
                    models.Add(model);
                }
            }
            return models;
        }

        /// <summary>
        /// 给IDataReader映射在线会员对象
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected static Online PopulateOnlineFromIDataReader(IDataReader reader)
        {
            Online model = null;
            if (reader != null && reader.Read())
            {
                // Every column is required. The column names Os and Broswer are read exactly as
                // spelled here.
                model = new Online();
                model.ID = (int)reader["ID"];
                model.SessionID = (string)reader["SessionID"];
                model.MemberID = (int)reader["MemberID"];
                model.NickName = (string)reader["NickName"];
                model.IsHidden = (bool)reader["IsHidden"];
                model.IsAnonymous = (bool)reader["IsAnonymous"];
                model.OnlineIcon = (string)reader["OnlineIcon"];
                model.LocationText = (string)reader["LocationText"];
                model.LocationUrl = (string)reader["LocationUrl"];
                model.SignIP = (string)reader["SignIP"];
                model.SignTime = Convert.ToDateTime(reader["SignTime"]);
                model.LastActivityTime = Convert.ToDateTime(reader["LastActivityTime"]);
                model.Os = (string)reader["Os"];
                model.Broswer = (string)reader["Broswer"];
            }
            return model;
        }
        #endregion
    }
}
