namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Resumes the held conference conferenceId.
    /// </summary>
    public class ConferenceResumeRequest : BaseRequest
    {
        public int conferenceId;
    }
}
