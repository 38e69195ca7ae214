namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers SetVolumeRequest.
    /// </summary>
    public class SetVolumeResponse : BaseResponse
    {
    }
}
