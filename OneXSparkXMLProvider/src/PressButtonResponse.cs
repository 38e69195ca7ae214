namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers PressButtonRequest.
    /// </summary>
    public class PressButtonResponse : BaseResponse
    {
    }
}
