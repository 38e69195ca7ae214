namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers EndConferenceRequest.
    /// </summary>
    public class EndConferenceResponse : BaseResponse
    {
    }
}
