namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers GetEndpointInfoRequest.
    /// </summary>
    public class GetEndpointInfoResponse : BaseResponse
    {
        public EndpointInfo data;
    }
}
