namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers ShutdownRequest.
    /// </summary>
    public class ShutdownResponse : BaseResponse
    {
    }
}
