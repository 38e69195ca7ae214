/*
 * Requests deletion of call log entries for a device. Unlike its neighbours, this is a named XML
 * type. Its child elements are written without a namespace, while the root stays in the ECMA-323
 * namespace.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class DeleteCallLogEntryList {

        private DeviceID deviceField;

        private uint[] entryIdListField;

        private bool delete_messageField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DeviceID device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }

        /// <summary>
        /// There is no wrapper element. Each id becomes its own entryIdList element, so the ids 4
        /// and 9 produce two sibling entryIdList elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("entryIdList", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint[] entryIdList {
            get {
                return this.entryIdListField;
            }
            set {
                this.entryIdListField = value;
            }
        }

        /// <summary>
        /// With no Specified companion, this element is always written, as false unless set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool delete_message {
            get {
                return this.delete_messageField;
            }
            set {
                this.delete_messageField = value;
            }
        }
    }
}
