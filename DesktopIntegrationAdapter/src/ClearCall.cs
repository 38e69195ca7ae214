/*
 * Request naming the call to clear, serialized as a CSTA root element in an anonymous type.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class ClearCall {

        private ConnectionID callToBeClearedField;

        /// <summary>
        /// The element is namespace-qualified by default; when the value is null it is left out of
        /// the request.
        /// </summary>
        public ConnectionID callToBeCleared {
            get {
                return this.callToBeClearedField;
            }
            set {
                this.callToBeClearedField = value;
            }
        }
    }
}
