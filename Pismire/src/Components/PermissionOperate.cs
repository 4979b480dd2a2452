/*
 * Holds one permission-operation record, pairing a PermissionID and a CheckBit with a name and a
 * description, and validates it. CheckMe runs the four static validators in field order and throws
 * at the first failure. The string validators write the filtered text back through ref, so after a
 * passing CheckMe the fields hold their filtered values. DbFieldName lists the column names for
 * the four fields.
 */
using System.Text;
using Pismire.Utils;

namespace Pismire.Components
{
	/// <summary>
	/// 权限 Bit 与描述映射
	/// </summary>
	public class PermissionOperate : dbComponentBase
	{
		#region 字段

		private int m_PermissionID;
		/// <summary>
		/// PermissionID
		/// </summary>
		public int PermissionID
		{
			get { return m_PermissionID; }
			set { m_PermissionID = value; }
		}

		/// <summary>
		/// 合法性检查
		/// </summary>
		/// <param name="permissionID">输入值</param>
		public static void PermissionID_Validate(int permissionID)
		{
			// PermissionID must be 1 or more. A value of 0 or below throws Int32InputError
			// carrying the value and the minimum of 1.
			if (permissionID < 1)
			{
				throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("PermissionOperatePermissionID") + "(PermissionID)", permissionID, 1);
			}
		}

		private int m_CheckBit;
		/// <summary>
		/// 操作位
		/// </summary>
		public int CheckBit
		{
			get { return m_CheckBit; }
			set { m_CheckBit = value; }
		}

		/// <summary>
		/// 合法性检查
		/// </summary>
		/// <param name="checkBit">输入值</param>
		public static void CheckBit_Validate(int checkBit)
		{
			// CheckBit allows 0, so the minimum passed to the error is 0 rather than 1.
			if (checkBit < 0)
			{
				throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("PermissionOperateCheckBit") + "(CheckBit)", checkBit, 0);
			}
		}

		private string m_Name;
		/// <summary>
		/// 名称
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// 过滤和检查
		/// </summary>
		/// <param name="name">将被过滤处理的值</param>
		public static void Name_Validate(ref string name)
		{
			Caltenix.Strings.FailReasons failType;
			Caltenix.Strings.FilterType filterType;
			// Name must come out of the filter between 1 and 60 characters long. A positive
			// failType reports why it failed, and the same limits go into the exception.
			name = Caltenix.Strings.Filter(name, string.Empty, 1, 60, Caltenix.Strings.FilterType.ALL, false, false, false, true, out failType, out filterType);
			if (failType > 0)
			{
				throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("PermissionOperateName") + "(Name)", 1, 60, failType, filterType);
			}
		}

		private string m_Description;
		/// <summary>
		/// 描述
		/// </summary>
		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		/// <summary>
		/// 过滤和检查
		/// </summary>
		/// <param name="description">将被过滤处理的值</param>
		public static void Description_Validate(ref string description)
		{
			Caltenix.Strings.FailReasons failType;
			Caltenix.Strings.FilterType filterType;
			// Description uses the same check with limits of 1 to 255 and different filter flags
			// from Name.
			description = Caltenix.Strings.Filter(description, string.Empty, 1, 255, Caltenix.Strings.FilterType.ALL, true, true, true, false, out failType, out filterType);
			if (failType > 0)
			{
				throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("PermissionOperateDescription") + "(Description)", 1, 255, failType, filterType);
			}
		}



		#endregion

		/// <summary>
		/// 验证
		/// </summary>
		public override void CheckMe()
		{
			// The order decides which error is reported first: an invalid PermissionID throws
			// before Name is ever filtered.
			PermissionID_Validate(m_PermissionID);
			CheckBit_Validate(m_CheckBit);
			Name_Validate(ref m_Name);
			Description_Validate(ref m_Description);

		}


		/// <summary>
		/// Class in DbFieldName Class
		/// </summary>
		new public class DbFieldName : DbFieldNameBase
		{
			/// <summary>
			/// PermissionID
			/// </summary>
			new public string PermissionID = "PermissionID";
			/// <summary>
			/// CheckBit
			/// </summary>
			new public string CheckBit = "CheckBit";
			/// <summary>
			/// Name
			/// </summary>
			new public string Name = "Name";
			/// <summary>
			/// Description
			/// </summary>
			new public string Description = "Description";
		}
	}
}
