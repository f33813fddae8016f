using dk.nita.saml20.identity;
using log4net.Config;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using log4net;

namespace GeoSAMLLogin
{
    /// <summary>
    /// Some conveniences
    /// </summary>
    public static class GeoSAMLUtilitiesESSOUtilities
    {
        private static readonly Log_ConfigurationRepository _conf = Log_Configuration.GetLog_Configuration();
        private static readonly Logger _logger = new Logger(_conf, MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Convert one string object as stored in SAML2.0 into a PrivilegeList-class object
        /// <para>NB: These classes are of auto generated via a Xsd.exe-call, and then cleaned up vs. this scarse reflection as objects of class basic_privilege_profile</para>
        /// </summary>
        /// <param name="base64OIOBPPString">String from c# SAML2.0 as a base64-encoded string</param>
        /// <param name="privList">The string converted into an object</param>
        /// <returns>False if any errors</returns>
        public static bool DecodeOIOBPPObject(string base64OIOBPPString, out PrivilegeList privList)
        {
            // privList stays null on every failure path, so callers must check the return value,
            // not the out value.
            privList = null;
            string s = "";
            
            try
            {
                // Bad base64, non-UTF-8 bytes and malformed XML all land in the catch below and
                // return false.
                s = Encoding.UTF8.GetString(Convert.FromBase64String(base64OIOBPPString));

                var sr = new XmlSerializer(typeof(PrivilegeList));
                TextReader textReader = new StringReader(s);

                // DTDs are forbidden and external resolution is off, so the decoded XML cannot
                // pull in external entities.
                using (var xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    privList = (PrivilegeList)sr.Deserialize(xmlReader);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The log entry holds both the raw base64 input and whatever text was decoded
                // before the failure.
                _logger.Log("DecodeOIOBPPObject('" + base64OIOBPPString + "', out PrivilegeList => '" + s + "'): En fejl er opstået", TraceLevel.Error, _conf, ex);
                return false;
            }
        }

    }
}
