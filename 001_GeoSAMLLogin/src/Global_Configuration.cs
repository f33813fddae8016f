/*
 * Builds the logging settings that each Logger is set up from. GetLog_Configuration reads
 * appSettings afresh on every call into a new Log_ConfigurationRepository. A missing or
 * unparseable port or mail interval gets a default value, while the other properties stay null
 * when their keys are absent.
 */
using System;
using System.Configuration;

namespace GeoSAMLLogin
{
    /// <summary>
    /// Portability class
    /// </summary>
    public class Log_ConfigurationRepository : IServiceConfig
    {
        /// <summary>
        /// Filled from appSettings key PrireVexServiceName, which differs in case from this property
        /// name.
        /// </summary>
        public string PrirevexServiceName { get; set; }
        /// <summary>
        /// GetLog_Configuration never sets this, so it stays null.
        /// </summary>
        public string EventLogSource { get; set; }
        public string LoggingLevel { get; set; }
        public string LoggingType { get; set; }
        public string LoggingAddress { get; set; }
        public int? LoggingPort { get; set; }
        public string LoggingUsername { get; set; }
        public string LoggingPassword { get; set; }
        public string LoggingMailHost { get; set; }
        public string LoggingMailFromAddress { get; set; }
        public string LoggingMailToAddress { get; set; }
        public TimeSpan? LoggingMailInterval { get; set; }
    }

    /// <summary>
    /// Gør de definerede værdier i web.config tilgængelige 
    /// </summary>
    public static class Log_Configuration
    {
        public static Log_ConfigurationRepository GetLog_Configuration()
        {
            Log_ConfigurationRepository retval = new Log_ConfigurationRepository();

            retval.PrirevexServiceName = ConfigurationManager.AppSettings["PrireVexServiceName"];
            retval.LoggingLevel = ConfigurationManager.AppSettings["LoggingLevel"];
            retval.LoggingType = ConfigurationManager.AppSettings["LoggingType"];
            retval.LoggingAddress = ConfigurationManager.AppSettings["LoggingAddress"];

            int intValue;
            // Missing or non-numeric values give port 0, so LoggingPort is never null from here;
            // for example "12201" gives 12201 and "abc" gives 0.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["LoggingPort"], out intValue))
            {
                intValue = 0;
            }
            retval.LoggingPort = intValue;

            retval.LoggingUsername = ConfigurationManager.AppSettings["LoggingUsername"];
            retval.LoggingPassword = ConfigurationManager.AppSettings["LoggingPassword"];
            retval.LoggingMailHost = ConfigurationManager.AppSettings["LoggingMailHost"];
            retval.LoggingMailFromAddress = ConfigurationManager.AppSettings["LoggingMailFromAddress"];
            retval.LoggingMailToAddress = ConfigurationManager.AppSettings["LoggingMailToAddress"];
            TimeSpan timeSpanValue;
            // TimeSpan.TryParse reads values such as "00:30:00" as 30 minutes, while a bare "30"
            // means 30 days. A missing or invalid value falls back to one hour, which
            // ValidateGraylogSetup uses as the minimum gap between alert mails.
            if (!TimeSpan.TryParse(ConfigurationManager.AppSettings["LoggingMailInterval"], out timeSpanValue))
            {
                timeSpanValue = TimeSpan.FromHours(1);
            }
            retval.LoggingMailInterval = timeSpanValue;

            return retval;
        }


    }
}
