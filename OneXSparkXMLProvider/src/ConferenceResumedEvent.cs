namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A held conference was resumed.
    /// </summary>
    public class ConferenceResumedEvent : BaseMessage
    {
        public int conferenceId;
    }
}
