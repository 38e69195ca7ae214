namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Sets the volume of a device; a speaker mute is a volume of 0 with mute set.
    /// </summary>
    public class SetVolumeRequest : BaseRequest
    {
        public AudioDeviceType.TYPE deviceType;
        public string deviceName;
        public string deviceGuid;
        public int volume;
        public bool mute;
    }
}
