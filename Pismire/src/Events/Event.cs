/*
 * Defines event-argument types for Pismire events. The base PismireEventArgs carries an
 * ObjectState and an ApplicationType. Each subclass adds one payload, or two for posts and
 * URL-rewrite configuration, and forwards state and type to the base constructor. Every value is
 * set in a constructor and exposed only through getters, so handlers cannot change what the raiser
 * passed.
 */
using System;

using Pismire.Components;

namespace Pismire.Events
{
    public class PismireEventArgs : EventArgs
    {
        private ObjectState _state;
        private ApplicationType _appType;
        public ObjectState State
        {
            get { return _state; }
        }

        public ApplicationType ApplicationType
        {
            get 
            {
                return _appType;
            }
        }
        public PismireEventArgs(ObjectState state, ApplicationType appType)
        {
            _state = state;
            _appType = appType;
        }

        /// <summary>
        /// Parameterless form: state None and application type Unknown, set through the main
        /// constructor.
        /// </summary>
        public PismireEventArgs() : this(ObjectState.None, ApplicationType.Unknown)
        { ;}


    }   

    public class UrlRewrittenEventArgs : PismireEventArgs
    {
        /// <summary>
        /// Stored as the raiser passed it; null is not rejected.
        /// </summary>
        private System.Web.HttpContext m_HttpContext;
        public System.Web.HttpContext HttpContext
        {
            get { return m_HttpContext; }
        }

        public UrlRewrittenEventArgs(ObjectState state, ApplicationType appType, System.Web.HttpContext httpContext) : base(state, appType)
        {
            m_HttpContext = httpContext;
        }
    }

    public class UrlRewriteConfigEventArgs : PismireEventArgs
    {
        private string m_CacheKey;
        public string CacheKey
        {
            get { return m_CacheKey; }
        }

        private HeyCacher.Components.CacheTack m_CacheTack;
        public HeyCacher.Components.CacheTack CacheTack
        {
            get { return m_CacheTack; }
        }

        /// <summary>
        /// Carries both the cache key and the HeyCacher CacheTack, so a handler gets the key
        /// together with the cache instance it belongs to. Neither value is checked for null.
        /// </summary>
        public UrlRewriteConfigEventArgs(ObjectState state, ApplicationType appType, String cacheKey, HeyCacher.Components.CacheTack cacheTack) : base(state, appType)
        {
            m_CacheKey = cacheKey;
            m_CacheTack = cacheTack;
        }
    }

    public class UserEventArgs : PismireEventArgs
    {
        private User m_User;
        public User User
        {
            get { return m_User; }
        }

        /// <summary>
        /// The user is stored as given, with no null check, like the payloads of the sibling
        /// classes.
        /// </summary>
        public UserEventArgs(ObjectState state, ApplicationType appType, User user) : base(state, appType)
        {
            m_User = user;
        }
    }

    public class MemberEventArgs : PismireEventArgs
    {
        private Member m_Member;
        public Member Member
        {
            get { return m_Member; }
        }

        public MemberEventArgs(ObjectState state, ApplicationType appType, Member member) : base(state, appType)
        {
            m_Member = member;
        }
    }

    public class GroupEventArgs : PismireEventArgs
    {
        private Group m_Group;
        public Group Group
        {
            get { return m_Group; }
        }

        public GroupEventArgs(ObjectState state, ApplicationType appType, Group group) : base(state, appType)
        {
            m_Group = group;
        }
    }

    public class RoleEventArgs : PismireEventArgs
    {
        private Role m_Role;
        public Role Role
        {
            get { return m_Role; }
        }

        public RoleEventArgs(ObjectState state, ApplicationType appType, Role role) : base(state, appType)
        {
            m_Role = role;
        }
    }
    
    public class OnlineEventArgs : PismireEventArgs
    {
        private Online m_Online;
        public Online Online
        {
            get { return m_Online; }
        }

        public OnlineEventArgs(ObjectState state, ApplicationType appType, Online online) : base(state, appType)
        {
            m_Online = online;
        }
    }

    public class PostEventArgs : PismireEventArgs
    {

        /// <summary>
        /// Starts as PostTarget.Unknown, but both constructors overwrite it.
        /// </summary>
        private PostTarget m_Target = PostTarget.Unknown;
        public PostTarget Target
        {
            get { return m_Target; }
        }

        private IContent m_Content;
        public IContent Content
        {
            get { return m_Content; }
        }

        /// <summary>
        /// The three-argument form calls the four-argument one with PostTarget.Unknown, so Target
        /// reads Unknown for posts raised this way.
        /// </summary>
        public PostEventArgs(ObjectState state, ApplicationType appType, IContent content) : this(state, appType, PostTarget.Unknown, content)
        { }
        public PostEventArgs(ObjectState state, ApplicationType appType, PostTarget target, IContent content) :
            base(state, appType)
        {
            m_Target = target;
            m_Content = content;
        }
    }
}
