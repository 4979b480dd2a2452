/*
 * Tests permissions and the checks built on them. A permission belongs to an application type and
 * carries a CheckPosition and a list of operates, each with a CheckBit; roles grant permissions
 * through a byte array per application. NewPermission creates and saves a Forum permission, and
 * Grant wraps bytes into the per-application dictionary a role holds. The tests cover CRUD with
 * child permissions and operates, checks for roles and members, default and anonymous roles, and
 * the rules Roles applies to the bytes it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pismire;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Providers;
using Pismire.Querys;
using Xunit;

namespace MembersTests
{
    [Collection("site")]
    public class PermissionTests
    {
        public PermissionTests() { Site.Enter(); }

        static Permission NewPermission(string name, int position, int parentID, params string[] operates)
        {
            Permission permission = new Permission();
            permission.ApplicationName = "Forum";
            permission.Name = name;
            permission.CheckPosition = position;
            permission.ParentID = parentID;
            permission.Operates = new List<PermissionOperate>();
            // An operate's index in the argument list becomes its CheckBit, so the first operate
            // named is bit 0.
            for (int bit = 0; bit < operates.Length; bit++)
            {
                PermissionOperate operate = new PermissionOperate();
                operate.Name = operates[bit];
                operate.CheckBit = bit;
                permission.Operates.Add(operate);
            }
            // Saved here, so the returned permission already has the ID that a child needs as its
            // parent.
            Permissions.Create(permission);
            return permission;
        }

        static Dictionary<string, RolesPermissions> Grant(string application, params byte[] bytes)
        {
            RolesPermissions item = new RolesPermissions();
            item.ApplicationName = application;
            item.Permissions = bytes;
            return new Dictionary<string, RolesPermissions> { { application, item } };
        }

        [Fact]
        public void PermissionsCreateGetListUpdateDelete()
        {
            Permission post = NewPermission("Post", 1, 0, "read", "write");
            Permission reply = NewPermission("Reply", 2, post.ID);
            Assert.Equal("Post", Permissions.GetPermission(post.ID).Name);
            Assert.Equal(reply.ID, Permissions.GetPermission("Forum", "Reply").ID);
            Assert.Null(Permissions.GetPermission("Forum", "Nope"));
            Assert.Equal(reply.ID, Permissions.GetPermission(post.ID).ChildPermissions.Single().ID);
            Assert.Equal(new[] { 0, 1 }, Permissions.GetPermissionOperates(post.ID).ConvertAll(delegate(PermissionOperate o) { return o.CheckBit; }));
            PermissionQuery query = new PermissionQuery();
            query.ApplicationName = "Forum";
            query.SortBy = SortPermissionBy.CheckPosition;
            // Sorted by CheckPosition, the expected list puts reply (position 2) before post
            // (position 1).
            Assert.Equal(new[] { reply.ID, post.ID }, Permissions.GetPermissions(query).ConvertAll(delegate(Permission p) { return p.ID; }));

            reply.Description = "Replies";
            Permissions.Update(reply);
            PismirePermission.Cache.Remove(reply.ID);
            Assert.Equal("Replies", Permissions.GetPermission(reply.ID).Description);
            // Removing the second operate and updating the permission removes it from storage too;
            // only read remains.
            post.Operates.RemoveAt(1);
            Permissions.Update(post);
            Assert.Equal("read", Permissions.GetPermissionOperates(post.ID).Single().Name);

            // With true, the child permission is deleted along with its parent.
            Permissions.Delete(post, true);
            Assert.Null(Permissions.GetPermission(post.ID));
            Assert.Null(Permissions.GetPermission(reply.ID));
        }

        [Fact]
        public void PermissionChecks()
        {
            Permission topic = NewPermission("Topic", 1, 0, "read", "write");
            Permission vote = NewPermission("Vote", 2, 0, "cast");
            Role role = GroupRoleTests.NewRole("Posters", 0);
            // The role's byte at a permission's CheckPosition holds a bit for each operate's CheckBit.
            role.Permissions = Grant("Forum", 0, 1, 1);
            Roles.Create(role);
            // The bytes are 0, 1, 1. Topic sits at position 1, whose byte 1 has only bit 0 set, so
            // read passes and write fails. Vote at position 2 also reads 1, so cast passes. Blog
            // has no entry, so it fails.
            Assert.True(Roles.PermissionCheck(role, new PermissionCheckQuery("Forum", "Topic", 0)));
            Assert.False(Roles.PermissionCheck(role, new PermissionCheckQuery("Forum", "Topic", 1)));
            Assert.True(Roles.PermissionCheck(role, new PermissionCheckQuery("Forum", "Vote", 0)));
            Assert.False(Roles.PermissionCheck(role, new PermissionCheckQuery("Blog", "Topic", 0)));

            // Byte 2 at position 1 sets only bit 1: write is granted and read is not.
            role.Permissions = Grant("Forum", 0, 2, 1);
            Roles.Update(role, PismireDataProvider.Instance().RoleDbFieldNames.Permissions);
            Assert.False(Roles.PermissionCheck(role, new PermissionCheckQuery("Forum", "Topic", 0)));
            Assert.True(Roles.PermissionCheck(role, new PermissionCheckQuery("Forum", "Topic", 1)));

            // A member has what one of its roles has; the anonymous member what the anonymous roles have.
            PismireRuntime.CurrentSiteSettings.DefaultRolesID = new[] { role.ID };
            Member member = Members.Create(MemberTests.NewMember("Paula", MemberTests.NewUser("paula"), 1), true);
            // The member has no roles of its own, so it takes the default role and its write on
            // Topic. The anonymous member, while no anonymous roles are set, does not.
            Assert.True(Members.PermissionCheck(member, new PermissionCheckQuery("Forum", "Topic", 1)));
            Assert.False(Members.PermissionCheck(Members.GetAnonymousMember(), new PermissionCheckQuery("Forum", "Topic", 1)));
            PismireRuntime.CurrentSiteSettings.AnonymousRolesID = new[] { role.ID };
            Assert.True(Members.PermissionCheck(Members.GetAnonymousMember(), new PermissionCheckQuery("Forum", "Topic", 1)));
            PismireRuntime.CurrentSiteSettings.AnonymousRolesID = null;

            // Role permissions are the role's own, name a known application type and reach every CheckPosition.
            role.Permissions = Grant("Nope", 0, 1, 1);
            Assert.Throws<PismireException>(delegate { Roles.Create(role); });
            // A single byte covers only position 0, short of Topic at 1 and Vote at 2.
            role.Permissions = Grant("Forum", 1);
            Assert.Throws<PismireException>(delegate { Roles.Create(role); });
            role.Permissions = Grant("All", 0, 1, 1);
            role.Permissions["All"].RolesID = role.ID + 1;
            Assert.Throws<PismireException>(delegate { Roles.Update(role); });
            Permissions.Delete(topic, false);
            Permissions.Delete(vote, false);
        }
    }
}
