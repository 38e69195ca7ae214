namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The active playback or microphone device changed.
    /// </summary>
    public class AudioDeviceSelectionEvent : BaseMessage
    {
        public bool activePlaybackChanged;
        public string selectedPlaybackDevice;
        public bool activeMicrophoneChanged;
        public string selectedMicrophoneDevice;
    }
}
