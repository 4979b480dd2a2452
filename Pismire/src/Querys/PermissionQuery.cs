/*
 * Search criteria for permissions: an optional parent filter, an optional application name and a
 * sort field. Key folds them, with the inherited Order, into one string.
 */
using Pismire;
using Pismire.Components;

namespace Pismire.Querys
{
    /// <summary>
    /// 权限的搜索情况
    /// </summary>
    public class PermissionQuery : QueryBase
    {
        private int m_ParentID;
        private bool m_HasParentID = false;
        /// <summary>
        /// 父权限ID, 负数表示不按父权限查询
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
                m_HasParentID = (value >= 0);
            }
        }

        /// <summary>
        /// 查询是否指定父权限
        /// </summary>
        public bool HasParentID
        {
            get
            {
                return m_HasParentID;
            }
        }

        private string m_ApplicationName;
        /// <summary>
        /// 应用程序名称, 空表示全部
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return m_ApplicationName;
            }
            set
            {
                m_ApplicationName = value;
            }
        }

        /// <summary>
        /// 查询是否指定应用程序
        /// </summary>
        public bool HasApplicationName
        {
            get
            {
                return !string.IsNullOrEmpty(m_ApplicationName);
            }
        }

        private SortPermissionBy m_SortBy = SortPermissionBy.CheckPosition;
        /// <summary>
        /// 排序字段
        /// </summary>
        public SortPermissionBy SortBy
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
                return string.Format("PermissionQuery_PID{0}AN{1}SB{2}OD{3}"
                    , this.HasParentID ? this.ParentID.ToString() : string.Empty
                    , this.ApplicationName
                    , this.SortBy
                    , this.Order);
            }
        }
    }
}
