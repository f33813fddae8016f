// Stand-in for the OIOSAML.NET library (not served by NuGet): a SAML 2.0 assertion as read from a
// Response, with no signature check.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using dk.nita.saml20.Schema.Core;

namespace dk.nita.saml20.identity
{
    public class Saml20Assertion
    {
        public const string Namespace = "urn:oasis:names:tc:SAML:2.0:assertion";

        public Saml20Assertion(XmlElement assertion)
        {
            Id = assertion.GetAttribute("ID");
            Issuer = assertion["Issuer", Namespace]?.InnerText;
            Subject = assertion.GetElementsByTagName("NameID", Namespace)[0]?.InnerText;
            Attributes = assertion.GetElementsByTagName("Attribute", Namespace).Cast<XmlElement>()
                .Select(a => new SamlAttribute
                {
                    Name = a.GetAttribute("Name"),
                    AttributeValue = a.GetElementsByTagName("AttributeValue", Namespace).Cast<XmlElement>().Select(v => v.InnerText).ToArray()
                }).ToList();
        }

        public string Id { get; }
        public string Issuer { get; }
        public string Subject { get; }
        public List<SamlAttribute> Attributes { get; }
    }
}

namespace dk.nita.saml20.Schema.Core
{
    public class SamlAttribute
    {
        public string Name { get; set; }
        public string[] AttributeValue { get; set; }
    }
}
