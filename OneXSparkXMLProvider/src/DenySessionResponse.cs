namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers DenySessionRequest.
    /// </summary>
    public class DenySessionResponse : BaseResponse
    {
    }
}
