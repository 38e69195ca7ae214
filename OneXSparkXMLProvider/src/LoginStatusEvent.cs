namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The endpoint's registration changed; statusCode 407 means it was forced out.
    /// </summary>
    public class LoginStatusEvent : BaseMessage
    {
        public bool registered;
        public int statusCode;
    }
}
