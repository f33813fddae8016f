// Stand-in for the Gelf4Net library (not served by NuGet): writes each event as one GELF 1.1
// JSON message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using log4net.Core;
using log4net.Layout;

namespace Gelf4Net.Layout
{
    public class GelfLayout : LayoutSkeleton
    {
        public GelfLayout()
        {
            IgnoresException = false;
        }

        public override void ActivateOptions()
        {
        }

        public override void Format(TextWriter writer, LoggingEvent loggingEvent)
        {
            var message = new Dictionary<string, object>
            {
                ["version"] = "1.1",
                ["host"] = Environment.MachineName,
                ["short_message"] = loggingEvent.RenderedMessage,
                ["timestamp"] = (loggingEvent.TimeStamp.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds,
                ["level"] = SyslogLevel(loggingEvent.Level),
                ["_logger"] = loggingEvent.LoggerName
            };
            if (loggingEvent.ExceptionObject != null)
                message["full_message"] = loggingEvent.ExceptionObject.ToString();

            writer.Write(new JavaScriptSerializer().Serialize(message));
        }

        private static int SyslogLevel(Level level)
        {
            if (level >= Level.Fatal) return 2;
            if (level >= Level.Error) return 3;
            if (level >= Level.Warn) return 4;
            if (level >= Level.Info) return 6;
            return 7;
        }
    }
}
