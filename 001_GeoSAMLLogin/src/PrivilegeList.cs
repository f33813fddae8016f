/*
 * XmlSerializer mapping for the OIOBPP privilege list that DecodeOIOBPPObject reads from a SAML
 * attribute. The root PrivilegeList element lives in the basic_privilege_profile namespace and
 * holds repeated PrivilegeGroup elements in no namespace. Each group carries a Privilege, a Scope
 * attribute and any number of Constraint elements, whose Name is an attribute and whose value is
 * the element text. When elements are absent, the matching array property stays null rather than
 * empty.
 */
using System.Xml.Serialization;

namespace GeoSAMLLogin
{
    // 
    // Dette snippet blev genererer af en C#-tool vha. som XSD.exe (XML Schema Definition Tool som script: 
    //             xsd.exe PrireVexSAML.xsd /classes /namespace:PrireVexSAML.BasicPrivProfile /types:PrivilegeList /out:.)
    // Resultatet blev manuelt tuned, idet at arv blev fjernet, PrireVexSAML.BasicPrivProfile blev til PrireVexSAML (hele namespace-problematikken), og XSD var tilpasset
    // til ikke nullable i C# pt.

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://itst.dk/oiosaml/basic_privilege_profile")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://itst.dk/oiosaml/basic_privilege_profile", IsNullable = false)]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PrivilegeList
    {

        private PrivilegeGroup[] privilegeGroupField;

        /// <summary>
        /// Namespace "" makes the serializer expect PrivilegeGroup children unqualified even though
        /// their parent is namespaced, so a namespaced PrivilegeGroup is skipped.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PrivilegeGroup", Namespace = "")]
        public PrivilegeGroup[] PrivilegeGroup
        {
            get
            {
                return this.privilegeGroupField;
            }
            set
            {
                this.privilegeGroupField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PrivilegeGroup
    {

        private string privilegeField;

        private PrivilegeGroupConstraint[] constraintField;

        private string scopeField;

        public string Privilege
        {
            get
            {
                return this.privilegeField;
            }
            set
            {
                this.privilegeField = value;
            }
        }

        /// <summary>
        /// Each Constraint element becomes one array item in document order, and with none the
        /// array stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Constraint")]
        public PrivilegeGroupConstraint[] Constraint
        {
            get
            {
                return this.constraintField;
            }
            set
            {
                this.constraintField = value;
            }
        }

        /// <summary>
        /// Read from the Scope attribute of the PrivilegeGroup element, not from a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Scope
        {
            get
            {
                return this.scopeField;
            }
            set
            {
                this.scopeField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PrivilegeGroupConstraint
    {

        private string nameField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <summary>
        /// The element's inner text becomes Value, while its Name attribute fills Name.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
