/*
 * Shows an error text handed over in session state, reading it once and then removing it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GeoSAMLLogin
{
    public partial class ErrorPage : System.Web.UI.Page
    {
        public string theErrorMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            theErrorMessage = Session[GlobalLoginS.sesERRMSG]?.ToString();
            // Cleared so that a reload shows no message.
            Session[GlobalLoginS.sesERRMSG] = null;
        }
    }
}
