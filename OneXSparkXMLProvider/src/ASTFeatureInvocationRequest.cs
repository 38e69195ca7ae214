namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Turns a feature button on or off; call forwarding takes its destination.
    /// </summary>
    public class ASTFeatureInvocationRequest : BaseRequest
    {
        public string fnu;
        public string state;
        public string destination;
    }
}
