using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace Framework
{

    /// <summary>
    /// This is the class holds dialing rules, it reads dialing pattern rules from xml.
    /// A dictionary is built based on varies protocol specified dialing rules etc.
    /// Only non-null and non-empty dialing rules are stored in this class.
    /// Class also implements functions required to do the normalization for e164 and other useful formats.
    /// </summary>
    public class DiallingRules
    {   
        private const string LOGTAG                 = "DiallingRules: ";
        private const string DIALING_RULES_PATTERN  = "DialingRulesPattern";
        private const string TYPE                   = "type";
        private const string DIALABLE_TYPE          = "0";
        private const string PATTERN                = "pattern";
        private const string SUBSTRING              = "subString";
        private const string MINLENGTH              = "minLength";
        private const string MAXLENGTH              = "maxLength";
        private const string DELETELENGTH           = "deleteLength";

        private string outsideLinePrefix;
        private string countryCode;
        private string areaCode;
        private string e164AreaCode;
        private string exchangeCode;
        private string longDistancePrefix;
        private string internationalPrefix;
        private string extensionLengths;
        private string nationalLengths;
        private string localCallPrefix;
        private bool areaCodeWithZero;
        private string userEnableDialingRules;
        private bool hasUserEnableDialingRules;
        private bool hasPatternMatchRule;

        private IConfigurationDataManager myConfigurationDataManager;

        private bool HasOutsideLinePrefix { get; set; }
        private bool HasCountryCode { get; set; }
        private bool HasAreaCode { get; set; }
        private bool HasE164AreaCode { get; set; }
        private bool HasExchangeCode { get; set; }
        private bool HasLongDistancePrefix { get; set; }
        private bool HasInternationalPrefix { get; set; }
        private bool HasExtensionLengths { get; set; }
        private bool HasNationalLengths { get; set; }
        private bool HasLocalCallPrefix { get; set; }

        // Temporary lists for length strings and dialing rules
        private List<int> extensionLengthList;
        private List<int> nationalLengthList;
        private char[] delimiterChars= {' ', ',', ';'}; 

        // rule lists
        private List<PatternMatchRule> incomingRules;
        private List<PatternMatchRule> outgoingRules;

        public DiallingRules(IConfigurationDataManager configDataMgr = null)
        {
            extensionLengthList = new List<int>();
            nationalLengthList  = new List<int>();

            incomingRules         = new List<PatternMatchRule>();
            outgoingRules         = new List<PatternMatchRule>();

            HasOutsideLinePrefix  = false;
            HasCountryCode        = false;
            HasAreaCode           = false;
            HasE164AreaCode       = false;
            HasExchangeCode       = false;
            HasLongDistancePrefix = false;
            HasInternationalPrefix = false;
            HasExtensionLengths   = false;
            HasNationalLengths    = false;
            HasLocalCallPrefix    = false;

            HasPatternMatch(configDataMgr);
        }

        // Used for unit tests
        public DiallingRules(List<PatternMatchRule> dialableRules, List<PatternMatchRule> normalizeRules)
        {
            extensionLengthList   = new List<int>();
            nationalLengthList    = new List<int>();

            HasOutsideLinePrefix = false;
            HasCountryCode = false;
            HasAreaCode = false;
            HasE164AreaCode = false;
            HasExchangeCode = false;
            HasLongDistancePrefix = false;
            HasInternationalPrefix = false;
            HasExtensionLengths = false;
            HasNationalLengths = false;
            HasLocalCallPrefix = false;
            // Test instances skip the XML file and always use the rule lists passed in, even when
            // they are empty.
            hasPatternMatchRule = true;

            outgoingRules = dialableRules;
            incomingRules = normalizeRules;
        }

        public bool HasPatternMatch(IConfigurationDataManager configDataMgr = null)
        {
            // The rules file is read at most until one load succeeds. After that the cached result
            // is returned and configDataMgr is ignored.
            if (!hasPatternMatchRule)
            {
                // The first non-null manager is kept, so later calls without an argument can still
                // retry the load.
                if (myConfigurationDataManager == null && configDataMgr != null)
                {
                    myConfigurationDataManager = configDataMgr;
                }
                if (myConfigurationDataManager != null)
                {
                    string fullPath = myConfigurationDataManager.OneXDataPath  + "\\dialingRules.xml";
                    hasPatternMatchRule = ReadPatternRules(fullPath);
                }
            }
            return hasPatternMatchRule;
        }


        /// <summary>
        /// Checks if the RegionalSettings dictionary parameter is null or not.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty
        {
            get
            {
                return (!HasOutsideLinePrefix && !HasCountryCode && !HasAreaCode && !HasExchangeCode &&
                        !HasLongDistancePrefix && !HasInternationalPrefix && !HasExtensionLengths && !HasNationalLengths && !HasLocalCallPrefix && !hasUserEnableDialingRules);
            }
        }

        /// <summary>
        /// Compares a given rules with this rules
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            DiallingRules objToCompare = obj as DiallingRules;
            if (objToCompare == null)
                return false;

            // Two instances are equal when each setting is either absent in both or present in
            // both with the same text. UserEnableDialingRules is not compared.
            if ((HasOutsideLinePrefix && objToCompare.HasOutsideLinePrefix && !this.OutsideLinePrefix.Equals(objToCompare.OutsideLinePrefix)) ||
                (HasOutsideLinePrefix && !objToCompare.HasOutsideLinePrefix) ||
                (!HasOutsideLinePrefix && objToCompare.HasOutsideLinePrefix))
                return false;

            if ((HasCountryCode && objToCompare.HasCountryCode && !this.CountryCode.Equals(objToCompare.CountryCode)) ||
                (HasCountryCode && !objToCompare.HasCountryCode) ||
                (!HasCountryCode && objToCompare.HasCountryCode))
                return false;

            if ((HasAreaCode && objToCompare.HasAreaCode && !this.AreaCode.Equals(objToCompare.AreaCode)) ||
                (HasAreaCode && !objToCompare.HasAreaCode) ||
                (!HasAreaCode && objToCompare.HasAreaCode))
                return false;

            if ((HasExchangeCode && objToCompare.HasExchangeCode && !this.ExchangeCode.Equals(objToCompare.ExchangeCode)) ||
                (HasExchangeCode && !objToCompare.HasExchangeCode) ||
                (!HasExchangeCode && objToCompare.HasExchangeCode))
                return false;

            if ((HasLongDistancePrefix && objToCompare.HasLongDistancePrefix && !this.LongDistancePrefix.Equals(objToCompare.LongDistancePrefix)) ||
                (HasLongDistancePrefix && !objToCompare.HasLongDistancePrefix) ||
                (!HasLongDistancePrefix && objToCompare.HasLongDistancePrefix))
                return false;

            if ((HasInternationalPrefix && objToCompare.HasInternationalPrefix && !this.InternationalPrefix.Equals(objToCompare.InternationalPrefix)) ||
                (HasInternationalPrefix && !objToCompare.HasInternationalPrefix) ||
                (!HasInternationalPrefix && objToCompare.HasInternationalPrefix))
                return false;

            if ((HasExtensionLengths && objToCompare.HasExtensionLengths && !this.ExtensionLengths.Equals(objToCompare.ExtensionLengths)) ||
                (HasExtensionLengths && !objToCompare.HasExtensionLengths) ||
                (!HasExtensionLengths && objToCompare.HasExtensionLengths))
                return false;

            if ((HasNationalLengths && objToCompare.HasNationalLengths && !this.NationalLengths.Equals(objToCompare.NationalLengths)) ||
                (HasNationalLengths && !objToCompare.HasNationalLengths) ||
                (!HasNationalLengths && objToCompare.HasNationalLengths))
                return false;

            if ((HasLocalCallPrefix && objToCompare.HasLocalCallPrefix && !this.LocalCallPrefix.Equals(objToCompare.LocalCallPrefix)) ||
                (HasLocalCallPrefix && !objToCompare.HasLocalCallPrefix) ||
                (!HasLocalCallPrefix && objToCompare.HasLocalCallPrefix))
                return false;

            return true;
        }

        /// <summary>
        /// Compute hashcode for this object 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This hash is built only from the setting values, so two instances that Equals
            // treats as equal hash the same.
            int hashcode = 0;

            if (!string.IsNullOrEmpty(this.outsideLinePrefix))
            {
                hashcode = hashcode ^ outsideLinePrefix.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.countryCode))
            {
                hashcode = hashcode ^ countryCode.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.areaCode))
            {
                hashcode = hashcode ^ areaCode.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.exchangeCode))
            {
                hashcode = hashcode ^ exchangeCode.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.longDistancePrefix))
            {
                hashcode = hashcode ^ longDistancePrefix.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.internationalPrefix))
            {
                hashcode = hashcode ^ internationalPrefix.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.extensionLengths))
            {
                hashcode = hashcode ^ extensionLengths.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.nationalLengths))
            {
                hashcode = hashcode ^ nationalLengths.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.localCallPrefix))
            {
                hashcode = hashcode ^ localCallPrefix.GetHashCode();
            }

            return hashcode;
        }

        /// <summary>
        /// Getter and setter for outside line prefix variable.
        /// </summary>
        public string OutsideLinePrefix
        {
            get
            {
                return outsideLinePrefix;
            }
            set
            {
                if (value == null)
                {
                    outsideLinePrefix       = null;
                    HasOutsideLinePrefix    = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    outsideLinePrefix       = string.Empty;
                    HasOutsideLinePrefix    = false;
                }
                else
                {
                    outsideLinePrefix       = value;
                    HasOutsideLinePrefix    = true;
                }
            }
        }

        /// <summary>
        /// Getter and setter for country code variable.
        /// </summary>
        public string CountryCode
        {
            get
            {
                return countryCode;
            }
            set
            {
                if (value == null)
                {
                    countryCode      = null;
                    HasCountryCode   = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    countryCode      = string.Empty;
                    HasCountryCode   = false;
                }
                else
                {
                    countryCode      = value;
                    HasCountryCode   = true;
                }
            }
        }

        /// <summary>
        /// Getter and setter for area code variable.
        /// </summary>
        public string AreaCode
        {
            get
            {
                return areaCode;
            }
            set
            {
                if (value == null)
                {
                    areaCode                = null;
                    HasAreaCode             = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    areaCode                = string.Empty;
                    HasAreaCode             = false;
                }
                else
                {
                    areaCode                = value;
                    HasAreaCode             = true;
                }
                // e164AreaCode and areaCodeWithZero are derived from the area code, so they are
                // recomputed on every assignment.
                SetE164AreaCode();
            }
        }

        private void SetE164AreaCode()
        {
            if (HasAreaCode)
            {
                // Use NANP rule to strip any leading zero if present
                if ((areaCode.Length > 1) && (areaCode.StartsWith("0")))
                {
                    e164AreaCode            = areaCode.Substring(1);
                    HasE164AreaCode         = true;
                    areaCodeWithZero        = true;
                    return;
                }
                else
                {
                    e164AreaCode            = null;
                    HasE164AreaCode         = false;
                    areaCodeWithZero        = false;
                    return;
                }
            }
            e164AreaCode                    = null;
            HasE164AreaCode                 = false;
            areaCodeWithZero                = false;
        }

        /// <summary>
        /// Getter and setter for exhange code variable.
        /// </summary>
        public string ExchangeCode
        {
            get
            {
                return exchangeCode;
            }
            set
            {
                if (value == null)
                {
                    exchangeCode            = null;
                    HasExchangeCode         = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    exchangeCode            = string.Empty;
                    HasExchangeCode         = false;
                }
                else
                {
                    exchangeCode            = value;
                    HasExchangeCode         = true;
                }
            }
        }

        /// <summary>
        /// Getter and setter for long distance prefix variable.
        /// </summary>
        public string LongDistancePrefix
        {
            get
            {
                return longDistancePrefix;
            }
            set
            {
                if (value == null)
                {
                    longDistancePrefix              = null;
                    HasLongDistancePrefix           = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    longDistancePrefix              = string.Empty;
                    HasLongDistancePrefix           = false;
                }
                else
                {
                    longDistancePrefix              = value;
                    HasLongDistancePrefix           = true;
                }
            }
        }

        /// <summary>
        /// Getter and setter for internationalPrefix variable.
        /// </summary>
        public string InternationalPrefix
        {
            get
            {
                return internationalPrefix;
            }
            set
            {
                if (value == null)
                {
                    internationalPrefix         = null;
                    HasInternationalPrefix      = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    internationalPrefix         = string.Empty;
                    HasInternationalPrefix      = false;
                }
                else
                {
                    internationalPrefix         = value;
                    HasInternationalPrefix      = true;
                }
            }
        }

        /// <summary>
        /// Getter and setter for extension lengths variable.
        /// </summary>
        public string ExtensionLengths
        {
            get
            {
                return extensionLengths;
            }
            set
            {
                extensionLengthList             		= new List<int>();
                Dictionary<int, int> uniqueDictionary   = new Dictionary<int, int>();
                if (!string.IsNullOrEmpty(value))
                {
                    int length;
                    // Lengths may be separated by spaces, commas or semicolons. Entries that are
                    // not numbers are skipped and duplicates collapse.
                    foreach (string str in value.Split(delimiterChars))
                    {   
                        if ((Int32.TryParse(str, out length) == true) && (!uniqueDictionary.ContainsKey(length)))
                        {
                            uniqueDictionary.Add(length, 0);
                        };
                    }
                }

                if (value == null)
                {
                    extensionLengths                = null;
                    HasExtensionLengths             = false;
                }
                else if (uniqueDictionary.Count == 0)
                {
                    extensionLengths                = string.Empty;
                    HasExtensionLengths             = false;
                }
                else
                {
                    // The list is kept sorted ascending and the stored string is rebuilt from it,
                    // so "5, 4;4" becomes "4,5". Other code relies on First() being the shortest
                    // and Last() the longest.
                    extensionLengthList             = uniqueDictionary.Keys.ToList();
                    extensionLengthList.Sort();
                    List<string> parts              = new List<string>();
                    foreach (int number in extensionLengthList)
                    {
                        parts.Add(number.ToString());
                    }
                    extensionLengths                = string.Join(",", parts.ToArray());
                    HasExtensionLengths             = true;
                }
            }
        }

        public List<int> ExtensionLengthList
        {
            get
            {
                return extensionLengthList;
            }
        }

        /// <summary>
        /// Checks whether the given length is shorter than the shortest extension length.
        /// </summary>
        public bool LengthLessThanExtentionLength(int length)
        {
            bool isLess = false;
            if (HasExtensionLengths)
            {
                // extensionLengthList is non-empty whenever HasExtensionLengths is true, so
                // First() cannot throw here.
                isLess = length < extensionLengthList.First();
            }
            return isLess;
        }

        /// <summary>
        /// Returns the dialable form of the number if it has an extension length and no outside line prefix, otherwise null.
        /// </summary>
        public string MightBeExtention(string number)
        {
            string extension = null;
            if (!string.IsNullOrEmpty(number))
            {
                number = NormalizeToDialable(number);
                // A number that still starts with the outside-line prefix after conversion is an
                // external call, not an extension.
                if ((HasOutsideLinePrefix && !number.StartsWith(OutsideLinePrefix)) || !HasOutsideLinePrefix)
                {
                    if (HasExtensionLengths && ExtensionLengthList.Contains(number.Length))
                    {
                        extension = number;
                    }
                }
            }
            return extension;
        }

        /// <summary>
        /// Getter and setter for national lengths variable.
        /// </summary>
        public string NationalLengths
        {
            get
            {
                return nationalLengths;
            }
            set
            {
                nationalLengthList              = new List<int>();
                Dictionary<int, int> uniqueDictionary = new Dictionary<int, int>();
                if (!string.IsNullOrEmpty(value))
                {
                    int length;
                    foreach (string str in value.Split(delimiterChars))
                    {   
                        if ((Int32.TryParse(str, out length) == true) && (!uniqueDictionary.ContainsKey(length)))
                        {
                            uniqueDictionary.Add(length, 0);
                        }
                    }
                }
                if (value == null)
                {
                    nationalLengths             = null;
                    HasNationalLengths          = false;
                }
                else if (uniqueDictionary.Count == 0)
                {
                    nationalLengths             = string.Empty;
                    HasNationalLengths          = false;
                }
                else
                {
                    nationalLengthList          = uniqueDictionary.Keys.ToList();
                    nationalLengthList.Sort();
                    List<string> parts          = new List<string>();
                    foreach (int number in nationalLengthList)
                    {
                        parts.Add(number.ToString());
                    }
                    nationalLengths             = string.Join(",", parts.ToArray());
                    HasNationalLengths          = true;
                }
            }
        }

        public List<int> NationalLengthList
        {
            get
            {
                return nationalLengthList;
            }
        }

        /// <summary>
        /// Getter and setter for local call prefix variable.
        /// </summary>
        public string LocalCallPrefix
        {
            get
            {
                return localCallPrefix;
            }
            set
            {
                if (value == null)
                {
                    localCallPrefix             = null;
                    HasLocalCallPrefix          = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    localCallPrefix             = string.Empty;
                    HasLocalCallPrefix          = false;
                }
                else
                {
                    localCallPrefix             = value;
                    HasLocalCallPrefix          = true;
                }
            }
        }

        public string UserEnableDialingRules
        {
            get
            {
                return userEnableDialingRules;
            }
            set
            {
                if (value == null)
                {
                    userEnableDialingRules = null;
                    hasUserEnableDialingRules = false;
                }
                else if (string.IsNullOrEmpty(value) || (value.Trim().Length == 0))
                {
                    userEnableDialingRules = string.Empty;
                    hasUserEnableDialingRules = false;
                }
                else
                {
                    userEnableDialingRules = value;
                    hasUserEnableDialingRules = true;
                }
            }
        }

        /// <summary>
        /// Given a DiallingRules object updatedRules, do a value merge of this object.
        /// It skips the merge if the given DiallingRules value is null.
        /// </summary>
        /// <param name="updatedRules">A value to be merged.</param>
        public void Merge(DiallingRules updatedRules)
        {
            // Only settings that are non-null in updatedRules are copied. An empty string is
            // copied and so clears the setting here.
            if (updatedRules.OutsideLinePrefix != null)
            {
                this.OutsideLinePrefix      = updatedRules.OutsideLinePrefix;
            }
            if (updatedRules.CountryCode != null)
            {
                this.CountryCode            = updatedRules.CountryCode;
            }
            if (updatedRules.AreaCode != null)
            {
                this.AreaCode               = updatedRules.AreaCode;
            }
            if (updatedRules.ExchangeCode != null)
            {
                this.ExchangeCode           = updatedRules.ExchangeCode;
            }
            if (updatedRules.InternationalPrefix != null)
            {
                this.InternationalPrefix    = updatedRules.InternationalPrefix;
            }
            if (updatedRules.LongDistancePrefix != null)
            {
                this.LongDistancePrefix     = updatedRules.LongDistancePrefix;
            }
            if (updatedRules.ExtensionLengths != null)
            {
                this.ExtensionLengths       = updatedRules.ExtensionLengths;
            }
            if (updatedRules.NationalLengths != null)
            {
                this.NationalLengths        = updatedRules.NationalLengths;
            }
            if (updatedRules.LocalCallPrefix != null)
            {
                this.LocalCallPrefix        = updatedRules.LocalCallPrefix;
            }
            if (updatedRules.UserEnableDialingRules != null)
            {
                this.UserEnableDialingRules = updatedRules.UserEnableDialingRules;
            }
        }

        /// <summary>
        /// Assemble a dictionary from values contained in a DiallingRules object. 
        /// Return an empty dictionary if all members in the DiallingRules object are null.
        /// </summary>
        /// <returns>A dictionary use for get/set regional settings.</returns>
        public StringStringDictionary ToDictionary(SettingsNameMap settingsNameMap)
        {
            // Empty-string settings are included, only null ones are left out. Each key is added
            // once, so settingsNameMap must give distinct names.
            StringStringDictionary retDictionary = new StringStringDictionary();

            if (this.OutsideLinePrefix != null)
            {
                retDictionary.Add(settingsNameMap.OutsideLinePrefix, this.OutsideLinePrefix);
            }
            if (this.CountryCode != null)
            {
                retDictionary.Add(settingsNameMap.CountryCode, this.CountryCode);
            }
            if (this.AreaCode != null)
            {
                retDictionary.Add(settingsNameMap.AreaCode, this.AreaCode);
            }
            if (this.ExchangeCode != null)
            {
                retDictionary.Add(settingsNameMap.ExchangeCode, this.ExchangeCode);
            }
            if (this.InternationalPrefix != null)
            {
                retDictionary.Add(settingsNameMap.InternationalPrefix, this.InternationalPrefix);
            }
            if (this.LongDistancePrefix != null)
            {
                retDictionary.Add(settingsNameMap.LongDistancePrefix, this.LongDistancePrefix);
            }
            if (this.ExtensionLengths != null)
            {
                retDictionary.Add(settingsNameMap.ExtensionLengths, this.ExtensionLengths);
            }
            if (this.NationalLengths != null)
            {
                retDictionary.Add(settingsNameMap.NationalLengths, this.NationalLengths);
            }
            if (this.LocalCallPrefix != null)
            {
                retDictionary.Add(settingsNameMap.LocalCallPrefix, this.LocalCallPrefix);
            }
            return retDictionary;
        }

        /// <summary>
        /// Re-define the built-in ToString function to return the rules objects in a string.
        /// </summary>
        /// <returns>String form of the rules objects.</returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(LOGTAG);

            if (this.IsEmpty)
            {
                stringBuilder.Append(" IsEmpty");
            }
            else
            {
                if (this.OutsideLinePrefix != null)
                {
                    stringBuilder.Append(" Outsideline Prefix: " + this.outsideLinePrefix);
                }
                if (this.CountryCode != null)
                {
                    stringBuilder.Append(" Country Code: " + this.countryCode);
                }
                if (this.AreaCode != null)
                {
                    stringBuilder.Append(" Area Code: " + this.areaCode);
                }
                if (this.ExchangeCode != null)
                {
                    stringBuilder.Append(" Exchange Code: " + this.exchangeCode);
                }
                if (this.InternationalPrefix != null)
                {
                    stringBuilder.Append(" International Prefix: " + this.internationalPrefix);
                }
                if (this.LongDistancePrefix != null)
                {
                    stringBuilder.Append(" Long Distance Prefix: " + this.longDistancePrefix);
                }
                if (this.ExtensionLengths != null)
                {
                    stringBuilder.Append(" Extension Length List: " + this.extensionLengths);
                }
                if (this.NationalLengths != null)
                {
                    stringBuilder.Append(" National Number Length List: " + this.nationalLengths);
                }
                if (this.LocalCallPrefix != null)
                {
                    stringBuilder.Append(" Local Call Prefix: " + this.localCallPrefix);
                }
                if (this.UserEnableDialingRules != null)
                {
                    stringBuilder.Append(" User Enable Dialing Rules: " + this.userEnableDialingRules);
                }
            }
            return stringBuilder.ToString();
        }

        ///<summary>
        /// Normalize a phone number/uri for sending to uc. Note that uc only accepts normalized 
        /// numbers/uris - there is no backward compatibility (unlike receive).
        /// There are 2 types of normalization, 1) using the default implemented in the NumberToE164UsingSimpleRules1 function below. 
        /// 2) using pattern match defined in the dialingRules.xml, which is only supported in ver 11.1.3 and above.
        /// Normalization algorithm is based on the following rules, in order:
        ///   - Preserve any leading '+' and then everything which follows (as is)
        ///   - If no leading '+' then if the input is any of the following forms, construct a normalized output (by prepending the country code etc.):
        ///       LongDistancePrefix + NationalNum (digits after the cc)
        ///       InternationalPrefix + NationalNum
        ///       NationalNum (includes area code plus exchange code "local form")
        ///   - If no leading '+' then if the input is any of the following forms, strip them (ARS MUST be defined for these rules to succeed):
        ///       OutsideLine + LongDistancePrefix + NationalNum
        ///       OutsideLine + InternationalPrefix + NationalNum
        ///       OutsideLine + NationalNum
        ///   - If no leading '+' then if the input is any of the following forms, strip them (all of which could be nationally-dialled numbers, including local calls):
        ///       OutsideLinePrefix
        ///       AreaCode
        ///       ExchangeCode
        ///       AreaCode + ExchangeCode
        ///       OutsideLinePrefix + AreaCode
        ///       OutsideLinePrefix + ExchangeCode
        ///       OutsideLinePrefix + AreaCode + ExchangeCode
        ///       OutsideLinePrefix + LongDistancePrefix
        ///       OutsideLinePrefix + InternationalPrefix
        ///       OutsideLinePrefix + LongDistancePrefix + AreaCode
        ///       OutsideLinePrefix + LongDistancePrefix + ExchangeCode
        ///       OutsideLinePrefix + LongDistancePrefix + AreaCode + ExchangeCode
        ///       OutsideLinePrefix + InternationalPrefix + AreaCode
        ///       OutsideLinePrefix + InternationalPrefix + ExchangeCode
        ///       OutsideLinePrefix + InternationalPrefix + AreaCode + ExchangeCode
        ///   - If no leading '+' then if the input is an extension number (digits only with correct length), return it unchanged (no validity checking!)
        ///   - If no leading '+' then, if AreaCode is defined and the input is  AreaCode + NationalNum, preprend CountryCode and AreaCode
        ///   - If no leading '+' then, if InternationalPrefix and LongDistancePrefix are both defined and the input is:
        ///            LongDistancePrefix + NationalNum (digits after the cc), preprend CountryCode etc.
        ///            InternationalPrefix + NationalNum, just strip InternationalPrefix
        ///   - If no leading '+', and CountryCode + NationalLength is defined (at least 1 valid length) and the input is a CountryCode + NationalNum (a nationally
        ///         dialable number without OutsideLinePrefix nor LongDistancePrefix), preprend CountryCode etc.    
        ///   - If no leading '+' and all of the other cases fail, just preprend '+', i.e. top to tail      
        ///   - Do not reduce multiple digits (in fact, do not remove or change any digits other than those explicitly stripped, as above)
        /// </summary>
        /// <param name="number">Number/Uri to be normalized</param>
        /// <param name="isIncoming">Indicate whether the number is incoming or outgoing</param>
        /// <returns>Normalized number/Uri</returns>
        public string NormalizeUri(string number, bool isIncoming)
        {
            string log = " using pattern match";
            string normalizedNumber = string.Empty;
            // not need to take account ARS for incoming numbers.
            if (!isIncoming)
            {
                // Outgoing numbers are first turned into their dialable form, so the E.164 rules
                // below see the same shape as a number the user would dial.
                number = NormalizeToDialable(number);
            }
            if (hasPatternMatchRule)
            {
                normalizedNumber = NormalizeIncomingUsingPatternMatch(number);
            }
            // An empty result from the pattern rules, whether because no rule matched or none were
            // loaded, falls back to the built-in rules.
            if (string.IsNullOrEmpty(normalizedNumber))
            {
                normalizedNumber = NumberToE164UsingSimpleRules1(number);
                log = " using default implementation";
            }
            Logger.Debug(LOGTAG + "NormalizeUri: " + ((isIncoming)?"incoming":"outgoing") + " number " + number + " to " + normalizedNumber + log);
            return normalizedNumber;
        }

        /// <summary>
        ///   - If no leading '+' then if the input is any of the following forms, construct a normalized output (by prepending the country code etc.):
        ///       LongDistancePrefix + NationalNum (digits after the cc)
        ///       InternationalPrefix + NationalNum
        ///       NationalNum (includes area code plus exchange code "local form")
        ///   - If no leading '+' then if the input is any of the following forms, strip them (ARS MUST be defined for these rules to succeed):
        ///       OutsideLine + LongDistancePrefix + NationalNum
        ///       OutsideLine + InternationalPrefix + NationalNum
        ///       OutsideLine + NationalNum
        ///   - If no leading '+' then if the input is any of the following forms, strip them (all of which could be nationally-dialled numbers, including local calls):
        ///       OutsideLinePrefix
        ///       AreaCode
        ///       ExchangeCode
        ///       AreaCode + ExchangeCode
        ///       OutsideLinePrefix + AreaCode
        ///       OutsideLinePrefix + ExchangeCode
        ///       OutsideLinePrefix + AreaCode + ExchangeCode
        ///       OutsideLinePrefix + LongDistancePrefix
        ///       OutsideLinePrefix + InternationalPrefix
        ///       OutsideLinePrefix + LongDistancePrefix + AreaCode
        ///       OutsideLinePrefix + LongDistancePrefix + ExchangeCode
        ///       OutsideLinePrefix + LongDistancePrefix + AreaCode + ExchangeCode
        ///       OutsideLinePrefix + InternationalPrefix + AreaCode
        ///       OutsideLinePrefix + InternationalPrefix + ExchangeCode
        ///       OutsideLinePrefix + InternationalPrefix + AreaCode + ExchangeCode
        ///   - If no leading '+' then if the input is an extension number (digits only with correct length), return it unchanged (no validity checking!)
        ///   - If no leading '+' then, if AreaCode is defined and the input is  AreaCode + NationalNum, preprend CountryCode and AreaCode
        ///   - If no leading '+' then, if InternationalPrefix and LongDistancePrefix are both defined and the input is:
        ///            LongDistancePrefix + NationalNum (digits after the cc), preprend CountryCode etc.
        ///            InternationalPrefix + NationalNum, just strip InternationalPrefix
        ///   - If no leading '+', and CountryCode + NationalLength is defined (at least 1 valid length) and the input is a CountryCode + NationalNum (a nationally
        ///         dialable number without OutsideLinePrefix nor LongDistancePrefix), preprend CountryCode etc.    
        ///   - If no leading '+' and all of the other cases fail, just preprend '+', i.e. top to tail      
        ///   - Do not reduce multiple digits (in fact, do not remove or change any digits other than those explicitly stripped, as above)
        /// </summary>
        /// <param name="cleanedNumber">Number/Uri to be normalized</param>
        /// <returns>Normalized number/Uri</returns>
       
        private string NumberToE164UsingSimpleRules1(string cleanedNumber)
        {
            string normalizedNumber = string.Empty;

            // Preserve any + and the remainder as is (ie the rest of the E.164 number after the country code etc)
            if (cleanedNumber.StartsWith("+"))
            {
                normalizedNumber = cleanedNumber;
            }
            // Possibly exchange code plus extension on its own; don't normalize this, but also do not check for length validity or anything else.
            else if (HasCountryCode && HasAreaCode && HasExchangeCode && HasExtensionLengths && ExtensionLengthList.Contains(cleanedNumber.Length))
            {
                if ((HasOutsideLinePrefix && !cleanedNumber.StartsWith(OutsideLinePrefix)) || !HasOutsideLinePrefix)
                {
                    if (!cleanedNumber.StartsWith("*"))
                    {
                        if (HasNationalLengths)
                        {
                            string areaCodePlusExchangeCode = AreaCode + ExchangeCode;
                            // Longer national lengths are tried first, because NationalLengthList
                            // is kept in ascending order by the setter.
                            foreach (int length in this.NationalLengthList.Reverse<int>())
                            {
                                // matchPoint is how many leading digits of the input overlap the
                                // tail of AreaCode+ExchangeCode. For example, with
                                // AreaCode+ExchangeCode "613555" (6 digits) and a 5-digit input
                                // against national length 10, matchPoint is 1. The input must then
                                // start with "5", and that digit is dropped from the output.
                                int matchPoint = (areaCodePlusExchangeCode.Length + cleanedNumber.Length) - length;
                                // Zero overlap means the input and AreaCode+ExchangeCode together
                                // make exactly a national length, so the whole input is appended.
                                if (matchPoint == 0)
                                {
                                    // When the area code has a leading zero it is stripped here
                                    // through e164AreaCode, because the national trunk zero is not
                                    // part of the E.164 form.
                                    normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + ExchangeCode + cleanedNumber;
                                    break;
                                }
                                else if ((matchPoint > 0) &&
                                         (matchPoint <= areaCodePlusExchangeCode.Length) &&
                                         (matchPoint <= cleanedNumber.Length) &&
                                         (areaCodePlusExchangeCode.Substring(areaCodePlusExchangeCode.Length - matchPoint) == cleanedNumber.Substring(0, matchPoint)))
                                {
                                    normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + ExchangeCode + cleanedNumber.Substring(matchPoint);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + ExchangeCode + cleanedNumber;
                        }
                    }
                }
            }
            
            // Now, normalize the rest, i.e. as opposed to the normalized prefix it is assumed that:
            // Whatever is left is zero or more outside line digits (ARS), followed by zero or more long distance digits (NDD), followed by one or more subscriber (national) digits.
            // Note: NDD & ARS are both unused in the North America numbering plan, but lets not assume that here otherwise other rules would have to be worked out in case another
            // subscriber's country's NP is defined with more than one of NDD and/or ARS used. 
            if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasNationalLengths && HasAreaCode && HasInternationalPrefix && HasLongDistancePrefix 
                && (NationalLengthList.Contains(AreaCode.Length + cleanedNumber.Length)) 
                && !cleanedNumber.StartsWith(internationalPrefix) && !cleanedNumber.StartsWith(longDistancePrefix) && !cleanedNumber.StartsWith("*"))
            {
                normalizedNumber = "+" + CountryCode + ((HasE164AreaCode) ? e164AreaCode : AreaCode) + cleanedNumber;
            }
            // Need to cater for national format numbers with leading long distance prefix digits, which could also be "local calls" potentially blocked numbers
            else if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasNationalLengths && HasInternationalPrefix && HasLongDistancePrefix
                && NationalLengthList.Contains(cleanedNumber.Length - ((HasE164AreaCode) ? 0 : longDistancePrefix.Length))
                && !cleanedNumber.StartsWith(internationalPrefix) && cleanedNumber.StartsWith(longDistancePrefix) && (cleanedNumber.Length > longDistancePrefix.Length))
            {
                normalizedNumber = "+" + CountryCode + cleanedNumber.Substring(longDistancePrefix.Length);
            }
            // LongDistance default definition is "0", so this will be optimized in the field.
            else if (string.IsNullOrEmpty(normalizedNumber) && HasInternationalPrefix && cleanedNumber.StartsWith(internationalPrefix) && cleanedNumber.Length > internationalPrefix.Length)
            {
                 normalizedNumber = "+" + cleanedNumber.Substring(internationalPrefix.Length);
            }
            else if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasNationalLengths && HasInternationalPrefix && HasLongDistancePrefix && NationalLengthList.Contains(cleanedNumber.Length)
                && !cleanedNumber.StartsWith(internationalPrefix) && !cleanedNumber.StartsWith("*"))
            {
                normalizedNumber = "+" + CountryCode + cleanedNumber;
            }
            else if (string.IsNullOrEmpty(normalizedNumber) && HasNationalLengths && cleanedNumber.Length > NationalLengthList.Last() &&
                       HasOutsideLinePrefix && !cleanedNumber.StartsWith(OutsideLinePrefix) && !cleanedNumber.StartsWith("*"))
            {
                normalizedNumber = "+" + cleanedNumber;
            }
            // Area code is reduced to simply another case of the standard Outside line + LongDistancePrefix + ... case, i.e. if AreaCode
            // has been set to dialling prefix then there is no difference other than the implementation
            // Exchange code + extension could be the default
            else if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasAreaCode && HasExchangeCode && HasExtensionLengths &&
                     cleanedNumber.Length > ExtensionLengthList.Last() && HasNationalLengths && cleanedNumber.Length < NationalLengthList.Last() - AreaCode.Length)
            {
                // Beyond the start of the string the rest of the string needs to also match
                if ((HasOutsideLinePrefix && !cleanedNumber.StartsWith(OutsideLinePrefix)) || !HasOutsideLinePrefix)
                {   
                    string areaCodePlusExchangeCode = AreaCode + ExchangeCode;
                    foreach (int length in this.NationalLengthList.Reverse<int>())
                    {
                        int matchPoint = (areaCodePlusExchangeCode.Length + cleanedNumber.Length) - length;
                        if ((matchPoint > 0) &&
                            (matchPoint <= areaCodePlusExchangeCode.Length) &&
                            (matchPoint <= cleanedNumber.Length) &&
                            (areaCodePlusExchangeCode.Substring(areaCodePlusExchangeCode.Length - matchPoint) == cleanedNumber.Substring(0, matchPoint)))
                        {
                            // if areaCode has a zero associated (1 bit) then output the e164 areaCode (without the leading 0), else output as recieved
                            normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + ExchangeCode + cleanedNumber.Substring(matchPoint);
                            break;
                        }
                    }
                }
            }
            // Check if its AreaCode + local number (NationalNumber) without the 0 prefix
            // Equiv of DialableNationalNum() - have to check here as this is the first chance
            // the + has to be added
            if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasAreaCode && HasNationalLengths && cleanedNumber.Length < NationalLengthList.Last() && cleanedNumber.Length > NationalLengthList.Last() - AreaCode.Length)
            {
                // Beyond the start of the string the rest of the string needs to also match
                if ((HasOutsideLinePrefix && !cleanedNumber.StartsWith(OutsideLinePrefix)) || !HasOutsideLinePrefix)
                {   
                    foreach (int length in this.NationalLengthList.Reverse<int>())
                    {
                        int matchPoint = (AreaCode.Length + cleanedNumber.Length) - length;
                        if ((matchPoint > 0) &&
                            (matchPoint <= AreaCode.Length) &&
                            (matchPoint <= cleanedNumber.Length) &&
                            (AreaCode.Substring(AreaCode.Length - matchPoint) == cleanedNumber.Substring(0, matchPoint)))
                        {
                            // if areaCode has a zero associated (1 bit) then output the e164 areaCode (without the leading 0), else output as recieved
                            normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + cleanedNumber.Substring(matchPoint);
                            break;
                        }
                    }
                }
            }

            // Need to cater for national format numbers with leading long distance prefix digits, which could also be "local calls" potentially blocked numbers
            if (string.IsNullOrEmpty(normalizedNumber) && HasOutsideLinePrefix && HasCountryCode && HasNationalLengths && HasAreaCode && HasInternationalPrefix && HasLongDistancePrefix 
                    && (NationalLengthList.Contains(AreaCode.Length + cleanedNumber.Length - OutsideLinePrefix.Length)) 
                    && !cleanedNumber.StartsWith(OutsideLinePrefix + internationalPrefix) && !cleanedNumber.StartsWith(OutsideLinePrefix + longDistancePrefix) 
                    && cleanedNumber.StartsWith(OutsideLinePrefix))
            {
                normalizedNumber = "+" + CountryCode + ((HasE164AreaCode) ? e164AreaCode : AreaCode) + cleanedNumber.Substring(OutsideLinePrefix.Length);
            }
            // Need to cater for national format numbers with leading long distance prefix digits, which could also be "local calls" potentially blocked numbers
            else if (string.IsNullOrEmpty(normalizedNumber) && HasOutsideLinePrefix && HasCountryCode && HasNationalLengths && HasInternationalPrefix && HasLongDistancePrefix
                && NationalLengthList.Contains(cleanedNumber.Length - ((HasE164AreaCode) ? 0 : longDistancePrefix.Length) - OutsideLinePrefix.Length)
                && !cleanedNumber.StartsWith(OutsideLinePrefix + internationalPrefix) && cleanedNumber.StartsWith(OutsideLinePrefix + longDistancePrefix) && (cleanedNumber.Length > OutsideLinePrefix.Length + longDistancePrefix.Length))
            {
                normalizedNumber = "+" + CountryCode + cleanedNumber.Substring(OutsideLinePrefix.Length + longDistancePrefix.Length);
            }
            // LongDistance default definition is "0", so this will be optimized in the field.
            else if (string.IsNullOrEmpty(normalizedNumber) && HasOutsideLinePrefix && HasInternationalPrefix && cleanedNumber.StartsWith(OutsideLinePrefix + internationalPrefix) && cleanedNumber.Length > OutsideLinePrefix.Length + internationalPrefix.Length)
            {
                 normalizedNumber = "+" + cleanedNumber.Substring(OutsideLinePrefix.Length + internationalPrefix.Length);
            }
            else if (string.IsNullOrEmpty(normalizedNumber) && HasOutsideLinePrefix && HasCountryCode && HasNationalLengths && HasInternationalPrefix && HasLongDistancePrefix && NationalLengthList.Contains(cleanedNumber.Length - OutsideLinePrefix.Length)
                && !cleanedNumber.StartsWith(OutsideLinePrefix + internationalPrefix) && cleanedNumber.StartsWith(OutsideLinePrefix))
            {
                normalizedNumber = "+" + CountryCode + cleanedNumber.Substring(OutsideLinePrefix.Length);
            }
            else if (string.IsNullOrEmpty(normalizedNumber) && HasNationalLengths && cleanedNumber.Length > NationalLengthList.Last() &&
                       HasOutsideLinePrefix && cleanedNumber.StartsWith(OutsideLinePrefix))
            {
                normalizedNumber = "+" + cleanedNumber.Substring(OutsideLinePrefix.Length);
            }
            // Area code is reduced to simply another case of the standard Outside line + LongDistancePrefix + ... case, i.e. if AreaCode
            // has been set to dialling prefix then there is no difference other than the implementation
            // Exchange code + extension could be the default
            else if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasAreaCode && HasExchangeCode && HasOutsideLinePrefix && cleanedNumber.StartsWith(OutsideLinePrefix) && (cleanedNumber.Length > OutsideLinePrefix.Length) && HasExtensionLengths &&
                (cleanedNumber.Length - OutsideLinePrefix.Length) > ExtensionLengthList.Last() && HasNationalLengths && cleanedNumber.Length - OutsideLinePrefix.Length < NationalLengthList.Last() - AreaCode.Length)
            {
                string areaCodePlusExchangeCode = AreaCode + ExchangeCode;
                foreach (int length in this.NationalLengthList.Reverse<int>())
                {
                    int matchPoint = (areaCodePlusExchangeCode.Length + cleanedNumber.Length - OutsideLinePrefix.Length) - length;
                    if ((matchPoint > 0) &&
                        (matchPoint <= areaCodePlusExchangeCode.Length) &&
                        (matchPoint <= cleanedNumber.Length - OutsideLinePrefix.Length) &&
                        (areaCodePlusExchangeCode.Substring(areaCodePlusExchangeCode.Length - matchPoint) == cleanedNumber.Substring(OutsideLinePrefix.Length, matchPoint)))
                    {
                        // if areaCode has a zero associated (1 bit) then output the e164 areaCode (without the leading 0), else output as recieved
                        normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + ExchangeCode + cleanedNumber.Substring(OutsideLinePrefix.Length + matchPoint);
                        break;
                    }
                }
            }
            // Check if its AreaCode + local number (NationalNumber) without the 0 prefix
            // Equiv of DialableNationalNum() - have to check here as this is the first chance
            // the + has to be added
            if (string.IsNullOrEmpty(normalizedNumber) && HasCountryCode && HasAreaCode && HasNationalLengths &&  HasOutsideLinePrefix && cleanedNumber.StartsWith(OutsideLinePrefix) &&
                (cleanedNumber.Length > OutsideLinePrefix.Length) && cleanedNumber.Length - OutsideLinePrefix.Length < NationalLengthList.Last() && cleanedNumber.Length - OutsideLinePrefix.Length > NationalLengthList.Last() - AreaCode.Length)
            {
                foreach (int length in this.NationalLengthList.Reverse<int>())
                {
                    int matchPoint = (AreaCode.Length + cleanedNumber.Length - OutsideLinePrefix.Length) - length;
                    if ((matchPoint > 0) &&
                        (matchPoint <= AreaCode.Length) &&
                        (matchPoint <= cleanedNumber.Length - OutsideLinePrefix.Length) &&
                        (AreaCode.Substring(AreaCode.Length - matchPoint) == cleanedNumber.Substring(OutsideLinePrefix.Length, matchPoint)))
                    {
                        // if areaCode has a zero associated (1 bit) then output the e164 areaCode (without the leading 0), else output as recieved
                        normalizedNumber = "+" + CountryCode + (HasE164AreaCode ? e164AreaCode : AreaCode) + cleanedNumber.Substring(OutsideLinePrefix.Length + matchPoint);
                        break;
                    }
                }
            }
            // As a last resort a leading outside-line prefix is stripped without adding '+'. Any
            // other input that no branch matched is returned unchanged, again without a '+'.
            if (string.IsNullOrEmpty(normalizedNumber) && HasOutsideLinePrefix && cleanedNumber.StartsWith(OutsideLinePrefix) && cleanedNumber.Length > OutsideLinePrefix.Length)    
            {
                normalizedNumber = cleanedNumber.Substring(OutsideLinePrefix.Length);
            } 
            //pattern match failed too. We replace top to tail, otherwise we would leave the + out
            else if (string.IsNullOrEmpty(normalizedNumber))
            {
                normalizedNumber = cleanedNumber;
            }
            return normalizedNumber;
        }

        /// <summary>
        /// Normalize a phone number/uri for outbound to the network. Note that uc only accepts normalized 
        /// numbers/uris - there is no backward compatibility (unlike receive).
        /// There are 2 types of normalization, 1) using pattern match defined in the dialingRules.xml, which is only supported in ver 11.1.3 and above. 
        /// 2) using the default implemented with 4 functions as detailed below otherwise. 
        /// Normalization algorithm is based on the following rules, in order:
        ///   - Any definition for application relative settings (ARS) is currently ignored.
        ///   - if number has a + prefix, ( and it could be extension number), the + is stripped and subfunctions are called to build a number that uses the local InternationalPrefix or InternationalPrefix + LongDistancePrefix as the replacement for +
        ///        - DialableInternationalNumber() is first, and it calls DialableNationalNumber() for parsing purposes on the remainder
        ///   - if has no +, ( and it could be extension number), the number is assumed to be
        ///         (OutsideLinePrefix)*(LongDistancePrefix)*<NationalNumber>
        ///         and it calls DialableNationalNumber() for parsing purposes as above 
        ///   - The subfunctions DialableNationalNumberPlus() and CheckExtension() are recursive, possibly with string manipulation as follows
        ///   DialableNationalNumberPlus() - if called with only a number and LongDistancePrefix defined:
        ///       check the number as given for validity as follows: 
        ///          (OutsideLinePrefix)LongDistancePrefix + NationalNumber with expected length
        ///       if so, then adjust to preserve OutsideLinePrefix and if OutsideLinePrefix is not defined, put back LongDistancePrefix
        ///   CheckExtension() - called on a national number that starts with an areaCode:
        ///       check the part after the args + ExchangeCode for :
        ///          (OutsideLinePrefix)LongDistancePrefix + NationalNumber + ExchangeNumber with expected lengths
        ///       if successfull, it calls checkExtension on the ExchangeNumber part to check whether there's an extension in the national number
        ///   ProcessNationalNumber() is the base function that makes decisions on adding or stripping ARS, NDD and ECode and is called after detection of an ARC
        /// </summary>
        /// <param name="number">Number/Uri to be normalized</param>
        /// <returns>Normalized number/Uri</returns>
        ///

        public string NormalizeToDialable(string number)
        {
            string log = " using pattern match";
            string dialableNumber = string.Empty;
            if (hasPatternMatchRule)
            {
                dialableNumber = NormalizeOutgoingUsingPatternMatch(number);
            }
            // If no pattern rule produces a result, the number goes through the built-in rules
            // instead.
            if (string.IsNullOrEmpty(dialableNumber))
            {
                dialableNumber = NumberToDialableUsingSimpleRules(number);
                log = " using default implementation";
            }
            
            Logger.Debug(LOGTAG + "NormalizeToDialable: " + number + " to " + dialableNumber + log);
            return dialableNumber;
        }

         private string NumberToDialableUsingSimpleRules(string cleanedNumber)
        {
            // An empty input is returned as is, because indexing cleanedNumber[0] below would
            // throw on it.
            if (cleanedNumber.Length == 0)
            {
                Logger.Debug(LOGTAG + "MakeDialable - input string is empty");
                return cleanedNumber;
            }
            string dialableNumberStr = string.Empty;
            if (cleanedNumber[0] == '+')
            {
                dialableNumberStr = DialableInternationalNum(cleanedNumber.Substring(1));
            }
            else
            {
                dialableNumberStr = DialableNationalNum(cleanedNumber);
            }
            return dialableNumberStr;
        }

        /// <summary>
        /// This function is called only by DialableNationalNum() in several THEN clauses, despite the weird
        /// orientation that it has the dealing with the presence of a plus sign, which is indicated by bHasPlus
        /// If bHasPlus is FALSE, then this function will only be called if the input string has already passed a number of checks,
        /// that ensure that :
        ///      it does NOT have a + as first character
        ///      it is not extension number
        ///      it is known to have more than subscriber/national length characters in it. 
        /// so basically it is a nationally dialable number, possibly with additional local country code's LongDistancePrefix and for belt & braces sanity checking
        ///  Summary output table:
        ///     
        ///     &lt;ARS>&lt;NDD>&lt;AreaCode>&lt;SubscriberNumber>    
        ///
        /// Assumptions that govern behaviour */
        /// 
        /// If called with bHasPlus==FALSE (function used to deal with case when a plus sign is stripped from the number,
        ///      so that the outside line and LongDistancePrefix are no longer present, the output will not have leading +
        ///                        ( when the caller will just need to prepend + )
        ///      - if present string will not have OutsideLinePrefix as is or with LongDistancePrefix
        ///      - if present string could have the LocalCallPrefix after OutsideLinePrefix ( 1), which means output is always:
        ///                    [ARS] + [LocalCallPrefix] + <Subscriber Number>
        ///   where ALL the elements will be defined and non-empty.
        /// 
        /// 1) has been verified to be true in practice for Norway and Sweden, both of which have an unequal mix
        ///            of areacodes with and without a local call prefix or a trunk prefix. Note that Norway doesnt use
        ///            NDD (prefix '0') as part of of the number, only ARS, where as Sweden uses both '0' and ARS ('00')
        /// 
        /// LongDistancePrefix is only set if NDD is applicable and different from the ARS case
        /// When used to just prepend an existing national number following ARS,
        ///   - if the area code has a leading 0 prepend it, since there is no Trunk prefix to represent the leading 0 [reduction part 1]
        ///   - if the NationalNum is a valid local call number with the LocalCallPrefix present, it will output:
        ///                 [ARS] + 0 + [LocalCallPrefix] + [AreaCode] + [ExchangeCode] + <SubscriberNumber>    
        /// 
        /// the output returned by this function is always non-empty (otherwise the caller doesnt know whats going on)
        ///
        /// Just called by DialableNationalNum() in default AND THEN clauses where it is known that the last value in NationalLengths array is BELOW n+digit length
        /// For reference, it already has done the checks for ensuring that
        ///   the input string:
        ///      has a length in NationalLengths list (but has to be below the max),
        ///      has no +
        ///      is not an extension number.
        ///      is not other digits, local calls or anythign else matched so far
        ///      outside line and ld prefix are present at this point, so output is always:
        ///                    [ARS] + [LongDistancePrefix] + <Subscriber Number>
        ///                    ^^^                   or  ^^^
        ///   1) Note that if bHasPlus is defined then even if above conditions arent
        ///     satisfied, we do an exhaustive search.
        /// </summary>

        private string DialableNationalNumPlus(string sNumber, int nNumberLen, bool bHasPlus)
        {
            Logger.Debug(LOGTAG + "DialableNationalNumPlus input number " + sNumber + " len=" + nNumberLen);
            if (HasNationalLengths == true)
            {
                int nArsPlusLDAns = 0;
                int i;
                for (i = 0; i < nationalLengthList.Count; i++)
                {
                    // The ARS/NDD prefix checks apply only to numbers dialled without '+'. A
                    // number from the '+' path has had its country code stripped and carries no
                    // such prefixes.
                    if ((bHasPlus == false) && (HasOutsideLinePrefix == true) && (HasLongDistancePrefix == true))
                    {
                        nArsPlusLDAns = OutsideLinePrefix.Length + LongDistancePrefix.Length + nationalLengthList[i];
                        if (nNumberLen == nArsPlusLDAns)
                        {
                            if (sNumber.Substring(0, OutsideLinePrefix.Length + LongDistancePrefix.Length) == (OutsideLinePrefix + LongDistancePrefix))
                            {
                                Logger.Debug(LOGTAG + "DialableNationalNumPlus has ARS + NDD return number as is " + sNumber);
                                return sNumber;
                            }
                        }
                        nArsPlusLDAns = LongDistancePrefix.Length + nationalLengthList[i];
                        if (nNumberLen == nArsPlusLDAns)
                        {
                            if (sNumber.Substring(0, LongDistancePrefix.Length) == LongDistancePrefix)
                            {
                                Logger.Debug(LOGTAG + "DialableNationalNumPlus has NDD return number as is ARS + " + sNumber);
                                return OutsideLinePrefix + sNumber;
                            }
                        }
                        nArsPlusLDAns = OutsideLinePrefix.Length + nationalLengthList[i];
                        if (nNumberLen == nArsPlusLDAns)
                        {
                            if (sNumber.Substring(0, OutsideLinePrefix.Length) == OutsideLinePrefix)
                            {
                                Logger.Debug(LOGTAG + "DialableNationalNumPlus has ARS return number as is " + sNumber);
                                return sNumber;
                            }
                        }
                    }                      
                    // An exact national length is handed to ProcessNationalNumber, which adds
                    // whatever prefixes are missing.
                    if (nNumberLen == nationalLengthList[i])
                    {
                            return ProcessNationalNumber(sNumber);
                    }
                    else if ((bHasPlus == true) &&
                             (this.areaCodeWithZero == true) &&
                             ((nNumberLen + 1) == nationalLengthList[i]) &&
                             (sNumber[0] != '0'))
                    {
                        string tmpNumber = "0" + sNumber;
                        return ProcessNationalNumber(tmpNumber);
                    }
                }
            }
            Logger.Debug(LOGTAG + "DialableNationalNumPlus return number + ARS");
            // If no length matches, the number is assumed to be complete and only the outside-line
            // prefix is added. OutsideLinePrefix may be null or empty, in which case concatenation
            // adds nothing.
            return OutsideLinePrefix + sNumber;
        }

        /// <summary>
        /// Returns the area code length when sNumber begins with the own AreaCode and is longer
        /// than it, otherwise 0. Callers use the return value as the index at which to cut off the
        /// area code.
        /// </summary>
        private int CheckLocalCall(string sNumber, int nLen)
        {
            if (this.HasAreaCode == true)
            {
                int nAreaCodeLen = this.AreaCode.Length;
                if (nLen > nAreaCodeLen)
                {
                    if (sNumber.Substring(0, nAreaCodeLen) == this.AreaCode)
                    {
                        Logger.Debug(LOGTAG + "CheckLocalCall: " + sNumber + " matches area code " + this.AreaCode);
                        return nAreaCodeLen;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Overload that tests only lengths: it is true when AreaCode plus a number of nLen digits
        /// make exactly the given national length.
        /// </summary>
        private bool CheckLocalCall(int nLen, int nationalNumberLen)
        {
            if (this.HasAreaCode == true)
            {
                int nAreaCodeLen = this.AreaCode.Length;
                if ((nAreaCodeLen + nLen) == nationalNumberLen)
                {
                    return true;
                }
            }

            return false;
        }

       /// <summary>
       /// If sNumber contains the ExchangeCode at position 0, and more than Exchange code in length, then
       /// look for ext len in list, and if found, strip the Exchange code and return the rest
       /// else return empty string.
       /// </summary>
        private string CheckExtension(string sNumber, string sOrigNumber)
        {
            string result = string.Empty;
            int nLen = CountDigits(sNumber);
            // The return value of this call is discarded, so the call has no effect on the result.
            CountDigits(sOrigNumber);
            if (this.HasExchangeCode && this.HasExtensionLengths && (nLen > ExchangeCode.Length) && (sNumber.Substring(0, ExchangeCode.Length) == ExchangeCode))
            {
                int nExtensionLength = 0;
                // A remainder whose length equals the shortest extension length is returned whole,
                // as an extension on its own.
                if (nLen == this.ExtensionLengthList[0])
                {
                    return sNumber; /* looks like an extension number on its own */
                }
                // Otherwise the ExchangeCode is stripped, and the rest is returned only if its
                // length is a configured extension length. An empty string means "not an
                // extension".
                nExtensionLength = nLen - ExchangeCode.Length;
                for (int i = 0; i < this.extensionLengthList.Count; i++)
                {
                    if (nExtensionLength == this.extensionLengthList[i])
                    {
                        return sNumber.Substring(ExchangeCode.Length);
                    }
                }
                return string.Empty;
            }
            return result;
        }

        private string ProcessNationalNumber(string sNumber)
        {
            Logger.Debug(LOGTAG + "ProcessNationalNumber sNumber=" + sNumber);
            int nLen = sNumber.Length;
            string processedNumberStr = sNumber; // default to no adjustment on output

            /* HANDLE CASES OF AREA CODE */
            int nCode = (this.HasAreaCode == true) ? CheckLocalCall(sNumber, nLen) : 0;
            if (nCode > 0)
            {
                string sLocalNumberStr = sNumber.Substring(nCode); /* strip the areacode from the number */
                Logger.Debug(LOGTAG + "processNationalNumber: sLocalNumber: " + sLocalNumberStr);

                /* MsnSettings may also have extensions after local number, so run extensions check on the remainder */
                string extStr = CheckExtension(sLocalNumberStr, sNumber);
                if (extStr.Length > 0)
                {
                    Logger.Debug("processNationalNumber: local extension: " + extStr);
                    return extStr;
                }

                // With a local-call prefix the area code is kept in the output. Without one it is
                // dropped, so a local call is dialled as outside line plus the local number.
                if (this.HasLocalCallPrefix == true && this.HasOutsideLinePrefix == true)
                {
                    processedNumberStr = OutsideLinePrefix + sNumber;
                }
                else
                {
                    processedNumberStr = OutsideLinePrefix + sLocalNumberStr;
                }
            }

            /* HANDLE CASES NOT MATCHED WITH AREA CODE */
            /* country defines NDD but not ARS (i.e. Germany, France, China, Switzerland etc), or both ARS + NDD */
            /** must check for Scandinavia and australian numbers that do actually
                use a National trunk prefix (leading '0') together with their area codes, and thus
                  must add it, since they have no Trunk prefix which is what they normally use to
                  represent the leading 0 of the area code as it normally would when dialing nationally. */
            else if (this.areaCodeWithZero == true && this.HasOutsideLinePrefix == true)
            {
                // This avoids doubling the zero: when LongDistancePrefix is "0" and the number
                // already begins with its area-code zero, no second "0" is added.
                if (LongDistancePrefix == "0" && sNumber[0] == '0')
                {
                    processedNumberStr = OutsideLinePrefix + sNumber;
                }
                else
                {
                    processedNumberStr = OutsideLinePrefix + LongDistancePrefix + sNumber;
                }
            }
            else if (this.HasLongDistancePrefix == true)
            {
                processedNumberStr = OutsideLinePrefix + LongDistancePrefix + sNumber;
            }

            Logger.Debug(LOGTAG + "ProcessNationalNum returning " + processedNumberStr);
            return processedNumberStr;
        }

        /// <summary>
        /// Builds a dialable number from an international number whose leading '+' has been stripped.
        /// If it starts with the own CountryCode, the remainder is handled as a national number,
        /// otherwise OutsideLinePrefix and InternationalPrefix are prepended.
        /// </summary>

        private string DialableInternationalNum(string sNumber)
        {
            Logger.Debug(LOGTAG + "DialableInternationalNum entered " + sNumber);
            string result;
            if (HasCountryCode && sNumber.Length > CountryCode.Length && sNumber.Substring(0, CountryCode.Length) == CountryCode)
            {
                string numberWithoutCountryCode = sNumber.Substring(CountryCode.Length);
                // The CountryCode has to be stripped before checking for the need to prefix a leading 0 to area codes that have one
                if (areaCodeWithZero && numberWithoutCountryCode[0] != '0')
                {
                    numberWithoutCountryCode = "0" + numberWithoutCountryCode;
                }
                result = DialableNationalNum(numberWithoutCountryCode, true);
            }
            else
            {
                // Foreign numbers get the outside-line prefix and the international prefix in
                // place of the '+'.
                result = OutsideLinePrefix + InternationalPrefix + sNumber;
            }
            Logger.Debug(LOGTAG + "DialableInternationalNum return " + result);
            return result;
        }

        /// <summary>
        /// Checks whether the number length matches one of the internal extension lengths.
        /// </summary>
        private bool IsInternalExtension(string sNumber, int nLen)
        {
            if (nLen > 0)
            {
                if (this.HasExtensionLengths == true)
                {
                    // This is to fix 110730: assuming the MinExtensionLength from Addin is 3, then the calls to 112 and 911 from
                    // MyWorkFolders (not configured in emergencyfolders.xml) will be normalized to +112 and +911 respectively
                    // Without this fix, it will continue pattern matching in DiallingNationailNum function.
                    if (this.extensionLengthList.Count == 1 && nLen <= this.extensionLengthList[0])
                    {
                        Logger.Debug(LOGTAG + "IsInternalExtension: internal PBX extension: " + sNumber);
                        return true;
                    }
                    for (int i = 0; i < this.extensionLengthList.Count; i++)
                    {
                        if (nLen == this.extensionLengthList[i])
                        {
                            Logger.Debug(LOGTAG + "IsInternalExtension: internal PBX extension: " + sNumber + " (len= " + nLen + ")");
                            return true;
                        }
                    }
                }
            }
            return false;
        }

       /// <summary>
       /// Builds a dialable number from a national number (or from an international number without its country code when bHasPlus is set).
       /// </summary>
        private string DialableNationalNum(string sInputNumber, bool bHasPlus = false)
        {
            Logger.Debug(LOGTAG + "DialableNationalNum: input number " + sInputNumber);
            /* Prefer to copy input args, since C# handles strings differently to C */
            string result = sInputNumber;
            string sNumber = sInputNumber;
            int nLen = CountDigits(sNumber);

            /**  Internal pbx extensions are returned as is */
            if ((bHasPlus == false) && (IsInternalExtension(sNumber, nLen) == true))
            {
                return sNumber;
            }

            /* Try to match digits with a national number as given from the NationalLengths */
            if (this.HasNationalLengths == true)
            {
                // A number longer than every national length, or any '+' number, goes to
                // DialableNationalNumPlus, which handles numbers carrying prefixes or without a
                // trunk zero.
                if ((bHasPlus == true) || (nLen > nationalLengthList.Last()))
                {
                    return DialableNationalNumPlus(sNumber, nLen, bHasPlus);
                }
            }

            /* Now for national numbers only, check for cases with and without ARS or NDD.
                 * When used with MailBox dialing scripts, where the settings are the same
                 * (ARS = NDD) etc, then it should note that the country code also has to be
                 * checked, since a)it is zero length, and b)CountryCode could be there.
                 */
            bool bLongDistancePrefixFound = false;

            // With a local-call prefix configured, a number starting with the own area code is
            // processed as a national number straight away.
            if (this.HasLocalCallPrefix == true)
            {
                if (CheckLocalCall(sNumber, nLen) > 0)
                {
                    return ProcessNationalNumber(sNumber);
                }
            }

            if (this.HasNationalLengths == true)
            {
                for (int i = 0; i < this.nationalLengthList.Count; i++)
                {
                    if (nLen == this.nationalLengthList[i])
                    {
                        if ((HasAreaCode == false) && HasOutsideLinePrefix == true && HasLongDistancePrefix == true)
                        {
                            result = OutsideLinePrefix + LongDistancePrefix + sNumber;
                            Logger.Debug(LOGTAG + "DialableNationalNum - no area code returning " + result);
                            return result;
                        }
                        return ProcessNationalNumber(sNumber);
                    }
                    else if (this.HasLocalCallPrefix == false)
                    {
                        if (this.HasAreaCode == true)
                        {
                            if (CheckLocalCall(nLen, this.nationalLengthList[i]) == true)
                            {
                                string extStr = CheckExtension(sNumber, sInputNumber);
                                if (extStr.Length > 0)
                                {
                                    return extStr;
                                }
                                result = OutsideLinePrefix + sNumber;
                                Logger.Debug(LOGTAG + "DialableNationalNum local call returning " + result);
                                return result;
                            }
                        }
                    }
                    else if (this.HasLocalCallPrefix == true)
                    {
                        if (CheckLocalCall(nLen, this.nationalLengthList[i]) == true)
                        {
                            if (this.HasOutsideLinePrefix == true)
                            {
                                result = OutsideLinePrefix + LocalCallPrefix + sNumber;
                                Logger.Debug(LOGTAG + "DialableNationalNum local call returning " + result);
                                return result;
                            }
                        }
                    }
                }

                for (int i = 0; i < this.nationalLengthList.Count; i++)
                {
                    // This strips a leading long-distance prefix when the remainder is a national
                    // length. bLongDistancePrefixFound records the strip so the prefix can be put
                    // back at the end. sNumber and nLen stay changed for the later iterations of
                    // this loop.
                    if ((this.HasLongDistancePrefix == true) && (nLen == (nationalLengthList[i] + this.LongDistancePrefix.Length)) && sNumber.Substring(0, this.LongDistancePrefix.Length) == this.LongDistancePrefix)
                    {
                        sNumber = sNumber.Substring(this.LongDistancePrefix.Length);
                        nLen -= LongDistancePrefix.Length;
                        bLongDistancePrefixFound = true;
                    }

                    if (nLen == this.nationalLengthList[i])
                    {
                        if ((HasAreaCode == false) && HasOutsideLinePrefix == true && HasLongDistancePrefix == true)
                        {
                            result = OutsideLinePrefix + LongDistancePrefix + sNumber;
                             Logger.Debug(LOGTAG + "DialableNationalNum - no area code returning " + result);
                            return result;
                        }
                        return ProcessNationalNumber(sNumber);
                    }
                    else if (this.HasLocalCallPrefix == false)
                    {
                        if ((this.HasAreaCode == true) && (CheckLocalCall(nLen, this.nationalLengthList[i]) == true))
                        {
                            string extStr = CheckExtension(sNumber, sInputNumber); ;
                            if (extStr.Length > 0)
                            {
                                return extStr;
                            }
                            if (this.HasOutsideLinePrefix == true)
                            {
                                result = OutsideLinePrefix + sNumber;
                            }
                            Logger.Debug(LOGTAG + "DialableNationalNum local call returning " + result);
                            return result;
                        }
                    }
                }
            }

            // A long-distance prefix stripped above is restored together with the outside-line
            // prefix.
            if (bLongDistancePrefixFound == true && this.HasOutsideLinePrefix == true && this.HasLongDistancePrefix == true)
            {
                result = OutsideLinePrefix + LongDistancePrefix + sNumber;
            }
            else
            {
                // Otherwise the number is tried as exchange code plus extension. Only when that
                // fails is the outside-line prefix added.
                result = CheckExtension(sNumber, sInputNumber);
                if (result.Length == 0)
                {
                    // adding the extension to this check to allow for PC-TELEPHONY-476
                    // Corporate Division code distribution #
                    result = OutsideLinePrefix + sNumber;
                }
            }
            Logger.Debug(LOGTAG + "DialableNationalNum return " + result);
            return result;
        }

       
        /// <summary>
        /// To normalized the incoming uri/number from contacts, call list, etc. We use the pattern defined if any.
        /// </summary>
        /// <param name="number">uri/number to be normalized</param>
        /// <returns>Normalized number</returns>
        public string NormalizeIncomingUsingPatternMatch(string number)
        {
            if (hasPatternMatchRule)
            {
                if (!string.IsNullOrEmpty(number))
                {
                    return GetTransformedString(incomingRules, number);
                }
                else
                {
                    Logger.UpdateLogFile(LOGTAG + "NormalizeIncomingUsingPatternMatch - input string is empty");
                }
            }
            else
            {
                Logger.Debug(LOGTAG + "NormalizeIncomingUsingPatternMatch - not initialized");
            }
            return string.Empty;
        }

        /// <summary>
        /// To normalized the outgoing uri/number. We use the pattern defined if any.
        /// </summary>
        /// <param name="number">uri/number to be normalized</param>
        /// <returns>Dialable number</returns>
        public string NormalizeOutgoingUsingPatternMatch(string number)
        {
            if (hasPatternMatchRule)
            {
                if (!string.IsNullOrEmpty(number))
                {
                    return GetTransformedString(outgoingRules, number);
                }
                else
                {
                    Logger.UpdateLogFile(LOGTAG + "NormalizeOutgoingUsingPatternMatch - input string is empty");
                }
            }
            else
            {
                Logger.Debug(LOGTAG + "NormalizeOutgoingUsingPatternMatch - not initialized");
            }
            return string.Empty;
        }

        /// <summary>
        /// Goes through rules one by one, and finds the first rule matched the input uri/number, 
        /// returns the transformed string using the matched rule 
        /// </summary>
        /// <param name="rules">Incoming rules or outgoing rules</param>
        /// <param name="inputNumber">uri or number to be match with the rules</param>
        /// <returns>Transformed number/uri</returns>
        private string GetTransformedString(List<PatternMatchRule> rules, string inputNumber)
        {
            string result = string.Empty;
            if (rules == null || rules.Count == 0)
            {
                Logger.Debug(LOGTAG + "GetTransformedString: no rules defined");
                return result;
            }
            int inputNumberLength = CountDigits(inputNumber);
            foreach (var ruleElement in rules)
            {
                // A rule applies only when the counted length lies within MinLength..MaxLength and
                // the regex matches; rules are tried in list order and the first hit wins, so file
                // order decides precedence.
                if (inputNumberLength >= ruleElement.MinLength && inputNumberLength <= ruleElement.MaxLength && ruleElement.Pattern.IsMatch(inputNumber))
                {
                    // If DeleteLength is larger than the counted length, result stays empty and
                    // only SubString is returned. With no SubString an empty result goes back to
                    // the caller, which then falls back to the simple rules.
                    if (ruleElement.DeleteLength > 0)
                    {
                        // The Substring below keeps everything after the first DeleteLength
                        // characters of the input. For example, for "12345" with DeleteLength 2
                        // the result is "345".
                        if (inputNumberLength >= ruleElement.DeleteLength)
                        {
                            result = inputNumber.Substring(ruleElement.DeleteLength);
                        }
                    }
                    else
                    {
                        result = inputNumber;
                    }

                   
                    if (!string.IsNullOrEmpty(ruleElement.SubString))
                    {
                        result = ruleElement.SubString + result;
                    }
                    Logger.Debug(LOGTAG + "GetTranformedString: matched rule: " + ruleElement.Pattern);
                    break;
                }
            }
            return result;
        }

        private int CountDigits(string number)
        {
            int countDigits = 0;
            for (int i = 0; i < number.Length; i++)
            {
                // '*' is counted as a digit so that feature codes have a length the rules can
                // compare against; '+' is counted only in the first position.
                if (Char.IsDigit(number[i]) || number[i] == '*') 
                {
                    countDigits++;
                }
                else if (i == 0 && number[i] == '+')
                {
                    countDigits++;
                }
            }
            return countDigits;
        }

        private bool ReadPatternRules(String filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    XmlDocument xmlConfigDoc;
                    xmlConfigDoc = new XmlDocument();
                    // Setting XmlResolver to null keeps Load from fetching external entities or
                    // DTDs named in the rules file.
                    xmlConfigDoc.XmlResolver = null;
                    xmlConfigDoc.Load(filePath);
                    XmlNodeList configElements = xmlConfigDoc.GetElementsByTagName(DIALING_RULES_PATTERN);
                    foreach (XmlNode parentElement in configElements)
                    {
                        StringStringDictionary ruleElements = new StringStringDictionary();
                        foreach (XmlNode childElement in parentElement)
                        {
                            // Each child element becomes a key. A rule with two children of the
                            // same name makes Add throw, so the whole file is rejected by the
                            // catch below.
                            ruleElements.Add(childElement.Name, childElement.InnerText);
                        }
                        if (ruleElements.ContainsKey(TYPE))
                        {
                            // Type "0" marks outgoing (dialable) rules. Any other type value makes
                            // the rule an incoming rule, and rules with no type element are
                            // skipped.
                            if (ruleElements[TYPE] == DIALABLE_TYPE)
                            {
                                AddToList(outgoingRules, ruleElements);
                            }
                            else
                            {
                                AddToList(incomingRules, ruleElements);
                            }
                        }
                    }
                    Logger.UpdateLogFile(LOGTAG + "ReadPatternRules succeeded using file '" + filePath + "' - " + outgoingRules.Count + " outgoing rules defined; " + incomingRules.Count + " incoming rules defined.");
                    // A file with no usable rules counts as not loaded, so hasPatternMatchRule
                    // stays false and the load is tried again on the next HasPatternMatch call.
                    if ((incomingRules.Count + outgoingRules.Count) > 0)
                    {
                        return true;
                    }
                }
            }
            catch(OutOfMemoryException)
            {
                // OutOfMemoryException is rethrown. Every other failure only logs and leaves
                // pattern rules disabled.
                throw;
            }
            catch(Exception ex)
            {
                Logger.UpdateLogFile(LOGTAG + "ReadPatternRules failed using file '" + filePath + "' - " + ex.Message);
            }
            return false;
        }

        private void AddToList(List<PatternMatchRule> rules, StringStringDictionary ruleElements)
        {
            string pattern = string.Empty;
            Regex regexPattern;
            string subString = string.Empty;
            int minLength = 0;
            int maxLength = 30;
            int deleteLength = 0;
            if (ruleElements.ContainsKey(PATTERN))
            {
                pattern = ruleElements[PATTERN];
            }
            if (string.IsNullOrEmpty(pattern))
            {
                Logger.UpdateLogFile(LOGTAG + "Missing pattern, rule ignored by Addin. Note: rule is not necessarily ignored by OneX");
                return;
            }
            if (ruleElements.ContainsKey(SUBSTRING))
            {
                subString = ruleElements[SUBSTRING];
            }
            if (!string.IsNullOrEmpty(subString))
            {
                // A substring with characters other than digits, ',', '+' or '#' is still
                // accepted; it is only logged.
                Regex checkDigit = new Regex(@"^[0-9,\+\#]+$");
                if (!checkDigit.IsMatch(subString))
                {
                    Logger.UpdateLogFile(LOGTAG + "Warning: Substring contains non-digit characters, '" + subString + "' - this rule MAY cause unexpected behaviour by Addin or OneX");
                }
            }
            //check regular expression
            try
            {
                regexPattern = new Regex(pattern);
            }
            catch (ArgumentException argEx)
            {
                Logger.UpdateLogFile(LOGTAG + "Invalid regular expression pattern '" + pattern + "' - " + argEx.Message + ", rule ignored by Addin. Note: rule is not necessarily ignored by OneX");
                return;
            }
            // A missing minLength keeps 0 and a missing maxLength keeps 30. An invalid or negative
            // value drops the whole rule.
            if (ruleElements.ContainsKey(MINLENGTH) && (!int.TryParse(ruleElements[MINLENGTH].Trim(), out minLength) || minLength < 0))
            {
                Logger.UpdateLogFile(LOGTAG + "Invalid minLength: " + ruleElements[MINLENGTH] + ", rule ignored by Addin. Note: rule is not necessarily ignored by OneX");
                return;
            }
            if (ruleElements.ContainsKey(MAXLENGTH))
            {
                if (!int.TryParse(ruleElements[MAXLENGTH].Trim(), out maxLength) || maxLength < 0)
                {
                    Logger.UpdateLogFile(LOGTAG + "Invalid maxLength: " + ruleElements[MAXLENGTH] + ", rule ignored by Addin. Note: rule is not necessarily ignored by OneX");
                    return;
                }
            }
            if (ruleElements.ContainsKey(DELETELENGTH))
            {
                if (!int.TryParse(ruleElements[DELETELENGTH].Trim(), out deleteLength) || deleteLength < 0)
                {
                    Logger.UpdateLogFile(LOGTAG + "Invalid deleteLength: " + ruleElements[DELETELENGTH] + ", rule ignored by Addin. Note: rule is not necessarily ignored by OneX");
                    return;
                }
                else if (ruleElements.ContainsKey(MAXLENGTH) && deleteLength > maxLength)
                {
                    Logger.UpdateLogFile(LOGTAG + "Invalid deleteLength: " + ruleElements[DELETELENGTH] + " cannot be greater than maxLength: " + ruleElements[MAXLENGTH] + ", rule ignored by Addin. Note: rule is not necessarily ignored by OneX");
                    return;
                }
            } 
            rules.Add(new PatternMatchRule(regexPattern, subString, minLength, maxLength, deleteLength));
        }
    }
}
