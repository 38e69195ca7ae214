namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The remote party muted its video.
    /// </summary>
    public class SessionRemoteMuteEvent : BaseMessage
    {
        public int connectionId;
        public int sessionId;
        public bool videoMuted;
        public bool videoMutedSpecified;
    }
}
