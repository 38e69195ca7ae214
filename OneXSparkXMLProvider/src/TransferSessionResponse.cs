namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers TransferSessionRequest.
    /// </summary>
    public class TransferSessionResponse : BaseResponse
    {
    }
}
