namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The playback device was muted or unmuted.
    /// </summary>
    public class DeviceMuteStatusEvent : BaseMessage
    {
        public bool isPlaybackMuted;
    }
}
