/*
 * Search criteria for groups: a sort field. Key folds it, with the inherited Order, into one string.
 */
using Pismire;
using Pismire.Components;

namespace Pismire.Querys
{
    /// <summary>
    /// 用户组的搜索情况
    /// </summary>
    public class GroupQuery : QueryBase
    {
        private SortGroupBy m_SortBy = SortGroupBy.GroupOrder;
        /// <summary>
        /// 排序字段
        /// </summary>
        public SortGroupBy SortBy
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

        /// <summary>
        /// 缓存键名
        /// </summary>
        public override string Key
        {
            get
            {
                return string.Format("GroupQuery_SB{0}OD{1}", this.SortBy, this.Order);
            }
        }
    }
}
