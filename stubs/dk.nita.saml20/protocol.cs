// Stand-in for the OIOSAML.NET library and the identity provider (not served by NuGet): the
// sign-in and sign-out endpoints, with no signatures or encryption.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Xml;
using dk.nita.saml20.Actions;
using dk.nita.saml20.config;
using dk.nita.saml20.identity;
using dk.nita.saml20.Logging;
using dk.nita.saml20.session;
using dk.nita.saml20.Utils;

namespace dk.nita.saml20.protocol
{
    public delegate IDPEndPoint IDPSelectionEventHandler(IDPEndpoints idpEndpoints);

    public abstract class AbstractEndpointHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable => false;

        public abstract void ProcessRequest(HttpContext context);

        protected static FederationConfig Config => ConfigurationInstance<FederationConfig>.GetConfig();

        protected static IEnumerable<IAction> GetActions()
        {
            return Config.Actions.Select(a => (IAction)Activator.CreateInstance(Type.GetType(a.Type, true)));
        }
    }

    /// <summary>
    /// GET sends the browser to the identity provider with the ReturnUrl as RelayState; a POSTed
    /// SAMLResponse signs the user in and returns to the RelayState.
    /// </summary>
    public class Saml20SignonHandler : AbstractEndpointHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            var config = Config;
            var response = context.Request.Form["SAMLResponse"];
            if (response == null)
            {
                var endpoints = config.IDPEndPoints.IDPEndPoints;
                var idp = endpoints.Count > 1 ? IDPSelectionUtil.InvokeIDPSelectionEventHandler(config.IDPEndPoints) : endpoints[0];
                // The redirect carries only RelayState. The library's sign-on handler sends an
                // AuthnRequest to the identity provider instead.
                context.Response.Redirect(idp.Url + "?RelayState=" + HttpUtility.UrlEncode(context.Request.QueryString["ReturnUrl"]));
                return;
            }

            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(response)));
            // Only the first Assertion is read, and its conditions, audience and the response's
            // status go unchecked, which the library validates before signing the user in.
            var assertion = new Saml20Assertion((XmlElement)doc.GetElementsByTagName("Assertion", Saml20Assertion.Namespace)[0]);
            var identity = new Saml20Identity(assertion, Guid.NewGuid().ToString("N"));

            SessionStore.Add(identity);
            context.Items[typeof(Saml20Identity)] = identity;
            context.Response.Cookies.Add(new HttpCookie(config.SessionCookieName, identity.SessionId) { HttpOnly = true });
            FormsAuthentication.SetAuthCookie(identity.Name, false);

            foreach (var action in GetActions())
                action.LoginAction(this, context, assertion);
            AuditLogging.logEntry(Direction.IN, Operation.LOGIN, "SAML Response accepted", "NameID: " + identity.Name);

            var returnUrl = context.Request.Form["RelayState"];
            context.Response.Redirect(string.IsNullOrEmpty(returnUrl) ? "~/" : returnUrl);
        }
    }

    /// <summary>
    /// GET ends the user's SAML and forms sessions; a SOAP LogoutRequest POSTed by the identity
    /// provider ends the SAML sessions of its NameID.
    /// </summary>
    public class Saml20LogoutHandler : AbstractEndpointHandler
    {
        public override void ProcessRequest(HttpContext context)
        {
            var config = Config;
            if (context.Request.HttpMethod == "POST")
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(context.Request.InputStream);
                var request = (XmlElement)doc.GetElementsByTagName("LogoutRequest", "urn:oasis:names:tc:SAML:2.0:protocol")[0];
                var nameId = request.GetElementsByTagName("NameID", Saml20Assertion.Namespace)[0]?.InnerText;

                SessionStore.RemoveUser(nameId);
                foreach (var action in GetActions())
                    action.SoapLogoutAction(this, context, nameId);
                AuditLogging.logEntry(Direction.IN, Operation.LOGOUT, "SOAP LogoutRequest", "NameID: " + nameId);

                context.Response.ContentType = "text/xml";
                context.Response.Write("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<samlp:LogoutResponse xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" Version=\"2.0\" ID=\"_" + Guid.NewGuid().ToString("N")
                    + "\" IssueInstant=\"" + DateTime.UtcNow.ToString("s") + "Z\" InResponseTo=\"" + SecurityElement.Escape(request.GetAttribute("ID")) + "\">"
                    + "<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>"
                    + "</samlp:LogoutResponse></soap:Body></soap:Envelope>");
                return;
            }

            foreach (var action in GetActions())
                action.LogoutAction(this, context, false);
            AuditLogging.logEntry(Direction.OUT, Operation.LOGOUT, "Logout", "NameID: " + Saml20Identity.Current?.Name);

            var cookie = context.Request.Cookies[config.SessionCookieName];
            if (cookie != null)
                SessionStore.Remove(cookie.Value);
            context.Response.Cookies.Add(new HttpCookie(config.SessionCookieName, "") { Expires = DateTime.Now.AddYears(-1) });
            FormsAuthentication.SignOut();
            context.Response.Redirect(config.LogoutRedirectUrl);
        }
    }
}
