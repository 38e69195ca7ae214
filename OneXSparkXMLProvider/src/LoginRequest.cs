namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Logs the user's extension in; forceLogin takes the extension over from another endpoint.
    /// </summary>
    public class LoginRequest : BaseRequest
    {
        public string userAccount;
        public string password;
        public bool forceLogin;
    }
}
