namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// What went wrong on the event channel; WebSocketService.Reconnect chooses by it.
    /// </summary>
    public enum WebSocketServiceExceptionType
    {
        IncorrectURL,
        ConnectionFailed,
        EndOfStreamException,
        SpecificIOException10054,
        ConnectionClosed
    }
}
