namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// The adapter's reader of server documents and events.
    /// </summary>
    public class Deserilizer : OnexPServicesWrapper.Deserilizer
    {
    }
}
