namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks for the list of call sessions.
    /// </summary>
    public class CallSessionInfoListRequest : BaseRequest
    {
    }
}
