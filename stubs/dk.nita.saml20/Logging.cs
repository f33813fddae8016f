// Stand-in for the OIOSAML.NET library (not served by NuGet): the audit trail, handed to the
// IAuditLogger type that the settings name.
using System;
using System.Web;
using dk.nita.saml20.config;
using dk.nita.saml20.identity;

namespace dk.nita.saml20.Logging
{
    public enum Direction { IN, OUT }

    public enum Operation { LOGIN, LOGOUT }

    public interface IAuditLogger
    {
        void LogEntry(Direction dir, Operation op, string msg, string data, string userHostAddress, string idpId, string assertionId, string sessionId);
    }

    public static class AuditLogging
    {
        private static IAuditLogger _logger;

        public static void logEntry(Direction dir, Operation op, string msg, string data)
        {
            if (_logger == null)
                _logger = (IAuditLogger)Activator.CreateInstance(Type.GetType(ConfigurationInstance<FederationConfig>.GetConfig().AuditLoggingType, true));

            var identity = Saml20Identity.Current;
            _logger.LogEntry(dir, op, msg, data, HttpContext.Current?.Request.UserHostAddress, identity?.IdpId, identity?.AssertionId, identity?.SessionId);
        }
    }
}
