/*
 * Static entry points that raise the application's hooks for URL rewriting, users, members,
 * groups, roles, online status and content. Each method only forwards its arguments to the
 * matching Execute method on PismireRuntime.Application, which decides the handlers and their
 * order. Callers such as Groups raise a *Pre event before the provider call and the *Updated or
 * *Removed event after it. They pass an ObjectState that tells a creation from an update.
 */
namespace Pismire.Components
{
    //<summary> 
    //事件类
    //</summary> 
    public class PismireEvents
    {
        #region UrlRewrite
        /// <summary>
        /// Forwards the cache key and cache tack of the rewrite configuration that was just loaded.
        /// </summary>
        public static void UrlRewriteConfigLoaded(string cacheKey, HeyCacher.Components.CacheTack cacheTack)
        {
            PismireRuntime.Application.ExecuteUrlRewriteConfigLoaded(cacheKey, cacheTack);
        }

        /// <summary>
        /// Gives handlers the HTTP context before the URL is rewritten, so they can inspect or
        /// change the request first.
        /// </summary>
        public static void UrlRewrittenPre(System.Web.HttpContext httpContext)
        {
            PismireRuntime.Application.ExecuteUrlRewrittenPre(httpContext);
        }
        #endregion

        #region User
        /// <summary>
        /// Raised once a user is known; UserValidated below is a separate notice that fires for
        /// validation.
        /// </summary>
        public static void UserKnown(User user)
        {
            PismireRuntime.Application.ExecuteUserKnown(user);
        }

        public static void UserValidated(User user)
        {
            PismireRuntime.Application.ExecuteUserValidated(user);
        }

        /// <summary>
        /// Pre events run before a change reaches storage and the matching Updated events run after
        /// it; state says whether the change is a creation or an update.
        /// </summary>
        public static void UserUpdatePre(User user, ObjectState state)
        {
            PismireRuntime.Application.ExecuteUserUpdatePre(user, state);
        }

        public static void UserUpdated(User user, ObjectState state)
        {
            PismireRuntime.Application.ExecuteUserUpdated(user, state);
        }

        public static void UserRemoved(User user)
        {
            PismireRuntime.Application.ExecuteUserRemoved(user);
        }
        #endregion

        #region Member
        /// <summary>
        /// Member events follow the same Pre, Updated and Removed pattern as user events.
        /// </summary>
        public static void MemberUpdatePre(Member member, ObjectState state)
        {
            PismireRuntime.Application.ExecuteMemberUpdatePre(member, state);
        }

        public static void MemberUpdated(Member member, ObjectState state)
        {
            PismireRuntime.Application.ExecuteMemberUpdated(member, state);
        }

        public static void MemberRemoved(Member member)
        {
            PismireRuntime.Application.ExecuteMemberRemoved(member);
        }
        #endregion

        #region Group
        /// <summary>
        /// Groups raises GroupUpdatePre and GroupUpdated around its Create and Update calls, and
        /// raises GroupRemoved after a delete.
        /// </summary>
        public static void GroupUpdatePre(Group group, ObjectState state)
        {
            PismireRuntime.Application.ExecuteGroupUpdatePre(group, state);
        }

        public static void GroupUpdated(Group group, ObjectState state)
        {
            PismireRuntime.Application.ExecuteGroupUpdated(group, state);
        }

        public static void GroupRemoved(Group group)
        {
            PismireRuntime.Application.ExecuteGroupRemoved(group);
        }
        #endregion

        #region Role
        /// <summary>
        /// Role events follow the same pattern as group events.
        /// </summary>
        public static void RoleUpdatePre(Role role, ObjectState state)
        {
            PismireRuntime.Application.ExecuteRoleUpdatePre(role, state);
        }

        public static void RoleUpdated(Role role, ObjectState state)
        {
            PismireRuntime.Application.ExecuteRoleUpdated(role, state);
        }

        public static void RoleRemoved(Role role)
        {
            PismireRuntime.Application.ExecuteRoleRemoved(role);
        }
        #endregion

        #region Online
        /// <summary>
        /// Raised before an online record is set; OnlineSeted is the matching event that fires
        /// afterwards.
        /// </summary>
        public static void OnlineSetPre(Online online, ObjectState state)
        {
            PismireRuntime.Application.ExecuteOnlineSetPre(online, state);
        }

        /// <summary>
        /// 在线状态已被设置
        /// </summary>
        /// <param name="online"></param>
        /// <param name="state"></param>
        public static void OnlineSeted(Online online, ObjectState state)
        {
            PismireRuntime.Application.ExecuteOnlineSeted(online, state);
        }

        /// <summary>
        /// 移除在线状态
        /// </summary>
        /// <param name="online"></param>
        public static void OnlineRemoved(Online online)
        {
            PismireRuntime.Application.ExecuteOnlineRemoved(online);
        }

        /// <summary>
        /// 清理在线状态
        /// </summary>
        public static void OnlineClear()
        {
            // Takes no arguments because the clear is not tied to a single record.
            PismireRuntime.Application.ExecuteOnlineClear();
        }
        #endregion

        #region Content
        /// <summary>
        /// Content events also carry the application type; render events carry the post target as
        /// well.
        /// </summary>
        public static void ContentRenderPre(IContent content,  ApplicationType appType, PostTarget target)
        {
            PismireRuntime.Application.ExecuteContentRenderPre(content, appType, target);
        }

        /// <summary>
        /// 处理之前
        /// </summary>
        /// <param name="content"></param>
        /// <param name="state"></param>
        /// <param name="appType"></param>
        public static void ContentProcessPre(IContent content, ObjectState state, ApplicationType appType)
        {
            PismireRuntime.Application.ExecuteContentProcessPre(content, state, appType);
        }

        /// <summary>
        /// 更新之前
        /// </summary>
        /// <param name="content"></param>
        /// <param name="state"></param>
        /// <param name="appType"></param>
        public static void ContentUpdatePre(IContent content, ObjectState state, ApplicationType appType)
        {
            PismireRuntime.Application.ExecuteContentUpdatePre(content, state, appType);
        }

        /// <summary>
        /// 更新之后
        /// </summary>
        /// <param name="content"></param>
        /// <param name="state"></param>
        /// <param name="appType"></param>
        public static void ContentUpdated(IContent content, ObjectState state, ApplicationType appType)
        {
            PismireRuntime.Application.ExecuteContentUpdated(content, state, appType);
        }

        /// <summary>
        /// 删除之后
        /// </summary>
        /// <param name="content"></param>
        /// <param name="appType"></param>
        public static void ContentRemoved(IContent content, ApplicationType appType)
        {
            PismireRuntime.Application.ExecuteContentRemoved(content, appType);
        }
        #endregion
    }
}
