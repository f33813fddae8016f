<%@ Page Language="C#" MasterPageFile="~/sp.Master" Inherits="GeoSAMLLogin.LoggedinPageS" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <p>Sikringsniveau: <%: Session[GeoSAMLLogin.GlobalLoginS.sesSAMLSESASSLVL] %></p>
    <ul>
    <% var privileges = Session[GeoSAMLLogin.GlobalLoginS.sesSAMLOIOBPP] as GeoSAMLLogin.PrivilegeList;
       if (privileges != null && privileges.PrivilegeGroup != null) foreach (var group in privileges.PrivilegeGroup) { %>
        <li><%: group.Scope %>: <%: group.Privilege %></li>
    <% } %>
    </ul>
</asp:Content>
