namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks whether the endpoint is registered.
    /// </summary>
    public class GetEndpointInfoRequest : BaseRequest
    {
    }
}
