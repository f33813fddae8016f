<%@ Page Language="C#" Inherits="GeoSAMLLogin.LoggedOutPages" %>
<!DOCTYPE html>
<html>
<head><title>Logget ud</title></head>
<body>
    <p>Du er nu logget ud.</p>
    <p><a href="Default.aspx">Til forsiden</a></p>
</body>
</html>
