namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A call was put on hold.
    /// </summary>
    public class HeldEvent : BaseMessage
    {
        public int connectionId;
    }
}
