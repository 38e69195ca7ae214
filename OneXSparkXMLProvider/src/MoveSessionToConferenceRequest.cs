namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Adds the call connectionId to the conference conferenceId.
    /// </summary>
    public class MoveSessionToConferenceRequest : BaseRequest
    {
        public int connectionId;
        public int conferenceId;
    }
}
