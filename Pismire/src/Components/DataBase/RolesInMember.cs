/*
 * Record linking one member to one role. Its column names live in the nested DbFieldName, and
 * CheckMe runs static validators on both IDs before the record is used.
 */
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Utils;


namespace Pismire.Components.DataBase
{
    /// <summary>
    /// 会员角色业务对象
    /// </summary>
    public class RolesInMember : SimpleDbComponentBase
    {
        /// <summary>
        /// 在创建一个类会员静态类,以便安全的参考代码在数据表的字段名称
        /// </summary>
        public class DbFieldName : DbFieldNameBase
        {
            /// <summary>
            /// Adds the two link columns to the ID, AddTime and UpdateTime names inherited from
            /// DbFieldNameBase.
            /// </summary>
            public string MemberID = "MemberID";
            public string RolesID = "RolesID";
        }

        #region 私人字段

		private int m_MemberID;
		private int m_RolesID;
		#endregion


        #region public属性-会员

        /// <summary>
        /// 会员-字段
        /// </summary>
        public int MemberID
		{
            get { return m_MemberID; }
			set { m_MemberID = value; }

		}

        /// <summary>
        /// 成员ID核对.
        /// </summary>
        /// <param name="memberID">会员</param>
        public static void MemberID_Validate(int memberID)
        {
            // IDs start at 1, so the unset default of 0 throws Int32InputError. The error label is
            // looked up through ResourceManager.
            if (memberID < 1)
            {
                throw new Int32InputError(ResourceManager.GetString("RolesInMemberMemberID") + "(MemberID)", memberID, 1);
            }

        }

        #endregion


        #region public属性-角色ID

        /// <summary>
        /// 角色/ID
        /// </summary>
        public int RolesID
        {
            get { return m_RolesID; }
            set { m_RolesID = value; }
        }

        /// <summary>
        /// 角色核对功能
        /// </summary>
        /// <param name="rolesID">角色ID</param>
        public static void RolesID_Validate(int rolesID)
        {
            // Same lower bound of 1 as the member ID.
            if (rolesID < 1)
            {
                throw new Int32InputError(ResourceManager.GetString("RolesInMemberRolesID") + "(ParentID)", rolesID, 1);
            }
        }

        #endregion


        #region public方法

        /// <summary>
        /// 完整性测试
        /// </summary>
        public override void CheckMe()
        {
            // Replaces the base check rather than calling it, so the inherited ID is not validated
            // here. The member ID is tested first, so a record with both IDs at 0 reports the
            // member ID.
            MemberID_Validate(m_MemberID);
            RolesID_Validate(m_RolesID);
        }

        #endregion


        public RolesInMember()
        {
        }


    }
}
