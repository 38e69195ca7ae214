/*
 * Carries one call log entry, which the event handler passes to INotification.CallLogChanged
 * without looking inside it.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class CallLogEvent {

        private callLogEntry entryField;

        /// <summary>
        /// Unqualified element; a missing entry element leaves this null, and the client then
        /// receives null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public callLogEntry entry {
            get {
                return this.entryField;
            }
            set {
                this.entryField = value;
            }
        }
    }
}
