namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks the engine to log off and exit.
    /// </summary>
    public class ShutdownRequest : BaseRequest
    {
    }
}
