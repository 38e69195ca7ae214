namespace OneXSparkXMLProvider
{
    /// <summary>
    /// One audio device of GetAudioDevicesResponse, and the device chosen in
    /// SetAudioDevicesRequest.
    /// </summary>
    public class DeviceStatus : XMLObject
    {
        public string type;
        public string guid;
        public string name;
        public string state;
        public bool preferred;
        public int volume;
        public bool volumeSpecified;
        public bool available;
    }
}
