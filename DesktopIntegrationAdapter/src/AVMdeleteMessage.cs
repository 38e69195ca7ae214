/*
 * Request to delete a voicemail message, naming the device and the message id. The root element is
 * spelled AVMDeleteMessage, while the class and schema type keep the lowercase d.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", TypeName="AVMdeleteMessage")]
    [System.Xml.Serialization.XmlRootAttribute("AVMDeleteMessage", Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class AVMdeleteMessage {

        private DeviceID deviceField;

        /// <summary>
        /// A long cannot be null, so messageFieldSpecified records whether it is sent.
        /// </summary>
        private long messageField;

        private bool messageFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DeviceID device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }

        /// <summary>
        /// Follows XmlSerializer's Specified convention: while this is false the message element is
        /// not written, whatever message holds. On reading, it is set to true only if the element
        /// was present. Callers must set it to true after assigning message.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool messageSpecified {
            get {
                return this.messageFieldSpecified;
            }
            set {
                this.messageFieldSpecified = value;
            }
        }
    }
}
