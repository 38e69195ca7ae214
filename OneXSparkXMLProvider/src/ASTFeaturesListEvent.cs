namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The feature buttons of the extension.
    /// </summary>
    public class ASTFeaturesListEvent : BaseMessage
    {
        public ASTFeatureList list;
    }
}
