/*
 * Asks for digits to be sent on a connection. Root element GenerateDigits holds the target
 * connection, the characters as text and the digit mode.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class GenerateDigits {

        private ConnectionID connectionToSendDigitsField;

        /// <summary>
        /// Not checked here for allowed characters or length; the string is written exactly as
        /// given.
        /// </summary>
        private string charactersToSendField;

        /// <summary>
        /// DigitMode has only dTMF, so this element is always written as dTMF, whether or not it
        /// was set.
        /// </summary>
        private DigitMode digitModeField;

        public ConnectionID connectionToSendDigits {
            get {
                return this.connectionToSendDigitsField;
            }
            set {
                this.connectionToSendDigitsField = value;
            }
        }

        public string charactersToSend {
            get {
                return this.charactersToSendField;
            }
            set {
                this.charactersToSendField = value;
            }
        }

        public DigitMode digitMode {
            get {
                return this.digitModeField;
            }
            set {
                this.digitModeField = value;
            }
        }
    }
}
