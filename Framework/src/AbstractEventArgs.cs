namespace Framework
{
    /// <summary>
    /// Base of the events a provider hands to the call event handler: the session they belong to
    /// and the state it reports.
    /// </summary>
    public abstract class AbstractEventArgs
    {
        public string SessionID { get; set; }

        public string State { get; set; }
    }
}
