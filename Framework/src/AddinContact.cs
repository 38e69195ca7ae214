namespace Framework
{
    /// <summary>
    /// Base of the client's contacts: a name, a SIP address and up to four phone numbers. The
    /// device type of a number is the name of the slot it is in ("Work", "Mobile", "Home",
    /// "Other"), or "Unknown".
    /// </summary>
    public abstract class AddinContact : IContact
    {
        private const string WORK = "Work";
        private const string MOBILE = "Mobile";
        private const string HOME = "Home";
        private const string OTHER = "Other";
        private const string UNKNOWN = "Unknown";

        protected AddinContact()
        {
        }

        public string Name { get; set; }

        public AddinURI SipUri { get; set; }

        /// <summary> The name the provider gave the device on the far end of a call. </summary>
        public string DeviceName { get; set; }

        public Tel WorkTelUri { get; set; }

        public Tel MobileTelUri { get; set; }

        public Tel HomeTelUri { get; set; }

        public Tel OtherTelUri { get; set; }

        public abstract bool IsSelf { get; }

        public abstract bool IsNativeContact { get; }

        public abstract void ClearNativeContact();

        /// <summary> Marks the contact as done while the contact manager rebuilds its lists. </summary>
        public bool HasBeenHandled { get; set; }

        public Tel GetPhoneNumberByType(PhoneNumberType type)
        {
            if (type == PhoneNumberType.GetType(WORK))
            {
                return WorkTelUri;
            }
            if (type == PhoneNumberType.GetType(MOBILE))
            {
                return MobileTelUri;
            }
            if (type == PhoneNumberType.GetType(HOME))
            {
                return HomeTelUri;
            }
            if (type == PhoneNumberType.GetType(OTHER))
            {
                return OtherTelUri;
            }
            return null;
        }

        /// <summary> Which of the contact's numbers the address is, e.g. "Mobile"; "Unknown" for none. </summary>
        public string GetDeviceTypeByNumber(AddinURI uri)
        {
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                if (IsNumber(WorkTelUri, uri))
                {
                    return WORK;
                }
                if (IsNumber(MobileTelUri, uri))
                {
                    return MOBILE;
                }
                if (IsNumber(HomeTelUri, uri))
                {
                    return HOME;
                }
                if (IsNumber(OtherTelUri, uri))
                {
                    return OTHER;
                }
            }
            return UNKNOWN;
        }

        /// <summary> The first number the contact has, in the order Work, Mobile, Home, Other. </summary>
        public string GetDeviceTypeByHierarchy()
        {
            if (!AddinURI.IsNullOrEmpty(WorkTelUri))
            {
                return WORK;
            }
            if (!AddinURI.IsNullOrEmpty(MobileTelUri))
            {
                return MOBILE;
            }
            if (!AddinURI.IsNullOrEmpty(HomeTelUri))
            {
                return HOME;
            }
            if (!AddinURI.IsNullOrEmpty(OtherTelUri))
            {
                return OTHER;
            }
            return UNKNOWN;
        }

        private static bool IsNumber(Tel number, AddinURI uri)
        {
            return !AddinURI.IsNullOrEmpty(number) && number.IntelligentEquals(uri);
        }

        public override string ToString()
        {
            return Name + " <" + (SipUri == null ? string.Empty : SipUri.Debug) + ">"
                + " Work=" + (WorkTelUri == null ? string.Empty : WorkTelUri.Debug)
                + " Mobile=" + (MobileTelUri == null ? string.Empty : MobileTelUri.Debug)
                + " Home=" + (HomeTelUri == null ? string.Empty : HomeTelUri.Debug)
                + " Other=" + (OtherTelUri == null ? string.Empty : OtherTelUri.Debug);
        }
    }
}
