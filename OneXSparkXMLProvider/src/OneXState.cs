/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace OneXSparkXMLProvider
{
    class OneXState
    {
        public OneXState()
        { }
    }
}
