<%@ Page Language="C#" Inherits="Pismire.UI.PismirePage" MemberPage="true" %>
<html><head><title>会员</title></head><body><p class="member"><%= Server.HtmlEncode(Member.NickName) %></p></body></html>
