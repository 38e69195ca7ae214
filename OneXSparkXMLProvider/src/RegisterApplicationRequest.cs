namespace OneXSparkXMLProvider
{
    /// <summary>
    /// First request on a new connection; the response gives the client id.
    /// </summary>
    public class RegisterApplicationRequest : BaseRequest
    {
        public string applicationName;
    }
}
