<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Pismire" %>
<%@ Import Namespace="Pismire.Components" %>
<%@ Import Namespace="Pismire.Passport" %>
<%@ Import Namespace="Pismire.Querys" %>
<script runat="server">
    // Test page (Passport.Tests copies it into the site while it runs): one Users/Authentications
    // call per request, named by ?do=, its result as plain text.
    string Q(string name) { return Request.QueryString[name]; }

    string Show(User user)
    {
        return user == null ? "none" : user.ProviderUserKey + " " + user.UserName + " " + user.Email + " " + user.Comment
            + " failed=" + user.FailedPasswordAttemptCount + " locked=" + user.IsLockedOut;
    }

    string Run()
    {
        switch (Q("do"))
        {
            case "create":
                User user = new User(Users.Provider.Name, null);
                user.UserName = Q("name"); user.Password = Q("password"); user.Email = Q("name") + "@example.com";
                user.PasswordQuestion = "Pet"; user.PasswordAnswer = "Tom"; user.Comment = "hello"; user.IsApproved = true;
                user.CreationDate = user.LastPasswordChangedDate = user.LastLoginDate = DateTime.Now;
                user.LastActivityDate = user.LastLockoutDate = user.LastAnswerLockDate = DateTime.Now;
                user = Users.CreateUser(user);
                if (Q("member") != null)
                {
                    Member member = new Member();
                    member.UserProviderName = user.ProviderName; member.UserProviderKey = user.ProviderUserKey;
                    member.NickName = user.UserName; member.GroupID = 1;
                    Members.Create(member, false);
                }
                return Show(user);
            case "get": return Show(Users.GetUser(Q("name")));
            case "key": return Show(Users.GetUser((object)int.Parse(Q("key")), false));
            case "email": return Show(Users.GetUserByEmail(Q("email"), false));
            case "list":
                UserQuery query = new UserQuery();
                query.IsApproved = QueryBoolComparison.True; query.ReadRecordCount = true;
                int count;
                List<string> names = Users.GetUsers(query, out count).ConvertAll(delegate(User u) { return u.UserName; });
                names.Sort();
                return count + " " + string.Join(",", names.ToArray());
            case "update":
                User changed = Users.GetUser(Q("name"));
                changed.Email = Q("email"); changed.Comment = Q("comment");
                Users.UpdateUser(changed);
                return Show(Users.GetUser(Q("name")));
            case "delete": Users.DeleteUser(Users.GetUser(Q("name")), true); return "deleted";
            case "validate": return Users.ValidateUser(Q("name"), Q("password")) != null ? "valid" : "invalid";
            case "password": Users.ChangePassword(Q("name"), Q("old"), Q("new")); return "changed";
            case "getpassword": return Users.GetPassword(Q("name"), Q("answer"));
            case "signin":
                if (Users.ValidateUser(Q("name"), Q("password")) == null) return "refused";
                Authentications.SignIn(Q("name"), Q("password"), 1800);
                return "signed in";
            case "renew": Authentications.Update(Authentications.GetIdentity(), true); return "renewed";
            case "signout": Authentications.SignOut(); return "signed out";
            default:
                Identity identity = Authentications.GetIdentity();
                return identity.IsAuthenticated + " " + identity.UserName + " " + PismireContext.Current.Member.NickName;
        }
    }

    void Page_Load(object sender, EventArgs e)
    {
        string text;
        try { text = Run(); }
        catch (Exception ex) { text = "error " + ex.GetType().Name + " " + ex.Message; }
        Response.ContentType = "text/plain";
        Response.Write(text);
        Response.End();
    }
</script>
