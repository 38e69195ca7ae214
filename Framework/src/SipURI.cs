/*
 * SIP form of AddinURI. Value holds the address without its scheme, and Uri puts AddinURI.SIP back
 * in front. The string constructor trims its input and cuts the first four characters when the
 * input starts with AddinURI.SIP. IsSip is always true, and ToString returns the bare Value.
 */
namespace Framework
{
    public class SipURI : AddinURI
    {
        private const string LOGTAG = "SipURI: ";
        private const string EMPTYSIP = "<Empty SipURI>";

        private SipURI()
            : base()
        {
            return;
        }

        public SipURI(SipURI uri)
            : base(uri)
        {
        }

        public SipURI(string uri)
            : base()
        {
            // Null or empty input yields an empty Value rather than throwing.
            if (string.IsNullOrEmpty(uri))
            {
                Value = string.Empty;
                return;
            }
            uri = uri.Trim();
            if (uri.StartsWith(AddinURI.SIP))
            {
                Value = uri.Substring(4);
            }
            else
            {
                Value = uri;
            }
            return;
        }

        public override string ToString()
        {
            return Value;
        }

        public override string Uri
        {
            get
            {
                return AddinURI.SIP + Value;
            }
        }

        public override string Debug
        {
            get
            {
                // An undefined URI shows a placeholder in logs instead of a bare scheme prefix.
                if (IsDefined)
                {
                    return Uri;
                }
                return EMPTYSIP;
            }
        }

        public override bool IsSip
        {
            get
            {
                return true;
            }
        }
    }
}
