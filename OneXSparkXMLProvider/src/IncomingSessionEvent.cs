namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A call rings this endpoint.
    /// </summary>
    public class IncomingSessionEvent : BaseMessage
    {
        public int connectionId;
        public string remoteAddress;
        public string remoteUserName;
    }
}
