/*
 * Wraps a connection identifier as a sequence of callID elements in the ECMA-323 namespace, with
 * no root element of its own.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class ConnectionID {

        private object[] itemsField;

        /// <summary>
        /// Each string item is written as one callID element, and each callID that is read becomes
        /// one string item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("callID", typeof(string))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
