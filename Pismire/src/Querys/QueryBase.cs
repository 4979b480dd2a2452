/*
 * Common paging and ordering settings for search criteria objects. Subclasses supply Key, a string
 * built from their own criteria. They inherit a start offset, a page size, a sort direction and a
 * record-count switch, and the setters quietly normalise out-of-range input instead of throwing.
 */
using System;
using Pismire;
using Pismire.Components;

namespace Pismire.Querys
{
    /// <summary>
    /// 表示与查询相关的属性的种类
    /// </summary>
    public abstract class QueryBase
    {
        /// <summary>
        /// 赋以实际意义的名称
        /// </summary>
        public abstract string Key
        {
            get;
        }

        /// <summary>
        /// 是否读取查询记录数-必须有
        /// 用于判断是否生成记录数的获取一起。如果您决定使用低的负载分页比在SQL语句和该属性设置为false。
        /// </summary>
        private bool m_ReadRecordCount = false;
        /// <summary>
        /// Defaults to false, so a caller must set it to ask for a total record count alongside the
        /// page of results.
        /// </summary>
        public bool ReadRecordCount
        {
            get
            {
                return m_ReadRecordCount;
            }
            set
            {
                m_ReadRecordCount = value;
            }
        }

        /// <summary>
        /// 出查询结果的顺序的第一个记录
        /// </summary>
        private int m_FirstResult = 0;
        public int FirstResult
        {
            get
            {
                return m_FirstResult;
            }
            set
            {
                // Negative offsets are clamped rather than rejected: setting -5 stores 0, so the
                // getter never returns a negative start.
                if (value < 0)
                {
                    m_FirstResult = 0;
                }
                else
                {
                    m_FirstResult = value;
                }
            }
        }

        /// <summary>
        /// 最大查询记录数
        /// </summary>
        private int m_MaxResults = 20;
        public int MaxResults
        {
            get
            {
                return m_MaxResults;
            }
            set
            {
                // A negative size turns into no practical limit: -1 stores Int32.MaxValue. Zero is
                // kept as 0, and the default page size is 20.
                if (value < 0)
                {
                    m_MaxResults = Int32.MaxValue;
                }
                else
                {
                    m_MaxResults = value;
                }
            }
        }

        /// <summary>
        /// 在查询结果是否按降序排序-可选
        /// </summary>
        private SortOrder m_Order = SortOrder.Descending;
        /// <summary>
        /// Descending unless set otherwise.
        /// </summary>
        public SortOrder Order
        {
            get
            {
                return m_Order;
            }
            set
            {
                m_Order = value;
            }
        }
    }
}
