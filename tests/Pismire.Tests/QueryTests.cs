/*
 * Checks the cache keys and date filter flags of the Pismire query classes. Key must change when a
 * criterion would select other rows and stay the same when a value means no filter. Keys of
 * different query types must differ even with all criteria left at their defaults. The user date
 * test shows that a Has flag turns on only when a bound differs from the Caltenix.Convert minimum
 * or maximum.
 */
using System;
using System.Collections.Generic;
using Pismire.Components;
using Pismire.Querys;
using Xunit;

namespace Pismire.Tests
{
    public class QueryTests
    {
        [Fact]
        public void KeysTellApartCriteriaThatSelectOtherRows()
        {
            RolesQuery allRoles = new RolesQuery();
            RolesQuery topRoles = new RolesQuery();
            // ParentID 0 is a real filter and changes Key; -1 gives the key of a query with no
            // ParentID set, so -1 stands for no parent filter.
            topRoles.ParentID = 0;
            Assert.NotEqual(allRoles.Key, topRoles.Key);
            topRoles.ParentID = -1;
            Assert.Equal(allRoles.Key, topRoles.Key);

            PermissionQuery allPermissions = new PermissionQuery();
            PermissionQuery topPermissions = new PermissionQuery();
            topPermissions.ParentID = 0;
            Assert.NotEqual(allPermissions.Key, topPermissions.Key);
            PermissionQuery app = new PermissionQuery();
            // ApplicationName also feeds Key.
            app.ApplicationName = "Forum";
            Assert.NotEqual(allPermissions.Key, app.Key);

            MemberQuery exact = new MemberQuery();
            exact.NickName = "tom";
            MemberQuery like = new MemberQuery();
            like.NickName = "tom";
            // Same nickname, but a like match selects other rows than an exact one, so the flag
            // must be part of Key.
            like.NickNameIsLike = true;
            Assert.NotEqual(exact.Key, like.Key);
        }

        [Fact]
        public void UserDateFiltersOnlyWhenARangeIsAsked()
        {
            // MixDateTime and MaxDateTime are the bounds that mean an open range; day lies between
            // them.
            DateTime min = Caltenix.Convert.MixDateTime, max = Caltenix.Convert.MaxDateTime, day = new DateTime(2020, 1, 1);
            UserQuery query = new UserQuery();
            query.CreationDateStart = min;
            query.LastActivityDateEnd = max;
            query.LastLockoutDateStart = min;
            query.LastLoginDateEnd = max;
            query.LastPasswordChangedDateStart = min;
            Assert.False(query.HasCreationDate || query.HasLastActivityDate || query.HasLastLockoutDate || query.HasLastLoginDate || query.HasLastPasswordChangedDate);

            // one bound narrowed, the other assigned its default after it
            query.CreationDateStart = day;
            query.CreationDateEnd = max;
            query.LastActivityDateEnd = day;
            query.LastActivityDateStart = min;
            query.LastLockoutDateStart = day;
            query.LastLockoutDateEnd = max;
            query.LastLoginDateEnd = day;
            query.LastLoginDateStart = min;
            query.LastPasswordChangedDateStart = day;
            query.LastPasswordChangedDateEnd = max;
            // Setting the default bound afterwards must not undo the narrowed one, so each flag
            // depends on both bounds and not on the last one set.
            Assert.True(query.HasCreationDate && query.HasLastActivityDate && query.HasLastLockoutDate && query.HasLastLoginDate && query.HasLastPasswordChangedDate);
        }

        [Fact]
        public void KeysOfDifferentQueriesDoNotCollide()
        {
            HashSet<string> keys = new HashSet<string>();
            // HashSet.Add returns false on a duplicate, so each Assert.True proves this key
            // differs from all the earlier ones.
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
