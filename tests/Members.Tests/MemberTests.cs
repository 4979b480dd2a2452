/*
 * Covers members: creation with or without the user, lookups by ID, nickname and provider key,
 * partial updates, upload and per-day counters, group moves, paged queries and deletion. It also
 * covers reading the current member from a request's forms cookie. NewUser, NewMember and NewGroup
 * build unsaved objects that the other test classes use as well. Load removes a member from
 * PismireMember.Cache before reading it, so each check sees the database row. The constructor sets
 * the anonymous nickname that CurrentMember expects for a request without a ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Pismire;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Passport;
using Pismire.Providers;
using Pismire.Querys;
using Xunit;
using SortOrder = Pismire.Components.SortOrder;

namespace MembersTests
{
    [Collection("site")]
    public class MemberTests
    {
        public MemberTests()
        {
            Site.Enter();
            PismireRuntime.CurrentSiteSettings.AnonymousNickName = "Guest";
        }

        internal static User NewUser(string name)
        {
            // Bound to the configured users provider by name, so NewMember can copy that name onto
            // the member.
            User user = new User(Users.Provider.Name, null);
            user.UserName = name;
            // CurrentMember signs in with this same password, so the two must match.
            user.Password = "secret1";
            user.Email = name + "@example.com";
            user.PasswordQuestion = "Pet";
            user.PasswordAnswer = "Cat";
            user.IsApproved = true;
            user.CreationDate = user.LastPasswordChangedDate = user.LastLoginDate = DateTime.Now;
            user.LastActivityDate = user.LastLockoutDate = user.LastAnswerLockDate = DateTime.Now;
            return user;
        }

        internal static Member NewMember(string nickName, User user, int groupID)
        {
            Member member = new Member();
            member.User = user;
            member.UserProviderName = user.ProviderName;
            member.UserProviderKey = user.ProviderUserKey;
            member.NickName = nickName;
            member.GroupID = groupID;
            return member;
        }

        internal static Group NewGroup(string name)
        {
            Group group = new Group();
            group.Name = name;
            group.OnlineIcon = name + ".gif";
            return group;
        }

        /// <summary>A member as read from the database: without its user.</summary>
        static Member Load(int memberID)
        {
            PismireMember.Cache.Remove(memberID);
            return Members.GetMember(memberID);
        }

        [Fact]
        public void CreateGetSearchUpdateDelete()
        {
            Group first = Groups.Create(NewGroup("Readers")), second = Groups.Create(NewGroup("Writers"));
            // With true, Create also creates the user, which the Users.GetUser lookup then
            // confirms. The second member's user is created beforehand, so false is passed.
            Member ann = Members.Create(NewMember("Ann", NewUser("ann"), first.ID), true);
            Member bob = Members.Create(NewMember("Bob", Users.CreateUser(NewUser("bob")), first.ID), false);
            Assert.Equal("ann", Users.GetUser(ann.UserProviderName, ann.UserProviderKey, false).UserName);
            Assert.Equal("Ann", Load(ann.ID).NickName);
            Member moved = Load(ann.ID);
            Assert.Equal("Readers", moved.Group.Name);
            // Assigning Group changes what Group returns at once, without any save.
            moved.Group = second;
            Assert.Equal("Writers", moved.Group.Name);
            Assert.Equal(bob.ID, Members.GetMember("Bob").ID);
            Assert.Equal(ann.ID, Members.GetMember(ann.UserProviderName, ann.UserProviderKey).ID);
            Assert.Null(Members.GetMember("Nobody"));

            // AddCheck refuses a user name or nickname that is already taken: first a taken user
            // name, then a taken nickname. A fresh triple passes without an exception.
            Assert.Throws<PismireException>(delegate { Members.AddCheck("ann", "Carl", "carl@example.com"); });
            Assert.Throws<PismireException>(delegate { Members.AddCheck("carl", "Bob", "carl@example.com"); });
            Members.AddCheck("carl", "Carl", "carl@example.com");

            // Only the named fields are written.
            Member read = Load(bob.ID);
            read.Phone = "010-12345678";
            read.Mobile = "13812345678";
            read.Face = "faces/1.gif";
            read.Score = 5;
            // Only the Phone and Face columns are named, so the Mobile and Score values set above
            // are not written. Score reads back 0 after the reload.
            Members.Update(read, PismireDataProvider.Instance().MemberDbFieldNames.Phone, PismireDataProvider.Instance().MemberDbFieldNames.Face);
            read = Load(bob.ID);
            Assert.Equal("010-12345678", read.Phone);
            Assert.Equal("faces/1.gif", read.Face);
            Assert.Equal(0, read.Score);
            read.NickName = "B";
            // Validation applies to a named-field update too: a one-letter nickname is refused.
            Assert.Throws<StringInputError>(delegate { Members.Update(read, PismireDataProvider.Instance().MemberDbFieldNames.NickName); });

            Members.UpdateUploadInfo(Load(bob.ID), 300, false);
            // 300 is added and then 100 is taken off with true, leaving 200. Today's upload count
            // reads 1 after the two calls.
            Members.UpdateUploadInfo(Load(bob.ID), 100, true);
            read = Load(bob.ID);
            Assert.Equal(200, read.UploadSize);
            Assert.Equal(1, read.UploadOnToday);
            // UpdateTodayInfo keeps today's count while UpdateTime is today. It resets the count
            // to 0 once UpdateTime is moved to yesterday.
            Members.UpdateTodayInfo(read);
            Assert.Equal(1, Load(bob.ID).UploadOnToday);
            read.UpdateTime = DateTime.Today.AddDays(-1);
            Members.UpdateTodayInfo(read);
            Assert.Equal(0, Load(bob.ID).UploadOnToday);

            // A group ID of -1 must fail; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(delegate { Members.MemberGroupChange(-1, ann.ID); });
            // Moves every listed member in one call.
            Members.MemberGroupChange(second.ID, ann.ID, bob.ID);
            Assert.Equal(second.ID, Load(ann.ID).GroupID);

            MemberQuery query = new MemberQuery();
            query.GroupID = second.ID;
            query.Order = SortOrder.Ascending;
            // Both members are now in the second group. Sorted ascending with one row skipped, the
            // page holds only the second member created, while recordCount still reports both.
            query.FirstResult = 1;
            query.ReadRecordCount = true;
            int recordCount;
            List<Member> page = Members.GetMembers(query, out recordCount);
            Assert.Equal(2, recordCount);
            Assert.Equal(bob.ID, page[0].ID);
            Assert.Single(page);

            Members.Delete(bob.ID);
            Assert.Null(Members.GetMember(bob.ID));
            // After the delete, the same query read from the start returns only the remaining
            // member.
            query.FirstResult = 0;
            Assert.Equal(ann.ID, Members.GetMembers(query).Single().ID);
        }

        [Fact]
        public void AfterANickNameChangeTheOldNickFindsNone()
        {
            Member eve = Members.Create(NewMember("Eve", NewUser("eve"), 1), true);
            Assert.Equal(eve.ID, Members.GetMember("Eve").ID);
            eve.NickName = "Evita";
            // The member is updated through its own object. The old nickname must then find
            // nothing.
            Members.Update(eve, PismireDataProvider.Instance().MemberDbFieldNames.NickName);
            Assert.Equal(eve.ID, Members.GetMember("Evita").ID);
            Assert.Null(Members.GetMember("Eve"));
        }

        [Fact]
        public void DeletingTheUserWithItsDataDropsTheCachedMember()
        {
            Member fay = Members.Create(NewMember("Fay", NewUser("fay"), 1), true);
            Assert.Equal(fay.ID, Members.GetMember(fay.ID).ID);
            // Deleting the user with true takes its member data too. The member must not still be
            // served from the cache afterwards.
            Users.DeleteUser(fay.User, true);
            Assert.Null(Members.GetMember(fay.ID));
        }

        [Fact]
        public void CurrentMember()
        {
            // A request without a ticket yields the anonymous member, which carries the nickname
            // set in the constructor.
            Member anonymous = Members.GetMember();
            Assert.True(anonymous.User.IsAnonymous);
            Assert.Equal("Guest", anonymous.NickName);

            Member dan = Members.Create(NewMember("Dan", NewUser("dan"), Groups.Create(NewGroup("Dans")).ID), true);
            Authentications.SignIn("dan", "secret1", 60);
            // The ticket is read from this response before Site.Enter replaces
            // HttpContext.Current. It is then added to the new request's cookies, as a browser
            // would send it back.
            HttpCookie ticket = HttpContext.Current.Response.Cookies[System.Web.Security.FormsAuthentication.FormsCookieName];
            Site.Enter();
            HttpContext.Current.Request.Cookies.Add(ticket);
            Assert.Equal(dan.ID, Members.GetMember().ID);
        }
    }
}
