/*
 * Maps a root element that carries a set of directory contacts, which XmlSerializer reads into, or
 * writes from, one directoryContact array.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class externalDirectoryContacts {

        private directoryContact[] contactField;

        /// <summary>
        /// Contacts repeat as flat "contact" elements with no wrapper element; a null array writes
        /// none of them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("contact", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public directoryContact[] contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
    }
}
