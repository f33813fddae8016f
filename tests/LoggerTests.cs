/*
 * Builds Logger from Log_ConfigurationRepository and checks the severity labels, the level
 * threshold, GELF over UDP and the outage mail. All log files under logs/ and all of /tmp/smtp.log
 * persist between tests and runs. Each test therefore finds its own lines through a fresh GUID
 * marker, or compares a mail count with one taken beforehand. GlobalLoginS.TimeSinceLastMail is
 * static state shared by every Logger, so the Graylog test resets it first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace GeoSAMLLogin.Tests
{
    /// <summary>
    /// Logger as the site builds it from Log_ConfigurationRepository. The file log goes under
    /// logs/ beside the test assembly; the alert mails reach the SMTP server of tools/services.sh.
    /// </summary>
    public class LoggerTests
    {
        /// <summary>
        /// Only the type and level vary per test. Port 0 and the one-hour mail interval are
        /// overwritten or relied on where a test needs them.
        /// </summary>
        private static Log_ConfigurationRepository Configuration(string type, string level) => new Log_ConfigurationRepository
        {
            PrirevexServiceName = "GeoSAMLLogin tests",
            LoggingType = type,
            LoggingLevel = level,
            LoggingAddress = "127.0.0.1",
            LoggingPort = 0,
            LoggingMailHost = "127.0.0.1",
            LoggingMailFromAddress = "tests@localhost",
            LoggingMailToAddress = "drift@localhost",
            LoggingMailInterval = TimeSpan.FromHours(1)
        };

        /// <summary>
        /// Joins every file under logs/, so assertions can only test for containment. The marker
        /// keeps them from matching lines written by earlier tests.
        /// </summary>
        private static string FileLog() => string.Concat(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs")).Select(File.ReadAllText));

        /// <summary>
        /// Counts every outage mail ever received, so tests compare against a count taken before
        /// they act.
        /// </summary>
        private static int GraylogMails() => Regex.Matches(File.ReadAllText("/tmp/smtp.log"), "Subject: Unable to log to Graylog").Count;

        [Fact]
        public void ConfigurationDefaultsPortAndMailInterval()
        {
            // tests/App.config names the service and the type, and neither port nor interval.
            var configuration = Log_Configuration.GetLog_Configuration();
            Assert.Equal("GeoSAMLLogin tests", configuration.PrirevexServiceName);
            Assert.Equal("file", configuration.LoggingType);
            Assert.Equal(0, configuration.LoggingPort);
            Assert.Equal(TimeSpan.FromHours(1), configuration.LoggingMailInterval);
        }

        [Fact]
        public void FileLogHasSeverityLabelsAndMovesLongMessagesIntoTheDataText()
        {
            var configuration = Configuration("file", "info");
            var logger = new Logger(configuration, typeof(LoggerTests));
            var marker = Guid.NewGuid().ToString("N");
            // 282 characters: the 32 hex digits of the marker plus 250 x. The assertion expects it
            // followed by " - data".
            var longMessage = marker + new string('x', 250);

            logger.Log("error " + marker, TraceLevel.Error, configuration);
            logger.Log("warning " + marker, TraceLevel.Warning, configuration);
            logger.Log("info " + marker, TraceLevel.Info, configuration);
            logger.Log(longMessage, TraceLevel.Info, configuration, dataText: "data");

            var log = FileLog();
            // Error is labelled "Technical Error" and Warning "Data Related Error", each followed
            // by the logger type's full name, " - " and the message.
            Assert.Contains("Technical Error GeoSAMLLogin.Tests.LoggerTests - error " + marker, log);
            Assert.Contains("Data Related Error GeoSAMLLogin.Tests.LoggerTests - warning " + marker, log);
            Assert.Contains("Info GeoSAMLLogin.Tests.LoggerTests - info " + marker, log);
            Assert.Contains(longMessage + " - data", log);
        }

        [Fact]
        public void LoggingLevelSetsTheThreshold()
        {
            // Each tuple is level, then whether Info is written, then whether Verbose is written.
            // For example, "warning" drops both, while a null level behaves like "info" and keeps
            // Info only.
            var cases = new[] { ("off", false, false), ("error", false, false), ("warning", false, false), (null, true, false), ("info", true, false), ("debug", true, true), ("verbose", true, true), ("all", true, true) };
            foreach (var (level, info, verbose) in cases)
            {
                var configuration = Configuration("file", level);
                var logger = new Logger(configuration, typeof(LoggerTests));
                var marker = Guid.NewGuid().ToString("N");
                logger.Log("info " + marker, TraceLevel.Info, configuration);
                logger.Log("verbose " + marker, TraceLevel.Verbose, configuration);

                var log = FileLog();
                Assert.True(info == log.Contains("info " + marker), "info at " + level);
                Assert.True(verbose == log.Contains("verbose " + marker), "verbose at " + level);
            }
        }

        [Fact]
        public void GraylogGetsGelfAndAnUnansweredApiMailsOncePerInterval()
        {
            // The listener takes the role of Graylog on a free loopback port. The 10-second
            // timeout makes Receive throw rather than hang when no datagram arrives.
            using (var graylog = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                graylog.Client.ReceiveTimeout = 10000;
                var configuration = Configuration("graylog", "info");
                configuration.LoggingPort = ((IPEndPoint)graylog.Client.LocalEndPoint).Port;
                // Cleared so that this first outage is mailed regardless of earlier tests.
                GlobalLoginS.TimeSinceLastMail = null;
                var mails = GraylogMails();

                // Nothing answers on 127.0.0.1:9000, so the first Logger mails and logs the outage.
                new Logger(configuration, typeof(LoggerTests));
                IPEndPoint sender = null;
                // The outage report itself arrives as GELF. Level 3 is what GelfLayout gives for
                // Error.
                var gelf = Encoding.UTF8.GetString(graylog.Receive(ref sender));
                Assert.Contains("\"version\":\"1.1\"", gelf);
                Assert.Contains("\"level\":3", gelf);
                Assert.Contains("Graylog is unavailable on 127.0.0.1:" + configuration.LoggingPort, gelf);
                Assert.Equal(mails + 1, GraylogMails());
                Assert.Contains("PrireVexServiceName: <td/><td>GeoSAMLLogin tests", File.ReadAllText("/tmp/smtp.log"));

                // A second outage within the one-hour interval sends no further mail.
                new Logger(configuration, typeof(LoggerTests));
                Assert.Equal(mails + 1, GraylogMails());
            }

            // A setup that fails is reported on the error output.
            var errors = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(errors);
            try
            {
                var hostName = Configuration("graylog", "info");
                hostName.LoggingAddress = "localhost";
                new Logger(hostName, typeof(LoggerTests));
            }
            finally
            {
                // Restored in finally so that later tests write to the real error stream even if
                // the constructor throws.
                Console.SetError(standardError);
            }
            Assert.Contains("log4net:ERROR", errors.ToString());
        }
    }
}
