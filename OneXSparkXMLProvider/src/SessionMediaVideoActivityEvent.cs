namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Video of a call started, stopped or was muted.
    /// </summary>
    public class SessionMediaVideoActivityEvent : BaseMessage
    {
        public int connectionId;
        public int sessionId;
        public bool videoActive;
        public bool videoLocalMuted;
        public bool videoRemoteMuted;
    }
}
