namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A call ended.
    /// </summary>
    public class SessionEndedEvent : BaseMessage
    {
        public int connectionId;
    }
}
