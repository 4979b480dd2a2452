namespace Pismire.Providers
{
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using System.Web;

    using Pismire.Components;
    using HeyCacher;
    using Pismire.Querys;

    /// <summary>
    /// 角色数据操作描述类
    /// </summary>
    public abstract class RoleProvider : ProviderBase
    {
        #region Properties

        public abstract Role.DbFieldName DbFieldName
        {
            get;
        }

        #endregion Properties

        #region Member Methods

        /// <summary>
        /// 根据角色编号读取一个角色
        /// </summary>
        /// <param name="rolesID">角色编号</param>
        /// <returns>角色</returns>
        public abstract Role GetRole(int rolesID);

        /// <summary>
        /// 根据角色名读取一个角色
        /// </summary>
        /// <param name="rolesName">角色名</param>
        /// <returns>角色</returns>
        public abstract Role GetRole(string rolesName);

        /// <summary>
        /// 根据条件读取某用户组中的某些角色
        /// </summary>
        /// <param name="query">TableQuery</param>
        /// <param name="recordCount">根据条件，搜索到的总条数</param>
        /// <returns>角色列表</returns>
        public abstract List<Role> GetRoles(RolesQuery query, out int recordCount);

        /// <summary>
        /// 根据角色编号读取角色
        /// </summary>
        /// <param name="rolesIDs">角色编号</param>
        /// <returns>角色列表</returns>
        public abstract List<Role> GetRoles(params int[] rolesIDs);

        /// <summary>
        /// 创建一个角色
        /// </summary>
        /// <param name="role">Role</param>
        /// <returns>角色对象</returns>
        public abstract Role Create(Role role);

        /// <summary>
        /// 更新一个角色
        /// </summary>
        /// <param name="role">角色</param>
        /// <param name="updateFields">更新字段，如果此参数为空，则更新表的所有字段</param>
        /// <returns>角色对象</returns>
        public abstract Role Update(Role role, params string[] updateFields);

        /// <summary>
        /// 删除一个角色
        /// </summary>
        /// <param name="role">角色</param>
        public abstract void Delete(Role role);

        /// <summary>
        /// PermissionCheck
        /// </summary>
        /// <param name="role">Role</param>
        /// <param name="query">PermissionCheckQuery</param>
        /// <returns>是否有权限</returns>
        public abstract bool PermissionCheck(Role role, PermissionCheckQuery query);

        #endregion Member Methods
    }
}
