namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers EndSessionRequest.
    /// </summary>
    public class EndSessionResponse : BaseResponse
    {
        public int connectionId;
    }
}
