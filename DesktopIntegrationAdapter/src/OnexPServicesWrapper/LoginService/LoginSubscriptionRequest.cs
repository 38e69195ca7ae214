/*
 * Lists the event types a login subscribes to and the HttpMethod for them, nested as
 * userLoginRequest's loginSubscriptionRequest element; it has no XmlRoot, so it is never a
 * document on its own.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;
    using DesktopIntegration.Adapter;

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public class LoginSubscriptionRequest {

        private EventType[] eventTypesField;

        private HttpMethod httpMethodField;

        private bool httpMethodFieldSpecified;

        /// <summary>
        /// Each item is its own eventTypes element directly inside this one, with no wrapper; a
        /// null or empty array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("eventTypes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EventType[] eventTypes {
            get {
                return this.eventTypesField;
            }
            set {
                this.eventTypesField = value;
            }
        }

        /// <summary>
        /// Written as an attribute such as httpMethod="WEBSOCKET", and only when
        /// httpMethodSpecified is true; otherwise no attribute appears, even though the field
        /// defaults to POST.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public HttpMethod httpMethod {
            get {
                return this.httpMethodField;
            }
            set {
                this.httpMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool httpMethodSpecified {
            get {
                return this.httpMethodFieldSpecified;
            }
            set {
                this.httpMethodFieldSpecified = value;
            }
        }
    }
}
