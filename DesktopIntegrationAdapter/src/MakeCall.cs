/*
 * Holds a CSTA MakeCall request: the calling device and the number to dial, and, where set, an
 * account code, an auto-originate choice, correlator data, media characteristics and a subject.
 * Serializer writes it as a MakeCall root element. Each property has no Form setting, so it
 * becomes a child qualified with the CSTA namespace, written in the order the properties are
 * declared; null properties are left out.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class MakeCall {

        private DeviceID callingDeviceField;

        private DeviceID calledDirectoryNumberField;

        private byte[] accountCodeField;

        private AutoOriginate autoOriginateField;

        private CorrelatorData correlatorDataField;

        private MediaCallCharacteristics mediaCallCharacteristicsField;

        private string subjectOfCallField;

        public DeviceID callingDevice {
            get {
                return this.callingDeviceField;
            }
            set {
                this.callingDeviceField = value;
            }
        }

        public DeviceID calledDirectoryNumber {
            get {
                return this.calledDirectoryNumberField;
            }
            set {
                this.calledDirectoryNumberField = value;
            }
        }

        /// <summary>
        /// Written as hex digits, not Base64: the bytes 0x12 and 0xAB become 12AB; a null array
        /// leaves the element out.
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

        public AutoOriginate autoOriginate {
            get {
                return this.autoOriginateField;
            }
            set {
                this.autoOriginateField = value;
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
        /// Written only when set; inside it, MediaClass writes its voice flag only when
        /// voiceSpecified is true.
        /// </summary>
        public MediaCallCharacteristics mediaCallCharacteristics {
            get {
                return this.mediaCallCharacteristicsField;
            }
            set {
                this.mediaCallCharacteristicsField = value;
            }
        }

        /// <summary>
        /// Plain string element; null leaves it out, while an empty string still writes an empty
        /// subjectOfCall element.
        /// </summary>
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
