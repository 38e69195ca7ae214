namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers SetVideoWindowRequest.
    /// </summary>
    public class SetVideoWindowResponse : BaseResponse
    {
    }
}
