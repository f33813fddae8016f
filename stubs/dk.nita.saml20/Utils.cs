// Stand-in for the OIOSAML.NET library (not served by NuGet): the choice among several identity
// providers, left to the site's handler.
using System.Configuration;
using dk.nita.saml20.config;
using dk.nita.saml20.protocol;

namespace dk.nita.saml20.Utils
{
    public static class IDPSelectionUtil
    {
        public static event IDPSelectionEventHandler IDPSelectionEvent;

        public static IDPEndPoint InvokeIDPSelectionEventHandler(IDPEndpoints endpoints)
        {
            var handler = IDPSelectionEvent;
            if (handler == null)
                throw new ConfigurationErrorsException("Several identity providers are configured and no IDP selection event handler is registered.");
            return handler(endpoints);
        }
    }
}
