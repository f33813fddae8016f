using dk.nita.saml20.config;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GeoSAMLLogin
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// Used to tell the user that a certificate is missing, and we therefore will fail to sign SAMLRequests.
        /// </summary>
        protected bool certificateMissing;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Checked only on the first GET; postbacks keep the default false.
            if (IsPostBack) return;

            try
            {
                // Only a ConfigurationErrorsException counts as a missing certificate; any other
                // exception is not caught here.
                ConfigurationInstance<FederationConfig>.GetConfig().SigningCertificate.GetCertificate();
                certificateMissing = false;
            }
            catch (System.Configuration.ConfigurationErrorsException)
            {
                certificateMissing = true;
            }
        }
    }
}
