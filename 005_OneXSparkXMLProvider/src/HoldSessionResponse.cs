namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers HoldSessionRequest.
    /// </summary>
    public class HoldSessionResponse : BaseResponse
    {
        public int connectionId;
    }
}
