/*
 * Defines the role entity: a parent ID, an internal name, a display name, a permission dictionary
 * keyed by string, and a lazily loaded list of child roles. Each checkable field has a static
 * validator. The string validators filter through Caltenix Strings.Filter and write the result
 * back by ref, and the others throw when a value breaks their rule. CheckMe runs the validators
 * over the fields themselves and passes the role's own ID so that each permission entry can be
 * matched against it. IDKeyFormat and NameKeyFormat are composite formats that PismireRole.Cache
 * fills with a role ID or name.
 */
namespace Pismire.Components
{
    using System.Collections.Generic;
    using System.Text;

    using Pismire;
    using Pismire.Querys;
    using Pismire.Utils;
    using Caltenix;
    using static Caltenix.Strings;

    /// <summary>
    /// Role 角色
    /// </summary>
    public class Role : dbComponentBase
    {
        #region KeyFormat

        /// <summary>
        /// 角色编号缓存 Key 格式
        /// </summary>
        public static readonly string IDKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Roles_ID{0}";

        /// <summary>
        /// 角色名缓存 Key 格式
        /// </summary>
        public static readonly string NameKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Roles_Name{0}";

        #endregion KeyFormat

        #region DbFieldName

        /// <summary>
        /// DbFieldName
        /// </summary>
        public class DbFieldName : DbFieldNameBase
        {
            // ParentID
            public string ParentID = "ParentID";

            /// <summary>
            /// 角色名
            /// </summary>
            public string Name = "Name";

            /// <summary>
            /// 角色显示名称
            /// </summary>
            public string DisplayName = "DisplayName";

            /// <summary>
            /// 角色权限列表
            /// </summary>
            public string Permissions = "RolesPermissionsTable";
        }

        #endregion

        #region ParentID

        /// <summary>
        /// Backing field for ParentID; CheckMe rejects negative values, and zero passes.
        /// </summary>
        private int m_ParentID;

        /// <summary>
        /// ParentID
        /// </summary>
        public int ParentID
        {
            get
            {
                return m_ParentID;
            }

            set
            {
                m_ParentID = value;
            }
        }

        /// <summary>
        /// Zero and positive parent IDs pass. Int32InputError gets only the minimum 0, so its upper
        /// bound defaults to Int32.MaxValue.
        /// </summary>
        public static void ParentID_Validate(int parentID)
        {
            if (parentID < 0)
            {
                throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("RoleParentID") + "(ParentID)", parentID, 0);
            }
        }

        #endregion ParentID

        #region Name

        private string m_Name;

        /// <summary>
        /// 角色名
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Name_Validate
        /// </summary>
        /// <param name="name"></param>
        public static void Name_Validate(ref string name)
        {
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // Name takes 2 to 60 characters and has AllEnglishAndNumber in its mask. A failure on
            // that flag makes StringInputError use its FilterNoEnglishAndNumber message instead of
            // listing the other filter kinds.
            name = Strings.Filter(name
                , string.Empty
                , 2
                , 60
                , FilterType.Null
                | FilterType.UnSafeString
                | FilterType.UnSafeScript
                | FilterType.Script
                | FilterType.UnSafeHtml
                | FilterType.Html
                | FilterType.SystemChar
                | FilterType.AllEnglishAndNumber
                , false
                , false
                , false
                , true
                , out failReason
                , out failFilterType
                );

            //验证
            if (failReason != FailReasons.None)
            {
                throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("RoleName") + "(Name)"
                    , 2
                    , 60
                    , failReason
                    , failFilterType);
            }
        }

        #endregion Name

        #region DisplayName

        private string m_DisplayName;

        /// <summary>
        /// 角色显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }

            set
            {
                m_DisplayName = value;
            }
        }

        public static void DisplayName_Validate(ref string displayName)
        {
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // DisplayName takes 2 to 120 characters, and its mask has NoEnglishAndNumber in place
            // of Html and AllEnglishAndNumber.
            displayName = Strings.Filter(displayName
                , string.Empty
                , 2
                , 120
                , FilterType.Null
                | FilterType.UnSafeString
                | FilterType.UnSafeScript
                | FilterType.Script
                | FilterType.UnSafeHtml
                | FilterType.SystemChar
                | FilterType.NoEnglishAndNumber
                , false
                , false
                , false
                , true
                , out failReason
                , out failFilterType
                );

            //验证
            if (failReason != FailReasons.None)
            {
                // The bounds repeat the Filter call above.
                throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("RoleDisplayName") + "(DisplayName)"
                    , 2
                    , 120
                    , failReason
                    , failFilterType);
            }
        }

        #endregion DisplayName

        #region Permissions

        private Dictionary<string, RolesPermissions> m_Permissions;

        /// <summary>
        /// 权限列表
        /// </summary>
        public Dictionary<string, RolesPermissions> Permissions
        {
            get
            {
                return m_Permissions;
            }

            set
            {
                m_Permissions = value;
            }
        }

        /// <summary>
        /// A null dictionary passes. Each entry must carry RolesID 0 or the given role ID and then
        /// pass its own CheckMe. For example, for role 5, entries with RolesID 0 and 5 pass, while
        /// one with 3 throws before any later entries are checked.
        /// </summary>
        public static void Permissions_Validate(int rolesID, ref Dictionary<string, RolesPermissions> permissions)
        {
            if (permissions == null)
            {
                return;
            }

            foreach (KeyValuePair<string, RolesPermissions> item in permissions)
            {
                if (!(item.Value.RolesID == 0 || item.Value.RolesID == rolesID))
                {
                    throw new Pismire.Exceptions.PismireException(ResourceManager.GetString("RolePermissionsError"));
                }

                item.Value.CheckMe();
            }
        }

        #endregion Permissions

        #region ChildRoles

        /// <summary>
        /// Cached child list; null means it has not been loaded yet.
        /// </summary>
        private List<Role> m_ChildRoles;

        /// <summary>
        /// 所有子角色
        /// </summary>
        public List<Role> ChildRoles
        {
            get
            {
                // On the first read, this loads the roles whose ParentID query value equals this
                // role's ID. Later reads return the same list without querying again. Assigning
                // null through the setter makes the next read query again.
                if (m_ChildRoles == null)
                {
                    RolesQuery query = new RolesQuery();
                    query.ParentID = this.ID;
                    m_ChildRoles = Roles.GetRoles(query);
                }

                return m_ChildRoles;
            }

            set
            {
                m_ChildRoles = value;
            }
        }

        #endregion ChildRoles

        #region CheckMe

        /// <summary>
        /// 验证是否符合规范
        /// </summary>
        public override void CheckMe()
        {
            // The role's ID is passed as it stands when CheckMe runs, and permission entries are
            // compared with that value.
            ParentID_Validate(m_ParentID);
            Name_Validate(ref m_Name);
            DisplayName_Validate(ref m_DisplayName);
            Permissions_Validate(this.ID, ref m_Permissions);
        }

        #endregion
    }
}
