<%@ Page Language="C#" Inherits="Pismire.UI.PismireErrorPage" %>
<html><head><title>错误</title></head>
<body><p class="error"><%= Server.HtmlEncode(exception.Message) %></p><p><a href="<%= ResolveUrl(BackTo) %>">返回</a></p></body></html>
