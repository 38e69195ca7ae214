namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Holds the call connectionId.
    /// </summary>
    public class HoldSessionRequest : BaseRequest
    {
        public int connectionId;
    }
}
