/*
 * XmlSerializer writes the member name as text, AVAILABLE or DND, and fails on any other text,
 * including other letter cases.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.avaya.com/")]
    public enum PresenceMode {

        AVAILABLE,

        DND,
    }
}
