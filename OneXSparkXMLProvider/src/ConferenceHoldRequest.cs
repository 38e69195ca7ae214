namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Holds the conference conferenceId.
    /// </summary>
    public class ConferenceHoldRequest : BaseRequest
    {
        public int conferenceId;
    }
}
