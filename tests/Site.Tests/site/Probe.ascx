<%@ Control Language="C#" Inherits="Pismire.UI.PismireUserControl" %>
<script runat="server">
    string init = "none";
    void Page_Init(object sender, EventArgs e) { init = "Init"; }
</script>
<span class="init"><%= init %></span>
