<%@ Page Language="C#" Inherits="Pismire.UI.PismireSucceedPage" %>
<html><head><title>成功</title></head>
<body><p class="succeed"><%= Server.HtmlEncode(succeedInfo.Message) %></p><p><a href="<%= ResolveUrl(BackTo) %>">返回</a></p></body></html>
