/*
 * Written and read by member name, voice or audio; any other text makes the reading fail.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ecma-international.org/standards/ecma-323/csta/ed4")]
    public enum MediaClassComponents {

        voice,

        audio,
    }
}
