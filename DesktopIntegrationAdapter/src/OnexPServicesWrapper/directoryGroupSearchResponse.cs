/*
 * Holds the groups returned by a directory group search; Deserilizer reads it from a
 * directoryGroupSearchResponse root element.
 */
namespace OnexPServicesWrapper {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class directoryGroupSearchResponse {

        private directoryContactGroup[] listField;

        /// <summary>
        /// Each group is its own list element directly under the root, with no wrapper, and the
        /// array keeps the groups in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("list", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public directoryContactGroup[] list {
            get {
                return this.listField;
            }
            set {
                this.listField = value;
            }
        }
    }
}
