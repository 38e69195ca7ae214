namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Chooses the playback, microphone and (secondary) ringer devices.
    /// </summary>
    public class SetAudioDevicesRequest : BaseRequest
    {
        public DeviceStatus playbackDevice;
        public DeviceStatus microphoneDevice;
        public DeviceStatus ringerDevice;
        public bool enableRingerDevice;
        public bool enableRingViaSecondDevice;
    }
}
