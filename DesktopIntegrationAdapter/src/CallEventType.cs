namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// The call event that INotification.CallStateChanged reports; Snapshot is a call listed by the
    /// device snapshot.
    /// </summary>
    public enum CallEventType
    {
        Initiated,
        Originated,
        Delivered,
        Established,
        Held,
        Retrieved,
        Cleared,
        Failed,
        Queued,
        Snapshot
    }
}
