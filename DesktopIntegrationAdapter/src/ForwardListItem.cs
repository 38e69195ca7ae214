/*
 * Describes one forwarding setting as a named ECMA-323 type: the forwarding kind, whether it is
 * on, and the forward target as plain text.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class ForwardListItem {

        /// <summary>
        /// Always written, as forwardImmediate, the zero member, when unset.
        /// </summary>
        private ForwardingType forwardingTypeField;

        private bool forwardStatusField;

        /// <summary>
        /// A bare string, unlike the DeviceID that ForwardingEvent uses for its target, so no
        /// number type or media attributes come with it.
        /// </summary>
        private string forwardDNField;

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

        public string forwardDN {
            get {
                return this.forwardDNField;
            }
            set {
                this.forwardDNField = value;
            }
        }
    }
}
