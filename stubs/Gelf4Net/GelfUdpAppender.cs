// Stand-in for the Gelf4Net library (not served by NuGet): only the members that LoggerS.cs uses.
// log4net's UdpAppender does the work: each event, rendered by its layout, goes as one UDP
// datagram to RemoteAddress:RemotePort.
using log4net.Appender;

namespace Gelf4Net.Appender
{
    public class GelfUdpAppender : UdpAppender
    {
    }
}
