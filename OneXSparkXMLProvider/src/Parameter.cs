namespace OneXSparkXMLProvider
{
    /// <summary>
    /// One named setting, as GetSettingsResponse.data and SetSettingsRequest.data carry it.
    /// </summary>
    public class Parameter : XMLObject
    {
        public string name;
        public Value value;
    }
}
