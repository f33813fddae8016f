/*
 * Page code-behind whose load handler is empty, so loading runs no custom logic.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GeoSAMLLogin
{
    public partial class CookiePolitik : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
