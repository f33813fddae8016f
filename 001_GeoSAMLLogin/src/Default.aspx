<%@ Page Language="C#" MasterPageFile="~/sp.Master" Inherits="GeoSAMLLogin._Default" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <% if (certificateMissing) { %>
    <p id="certificatemissing">Advarsel: signeringscertifikatet mangler, så SAML-forespørgsler kan ikke signeres.</p>
    <% } %>
    <p><a href="LoggedInPageS.aspx?action=sso">Log ind</a></p>
</asp:Content>
