/*
 * Says whether the call's media is voice; voice is written only when voiceSpecified is true, and
 * reading a voice element sets voiceSpecified.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public class MediaClass {

        private bool voiceField;

        private bool voiceFieldSpecified;

        public bool voice {
            get {
                return this.voiceField;
            }
            set {
                this.voiceField = value;
            }
        }

        /// <summary>
        /// Kept out of the XML by XmlIgnore; setting voice alone writes nothing, e.g. voice=true
        /// with voiceSpecified false gives a mediaClass element with no children.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool voiceSpecified {
            get {
                return this.voiceFieldSpecified;
            }
            set {
                this.voiceFieldSpecified = value;
            }
        }
    }
}
