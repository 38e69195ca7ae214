/*
 * Reports whether a conference is locked, identified by a unique conference id in a namespace
 * separate from CSTA.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class ConferenceLockedEvent {

        private string confUniqueIdField;

        private bool isConfLockedField;

        /// <summary>
        /// Looked up in the handler's conference dictionary, which is keyed by call id; if no
        /// stored conference matches, the handler drops the event without notifying the client.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string confUniqueId {
            get {
                return this.confUniqueIdField;
            }
            set {
                this.confUniqueIdField = value;
            }
        }

        /// <summary>
        /// A missing element reads as false, so an event that lacks it marks the conference
        /// unlocked.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool isConfLocked {
            get {
                return this.isConfLockedField;
            }
            set {
                this.isConfLockedField = value;
            }
        }
    }
}
