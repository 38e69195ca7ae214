namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The audio devices, one element per device in each list.
    /// </summary>
    public class GetAudioDevicesResponse : BaseResponse
    {
        public DeviceStatus[] playbackList;
        public DeviceStatus[] microphoneList;
        public DeviceStatus[] ringerList;
        public bool enableRingerDevice;
        public bool enableRingViaSecondDevice;
    }
}
