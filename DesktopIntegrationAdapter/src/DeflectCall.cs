/*
 * Describes a request to divert a call. Root element DeflectCall carries the connection to divert,
 * the new destination device and a subject string. Elements are written in that order, and any
 * member left null is left out.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class DeflectCall {

        private ConnectionID callToBeDivertedField;

        private DeviceID newDestinationField;

        private string subjectOfCallField;

        public ConnectionID callToBeDiverted {
            get {
                return this.callToBeDivertedField;
            }
            set {
                this.callToBeDivertedField = value;
            }
        }

        public DeviceID newDestination {
            get {
                return this.newDestinationField;
            }
            set {
                this.newDestinationField = value;
            }
        }

        /// <summary>
        /// Plain text with no length or content check here. A null value drops the element
        /// entirely.
        /// </summary>
        public string subjectOfCall {
            get {
                return this.subjectOfCallField;
            }
            set {
                this.subjectOfCallField = value;
            }
        }
    }
}
