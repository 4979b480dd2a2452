<%@ Page Language="C#" Inherits="Pismire.UI.PismirePage" %>
<%@ Register TagPrefix="pismire" TagName="Login" Src="~/Member/LoginControl.ascx" %>
<%@ Register TagPrefix="pismire" TagName="Member" Src="~/Member/MemberControl.ascx" %>
<%@ Import Namespace="Pismire.Components" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["Succeed"] != null)
            PismireRuntime.Application.Succeed(new SucceedInfo(Request.QueryString["Succeed"]));
    }
</script>
<html><head><title>Pismire</title></head>
<body><form runat="server">
<p>会员: <pismire:Member runat="server" /> <pismire:Login runat="server" /></p>
<p>站点设置: <span class="settings"><%= PismireRuntime.CurrentSiteSettings.SiteSettingName %></span></p>
<p>文章: <span class="article"><%= Server.HtmlEncode(Request.QueryString["Article"]) %></span></p>
<p>在线: <span class="online"><%= Server.HtmlEncode(Pismire.Onlines.GetOnline(Session.SessionID).LocationUrl) %></span> 返回: <span class="redirect"><%= Server.HtmlEncode(RedirectUrl) %></span></p>
</form></body></html>
