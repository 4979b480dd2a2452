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
using Pismire.Querys;
using Pismire.Components;

using Pismire.Utils;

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
      throw new Exception("The method or operation is not implemented.");
    }

    public override User GetUser(string providerName, string userName, bool updateLastActivityDate)
    {
      return null;
    }


    public override User GetUserByEmail(string providerName, string email, bool updateLastActivityDate)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<int> GetUserKeys(UserQuery query)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<User> GetUsers(params int[] userKeys)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<User> GetUsers(UserQuery query, out int recordCount)
    {
      throw new Exception("The method or operation is not implemented.");
    }


    public override User CreateUser(User user)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override User UpdateUser(User user, params string[] updateFields)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override void DeleteUser(User user, bool deleteAllRelatedData)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion


    #region Member Provider
    public override Pismire.Components.Member.DbFieldName MemberDbFieldNames
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    public override Member GetMember(int memberID)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Member GetMember(string nickName)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Member GetMember(string providerName, object providerUserKey)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<int> GetMemberIDs(MemberQuery query)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Member> GetMembers(params int[] MemberIDs)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Member> GetMembers(MemberQuery query, out int recordCount)
    {
      throw new Exception("The method or operation is not implemented.");
    }


    public override void AddCheckForLocal(string nickName)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Member CreateMember(Member member)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Member UpdateMember(Member member, params string[] updateFields)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override void DeleteMember(Member member)
    {
      throw new Exception("The method or operation is not implemented.");
    }


    public override bool PermissionCheck(Member member, PermissionCheckQuery query)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<int> GetRolesIDsInMember(int memberID)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion

    #region Group
    public override Pismire.Components.Group.DbFieldName GroupDbFieldNames
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    public override Group GetGroup(int groupID)
    {
      throw new Exception("The method or operation is not implemented.");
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
      throw new Exception("The method or operation is not implemented.");
    }

    public override Group CreateGroup(Group group)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Group UpdateGroup(Group group, params string[] updateFields)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override void DeleteGroup(Group group, Group memberMoveToGroup)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion
    #region 角色
    public override Pismire.Components.Role.DbFieldName RoleDbFieldNames
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    public override Role GetRole(int roleID)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Role GetRole(string roleName)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<int> GetRoleIDs(RolesQuery query)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Role> GetRoles(params int[] RoleIDs)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Role> GetRoles(RolesQuery query, out int recordCount)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Role CreateRole(Role role)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Role UpdateRole(Role role, params string[] updateFields)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override void DeleteRole(Role role)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override bool PermissionCheck(Role role, PermissionCheckQuery query)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion

    #region 权限

    public override Pismire.Components.Permission.DbFieldName PermissionDbFieldNames
    {
      get { throw new Exception("The method or operation is not implemented."); }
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
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Pismire.Components.Permission> GetPermissions(params int[] RolesIDs)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Permission> GetPermissions(PermissionQuery query, out int recordCount)
    {
      throw new Exception("The method or operation is not implemented.");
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
      throw new Exception("The method or operation is not implemented.");
    }

    public override Permission UpdatePermission(Permission permission, params string[] updateFields)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override void DeletePermission(Permission permission, bool deletePermission)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion

    #region 互动
    public override Online GetOnline(int onlineID)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Online GetOnline(string sessionID)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override int OnlineRecordCount(OnileQuery query)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override List<Online> GetOnlines(OnileQuery query, out int recordCount)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Online SetOnline(Online online)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override void OnlineClear(int timeout)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Online GetOnlineByMemberID(int memberID)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public override Pismire.Components.Online.DbFieldName OnlineDbFieldNames
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }
    #endregion
    #endregion

    #region 数据库
    public override void CreateDataBase(string dbName)
    {
      throw new Exception("The method or operation is not implemented.");
    }
    #endregion
	}
}
