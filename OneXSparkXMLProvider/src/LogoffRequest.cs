namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Logs the user off.
    /// </summary>
    public class LogoffRequest : BaseRequest
    {
    }
}
