namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The local or remote video resolution changed.
    /// </summary>
    public class VideoResolutionChangeEvent : BaseMessage
    {
        public int width;
        public int height;
        public bool isRemote;
    }
}
