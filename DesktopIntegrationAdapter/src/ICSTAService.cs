namespace DesktopIntegration.Adapter
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// The service that receives the server's events (WebSocketService) and adds each one, as an
    /// object of its CSTA class, to Events.
    /// </summary>
    public interface ICSTAService
    {
        ObservableCollection<object> Events { get; }

        bool Start(string serverUrl, string callbackUrl);

        bool Stop();
    }
}
