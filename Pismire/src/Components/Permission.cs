/*
 * Holds one site permission, which is a node in a parent/child tree tied to an application, and
 * validates it. Each field has a public property and a static validator, and CheckMe runs those
 * validators in a fixed order. The string validators take the backing field by ref, so the
 * filtered text replaces what is stored. The parent, the operation list and the children are
 * loaded lazily through the Permissions class the first time they are read, so validating can
 * trigger data access. The nested DbFieldName maps properties to column names, and two static
 * formats build cache keys from the application's cache name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Pismire;
using Pismire.Querys;
using Pismire.Exceptions;
using Caltenix;
using static Caltenix.Strings;
using Pismire.Providers;

namespace Pismire.Components {
	/// <summary>
	/// 站点的功能点数据实体
	/// </summary>
	[Serializable()]
	public class Permission : dbComponentBase {
		#region ============ Fields ============
		/// <summary>
		/// 父功能点ID
		/// </summary>
		private int m_ParentID;
		/// <summary>
		/// 父功能点
		/// </summary>
		private Permission m_ParentPermission;
		/// <summary>
		/// 关联的应用（关联应用的Key）
		/// </summary>
		private string m_ApplicationName;
		/// <summary>
		/// 数值位置
		/// </summary>
		private int m_CheckPosition;
		/// <summary>
		/// 名称
		/// </summary>
		private string m_Name;
		/// <summary>
		/// 描述
		/// </summary>
		private string m_Description;
		/// <summary>
		/// 对应的操作集
		/// </summary>
		private List<PermissionOperate> m_Operates;
		/// <summary>
		/// 子功能点
		/// </summary>
		private List<Permission> m_ChildPermission;
		#endregion

		#region ============ Properties ============
		/// <summary>
		/// 父功能点ID
		/// </summary>
		public int ParentID {
			get {
				return m_ParentID;
			}
			set {
				m_ParentID = value;
			}
		}
		/// <summary>
		/// ParentID验证
		/// </summary>
		/// <param name="parentID"></param>
		public static void ParentID_Validate(int parentID) {
			// Zero is accepted and, by the ParentPermission getter, means no parent; only negative
			// values are rejected, with 0 reported as the minimum.
			if(parentID < 0) {
				throw new Int32InputError(Pismire.Utils.ResourceManager.GetString("PermissionParentID") + "(ParentID)", parentID, 0);
			}
		}
		/// <summary>
		/// 父功能点
		/// </summary>
		public Permission ParentPermission {
			get {
				// Loads the parent once and caches it; with ParentID 0 nothing is loaded and null
				// is returned unless a parent was assigned directly. Changing ParentID later does
				// not clear a parent that is already cached.
				if(ParentID > 0 && m_ParentPermission == null) {
					m_ParentPermission = Permissions.GetPermission(ParentID);
				}
				return m_ParentPermission;
			}
			set {
				m_ParentPermission = value;
			}
		}
		/// <summary>
		/// 父功能点验证
		/// </summary>
		/// <param name="parent"></param>
		public static void ParentPermission_Validate(Permission parent) {
			if(parent != null) {
				// Passing false keeps the parent from checking its children, but the parent's own
				// CheckMe validates its parent in turn, so the check climbs the whole ancestor
				// chain up to a node whose ParentID is 0.
				parent.CheckMe(false);
			}
		}
		/// <summary>
		/// 关联的应用（关联应用的Key）
		/// </summary>
		public string ApplicationName {
			get {
				return m_ApplicationName;
			}
			set {
				m_ApplicationName = value;
			}
		}
		/// <summary>
		/// 关联的应用（关联应用的Key）验证
		/// </summary>
		/// <param name="applicationName"></param>
		public static void ApplicationName_Validate(ref string applicationName) {
			FailReasons failReason;
			FilterType usedFilterType;
			// Filter returns the processed text, which is written back through ref; the same
			// bounds, 1 and 120, are repeated in the error so the message reports the limits that
			// were applied.
			applicationName = Strings.Filter(applicationName, String.Empty, 1, 120, FilterType.All, false, false, false, true, out failReason, out usedFilterType);
			// A failReason whose integer value is 0 means the filter passed; any higher value is
			// treated as a failure.
			if((int)failReason > 0) {
				throw new StringInputError(Pismire.Utils.ResourceManager.GetString("PermissionApplicationName") + "(ApplicationName)", 1, 120, failReason, usedFilterType);
			}
		}
		/// <summary>
		/// 数值位置
		/// </summary>
		public int CheckPosition {
			get {
				return m_CheckPosition;
			}
			set {
				m_CheckPosition = value;
			}
		}
		/// <summary>
		/// 数值位置验证
		/// </summary>
		/// <param name="checkPosition"></param>
		public static void CheckPosition_Validate(int checkPosition) {
			if(checkPosition < 0) {
				throw new Int32InputError(Pismire.Utils.ResourceManager.GetString("PermissionCheckPosition") + "(CheckPosition)", checkPosition, 0);
			}
		}
		/// <summary>
		/// 名称
		/// </summary>
		public string Name {
			get {
				return m_Name;
			}
			set {
				m_Name = value;
			}
		}
		/// <summary>
		/// 名称验证
		/// </summary>
		/// <param name="name"></param>
		public static void Name_Validate(ref string name) {
			FailReasons failReason;
			FilterType usedFilterType;
			name = Strings.Filter(name, String.Empty, 1, 60, FilterType.All, false, false, false, true, out failReason, out usedFilterType);
			if((int)failReason > 0) {
				throw new StringInputError(Pismire.Utils.ResourceManager.GetString("PermissionName") + "(Name)", 1, 60, failReason, usedFilterType);
			}
		}
		/// <summary>
		/// 描述
		/// </summary>
		public string Description {
			get {
				return m_Description;
			}
			set {
				m_Description = value;
			}
		}
		/// <summary>
		/// 描述验证
		/// </summary>
		/// <param name="description"></param>
		public static void Description_Validate(ref string description) {
			FailReasons failReason;
			FilterType usedFilterType;
			// Unlike ApplicationName and Name, Description is filtered with a different set of
			// flags and a limit of 255.
			description = Strings.Filter(description, String.Empty, 1, 255, FilterType.All, true, true, true, false, out failReason, out usedFilterType);
			if((int)failReason > 0) {
				throw new StringInputError(Pismire.Utils.ResourceManager.GetString("PermissionDescription") + "(Description)", 1, 255, failReason, usedFilterType);
			}
		}
		/// <summary>
		/// 对应的操作集
		/// </summary>
		public List<PermissionOperate> Operates {
			get {
				if(m_Operates == null) {
					// Loaded on first read using this.ID and then cached; assigning the property
					// replaces the cached list without any reload.
					m_Operates = Permissions.GetPermissionOperates(this.ID);
				}
				return m_Operates;
			}
			set {
				m_Operates = value;
			}
		}
		/// <summary>
		/// 操作集验证
		/// </summary>
		/// <param name="operates"></param>
		public static void Operates_Validate(List<PermissionOperate> operates) {
			foreach(PermissionOperate operate in operates) {
				operate.CheckMe();
			}
		}
		/// <summary>
		/// 子功能点
		/// </summary>
		public List<Permission> ChildPermissions {
			get {
				if(m_ChildPermission == null) {
					// Children are found by querying for permissions whose ParentID equals this
					// ID, and the result is cached until the property is assigned.
					PermissionQuery query = new PermissionQuery();
					query.ParentID = this.ID;
					m_ChildPermission = Pismire.Permissions.GetPermissions(query);
				}
				return m_ChildPermission;
			}
			set {
				m_ChildPermission = value;
			}
		}
		/// <summary>
		/// 子功能点验证
		/// </summary>
		/// <param name="childPermissions"></param>
		public static void ChildPermissions_Validate(List<Permission> childPermissions) {
			foreach(Permission childPermission in childPermissions) {
				// Each child is checked with false, so only direct children are validated and
				// grandchildren are not.
				childPermission.CheckMe(false);
			}
		}
		#endregion

		#region ============ Methods ============
		/// <summary>
		/// The parameterless override never descends into children.
		/// </summary>
		public override void CheckMe() {
			this.CheckMe(false);
		}
		/// <summary>
		/// 验证
		/// </summary>
		public void CheckMe(bool checkChild) {
			// Order matters because of side effects: reading ParentPermission and Operates can
			// load data, and the three string validators rewrite m_ApplicationName, m_Name and
			// m_Description with their filtered values before the later steps run.
			ParentID_Validate(this.ParentID);
			ParentPermission_Validate(this.ParentPermission);
			ApplicationName_Validate(ref m_ApplicationName);
			CheckPosition_Validate(this.CheckPosition);
			Name_Validate(ref m_Name);
			Description_Validate(ref m_Description);
			Operates_Validate(this.Operates);
			if(checkChild) {
				ChildPermissions_Validate(this.ChildPermissions);
			}
		}
		#endregion

		/// <summary>
		/// 数据列到数据库字段的对应映射
		/// </summary>
		[Serializable]
		public new class DbFieldName : DbFieldNameBase {
			/// <summary>
			/// Each value is the column name; Operates maps to PermissionOperates rather than to
			/// its property name.
			/// </summary>
			public string ParentID = "ParentID";
			public string ApplicationName = "ApplicationName";
			public string CheckPosition = "CheckPosition";
			public string Name = "Name";
			public string Description = "Description";
			public string Operates = "PermissionOperates";
		}

		/// <summary>
		/// IDKey格式
		/// </summary>
		public readonly static string IDKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Permission_ID{0}";
		/// <summary>
		/// NameKey格式
		/// <para>AN:ApplicationName</para>
		/// <para>NN:Name</para>
		/// </summary>
		public readonly static string NameKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Permission_AN{0}NN{1}";
	}
}
