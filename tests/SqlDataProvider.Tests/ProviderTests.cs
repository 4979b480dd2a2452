using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Passport;
using Pismire.Providers;
using Pismire.Querys;
using Xunit;
using SortOrder = Pismire.Components.SortOrder;

namespace SqlDataProvider.Tests
{
    /// <summary>
    /// Each group of SQL data provider calls through PismireDataProvider.Instance() against the
    /// stand-in, then the query filters and paging.
    /// </summary>
    public class ProviderTests : IClassFixture<StandIn>
    {
        readonly PismireDataProvider db;

        public ProviderTests()
        {
            StandIn.Enter();
            db = PismireDataProvider.Instance();
        }

        [Fact]
        public void Users()
        {
            Assert.Null(Pismire.Passport.Users.GetUser("nobody"));
            User ann = db.CreateUser(NewUser("Ann")), bob = db.CreateUser(NewUser("Bob"));
            Assert.Equal(ann.ProviderUserKey, db.GetUser("pismire", "ANN", false).ProviderUserKey);
            Assert.Equal("Bob", db.GetUserByEmail("pismire", "bob@Example.com", false).UserName);
            Assert.True(db.GetUser("pismire", bob.ProviderUserKey, true).LastActivityDate > DateTime.Now.AddMinutes(-1));
            Assert.Equal("Bob", db.GetUsers((int)bob.ProviderUserKey).Single().UserName);

            ann.Email = "ann2@example.com";
            ann.Comment = "not written";
            db.UpdateUser(ann, new[] { "Email" });
            Assert.Equal("Ann comment", db.GetUserByEmail("pismire", "ANN2@example.com", false).Comment);

            UserQuery query = new UserQuery { IsApproved = QueryBoolComparison.True, Email = "@example.com", EmailIsLike = true, SortBy = SortUsersBy.Username, Order = SortOrder.Ascending };
            Assert.Equal(new[] { ann.ProviderUserKey, bob.ProviderUserKey }, db.GetUserKeys(query).Cast<object>());

            db.DeleteUser(bob, true);
            Assert.Null(db.GetUser("pismire", "bob", false));
        }

        [Fact]
        public void Members()
        {
            Member a = db.CreateMember(NewMember("Alpha", 1, 1)), b = db.CreateMember(NewMember("Beta", 2, 1));
            Assert.Equal("Beta", db.GetMember(b.ID).NickName);
            Assert.Equal(a.ID, db.GetMember("Alpha").ID);
            Assert.Equal(b.ID, db.GetMember("pismire", 2).ID);
            Assert.Equal(2, db.GetMembers(a.ID, b.ID).Count);
            Assert.Throws<PismireException>(() => db.AddCheckForLocal("Alpha"));
            db.AddCheckForLocal("Gamma");

            a.GroupID = 7;
            a.QQ = "12345";
            db.UpdateMember(a, new[] { db.MemberDbFieldNames.GroupID });
            Assert.Equal("7", db.GetMember(a.ID).GroupID + db.GetMember(a.ID).QQ);

            db.DeleteMember(b);
            Assert.Null(db.GetMember(b.ID));
        }

        [Fact]
        public void Groups()
        {
            Group one = db.CreateGroup(NewGroup("One", 2)), two = db.CreateGroup(NewGroup("Two", 1));
            Assert.Equal("One", db.GetGroup(one.ID).Name);
            two.Description = "second";
            db.UpdateGroup(two, new string[0]);
            Assert.Equal("second", db.GetGroup(two.ID).Description);

            GroupQuery query = new GroupQuery { Order = SortOrder.Ascending, ReadRecordCount = true };
            int count;
            Assert.Equal(new[] { "Two", "One" }, db.GetGroups(query, out count).Select(g => g.Name));
            Assert.Equal(2, count);

            Member member = db.CreateMember(NewMember("Delta", 9, one.ID));
            db.DeleteGroup(one, two);
            Assert.Null(db.GetGroup(one.ID));
            Assert.Equal(two.ID, db.GetMember(member.ID).GroupID);
        }

