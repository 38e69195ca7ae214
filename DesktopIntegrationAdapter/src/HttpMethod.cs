/*
 * Written and read as the member name, POST or WEBSOCKET; LoginSubscriptionRequest sends it as its
 * httpMethod attribute.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public enum HttpMethod {

        POST,

        WEBSOCKET,
    }
}
