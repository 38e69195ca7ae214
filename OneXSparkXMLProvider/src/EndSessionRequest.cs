namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Ends the call connectionId.
    /// </summary>
    public class EndSessionRequest : BaseRequest
    {
        public int connectionId;
    }
}
