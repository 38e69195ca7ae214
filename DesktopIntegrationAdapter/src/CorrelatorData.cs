/*
 * Holds correlator bytes for the XmlSerializer, written inside a child element named string.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class CorrelatorData {

        private byte[] itemField;

        /// <summary>
        /// The bytes travel as hexBinary text, so the three bytes 01 02 0F become "01020F".
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("string", DataType="hexBinary")]
        public byte[] Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
