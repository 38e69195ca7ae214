namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Declines the incoming call connectionId; denialCode 0 only ignores it here.
    /// </summary>
    public class DenySessionRequest : BaseRequest
    {
        public int connectionId;
        public int denialCode;
    }
}
