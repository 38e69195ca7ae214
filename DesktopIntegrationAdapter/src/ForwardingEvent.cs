/*
 * Reports a forwarding change as root element ForwardingEvent: the forwarding type, whether it is
 * now on, and the device to forward to.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ForwardingEvent {

        /// <summary>
        /// There are no Specified flags, so forwardingType and forwardStatus are always written, as
        /// forwardImmediate and false when unset.
        /// </summary>
        private ForwardingType forwardingTypeField;

        private bool forwardStatusField;

        /// <summary>
        /// Null when the input has no forwardTo element, and left out of the output when null.
        /// </summary>
        private DeviceID forwardToField;

        public ForwardingType forwardingType {
            get {
                return this.forwardingTypeField;
            }
            set {
                this.forwardingTypeField = value;
            }
        }

        public bool forwardStatus {
            get {
                return this.forwardStatusField;
            }
            set {
                this.forwardStatusField = value;
            }
        }

        public DeviceID forwardTo {
            get {
                return this.forwardToField;
            }
            set {
                this.forwardToField = value;
            }
        }
    }
}
