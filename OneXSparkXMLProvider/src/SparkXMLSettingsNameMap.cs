using Framework;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// The engine's names for the dial plan, codec and media encryption settings; they are the
    /// element names of configurator.xml that XMLHelper reads. The two G.711 codecs have no
    /// element there and are named in the same way.
    /// </summary>
    public class SparkXMLSettingsNameMap : SettingsNameMap
    {
        public override string OutsideLinePrefix { get { return "DialPlanOutsideLineAccessCode"; } }
        public override string CountryCode { get { return "DialPlanCountryCode"; } }
        public override string AreaCode { get { return "DialPlanAreaCode"; } }
        public override string ExchangeCode { get { return "DialPlanPBXPrefix"; } }
        public override string InternationalPrefix { get { return "DialPlanInternationalAccessCode"; } }
        public override string LongDistancePrefix { get { return "DialPlanLongDistanceAccessCode"; } }
        public override string ExtensionLengths { get { return "DialPlanExtensionLengthList"; } }
        public override string NationalLengths { get { return "DialPlanNationalPhoneNumbLengthList"; } }
        public override string LocalCallPrefix { get { return "DialPlanLocalCallPrefix"; } }
        public override string ChkEnableISAC { get { return "CodecISAC"; } }
        public override string ChkISACSWBSupport { get { return "CodecISACSW"; } }
        public override string ChkEnableG722 { get { return "CodecG722"; } }
        public override string ChkEnableG729 { get { return "CodecG729"; } }
        public override string ChkEnableCN { get { return "EnableComfortNoise"; } }
        public override string ChkEnableG711Alaw { get { return "CodecG711ALaw"; } }
        public override string ChkEnableG711mulaw { get { return "CodecG711MuLaw"; } }
        public override string MediaEncryptionParameters { get { return "MediaEncryptionParameters"; } }
        public override string EnableDialingRules { get { return "UserEnableDialingRules"; } }
    }
}
