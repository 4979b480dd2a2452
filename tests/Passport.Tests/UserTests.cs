using System;
using System.Collections.Generic;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Passport;
using Pismire.Querys;
using Xunit;

namespace Passport.Tests
{
    [Collection("passport")]
    public class UserTests
    {
        public UserTests()
        {
            Site.Request(null, Site.NewSession());
        }

        static User NewUser(string name, string password)
        {
            User user = new User(Users.Provider.Name, null);
            user.UserName = name;
            user.Password = password;
            user.Email = name + "@example.com";
            user.PasswordQuestion = "Pet";
            user.PasswordAnswer = "Tom";
            user.Comment = "hello";
            user.IsApproved = true;
            user.CreationDate = user.LastPasswordChangedDate = user.LastLoginDate = DateTime.Now;
            user.LastActivityDate = user.LastLockoutDate = user.LastAnswerLockDate = DateTime.Now;
            return Users.CreateUser(user);
        }

        [Fact]
        public void CreateGetListUpdateDelete()
        {
            UserQuery query = new UserQuery();
            query.IsApproved = QueryBoolComparison.True;
            query.ReadRecordCount = true;
            int before, count;
            Users.GetUsers(query, out before);

            User ann = NewUser("ann", "annpass1");
            User ben = NewUser("ben", "benpass1");
            Assert.NotEqual(ann.ProviderUserKey, ben.ProviderUserKey);
            Assert.Equal("ann", Users.GetUser(ann.ProviderUserKey, false).UserName);
            Assert.Equal(ben.ProviderUserKey, Users.GetUser("ben").ProviderUserKey);
            Assert.Equal("ben", Users.GetUserByEmail("ben@example.com", false).UserName);
            Assert.Null(Users.GetUserByEmail("ben", false));
            List<User> list = Users.GetUsers(query, out count);
            Assert.Equal(before + 2, count);
            Assert.Contains(list, u => u.UserName == "ann");
            Assert.Contains(list, u => u.UserName == "ben");

            ben.Email = "benjamin@example.com";
            ben.Comment = "changed";
            Users.UpdateUser(ben);
            User stored = Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "ben", false);
            Assert.Equal("benjamin@example.com", stored.Email);
            Assert.Equal("changed", stored.Comment);
            Assert.Equal("ben", Users.GetUserByEmail("benjamin@example.com", false).UserName);

            Users.DeleteUser(ben, false);
            Assert.Null(Users.GetUser("ben"));
            Assert.DoesNotContain(Users.GetUsers(query, out count), u => u.UserName == "ben");
            Assert.Equal(before + 1, count);
        }

        /// <summary>
        /// MaxInvalidPasswordAttempts is 3: three wrong passwords are counted, the fourth locks the
        /// account, the right one is refused while locked, and unlocking lets it in again.
        /// </summary>
        [Fact]
        public void ValidateCountsFailuresLocksAndUnlocks()
        {
            NewUser("carl", "carlpass1");
            Assert.NotNull(Users.ValidateUser("carl", "carlpass1"));
            for (int i = 1; i <= 3; i++)
            {
                Assert.Null(Users.ValidateUser("carl", "wrongpass"));
                Assert.Equal(i, Users.GetUser("carl").FailedPasswordAttemptCount);
            }
            Assert.NotNull(Users.ValidateUser("carl", "carlpass1"));
            Assert.Null(Users.ValidateUser("carl", "wrongpass"));
            User stored = Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "carl", false);
            Assert.True(stored.IsLockedOut);
            Assert.Null(Users.ValidateUser("carl", "carlpass1"));

            Users.UnlockUser("carl");
            stored = Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "carl", false);
            Assert.False(stored.IsLockedOut);
            Assert.Equal(0, stored.FailedPasswordAttemptCount);
            Assert.NotNull(Users.ValidateUser("carl", "carlpass1"));
        }

        [Fact]
        public void PasswordQuestionAnswerGetAndReset()
        {
            NewUser("dora", "dorapass1");
            Assert.ThrowsAny<Exception>(() => Users.ChangePassword("dora", "wrongpass", "dorapass2"));
            Users.ChangePassword("dora", "dorapass1", "dorapass2");
            Assert.Null(Users.ValidateUser("dora", "dorapass1"));
            Assert.NotNull(Users.ValidateUser("dora", "dorapass2"));
            User dora = Users.GetUser("dora");
            dora.Comment = "after change";
            Users.UpdateUser(dora);
            Assert.Equal("after change", Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "dora", false).Comment);

            Users.ChangePasswordQuestionAndAnswer("dora", "dorapass2", "Town", "Oslo");
            Assert.ThrowsAny<Exception>(() => Users.GetPassword("dora", "Tom"));
            Assert.Equal("dorapass2", Users.GetPassword("dora", "Oslo"));

            string reset = Users.ResetPassword("dora", "Oslo");
            Assert.True(reset.Length >= 8);
            Assert.Null(Users.ValidateUser("dora", "dorapass2"));
            Assert.NotNull(Users.ValidateUser("dora", reset));
            Assert.Equal(reset, Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "dora", false).Password);
        }

        [Fact]
        public void NamesAndPasswordsAreChecked()
        {
            Assert.NotEmpty(Assert.Throws<StringInputError>(() => NewUser("", "emmapass1")).Message);
            Assert.Throws<StringInputError>(() => NewUser("emma", "short"));
            Assert.Throws<StringInputError>(() => Users.ValidateUser("", "emmapass1"));
            Assert.Throws<StringInputError>(() => Users.ValidateUser("emma", "short"));
            Assert.Null(Users.GetUser("emma"));
        }
    }
}
