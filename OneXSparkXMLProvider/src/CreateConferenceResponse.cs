namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers CreateConferenceRequest.
    /// </summary>
    public class CreateConferenceResponse : BaseResponse
    {
        public int conferenceId;
    }
}
