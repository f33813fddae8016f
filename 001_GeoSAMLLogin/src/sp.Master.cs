using dk.nita.saml20.identity;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GeoSAMLLogin
{
    public partial class sp : System.Web.UI.MasterPage
    {
        public string userDisplayName = "";
        public bool cookieAccept = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Display name and cookie flag are only set on the first GET; on postback they keep
            // their initial values.
            if (this.IsPostBack) return;

            if (this.Context.User.Identity.IsAuthenticated)
            {
                // Hent id og gem til visning (fra anden sp-side)
                userDisplayName = Saml20Identity.Current.Name;
            }
            else
            {
                userDisplayName = "";
            }

            // Hent cookiesamtykke og anvend det til forsattoplysning vedr. cookies
            HttpCookie cookie = this.Request.Cookies["CookieAccept"];
            if (cookie != null)
            {
                string cval = cookie.Value;
                // Comparison is case-insensitive; any value other than TRUE or YES leaves
                // cookieAccept false.
                if (cval.ToUpper() == "TRUE" || cval.ToUpper() == "YES")
                    cookieAccept = true;
            }

            OnPage_Load(sender, e);
        }

        protected virtual void OnPage_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Login med re-verificering, men uden at distrubere force-attribut. Effektivt på STS-siden: forsat med allerede aktive legitimation
        /// </summary>
        protected void Btn_ReloginNoForceAuthn_Click(object sender, EventArgs e)
        {
            // The second argument false drops the current form and query data, so the login
            // handler gets a clean request with only the ReturnUrl.
            this.Server.TransferRequest(@"/logins.ashx?ReturnUrl=/LoggedInPageS.aspx", false);
        }

        protected void Btn_LogOut_Click(object sender, EventArgs e)
        {
            // Logout is delegated to the OIOSAML logout handler, which in turn triggers
            // LogAction.LogoutAction.
            this.Server.TransferRequest(@"/logouts.ashx", false);
        }
    }
}
