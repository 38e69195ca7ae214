namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The audio or video mute state changed.
    /// </summary>
    public class MuteStateEvent : BaseMessage
    {
        public int connectionId;
        public int sessionId;
        public bool audioMuted;
        public bool audioMutedSpecified;
        public bool videoMuted;
        public bool videoMutedSpecified;
    }
}
