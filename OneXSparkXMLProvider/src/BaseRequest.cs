namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Common part of every request the add-in sends: the client id the engine gave at
    /// RegisterApplication (-1 before) and the request id the engine echoes in its response.
    /// </summary>
    public class BaseRequest : BaseMessage
    {
        public int clientId;
        public int requestId;
    }
}
