// Stand-in for the OIOSAML.NET library (not served by NuGet): the federation settings, read from
// the <FederationConfig> section of Web.config.
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Serialization;

namespace dk.nita.saml20.config
{
    public static class ConfigurationInstance<T> where T : class
    {
        public static T GetConfig()
        {
            return (T)ConfigurationManager.GetSection(typeof(T).Name);
        }
    }

    public class FederationConfig : IConfigurationSectionHandler
    {
        public Certificate SigningCertificate { get; set; }
        public string SessionCookieName { get; set; }
        public IDPEndpoints IDPEndPoints { get; set; }
        [XmlArrayItem("add")]
        public List<ActionConfig> Actions { get; set; }
        public string AuditLoggingType { get; set; }
        public string LogoutRedirectUrl { get; set; }

        public object Create(object parent, object configContext, XmlNode section)
        {
            return new XmlSerializer(typeof(FederationConfig)).Deserialize(new XmlNodeReader(section));
        }
    }

    public class Certificate
    {
        /// <summary>The certificate file, relative to the site's root.</summary>
        [XmlAttribute("file")]
        public string File { get; set; }

        public X509Certificate2 GetCertificate()
        {
            try
            {
                return new X509Certificate2(HostingEnvironment.MapPath("~/" + File) ?? File);
            }
            catch (System.Exception ex)
            {
                throw new ConfigurationErrorsException("Unable to load the signing certificate " + File, ex);
            }
        }
    }

    public class IDPEndpoints
    {
        [XmlElement("add")]
        public List<IDPEndPoint> IDPEndPoints { get; set; }
    }

    public class IDPEndPoint
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("url")]
        public string Url { get; set; }
    }

    public class ActionConfig
    {
        [XmlAttribute("type")]
        public string Type { get; set; }
    }
}
