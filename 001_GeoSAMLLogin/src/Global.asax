<%@ Application Language="C#" Inherits="GeoSAMLLogin.Global" %>
