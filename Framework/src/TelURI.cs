/*
 * Specializes Tel so its string form is the Uri property; instances copy an existing Tel or come
 * from SetTelFromURI applied to a number string.
 */
namespace Framework
{
    public class TelURI : Tel
    {
        private const string LOGTAG = "TelURI: ";

        private TelURI()
        {
        }

        public TelURI(Tel tel) : base(tel)
        {
        }

        public TelURI(string number)
        {
            SetTelFromURI(number, true);
        }

        public static TelURI Clone(Tel tel)
        {
            return new TelURI(tel);
        }

        public override string ToString()
        {
            return Uri;
        }
    }
}
