/*
 * Base class for persisted entities. It keeps the primary key, the creation time and the
 * modification time, and each has a static validator. CheckMe runs the validators in that order
 * and stops at the first exception. Subclasses override CheckMe, as RolesPermissions does, to
 * check their own fields.
 */
using System;
using System.Data.Common;

using HeyCacher.Components.Expirations;

namespace Pismire.Components
{

    #region 空间的结构单元
    [Serializable]
    public abstract class dbComponentBase : IdbComponent
    {
        /// <summary>
        /// 此实体的主键ID
        /// </summary>
        private int m_ID = 0;
        public int ID
        {
            get { return m_ID; }
            // The setter writes only while the ID is still 0. Setting 5 and then 7 leaves 5. Only
            // ChangeID can replace an ID once it is set.
            set
            {
                if (m_ID == 0)
                {
                    m_ID = value;
                }
            }
        }
        public static void ID_Validate(int id)
        {
            // Zero passes, which is the value a new entity starts with.
            if (id < 0)
            {
                throw new Exceptions.Int32InputError("ID", 1, int.MinValue);
            }
        }

        /// <summary>
        /// 此实体增加时间
        /// </summary>
        private DateTime m_AddTime = DateTime.MinValue;
        public DateTime AddTime
        {
            get { return m_AddTime; }
            set { m_AddTime = value; }
        }
        public static void AddTime_Validate(DateTime addTime)
        {
            if (addTime < Caltenix.Convert.MixDateTime || addTime > Caltenix.Convert.MaxDateTime)
            {
                throw new Exceptions.DateTimeInputError(Pismire.Utils.ResourceManager.GetString("AddTime") + "(AddTime)", addTime, Caltenix.Convert.MixDateTime, Caltenix.Convert.MaxDateTime);
            }
        }

        /// <summary>
        /// 此实体修改时间
        /// </summary>
        private DateTime m_UpdateTime = DateTime.MinValue;
        public DateTime UpdateTime
        {
            get { return m_UpdateTime; }
            set { m_UpdateTime = value; }
        }
        public static void UpdateTime_Validate(DateTime updateTime)
        {
            if (updateTime < Caltenix.Convert.MixDateTime || updateTime > Caltenix.Convert.MaxDateTime)
            {
                throw new Exceptions.DateTimeInputError(Pismire.Utils.ResourceManager.GetString("UpdateTime") + "(UpdateTime)", updateTime, Caltenix.Convert.MixDateTime, Caltenix.Convert.MaxDateTime);
            }
        }

        #region 实例方法

        /// <summary>
        /// Unlike the ID setter, this overwrites the key no matter what its current value is.
        /// </summary>
        public void ChangeID(int newID)
        {
            m_ID = newID;
        }

        public virtual void CheckMe()
        {
            dbComponentBase.ID_Validate(this.m_ID);
            dbComponentBase.AddTime_Validate(this.m_AddTime);
            dbComponentBase.UpdateTime_Validate(this.m_UpdateTime);
        }
        #endregion
    }
    #endregion
}
