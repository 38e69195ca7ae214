namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A call failed.
    /// </summary>
    public class FailedEvent : BaseMessage
    {
        public int connectionId;
    }
}
