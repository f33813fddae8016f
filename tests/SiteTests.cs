/*
 * Drives the running site over plain HTTP and checks both the HTML it returns and the log files it
 * writes. Each test gets a fresh client, because xUnit creates a new instance per test. That
 * client keeps cookies and does not follow redirects, so a test can read the Location of every hop
 * and carry the sign-in cookie into later requests. SignIn posts a hand-built SAML Response to the
 * login handler, standing in for the identity provider. Log assertions read every file in the
 * site's log folder after the request that should have written them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The site tests move the signing certificate, and the logger tests share log4net's root.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GeoSAMLLogin.Tests
{
    /// <summary>
    /// The site as a browser reaches it: tools/site.sh serves 001_GeoSAMLLogin/src on
    /// 127.0.0.1:8080, and the tests post what the identity provider would.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// The tests need the site already listening here; nothing in this class starts it.
        /// </summary>
        private const string Site = "http://127.0.0.1:8080";
        /// <summary>
        /// Kept as a field so a test can add cookies directly, as the cookie-notice test does, and
        /// have them sent on the next request.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly HttpClient _client;

        public SiteTests()
        {
            // Redirects are not followed so each 302 and its Location stay visible; BaseAddress
            // lets every helper pass relative paths.
            _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = _cookies }) { BaseAddress = new Uri(Site) };
        }

        /// <summary>
        /// Goes four folders up from the test binaries' folder and resolves path from there.
        /// </summary>
        internal static string RepoPath(string path) => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..", path));

        /// <summary>
        /// Log files are concatenated in GetFiles order, which only works because every check uses
        /// Contains. The logs also keep entries from earlier tests, so each test signs in a
        /// different user and matches on that user's name.
        /// </summary>
        private static string SiteLog() => string.Concat(Directory.GetFiles(RepoPath("001_GeoSAMLLogin/src/logs")).Select(File.ReadAllText));

        /// <summary>
        /// Each scope becomes one PrivilegeGroup holding the single privilege urn:dk:geo:read. For
        /// example, Privileges("a", "b") yields two groups, and the whole list is UTF-8 encoded and
        /// then base64 encoded.
        /// </summary>
        private static string Privileges(params string[] scopes) => Convert.ToBase64String(Encoding.UTF8.GetBytes(
            "<bpp:PrivilegeList xmlns:bpp=\"http://itst.dk/oiosaml/basic_privilege_profile\">"
            + string.Concat(scopes.Select(scope => "<PrivilegeGroup Scope=\"" + scope + "\"><Privilege>urn:dk:geo:read</Privilege></PrivilegeGroup>"))
            + "</bpp:PrivilegeList>"));

        private HttpResponseMessage Get(string url) => _client.GetAsync(url).Result;

        private string Body(string url) => Get(url).Content.ReadAsStringAsync().Result;

        /// <summary>
        /// OriginalString keeps the relative URL exactly as the server sent it; a response without
        /// a Location header makes this throw.
        /// </summary>
        private string Location(string url) => Get(url).Headers.Location.OriginalString;

        /// <summary>Posts the identity provider's SAML Response for nameId to the sign-in handler.</summary>
        private HttpResponseMessage SignIn(string nameId, string privileges)
        {
            // The assertion ID is "_" plus nameId, so the log check can look for "_anna.jensen";
            // the issuer idp1 and assurance level 3 reappear on the page and in the log.
            var response = "<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_r\" Version=\"2.0\">"
                + "<saml:Assertion ID=\"_" + nameId + "\" Version=\"2.0\"><saml:Issuer>idp1</saml:Issuer>"
                + "<saml:Subject><saml:NameID>" + nameId + "</saml:NameID></saml:Subject><saml:AttributeStatement>"
                + "<saml:Attribute Name=\"dk:gov:saml:attribute:AssuranceLevel\"><saml:AttributeValue>3</saml:AttributeValue></saml:Attribute>"
                + "<saml:Attribute Name=\"dk:gov:saml:attribute:Privileges_intermediate\"><saml:AttributeValue>" + privileges + "</saml:AttributeValue></saml:Attribute>"
                + "</saml:AttributeStatement></saml:Assertion></samlp:Response>";
            // RelayState names the page the handler should redirect to once the response is
            // accepted.
            return _client.PostAsync("/logins.ashx", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["SAMLResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(response)),
                ["RelayState"] = "/LoggedInPageS.aspx?action=sso"
            })).Result;
        }

        [Fact]
        public void StartPageWarnsOnlyWhileTheSigningCertificateIsMissing()
        {
            var page = Body("/");
            Assert.Contains("LoggedInPageS.aspx?action=sso", page);
            Assert.DoesNotContain("certificatemissing", page);

            var certificate = RepoPath("001_GeoSAMLLogin/src/App_Data/signing.cer");
            // The test moves the certificate, which the other tests depend on, so the assembly
            // turns off parallel runs; finally puts it back even if the assertion fails.
            File.Move(certificate, certificate + ".away");
            try
            {
                Assert.Contains("certificatemissing", Body("/Default.aspx"));
            }
            finally
            {
                File.Move(certificate + ".away", certificate);
            }
        }

        [Fact]
        public void AnonymousUserIsSentThroughTheLoginHandlerToTheFirstIdentityProvider()
        {
            var login = Location("/LoggedInPageS.aspx?action=sso");
            Assert.StartsWith("/logins.ashx?ReturnUrl=", login);
            // The second hop carries the original target as RelayState, URL-encoded with lowercase
            // escapes.
            Assert.Equal("http://127.0.0.1:8090/idp/sso?RelayState=%2fLoggedInPageS.aspx%3faction%3dsso", Location(login));
        }

        [Fact]
        public void SignedInUserSeesNameAssuranceLevelAndPrivilegeGroups()
        {
            // The redirect lands on RelayState, and the session cookie from this response sits in
            // _cookies, so the next Body call is signed in.
            Assert.Equal("/LoggedInPageS.aspx?action=sso", SignIn("anna.jensen", Privileges("urn:scope:one", "urn:scope:two")).Headers.Location.OriginalString);

            var page = Body("/LoggedInPageS.aspx?action=sso");
            Assert.Contains("Bruger: anna.jensen", page);
            Assert.Contains("Sikringsniveau: 3", page);
            // Each scope is listed as its own item, in the form scope: privilege.
            Assert.Contains("<li>urn:scope:one: urn:dk:geo:read</li>", page);
            Assert.Contains("<li>urn:scope:two: urn:dk:geo:read</li>", page);

            var log = SiteLog();
            Assert.Contains("Info GeoSAMLLogin.SAMLLogCallWrapper - OIOSAML: Session id: '", log);
            Assert.Contains("Idp ID: 'idp1', Assertion ID: '_anna.jensen', Message: 'SAML Response accepted'", log);
            Assert.Contains("Message: 'ServiceProvider login (SSO)', Data: SP internal user id: anna.jensen", log);
        }

        [Fact]
        public void UndecodablePrivilegesShowTheErrorMessageOnce()
        {
            // The value is not valid base64, so decoding the privileges fails during sign-in.
            SignIn("bo.berg", "ikke base64");
            Assert.Contains("Kan ikke dekode BPP objekt.", Body("/LoggedInPageS.aspx?action=sso"));
            // The error message appears on the first page only and is not repeated on
            // ErrorPage.aspx.
            Assert.DoesNotContain("Kan ikke dekode BPP objekt.", Body("/ErrorPage.aspx"));
        }

        [Fact]
        public void SignOutEndsTheSessionsAndLandsOnTheLoggedOutPage()
        {
            SignIn("carl.dahl", Privileges("urn:scope:one"));
            Assert.Equal("/LoggedOutPages.aspx", Location("/logouts.ashx"));
            Assert.Contains("Message: 'ServiceProvider logout', Data: SP local user id: carl.dahl login status: True", SiteLog());
            // After logout the protected page sends the browser back through the login handler.
            Assert.StartsWith("/logins.ashx?ReturnUrl=", Location("/LoggedInPageS.aspx"));
        }

        [Fact]
        public async Task SoapLogoutEndsTheSamlSessionSoTheNextRequestIsSignedOut()
        {
            SignIn("dorte.eg", Privileges("urn:scope:one"));
            var request = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<samlp:LogoutRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_lr\" Version=\"2.0\">"
                + "<saml:NameID>dorte.eg</saml:NameID></samlp:LogoutRequest></soap:Body></soap:Envelope>";
            // A separate client without the session cookies plays the identity provider calling
            // back-channel; the answer must echo the request's ID _lr.
            var answer = await (await new HttpClient().PostAsync(Site + "/logouts.ashx", new StringContent(request, Encoding.UTF8, "text/xml"))).Content.ReadAsStringAsync();
            Assert.Contains("InResponseTo=\"_lr\"", answer);
            Assert.Contains("urn:oasis:names:tc:SAML:2.0:status:Success", answer);
            Assert.Contains("Message: 'ServiceProvider SOAP logout', Data: IdP user id: dorte.eg", SiteLog());

            // Still forms-authenticated but with no SAML identity: signed out and sent to the same URL.
            Assert.Equal("/LoggedInPageS.aspx", Location("/LoggedInPageS.aspx"));
            Assert.StartsWith("/logins.ashx?ReturnUrl=", Location("/LoggedInPageS.aspx"));
        }

        [Fact]
        public void CookieNoticeGoesOnceCookiesAreAccepted()
        {
            Assert.Contains("cookienotice", Body("/"));
            Assert.Contains("<h1>Cookiepolitik</h1>", Body("/CookiePolitik.aspx"));
            // A value other than "yes" leaves the notice in place; only "yes" removes it.
            _cookies.Add(new Uri(Site), new Cookie("CookieAccept", "no"));
            Assert.Contains("cookienotice", Body("/"));
            _cookies.Add(new Uri(Site), new Cookie("CookieAccept", "yes"));
            Assert.DoesNotContain("cookienotice", Body("/"));
        }
    }
}
