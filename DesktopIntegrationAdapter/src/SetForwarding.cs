/*
 * A root SetForwarding CSTA request: the device, an optional forwarding type, the forward
 * destination, an activation flag, an optional ring count and a ring duration string. Only
 * forwardingType and ringCount have Specified flags. activateForward is always written, and the
 * reference-typed device, forwardDN and ringDuration are omitted when null.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class SetForwarding {

        private DeviceID deviceField;

        private ForwardingType forwardingTypeField;

        /// <summary>
        /// Must be set true along with forwardingType, or the element is left out. On reading, an
        /// absent element leaves this false and forwardingType at its default.
        /// </summary>
        private bool forwardingTypeFieldSpecified;

        private DeviceID forwardDNField;

        /// <summary>
        /// Always serialized, so a fresh instance writes activateForward as false.
        /// </summary>
        private bool activateForwardField;

        /// <summary>
        /// A long, so any 64-bit integer text parses; non-numeric or out-of-range text fails
        /// deserialization.
        /// </summary>
        private long ringCountField;

        /// <summary>
        /// Example: ringCount = 3 with ringCountSpecified false writes no ringCount element;
        /// setting both writes the element with text 3.
        /// </summary>
        private bool ringCountFieldSpecified;

        /// <summary>
        /// Kept as a plain string, so XmlSerializer checks no format; whatever text is set is
        /// written unchanged.
        /// </summary>
        private string ringDurationField;

        public DeviceID device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }

        public ForwardingType forwardingType {
            get {
                return this.forwardingTypeField;
            }
            set {
                this.forwardingTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool forwardingTypeSpecified {
            get {
                return this.forwardingTypeFieldSpecified;
            }
            set {
                this.forwardingTypeFieldSpecified = value;
            }
        }

        public DeviceID forwardDN {
            get {
                return this.forwardDNField;
            }
            set {
                this.forwardDNField = value;
            }
        }

        public bool activateForward {
            get {
                return this.activateForwardField;
            }
            set {
                this.activateForwardField = value;
            }
        }

        public long ringCount {
            get {
                return this.ringCountField;
            }
            set {
                this.ringCountField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ringCountSpecified {
            get {
                return this.ringCountFieldSpecified;
            }
            set {
                this.ringCountFieldSpecified = value;
            }
        }

        public string ringDuration {
            get {
                return this.ringDurationField;
            }
            set {
                this.ringDurationField = value;
            }
        }
    }
}
