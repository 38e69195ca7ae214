namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers HoldSessionRequest.
    /// </summary>
    public class HoldSessionResponse : BaseResponse
    {
    }
}
