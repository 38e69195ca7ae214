namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks for the volume of a device.
    /// </summary>
    public class GetVolumeRequest : BaseRequest
    {
        public AudioDeviceType.TYPE deviceType;
        public string deviceName;
    }
}
