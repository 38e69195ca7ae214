/*
 * Holds the server's reply to a login: the client session ID, the user's extension, switch device
 * and monitor ID, the subscription URL, and two separate failure codes. LoginService's Deserilizer
 * reads it from a userLoginResponse root element with unqualified children; each string child
 * stays null when its element is absent.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class userLoginResponse {

        private string clientSessionIDField;

        private string userExtensionField;

        private string userSwitchDeviceField;

        private string userMonitorIDField;

        private userLoginResponseLoginFailureCode loginFailureCodeField;

        private userLoginResponseXmppConnectionFailureCode xmppConnectionFailureCodeField;

        private string subscriptionUrlField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientSessionID {
            get {
                return this.clientSessionIDField;
            }
            set {
                this.clientSessionIDField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userExtension {
            get {
                return this.userExtensionField;
            }
            set {
                this.userExtensionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userSwitchDevice {
            get {
                return this.userSwitchDeviceField;
            }
            set {
                this.userSwitchDeviceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userMonitorID {
            get {
                return this.userMonitorIDField;
            }
            set {
                this.userMonitorIDField = value;
            }
        }

        /// <summary>
        /// Has no Specified flag, so a missing element reads as NONE, the first member; NONE
        /// therefore covers both an explicit NONE and no code sent. A code text outside
        /// userLoginResponseLoginFailureCode makes XmlSerializer throw InvalidOperationException,
        /// which Deserlize turns into a null result for the whole response.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public userLoginResponseLoginFailureCode loginFailureCode {
            get {
                return this.loginFailureCodeField;
            }
            set {
                this.loginFailureCodeField = value;
            }
        }

        /// <summary>
        /// Kept apart from loginFailureCode, so a reply can carry NONE in one and a failure in the
        /// other; it also reads as NONE when absent.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public userLoginResponseXmppConnectionFailureCode xmppConnectionFailureCode {
            get {
                return this.xmppConnectionFailureCodeField;
            }
            set {
                this.xmppConnectionFailureCodeField = value;
            }
        }

        /// <summary>
        /// Kept as the raw element text; nothing here checks its form.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string subscriptionUrl {
            get {
                return this.subscriptionUrlField;
            }
            set {
                this.subscriptionUrlField = value;
            }
        }
    }
}
