namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Retrieves the held call connectionId.
    /// </summary>
    public class UnholdSessionRequest : BaseRequest
    {
        public int connectionId;
    }
}
