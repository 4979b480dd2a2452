using System.Collections.Generic;
using Pismire.Components;
using Pismire.Querys;
using Xunit;

namespace Pismire.Tests
{
    public class QueryTests
    {
        [Fact]
        public void PagingIsNormalised()
        {
            RolesQuery query = new RolesQuery();
            Assert.Equal(20, query.MaxResults);
            Assert.Equal(SortOrder.Descending, query.Order);
            Assert.False(query.ReadRecordCount);
            query.FirstResult = -5;
            query.MaxResults = -1;
            Assert.Equal(0, query.FirstResult);
            Assert.Equal(int.MaxValue, query.MaxResults);
            query.MaxResults = 0;
            Assert.Equal(0, query.MaxResults);
        }

        [Fact]
        public void KeysFoldCriteriaButNotPaging()
        {
            RolesQuery roles = new RolesQuery();
            string key = roles.Key;
            roles.FirstResult = 40;
            roles.MaxResults = 10;
            Assert.Equal(key, roles.Key);
            roles.ParentID = 3;
            roles.SortBy = SortRolesBy.UpdateTime;
            Assert.Equal("RolesQuery_PID3SBUpdateTimeODDescending", roles.Key);

            GroupQuery groups = new GroupQuery();
            key = groups.Key;
            groups.Order = SortOrder.Ascending;
            Assert.NotEqual(key, groups.Key);

            OnileQuery onlines = new OnileQuery();
            key = onlines.Key;
            onlines.IsAnonymous = QueryBoolComparison.True;
            Assert.NotEqual(key, onlines.Key);
        }

        [Fact]
        public void KeysTellApartCriteriaThatSelectOtherRows()
        {
            RolesQuery allRoles = new RolesQuery();
            RolesQuery topRoles = new RolesQuery();
            topRoles.ParentID = 0;
            Assert.True(topRoles.HasParentID);
            Assert.NotEqual(allRoles.Key, topRoles.Key);
            topRoles.ParentID = -1;
            Assert.False(topRoles.HasParentID);
            Assert.Equal(allRoles.Key, topRoles.Key);

            PermissionQuery allPermissions = new PermissionQuery();
            PermissionQuery topPermissions = new PermissionQuery();
            topPermissions.ParentID = 0;
            Assert.NotEqual(allPermissions.Key, topPermissions.Key);
            PermissionQuery app = new PermissionQuery();
            app.ApplicationName = "";
            Assert.False(app.HasApplicationName);
            app.ApplicationName = "Forum";
            Assert.True(app.HasApplicationName);
            Assert.NotEqual(allPermissions.Key, app.Key);

            MemberQuery exact = new MemberQuery();
            exact.NickName = "tom";
            MemberQuery like = new MemberQuery();
            like.NickName = "tom";
            like.NickNameIsLike = true;
            Assert.NotEqual(exact.Key, like.Key);
        }

        [Fact]
        public void KeysOfDifferentQueriesDoNotCollide()
        {
            HashSet<string> keys = new HashSet<string>();
            Assert.True(keys.Add(new RolesQuery().Key));
            Assert.True(keys.Add(new GroupQuery().Key));
            Assert.True(keys.Add(new PermissionQuery().Key));
            Assert.True(keys.Add(new OnileQuery().Key));
            Assert.True(keys.Add(new MemberQuery().Key));
            Assert.True(keys.Add(new UserQuery().Key));
            Assert.True(keys.Add(new PermissionCheckQuery("App", "Name", 1).Key));
        }
    }
}
