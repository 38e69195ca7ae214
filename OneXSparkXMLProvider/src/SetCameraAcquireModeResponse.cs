namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers SetCameraAcquireModeRequest.
    /// </summary>
    public class SetCameraAcquireModeResponse : BaseResponse
    {
    }
}
