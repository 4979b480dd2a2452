/*
 * Holds the filters for a member search and builds a cache key from them. Each filter has a Has
 * flag that says whether it narrows the search: nickname when it is not blank, group when it is
 * positive, sex and wedlock when they are not UnKnow, and add date when either bound has moved
 * from its default. Key joins every filter value with SortBy and the inherited Order, so queries
 * with equal values get equal keys.
 */
using System;
using System.Data.SqlClient;
using Pismire.Components;
using Pismire.Utils;
using Pismire;
using Caltenix;

namespace Pismire.Querys
{
    public class MemberQuery: QueryBase
    {
        public override string Key
        {
            // Arguments are positional, and NickNameIsLike is argument 8 but sits right after the
            // nickname. For example, NickName "ab", NickNameIsLike true and GroupID 3 give a key
            // that starts "MemberQuery_NNabNNITrueGI3SX".
            get { return string.Format("MemberQuery_NN{0}NNI{8}GI{1}SX{2}WL{3}ADS{4}ADE{5}SB{6}OD{7}", NickName,GroupID, Sex, Wedlock, AddDateStart,AddDateEnd, SortBy,Order, NickNameIsLike); }
        }

        #region Properties
        /// <summary>
        /// 会员呢称
        /// </summary>
        private string m_NickName;
        public string NickName
        {
            get { return m_NickName; }
            set { m_NickName = value; }
        }
        /// <summary>
        /// A whitespace-only nickname counts as no nickname.
        /// </summary>
        public bool HasNickName
        {
            get
            {
                if (NickName != null && NickName.Trim().Length > 0)
                {
                    return true;
                }
                return false;
            }
        }

        //NickName 是否完整匹配
        private bool m_NickNameIsLike;
        public bool NickNameIsLike
        {
            get { return m_NickNameIsLike; }
            set { m_NickNameIsLike = value; }
        }

        /// <summary>
        /// 会员组
        /// </summary>
        private int m_GroupID;
        public int GroupID
        {
            get { return m_GroupID; }
            set { m_GroupID = value; }
        }
        /// <summary>
        /// Zero or a negative ID means any group.
        /// </summary>
        public bool HasGroupID
        {
            get
            {
                if (GroupID > 0)
                {
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// 性别
        /// </summary>
        private Sex m_Sex;
        public Sex Sex
        {
            get { return m_Sex; }
            set { m_Sex = value; }
        }
        public bool HasSex
        {
            get
            {
                if (Sex != Components.Sex.UnKnow)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 是否已婚
        /// </summary>
        private Wedlock m_Wedlock;
        public Wedlock Wedlock
        {
            get { return m_Wedlock; }
            set { m_Wedlock = value; }
        }
        public bool HasWedlock
        {
            get
            {
                if (Wedlock != Components.Wedlock.UnKnow)
                {
                    return true;
                }
                return false;
            }
        }

        //查询开始时间
        private DateTime m_AddDateStart = Caltenix.Convert.MixDateTime;
        /// <summary>
        /// The defaults are MixDateTime and MaxDateTime, so a new query has no date filter. Moving
        /// the start later or the end earlier turns the filter on, while values outside the
        /// defaults do not.
        /// </summary>
        public bool HasAddDate
        {
            get
            {
                return m_AddDateStart > Caltenix.Convert.MixDateTime || m_AddDateEnd < Caltenix.Convert.MaxDateTime;
            }
        }
        public DateTime AddDateStart
        {
            get { return m_AddDateStart; }
            set { m_AddDateStart = value; }
        }

        //查询终止时间
        private DateTime m_AddDateEnd = Caltenix.Convert.MaxDateTime;
        public DateTime AddDateEnd
        {
            get { return m_AddDateEnd; }
            set { m_AddDateEnd = value; }
        }

        //排序依据
        private SortMemberBy m_SortBy = SortMemberBy.AddTime;
        /// <summary>
        /// Results sort by AddTime unless SortBy is set.
        /// </summary>
        public SortMemberBy SortBy
        {
            get { return m_SortBy; }
            set { m_SortBy = value; }
        }
        #endregion
    }
}
