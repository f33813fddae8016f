namespace GeoSAMLLogin
{
    public partial class sp
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.LinkButton Btn_ReloginNoForceAuthn;

        protected global::System.Web.UI.WebControls.LinkButton Btn_LogOut;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
    }
}
