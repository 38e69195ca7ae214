namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The call sessions the engine holds.
    /// </summary>
    public class CallSessionInfoListResponse : BaseResponse
    {
        public CallSessionInformation[] callList;
    }
}