        [Fact]
        public void RolesAndPermissionChecks()
        {
            Permission post = NewPermission("forum", "post", 1, 0);
            post.Operates.Add(new PermissionOperate { Name = "read", CheckBit = 0 });
            post.Operates.Add(new PermissionOperate { Name = "write", CheckBit = 1 });
            db.CreatePermission(post);
            Assert.Equal(new[] { 0, 1 }, db.GetPermissionOperates(post.ID).Select(o => o.CheckBit));

            Role role = new Role { Name = "editors", DisplayName = "Editors", Permissions = new Dictionary<string, RolesPermissions>() };
            role.Permissions["forum"] = new RolesPermissions { ApplicationName = "forum", Permissions = new byte[] { 0, 1 } };
            db.CreateRole(role);
            Role read = db.GetRole("editors");
            Assert.Equal(new byte[] { 0, 1 }, read.Permissions["forum"].Permissions);
            Assert.Equal(role.ID, db.GetRoles(role.ID).Single().ID);
            Assert.True(db.PermissionCheck(read, new PermissionCheckQuery("forum", "post", 0)));
            Assert.False(db.PermissionCheck(read, new PermissionCheckQuery("forum", "post", 1)));

            Member editor = db.CreateMember(NewMember("Editor", 20, 1)), other = db.CreateMember(NewMember("Other", 21, 1));
            using (SqlConnection cn = new SqlConnection(db.ConnectionString))
            {
                cn.Open();
                new SqlCommand("insert into rafRolesInMember (MemberID,RolesID) values (" + editor.ID + "," + role.ID + ")", cn).ExecuteNonQuery();
            }
            Assert.Equal(new[] { role.ID }, db.GetRolesIDsInMember(editor.ID));
            Assert.True(db.PermissionCheck(editor, new PermissionCheckQuery("forum", "post", 0)));
            Assert.False(db.PermissionCheck(other, new PermissionCheckQuery("forum", "post", 0)));

            role.DisplayName = "not written";
            role.Permissions["forum"].Permissions = new byte[] { 0, 3 };
            db.UpdateRole(role, new[] { db.RoleDbFieldNames.Permissions });
            read = db.GetRole(role.ID);
            Assert.Equal("Editors", read.DisplayName);
            Assert.True(db.PermissionCheck(read, new PermissionCheckQuery("forum", "post", 1)));

            RolesQuery query = new RolesQuery { ParentID = 0 };
            Assert.Contains(role.ID, db.GetRoleIDs(query));
            db.DeleteRole(role);
            Assert.Null(db.GetRole(role.ID));
            Assert.Empty(db.GetRolesIDsInMember(editor.ID));
        }

        [Fact]
        public void Permissions()
        {
            Permission root = db.CreatePermission(NewPermission("blog", "root", 0, 0));
            Permission second = db.CreatePermission(NewPermission("blog", "second", 2, root.ID));
            Permission first = db.CreatePermission(NewPermission("blog", "first", 1, root.ID));
            Permission leaf = db.CreatePermission(NewPermission("blog", "leaf", 3, first.ID));
            Assert.Equal(first.ID, db.GetPermission("blog", "first").ID);
            Assert.Equal("leaf", db.GetPermission(leaf.ID).Name);

            PermissionQuery query = new PermissionQuery { ParentID = root.ID, Order = SortOrder.Ascending };
            Assert.Equal(new[] { first.ID, second.ID }, db.GetPermissionIDs(query));
            Assert.Equal(2, db.GetPermissions(first.ID, second.ID).Count);

            second.Description = "changed";
            db.UpdatePermission(second, new[] { db.PermissionDbFieldNames.Description });
            Assert.Equal("changed", db.GetPermission(second.ID).Description);

            db.DeletePermission(root, true);
            Assert.Null(db.GetPermission(root.ID));
            Assert.Null(db.GetPermission(leaf.ID));
        }

