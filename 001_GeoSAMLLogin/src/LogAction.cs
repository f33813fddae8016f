/*
 * Hooks into the SAML library's action chain to audit-log logouts. Login does nothing. A browser
 * logout writes an audit entry and clears the ASP.NET session when the SAML session cookie is
 * present. A SOAP logout only writes an audit entry.
 */
using System.Web;
using dk.nita.saml20.Actions;
using dk.nita.saml20.config;
using dk.nita.saml20.identity;
using dk.nita.saml20.Logging;
using dk.nita.saml20.protocol;
using dk.nita.saml20.session;

namespace GeoSAMLLogin
{
    public class LogAction : IAction
    {
        private string _samlSessionIdCookieName;

        public LogAction()
        {
            // Falls back to "samlsessionCookie" when the federation config gives no cookie name,
            // so the lookup in LogoutAction always has a name.
            _samlSessionIdCookieName = ConfigurationInstance<FederationConfig>.GetConfig().SessionCookieName;
            if (string.IsNullOrWhiteSpace(_samlSessionIdCookieName))
            {
                _samlSessionIdCookieName = "samlsessionCookie";
            }
        }

        public void LoginAction(AbstractEndpointHandler handler, HttpContext context, Saml20Assertion assertion)
        {
        }

        public void LogoutAction(AbstractEndpointHandler handler, HttpContext context, bool IdPInitiated)
        {
            AuditLogging.logEntry(Direction.OUT, Operation.LOGOUT, "ServiceProvider logout", "SP local user id: " + (context.User.Identity.IsAuthenticated ? context.User.Identity.Name : "none") + " login status: " + Saml20Identity.IsInitialized().ToString());

            var cookie = context.Request.Cookies.Get(_samlSessionIdCookieName);
            // Without the SAML session cookie in the request, the session is left as it is.
            if (cookie != null)
            {
                context.Session.Clear();
            }
        }

        public void SoapLogoutAction(AbstractEndpointHandler handler, HttpContext context, string userId)
        {
            AuditLogging.logEntry(Direction.OUT, Operation.LOGOUT, "ServiceProvider SOAP logout", "IdP user id: " + userId + " login status: " + Saml20Identity.IsInitialized().ToString());
        }

        public string Name
        {
            get
            {
                // The name is fixed, and the setter discards any value.
                return "LogAction";
            }
            set
            {

            }
        }
    }
}
