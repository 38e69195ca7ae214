namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A call is talking; a conference member carries conferenceId.
    /// </summary>
    public class EstablishedEvent : BaseMessage
    {
        public int connectionId;
        public int conferenceId;
        public bool conferenceIdSpecified;
    }
}
