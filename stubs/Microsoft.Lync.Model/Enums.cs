// Stand-in for the Lync client SDK (Microsoft.Lync.Model): its enumerations, with the SDK's names
// and, for ContactAvailability, the SDK's values (the add-in compares them with < and publishes
// them as int).
namespace Microsoft.Lync.Model
{
    public enum ContactAvailability
    {
        Invalid = -1,
        None = 0,
        Free = 3500,
        FreeIdle = 5000,
        Busy = 6500,
        BusyIdle = 7500,
        DoNotDisturb = 9500,
        TemporarilyAway = 12500,
        Away = 15500,
        Offline = 18500
    }

    public enum ContactInformationType
    {
        Availability,
        ActivityId,
        DisplayName,
        ContactEndpoints
    }

    public enum PublishableContactInformationType
    {
        Availability,
        ActivityId
    }

    public enum ContactEndpointType
    {
        WorkPhone,
        MobilePhone,
        HomePhone,
        OtherPhone
    }
}
