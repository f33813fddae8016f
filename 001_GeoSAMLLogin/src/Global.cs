using System;
using dk.nita.saml20;
using dk.nita.saml20.Actions;
using dk.nita.saml20.identity;
using dk.nita.saml20.protocol;
using dk.nita.saml20.Utils;
using System.Web;

namespace GeoSAMLLogin
{
    public partial class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Selects the first IDP when there is more than one option.
        /// </summary>
        private readonly IDPSelectionEventHandler _idpSelectionEventHandler = idpEndpoints => idpEndpoints.IDPEndPoints[0];

        protected void Application_Start(object sender, EventArgs e)
        {
            IDPSelectionUtil.IDPSelectionEvent += _idpSelectionEventHandler;
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Maps a bare site root request onto Default.aspx so the root URL serves the start
            // page.
            if (Request.AppRelativeCurrentExecutionFilePath == "~/")
                HttpContext.Current.RewritePath("Default.aspx");
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            // A forms-authenticated user without an initialized SAML identity is signed out and
            // sent back to the same URL, so the request is retried unauthenticated and the SAML
            // login can run again.
            if (!Saml20Identity.IsInitialized() && HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated)
            {
                // The user is authenticated - this should not be possible, as "AuthenticateRequest" is
                // one of the last events in the pipeline before the handlers are invoked. However this
                // is strangely the case, so we log the user out!

                // Log out by signing out and return to the page that was requested.
                System.Web.Security.FormsAuthentication.SignOut();
                // Response.Redirect ends the request here, so nothing after the sign-out runs for
                // this request.
                Response.Redirect(Request.RawUrl);
            }
        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }

}
