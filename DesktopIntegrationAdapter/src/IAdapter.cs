namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// The adapter (TalriLix) as the event service, the event handler and the conferences see it.
    /// </summary>
    public interface IAdapter
    {
        string Extension { get; }

        bool IsUserLoggedIn { get; }

        bool IsIpoOutOfService { get; set; }
    }
}
