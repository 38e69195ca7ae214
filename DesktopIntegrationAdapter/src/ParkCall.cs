/*
 * A CSTA request that XmlSerializer writes as a root ParkCall element. It holds the connection to
 * park and the device to park it on as two child elements in the ECMA-323 edition 4 namespace.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ParkCall {

        /// <summary>
        /// Both reference fields stay null until set; a null one is left out of the written XML
        /// instead of being written as an empty element.
        /// </summary>
        private ConnectionID parkingField;

        private DeviceID parkToField;

        public ConnectionID parking {
            get {
                return this.parkingField;
            }
            set {
                this.parkingField = value;
            }
        }

        public DeviceID parkTo {
            get {
                return this.parkToField;
            }
            set {
                this.parkToField = value;
            }
        }
    }
}
