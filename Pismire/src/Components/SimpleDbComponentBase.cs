/*
 * Base for serializable database components that carry an integer ID. The ID can be assigned once
 * through the property or replaced at any time through ChangeID, and CheckMe is the overridable
 * integrity check that subclasses extend or replace.
 */
using System;
using System.Data.SqlClient;
using Pismire.Exceptions;
using Pismire.Utils;


namespace Pismire.Components
{
    /// <summary>
    /// 数据库组件基类能产生数据库的编号.
    /// </summary>
    [Serializable]
    public abstract class SimpleDbComponentBase:IdbComponent
    {
        #region private字段

        private int m_ID=0;

        #endregion


        #region public属性

        /// <summary>
        /// 数据库编号
        /// 仅在编号为0时可以设置.
        /// </summary>
        public int ID
        {
            get{return m_ID;}
            set
            {
                // 0 means unassigned. After ID = 5, a later ID = 7 is silently ignored and ID
                // stays 5.
                if (m_ID == 0)
                {
                    m_ID = value;
                }
            }
        }

        /// <summary>
        /// ID的验证.
        /// </summary>
        /// <param name="id">ID</param>
        public static void ID_Validate(int id)
        {
            // Zero passes; only negative IDs throw.
            if (id < 0)
            {
                throw new Int32InputError("ID", 0, Int32.MinValue);
            }
        }
        #endregion



        #region public方法



        /// <summary>
        /// 改变ID
        /// </summary>
        public void ChangeID(int NewID)
        {
            // Bypasses the write-once rule of the ID setter: ChangeID(7) after ID = 5 gives 7.
            m_ID = NewID;
        }

        /// <summary>
        /// 完整性测试.该组件必须实现测试方法.如果有不合适的属性则抛出异常.
        /// </summary>
        public virtual void CheckMe()
        {
            ID_Validate(m_ID);
        }

        #endregion

    }

}
