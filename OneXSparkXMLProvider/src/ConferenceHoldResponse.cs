namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers ConferenceHoldRequest.
    /// </summary>
    public class ConferenceHoldResponse : BaseResponse
    {
        public int conferenceId;
    }
}
