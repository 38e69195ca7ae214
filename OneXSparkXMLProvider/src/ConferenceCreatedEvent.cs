namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A conference was created.
    /// </summary>
    public class ConferenceCreatedEvent : BaseMessage
    {
        public int conferenceId;
    }
}
