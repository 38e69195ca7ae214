namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Sets the given settings.
    /// </summary>
    public class SetSettingsRequest : BaseRequest
    {
        public Parameter[] data;
    }
}
