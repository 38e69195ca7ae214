/*
 * Pairs a connection identifier with an endpoint device, forming one entry of ConferencedEvent's
 * connection list.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class ConnectionListItem {

        private ConnectionID newConnectionField;

        private DeviceID endpointField;

        /// <summary>
        /// Properties are written in declaration order, so newConnection always comes before
        /// endpoint. Reordering these properties changes the element order in the output.
        /// </summary>
        public ConnectionID newConnection {
            get {
                return this.newConnectionField;
            }
            set {
                this.newConnectionField = value;
            }
        }

        public DeviceID endpoint {
            get {
                return this.endpointField;
            }
            set {
                this.endpointField = value;
            }
        }
    }
}
