/*
 * Runs the framework's data-access calls against SQL Server through ADO.NET. Initialize must run
 * first: it calls the base initializer and then builds the user column-name map that
 * UserDbFieldNames returns. CreateRealConnection supplies SqlConnection objects. Each working
 * query gets a connection manager from GetConnection, opens it, casts its inner connection to
 * SqlConnection, runs one SELECT, reads the rows and closes the manager. Group reads map rows into
 * Group objects directly, while permission reads hand the open reader to static helpers that build
 * Permission or PermissionOperate results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Pismire.Querys;
using Pismire.Components;

using Pismire.Utils;
using Pismire.Exceptions;

namespace Pismire.SqlDataProvider
{
	/// <summary>
	/// 使用sql server作为DataProvider的实现
	/// </summary>
	public class PismireDataProvider : Pismire.Providers.PismireDataProvider
	{
    /// <summary>
    /// Holds the user column-name map. It is null until Initialize has run, so UserDbFieldNames
    /// returns null on a provider that was constructed but never initialized.
    /// </summary>
    private Pismire.Components.User.DbFieldName m_UserDbFieldName;
    private Pismire.Components.Member.DbFieldName m_MemberDbFieldName;
    private Pismire.Components.Group.DbFieldName m_GroupDbFieldName;
    private Pismire.Components.Role.DbFieldName m_RoleDbFieldName = new Pismire.Components.Role.DbFieldName();
    private Pismire.Components.Permission.DbFieldName m_PermissionDbFieldName = new Pismire.Components.Permission.DbFieldName();
    private Pismire.Components.Online.DbFieldName m_OnlineDbFieldName = new Pismire.Components.Online.DbFieldName();

    // Column lists of the reads; the Populate helpers read these names.
    private const string UserColumns = "ProviderUserKey,UserName,Password,PasswordFormat,Email,PasswordQuestion,PasswordAnswer,Comment,Language,IsSystem,IsApproved,IsLockedOut,IsAnswerLocked,FailedPasswordAttemptCount,FailedPasswordAnswerAttemptCount,LastLoginIP,CreationDate,LastLoginDate,LastActivityDate,LastPasswordChangedDate,LastLockoutDate,LastAnswerLockDate";
    private const string MemberColumns = "ID,ProviderName,ProviderUserKey,NickName,GroupID,UploadSize,UploadOnToday,Sex,Wedlock,Work,Address,RealName,Phone,Mobile,MSN,QQ,Face,Photo,Signature,MyLike,Intro,Birthday,Score,AddTime,UpdateTime";
    private const string GroupColumns = "ID,Name,Description,OnlineShow,OnlineIcon,UploadFileType,UploadMaxSize,UploadMaxNumOfDay,EditTimeOut,EditShowTimeOut,GroupOrder,IsSystem,AddTime,UpdateTime";
    private const string RoleColumns = "ID,ParentID,Name,DisplayName,AddTime,UpdateTime";
    private const string PermissionColumns = "ID,ParentID,ApplicationName,CheckPosition,Name,Description,AddTime,UpdateTime";
    private const string OnlineColumns = "ID,SessionID,MemberID,NickName,IsHidden,IsAnonymous,OnlineIcon,LocationText,LocationUrl,SignIP,SignTime,LastActivityTime,Os,Broswer";

    #region Constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    public PismireDataProvider()
    {
    }
    #endregion

    /// <summary>
    /// Initializes the provider.
    /// </summary>
    /// <param name="name">The friendly name of the provider.</param>
    /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
    public override void Initialize(string name, NameValueCollection config)
    {
      // The base initializer runs before the column map is built, so base-level configuration is
      // handled first and the map is filled last.
      base.Initialize(name, config);

      this.InitUserDbFieldName();
      this.InitMemberDbFieldName();
      this.InitGroupDbFieldName();
    }
    /// <summary>
    /// Builds a new map on every call and replaces any earlier one. Each column name here is the
    /// same text as the property it is stored in, so the user table must use these exact column
    /// names.
    /// </summary>
    private void InitUserDbFieldName()
    {
      m_UserDbFieldName = new Pismire.Components.User.DbFieldName();
      m_UserDbFieldName.ProviderUserKey = "ProviderUserKey";
      m_UserDbFieldName.UserName = "UserName";
      m_UserDbFieldName.LoweredUserName = "LoweredUserName";
      m_UserDbFieldName.Password = "Password";
      m_UserDbFieldName.PasswordFormat = "PasswordFormat";
      m_UserDbFieldName.Email = "Email";
      m_UserDbFieldName.LoweredEmail = "LoweredEmail";
      m_UserDbFieldName.PasswordQuestion = "PasswordQuestion";
      m_UserDbFieldName.PasswordAnswer = "PasswordAnswer";
      m_UserDbFieldName.Comment = "Comment";
      m_UserDbFieldName.Language = "Language";
      m_UserDbFieldName.IsSystem = "IsSystem";
      m_UserDbFieldName.IsApproved = "IsApproved";
      m_UserDbFieldName.IsLockedOut = "IsLockedOut";
      m_UserDbFieldName.IsAnswerLocked = "IsAnswerLocked";
      m_UserDbFieldName.FailedPasswordAttemptCount = "FailedPasswordAttemptCount";
      m_UserDbFieldName.FailedPasswordAnswerAttemptCount = "FailedPasswordAnswerAttemptCount";
      m_UserDbFieldName.LastLoginIP = "LastLoginIP";
      m_UserDbFieldName.CreationDate = "CreationDate";
      m_UserDbFieldName.LastLoginDate = "LastLoginDate";
      m_UserDbFieldName.LastActivityDate = "LastActivityDate";
      m_UserDbFieldName.LastPasswordChangedDate = "LastPasswordChangedDate";
      m_UserDbFieldName.LastLockoutDate = "LastLockoutDate";
      m_UserDbFieldName.LastAnswerLockDate = "LastAnswerLockDate";
    }
    /// <summary>
    /// The member map keeps its own names but for the three columns that rafMember names as the
    /// member Populate helper reads them.
    /// </summary>
    private void InitMemberDbFieldName()
    {
      m_MemberDbFieldName = new Pismire.Components.Member.DbFieldName();
      m_MemberDbFieldName.UserProviderName = "ProviderName";
      m_MemberDbFieldName.UserProviderKey = "ProviderUserKey";
      m_MemberDbFieldName.MyWork = "Work";
    }
    /// <summary>
    /// Every rafGroup column name is set here, as the group map also names it.
    /// </summary>
    private void InitGroupDbFieldName()
    {
      m_GroupDbFieldName = new Pismire.Components.Group.DbFieldName();
      m_GroupDbFieldName.Name = "Name";
      m_GroupDbFieldName.Description = "Description";
      m_GroupDbFieldName.OnlineShow = "OnlineShow";
      m_GroupDbFieldName.OnlineIcon = "OnlineIcon";
      m_GroupDbFieldName.UploadFileType = "UploadFileType";
      m_GroupDbFieldName.UploadMaxSize = "UploadMaxSize";
      m_GroupDbFieldName.UploadMaxNumOfDay = "UploadMaxNumOfDay";
      m_GroupDbFieldName.EditTimeOut = "EditTimeOut";
      m_GroupDbFieldName.EditShowTimeOut = "EditShowTimeOut";
      m_GroupDbFieldName.GroupOrder = "GroupOrder";
      m_GroupDbFieldName.IsSystem = "IsSystem";
    }


    #region 属性

	  #region 连接函数
    /// <summary>
    /// Returns a new, unopened SqlConnection built from ConnectionString on each call. The query
    /// methods below cast the manager's InnerConnection to SqlConnection, and that cast throws
    /// InvalidCastException whenever the inner connection is any other IDbConnection type.
    /// </summary>
    protected override IDbConnection CreateRealConnection()
    {
      return new SqlConnection(this.ConnectionString);
    }
    #endregion

    #region 属性
    /// <summary>
    /// Returns the map built in InitUserDbFieldName, not a copy, so a caller that changes its
    /// properties changes the names seen by every later caller.
    /// </summary>
    public override Pismire.Components.User.DbFieldName UserDbFieldNames
    {
      get { return m_UserDbFieldName; }
    }
    #endregion

    #region User Provider
    public override User GetUser(string providerName, object providerUserKey, bool updateLastActivityDate)
    {
      SqlCommand cmd = new SqlCommand(UserRead("ProviderUserKey", updateLastActivityDate));
      cmd.Parameters.Add("ProviderUserKey", SqlDbType.Int).Value = providerUserKey;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, delegate(IDataReader r) { return PopulateUserFromIDataReader(providerName, r); }); });
    }

    public override User GetUser(string providerName, string userName, bool updateLastActivityDate)
    {
      SqlCommand cmd = new SqlCommand(UserRead("LoweredUserName", updateLastActivityDate));
      cmd.Parameters.Add("LoweredUserName", SqlDbType.NVarChar, 50).Value = userName.ToLower();
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, delegate(IDataReader r) { return PopulateUserFromIDataReader(providerName, r); }); });
    }


    public override User GetUserByEmail(string providerName, string email, bool updateLastActivityDate)
    {
      SqlCommand cmd = new SqlCommand(UserRead("LoweredEmail", updateLastActivityDate));
      cmd.Parameters.Add("LoweredEmail", SqlDbType.NVarChar, 120).Value = email.ToLower();
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, delegate(IDataReader r) { return PopulateUserFromIDataReader(providerName, r); }); });
    }

    public override List<int> GetUserKeys(UserQuery query)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select ProviderUserKey from rafUser" + UserWhere(cmd, query) + " order by " + UserOrder(query);
      return GetIDs(cmd);
    }

    public override List<User> GetUsers(params int[] userKeys)
    {
      if (userKeys == null || userKeys.Length < 1) return null;
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select " + UserColumns + " from rafUser where " + InSql(cmd, "ProviderUserKey", userKeys);
      int recordCount;
      string providerName = Pismire.Passport.Users.Provider.Name;
      return GetList(cmd, delegate(IDataReader r) { return PopulateUserFromIDataReader(providerName, r); }, out recordCount);
    }

    public override List<User> GetUsers(UserQuery query, out int recordCount)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = PageSql(cmd, UserColumns, "rafUser", UserWhere(cmd, query), UserOrder(query), query);
      string providerName = Pismire.Passport.Users.Provider.Name;
      return GetList(cmd, delegate(IDataReader r) { return PopulateUserFromIDataReader(providerName, r); }, out recordCount);
    }


    public override User CreateUser(User user)
    {
      SqlCommand cmd = new SqlCommand();
      AddUserParameters(cmd, user);
      // The key is the new identity value, so the user is read back to carry it.
      cmd.CommandText = InsertSql("rafUser", cmd) + ";select " + UserColumns + " from rafUser where ProviderUserKey=SCOPE_IDENTITY()";
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, delegate(IDataReader r) { return PopulateUserFromIDataReader(user.ProviderName, r); }); });
    }

    public override User UpdateUser(User user, params string[] updateFields)
    {
      List<string> fields = new List<string>(updateFields ?? new string[0]);
      // The lowered copies, which the reads by name and e-mail use, follow their fields.
      if (fields.Contains("UserName")) fields.Add("LoweredUserName");
      if (fields.Contains("Email")) fields.Add("LoweredEmail");
      SqlCommand cmd = new SqlCommand();
      AddUserParameters(cmd, user);
      cmd.Parameters.Add("ProviderUserKey", SqlDbType.Int).Value = user.ProviderUserKey;
      Update(cmd, "rafUser", "ProviderUserKey", fields.ToArray());
      return user;
    }

    public override void DeleteUser(User user, bool deleteAllRelatedData)
    {
      SqlCommand cmd = new SqlCommand("delete from rafUser where ProviderUserKey=@ProviderUserKey");
      if (deleteAllRelatedData)
      {
        // The user's members and their roles go with it.
        cmd.CommandText += ";delete from rafRolesInMember where MemberID in (select ID from rafMember where ProviderName=@ProviderName and ProviderUserKey=@ProviderUserKey)"
          + ";delete from rafMember where ProviderName=@ProviderName and ProviderUserKey=@ProviderUserKey";
        cmd.Parameters.Add("ProviderName", SqlDbType.NVarChar, 50).Value = user.ProviderName;
      }
      cmd.Parameters.Add("ProviderUserKey", SqlDbType.Int).Value = user.ProviderUserKey;
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }
    #endregion


    #region Member Provider
    public override Pismire.Components.Member.DbFieldName MemberDbFieldNames
    {
      get { return m_MemberDbFieldName; }
    }

    public override Member GetMember(int memberID)
    {
      SqlCommand cmd = new SqlCommand("select " + MemberColumns + " from rafMember where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = memberID;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateMemberFromIDataReader); });
    }

    public override Member GetMember(string nickName)
    {
      SqlCommand cmd = new SqlCommand("select " + MemberColumns + " from rafMember where NickName=@NickName");
      cmd.Parameters.Add("NickName", SqlDbType.NVarChar, 50).Value = nickName;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateMemberFromIDataReader); });
    }

    public override Member GetMember(string providerName, object providerUserKey)
    {
      SqlCommand cmd = new SqlCommand("select " + MemberColumns + " from rafMember where ProviderName=@ProviderName AND ProviderUserKey=@ProviderUserKey");
      cmd.Parameters.Add("ProviderName", SqlDbType.NVarChar, 50).Value = providerName;
      cmd.Parameters.Add("ProviderUserKey", SqlDbType.Int).Value = providerUserKey;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateMemberFromIDataReader); });
    }

    public override List<int> GetMemberIDs(MemberQuery query)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select ID from rafMember" + MemberWhere(cmd, query) + " order by " + Order(query.SortBy.ToString(), query.Order, "ID");
      return GetIDs(cmd);
    }

    public override List<Member> GetMembers(params int[] MemberIDs)
    {
      if (MemberIDs == null || MemberIDs.Length < 1) return null;
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select " + MemberColumns + " from rafMember where " + InSql(cmd, "ID", MemberIDs);
      int recordCount;
      return GetList(cmd, PopulateMemberFromIDataReader, out recordCount);
    }

    public override List<Member> GetMembers(MemberQuery query, out int recordCount)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = PageSql(cmd, MemberColumns, "rafMember", MemberWhere(cmd, query), Order(query.SortBy.ToString(), query.Order, "ID"), query);
      return GetList(cmd, PopulateMemberFromIDataReader, out recordCount);
    }


    public override void AddCheckForLocal(string nickName)
    {
      SqlCommand cmd = new SqlCommand("select COUNT(*) from rafMember where NickName=@NickName");
      cmd.Parameters.Add("NickName", SqlDbType.NVarChar, 50).Value = nickName;
      if (Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); })) > 0)
      {
        throw new PismireException(ResourceManager.GetString("MemberNickNameIsReg"));
      }
    }

    public override Member CreateMember(Member member)
    {
      SetTimes(member);
      SqlCommand cmd = new SqlCommand();
      AddMemberParameters(cmd, member);
      cmd.CommandText = InsertSql("rafMember", cmd) + ";select SCOPE_IDENTITY()";
      member.ID = Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); }));
      return member;
    }

    public override Member UpdateMember(Member member, params string[] updateFields)
    {
      SqlCommand cmd = new SqlCommand();
      AddMemberParameters(cmd, member);
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = member.ID;
      Update(cmd, "rafMember", "ID", updateFields);
      return member;
    }

    public override void DeleteMember(Member member)
    {
      SqlCommand cmd = new SqlCommand("delete from rafRolesInMember where MemberID=@ID;delete from rafMember where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = member.ID;
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }


    public override bool PermissionCheck(Member member, PermissionCheckQuery query)
    {
      // Any role of the member that grants the operate grants it to the member.
      SqlCommand cmd = new SqlCommand("select rp.Permissions,p.CheckPosition from rafRolesInMember rm inner join rafRolesPermissions rp on rp.RolesID=rm.RolesID inner join rafPermission p on p.ApplicationName=rp.ApplicationName where rm.MemberID=@ID AND rp.ApplicationName=@ApplicationName AND p.Name=@PermissionName");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = member.ID;
      return PermissionCheck(cmd, query);
    }

    public override List<int> GetRolesIDsInMember(int memberID)
    {
      SqlCommand cmd = new SqlCommand("select RolesID from rafRolesInMember where MemberID=@MemberID");
      cmd.Parameters.Add("MemberID", SqlDbType.Int).Value = memberID;
      return GetIDs(cmd);
    }
    #endregion

    #region Group
    public override Pismire.Components.Group.DbFieldName GroupDbFieldNames
    {
      get { return m_GroupDbFieldName; }
    }

    public override Group GetGroup(int groupID)
    {
      SqlCommand cmd = new SqlCommand("select " + GroupColumns + " from rafGroup where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = groupID;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateGroupFromIDataReader); });
    }

    /// <summary>
    /// Returns the ID of every row in rafGroup, in whatever order the server sends them. An empty
    /// table gives an empty list, not null.
    /// </summary>
    public override List<int> GetGroupIDs(GroupQuery query)
    {
      List<int> rv = null;
      DbConnectionManager cm = this.GetConnection();
      // The manager is opened before InnerConnection is used, so the command below runs on an open
      // connection.
      cm.Open();

      SqlConnection cn = (SqlConnection)cm.InnerConnection;
      SqlCommand cmd = cn.CreateCommand();
      cmd.CommandText = "select ID from rafGroup";

      using (IDataReader reader = cmd.ExecuteReader())
      {
        rv = new List<int>();
        while (reader.Read())
        {
          // The cast requires the ID column to come back as a 32-bit int. Any other column type
          // raises InvalidCastException while reading.
          rv.Add((int)reader[0]);
        }

        reader.Close();
      }

      // The manager is closed only after the reader has been disposed, because the connection has
      // to stay open while rows are being read.
      cm.Close();
      return rv;
    }

    /// <summary>
    /// Loads groups with one query that matches any of the given IDs. A null or empty array returns
    /// null without opening a connection. Otherwise the result is a list, possibly empty, that
    /// holds one Group per matching row. Duplicate IDs do not add duplicate rows, because the OR
    /// conditions only widen the match.
    /// </summary>
    public override List<Group> GetGroups(params int[] GroupIDs)
    {
      List<Group> rv = null;
      Group tmpGroup = null;
      if (GroupIDs == null || GroupIDs.Length < 1) return null;

      DbConnectionManager cm = this.GetConnection();
      cm.Open();

      SqlConnection cn = (SqlConnection)cm.InnerConnection;
      SqlCommand cmd = cn.CreateCommand();
      // Every ID gets its own numbered parameter and its own OR term. For IDs {3, 7} the loop
      // produces "select ID,Name from rafGroup where ID=@ID0 OR ID=@ID1 OR ", with parameter ID0
      // set to 3 and parameter ID1 set to 7.
      cmd.CommandText = "select ID,Name from rafGroup where ";
      for (int i = 0; i < GroupIDs.Length; i++)
      {
        cmd.CommandText += "ID=@ID" + i + " OR ";
        cmd.Parameters.Add("ID" + i, SqlDbType.Int).Value = GroupIDs[i];
      }
      // Removes the trailing " OR " (four characters) left by the last loop pass. In the {3, 7}
      // example the query then ends in "ID=@ID1". The guard above ensures at least one term
      // exists, so a bare "where " is never cut.
      cmd.CommandText = cmd.CommandText.Substring(0, cmd.CommandText.Length -4);

      using (IDataReader reader = cmd.ExecuteReader())
      {
        rv = new List<Group>();
        while (reader.Read())
        {
          tmpGroup = new Group();
          tmpGroup.ID = (int)reader[0];
          // ToString on a database null gives an empty string, so a group with no name gets ""
          // rather than null.
          tmpGroup.Name = reader[1].ToString();
          rv.Add(tmpGroup);
        }

        reader.Close();
      }

      cm.Close();
      return rv;
    }

    public override List<Group> GetGroups(GroupQuery query, out int recordCount)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = PageSql(cmd, GroupColumns, "rafGroup", "", Order(query.SortBy.ToString(), query.Order, "ID"), query);
      return GetList(cmd, PopulateGroupFromIDataReader, out recordCount);
    }

    public override Group CreateGroup(Group group)
    {
      SetTimes(group);
      SqlCommand cmd = new SqlCommand();
      AddGroupParameters(cmd, group);
      cmd.CommandText = InsertSql("rafGroup", cmd) + ";select SCOPE_IDENTITY()";
      group.ID = Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); }));
      return group;
    }

    public override Group UpdateGroup(Group group, params string[] updateFields)
    {
      SqlCommand cmd = new SqlCommand();
      AddGroupParameters(cmd, group);
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = group.ID;
      Update(cmd, "rafGroup", "ID", updateFields);
      return group;
    }

    public override void DeleteGroup(Group group, Group memberMoveToGroup)
    {
      // The group's members move to the given group; with none they get 0, which reads as the
      // site's default group.
      SqlCommand cmd = new SqlCommand("update rafMember set GroupID=@MoveToGroupID where GroupID=@ID;delete from rafGroup where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = group.ID;
      cmd.Parameters.Add("MoveToGroupID", SqlDbType.Int).Value = memberMoveToGroup != null ? memberMoveToGroup.ID : 0;
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }
    #endregion
    #region 角色
    public override Pismire.Components.Role.DbFieldName RoleDbFieldNames
    {
      get { return m_RoleDbFieldName; }
    }

    public override Role GetRole(int roleID)
    {
      SqlCommand cmd = new SqlCommand("select " + RoleColumns + " from rafRole where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = roleID;
      return ReadRolesPermissions(Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateRolesFromIDataReader); }));
    }

    public override Role GetRole(string roleName)
    {
      SqlCommand cmd = new SqlCommand("select " + RoleColumns + " from rafRole where Name=@Name");
      cmd.Parameters.Add("Name", SqlDbType.NVarChar, 60).Value = roleName;
      return ReadRolesPermissions(Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateRolesFromIDataReader); }));
    }

    public override List<int> GetRoleIDs(RolesQuery query)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select ID from rafRole" + RoleWhere(cmd, query) + " order by " + Order(query.SortBy.ToString(), query.Order, "ID");
      return GetIDs(cmd);
    }

    public override List<Role> GetRoles(params int[] RoleIDs)
    {
      if (RoleIDs == null || RoleIDs.Length < 1) return null;
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select " + RoleColumns + " from rafRole where " + InSql(cmd, "ID", RoleIDs);
      int recordCount;
      List<Role> rv = GetList(cmd, PopulateRolesFromIDataReader, out recordCount);
      foreach (Role role in rv)
      {
        ReadRolesPermissions(role);
      }
      return rv;
    }

    public override List<Role> GetRoles(RolesQuery query, out int recordCount)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = PageSql(cmd, RoleColumns, "rafRole", RoleWhere(cmd, query), Order(query.SortBy.ToString(), query.Order, "ID"), query);
      List<Role> rv = GetList(cmd, PopulateRolesFromIDataReader, out recordCount);
      foreach (Role role in rv)
      {
        ReadRolesPermissions(role);
      }
      return rv;
    }

    public override Role CreateRole(Role role)
    {
      SetTimes(role);
      SqlCommand cmd = new SqlCommand();
      AddRoleParameters(cmd, role);
      cmd.CommandText = InsertSql("rafRole", cmd) + ";select SCOPE_IDENTITY()";
      role.ID = Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); }));
      WriteRolesPermissions(role);
      return role;
    }

    public override Role UpdateRole(Role role, params string[] updateFields)
    {
      SqlCommand cmd = new SqlCommand();
      AddRoleParameters(cmd, role);
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = role.ID;
      Update(cmd, "rafRole", "ID", updateFields);
      if (IsNamed(updateFields, m_RoleDbFieldName.Permissions))
      {
        WriteRolesPermissions(role);
      }
      return role;
    }

    public override void DeleteRole(Role role)
    {
      SqlCommand cmd = new SqlCommand("delete from rafRolesPermissions where RolesID=@ID;delete from rafRolesInMember where RolesID=@ID;delete from rafRole where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = role.ID;
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }

    public override bool PermissionCheck(Role role, PermissionCheckQuery query)
    {
      SqlCommand cmd = new SqlCommand("select rp.Permissions,p.CheckPosition from rafRolesPermissions rp inner join rafPermission p on p.ApplicationName=rp.ApplicationName where rp.RolesID=@ID AND rp.ApplicationName=@ApplicationName AND p.Name=@PermissionName");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = role.ID;
      return PermissionCheck(cmd, query);
    }
    #endregion

    #region 权限

    public override Pismire.Components.Permission.DbFieldName PermissionDbFieldNames
    {
      get { return m_PermissionDbFieldName; }
    }

    /// <summary>
    /// Looks up a single permission by its primary key. The open reader goes to
    /// PopulatePermissionFromIDataReader while it is still positioned before the first row, so that
    /// helper decides how many rows to read and what to return when none match.
    /// </summary>
    public override Permission GetPermission(int PermissionID)
    {
      Permission retI = null;
      DbConnectionManager cm = this.GetConnection();
      cm.Open();
      SqlConnection cn = (SqlConnection)cm.InnerConnection;
      SqlCommand cmd = cn.CreateCommand();
      // The column order here is the order the populate helper receives. Changing this SELECT list
      // means checking that helper as well.
      cmd.CommandText = "select ID,ParentID,ApplicationName,CheckPosition,Name,Description,AddTime,UpdateTime from rafPermission where ID=@PermissionID";
      cmd.Parameters.Add("PermissionID", SqlDbType.Int).Value = PermissionID;
      using (IDataReader reader = cmd.ExecuteReader())
      {
        retI = PismireDataProvider.PopulatePermissionFromIDataReader(reader);
        reader.Close();
      }
      cm.Close();
      return retI;
    }

    /// <summary>
    /// Looks up a permission by the pair of application name and permission name. Both values must
    /// match for a row to be returned. Reading and building the result work the same way as in the
    /// lookup by ID.
    /// </summary>
    public override Permission GetPermission(string ApplicationName, string PermissionName)
    {
      Permission retI = null;
      DbConnectionManager cm = this.GetConnection();
      cm.Open();
      SqlConnection cn = (SqlConnection)cm.InnerConnection;
      SqlCommand cmd = cn.CreateCommand();
      cmd.CommandText = "select ID,ParentID,ApplicationName,CheckPosition,Name,Description,AddTime,UpdateTime from rafPermission where ApplicationName=@ApplicationName AND Name=@PermissionName";
      // Both parameters are declared as NVarChar with size 120, so a longer string is cut to 120
      // characters before the comparison is made.
      cmd.Parameters.Add("ApplicationName", SqlDbType.NVarChar, 120).Value = ApplicationName;
      cmd.Parameters.Add("PermissionName", SqlDbType.NVarChar, 120).Value = PermissionName;
      using (IDataReader reader = cmd.ExecuteReader())
      {
        retI = PismireDataProvider.PopulatePermissionFromIDataReader(reader);
        reader.Close();
      }
      cm.Close();
      return retI;
    }

    public override List<int> GetPermissionIDs(PermissionQuery query)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select ID from rafPermission" + PermissionWhere(cmd, query) + " order by " + Order(query.SortBy.ToString(), query.Order, "ID");
      return GetIDs(cmd);
    }

    public override List<Pismire.Components.Permission> GetPermissions(params int[] PermissionIDs)
    {
      if (PermissionIDs == null || PermissionIDs.Length < 1) return null;
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select " + PermissionColumns + " from rafPermission where " + InSql(cmd, "ID", PermissionIDs);
      int recordCount;
      return GetList(cmd, PopulatePermissionFromIDataReader, out recordCount);
    }

    public override List<Permission> GetPermissions(PermissionQuery query, out int recordCount)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = PageSql(cmd, PermissionColumns, "rafPermission", PermissionWhere(cmd, query), Order(query.SortBy.ToString(), query.Order, "ID"), query);
      return GetList(cmd, PopulatePermissionFromIDataReader, out recordCount);
    }

    /// <summary>
    /// Lists the operations that belong to one permission, taken from rafPermissionOperate rows
    /// whose PermissionID matches. The empty list created first is replaced by whatever
    /// PopulatePermissionOperatesFromIDataReader returns. The result is therefore that helper's
    /// value, even when no rows match.
    /// </summary>
    public override List<PermissionOperate> GetPermissionOperates(int PermissionID)
    {
      List<PermissionOperate> retI = new List<PermissionOperate>();
      DbConnectionManager cm = this.GetConnection();
      cm.Open();
      SqlConnection cn = (SqlConnection)cm.InnerConnection;
      SqlCommand cmd = cn.CreateCommand();
      // The selected columns, including CheckBit, arrive at the populate helper in this order. The
      // helper reads them by this layout, so the two must change together.
      cmd.CommandText = "select ID,PermissionID,CheckBit,Name,Description,AddTime,UpdateTime from rafPermissionOperate where PermissionID=@PermissionID";
      cmd.Parameters.Add("PermissionID", SqlDbType.Int).Value = PermissionID;
      using (IDataReader reader = cmd.ExecuteReader())
      {
        retI = PismireDataProvider.PopulatePermissionOperatesFromIDataReader(reader);
        reader.Close();
      }
      // As in the other reads, the manager is closed after the reader's using block ends. No
      // connection is held once the method returns normally.
      cm.Close();
      return retI;
    }

    public override Permission CreatePermission(Permission permission)
    {
      SetTimes(permission);
      SqlCommand cmd = new SqlCommand();
      AddPermissionParameters(cmd, permission);
      cmd.CommandText = InsertSql("rafPermission", cmd) + ";select SCOPE_IDENTITY()";
      permission.ID = Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); }));
      WritePermissionOperates(permission);
      return permission;
    }

    public override Permission UpdatePermission(Permission permission, params string[] updateFields)
    {
      SqlCommand cmd = new SqlCommand();
      AddPermissionParameters(cmd, permission);
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = permission.ID;
      Update(cmd, "rafPermission", "ID", updateFields);
      if (IsNamed(updateFields, m_PermissionDbFieldName.Operates))
      {
        WritePermissionOperates(permission);
      }
      return permission;
    }

    public override void DeletePermission(Permission permission, bool deleteChildPermissions)
    {
      SqlCommand cmd = new SqlCommand("select ID from rafPermission where ParentID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = permission.ID;
      if (deleteChildPermissions)
      {
        // The child permissions go first, each with its own children.
        foreach (int childID in GetIDs(cmd))
        {
          DeletePermission(GetPermission(childID), true);
        }
      }
      cmd.CommandText = "delete from rafPermissionOperate where PermissionID=@ID;delete from rafPermission where ID=@ID";
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }
    #endregion

    #region 互动
    public override Online GetOnline(int onlineID)
    {
      SqlCommand cmd = new SqlCommand("select " + OnlineColumns + " from rafOnline where ID=@ID");
      cmd.Parameters.Add("ID", SqlDbType.Int).Value = onlineID;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateOnlineFromIDataReader); });
    }

    public override Online GetOnline(string sessionID)
    {
      SqlCommand cmd = new SqlCommand("select " + OnlineColumns + " from rafOnline where SessionID=@SessionID");
      cmd.Parameters.Add("SessionID", SqlDbType.NVarChar, 255).Value = sessionID;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateOnlineFromIDataReader); });
    }

    public override int OnlineRecordCount(OnileQuery query)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "select COUNT(*) from rafOnline" + OnlineWhere(cmd, query);
      return Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); }));
    }

    public override List<Online> GetOnlines(OnileQuery query, out int recordCount)
    {
      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = PageSql(cmd, OnlineColumns, "rafOnline", OnlineWhere(cmd, query), Order(query.SortBy.ToString(), query.Order, "ID"), query);
      return GetList(cmd, PopulateOnlineFromIDataReader, out recordCount);
    }

    public override Online SetOnline(Online online)
    {
      SqlCommand cmd = new SqlCommand();
      AddOnlineParameters(cmd, online);
      int rows = 0;
      if (online.ID > 0)
      {
        cmd.Parameters.Add("ID", SqlDbType.Int).Value = online.ID;
        rows = Update(cmd, "rafOnline", "ID", null);
      }
      if (rows == 0)
      {
        // A new row replaces any earlier row of the same session.
        cmd.CommandText = "delete from rafOnline where SessionID=@SessionID;" + InsertSql("rafOnline", cmd) + ";select SCOPE_IDENTITY()";
        online.ChangeID(Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); })));
      }
      return online;
    }

    public override void OnlineClear(int timeout)
    {
      SqlCommand cmd = new SqlCommand("delete from rafOnline where LastActivityTime<@ClearTime");
      cmd.Parameters.Add("ClearTime", SqlDbType.DateTime).Value = DateTime.Now.AddMinutes(-timeout);
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }

    public override Online GetOnlineByMemberID(int memberID)
    {
      SqlCommand cmd = new SqlCommand("select " + OnlineColumns + " from rafOnline where MemberID=@MemberID");
      cmd.Parameters.Add("MemberID", SqlDbType.Int).Value = memberID;
      return Execute(cmd, delegate(SqlCommand c) { return ReadOne(c, PopulateOnlineFromIDataReader); });
    }

    public override Pismire.Components.Online.DbFieldName OnlineDbFieldNames
    {
      get { return m_OnlineDbFieldName; }
    }
    #endregion
    #region 数据库
    /// <summary>
    /// Creates every table of the provider, in the database dbName when it is given and differs
    /// from the connection's own.
    /// </summary>
    public override void CreateDataBase(string dbName)
    {
      SqlCommand cmd = new SqlCommand(
        "create table rafUser (ProviderUserKey int IDENTITY(1,1) PRIMARY KEY,UserName nvarchar(50),LoweredUserName nvarchar(50),Password nvarchar(128),PasswordFormat nvarchar(50),Email nvarchar(120),LoweredEmail nvarchar(120),PasswordQuestion nvarchar(60),PasswordAnswer nvarchar(128),Comment nvarchar(255),Language nvarchar(20),IsSystem bit,IsApproved bit,IsLockedOut bit,IsAnswerLocked bit,FailedPasswordAttemptCount int,FailedPasswordAnswerAttemptCount int,LastLoginIP nvarchar(40),CreationDate datetime,LastLoginDate datetime,LastActivityDate datetime,LastPasswordChangedDate datetime,LastLockoutDate datetime,LastAnswerLockDate datetime);"
        + "create table rafMember (ID int IDENTITY(1,1) PRIMARY KEY,ProviderName nvarchar(50),ProviderUserKey int,NickName nvarchar(50),GroupID int,UploadSize int,UploadOnToday smallint,Sex int,Wedlock int,Work nvarchar(60),Address nvarchar(255),RealName nvarchar(20),Phone nvarchar(30),Mobile nvarchar(30),MSN nvarchar(120),QQ nvarchar(20),Face nvarchar(255),Photo nvarchar(255),Signature nvarchar(2000),MyLike nvarchar(2000),Intro nvarchar(4000),Birthday datetime,Score int,AddTime datetime,UpdateTime datetime);"
        + "create table rafGroup (ID int IDENTITY(1,1) PRIMARY KEY,Name nvarchar(60),Description nvarchar(255),OnlineShow bit,OnlineIcon nvarchar(255),UploadFileType nvarchar(255),UploadMaxSize int,UploadMaxNumOfDay int,EditTimeOut int,EditShowTimeOut smallint,GroupOrder int,IsSystem bit,AddTime datetime,UpdateTime datetime);"
        + "create table rafRole (ID int IDENTITY(1,1) PRIMARY KEY,ParentID int,Name nvarchar(60),DisplayName nvarchar(120),AddTime datetime,UpdateTime datetime);"
        + "create table rafRolesPermissions (ID int IDENTITY(1,1) PRIMARY KEY,RolesID int,ApplicationName nvarchar(120),Permissions varbinary(max));"
        + "create table rafRolesInMember (ID int IDENTITY(1,1) PRIMARY KEY,MemberID int,RolesID int);"
        + "create table rafPermission (ID int IDENTITY(1,1) PRIMARY KEY,ParentID int,ApplicationName nvarchar(120),CheckPosition int,Name nvarchar(120),Description nvarchar(255),AddTime datetime,UpdateTime datetime);"
        + "create table rafPermissionOperate (ID int IDENTITY(1,1) PRIMARY KEY,PermissionID int,CheckBit int,Name nvarchar(60),Description nvarchar(255),AddTime datetime,UpdateTime datetime);"
        + "create table rafOnline (ID int IDENTITY(1,1) PRIMARY KEY,SessionID nvarchar(255),MemberID int,NickName nvarchar(120),IsHidden bit,IsAnonymous bit,OnlineIcon nvarchar(255),LocationText nvarchar(255),LocationUrl nvarchar(255),SignIP nvarchar(40),SignTime datetime,LastActivityTime datetime,Os nvarchar(255),Broswer nvarchar(255))");
      Execute(cmd, delegate(SqlCommand c)
      {
        if (!string.IsNullOrEmpty(dbName) && dbName != c.Connection.Database)
        {
          c.Connection.ChangeDatabase(dbName);
        }
        return c.ExecuteNonQuery();
      });
    }
    #endregion

    #region 执行
    /// <summary>
    /// Runs the command on an open connection.
    /// </summary>
    private delegate T CommandHandler<T>(SqlCommand cmd);

    /// <summary>
    /// A Populate helper: reads the reader's next row into an item, or returns null without one.
    /// </summary>
    private delegate T PopulateHandler<T>(IDataReader reader);

    /// <summary>
    /// Runs the command on the manager's connection, which is opened for the call and closed
    /// again also when the command throws.
    /// </summary>
    private T Execute<T>(SqlCommand cmd, CommandHandler<T> run)
    {
      DbConnectionManager cm = this.GetConnection();
      cm.Open();
      try
      {
        cmd.Connection = (SqlConnection)cm.InnerConnection;
        return run(cmd);
      }
      finally
      {
        cm.Close();
      }
    }

    /// <summary>
    /// Hands the reader to a Populate helper, which reads the first row or returns null.
    /// </summary>
    private static T ReadOne<T>(SqlCommand cmd, PopulateHandler<T> populate)
    {
      using (IDataReader reader = cmd.ExecuteReader())
      {
        return populate(reader);
      }
    }

    /// <summary>
    /// Reads every row of the first result set with a Populate helper. A second result set, the
    /// record count of a paged query, goes to recordCount, which is -1 without it.
    /// </summary>
    private List<T> GetList<T>(SqlCommand cmd, PopulateHandler<T> populate, out int recordCount) where T : class
    {
      List<T> rv = new List<T>();
      int count = -1;
      Execute(cmd, delegate(SqlCommand c)
      {
        using (IDataReader reader = c.ExecuteReader())
        {
          T item;
          while ((item = populate(reader)) != null)
          {
            rv.Add(item);
          }
          if (reader.NextResult() && reader.Read())
          {
            count = Convert.ToInt32(reader[0]);
          }
        }
        return rv;
      });
      recordCount = count;
      return rv;
    }

    /// <summary>
    /// Reads the first column of every row as an ID.
    /// </summary>
    private List<int> GetIDs(SqlCommand cmd)
    {
      return Execute(cmd, delegate(SqlCommand c)
      {
        List<int> rv = new List<int>();
        using (IDataReader reader = c.ExecuteReader())
        {
          while (reader.Read())
          {
            rv.Add(Convert.ToInt32(reader[0]));
          }
        }
        return rv;
      });
    }

    /// <summary>
    /// Updates the row whose key column matches the key parameter with the command's other
    /// parameters: the named fields only, or every column when no field is named. Names that are
    /// no column of the table are passed over. Returns the number of rows changed.
    /// </summary>
    private int Update(SqlCommand cmd, string table, string key, string[] updateFields)
    {
      string set = "";
      foreach (SqlParameter p in cmd.Parameters)
      {
        if (p.ParameterName != key && IsNamed(updateFields, p.ParameterName))
        {
          set += "," + p.ParameterName + "=@" + p.ParameterName;
        }
      }
      if (set.Length == 0) return 0;
      cmd.CommandText = "update " + table + " set " + set.Substring(1) + " where " + key + "=@" + key;
      return Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }

    private static bool IsNamed(string[] updateFields, string name)
    {
      return updateFields == null || updateFields.Length == 0 || Array.IndexOf(updateFields, name) >= 0;
    }

    /// <summary>
    /// "insert into table (A,B,...) values (@A,@B,...)" over the command's parameters but ID.
    /// </summary>
    private static string InsertSql(string table, SqlCommand cmd)
    {
      string names = "";
      foreach (SqlParameter p in cmd.Parameters)
      {
        if (p.ParameterName != "ID") names += "," + p.ParameterName;
      }
      names = names.Substring(1);
      return "insert into " + table + " (" + names + ") values (@" + names.Replace(",", ",@") + ")";
    }

    /// <summary>
    /// The rows FirstResult+1 to FirstResult+MaxResults of the query in its order, followed, when
    /// the query asks for it, by the count of all its rows.
    /// </summary>
    private static string PageSql(SqlCommand cmd, string columns, string table, string where, string orderBy, QueryBase query)
    {
      cmd.Parameters.Add("FirstResult", SqlDbType.Int).Value = query.FirstResult;
      cmd.Parameters.Add("MaxResults", SqlDbType.Int).Value = query.MaxResults;
      string sql = "select * from (select ROW_NUMBER() OVER (ORDER BY " + orderBy + ") as RowNum," + columns + " from " + table + where
        + ") as t where RowNum>@FirstResult AND RowNum-@FirstResult<=@MaxResults order by RowNum";
      if (query.ReadRecordCount)
      {
        sql += ";select COUNT(*) from " + table + where;
      }
      return sql;
    }

    /// <summary>
    /// The sort column in the query's direction, then the key, so that pages do not overlap.
    /// </summary>
    private static string Order(string column, Pismire.Components.SortOrder order, string key)
    {
      string direction = order == Pismire.Components.SortOrder.Descending ? " DESC" : " ASC";
      return column + direction + "," + key + direction;
    }

    /// <summary>
    /// "column in (@ID0,@ID1,...)" with one parameter for each ID.
    /// </summary>
    private static string InSql(SqlCommand cmd, string column, int[] ids)
    {
      string sql = "";
      for (int i = 0; i < ids.Length; i++)
      {
        sql += ",@ID" + i;
        cmd.Parameters.Add("ID" + i, SqlDbType.Int).Value = ids[i];
      }
      return column + " in (" + sql.Substring(1) + ")";
    }

    /// <summary>
    /// A new row that carries no add or update time gets the current time.
    /// </summary>
    private static void SetTimes(dbComponentBase item)
    {
      if (item.AddTime < SqlDateTime.MinValue.Value) item.AddTime = DateTime.Now;
      if (item.UpdateTime < SqlDateTime.MinValue.Value) item.UpdateTime = item.AddTime;
    }

    /// <summary>
    /// Adds a parameter. A null text goes as "", since the Populate helpers cast text columns to
    /// string; other nulls and dates before SQL Server's first date go as NULL.
    /// </summary>
    private static void AddParameter(SqlCommand cmd, string name, SqlDbType type, object value)
    {
      if (value == null) value = type == SqlDbType.NVarChar ? (object)string.Empty : DBNull.Value;
      if (value is DateTime && (DateTime)value < SqlDateTime.MinValue.Value) value = DBNull.Value;
      cmd.Parameters.Add(name, type).Value = value;
    }
    #endregion

    #region 参数
    private static void AddUserParameters(SqlCommand cmd, User user)
    {
      AddParameter(cmd, "UserName", SqlDbType.NVarChar, user.UserName);
      AddParameter(cmd, "LoweredUserName", SqlDbType.NVarChar, user.UserName == null ? null : user.UserName.ToLower());
      AddParameter(cmd, "Password", SqlDbType.NVarChar, user.Password);
      AddParameter(cmd, "PasswordFormat", SqlDbType.NVarChar, user.PasswordFormat);
      AddParameter(cmd, "Email", SqlDbType.NVarChar, user.Email);
      AddParameter(cmd, "LoweredEmail", SqlDbType.NVarChar, user.Email == null ? null : user.Email.ToLower());
      AddParameter(cmd, "PasswordQuestion", SqlDbType.NVarChar, user.PasswordQuestion);
      AddParameter(cmd, "PasswordAnswer", SqlDbType.NVarChar, user.PasswordAnswer);
      AddParameter(cmd, "Comment", SqlDbType.NVarChar, user.Comment);
      AddParameter(cmd, "Language", SqlDbType.NVarChar, user.Language);
      AddParameter(cmd, "IsSystem", SqlDbType.Bit, user.IsSystem);
      AddParameter(cmd, "IsApproved", SqlDbType.Bit, user.IsApproved);
      AddParameter(cmd, "IsLockedOut", SqlDbType.Bit, user.IsLockedOut);
      AddParameter(cmd, "IsAnswerLocked", SqlDbType.Bit, user.IsAnswerLocked);
      AddParameter(cmd, "FailedPasswordAttemptCount", SqlDbType.Int, user.FailedPasswordAttemptCount);
      AddParameter(cmd, "FailedPasswordAnswerAttemptCount", SqlDbType.Int, user.FailedPasswordAnswerAttemptCount);
      AddParameter(cmd, "LastLoginIP", SqlDbType.NVarChar, user.LastLoginIP);
      AddParameter(cmd, "CreationDate", SqlDbType.DateTime, user.CreationDate);
      AddParameter(cmd, "LastLoginDate", SqlDbType.DateTime, user.LastLoginDate);
      AddParameter(cmd, "LastActivityDate", SqlDbType.DateTime, user.LastActivityDate);
      AddParameter(cmd, "LastPasswordChangedDate", SqlDbType.DateTime, user.LastPasswordChangedDate);
      AddParameter(cmd, "LastLockoutDate", SqlDbType.DateTime, user.LastLockoutDate);
      AddParameter(cmd, "LastAnswerLockDate", SqlDbType.DateTime, user.LastAnswerLockDate);
    }

    private static void AddMemberParameters(SqlCommand cmd, Member member)
    {
      AddParameter(cmd, "ProviderName", SqlDbType.NVarChar, member.UserProviderName);
      AddParameter(cmd, "ProviderUserKey", SqlDbType.Int, member.UserProviderKey);
      AddParameter(cmd, "NickName", SqlDbType.NVarChar, member.NickName);
      AddParameter(cmd, "GroupID", SqlDbType.Int, member.GroupID);
      AddParameter(cmd, "UploadSize", SqlDbType.Int, member.UploadSize);
      AddParameter(cmd, "UploadOnToday", SqlDbType.SmallInt, member.UploadOnToday);
      AddParameter(cmd, "Sex", SqlDbType.Int, (int)member.Sex);
      AddParameter(cmd, "Wedlock", SqlDbType.Int, (int)member.Wedlock);
      AddParameter(cmd, "Work", SqlDbType.NVarChar, member.Work);
      AddParameter(cmd, "Address", SqlDbType.NVarChar, member.Address);
      AddParameter(cmd, "RealName", SqlDbType.NVarChar, member.RealName);
      AddParameter(cmd, "Phone", SqlDbType.NVarChar, member.Phone);
      AddParameter(cmd, "Mobile", SqlDbType.NVarChar, member.Mobile);
      AddParameter(cmd, "MSN", SqlDbType.NVarChar, member.MSN);
      AddParameter(cmd, "QQ", SqlDbType.NVarChar, member.QQ);
      AddParameter(cmd, "Face", SqlDbType.NVarChar, member.Face);
      AddParameter(cmd, "Photo", SqlDbType.NVarChar, member.Photo);
      AddParameter(cmd, "Signature", SqlDbType.NVarChar, member.Signature);
      AddParameter(cmd, "MyLike", SqlDbType.NVarChar, member.Like);
      AddParameter(cmd, "Intro", SqlDbType.NVarChar, member.Intro);
      AddParameter(cmd, "Birthday", SqlDbType.DateTime, member.Birthday);
      AddParameter(cmd, "Score", SqlDbType.Int, member.Score);
      AddParameter(cmd, "AddTime", SqlDbType.DateTime, member.AddTime);
      AddParameter(cmd, "UpdateTime", SqlDbType.DateTime, member.UpdateTime);
    }

    private static void AddGroupParameters(SqlCommand cmd, Group group)
    {
      AddParameter(cmd, "Name", SqlDbType.NVarChar, group.Name);
      AddParameter(cmd, "Description", SqlDbType.NVarChar, group.Description);
      AddParameter(cmd, "OnlineShow", SqlDbType.Bit, group.OnlineShow);
      AddParameter(cmd, "OnlineIcon", SqlDbType.NVarChar, group.OnlineIcon);
      AddParameter(cmd, "UploadFileType", SqlDbType.NVarChar, group.UploadFileType);
      AddParameter(cmd, "UploadMaxSize", SqlDbType.Int, group.UploadMaxSize);
      AddParameter(cmd, "UploadMaxNumOfDay", SqlDbType.Int, group.UploadMaxNumOfDay);
      AddParameter(cmd, "EditTimeOut", SqlDbType.Int, group.EditTimeOut);
      AddParameter(cmd, "EditShowTimeOut", SqlDbType.SmallInt, group.EditShowTimeOut);
      AddParameter(cmd, "GroupOrder", SqlDbType.Int, group.GroupOrder);
      AddParameter(cmd, "IsSystem", SqlDbType.Bit, group.IsSystem);
      AddParameter(cmd, "AddTime", SqlDbType.DateTime, group.AddTime);
      AddParameter(cmd, "UpdateTime", SqlDbType.DateTime, group.UpdateTime);
    }

    private static void AddRoleParameters(SqlCommand cmd, Role role)
    {
      AddParameter(cmd, "ParentID", SqlDbType.Int, role.ParentID);
      AddParameter(cmd, "Name", SqlDbType.NVarChar, role.Name);
      AddParameter(cmd, "DisplayName", SqlDbType.NVarChar, role.DisplayName);
      AddParameter(cmd, "AddTime", SqlDbType.DateTime, role.AddTime);
      AddParameter(cmd, "UpdateTime", SqlDbType.DateTime, role.UpdateTime);
    }

    private static void AddPermissionParameters(SqlCommand cmd, Permission permission)
    {
      AddParameter(cmd, "ParentID", SqlDbType.Int, permission.ParentID);
      AddParameter(cmd, "ApplicationName", SqlDbType.NVarChar, permission.ApplicationName);
      AddParameter(cmd, "CheckPosition", SqlDbType.Int, permission.CheckPosition);
      AddParameter(cmd, "Name", SqlDbType.NVarChar, permission.Name);
      AddParameter(cmd, "Description", SqlDbType.NVarChar, permission.Description);
      AddParameter(cmd, "AddTime", SqlDbType.DateTime, permission.AddTime);
      AddParameter(cmd, "UpdateTime", SqlDbType.DateTime, permission.UpdateTime);
    }

    private static void AddOperateParameters(SqlCommand cmd, PermissionOperate operate)
    {
      AddParameter(cmd, "PermissionID", SqlDbType.Int, operate.PermissionID);
      AddParameter(cmd, "CheckBit", SqlDbType.Int, operate.CheckBit);
      AddParameter(cmd, "Name", SqlDbType.NVarChar, operate.Name);
      AddParameter(cmd, "Description", SqlDbType.NVarChar, operate.Description);
      AddParameter(cmd, "AddTime", SqlDbType.DateTime, operate.AddTime);
      AddParameter(cmd, "UpdateTime", SqlDbType.DateTime, operate.UpdateTime);
    }

    private static void AddOnlineParameters(SqlCommand cmd, Online online)
    {
      AddParameter(cmd, "SessionID", SqlDbType.NVarChar, online.SessionID);
      AddParameter(cmd, "MemberID", SqlDbType.Int, online.MemberID);
      AddParameter(cmd, "NickName", SqlDbType.NVarChar, online.NickName);
      AddParameter(cmd, "IsHidden", SqlDbType.Bit, online.IsHidden);
      AddParameter(cmd, "IsAnonymous", SqlDbType.Bit, online.IsAnonymous);
      AddParameter(cmd, "OnlineIcon", SqlDbType.NVarChar, online.OnlineIcon);
      AddParameter(cmd, "LocationText", SqlDbType.NVarChar, online.LocationText);
      AddParameter(cmd, "LocationUrl", SqlDbType.NVarChar, online.LocationUrl);
      AddParameter(cmd, "SignIP", SqlDbType.NVarChar, online.SignIP);
      AddParameter(cmd, "SignTime", SqlDbType.DateTime, online.SignTime);
      AddParameter(cmd, "LastActivityTime", SqlDbType.DateTime, online.LastActivityTime);
      AddParameter(cmd, "Os", SqlDbType.NVarChar, online.Os);
      AddParameter(cmd, "Broswer", SqlDbType.NVarChar, online.Broswer);
    }
    #endregion

    #region 查询条件
    private static string Where(List<string> conditions)
    {
      return conditions.Count > 0 ? " where " + string.Join(" AND ", conditions.ToArray()) : "";
    }

    /// <summary>
    /// Adds the condition "column op @column+suffix" and its parameter.
    /// </summary>
    private static void AddCondition(SqlCommand cmd, List<string> conditions, string column, string op, SqlDbType type, object value, string suffix)
    {
      conditions.Add(column + op + "@" + column + suffix);
      AddParameter(cmd, column + suffix, type, value);
    }

    private static void AddText(SqlCommand cmd, List<string> conditions, string column, string value, bool isLike)
    {
      AddCondition(cmd, conditions, column, isLike ? " like " : "=", SqlDbType.NVarChar, isLike ? "%" + value + "%" : value, "");
    }

    private static void AddRange(SqlCommand cmd, List<string> conditions, string column, DateTime start, DateTime end)
    {
      AddCondition(cmd, conditions, column, ">=", SqlDbType.DateTime, start, "Start");
      AddCondition(cmd, conditions, column, "<=", SqlDbType.DateTime, end, "End");
    }

    /// <summary>
    /// Reads the user whose column matches @column, after setting its last activity date to now
    /// when asked.
    /// </summary>
    private static string UserRead(string column, bool updateLastActivityDate)
    {
      string sql = "select " + UserColumns + " from rafUser where " + column + "=@" + column;
      return updateLastActivityDate ? "update rafUser set LastActivityDate=GETDATE() where " + column + "=@" + column + ";" + sql : sql;
    }

    private static string UserWhere(SqlCommand cmd, UserQuery query)
    {
      List<string> w = new List<string>();
      if (query.HasProviderUserKey) AddCondition(cmd, w, "ProviderUserKey", "=", SqlDbType.Int, query.ProviderUserKey, "");
      if (query.HasUserName) AddText(cmd, w, "LoweredUserName", query.UserName.ToLower(), query.UserNameIsLike);
      if (query.HasEmail) AddText(cmd, w, "LoweredEmail", query.Email.ToLower(), query.EmailIsLike);
      if (query.HasComment) AddText(cmd, w, "Comment", query.Comment, query.CommentIsLike);
      if (query.HasIsApproved) AddCondition(cmd, w, "IsApproved", "=", SqlDbType.Bit, query.IsApproved == QueryBoolComparison.True, "");
      if (query.HasIsLockedOut) AddCondition(cmd, w, "IsLockedOut", "=", SqlDbType.Bit, query.IsLockedOut == QueryBoolComparison.True, "");
      if (query.HasCreationDate) AddRange(cmd, w, "CreationDate", query.CreationDateStart, query.CreationDateEnd);
      if (query.HasLastActivityDate) AddRange(cmd, w, "LastActivityDate", query.LastActivityDateStart, query.LastActivityDateEnd);
      if (query.HasLastLockoutDate) AddRange(cmd, w, "LastLockoutDate", query.LastLockoutDateStart, query.LastLockoutDateEnd);
      if (query.HasLastLoginDate) AddRange(cmd, w, "LastLoginDate", query.LastLoginDateStart, query.LastLoginDateEnd);
      if (query.HasLastPasswordChangedDate) AddRange(cmd, w, "LastPasswordChangedDate", query.LastPasswordChangedDateStart, query.LastPasswordChangedDateEnd);
      return Where(w);
    }

    private static string UserOrder(UserQuery query)
    {
      string column = "CreationDate";
      switch (query.SortBy)
      {
        case SortUsersBy.LastActiveDate: column = "LastActivityDate"; break;
        case SortUsersBy.Username: column = "UserName"; break;
        case SortUsersBy.Email: column = "Email"; break;
      }
      return Order(column, query.Order, "ProviderUserKey");
    }

    private static string MemberWhere(SqlCommand cmd, MemberQuery query)
    {
      List<string> w = new List<string>();
      if (query.HasNickName) AddText(cmd, w, "NickName", query.NickName, query.NickNameIsLike);
      if (query.HasGroupID) AddCondition(cmd, w, "GroupID", "=", SqlDbType.Int, query.GroupID, "");
      if (query.HasSex) AddCondition(cmd, w, "Sex", "=", SqlDbType.Int, (int)query.Sex, "");
      if (query.HasWedlock) AddCondition(cmd, w, "Wedlock", "=", SqlDbType.Int, (int)query.Wedlock, "");
      if (query.HasAddDate) AddRange(cmd, w, "AddTime", query.AddDateStart, query.AddDateEnd);
      return Where(w);
    }

    private static string RoleWhere(SqlCommand cmd, RolesQuery query)
    {
      List<string> w = new List<string>();
      if (query.HasParentID) AddCondition(cmd, w, "ParentID", "=", SqlDbType.Int, query.ParentID, "");
      return Where(w);
    }

    private static string PermissionWhere(SqlCommand cmd, PermissionQuery query)
    {
      List<string> w = new List<string>();
      if (query.HasParentID) AddCondition(cmd, w, "ParentID", "=", SqlDbType.Int, query.ParentID, "");
      if (query.HasApplicationName) AddCondition(cmd, w, "ApplicationName", "=", SqlDbType.NVarChar, query.ApplicationName, "");
      return Where(w);
    }

    private static string OnlineWhere(SqlCommand cmd, OnileQuery query)
    {
      List<string> w = new List<string>();
      if (query.IsAnonymous != QueryBoolComparison.Any) AddCondition(cmd, w, "IsAnonymous", "=", SqlDbType.Bit, query.IsAnonymous == QueryBoolComparison.True, "");
      return Where(w);
    }
    #endregion

    #region 角色权限
    /// <summary>
    /// Fills the role's permissions from rafRolesPermissions, one RolesPermissions for each
    /// application, keyed by the application name.
    /// </summary>
    private Role ReadRolesPermissions(Role role)
    {
      if (role == null) return null;
      SqlCommand cmd = new SqlCommand("select ID,RolesID,ApplicationName,Permissions from rafRolesPermissions where RolesID=@RolesID");
      cmd.Parameters.Add("RolesID", SqlDbType.Int).Value = role.ID;
      role.Permissions = Execute(cmd, delegate(SqlCommand c)
      {
        Dictionary<string, RolesPermissions> rv = new Dictionary<string, RolesPermissions>();
        using (IDataReader reader = c.ExecuteReader())
        {
          while (reader.Read())
          {
            RolesPermissions item = new RolesPermissions();
            item.ID = (int)reader["ID"];
            item.RolesID = (int)reader["RolesID"];
            item.ApplicationName = (string)reader["ApplicationName"];
            item.Permissions = reader["Permissions"] as byte[];
            rv[item.ApplicationName] = item;
          }
        }
        return rv;
      });
      return role;
    }

    /// <summary>
    /// Replaces the role's rows in rafRolesPermissions with its permissions. A role whose
    /// permissions were never set keeps its rows.
    /// </summary>
    private void WriteRolesPermissions(Role role)
    {
      if (role.Permissions == null) return;
      SqlCommand cmd = new SqlCommand("delete from rafRolesPermissions where RolesID=@RolesID");
      cmd.Parameters.Add("RolesID", SqlDbType.Int).Value = role.ID;
      int i = 0;
      foreach (RolesPermissions item in role.Permissions.Values)
      {
        item.RolesID = role.ID;
        cmd.CommandText += ";insert into rafRolesPermissions (RolesID,ApplicationName,Permissions) values (@RolesID,@ApplicationName" + i + ",@Permissions" + i + ")";
        AddParameter(cmd, "ApplicationName" + i, SqlDbType.NVarChar, item.ApplicationName);
        AddParameter(cmd, "Permissions" + i, SqlDbType.VarBinary, item.Permissions);
        i++;
      }
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
    }

    /// <summary>
    /// Replaces the permission's rows in rafPermissionOperate with its operates.
    /// </summary>
    private void WritePermissionOperates(Permission permission)
    {
      // Read before the delete, since Operates loads the stored ones when it was never set.
      List<PermissionOperate> operates = permission.Operates;
      SqlCommand cmd = new SqlCommand("delete from rafPermissionOperate where PermissionID=@PermissionID");
      cmd.Parameters.Add("PermissionID", SqlDbType.Int).Value = permission.ID;
      Execute(cmd, delegate(SqlCommand c) { return c.ExecuteNonQuery(); });
      foreach (PermissionOperate operate in operates)
      {
        operate.PermissionID = permission.ID;
        SetTimes(operate);
        cmd = new SqlCommand();
        AddOperateParameters(cmd, operate);
        cmd.CommandText = InsertSql("rafPermissionOperate", cmd) + ";select SCOPE_IDENTITY()";
        operate.ChangeID(Convert.ToInt32(Execute(cmd, delegate(SqlCommand c) { return c.ExecuteScalar(); })));
      }
    }

    /// <summary>
    /// Runs a query for rows of a role's permission bytes and a permission's CheckPosition. The
    /// operate is granted when a row's byte at CheckPosition has the bit CheckOperate set.
    /// </summary>
    private bool PermissionCheck(SqlCommand cmd, PermissionCheckQuery query)
    {
      cmd.Parameters.Add("ApplicationName", SqlDbType.NVarChar, 120).Value = query.ApplicationName;
      cmd.Parameters.Add("PermissionName", SqlDbType.NVarChar, 120).Value = query.PermissionName;
      return Execute(cmd, delegate(SqlCommand c)
      {
        using (IDataReader reader = c.ExecuteReader())
        {
          while (reader.Read())
          {
            byte[] permissions = reader[0] as byte[];
            int position = (int)reader[1];
            if (permissions != null && position < permissions.Length && (permissions[position] & (1 << query.CheckOperate)) != 0)
            {
              return true;
            }
          }
        }
        return false;
      });
    }
    #endregion
    #endregion
	}
}
