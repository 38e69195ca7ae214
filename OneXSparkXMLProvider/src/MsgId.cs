/*
 * Holds the negative message id values Error, All and Auto.
 */
namespace OneXSparkXMLProvider
{
    public class MsgId
    {
        private MsgId()
        {
        }

        public static int Error = -3;
        public static int All = -2;
        public static int Auto = -1;
    }
}
