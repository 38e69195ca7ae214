namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The volume of a device.
    /// </summary>
    public class GetVolumeResponse : BaseResponse
    {
        public AudioDeviceType.TYPE deviceType;
        public int volume;
    }
}
