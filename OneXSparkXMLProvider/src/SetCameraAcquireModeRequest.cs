namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Takes or releases the camera.
    /// </summary>
    public class SetCameraAcquireModeRequest : BaseRequest
    {
        public bool acquireCameraMode;
    }
}
