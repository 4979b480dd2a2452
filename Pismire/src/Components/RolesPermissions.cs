/*
 * Holds a role's permission record (role ID, application name and permission bytes) and checks it
 * before it is stored. CheckMe runs the three static validators in turn, and the first failure
 * throws. The permission check compares the byte array against the highest check position among
 * all defined permissions.
 */
using System.Data;
using Pismire.Utils;
using Pismire.Exceptions;
using Pismire.Querys;

using HeyCacher;

using Caltenix;

namespace Pismire.Components
{
    /// <summary>
    /// 角色权限组
    /// </summary>
    public class RolesPermissions : SimpleDbComponentBase
    {
        #region 成员

        /// <summary>
        /// 角色ID
        /// </summary>
        private int m_RolesID;
        public int RolesID
        {
            get { return m_RolesID; }
            set { m_RolesID = value; }
        }
        /// <summary>
        /// Only negative IDs are rejected, so zero passes.
        /// </summary>
        public static void RolesID_Validate(int rolesID)
        {
            if (rolesID < 0)
            {
                throw new Int32InputError(ResourceManager.GetString("RolesPermissionsRolesID") + "(RolesID)", rolesID, 0);
            }
        }

        /// <summary>
        /// 应用系统名称
        /// </summary>
        private string m_ApplicationName;
        public string ApplicationName
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }
        /// <summary>
        /// The application name is valid only if ApplicationType.Get returns a non-null entry for
        /// it.
        /// </summary>
        public static void ApplicationName_Validate(ref string applicationName)
        {
            if (ApplicationType.Get(applicationName) == null)
            {
                throw new PismireException(ResourceManager.GetString("RolesPermissionsApplicationNameError"));
            }
        }

        /// <summary>
        /// 角色权限
        /// </summary>
        private byte[] m_Permissions;
        public byte[] Permissions
        {
            get { return m_Permissions; }
            set { m_Permissions = value; }
        }
        /// <summary>
        /// The query sorts every permission by CheckPosition in descending order, so list[0]
        /// carries the largest position. If that position is larger than the array length, the
        /// array is too short to hold it: a largest position of 10 against 8 bytes throws. A null
        /// or empty array, or an empty permission list, skips the check entirely.
        /// </summary>
        public static void Permissions_Validate(byte[] permissions)
        {
            Pismire.Querys.PermissionQuery pq = new PermissionQuery();
            pq.ApplicationName = "";
            pq.SortBy = SortPermissionBy.CheckPosition;
            pq.Order = SortOrder.Descending;
            var list = Pismire.Permissions.GetPermissions(pq);
            if (list != null && list.Count > 0 && permissions != null && permissions.Length > 0)
            {
                if (list[0].CheckPosition > permissions.Length)
                {
                    throw new PismireException(ResourceManager.GetString("RolesPermissionsLengthOut"));
                }
            }
        }
        #endregion

        #region Db

        /// <summary>
        /// Holds the column names used when mapping this record to database fields.
        /// </summary>
        public class DbFieldName : DbFieldNameBase
        {
            public string MemberID = "MemberID";
            public string RolesID = "RolesID";
            public string Permissions = "Permissions";
        }
        #endregion

        #region 实例方法

        public override void CheckMe()
        {
            RolesPermissions.RolesID_Validate(this.m_RolesID);
            RolesPermissions.ApplicationName_Validate(ref this.m_ApplicationName);
            RolesPermissions.Permissions_Validate(this.m_Permissions);
        }
        #endregion
    }
}
