namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Common part of every response from the engine: the request id it answers, a status code (0
    /// is success) and a reason text for a failure.
    /// </summary>
    public class BaseResponse : BaseMessage
    {
        public int requestId;
        public int statusCode;
        public string reason;
    }
}
