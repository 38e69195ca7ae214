/*
 * Names event categories as an XML enum in a namespace separate from the ECMA-323 types around it.
 * Each member is written as its own name, for example CallLogEvents, and reading text that matches
 * none of the seventeen names fails.
 */
namespace DesktopIntegration.Adapter {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://openapi.common.galdevia.com/")]
    public enum EventType {

        CallControlFeaturesEvents,

        CallLogEvents,

        PhysicalDeviceFeaturesEvents,

        DeviceMaintenanceEvents,

        VoicemailServicesEvents,

        SystemServicesCallbackEvents,

        MonitoringServicesCallbackEvents,

        IOServicesFeaturesCallbackEvents,

        LogicalDeviceFeaturesEvents,

        SnapshotServicesCallbackEvents,

        CallAssociatedFeaturesEvents,

        LogoutEvents,

        PresenceEvents,

        DirectoryEvents,

        RecordingServicesEvents,

        PhotoChangeEvents,

        ImEvents,
    }
}
