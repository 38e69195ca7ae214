namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A call made from this endpoint (or acquired remotely) exists.
    /// </summary>
    public class SessionCreatedEvent : BaseMessage
    {
        public int connectionId;
        public string remoteAddress;
        public string remoteUserName;
    }
}
