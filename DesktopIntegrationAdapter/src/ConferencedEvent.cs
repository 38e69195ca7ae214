/*
 * Carries a conference event in the form the XmlSerializer reads and writes. It is an anonymous
 * type that can also stand alone as a root element named ConferencedEvent in the ECMA-323
 * namespace. Its three values are plain fields behind get/set properties with no checks, so any of
 * them is null after reading input that lacks its element.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ConferencedEvent {

        private ConnectionID primaryOldCallField;

        private SubjectDeviceID conferencingDeviceField;

        private ConnectionListItem[] conferenceConnectionsField;

        public ConnectionID primaryOldCall {
            get {
                return this.primaryOldCallField;
            }
            set {
                this.primaryOldCallField = value;
            }
        }

        public SubjectDeviceID conferencingDevice {
            get {
                return this.conferencingDeviceField;
            }
            set {
                this.conferencingDeviceField = value;
            }
        }

        /// <summary>
        /// Written as a conferenceConnections wrapper holding one connectionListItem child per
        /// entry. Null entries are left out rather than written as nil, so an array of three with
        /// one null gives two children.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("connectionListItem", IsNullable=false)]
        public ConnectionListItem[] conferenceConnections {
            get {
                return this.conferenceConnectionsField;
            }
            set {
                this.conferenceConnectionsField = value;
            }
        }
    }
}
