namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Creates a conference.
    /// </summary>
    public class CreateConferenceRequest : BaseRequest
    {
    }
}
