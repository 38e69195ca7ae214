namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Progress of reconnecting to the server serverAddr.
    /// </summary>
    public class LinkRecoveryProgressEvent : BaseMessage
    {
        public string serverAddr;
        public int statusCode;
    }
}
