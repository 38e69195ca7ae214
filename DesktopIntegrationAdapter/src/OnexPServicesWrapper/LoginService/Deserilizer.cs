namespace OnexPServicesWrapper.LoginService
{
    /// <summary>
    /// The login service's reader of server documents (userLoginResponse, Error).
    /// </summary>
    public class Deserilizer : OnexPServicesWrapper.Deserilizer
    {
    }
}
