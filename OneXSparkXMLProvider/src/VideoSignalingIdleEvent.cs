namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Video signalling of a call went idle.
    /// </summary>
    public class VideoSignalingIdleEvent : BaseMessage
    {
        public int connectionId;
        public VideoIdleReason.TYPE videoidleReason;
    }
}
