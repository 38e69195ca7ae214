namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The feature buttons of ASTFeaturesListEvent, one feature element each.
    /// </summary>
    public class ASTFeatureList : XMLObject
    {
        public ASTFeature[] feature;
    }
}
