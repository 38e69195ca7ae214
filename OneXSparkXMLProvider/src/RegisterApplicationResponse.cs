namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers RegisterApplicationRequest with the client id for later requests.
    /// </summary>
    public class RegisterApplicationResponse : BaseResponse
    {
        public int clientId;
    }
}
