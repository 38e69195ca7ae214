/*
 * A root SingleStepTransferCall CSTA request: the active connection, the device to transfer to, an
 * optional account code carried as hex, and a subject string.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class SingleStepTransferCall {

        private ConnectionID activeCallField;

        private DeviceID transferredToField;

        /// <summary>
        /// Raw bytes rather than text; null omits the accountCode element.
        /// </summary>
        private byte[] accountCodeField;

        private string subjectOfCallField;

        public ConnectionID activeCall {
            get {
                return this.activeCallField;
            }
            set {
                this.activeCallField = value;
            }
        }

        public DeviceID transferredTo {
            get {
                return this.transferredToField;
            }
            set {
                this.transferredToField = value;
            }
        }

        /// <summary>
        /// hexBinary writes the bytes as hex digit pairs instead of the default Base64. For
        /// example, bytes 0x01 0xAB become the text 01AB. Reading parses the pairs back and fails
        /// on an odd digit count or non-hex characters.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("accountCode", DataType="hexBinary")]
        public byte[] accountCode {
            get {
                return this.accountCodeField;
            }
            set {
                this.accountCodeField = value;
            }
        }

        public string subjectOfCall {
            get {
                return this.subjectOfCallField;
            }
            set {
                this.subjectOfCallField = value;
            }
        }
    }
}
