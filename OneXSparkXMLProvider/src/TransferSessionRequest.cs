namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Transfers the call connectionId to the party of the call targetConnectionId.
    /// </summary>
    public class TransferSessionRequest : BaseRequest
    {
        public int connectionId;
        public int targetConnectionId;
    }
}
