/*
 * Calls CheckMe on Group, Role, Permission, Member and Online objects. Each object is first given
 * valid fields so CheckMe passes, then one field at a time is broken so the exact input error type
 * can be asserted. Each broken field is put back before the next one is broken, so every Throws
 * check has a single cause. The constructor enters a request through Site before each test.
 */
using System;
using System.Collections.Generic;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Passport;
using Pismire.Providers;
using Xunit;

namespace Pismire.Tests
{
    public class ValidatorTests
    {
        public ValidatorTests()
        {
            Site.Enter();
        }

        [Fact]
        public void GroupCheckMe()
        {
            // A group with only Name set passes, so the defaults of the other fields are valid.
            Group group = new Group();
            group.Name = "Members";
            group.CheckMe();

            // A one-letter name is refused as string input, and a negative UploadMaxSize as
            // integer input.
            group.Name = "M";
            Assert.Throws<StringInputError>(delegate { group.CheckMe(); });
            group.Name = "Members";
            group.UploadMaxSize = -1;
            Assert.Throws<Int32InputError>(delegate { group.CheckMe(); });
        }

        [Fact]
        public void RoleCheckMe()
        {
            Role role = new Role();
            role.Name = "Admin";
            role.DisplayName = "Administrator";
            role.Permissions = new Dictionary<string, RolesPermissions>();
            role.CheckMe();

            // A space in Name is refused, and ParentID -1, which RolesQuery treats as no filter,
            // is not a valid value on a Role itself.
            role.Name = "Ad min";
            Assert.Throws<StringInputError>(delegate { role.CheckMe(); });
            role.Name = "Admin";
            role.ParentID = -1;
            Assert.Throws<Int32InputError>(delegate { role.CheckMe(); });
        }

        [Fact]
        public void PermissionCheckMe()
        {
            Permission permission = new Permission();
            permission.ApplicationName = "Forum";
            permission.Name = "Post";
            permission.CheckPosition = 1;
            permission.Operates = new List<PermissionOperate>();
            permission.CheckMe();

            // As with roles, a space in Name is refused, and CheckPosition must not be negative.
            permission.Name = "Post topic";
            Assert.Throws<StringInputError>(delegate { permission.CheckMe(); });
            permission.Name = "Post";
            permission.CheckPosition = -1;
            Assert.Throws<Int32InputError>(delegate { permission.CheckMe(); });
        }

        [Fact]
        public void MemberCheckMe()
        {
            // Users.GetUser() runs before Users.Provider.Name is read for the new User.
            Users.GetUser();
            User user = new User(Users.Provider.Name, 1);
            user.UserName = "tom";
            user.Password = "secret1";
            user.Email = "tom@example.com";
            user.PasswordQuestion = "Pet";
            user.PasswordAnswer = "Cat";
            user.CreationDate = user.LastPasswordChangedDate = user.LastLoginDate = DateTime.Now;
            user.LastActivityDate = user.LastLockoutDate = user.LastAnswerLockDate = DateTime.Now;
            // The member gets a User with every date set to now, so only the member fields changed
            // below decide the outcome.
            Member member = new Member();
            member.User = user;
            member.NickName = "tom";
            member.GroupID = 1;
            member.Birthday = new DateTime(1990, 1, 1);
            member.CheckMe();

            // Broken in turn: a one-letter NickName, GroupID 0 and a birthday in 1700, each giving
            // its own error type.
            member.NickName = "t";
            Assert.Throws<StringInputError>(delegate { member.CheckMe(); });
            member.NickName = "tom";
            member.GroupID = 0;
            Assert.Throws<Int32InputError>(delegate { member.CheckMe(); });
            member.GroupID = 1;
            member.Birthday = new DateTime(1700, 1, 1);
            Assert.Throws<DateTimeInputError>(delegate { member.CheckMe(); });
        }

        [Fact]
        public void OnlineCheckMe()
        {
            Users.GetUser();
            // A new Group is put in PismireGroup.Cache, and CheckMe copies its OnlineIcon onto the
            // Online record, as the Equal below shows.
            Group anonymous = new Group();
            anonymous.OnlineIcon = "guest.gif";
            PismireGroup.Cache.Set(anonymous);
            Online online = new Online("session1", "Home", "/index.aspx");
            online.NickName = "guest";
            online.SignIP = "127.0.0.1";
            online.SignTime = online.LastActivityTime = DateTime.Now;
            online.Os = "Linux";
            online.Broswer = "curl";
            online.CheckMe();
            Assert.Equal("guest.gif", online.OnlineIcon);

            // An address with three parts fails with the base PismireException, not a typed input
            // error, while a LastActivityTime of DateTime.MinValue fails as a date.
            online.SignIP = "127.0.0";
            Assert.Throws<PismireException>(delegate { online.CheckMe(); });
            online.SignIP = "127.0.0.1";
            online.LastActivityTime = DateTime.MinValue;
            Assert.Throws<DateTimeInputError>(delegate { online.CheckMe(); });
        }
    }
}
