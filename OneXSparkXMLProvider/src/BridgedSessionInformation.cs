namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The bridged line appearance a call session belongs to
    /// (CallSessionInformation.bridgeInformation).
    /// </summary>
    public class BridgedSessionInformation : XMLObject
    {
    }
}
