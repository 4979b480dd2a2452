/*
 * Abstract contract for member storage, built on the provider model from
 * System.Configuration.Provider. Concrete subclasses implement lookup by ID, nickname or an
 * external provider's user key, paged searching with a total count, creation, field-level updates,
 * deletion, upload and daily-activity bookkeeping, permission checks and role loading. The one
 * concrete method, GetAnonymousMember, assembles a guest member from the current site settings
 * without going to storage.
 */
using System;
using System.Configuration.Provider;
using System.Security.Permissions;
using System.Collections.Generic;
using Pismire.Helper;
using Pismire.Exceptions;
using Pismire.Components;
using Pismire.Querys;
using Pismire.Passport;

namespace Pismire.Providers
{
    /// <summary>
    /// 会员提供者抽象类
    /// </summary>

    public abstract class MemberProvider : ProviderBase
    {
        /// <summary>
        /// Column-name holder for the Member table, supplied by each implementation.
        /// </summary>
        public abstract Member.DbFieldName DbFieldName{ get;}

        #region 成员会员
        /// <summary>
        /// 根据/会员ID的获取一个会员
        /// </summary>
        /// <param name="memberID">会员</param>
        /// <returns>会员</returns>
        public abstract Member GetMember(int memberID);

        /// <summary>
        /// 通过成员昵称的获取一个成员
        /// </summary>
        /// <param name="nickName">会员的昵称</param>
        /// <returns>会员</returns>
        public abstract Member GetMember(string nickName);

        /// <summary>
        /// 会员标识获取一个成员从一个给定的提供者
        /// </summary>
        /// <param name="providerName">供应商名称的会员获取</param>
        /// <param name="providerUserKey">密钥从指定/用户提供者的会员</param>
        /// <returns>会员</returns>
        public abstract Member GetMember(string providerName, object providerUserKey);

        /// <summary>
        /// 返回列表的成员从列表的成员的匹配成员条件
        /// </summary>
        /// <param name="query">成员查询条件被返回到指定的会员名单</param>
        /// <param name="recordCount">搜索条件满足</param>
        /// <returns>会员列表中包含的成员ID</returns>
        public abstract List<Member> GetMembers(MemberQuery query, out int recordCount);

        #endregion


        #region 创建、更新和删除成员

        /// <summary>
        /// 在此词的成员登录时使用，这个词的成员登录的时候使用，如果你需要新功能登录做到这一

        /// </summary>
        /// <param name="nickName">会员的昵称</param>
        public abstract void AddCheckForLocal(string nickName);

        /// <summary>
        /// 创建会员

        /// </summary>
        /// <param name="member">一个新的会员对象与会员的高级创建</param>
        /// <param name="createPassport">如果是真的护照帐户将创建在一起,如果是假的,护照帐户将要创建的护照，将不会创建在一起</param>
        /// <returns>成员,如果出现故障,它将返回null</returns>
        public abstract Member Create(Member member, bool createPassport);

        /// <summary>
        /// 更新会员成员，个人和字段都可以更新。
        /// </summary>
        /// <param name="member">添加变化更新的成员成员</param>
        /// <param name="updateFields">一个成团领导数组更新，如果有多个领域，他们将不会被讨论。</param>
        /// <returns>成员,如果失败将返回空值</returns>
        public abstract Member Update(Member member, params string[] updateFields);

        /// <summary>
        /// 删除成员，你往往会收到删除提示地区
        /// </summary>
        /// <param name="member">成员需要删除的成员</param>
        public abstract void Delete(Member member);

        #endregion



        #region 成员个人资料

        /// <summary>
        /// 更新会员上传的信息
        /// </summary>
        /// <param name="member">添加成员倡导成员</param>
        /// <param name="uploadSize">通知大小上传文件</param>
        /// <param name="isDelete">分红无论是否删除了</param>
        public abstract void UpdateUploadInfo(Member member, int uploadSize, bool isDelete);

        /// <summary>
        /// 更新会员个人资料。
        /// </summary>
        /// <param name="member">添加的活动倡导成员</param>
        public abstract void UpdateTodayInfo(Member member);
        #endregion



        #region 会员权限检查

        /// <summary>
        /// 核准发言的核准查询许可
        /// </summary>
        /// <param name="member">成员核准成员</param>
        /// <param name="query">批准许可查询</param>
        /// <returns>是否批准了</returns>
        public abstract bool PermissionCheck(Member member, PermissionCheckQuery query);

        #endregion



        #region 成员会员的作用

        /// <summary>
        /// 获取会员成员作中获得ID的成员角色对象。由于表的角色和角色表的关系在内部获得它，公众的看待中心并没有这样做。
        /// </summary>
        /// <param name="memberID">成员的头衔与答辩的任务</param>
        /// <param name="isAnonymous">是匿名用户</param>
        /// <returns>成员名单成员角色</returns>
        internal abstract List<Role> GetRolesInMember(int memberID, bool isAnonymous);

        #endregion


        /// <summary>
        /// 取得匿名成员成员
        /// </summary>
        /// <returns>成员</returns>



        public virtual Member GetAnonymousMember()
        {
            // Built fresh on every call with nothing cached, so two calls return different
            // objects.
            Member Info = new Member();

            // A new random Guid each time, so no two anonymous members share a user key. The
            // provider name comes from Users.Provider.
            Info.User = new User(Users.Provider.Name, Guid.NewGuid());
            // Nickname, group and roles are all read from CurrentSiteSettings at call time, so
            // changes to those settings show up in later anonymous members.
            Info.NickName = PismireRuntime.CurrentSiteSettings.AnonymousNickName;
            Info.GroupID = PismireRuntime.CurrentSiteSettings.AnonymousGroupID;
            // The configured role ID list is resolved into Role objects through Roles.GetRoles.
            Info.Roles = Roles.GetRoles(PismireRuntime.CurrentSiteSettings.AnonymousRolesID);

            // Only User, NickName, GroupID and Roles are filled in; every other Member field keeps
            // its constructor default.
            return Info;
        }
    }
}
