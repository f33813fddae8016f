/*
 * Sets up process-wide log4net output and writes structured log entries. Each Logger constructor
 * clears the root appenders of the one shared log4net repository and adds a Graylog UDP or
 * rolling-file appender chosen by LoggingType, so the Logger built last decides where every Logger
 * writes. With Graylog it then probes the server over HTTP and, when that fails, mails an alert at
 * most once per LoggingMailInterval, tracked in GlobalLoginS. Log maps a TraceLevel to a log4net
 * level, stores fields in ThreadContext for the layouts and discards any exception of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Filter;
using log4net.Layout;
using log4net.Util;
using log4net.Repository.Hierarchy;
using Gelf4Net.Appender;
using Gelf4Net.Layout;
using System.Net.Mime;
using System.Net.Mail;
using log4net.Core;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Permissions;

namespace GeoSAMLLogin
{
    /// <summary>
    /// Shared names and process-wide state, with the session keys that the pages use.
    /// </summary>
    public static class GlobalLoginS
    {
        /// <summary>
        /// Session key under which a page stores an error text for ErrorPage to show once.
        /// </summary>
        public const string sesERRMSG = "ErrorMessage";

        public const string sesSAMLOIOBPP = "SAML.PrivList";              // PrivilegeList-objekt med strengliste over (logged in) brugerens privilegiegrupper
        public const string sesSAMLSESASSLVL = "SAML.SessionAssuranceLevel";        // Næste er streng om niveauet (logged in) brugeren har fået

        /// <summary>
        /// Holds the moment the last Graylog alert mail was sent, not a duration. It is null until
        /// the first mail and is shared by every Logger in the process.
        /// </summary>
        public static DateTime? TimeSinceLastMail { get; set; } = null;

        /// <summary>
        /// The event log in which CreateEventAppender registers its source.
        /// </summary>
        public static readonly string EventLogName = "CaltetixEventLog";
        public static readonly int InitRunIntervalSeconds = 10;
    }

    public class Logger
    {     
        /// <summary>
        /// Messages longer than this many characters are moved into the data text by Log.
        /// </summary>
        private const int messageTextParamSize = 250;
        /// <summary>
        /// Set as log4net's SystemInfo.NullText, so null values render as this text.
        /// </summary>
        private const string nullText = "nullValue";
        private readonly ILog _logger;
        
        public Logger(IServiceConfig configuration, Type type)
        {
            try
            {
                _logger = LogManager.GetLogger(type);

                // The root logger is shared by every Logger, so removing its appenders here also
                // changes the output of Loggers built earlier.
                var log4NetRoot = ((Hierarchy)LogManager.GetRepository()).Root;
                log4NetRoot.RemoveAllAppenders();

                InitializeAppenders(configuration);

                SystemInfo.NullText = nullText;

                // This comparison does not lowercase the value, unlike InitializeAppenders, so
                // only the exact value "graylog" triggers the probe, while "Graylog" still gets
                // the appender.
                if (configuration.LoggingType == "graylog")
                    ValidateGraylogSetup(configuration);

                // Failures here are only logged; an exception in the setup is reported through
                // log4net's own error output, and logging stays reduced.
                if (configuration.LoggingType != null && configuration.LoggingType == "file" && !HasWriteAccess())
                    Log("Logger cannot access filesystem, so logger cannot write log file", TraceLevel.Error, configuration);
            }
            catch (Exception ex) { LogLog.Error(typeof(Logger), "Logger setup failed", ex); }
        }

        private GelfUdpAppender CreateGraylogAppender(IServiceConfig configuration)
        {
            // IPAddress.Parse accepts only a literal address, and LoggingPort.Value throws when
            // the port is null. Either exception ends the constructor's setup before any appender
            // is added, which leaves the root without appenders.
            var graylogAppender = new GelfUdpAppender
            {
                Name = "GelfUdpAppender",
                RemoteAddress = IPAddress.Parse(configuration.LoggingAddress),
                RemotePort = configuration.LoggingPort.Value,
                Layout = new GelfLayout()
            };
            graylogAppender.ActivateOptions();

            return graylogAppender;
        }


        private RollingFileAppender CreateFileAppender()
        {
            // With StaticLogFileName false and the date pattern, the logs folder gets one file per
            // day, named day-month-year with a .log extension. At 10MB a file rolls into numbered
            // backups, at most 10 of them. The number sits before .log, and CountDirection 1 gives
            // higher numbers to newer backups. MinimalLock holds the file open only while writing.
            var fileAppender = new RollingFileAppender
            {
                Name = "RollingLogFileAppender",
                LockingModel = new FileAppender.MinimalLock(),
                File = @"logs\",
                AppendToFile = true,
                StaticLogFileName = false,
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                DatePattern = "dd-MM-yyyy'.log'",
                MaximumFileSize = "10MB",
                MaxSizeRollBackups = 10,
                CountDirection = 1,
                PreserveLogFileNameExtension = true,
                Layout = new PatternLayout("%newline%date %property{severityLevel} %logger - %property{dataForFileAndEventLog}%newline")
            };
            fileAppender.ActivateOptions();

            return fileAppender;
        }

        private EventLogAppender CreateEventAppender(IServiceConfig configuration)
        {
            // The level filter lets only Error and above reach the Windows event log, and Log can
            // widen it.
            var eventAppender = new EventLogAppender
            {
                Name = "EventLogAppender",
                LogName = GlobalLoginS.EventLogName,
                ApplicationName = configuration.PrirevexServiceName,
                Layout = new PatternLayout("%logger - %property{dataForFileAndEventLog}%newline")
            };
            eventAppender.AddFilter(new LevelRangeFilter()
            {
                LevelMin = Level.Error
            });
            eventAppender.ActivateOptions();

            var sourceName = configuration.PrirevexServiceName;
            // Registers the source named PrirevexServiceName in the log named by
            // GlobalLoginS.EventLogName on first use.
            if (!EventLog.SourceExists(sourceName))
                EventLog.CreateEventSource(new EventSourceCreationData(sourceName, GlobalLoginS.EventLogName));

            return eventAppender;
        }

        private void InitializeAppenders(IServiceConfig configuration)
        {
            List<log4net.Appender.IAppender> appenders = new List<log4net.Appender.IAppender>();
            // A missing LoggingLevel counts as info.
            string loggingLevel = configuration.LoggingLevel ?? "info";
            // The type is matched case-insensitively. Any value other than graylog or file, or no
            // value, adds no appender, so nothing is written.
            switch (configuration.LoggingType?.ToLowerInvariant())
            {
                case "graylog":
                    appenders.Add(CreateGraylogAppender(configuration));
                    break;
                case "file":
                    appenders.Add(CreateFileAppender());
                    break;
            }

            var rootLogger = (Hierarchy)LogManager.GetRepository();
            foreach (var appender in appenders)
            {
                rootLogger.Root.AddAppender(appender);
            }

            Level level;
            // Only these exact words are recognised: "warning" maps to Warn, but "warn" falls to
            // the default Info.
            switch (loggingLevel.ToLowerInvariant())
            {
                case "off":
                    level = Level.Off;
                    break;
                case "error":
                    level = Level.Error;
                    break;
                case "warning":
                    level = Level.Warn;
                    break;
                case "info":
                    level = Level.Info;
                    break;
                case "debug":
                    level = Level.Debug;
                    break;
                case "verbose":
                    level = Level.Verbose;
                    break;
                case "all":
                    level = Level.All;
                    break;
                default:
                    level = Level.Info;
                    break;
            }

            // The root level filters all loggers; for example, with "error" a TraceLevel.Info call
            // to Log is dropped.
            rootLogger.Root.Level = level;
            rootLogger.Root.Repository.Configured = true;
        }

        private void ValidateGraylogSetup(IServiceConfig configuration)
        {
            try
            {
                // Reads host and port back from the appender just registered, so these are the
                // parsed values.
                var graylogAppender = log4net.LogManager.GetRepository()
                    .GetAppenders()
                    .ToList()
                    .FirstOrDefault(x => x is GelfUdpAppender);

                if (graylogAppender != null)
                {
                    var gelfGraylogAppender = (GelfUdpAppender)graylogAppender;
                    var host = gelfGraylogAppender.RemoteAddress.ToString();
                    var port = gelfGraylogAppender.RemotePort;

                    // A reachable server ends the check with no mail and no log entry.
                    if (IsGraylogConnected(configuration, host, port))
                        return;

                    //Check if mail should be sent
                    if (configuration.LoggingMailInterval == null
                        || (GlobalLoginS.TimeSinceLastMail != null && !(((DateTime.Now - GlobalLoginS.TimeSinceLastMail)?.TotalMinutes) > configuration.LoggingMailInterval.Value.TotalMinutes)))
                        return;

                    // Reached when no mail has been sent yet, or when more minutes than
                    // LoggingMailInterval have passed since the last one. With a 60-minute
                    // interval, a last mail 30 minutes ago returns early, while 61 minutes ago
                    // mails again.
                    AlertByMail(configuration, $"{host}:{port}");
                    Log($"Graylog is unavailable on {host}:{port}", TraceLevel.Error, configuration);
                    // Recorded even if sending failed, because AlertByMail handles its own errors.
                    GlobalLoginS.TimeSinceLastMail = DateTime.Now;
                }
            }
            catch (Exception ex) { Log("Failed to validate graylog", TraceLevel.Warning, configuration, ex); }
        }

        /// <summary>
        /// Probes the Graylog HTTP API on port 9000 of the host, not the UDP logging port. A
        /// response that opens counts as connected, and any exception, including the 3-second
        /// timeout or an HTTP error status, gives false.
        /// </summary>
        private bool IsGraylogConnected(IServiceConfig configuration, string host, int port)
        {
            try
            {
                using (var client = new TimedWebClient())
                {
                    client.Credentials = new NetworkCredential(configuration.LoggingUsername, configuration.LoggingPassword);
                    using (client.OpenRead("http://" + host + ":9000/api/count/total"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }



        private void AlertByMail(IServiceConfig conf, string address)
        {
            try
            {
                // A null or malformed from or to address throws here, and the catch below turns
                // that into a warning.
                using var mail = new MailMessage(conf.LoggingMailFromAddress, conf.LoggingMailToAddress);

                using var client = new SmtpClient();
                // Sends by plain SMTP on port 25 to LoggingMailHost, without credentials.
                client.Port = 25;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.UseDefaultCredentials = false;
                client.Host = conf.LoggingMailHost;

                mail.IsBodyHtml = true;
                mail.Subject = $"Unable to log to Graylog";
                mail.Body = $@"<body><table>
                        <tr><td>Graylog is unavailable on {address}<td/><tr/>
                        <tr><td>PrireVexServiceName: <td/><td>{conf.PrirevexServiceName}<td/><tr/>
                        <table/><body/>";

                client.Send(mail);
            }
            catch (Exception ex) { Log("Failed to send email about missing graylog connection", TraceLevel.Warning, conf, ex); }
        }

        /// <summary>
        /// transId, commandSequenceId and dataText reach the appenders only through ThreadContext
        /// properties, and any failure inside is discarded.
        /// </summary>
        public void Log(string message, TraceLevel level, IServiceConfig configuration, Exception ex = null, string transId = null, bool alwaysLogToEventLog = false, int commandSequenceId = -1, string dataText = null)
        {
            try
            {
                // When an EventLogAppender is registered, its filter is widened to all levels, and
                // the change persists for later calls because the appender is shared.
                if (alwaysLogToEventLog)
                {
                    var eventLogAppender = log4net.LogManager.GetRepository()
                        .GetAppenders()
                        .ToList()
                        .FirstOrDefault(x => x is EventLogAppender);
                    if (eventLogAppender != null)
                    {
                        var eventAppender = (EventLogAppender)eventLogAppender;
                        eventAppender.ClearFilters();
                        eventAppender.AddFilter(new LevelRangeFilter()
                        {
                            LevelMin = Level.All
                        });
                    }
                }


                // Error becomes "Technical Error" and Warning becomes "Data Related Error", while
                // Info and Verbose keep their names.
                var levelForFileAndEventLog = level.ToString();
                string severityLevel;
                switch (levelForFileAndEventLog)
                {
                    case "Error":
                        severityLevel = "Technical Error";
                        break;
                    case "Warning":
                        severityLevel = "Data Related Error";
                        break;
                    default:
                        severityLevel = levelForFileAndEventLog;
                        break;
                }

                var exceptionType = ex?.GetType().ToString();

                // A message longer than messageTextParamSize becomes the data text, prefixed to any
                // existing data text, and the message itself is set to null.
                if (message != null && message.Length > messageTextParamSize)
                {
                    // For example, a 300-character message with dataText "id=7" becomes dataText
                    // holding the message followed by " - id=7", and the message becomes null.
                    if (!string.IsNullOrWhiteSpace(dataText))
                        dataText = message + " - " + dataText;
                    else
                        dataText = message;

                    message = null;
                }

                // The anonymous object renders through its ToString as name = value pairs, and
                // that text is what log4net writes as the message.
                var logMessage = new { message, transId, configuration.PrirevexServiceName, configuration.LoggingLevel, exceptionType, severityLevel };

                if (transId != null)
                {
                    ThreadContext.Properties["transId"] = transId;
                }
                else
                {
                    // No value from an earlier call on the same thread may remain in ThreadContext.
                    ThreadContext.Properties.Remove("transId");
                }
                ThreadContext.Properties["message"] = message;
                ThreadContext.Properties["level"] = (int)level;
                ThreadContext.Properties["severityLevel"] = severityLevel;
                ThreadContext.Properties["commandSequenceId"] = commandSequenceId;

                ThreadContext.Properties["dataText"] = dataText ?? "";
                // The file and event log layouts show the message, or the data text when the
                // message is null or was moved there.
                ThreadContext.Properties["dataForFileAndEventLog"] = message ?? dataText;

                // TraceLevel.Verbose maps to log4net Debug, and Off writes nothing whatever the
                // root level is.
                switch (level)
                {
                    case TraceLevel.Off:
                        break;
                    case TraceLevel.Error:
                        if (ex != null)
                            _logger.Error(logMessage, ex);
                        else
                            _logger.Error(logMessage);
                        break;
                    case TraceLevel.Warning:
                        if (ex != null)
                            _logger.Warn(logMessage, ex);
                        else
                            _logger.Warn(logMessage);
                        break;
                    case TraceLevel.Info:
                        if (ex != null)
                            _logger.Info(logMessage, ex);
                        else
                            _logger.Info(logMessage);
                        break;
                    case TraceLevel.Verbose:
                        if (ex != null)
                            _logger.Debug(logMessage, ex);
                        else
                            _logger.Debug(logMessage);
                        break;
                }
            }
            catch (Exception) { }
        }

        private bool HasWriteAccess()
        {
            // Checks code-access write permission for the process's current directory against the
            // permission set granted to the app domain.
            string pathToCheck = Directory.GetCurrentDirectory();
            var permissions = new PermissionSet(PermissionState.None);
            var permission = new FileIOPermission(FileIOPermissionAccess.Write, pathToCheck);

            permissions.AddPermission(permission);
            return permissions.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }
    }

    /// <summary>
    /// Each instance carries a new 32-hex-digit id for passing as transId to Log. Dispose does
    /// nothing, so a using block only scopes the id.
    /// </summary>
    public class LoggingTransaction : IDisposable
    {
        public string transId;

        public LoggingTransaction()
        {
            transId = Guid.NewGuid().ToString("N");
        }

        public void Dispose() { /* empty */ }
    }

    /// <summary>
    /// WebClient whose requests time out after Timeout milliseconds, 3000 by default.
    /// </summary>
    internal class TimedWebClient : WebClient
    {
        public int Timeout { get; set; }
        public TimedWebClient() { Timeout = 3000; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var w = base.GetWebRequest(address);
            if (w == null) return null;

            w.Timeout = Timeout;
            return w;
        }
    }
}
