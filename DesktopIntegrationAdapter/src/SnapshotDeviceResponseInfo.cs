/*
 * One entry of SnapshotDeviceData, pairing a connection identifier with its local connection
 * state. It has no XmlRoot, so it only appears nested.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class SnapshotDeviceResponseInfo {

        private ConnectionID connectionIdentifierField;

        /// <summary>
        /// Unlike the event classes, this member has no Specified companion. Nothing records
        /// whether the element was present when the entry was read.
        /// </summary>
        private LocalConnectionState localConnectionStateField;

        public ConnectionID connectionIdentifier {
            get {
                return this.connectionIdentifierField;
            }
            set {
                this.connectionIdentifierField = value;
            }
        }

        public LocalConnectionState localConnectionState {
            get {
                return this.localConnectionStateField;
            }
            set {
                this.localConnectionStateField = value;
            }
        }
    }
}
