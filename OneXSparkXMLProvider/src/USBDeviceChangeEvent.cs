namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A USB device was plugged in or pulled out.
    /// </summary>
    public class USBDeviceChangeEvent : BaseMessage
    {
        public USBDeviceChange.TYPE typeOfChange;
        public MediaType.TYPE[] mediaTypesChanged;
    }
}
