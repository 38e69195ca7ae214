/*
 * Forms a consultation call request as root element ConsultationCall. It holds the existing call
 * and the device to consult, plus optional correlator data, account code and subject. Every member
 * is a reference type, so each element is written only when it is non-null, and it stays null when
 * missing from input.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ConsultationCall {

        private ConnectionID existingCallField;

        private DeviceID consultedDeviceField;

        private CorrelatorData correlatorDataField;

        private byte[] accountCodeField;

        private string subjectOfCallField;

        public ConnectionID existingCall {
            get {
                return this.existingCallField;
            }
            set {
                this.existingCallField = value;
            }
        }

        public DeviceID consultedDevice {
            get {
                return this.consultedDeviceField;
            }
            set {
                this.consultedDeviceField = value;
            }
        }

        public CorrelatorData correlatorData {
            get {
                return this.correlatorDataField;
            }
            set {
                this.correlatorDataField = value;
            }
        }

        /// <summary>
        /// Written as hexBinary text with two hex digits per byte, so the bytes 0x12 and 0xAB
        /// become "12AB". A null array drops the element.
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
