namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Answers LoginRequest: 0 success, 39 bad credentials, 401 extension in use, 403 out of
    /// service, 21 internal error, 400 login must be forced.
    /// </summary>
    public class LoginResponse : BaseResponse
    {
    }
}