        [Fact]
        public void Onlines()
        {
            Group group = db.CreateGroup(NewGroup("Visitors", 5));
            Assert.Null(Pismire.Passport.Users.GetUser("nobody"));
            Member ann = db.CreateMember(NewMember("OnAnn", (int)db.CreateUser(NewUser("OnAnn")).ProviderUserKey, group.ID));
            Member guest = db.CreateMember(NewMember("OnGuest", (int)db.CreateUser(NewUser("OnGuest")).ProviderUserKey, group.ID));
            Online a = db.SetOnline(NewOnline("s1", ann.ID, false)), b = db.SetOnline(NewOnline("s2", guest.ID, true));
            a.LocationText = "moved";
            db.SetOnline(a);
            Assert.Equal("moved", db.GetOnline(a.ID).LocationText);
            Assert.Equal("s2", db.GetOnlineByMemberID(guest.ID).SessionID);

            OnileQuery query = new OnileQuery();
            Assert.Equal(a.ID, db.GetOnlines(query, out int count).Single().ID);
            query.IsAnonymous = QueryBoolComparison.True;
            Assert.Equal(b.ID, db.GetOnlines(query, out count).Single().ID);

            query.IsAnonymous = QueryBoolComparison.Any;
            db.SetOnline(NewOnline("s1", ann.ID, false));
            Assert.Equal(2, db.OnlineRecordCount(query));
            b.LastActivityTime = DateTime.Now.AddMinutes(-40);
            db.SetOnline(b);
            db.OnlineClear(30);
            Assert.Null(db.GetOnline("s2"));
            Assert.Equal(1, db.OnlineRecordCount(query));
        }

        [Fact]
        public void MemberQueryFiltersAndPages()
        {
            DateTime start = new DateTime(2020, 1, 1);
            for (int i = 0; i < 5; i++)
            {
                Member member = NewMember("Page" + i, 100 + i, 50);
                member.Sex = i % 2 == 0 ? Sex.Man : Sex.Female;
                member.AddTime = start.AddDays(i);
                db.CreateMember(member);
            }
            MemberQuery query = new MemberQuery { GroupID = 50, NickName = "page", NickNameIsLike = true, Order = SortOrder.Ascending, FirstResult = 1, MaxResults = 2, ReadRecordCount = true };
            int count;
            Assert.Equal(new[] { "Page1", "Page2" }, db.GetMembers(query, out count).Select(m => m.NickName));
            Assert.Equal(5, count);

            query.Sex = Sex.Man;
            query.AddDateStart = start.AddDays(1);
            query.Order = SortOrder.Descending;
            Assert.Equal(new[] { "Page4", "Page2" }, db.GetMemberIDs(query).Select(id => db.GetMember(id).NickName));
        }

        static User NewUser(string name)
        {
            return new User("pismire", null) { UserName = name, Password = "secret", PasswordFormat = "noencode", Email = name.ToLower() + "@example.com", Comment = name + " comment", IsApproved = true, CreationDate = DateTime.Now };
        }

        static Member NewMember(string nickName, int userKey, int groupID)
        {
            return new Member { UserProviderName = "pismire", UserProviderKey = userKey, NickName = nickName, GroupID = groupID };
        }

        static Group NewGroup(string name, int order)
        {
            return new Group { Name = name, GroupOrder = order };
        }

        static Permission NewPermission(string application, string name, int position, int parentID)
        {
            return new Permission { ApplicationName = application, Name = name, CheckPosition = position, ParentID = parentID, Operates = new List<PermissionOperate>() };
        }

        static Online NewOnline(string sessionID, int memberID, bool anonymous)
        {
            return new Online(sessionID, memberID, "home", "/") { IsAnonymous = anonymous };
        }
    }
}
