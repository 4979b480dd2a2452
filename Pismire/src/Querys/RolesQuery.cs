/*
 * Search criteria for roles: an optional parent-role filter and a sort field. Key folds both, with
 * the inherited Order, into one string.
 */
using Pismire;
using Pismire.Components;

namespace Pismire.Querys
{
    /// <summary>
    /// 角色的搜索情况
    /// </summary>
    public class RolesQuery : QueryBase
    {
        #region 字段
        #region 属性-父-可选

        private int m_ParentID;
        /// <summary>
        /// 父角色ID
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
                // Zero and above count as a filter, so setting 0 selects roles whose parent is 0,
                // and a negative value clears it. Before any assignment the flag is false even
                // though ParentID reads 0.
                m_HasParentID = (value >= 0);
            }
        }

        private bool m_HasParentID = false;
        /// <summary>
        /// 查询是否指定父角色

        /// </summary>
        public bool HasParentID
        {
            get
            {
                return m_HasParentID;
            }
        }
        #endregion

        #region 属性-排序方式-可选

        private SortRolesBy m_SortBy = SortRolesBy.AddTime;
        /// <summary>
        /// 该顺序的角色..ROLEID:角色ID,ADDTIME:创建日期,UPDATETIME:修改日期
        /// </summary>
        public SortRolesBy SortBy
        {
            get
            {
                return m_SortBy;
            }
            set
            {
                m_SortBy = value;
            }
        }

        #endregion

        /// <summary>
        /// 实现完整的赋情
        /// </summary>
        public override string Key
        {
            get
            {
                // For ParentID 3, SortBy AddTime and Order Descending, this gives
                // RolesQuery_PID3SBAddTimeODDescending; with no parent filter it gives
                // RolesQuery_PIDSBAddTimeODDescending. The paging fields are left out.
                return string.Format(
                "RolesQuery_PID{0}SB{1}OD{2}"
                , this.HasParentID ? this.ParentID.ToString() : string.Empty
                , this.SortBy
                , this.Order
                );
            }
        }


        #endregion
    }
}
