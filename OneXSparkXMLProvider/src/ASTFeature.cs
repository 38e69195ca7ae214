namespace OneXSparkXMLProvider
{
    /// <summary>
    /// A feature button the engine reports (call forwarding "call-fwd", "ec500", "extnd-call", a
    /// voice-mail label), with its state "on" or "off".
    /// </summary>
    public class ASTFeature : XMLObject
    {
        public string fnu;
        public string label;
        public string state;
        public ASTFeatureButtonType.TYPE type;
    }
}
