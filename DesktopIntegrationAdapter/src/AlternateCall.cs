/*
 * Request to switch between a held call and an active call, carried as two connection ids. It is
 * an anonymous CSTA type that serializes as a root element.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class AlternateCall {

        private ConnectionID heldCallField;

        private ConnectionID activeCallField;

        /// <summary>
        /// These properties have no XmlElement attribute, so their elements take the class's CSTA
        /// namespace instead of the unqualified form used by the AVM and ARS types.
        /// </summary>
        public ConnectionID heldCall {
            get {
                return this.heldCallField;
            }
            set {
                this.heldCallField = value;
            }
        }

        public ConnectionID activeCall {
            get {
                return this.activeCallField;
            }
            set {
                this.activeCallField = value;
            }
        }
    }
}
