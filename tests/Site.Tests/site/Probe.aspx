<%@ Page Language="C#" Inherits="Pismire.UI.PismirePage" %>
<%@ Register TagPrefix="probe" TagName="Init" Src="~/Probe.ascx" %>
<%-- Test page (Site.Tests' PageAndUserControl case copies it into the site while it runs): a user control and a number from ?n= --%>
<html><body><form runat="server"><probe:Init runat="server" /> <span class="n"><%= int.Parse(Request.QueryString["n"]) %></span></form></body></html>
