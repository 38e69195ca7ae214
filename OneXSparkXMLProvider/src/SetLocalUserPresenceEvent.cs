namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The presence the engine asks to publish for the user.
    /// </summary>
    public class SetLocalUserPresenceEvent : BaseMessage
    {
        public PresenceState.TYPE presence;
    }
}
