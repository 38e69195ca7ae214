namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers CreateSessionRequest with the call's connection id.
    /// </summary>
    public class CreateSessionResponse : BaseResponse
    {
        public int connectionId;
        public string remoteAddress;
    }
}
