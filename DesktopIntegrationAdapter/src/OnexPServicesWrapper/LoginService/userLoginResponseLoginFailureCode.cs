/*
 * Member names are the exact reply texts, so renaming one, e.g. ALREADY_LOGED_IN, changes which
 * text matches; NONE is value 0 and becomes the value when the reply omits the code.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public enum userLoginResponseLoginFailureCode {

        NONE,

        UNKNOWN,

        INVALID_CREDENTIALS,

        ALREADY_LOGED_IN,

        LICENSE_NOT_AVAILABLE,

        SERVER_PROBLEM,

        SYSTEM_NOT_UP,

        SYSTEM_DOWN,

        USER_CONFIGURATION_PROBLEM,

        USER_NO_CONFIGURATION,

        CSTA_PROVIDER_NOT_AVAILABLE,

        CSTA_RESOURCE_NOT_AVAILABLE,

        SESSION_ERROR,

        UNAUTHORIZED,

        PREFERRED_EDITION_LICENSE_NOT_AVAILABLE,

        SERVICE_UNAVAILABLE,

        SERVER_COMMUNICATION_FAILURE,

        HTTP_REDIRECTION_ERROR_3XX,

        HTTP_PROXY_AUTHENTICATION_REQUIRED_407,

        HTTP_CLIENT_ERROR_4XX,
    }
}
