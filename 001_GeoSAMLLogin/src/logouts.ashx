<%@ WebHandler Language="C#" Class="dk.nita.saml20.protocol.Saml20LogoutHandler" %>
