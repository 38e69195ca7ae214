namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Gives the engine the window handles of the local and remote video panels.
    /// </summary>
    public class SetVideoWindowRequest : BaseRequest
    {
        public string localWindow;
        public string remoteWindow;
    }
}
