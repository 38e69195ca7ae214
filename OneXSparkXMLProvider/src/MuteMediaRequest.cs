namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Mutes the microphone.
    /// </summary>
    public class MuteMediaRequest : BaseRequest
    {
    }
}
