namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Unmutes the microphone.
    /// </summary>
    public class UnMuteMediaRequest : BaseRequest
    {
    }
}
