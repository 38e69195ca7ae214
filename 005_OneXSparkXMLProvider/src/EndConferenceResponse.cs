namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers EndConferenceRequest.
    /// </summary>
    public class EndConferenceResponse : BaseResponse
    {
        public int conferenceId;
    }
}
