namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Ends the conference conferenceId.
    /// </summary>
    public class EndConferenceRequest : BaseRequest
    {
        public int conferenceId;
    }
}
