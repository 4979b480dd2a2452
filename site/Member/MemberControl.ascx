<%@ Control Language="C#" Inherits="Pismire.UI.PismireUserControl" %>
<span class="member"><%= Server.HtmlEncode(Page.Member.NickName) %></span>
