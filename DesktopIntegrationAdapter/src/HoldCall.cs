/*
 * The CSTA HoldCall request, carrying the connection of the call to hold; Serializer writes it as
 * a HoldCall root element in the CSTA ed4 namespace, and Deserilizer finds it under that same
 * name.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class HoldCall {

        private ConnectionID callToBeHeldField;

        /// <summary>
        /// Written as a child element qualified with the CSTA namespace; when null, the element is
        /// left out.
        /// </summary>
        public ConnectionID callToBeHeld {
            get {
                return this.callToBeHeldField;
            }
            set {
                this.callToBeHeldField = value;
            }
        }
    }
}
