/*
 * Exercises roles and permissions through PismireDataProvider.Instance() against the database set
 * up by the shared StandIn fixture. Each test builds its own rows with distinct names, then checks
 * what create, read, partial update and delete return. The constructor must run StandIn.Enter
 * before Instance(), since Enter gives the provider a fresh HttpContext.Current.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Pismire.Components;
using Pismire.Providers;
using Pismire.Querys;
using Xunit;
using SortOrder = Pismire.Components.SortOrder;

namespace SqlDataProvider.Tests
{
    /// <summary>
    /// Roles and permissions through PismireDataProvider.Instance() against the stand-in (whose
    /// fixture creates the schema with CreateDataBase); members, groups, onlines and users go
    /// through the SQL provider in Members.Tests and Passport.Tests.
    /// </summary>
    public class ProviderTests : IClassFixture<StandIn>
    {
        readonly PismireDataProvider db;

        public ProviderTests()
        {
            // xUnit builds a new instance per test, so every test gets its own context before the
            // provider is fetched.
            StandIn.Enter();
            db = PismireDataProvider.Instance();
        }

        [Fact]
        public void RolesAndPermissionChecks()
        {
            Permission post = NewPermission("forum", "post", 1, 0);
            post.Operates.Add(new PermissionOperate { Name = "read", CheckBit = 0 });
            post.Operates.Add(new PermissionOperate { Name = "write", CheckBit = 1 });
            db.CreatePermission(post);
            // Operates come back ordered by CheckBit.
            Assert.Equal(new[] { 0, 1 }, db.GetPermissionOperates(post.ID).ConvertAll(delegate(PermissionOperate o) { return o.CheckBit; }));

            Role role = new Role { Name = "editors", DisplayName = "Editors", Permissions = new Dictionary<string, RolesPermissions>() };
            // The asserts below fit a mask at index CheckPosition (1): the value 1 sets only bit
            // 0, so "read" (bit 0) passes and "write" (bit 1) fails.
            role.Permissions["forum"] = new RolesPermissions { ApplicationName = "forum", Permissions = new byte[] { 0, 1 } };
            db.CreateRole(role);
            Role read = db.GetRole("editors");
            Assert.Equal(new byte[] { 0, 1 }, read.Permissions["forum"].Permissions);
            Assert.Equal(role.ID, db.GetRoles(role.ID).Single().ID);
            Assert.True(db.PermissionCheck(read, new PermissionCheckQuery("forum", "post", 0)));
            Assert.False(db.PermissionCheck(read, new PermissionCheckQuery("forum", "post", 1)));

            // Both members are in group 1 with distinct provider keys 20 and 21, and only editor
            // is linked to the role below.
            Member editor = db.CreateMember(NewMember("Editor", 20, 1)), other = db.CreateMember(NewMember("Other", 21, 1));
            using (SqlConnection cn = new SqlConnection(db.ConnectionString))
            {
                cn.Open();
                // Links the member to the role with raw SQL on rafRolesInMember, which
                // GetRolesIDsInMember then reads back.
                SqlCommand cmd = new SqlCommand("insert into rafRolesInMember (MemberID,RolesID) values (@MemberID,@RolesID)", cn);
                cmd.Parameters.AddWithValue("MemberID", editor.ID);
                cmd.Parameters.AddWithValue("RolesID", role.ID);
                cmd.ExecuteNonQuery();
            }
            Assert.Equal(new[] { role.ID }, db.GetRolesIDsInMember(editor.ID));
            Assert.True(db.PermissionCheck(editor, new PermissionCheckQuery("forum", "post", 0)));
            // other has no role row, so the same check that passes for editor fails.
            Assert.False(db.PermissionCheck(other, new PermissionCheckQuery("forum", "post", 0)));

            // DisplayName changes only in memory: UpdateRole is given just the Permissions field,
            // so the reread still shows "Editors". The new mask 3 sets bits 0 and 1, so "write"
            // now passes.
            role.DisplayName = "not written";
            role.Permissions["forum"].Permissions = new byte[] { 0, 3 };
            db.UpdateRole(role, new[] { db.RoleDbFieldNames.Permissions });
            read = db.GetRole(role.ID);
            Assert.Equal("Editors", read.DisplayName);
            Assert.True(db.PermissionCheck(read, new PermissionCheckQuery("forum", "post", 1)));

            // The role was created without setting ParentID, so a query for parent 0 must include
            // it.
            RolesQuery query = new RolesQuery { ParentID = 0 };
            Assert.Contains(role.ID, db.GetRoleIDs(query));
            // Deleting the role also clears its membership rows, as the empty result for editor
            // shows.
            db.DeleteRole(role);
            Assert.Null(db.GetRole(role.ID));
            Assert.Empty(db.GetRolesIDsInMember(editor.ID));
        }

        [Fact]
        public void Permissions()
        {
            // Builds root, its children second (position 2) and first (position 1) in that order,
            // and leaf under first.
            Permission root = db.CreatePermission(NewPermission("blog", "root", 0, 0));
            Permission second = db.CreatePermission(NewPermission("blog", "second", 2, root.ID));
            Permission first = db.CreatePermission(NewPermission("blog", "first", 1, root.ID));
            Permission leaf = db.CreatePermission(NewPermission("blog", "leaf", 3, first.ID));
            Assert.Equal(first.ID, db.GetPermission("blog", "first").ID);
            Assert.Equal("leaf", db.GetPermission(leaf.ID).Name);

            PermissionQuery query = new PermissionQuery { ParentID = root.ID, Order = SortOrder.Ascending };
            // The ascending result lists first before second even though second was created first.
            Assert.Equal(new[] { first.ID, second.ID }, db.GetPermissionIDs(query));
            Assert.Equal(2, db.GetPermissions(first.ID, second.ID).Count);

            second.Description = "changed";
            db.UpdatePermission(second, new[] { db.PermissionDbFieldNames.Description });
            Assert.Equal("changed", db.GetPermission(second.ID).Description);

            // With true, deleting root also removes leaf, a grandchild, not just direct children.
            db.DeletePermission(root, true);
            Assert.Null(db.GetPermission(root.ID));
            Assert.Null(db.GetPermission(leaf.ID));
        }

        static Member NewMember(string nickName, int userKey, int groupID)
        {
            return new Member { UserProviderName = "pismire", UserProviderKey = userKey, NickName = nickName, GroupID = groupID };
        }

        static Permission NewPermission(string application, string name, int position, int parentID)
        {
            // Operates starts as an empty list so tests can Add operates before CreatePermission.
            return new Permission { ApplicationName = application, Name = name, CheckPosition = position, ParentID = parentID, Operates = new List<PermissionOperate>() };
        }
    }
}
