<%@ Control Language="C#" Inherits="Pismire.UI.LoginControl" %>
<a class="login" href="<%= ResolveUrl(HandlerUrl) %>">登录</a>
