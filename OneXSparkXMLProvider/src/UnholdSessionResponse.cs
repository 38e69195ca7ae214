namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers UnholdSessionRequest.
    /// </summary>
    public class UnholdSessionResponse : BaseResponse
    {
        public int connectionId;
    }
}
