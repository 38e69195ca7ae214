namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers AcceptSessionRequest.
    /// </summary>
    public class AcceptSessionResponse : BaseResponse
    {
        public int connectionId;
    }
}
