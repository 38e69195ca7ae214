namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers MuteMediaRequest.
    /// </summary>
    public class MuteMediaResponse : BaseResponse
    {
    }
}
