/*
 * Receives the SAML library's audit log entries through IAuditLogger and writes each one as a
 * single Info-level line through Logger. The line carries the session, direction, operation,
 * client address, IdP and assertion ids, the message and the data.
 */
using dk.nita.saml20.Logging;
using log4net;
using log4net.Config;
using System.Reflection;

namespace GeoSAMLLogin
{
    /// <summary>
    /// Dette er en wrapper - redirecter alle SAML-kald til logning til en anden wrapper
    /// </summary>
    public class SAMLLogCallWrapper : IAuditLogger
    {
        private static readonly Log_ConfigurationRepository _conf;
        private static readonly Logger _logger;

        /// <summary>
        /// Builds the Logger once per process, and constructing it resets log4net's root appenders.
        /// </summary>
        static SAMLLogCallWrapper()
        {
            _conf = Log_Configuration.GetLog_Configuration();
            _logger = new Logger(_conf, MethodBase.GetCurrentMethod().DeclaringType);
        }

        public void LogEntry(Direction dir, Operation op, string msg, string data, string userHostAddress, string idpId, string assertionId, string sessionId)
        {
            _logger.Log($"OIOSAML: Session id: '{sessionId}', Direction: '{dir}', Operation: '{op}', User IP: {userHostAddress}, Idp ID: '{idpId}', Assertion ID: '{assertionId}', Message: '{msg}', Data: {data}", System.Diagnostics.TraceLevel.Info, _conf);
        }
    }
}
