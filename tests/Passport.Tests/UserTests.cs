/*
 * Tests the Passport user layer against a configured provider. Accounts are made through
 * Users.CreateUser and then checked through the static Users calls. Where the stored state
 * matters, the user is read back through PismireDataProvider.Instance().GetUser, so the stored row
 * is asserted apart from what Users returns. Each test uses its own user name, so no two tests
 * share an account. The class is in the "passport" collection, so xUnit does not run it in
 * parallel with other classes in that collection.
 */
using System;
using System.Collections.Specialized;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Passport;
using Pismire.Passport.User;
using Xunit;

namespace Passport.Tests
{
    [Collection("passport")]
    public class UserTests
    {
        public UserTests()
        {
            // Opens a request with a new session before every test, so each Users call runs inside
            // one.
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

        /// <summary>
        /// MaxInvalidPasswordAttempts is 3: three wrong passwords are counted, the right one clears
        /// the count, three more are counted again, the fourth locks the account, the right one is
        /// refused while locked, and unlocking lets it in again.
        /// </summary>
        [Fact]
        public void ValidateCountsFailuresLocksAndUnlocks()
        {
            NewUser("carl", "carlpass1");
            User stored;
            // Two rounds show the count is reset and not just capped: round 0 starts at 0 and ends
            // at 3 failures, then the right password in round 1 must bring it back to 0 before it
            // climbs to 3 again.
            for (int round = 0; round < 2; round++)
            {
                Assert.NotNull(Users.ValidateUser("carl", "carlpass1"));
                stored = Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "carl", false);
                Assert.Equal(0, stored.FailedPasswordAttemptCount);
                for (int i = 1; i <= 3; i++)
                {
                    Assert.Null(Users.ValidateUser("carl", "wrongpass"));
                    // Users.GetUser must see each increment (1, 2, 3), so failures are stored
                    // where the Users lookup reads them.
                    Assert.Equal(i, Users.GetUser("carl").FailedPasswordAttemptCount);
                }
            }
            Assert.Null(Users.ValidateUser("carl", "wrongpass"));
            stored = Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "carl", false);
            Assert.True(stored.IsLockedOut);
            Assert.Null(Users.ValidateUser("carl", "carlpass1"));

            // UnlockUser must clear both the lock flag and the failure count, as the stored row
            // read next shows.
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
            // A wrong old password must throw, and the password must stay the same, as the next
            // change made with the first password shows.
            Assert.ThrowsAny<Exception>(delegate { Users.ChangePassword("dora", "wrongpass", "dorapass2"); });
            Users.ChangePassword("dora", "dorapass1", "dorapass2");
            Assert.Null(Users.ValidateUser("dora", "dorapass1"));
            Assert.NotNull(Users.ValidateUser("dora", "dorapass2"));
            User dora = Users.GetUser("dora");
            dora.Comment = "after change";
            Users.UpdateUser(dora);
            // UpdateUser writes Comment to the store, which is read back here through the data
            // provider.
            Assert.Equal("after change", Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "dora", false).Comment);

            Users.ChangePasswordQuestionAndAnswer("dora", "dorapass2", "Town", "Oslo");
            // After the question and answer change, the old answer no longer opens GetPassword,
            // while the new one returns the current password as set.
            Assert.ThrowsAny<Exception>(delegate { Users.GetPassword("dora", "Tom"); });
            Assert.Equal("dorapass2", Users.GetPassword("dora", "Oslo"));

            // ResetPassword returns the new password, at least 8 long under this provider, and the
            // stored Password equals it as returned.
            string reset = Users.ResetPassword("dora", "Oslo");
            Assert.True(reset.Length >= 8);
            Assert.Null(Users.ValidateUser("dora", "dorapass2"));
            Assert.NotNull(Users.ValidateUser("dora", reset));
            Assert.Equal(reset, Pismire.Providers.PismireDataProvider.Instance().GetUser(Users.Provider.Name, "dora", false).Password);

            // a provider configured without MinRequiredPasswordLength resets to a password of the least length a user may have
            PismireUserProvider unset = new PismireUserProvider();
            // This provider uses Users.Provider.Name, and the reset it makes is accepted by
            // Users.ValidateUser below.
            NameValueCollection config = new NameValueCollection();
            config["EnablePasswordReset"] = "true";
            config["PasswordFormat"] = "noencode";
            unset.Initialize(Users.Provider.Name, config);
            reset = unset.ResetPassword("dora", "Oslo");
            Assert.Equal(6, reset.Length);
            Assert.NotNull(Users.ValidateUser("dora", reset));
        }

        [Fact]
        public void CreateWithEightArguments()
        {
            // The instance overload takes the fields as arguments and creates the user itself; its
            // key must match a fresh lookup by name.
            User fred = new Users().CreateUser("fred", "fredpass1", "fred@example.com", "Pet", "Tom", "hi", true, null);
            Assert.Equal(fred.ProviderUserKey, Users.GetUser("fred").ProviderUserKey);
        }

        [Fact]
        public void AfterAnEmailChangeTheOldEmailFindsNone()
        {
            User gina = NewUser("gina", "ginapass1");
            // Lookup by email finds gina under the address NewUser gave her.
            Assert.Equal(gina.ProviderUserKey, Users.GetUserByEmail("gina@example.com", false).ProviderUserKey);
            gina.Email = "gina2@example.com";
            Users.UpdateUser(gina);
            // After UpdateUser, the provider's cache finds her under the new address, and Users
            // finds her there too.
            Assert.Equal(gina.ProviderUserKey, PismireUserProvider.Cache.GetByEmail(Users.Provider.Name, "gina2@example.com").ProviderUserKey);
            Assert.Equal(gina.ProviderUserKey, Users.GetUserByEmail("gina2@example.com", false).ProviderUserKey);
            // The old address must now return null rather than her.
            Assert.Null(Users.GetUserByEmail("gina@example.com", false));
        }

        [Fact]
        public void NamesAndPasswordsAreChecked()
        {
            // The empty name and the five-letter password "short" each throw StringInputError,
            // with a message, both on create and on validate; the last line shows that the failed
            // creates made no emma user.
            Assert.NotEmpty(Assert.Throws<StringInputError>(delegate { NewUser("", "emmapass1"); }).Message);
            Assert.Throws<StringInputError>(delegate { NewUser("emma", "short"); });
            Assert.Throws<StringInputError>(delegate { Users.ValidateUser("", "emmapass1"); });
            Assert.Throws<StringInputError>(delegate { Users.ValidateUser("emma", "short"); });
            Assert.Null(Users.GetUser("emma"));
        }
    }
}
