namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers SessionMediaActionRequest.
    /// </summary>
    public class SessionMediaActionResponse : BaseResponse
    {
    }
}
