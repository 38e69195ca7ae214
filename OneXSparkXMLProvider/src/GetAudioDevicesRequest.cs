namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks for the playback, microphone and ringer devices.
    /// </summary>
    public class GetAudioDevicesRequest : BaseRequest
    {
    }
}
