namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers LogoffRequest.
    /// </summary>
    public class LogoffResponse : BaseResponse
    {
    }
}
