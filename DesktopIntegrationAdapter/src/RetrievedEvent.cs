/*
 * A root RetrievedEvent CSTA event naming the retrieved connection, plus an optional local
 * connection state and an optional cause. Each optional member has a Specified companion that
 * XmlSerializer sets on reading and consults on writing. The companion is what shows whether the
 * element was actually present.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class RetrievedEvent {

        private ConnectionID retrievedConnectionField;

        private LocalConnectionState localConnectionInfoField;

        /// <summary>
        /// Stays false after reading a message without localConnectionInfo; in that case
        /// localConnectionInfo holds only its default.
        /// </summary>
        private bool localConnectionInfoFieldSpecified;

        private EventCause causeField;

        private bool causeFieldSpecified;

        public ConnectionID retrievedConnection {
            get {
                return this.retrievedConnectionField;
            }
            set {
                this.retrievedConnectionField = value;
            }
        }

        public LocalConnectionState localConnectionInfo {
            get {
                return this.localConnectionInfoField;
            }
            set {
                this.localConnectionInfoField = value;
            }
        }

        /// <summary>
        /// Not itself part of the XML. When building a message, set it true together with
        /// localConnectionInfo, or the element is not written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool localConnectionInfoSpecified {
            get {
                return this.localConnectionInfoFieldSpecified;
            }
            set {
                this.localConnectionInfoFieldSpecified = value;
            }
        }

        public EventCause cause {
            get {
                return this.causeField;
            }
            set {
                this.causeField = value;
            }
        }

        /// <summary>
        /// While false, cause holds nothing read from the message and is not written out.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool causeSpecified {
            get {
                return this.causeFieldSpecified;
            }
            set {
                this.causeFieldSpecified = value;
            }
        }
    }
}
