// Stand-in for the OIOSAML.NET library (not served by NuGet): the hook that the sign-in and
// sign-out handlers run for every action named in the settings.
using System.Web;
using dk.nita.saml20.identity;
using dk.nita.saml20.protocol;

namespace dk.nita.saml20.Actions
{
    public interface IAction
    {
        void LoginAction(AbstractEndpointHandler handler, HttpContext context, Saml20Assertion assertion);
        void LogoutAction(AbstractEndpointHandler handler, HttpContext context, bool IdPInitiated);
        void SoapLogoutAction(AbstractEndpointHandler handler, HttpContext context, string userId);
        string Name { get; set; }
    }
}
