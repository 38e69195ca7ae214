/*
 * Models a device identifier as XML. The identifier text is the element's content, while number
 * type, media classes and sub-domain bytes are carried as attributes.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class DeviceID {

        private string valueField;

        private typeOfNumberEnum typeOfNumberField;

        private MediaClassComponents[] mediaClassField;

        private byte[] switchingSubDomainInformationElementsField;

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        /// <summary>
        /// Has no Specified flag, so this attribute is always written, even when it was never set.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public typeOfNumberEnum typeOfNumber {
            get {
                return this.typeOfNumberField;
            }
            set {
                this.typeOfNumberField = value;
            }
        }

        /// <summary>
        /// An array in an attribute is written as one space-separated list of values, and a null
        /// array leaves the attribute out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MediaClassComponents[] mediaClass {
            get {
                return this.mediaClassField;
            }
            set {
                this.mediaClassField = value;
            }
        }

        /// <summary>
        /// Hex text inside an attribute, two digits per byte, so the bytes 0x0A and 0x01 give
        /// "0A01".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="hexBinary")]
        public byte[] switchingSubDomainInformationElements {
            get {
                return this.switchingSubDomainInformationElementsField;
            }
            set {
                this.switchingSubDomainInformationElementsField = value;
            }
        }
    }
}
