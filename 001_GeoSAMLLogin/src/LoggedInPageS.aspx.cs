using log4net;
using log4net.Config;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Security.Claims;
using System.Security.Principal;
using dk.nita.saml20;
using dk.nita.saml20.identity;
using dk.nita.saml20.Schema.Core;
using dk.nita.saml20.Logging;
using System.Diagnostics;

namespace GeoSAMLLogin
{
    /// <summary>
    /// Denne side er forudsat som forside ved redigering efter login
    /// </summary>
    public partial class LoggedinPageS : System.Web.UI.Page
    {
        protected static readonly Log_ConfigurationRepository _conf = Log_Configuration.GetLog_Configuration();
        /// <summary>
        /// Static, so one Logger per page type; note the Logger constructor resets the shared
        /// log4net root appenders each time it runs.
        /// </summary>
        protected static readonly Logger _logger = new Logger(_conf, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected void Page_Load(object sender, EventArgs e)
        {
            // Attributes are read only on the first GET; postbacks keep what is already in the
            // session.
            if (IsPostBack) return;

            // A subclass returning false skips all attribute handling and OnPage_Load_End.
            if (!OnPage_Load_Start(sender, e)) return;

            _logger.Log($"IsInitiated: {dk.nita.saml20.identity.Saml20Identity.IsInitialized()}", TraceLevel.Verbose, _conf);
            string oiosaml_AssuranceLevel = null;
            string oiosaml_OIOBPPprivList_AsBase64 = null;
            PrivilegeList oiosaml_OIOBPPprivList = null;

            // Fetch of SAML-Identity info - that is the current user's attributes on the requesting STS
            // Hent og håndter attributterne som et id og session tilgængeligt for denne side
            // Ligesom et id og session normalt ligger efter et Login
            if (dk.nita.saml20.identity.Saml20Identity.IsInitialized())
            {
                // Only the first value of each attribute is taken; if an attribute repeats, the
                // last occurrence wins.
                foreach (SamlAttribute attribute in dk.nita.saml20.identity.Saml20Identity.Current)
                {
                    switch (attribute.Name)
                    {
                        case "dk:gov:saml:attribute:AssuranceLevel":
                            oiosaml_AssuranceLevel = attribute.AttributeValue[0];
                            break;

                        case "dk:gov:saml:attribute:Privileges_intermediate":
                            oiosaml_OIOBPPprivList_AsBase64 = attribute.AttributeValue[0];
                            break;
                    }
                }

                // Gem til videre brug (og navigering til ikke multi-threaded sider)
                Session[GlobalLoginS.sesSAMLSESASSLVL] = oiosaml_AssuranceLevel;
                // Without a privilege attribute the session keeps whatever privilege list it held
                // before; only the assurance level is always overwritten, possibly with null.
                if (oiosaml_OIOBPPprivList_AsBase64 != null)
                {
                    if (!GeoSAMLUtilitiesESSOUtilities.DecodeOIOBPPObject(oiosaml_OIOBPPprivList_AsBase64, out oiosaml_OIOBPPprivList))
                    {
                        Session[GlobalLoginS.sesERRMSG] = "Kan ikke dekode BPP objekt.";
                        // Server.Transfer ends the current request, so the return only marks that
                        // nothing further runs here.
                        Server.Transfer("~/ErrorPage.aspx");
                        return;
                    }
                    Session[GlobalLoginS.sesSAMLOIOBPP] = oiosaml_OIOBPPprivList;
                }
                else _logger.Log($"Page_Load(): No OIOBPP object present", TraceLevel.Verbose, _conf);

                // Called with a null privilege list when the assertion carried none.
                OnUserAuthenticated(Saml20Identity.Current.Name, oiosaml_AssuranceLevel, dk.nita.saml20.identity.Saml20Identity.Current, oiosaml_OIOBPPprivList);
            }

            // The login audit entry is written only when the return URL carries action=sso, not on
            // every load of this page.
            if (Request.QueryString["action"] == "sso")  // "Single Sign On" - We've just logged on
            {
                AuditLogging.logEntry(Direction.OUT, Operation.LOGIN, "ServiceProvider login (SSO)", "SP internal user id: " + (this.Context.User.Identity.IsAuthenticated ? this.Context.User.Identity.Name : "(not logged in)"));
            }
            OnPage_Load_End(sender, e, dk.nita.saml20.identity.Saml20Identity.IsInitialized(), this.Context.User.Identity.IsAuthenticated);
        }

        protected virtual void OnUserAuthenticated(string userName, string sessionAssuranceLevel, Saml20Identity saml20Identity, PrivilegeList oioBPPPrivList)
        {
        }

        /// <summary>
        /// Gør det muligt at angive en overtagelse i ens submit-click. Beder vi om, er dens normale handling - Page_Load_End - ikke udført
        /// </summary>
        protected virtual bool OnPage_Load_Start(object sender, EventArgs e)
        {
            return true;
        }

        protected virtual void OnPage_Load_End(object sender, EventArgs e, bool samlUserIsAuthenticated, bool intUserIsAuthenticated)
        {
        }
    }
}
