/*
 * Holds the media class of a call for MakeCall's mediaCallCharacteristics element; mediaClass is a
 * child qualified with the CSTA namespace and is left out when null.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class MediaCallCharacteristics {

        private MediaClass mediaClassField;

        public MediaClass mediaClass {
            get {
                return this.mediaClassField;
            }
            set {
                this.mediaClassField = value;
            }
        }
    }
}
