/*
 * Holds one directory contact group's id and name as unqualified child elements, each null when
 * absent. It has no XmlRoot, so it is read only as a list item of directoryGroupSearchResponse,
 * never as a document of its own.
 */
namespace OnexPServicesWrapper {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public class directoryContactGroup {

        private string idField;

        private string nameField;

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
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
