namespace OneXSparkXMLProvider
{
    /// <summary>
    /// An incoming call was declined with denialCode.
    /// </summary>
    public class SessionDeniedEvent : BaseMessage
    {
        public int connectionId;
        public int denialCode;
    }
}
