namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers SetAudioDevicesRequest.
    /// </summary>
    public class SetAudioDevicesResponse : BaseResponse
    {
    }
}
