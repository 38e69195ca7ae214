namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A held call was retrieved.
    /// </summary>
    public class UnheldEvent : BaseMessage
    {
        public int connectionId;
    }
}
