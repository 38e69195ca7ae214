namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The cameras and the selected one.
    /// </summary>
    public class GetVideoCameraInfoResponse : BaseResponse
    {
        public string selectedCamera;
        public string[] cameraList;
    }
}
