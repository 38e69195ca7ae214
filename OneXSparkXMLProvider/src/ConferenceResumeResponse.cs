namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers ConferenceResumeRequest.
    /// </summary>
    public class ConferenceResumeResponse : BaseResponse
    {
        public int conferenceId;
    }
}
