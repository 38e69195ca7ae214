/*
 * Holds one directory entry for XmlSerializer: an id and a personalId, each written as a child
 * element with no namespace prefix.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public class directoryContact {

        private string idField;

        private string personalIdField;

        /// <summary>
        /// The value is a plain string, so XmlSerializer leaves the element out when it is null and
        /// reads a missing element back as null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string personalId {
            get {
                return this.personalIdField;
            }
            set {
                this.personalIdField = value;
            }
        }
    }
}
