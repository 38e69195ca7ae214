namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The camera or its acquire mode changed.
    /// </summary>
    public class CameraSelectionChangeEvent : BaseMessage
    {
        public bool acquireCameraMode;
        public string selectedCamera;
    }
}
