<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections" %>
<%@ Import Namespace="TextFromToFile" %>
<script runat="server">
    // Reads texts/sample.txt (saved as ISO-8859-1) in every way TextFromFile offers, and appends
    // a line to texts/log_yyyyMMdd.txt with TextToFile at each request.
    protected string utf8Text, latin1Text, missingText;
    protected ArrayList lines, values, missingLines;

    protected void Page_Load(object sender, EventArgs e)
    {
        var reader = new TextFromFile(this, "~/texts");
        utf8Text = reader.GetTextFromFileAsString("sample.txt", false);
        latin1Text = reader.GetTextFromFileAsString("sample.txt", true);
        lines = reader.GetTextFromFileAsArray("sample.txt", true);
        values = reader.GetTextFromFileAsArray("sample.txt", true);
        reader.RemoveDescriptionFromStrings(ref values);
        missingText = reader.GetTextFromFileAsString("missing.txt", true);
        missingLines = reader.GetTextFromFileAsArray("missing.txt", true);

        new TextToFile(this, "~/texts").Append("Default.aspx vist for " + Request.UserHostAddress);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>TextFromToFile</title></head>
<body>
    <p id="utf8">UTF-8: <%: utf8Text %></p>
    <p id="latin1">ISO-8859-1: <%: latin1Text %></p>
    <ul id="lines"><% foreach (string line in lines) { %><li><%: line %></li><% } %></ul>
    <ul id="values"><% foreach (string value in values) { %><li><%: value %></li><% } %></ul>
    <p id="missing">missing.txt: <%: missingText %> (<%: missingLines.Count %> linjer)</p>
</body>
</html>
