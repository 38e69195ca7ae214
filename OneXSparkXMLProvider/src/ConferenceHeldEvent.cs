namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A conference was held.
    /// </summary>
    public class ConferenceHeldEvent : BaseMessage
    {
        public int conferenceId;
    }
}
