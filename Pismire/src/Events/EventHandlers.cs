/*
 * Delegate types for the group, member, online, post, role, user and URL rewrite events, each
 * taking the sender and its matching event arguments.
 */
namespace Pismire.Events
{
    public delegate void GroupEventHandler(object sender, GroupEventArgs e);

    public delegate void MemberEventHandler(object sender, MemberEventArgs e);

    public delegate void OnlineEventHandler(object sender, OnlineEventArgs e);

    public delegate void PostEventHandler(object sender, PostEventArgs e);

    public delegate void RoleEventHandler(object sender, RoleEventArgs e);

    /// <summary>
    /// This is the one delegate type that takes no sender and no arguments.
    /// </summary>
    public delegate void SystemResetHandler();

    public delegate void UrlRewriteConfigHandler(object sender, UrlRewriteConfigEventArgs e);

    public delegate void UrlRewrittenEventHandler(object sender, UrlRewrittenEventArgs e);

    public delegate void UserEventHandler(object sender, UserEventArgs e);
}
