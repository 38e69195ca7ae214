namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Makes a call to remoteAddress.
    /// </summary>
    public class CreateSessionRequest : BaseRequest
    {
        public string remoteAddress;
    }
}
