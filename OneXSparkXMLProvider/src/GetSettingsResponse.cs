namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The settings asked for.
    /// </summary>
    public class GetSettingsResponse : BaseResponse
    {
        public Parameter[] data;
        public string failureInfo;
    }
}
