namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers the incoming call connectionId.
    /// </summary>
    public class AcceptSessionRequest : BaseRequest
    {
        public int connectionId;
    }
}
