<%@ Page Language="C#" Inherits="GeoSAMLLogin.CookiePolitik" %>
<!DOCTYPE html>
<html>
<head><title>Cookiepolitik</title></head>
<body>
    <h1>Cookiepolitik</h1>
    <p>Siden bruger cookies til at holde dit login og din session, og til at huske at du har accepteret cookies.</p>
    <p><a href="Default.aspx">Til forsiden</a></p>
</body>
</html>
