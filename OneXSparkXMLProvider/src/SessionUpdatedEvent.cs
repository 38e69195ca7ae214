namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The remote party of a call changed or became known; a conference member carries
    /// conferenceId.
    /// </summary>
    public class SessionUpdatedEvent : BaseMessage
    {
        public int connectionId;
        public string remoteAddress;
        public string remoteUserName;
        public bool remoteSession;
        public int conferenceId;
        public bool conferenceIdSpecified;
    }
}
