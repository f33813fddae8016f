<%@ Page Language="C#" Inherits="GeoSAMLLogin.ErrorPage" %>
<!DOCTYPE html>
<html>
<head><title>Fejl</title></head>
<body>
    <p><%: theErrorMessage %></p>
    <p><a href="Default.aspx">Til forsiden</a></p>
</body>
</html>
