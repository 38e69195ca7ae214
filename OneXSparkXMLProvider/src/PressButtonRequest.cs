namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Sends dial pad digits (DTMF) on the active call.
    /// </summary>
    public class PressButtonRequest : BaseRequest
    {
        public string digits;
    }
}
