/*
 * A root SetMicrophoneMute CSTA request: the device, an auditory apparatus identifier held as a
 * string, the mute flag and optional common arguments.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4", IsNullable=false)]
    public class SetMicrophoneMute {

        private DeviceID deviceField;

        /// <summary>
        /// A plain string, so the serializer applies no format to it; null leaves the element out.
        /// </summary>
        private string auditoryApparatusField;

        /// <summary>
        /// Always written, since there is no Specified flag; a new instance sends false unless this
        /// is set.
        /// </summary>
        private bool microphoneMuteOnField;

        /// <summary>
        /// Leaving this null omits the extensions element entirely, so it is optional when writing.
        /// </summary>
        private CSTACommonArguments extensionsField;

        public DeviceID device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }

        public string auditoryApparatus {
            get {
                return this.auditoryApparatusField;
            }
            set {
                this.auditoryApparatusField = value;
            }
        }

        public bool microphoneMuteOn {
            get {
                return this.microphoneMuteOnField;
            }
            set {
                this.microphoneMuteOnField = value;
            }
        }

        public CSTACommonArguments extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }
}
