namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Drops the call connectionId from the conference conferenceId.
    /// </summary>
    public class DropParticipantRequest : BaseRequest
    {
        public int connectionId;
        public int conferenceId;
    }
}
