<%@ Application Language="C#" %>
<script runat="server">
    // site/start leaves App_Data/CreateDataBase when the database is new: the data provider creates its tables.
    void Application_Start(object sender, EventArgs e)
    {
        string flag = Server.MapPath("~/App_Data/CreateDataBase");
        if (System.IO.File.Exists(flag))
        {
            Pismire.Providers.PismireDataProvider.Instance().CreateDataBase(null);
            System.IO.File.Delete(flag);
        }
    }
</script>
