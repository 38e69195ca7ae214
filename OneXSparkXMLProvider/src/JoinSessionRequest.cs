namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Joins (bridges into) the call connectionId.
    /// </summary>
    public class JoinSessionRequest : BaseRequest
    {
        public int connectionId;
    }
}
