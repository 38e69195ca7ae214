namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Starts, stops, mutes or unmutes a medium (video) of the call connectionId.
    /// </summary>
    public class SessionMediaActionRequest : BaseRequest
    {
        public MediaAction.TYPE action;
        public MediaType.TYPE mediaType;
        public int connectionId;
    }
}
