/*
 * Describes service settings: a writable name and event log source, plus read-only logging target,
 * credentials, mail options and level.
 */
namespace GeoSAMLLogin
{
    public interface IServiceConfig
    {
        string PrirevexServiceName { get; set; }

        string EventLogSource { get; set; }

        string LoggingType { get; }

        string LoggingUsername { get; }

        string LoggingPassword { get; }

        string LoggingAddress { get; }

        /// <summary>
        /// Nullable, so a port that is not set can be told apart from one that is.
        /// </summary>
        int? LoggingPort { get; }

        string LoggingMailToAddress { get; }

        string LoggingMailFromAddress { get; }

        string LoggingMailHost { get; }

        System.TimeSpan? LoggingMailInterval { get; }

        string LoggingLevel { get; }
    }
}
