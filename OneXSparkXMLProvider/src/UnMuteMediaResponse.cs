namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers UnMuteMediaRequest.
    /// </summary>
    public class UnMuteMediaResponse : BaseResponse
    {
    }
}
