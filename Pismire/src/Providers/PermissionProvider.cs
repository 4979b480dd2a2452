/*
 * Defines the storage contract for permissions that concrete providers implement: lookup by ID or
 * by application and name, paged queries, operation lists, and create, update and delete.
 */
using System.Configuration.Provider;
using System.Collections.Generic;
using Pismire;
using Pismire.Querys;
using Pismire.Components;

namespace Pismire.Providers {
	/// <summary>
	/// 功能点业务提供者类
	/// </summary>
	public abstract class PermissionProvider : ProviderBase {
		#region ============ Properties ============
		/// <summary>
		/// 数据实体映射字段
		/// </summary>
		public abstract Permission.DbFieldName DbFieldName { get; }
		#endregion

		#region ============ Methods ============
		public abstract Permission GetPermission(int permissionID);
		public abstract Permission GetPermission(string applicationName, string permissionName);
		public abstract List<Permission> GetPermissions(PermissionQuery query, out int recordCount);
		public abstract List<PermissionOperate> GetPermissionOperates(int permissionID);
		public abstract Permission Create(Permission permission);
		public abstract Permission Update(Permission permission, params string[] updateFields);
		/// <summary>
		/// The flag chooses whether child permissions are removed together with the parent.
		/// </summary>
		public abstract void Delete(Permission permission, bool deleteChildPermissions);
		#endregion
	}
}
