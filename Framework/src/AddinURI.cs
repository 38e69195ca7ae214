using System;
using System.Collections.Generic;
using System.Text;

namespace Framework
{
    /// <summary>
    /// Base of the addresses the add-in works with: a telephone number (Tel) or a SIP address
    /// (SipURI). Value is the normalized key form: two addresses with the same kind and Value are
    /// equal, which is what lets ContactDictionary look a contact up by a freshly built address.
    /// </summary>
    public abstract class AddinURI
    {
        private const string LOGTAG = "AddinURI: ";

        /// <summary> The scheme of a SIP URI. </summary>
        public const string SIP = "sip:";

        /// <summary> The scheme of a tel URI. </summary>
        public const string TEL = "tel:";

        /// <summary> The extension parameter of a tel URI. </summary>
        public const string EXT = ";ext=";

        /// <summary> The phone-context parameter of a tel URI, without its value. </summary>
        public const string PHONECONTEXT = ";phone-context=";

        /// <summary> The name shown for an address nobody knows. </summary>
        public const string DefaultUnknownString = "unknown@number";

        private static readonly char[] CalleeSeparators = { ',', '\n', '\r' };
        private static readonly char[] CalleeTrimChars = { ' ', '\t', '"', '<', '>' };

        /// <summary> The bootstrapper, set at start, through which the language manager is reached. </summary>
        public static IBootstrapper Bootstrapper { get; set; }

        /// <summary> The normalized form of the address, without its scheme. </summary>
        public string Value { get; set; }

        protected AddinURI()
        {
            Value = string.Empty;
        }

        protected AddinURI(AddinURI uri)
            : this()
        {
            if (uri != null && uri.Value != null)
            {
                Value = uri.Value;
            }
        }

        /// <summary> The address as a URI, scheme included. </summary>
        public virtual string Uri
        {
            get { return Value; }
        }

        /// <summary> A form of the address for the log. </summary>
        public virtual string Debug
        {
            get { return Uri; }
        }

        public virtual bool IsSip
        {
            get { return false; }
        }

        public virtual bool IsTel
        {
            get { return false; }
        }

        public virtual bool IsDefined
        {
            get { return !string.IsNullOrEmpty(Value); }
        }

        /// <summary> The name to show for this address. </summary>
        public virtual string FriendlyName
        {
            get
            {
                if (IsDefined)
                {
                    return Value;
                }
                return DefaultUnknownString;
            }
        }

        /// <summary>
        /// Compares with another address, or with the text of one (as the Lync client gives a
        /// participant's URI).
        /// </summary>
        public virtual bool IntelligentEquals(object obj)
        {
            AddinURI other = obj as AddinURI;
            if (other == null && obj is string)
            {
                other = Create((string)obj);
            }
            return IntelligentEquals(other);
        }

        public virtual bool IntelligentEquals(AddinURI other)
        {
            return Equals(other);
        }

        /// <summary> Same kind of address and the same Value (case is ignored). </summary>
        public override bool Equals(object obj)
        {
            AddinURI other = obj as AddinURI;
            if (other == null)
            {
                return false;
            }
            return IsTel == other.IsTel && IsSip == other.IsSip && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Value == null) ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        }

        public static bool IsNullOrEmpty(AddinURI uri)
        {
            return uri == null || !uri.IsDefined;
        }

        /// <summary> Copies an address into a new one of the same class. </summary>
        public static AddinURI Clone(AddinURI uri)
        {
            if (uri == null)
            {
                return null;
            }
            if (uri is Tel)
            {
                return Tel.Clone((Tel)uri);
            }
            if (uri is SipURI)
            {
                return new SipURI((SipURI)uri);
            }
            throw new ArgumentException("uri is not a known AddinURI derived class");
        }

        /// <summary>
        /// Builds the address a string names: a "tel:" URI gives a TelURI, a string of a phone
        /// number without letters a TelString, anything else (a "sip:" URI or a user@host) a SipURI.
        /// </summary>
        public static AddinURI Create(string uri)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                string trimmed = uri.Trim();
                if (trimmed.StartsWith(TEL, StringComparison.OrdinalIgnoreCase))
                {
                    return new TelURI(TEL + trimmed.Substring(TEL.Length));
                }
                if (trimmed.StartsWith(SIP, StringComparison.OrdinalIgnoreCase))
                {
                    return new SipURI(SIP + trimmed.Substring(SIP.Length));
                }
                if (trimmed.IndexOf('@') < 0 && IsPhoneNumber(trimmed))
                {
                    return new TelString(trimmed);
                }
            }
            return new SipURI(uri);
        }

        private static bool IsPhoneNumber(string number)
        {
            bool hasDigit = false;
            foreach (char ch in number)
            {
                if (char.IsLetter(ch) && char.ToLowerInvariant(ch) != 'x')
                {
                    return false;
                }
                hasDigit |= char.IsDigit(ch);
            }
            return hasDigit;
        }

        /// <summary>
        /// Splits the callee list that a contact's menu hands over (URIs separated by commas, each
        /// possibly in angle brackets or quotes) into addresses.
        /// </summary>
        public static List<AddinURI> ParseCalleeString(string calleeString)
        {
            List<AddinURI> callees = new List<AddinURI>();
            if (!string.IsNullOrEmpty(calleeString))
            {
                foreach (string part in calleeString.Split(CalleeSeparators, StringSplitOptions.RemoveEmptyEntries))
                {
                    string callee = part.Trim(CalleeTrimChars);
                    AddinURI uri = Create(callee);
                    if (!IsNullOrEmpty(uri))
                    {
                        callees.Add(uri);
                    }
                }
            }
            Logger.Debug(LOGTAG + "ParseCalleeString - " + getStringAddinURIList(callees));
            return callees;
        }

        /// <summary> The addresses of a list as one line for the log. </summary>
        public static string getStringAddinURIList(List<AddinURI> uris)
        {
            if (uris == null || uris.Count == 0)
            {
                return "The URI list is empty. ";
            }
            StringBuilder sb = new StringBuilder();
            foreach (AddinURI uri in uris)
            {
                sb.Append(uri == null ? "<null>" : uri.Debug).Append("; ");
            }
            return sb.ToString();
        }
    }
}
