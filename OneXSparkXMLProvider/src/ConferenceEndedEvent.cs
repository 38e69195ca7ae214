namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A conference ended.
    /// </summary>
    public class ConferenceEndedEvent : BaseMessage
    {
        public int conferenceId;
    }
}
