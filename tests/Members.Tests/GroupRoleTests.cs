/*
 * Drives Groups and Roles through create, read, list, update and delete against the shared site.
 * Entries are removed from PismireGroup.Cache and PismireRole.Cache by hand wherever a test must
 * see the stored row rather than the object it just changed. NewRole builds an unsaved role, which
 * PermissionTests also uses. Beyond plain CRUD, the tests pin down several rules. Deleting a group
 * moves its members to another group. An update writes only the fields it names. Default and
 * anonymous roles come from site settings. Renames and refused updates leave lookups by name
 * consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pismire;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Providers;
using Pismire.Querys;
using Pismire.Utils;
using Xunit;
using SortOrder = Pismire.Components.SortOrder;

namespace MembersTests
{
    [Collection("site")]
    public class GroupRoleTests
    {
        public GroupRoleTests() { Site.Enter(); }

        /// <summary>
        /// Fills only the fields the tests need. The role is not saved here; Roles.Create sets its
        /// ID, and callers read that ID afterwards.
        /// </summary>
        internal static Role NewRole(string name, int parentID)
        {
            Role role = new Role();
            role.Name = name;
            role.DisplayName = name;
            role.ParentID = parentID;
            return role;
        }

        /// <summary>
        /// Projection passed to ConvertAll so that roles are compared by ID.
        /// </summary>
        static int RoleID(Role role) { return role.ID; }

        [Fact]
        public void GroupsCreateGetListUpdateDelete()
        {
            Group staff = MemberTests.NewGroup("Staff"), guests = MemberTests.NewGroup("Guests");
            Groups.Create(staff);
            Groups.Create(guests);
            Assert.Equal("Staff", Groups.GetGroup(staff.ID).Name);
            GroupQuery query = new GroupQuery();
            query.ReadRecordCount = true;
            int recordCount;
            // With ReadRecordCount set, the total comes back through recordCount. With no filter
            // or paging, that total equals the list length.
            List<Group> all = Groups.GetGroups(query, out recordCount);
            Assert.Equal(all.Count, recordCount);
            Assert.Contains(staff.ID, all.ConvertAll(delegate(Group g) { return g.ID; }));
            // NewGroup derives OnlineIcon from the name, so the guests group reads back with its
            // name plus the image suffix.
            Assert.Equal("Guests.gif", all.Find(delegate(Group g) { return g.ID == guests.ID; }).OnlineIcon);

            guests.Description = "Visitors";
            Groups.Update(guests);
            // Dropping the cached group forces GetGroup to read the database, so the check sees
            // the stored description rather than the object just edited.
            PismireGroup.Cache.Remove(guests.ID);
            Assert.Equal("Visitors", Groups.GetGroup(guests.ID).Description);

            Member member = Members.Create(MemberTests.NewMember("Stan", MemberTests.NewUser("stan"), staff.ID), true);
            Assert.Equal(staff.ID, Members.GetMember(member.ID).GroupID);
            // The first group is deleted and the second receives its members. The member created
            // in staff is therefore expected in guests afterwards.
            Groups.Delete(staff, guests);
            Assert.Null(Groups.GetGroup(staff.ID));
            Assert.Equal(guests.ID, Members.GetMember(member.ID).GroupID);
            // A one-letter group name is refused with StringInputError.
            Assert.Throws<StringInputError>(delegate { Groups.Create(MemberTests.NewGroup("G")); });

            // The index of one type is kept apart from another type's under the same query.
            List<int> groupIndex = new List<int>(new[] { staff.ID }), memberIndex = new List<int>(new[] { member.ID });
            // The same query object is stored under two type names. The cache keys each index by
            // type name plus query.
            IndexCacheManage<int>.AddIndex(typeof(Group).ToString(), query, groupIndex);
            IndexCacheManage<int>.AddIndex(typeof(Member).ToString(), query, memberIndex);
            Assert.Same(groupIndex, IndexCacheManage<int>.GetIndex(typeof(Group).ToString(), query));
            // Clearing one type's indexes must leave the other type's entry in place, still as the
            // same list instance.
            IndexCacheManage<int>.ClearIndex(typeof(Member).ToString());
            Assert.Same(groupIndex, IndexCacheManage<int>.GetIndex(typeof(Group).ToString(), query));
            // Clears the group entry too, so nothing remains for later tests that use an equal
            // query.
            IndexCacheManage<int>.ClearIndex(typeof(Group).ToString());
        }

        [Fact]
        public void RolesCreateGetListUpdateDelete()
        {
            Role editors = Roles.Create(NewRole("Editors", 0));
            // Created with the first role as its parent, so it must appear as that role's only
            // child.
            Role juniors = Roles.Create(NewRole("Juniors", editors.ID));
            Assert.Equal("Editors", Roles.GetRole(editors.ID).Name);
            Assert.Equal(juniors.ID, Roles.GetRole("Juniors").ID);
            // The roles are expected in the same order as the IDs passed.
            Assert.Equal(new[] { editors.ID, juniors.ID }, Roles.GetRoles(editors.ID, juniors.ID).ConvertAll(RoleID));
            Assert.Equal(juniors.ID, Roles.GetRole(editors.ID).ChildRoles.Single().ID);
            RolesQuery query = new RolesQuery();
            // ParentID 0 selects top-level roles: the parent is listed, the child is not.
            query.ParentID = 0;
            Assert.Contains(editors.ID, Roles.GetRoles(query).ConvertAll(RoleID));
            Assert.DoesNotContain(juniors.ID, Roles.GetRoles(query).ConvertAll(RoleID));

            editors.DisplayName = "Chiefs";
            // ParentID is changed on the object, but the update names only DisplayName. After the
            // cache is dropped, the stored parent still reads 0 while the display name has
            // changed.
            editors.ParentID = 9;
            Roles.Update(editors, PismireDataProvider.Instance().RoleDbFieldNames.DisplayName);
            PismireRole.Cache.Remove(editors.ID);
            Role read = Roles.GetRole(editors.ID);
            Assert.Equal("Chiefs", read.DisplayName);
            Assert.Equal(0, read.ParentID);

            // A member without roles has the site's default roles; the anonymous member its own.
            PismireRuntime.CurrentSiteSettings.DefaultRolesID = new[] { juniors.ID };
            PismireRuntime.CurrentSiteSettings.AnonymousRolesID = new[] { editors.ID };
            Member member = Members.Create(MemberTests.NewMember("Rita", MemberTests.NewUser("rita"), 1), true);
            // The member is created without roles of its own, so its single role must come from
            // DefaultRolesID.
            Assert.Equal(juniors.ID, Members.GetMember(member.ID).Roles.Single().ID);
            Assert.Equal(editors.ID, Members.GetAnonymousMember().Roles.Single().ID);
            PismireRuntime.CurrentSiteSettings.AnonymousRolesID = null;

            Roles.Delete(juniors);
            Assert.Null(Roles.GetRole(juniors.ID));
            // A name containing a space is refused.
            Assert.Throws<StringInputError>(delegate { Roles.Create(NewRole("Ju niors", 0)); });
        }

        [Fact]
        public void AfterARenameTheOldNameFindsNone()
        {
            Role alphas = Roles.Create(NewRole("Alphas", 0));
            Assert.Equal(alphas.ID, Roles.GetRole("Alphas").ID);
            alphas.Name = "Betas";
            Roles.Update(alphas);
            Assert.Equal(alphas.ID, Roles.GetRole("Betas").ID);
            // After the rename, the old name must resolve to nothing, even though it was looked up
            // just before.
            Assert.Null(Roles.GetRole("Alphas"));
        }

        [Fact]
        public void ARefusedUpdateLeavesTheCachedRoleAsStored()
        {
            Role gammas = Roles.Create(NewRole("Gammas", 0));
            Role read = Roles.GetRole(gammas.ID);
            read.Name = "G";
            // Validation refuses the update. The object returned by GetRole was changed in place,
            // so the next reads, by ID and by name, must still show the stored name.
            Assert.Throws<StringInputError>(delegate { Roles.Update(read); });
            Assert.Equal("Gammas", Roles.GetRole(gammas.ID).Name);
            Assert.Equal(gammas.ID, Roles.GetRole("Gammas").ID);
        }
    }
}
