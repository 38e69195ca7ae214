/*
 * Member names are the reply text; NONE is value 0, so an absent code reads as NONE.
 */
namespace OnexPServicesWrapper.LoginService {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public enum userLoginResponseXmppConnectionFailureCode {

        NONE,

        SERVER_NOT_CONFIGURED,
    }
}
