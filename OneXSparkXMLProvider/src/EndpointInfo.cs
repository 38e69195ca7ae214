namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The endpoint data of GetEndpointInfoResponse.
    /// </summary>
    public class EndpointInfo : XMLObject
    {
        public bool registered;
    }
}
