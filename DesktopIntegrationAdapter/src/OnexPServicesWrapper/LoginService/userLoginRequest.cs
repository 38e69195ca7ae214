/*
 * Holds the login request sent to the server: the application name and version, the user name and
 * password, and the event subscription. Serializer writes it as a userLoginRequest root element in
 * the type's namespace, with unqualified children in declaration order. Null properties are left
 * out, so a request with no loginSubscriptionRequest carries no subscription element.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://openapi.common.galdevia.com/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://openapi.common.galdevia.com/", IsNullable=false)]
    public class userLoginRequest {

        private string applicationNameField;

        private string userNameField;

        private string userPasswordField;

        private string applicationVersionField;

        private LoginSubscriptionRequest loginSubscriptionRequestField;

        /// <summary>
        /// The string children are written as they are; an empty string writes an empty element,
        /// while null writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string applicationName {
            get {
                return this.applicationNameField;
            }
            set {
                this.applicationNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userPassword {
            get {
                return this.userPasswordField;
            }
            set {
                this.userPasswordField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string applicationVersion {
            get {
                return this.applicationVersionField;
            }
            set {
                this.applicationVersionField = value;
            }
        }

        /// <summary>
        /// A nested element whose eventTypes children and httpMethod attribute come from
        /// LoginSubscriptionRequest; the attribute appears only when its httpMethodSpecified is
        /// set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LoginSubscriptionRequest loginSubscriptionRequest {
            get {
                return this.loginSubscriptionRequestField;
            }
            set {
                this.loginSubscriptionRequestField = value;
            }
        }
    }
}
