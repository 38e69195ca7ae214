namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Asks for the named settings, or for all settings when no name is given.
    /// </summary>
    public class GetSettingsRequest : BaseRequest
    {
        public string[] name;
    }
}
