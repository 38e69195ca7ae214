namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks for the cameras and the selected one.
    /// </summary>
    public class GetVideoCameraInfoRequest : BaseRequest
    {
    }
}
