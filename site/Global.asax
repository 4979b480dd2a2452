<%@ Application Language="C#" %>
<%@ Import Namespace="Pismire" %>
<%@ Import Namespace="Pismire.Components" %>
<script runat="server">
    // site/start leaves App_Data/CreateDataBase when the database is new: the data provider creates its tables,
    // and the site gets its guest and member groups.
    void Application_Start(object sender, EventArgs e)
    {
        string flag = Server.MapPath("~/App_Data/CreateDataBase");
        if (System.IO.File.Exists(flag))
        {
            Pismire.Providers.PismireDataProvider.Instance().CreateDataBase(null);
            SiteSettings settings = PismireRuntime.CurrentSiteSettings;
            settings.AnonymousGroupID = Groups.Create(NewGroup("游客")).ID;
            settings.DefaultGroupID = Groups.Create(NewGroup("会员")).ID;
            settings.AnonymousNickName = "游客";
            settings.Save();
            System.IO.File.Delete(flag);
        }
    }

    static Pismire.Components.Group NewGroup(string name)
    {
        Pismire.Components.Group group = new Pismire.Components.Group();
        group.Name = name;
        group.OnlineIcon = "Default.gif";
        return group;
    }
</script>
