namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers SetSettingsRequest.
    /// </summary>
    public class SetSettingsResponse : BaseResponse
    {
        public string failureInfo;
    }
}
