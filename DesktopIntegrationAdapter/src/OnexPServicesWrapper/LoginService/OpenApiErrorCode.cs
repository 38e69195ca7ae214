/*
 * Member names are the exact error texts. The order differs from userLoginResponseLoginFailureCode
 * (UNKNOWN is 5 here and 1 there), so convert between the two by name, not by number, and only for
 * names both enums have.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public enum OpenApiErrorCode {

        NONE,

        INVALID_CREDENTIALS,

        ALREADY_LOGED_IN,

        LICENSE_NOT_AVAILABLE,

        SERVER_PROBLEM,

        UNKNOWN,

        SYSTEM_STARTUP_IN_PROGRESS,

        SYSTEM_DOWN,

        USER_CONFIGURATION_PROBLEM,

        USER_NO_CONFIGURATION,

        CSTA_PROVIDER_NOT_AVAILABLE,

        CSTA_RESOURCE_NOT_AVAILABLE,

        SESSION_ERROR,

        UNAUTHORIZED,

        UNSUPPORTED_APPLICATION_VERSION,

        PREFFERED_EDITION_LICENSE_NOT_AVAILABLE,
    }
}
