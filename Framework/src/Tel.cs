using System.Linq;
using System;
using System.Text;
using System.Collections.Generic;
using Framework;

namespace Framework
{
    /// <summary>
    /// Abstract base class, defining and normalizing different ways to represent standard phone numbers in a standard fashion.
    /// Also handles user defined variables which lets a device better display a user's own number and to dial that number.
    /// </summary>
    /// <remarks>
    /// For example MyNumber represents the user profile's own phone number. <br/>
    /// Similarly MyHomeString represents the string (in the current language) to display a users device base number. <br/>
    /// The base number is all digits and/or # at the start of a phone number.  <br/>
    /// Subclasses may set these variables but care is taken to prevent the initialization loop inherit with such dependencies. <br/>
    /// Calls to other UC Framework components requiring the information are best made at the latest point so that subclasses
    /// can get the information and set the value in their constructors for use in this class. <br/><br/>
    /// To normalize the representation of a telephone number, the number using a set of rules that are parameterized,
    /// i.e. they are different between different networks and countries,
    /// but the general algorithm is consistent.
    /// The algorithm and how the settings are used is as follows:
    /// First remove all extraneous characters except the first plus, the hash marks, the start digits and the extensions.
    /// Extension is defined as any # followed by (any number of) digits,
    /// or ";ext=" followed by the digits of an extension.
    /// Strip any hash marks, ";ext=" and everything after them from the input and save it away.
    /// Any hash marks in the end of the number is kept and will remain.
    /// Let the remainder of the number be the main part of the number.
    /// If the main part of the number first matches one of the the NationalPrefixes,
    /// remove that prefix.
    /// If the number now matches one of the StartDigits, remove that too,
    /// and add a "+" and the value of InternationalPrefix from the rules to front in its place.
    /// If the main part of the number was not changed and conforms to the rules of BuildingInternational or BuildingPrivate,
    /// as applicable, do not normalize it, put it back together with the saved away part and return it.
    /// If the main part of the number was changed, normalize it according to the rules in force and return it.
    /// </remarks>
    public abstract class Tel
        : AddinURI
    {
        #region Constants

        private const string LOGTAG = "Tel: ";
        private const string ANONYMOUSSTRING = "tel:anonymous";
        // For anonymous or unknown calers, replace the string as we don't want that to appear in name lookups
        // The number itself can credibly be "+0000000000"
        // Best way to achivive this is to have a special value for all of this.
        private const string UNKNOWNNUMBERSTRING = "tel:" + PLUS + "00000000000";
        private const string EMPTYTEL = "<Empty Tel>";

        /// <summary> The #phone-context=enterprise to put last in a tel uri. </summary>
        protected const string PHONECONTEXTENT = ";phone-context=enterprise";
        private const string EXTTOADD = " X";

        /// <summary> A semi colon  </summary>
        protected const string SEMICOLON = ";";

        /// <summary> A hash character. </summary>
        protected const char HASH = '#';

        /// <summary> A plus sign. </summary>
        protected const string PLUS = "+";

        private const int DEFAULTEXTLENGTH = 4;

        /// <summary> The default hard coded string for "home" (as in a home number).</summary>
        private const string DefaultHomeString = "myself@home";

        /// <summary> The default hard coded string for "mobile" (as in a mobile number). </summary>
        private const string DefaultMobileString = "myself@mobile";

        /// <summary> The default hard coded string for "other" (as in some other number). </summary>
        private const string DefaultOtherString = "myself@other";
        #endregion //COnstants
        #region Events

        /// <summary>
        /// Called when a diallingRules setting changes so that any previously created numbers can be updated.
        /// </summary>
        /// <param name="args">Basic args, no specific information</param>
        public delegate void DiallingRulesChangedHandler(EventArgs args);

        /// <summary>
        /// Event that is raised when the dialling rules are changed.
        /// </summary>
        public static event DiallingRulesChangedHandler DiallingRulesChanged;

        #endregion Events

        #region Members

        // Objects with values to ensure consistent acccess to shared resources
        private static Object diallingRulesLock = new Object();
        private static Object myNumberLock = new Object();

        /// <summary>
        /// Tel that stands in for anonymous callers; SetTelFromURI turns any "tel:anonymous..."
        /// input into this same number, so the two compare equal.
        /// </summary>
        static private Tel UnknownNumberTel = new TelURI("tel:" + PLUS + "00000000000");
        static private Tel Empty = new TelURI(String.Empty);

        #region Variables with a derived default value
        static private DiallingRules theDiallingRules;
        /// <summary>
        /// Starts at -1 so the first assignment to MyDiallingRules brings it to 0; every instance
        /// compares its own version against this one to decide whether to rebuild.
        /// </summary>
        static private int theDiallingRulesVersion = -1;
        

        /// <summary>
        /// Starts at -2 so it never equals the shared version before a constructor copies it in.
        /// </summary>
        private int thisDiallingRulesVersion = -2; // Version of the rules that the  instance was  built using

        /// <summary>
        /// MyNumber is EMPTY until it is assigned, so readers get an empty Tel rather than null.
        /// </summary>
        static private Tel theNumber = Empty;
        private string val = null;
        #endregion //Variables with a derived default value
        #endregion //Members

        #region Properties
        /// <summary> The Tel used for unknown or anonymous numbers. </summary>
        public static Tel UNKNOWNNUMBERTEL
        {
            get { return UnknownNumberTel; }
        }

        // Empty is used by the PresenceManager class to indicate that
        // a person does not have a specified location.
        /// <summary> The Tel value to indicate that no value exists.</summary>
        public static Tel EMPTY
        {
            get { return Empty; }
        }

        /// <summary/>
        protected string E164
        {
            get; set;
        }

        /// <summary/>
        protected string Hash
        {
            get; set;
        }

        /// <summary/>
        protected string Ext
        {
            get; set;
        }

        /// <summary/>
        protected string ExtHash
        {
            get; set;
        }

        /// <summary/>
        protected string Original
        {
            get; set;
        }

        /// <summary>
        /// The length of the phone number part of the original URI, not including any extension (or Empty Tel or Anonymous)
        /// </summary>
        public int OriginalLength
        {
            get
            {
                if (string.IsNullOrEmpty(Original))
                {
                    return 0;
                }
                // Takes away a fixed four characters. For example "tel:+15551234" is 13 characters
                // long and gives 9.
                return (Original.Length - DEFAULTEXTLENGTH);
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary> Prevents a default instance of the Tel class from being created. </summary>
        protected Tel()
        {
            lock (Tel.diallingRulesLock)
            {
                thisDiallingRulesVersion = theDiallingRulesVersion;
            }
            Original = string.Empty;
            // An empty Tel still has Value ";", because SetVal always writes the separator;
            // IsDefined relies on exactly that.
            SetVal(true);
        }

        /// <summary> Copy constructor. </summary>
        /// <param name="tel"> The Tel to copy. </param>
        protected Tel(Tel tel)
            : base(tel)
        {
            // An empty source takes the current rules version without rebuilding, because there is
            // nothing in Original to rebuild from.
            if (IsNullOrEmpty(tel))
            {
                lock (Tel.diallingRulesLock)
                {
                    thisDiallingRulesVersion = theDiallingRulesVersion;
                }
                Original = string.Empty;
            }
            else
            {
                Original = tel.Original;
                // Rebuild if needed, as that "undoes" clones of existing Tel objects
                RebuildNumberIfNeeded();
            }
            SetVal(true);
        }

        /// <summary>
        /// Identifies what is in a Tel for this class.
        /// There are two parts: the telurl part defined by CPIM RFC 3966,
        /// plus the normalization and extensions that UC Framework clients need to build.
        /// </summary>
        /// <param name="updateValue">If true then update the Value too</param>
        /// <remarks>
        /// This does mean that you can not rely on the Value being a valid value from telephone URI RFC 3966.
        /// </remarks>
        protected void SetVal(bool updateValue)
        {
            // Always update val, then only update Value if asked to
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(E164))
            {
                sb.Append(E164);
            }
            // The semicolon is always written, even when E164 and Ext are both empty. That makes
            // Value ";" for an empty Tel and "+1555;123" for a number with an extension, and the
            // comparisons below split on it.
            sb.Append(SEMICOLON);
            if (!string.IsNullOrEmpty(Ext))
            {
                sb.Append(Ext);
            }
            val = sb.ToString();

            if (updateValue)
            {
                Value = val;
            }
        }

        /// <summary>
        /// Gets the comparison tel list.
        /// </summary>
        /// <value>The comparison tel list.</value>
        public List<Tel> ComparisonTelList
        {
            get
            {
                RebuildNumberIfNeeded();
                List<Tel> telList = new List<Tel>();
                telList.Add(this);

                // The list always holds this Tel first. A full number with an extension also adds
                // its main part alone, and, if the main part is MyNumber, the bare extension as
                // well.
                if (!string.IsNullOrEmpty(E164) || !string.IsNullOrEmpty(Hash))
                {
                    if (!string.IsNullOrEmpty(Ext) || !string.IsNullOrEmpty(ExtHash))
                    {
                        // Original is expected to contain ";ext=" whenever Ext or ExtHash is set.
                        // If there were no semicolon, index would be -1 and Substring would throw.
                        int index = Original.IndexOf(SEMICOLON);
                        telList.Add(new TelURI(Original.Substring(0, index)));
                        if (IsSameE164AsMyNumber)
                        {
                            telList.Add(new TelURI(TEL + Original.Substring(index)));
                        }
                    }
                }
                else
                {
                    // A bare extension is given the full form built from MyNumber's E164, but only
                    // when MyNumber itself carries an extension and the rules accept this
                    // extension as one.
                    if (string.IsNullOrEmpty(E164) && string.IsNullOrEmpty(Hash) && !string.IsNullOrEmpty(Ext))
                    {
                        MyNumber.RebuildNumberIfNeeded();

                        if (!string.IsNullOrEmpty(MyNumber.E164))
                        {
                            if (!string.IsNullOrEmpty(MyNumber.Ext) || !string.IsNullOrEmpty(MyNumber.ExtHash))
                            {
                                if (MightBeExtension(Ext) != null)
                                {
                                    telList.Add(new TelURI(TEL + MyNumber.E164 + EXT + Ext)); //we're on a private network, so build the E164 from the extension
                                }
                            }
                        }
                    }
                }

                return telList;
            }
        }

        #endregion //Constructors
        #region Methods
        /// <summary>
        /// Does a copy of the Tel object using the class that it is declared to be.
        /// </summary>
        /// <param name="tel">The Tel to copy</param>
        /// <returns>The copy, of the same actual class as the input</returns>
        /// <exception cref="System.ArgumentException">The input, tel, is not a known Tel class.</exception>
        public static Tel Clone(Tel tel)
        {
            // TelURI is checked before TelString; any other subclass makes this throw instead of
            // returning a copy of the base type.
            if (tel is TelURI)
            {
                return new TelURI((TelURI)tel);
            }

            if (tel is TelString)
            {
                return new TelString((TelString)tel);
            }

            throw new System.ArgumentException("tel is not a known Tel derived class");
        }
        #endregion //Methods
        #region Properties
        /// <summary>
        /// Gets or sets the dialling rules.
        /// </summary>
        /// <Remarks>
        /// If the rules are not defined you will not get useful dialable tel URIs,
        /// but the Original
        /// Try to <T>create rules first</T>.
        /// Setting this value also updates the MyNumber value to double check nothing is wrong.
        /// </Remarks>
        /// <value>The dialling rules.</value>
        public static DiallingRules MyDiallingRules
        {
            get
            {
                DiallingRules rules;
                lock (Tel.diallingRulesLock)
                {
                    rules = theDiallingRules;
                }

                return rules;
            }

            set
            {
                Tel theNumber;
                lock (Tel.diallingRulesLock)
                {
                    theDiallingRules = value;
                    // Bumping the version makes every existing Tel reparse from Original the next
                    // time it is read. The wrap back to 0 keeps the counter from overflowing.
                    theDiallingRulesVersion++;
                    if (theDiallingRulesVersion >= System.Int32.MaxValue)
                    {
                        theDiallingRulesVersion = 0;
                    }
                    theNumber = MyNumber;
                    // MyNumber is replaced with a clone because the copy constructor rebuilds it
                    // against the new rules before listeners are told about the change.
                    MyNumber = Clone(theNumber);
                    if (Tel.DiallingRulesChanged != null)
                    {
                        // The event is raised while diallingRulesLock is still held. A handler
                        // that waits on another thread which needs this lock would deadlock.
                        Tel.DiallingRulesChanged(new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of my "main" line/phone number.
        /// </summary>
        /// <remarks>
        /// Beware of calling an external component, i.e. UC Framework, from a derived class
        /// that uses fields from the derived class as there is the potential for an
        /// initialization loop to occur
        /// (the derived class can not be constructed since it uses UC Framework and UC Framework
        /// can not be constructed since it uses the derived class, and so forth...).
        /// </remarks>
        /// <value>My number.</value>
        public static Tel MyNumber
        {
            get
            {
                Tel number;
                lock (Tel.myNumberLock)
                {
                    number = theNumber;
                }

                return number;
            }

            set
            {
                lock (Tel.myNumberLock)
                {
                    theNumber = value;
                }
            }
        }

        /// <summary>
        /// Gets the MyNumber extension (the last digits defined in DiallingRules).
        /// </summary>
        /// <value>My number extension.</value>
        public static string MyNumberExtension
        {
            get
            {
                string extinsion = MyNumber.DiallableNumber;
                int defaultExt = DEFAULTEXTLENGTH;
                DiallingRules rules = Tel.MyDiallingRules;

                if (rules != null)
                {
                    if (rules.ExtensionLengthList.Count > 0)
                    {
                        // Only the first entry in ExtensionLengthList is used; a value below 1
                        // falls back to four.
                        defaultExt = rules.ExtensionLengthList.First<int>();
                    }
                }
                if (defaultExt < 1)
                {
                    defaultExt = DEFAULTEXTLENGTH;
                }
                if (extinsion.Length > defaultExt)
                {
                    // Keeps the last N characters. For example "+15551234" with a length of 4
                    // gives "1234".
                    extinsion = extinsion.Substring(extinsion.Length - defaultExt, defaultExt);
                }
                // The plus is only removed when the whole diallable number is no longer than the
                // extension length, since a longer number has already been cut to its tail.
                if (extinsion.StartsWith(PLUS))
                {
                    extinsion = extinsion.Substring(1);
                }
                return extinsion;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is same e164 as my number].
        /// </summary>
        /// <value><c>true</c> if [is same e164 as my number]; otherwise, <c>false</c>.</value>
        private bool IsSameE164AsMyNumber
        {
            get
            {
                RebuildNumberIfNeeded();
                if (E164 != null)
                {
                    MyNumber.RebuildNumberIfNeeded();
                    if (E164.Equals(MyNumber.E164))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool IntelligentEquals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Tel anotherTel = obj as Tel;
            if (anotherTel == null)
            {
                return false;
            }

            bool ret = Value.Equals(anotherTel.Value);
            // Values that differ still count as equal when either one is MyNumber's own E164 and
            // both have the same non-empty part from the ";" onward. For example "+1555;123"
            // matches ";123".
            if (!ret && ((!Value.StartsWith(SEMICOLON) && IsSameE164AsMyNumber) || (!anotherTel.Value.StartsWith(SEMICOLON) && anotherTel.IsSameE164AsMyNumber)))
            {
                // The "!= ;" check stops two numbers that both lack an extension from matching on
                // the bare separator alone.
                ret = Value.Substring(Value.IndexOf(SEMICOLON)).Equals(anotherTel.Value.Substring(anotherTel.Value.IndexOf(SEMICOLON))) && !Value.Substring(Value.IndexOf(SEMICOLON)).Equals(SEMICOLON);
            }
            return ret;
        }


        public override bool IntelligentEquals(AddinURI other)
        {
            if (other == null || other.IsTel != true)
            {
                return false;
            }

            Tel anotherTel = (Tel)other;  // Saves having to call all the sub-module tests in the constructor
            bool ret = Value.Equals(anotherTel.Value);

            if (!ret && ((!Value.StartsWith(SEMICOLON) && IsSameE164AsMyNumber) || (!anotherTel.Value.StartsWith(SEMICOLON) && anotherTel.IsSameE164AsMyNumber)))
            {
                ret = Value.Substring(Value.IndexOf(SEMICOLON)).Equals(anotherTel.Value.Substring(anotherTel.Value.IndexOf(SEMICOLON))) && !Value.Substring(Value.IndexOf(SEMICOLON)).Equals(SEMICOLON);
            }
            return ret;
        }

        /// <summary>
        /// Gets the diallable number.
        /// </summary>
        /// <value>The diallable number.</value>
        public string DiallableNumber
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // For the user's own line the extension alone is what gets dialled, not the full
                // E164.
                if (IsSameE164AsMyNumber && (!string.IsNullOrEmpty(Ext) || !string.IsNullOrEmpty(ExtHash)))
                {
                    if (!string.IsNullOrEmpty(Ext))
                    {
                        sb.Append(Ext);
                    }
                    if (!string.IsNullOrEmpty(ExtHash))
                    {
                        sb.Append(ExtHash);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(E164) || !string.IsNullOrEmpty(Hash))
                    {
                        if (!string.IsNullOrEmpty(E164))
                        {
                            sb.Append(E164);
                        }
                        if (!string.IsNullOrEmpty(Hash))
                        {
                            sb.Append(Hash);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Ext))
                        {
                            sb.Append(Ext);
                        }
                        if (!string.IsNullOrEmpty(ExtHash))
                        {
                            sb.Append(ExtHash);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets a number Dialable and suitable for a tel call message forward/redirect.
        /// </summary>
        /// <value>The forward number.</value>
        public string ForwardNumber
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Unlike DiallableNumber, the hash parts are left out here, and each part goes
                // through the dialling rules' dialable form.
                if (IsSameE164AsMyNumber && (!string.IsNullOrEmpty(Ext) || !string.IsNullOrEmpty(ExtHash)))
                {
                    if (!string.IsNullOrEmpty(Ext))
                    {
                        sb.Append(Diallable(Ext));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(E164) || !string.IsNullOrEmpty(Hash))
                    {
                        if (!string.IsNullOrEmpty(E164))
                        {
                            sb.Append(Diallable(E164));
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Ext))
                        {
                            sb.Append(Diallable(Ext));
                        }
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets a number suitable for DVC Dial and Office App
        /// </summary>
        /// <value>The DVC dial friendly number.</value>
        public string IPODialableNumber
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (IsSameE164AsMyNumber && (!string.IsNullOrEmpty(Ext) || !string.IsNullOrEmpty(ExtHash)))
                {
                    if (!string.IsNullOrEmpty(Ext))
                    {
                        sb.Append(Diallable(Ext));
                    }
                    if (!string.IsNullOrEmpty(ExtHash))
                    {
                        sb.Append(ExtHash);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(E164) || !string.IsNullOrEmpty(Hash))
                    {
                        if (!string.IsNullOrEmpty(E164))
                        {
                            sb.Append(Diallable(E164));
                        }
                        if (!string.IsNullOrEmpty(Hash))
                        {
                            sb.Append(Hash);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Ext))
                        {
                            sb.Append(Diallable(Ext));
                        }
                        if (!string.IsNullOrEmpty(ExtHash))
                        {
                            sb.Append(ExtHash);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        #endregion //Properties
        #region Methods
        /// <summary>
        /// Normalizes this tel object after dialling rules have changed since the last time it was built
        /// </summary>
        protected void RebuildNumberIfNeeded()
        {
            int ourDiallingRulesVersion = -1;
            lock (Tel.diallingRulesLock)
            {
                ourDiallingRulesVersion = Tel.theDiallingRulesVersion;
            }
            // Only reparses when the shared rules version has moved on. With no rules ever set,
            // both versions stay at -1 and nothing is rebuilt.
            if (ourDiallingRulesVersion != this.thisDiallingRulesVersion)
            {
                if (!string.IsNullOrEmpty(Original))
                {
                    // Passes false so Original is not overwritten while it is being reparsed.
                    SetTelFromURI(Original, false);
                    SetVal(true);
                }
                this.thisDiallingRulesVersion = ourDiallingRulesVersion;
            }
        }

        /// <summary>
        /// Does the work to set the values of a Tel.
        /// </summary>
        /// <param name="number">A number, typically the value part of a tel URI</param>
        /// <param name="updateOriginal">If true then to update the original value from the number</param>
        protected void SetTelFromURI(string number, bool updateOriginal)
        {

            StringBuilder newOriginal = new StringBuilder();

            // Initialise extension and e.164 number
            E164 = null;
            Hash = null;
            Ext = null;
            ExtHash = null;

            if (!string.IsNullOrEmpty(number))
            {
                number = number.Trim();

                // Replace anonymus strings
                if (number.StartsWith(ANONYMOUSSTRING))
                {
                    // Anonymous input becomes the fixed unknown number, so every anonymous caller
                    // compares equal and name lookups get a consistent value.
                    number = UNKNOWNNUMBERSTRING;
                }

                // Check for extensions - first character will be ';', remove any extended numbers from the number and store in ext
                // Int relatively easy to downgrade to a string, but slightly harder to upgrade
                // So check for lastIndex == -1 before downgrading
                int lastIndex = number.IndexOf(SEMICOLON);

                if (lastIndex >= 0)
                {
                    string extTelParam = null;
                    string extensionParams = number.Substring(lastIndex);

                    // Length above 5 requires at least one character after the 5-character ";ext="
                    // prefix. A bare ";ext=" is ignored, and so is any parameter other than ext or
                    // phone-context.
                    if ((extensionParams.Length > 5) && extensionParams.StartsWith(EXT))
                    {

                        // Get the extension string and do all the clean-up here
                        // Cleanup allows +-* and #
                        string ext = CleanExt(extensionParams.Substring(5));

                        // Rebuild the new extension
                        newOriginal.Append(EXT);
                        if (!string.IsNullOrEmpty(ext))
                        {
                            newOriginal.Append(ext);
                        }

                        // Check for # - store the # in meta so it can be removed later
                        int lastIndexOfHash = ext.IndexOf(HASH);
                        // Everything from the first '#' onward is kept as the hash part. For
                        // example "123#9" gives the extension "123" and the hash "#9".
                        if (lastIndexOfHash >= 0)
                        {
                            extTelParam = ext.Substring(lastIndexOfHash);
                        }

                        if (lastIndexOfHash == -1)
                        {
                            // number does not contain #, set index to full string
                            lastIndexOfHash = ext.Length;
                        }
                        // At this point, lastIndexOfHash is the position where everything before it is the extension, everything after is the meta tag

                        if (lastIndexOfHash > 0)
                        {
                            // We have an extension to check
                            string extTel = Normalize(ext.Substring(0, lastIndexOfHash));

                            // If the extension normalizes to a number starting with '+', it is
                            // stored as the main number instead. The main part below then skips
                            // E164 because E164 is already set.
                            if (extTel.StartsWith(PLUS))
                            {
                                // Extension is an E164 number
                                E164 = extTel;
                                Hash = extTelParam;
                            }
                            else
                            {
                                Ext = extTel;
                                ExtHash = extTelParam;
                            }
                        }
                    }
                    else if ((extensionParams.Length > 15) && extensionParams.StartsWith(PHONECONTEXT))
                    {
                        // Only the enterprise context is kept in Original. Any other phone-context
                        // value is dropped.
                        newOriginal.Append(PHONECONTEXTENT);
                    }
                }

                if (lastIndex == -1)
                {
                    // number does not contain ';', set index to full string
                    lastIndex = number.Length;
                }

                // An input that starts with ';' has an empty main part, which leaves only the
                // extension.
                if (lastIndex > 0)
                {
                    // Store + for normalization as we need it to normalize
                    string numTelParam = null;
                    string cleanNum = CleanNum(number.Substring(0, lastIndex));

                    if (!string.IsNullOrEmpty(cleanNum))
                    {
                        // Inserted in front, because the extension part has already been appended
                        // to newOriginal.
                        newOriginal.Insert(0, cleanNum);
                    }

                    int lastIndexOfHash = cleanNum.IndexOf(HASH);
                    if (lastIndexOfHash >= 0)
                    {
                        numTelParam = cleanNum.Substring(lastIndexOfHash);
                    }

                    if (lastIndexOfHash == -1)
                    {
                        // number does not contain #, set index to full string
                        lastIndexOfHash = cleanNum.Length;
                    }
                    // At this point, lastIndexOfHash is the position where everything before it is the number, everything after is the meta tag

                    if (lastIndexOfHash > 0)
                    {
                        // We have a number to check
                        string tel = Normalize(cleanNum.Substring(0, lastIndexOfHash));

                        if (tel.StartsWith(PLUS))
                        {
                            // number is an E164 number
                            // Hash only gets set if the number is E164
                            if (string.IsNullOrEmpty(this.E164))
                            {
                                this.E164 = tel;
                                this.Hash = numTelParam;
                            }
                        }
                        else
                        {
                            // create extension number
                            if (string.IsNullOrEmpty(this.Ext))
                            {
                                this.Ext = tel;
                                this.ExtHash = numTelParam;
                            }                            
                        }
                    }
                }
            }

            // Always update val, then only update Value if asked to
            SetVal(updateOriginal);

            // Original is rebuilt only when asked. An input with no usable parts sets Original to
            // "" rather than "tel:".
            if (updateOriginal)
            {
                if (newOriginal.Length > 0)
                {
                    newOriginal.Insert(0, TEL);
                }
                Original = newOriginal.ToString();
            }
        }

        /// <summary>
        /// The number represented in a usable format, for example:
        /// 123# X456#
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            // Rebuild if diallable rules have been changed
            this.RebuildNumberIfNeeded();

            // Write the string out
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(E164) || !string.IsNullOrEmpty(Hash) || !string.IsNullOrEmpty(Ext) || !string.IsNullOrEmpty(ExtHash))
            {
                if (string.IsNullOrEmpty(Ext) && string.IsNullOrEmpty(ExtHash))
                {
                    if (!string.IsNullOrEmpty(E164))
                    {
                        sb.Append(E164);
                    }
                    if (!string.IsNullOrEmpty(Hash))
                    {
                        sb.Append(Hash);
                    }
                }
                else if (string.IsNullOrEmpty(E164) && string.IsNullOrEmpty(Hash))
                {
                    if (!string.IsNullOrEmpty(Ext))
                    {
                        sb.Append(Ext);
                    }
                    if (!string.IsNullOrEmpty(ExtHash))
                    {
                        sb.Append(ExtHash);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(E164))
                    {
                        sb.Append(E164);
                    }
                    if (!string.IsNullOrEmpty(Hash))
                    {
                        sb.Append(Hash);
                    }
                    // Display form: for example E164 "+1555", Ext "123" and ExtHash "#" give
                    // "+1555 X123#".
                    sb.Append(EXTTOADD);
                    if (!string.IsNullOrEmpty(Ext))
                    {
                        sb.Append(Ext);
                    }
                    if (!string.IsNullOrEmpty(ExtHash))
                    {
                        sb.Append(ExtHash);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the name to show for this number; unknown or empty numbers get the "unknown@number" text.
        /// </summary>
        public override string FriendlyName
        {
            get
            {
                if (!IsDefined || Equals(UNKNOWNNUMBERTEL))
                {
                    if (Bootstrapper != null && Bootstrapper.LanguageManager != null)
                    {
                        return Bootstrapper.LanguageManager.GetDisplayText("String_Unknown").ToLower() + "@" + Bootstrapper.LanguageManager.GetDisplayText("String_Number").ToLower();
                    }
                    return DefaultUnknownString;
                }
                return DiallableNumber;
            }
        }

        /// <summary>
        /// Gets the tel URI built from the normalized number and extension.
        /// </summary>
        public override string Uri
        {
            get
            {
                RebuildNumberIfNeeded();
                StringBuilder sb = new StringBuilder();
                sb.Append(TEL);

                if (!string.IsNullOrEmpty(E164) || !string.IsNullOrEmpty(Hash) || !string.IsNullOrEmpty(Ext) || !string.IsNullOrEmpty(ExtHash))
                {
                    if (string.IsNullOrEmpty(Ext) && string.IsNullOrEmpty(ExtHash))
                    {
                        if (!string.IsNullOrEmpty(E164))
                        {
                            sb.Append(E164);
                        }
                        if (!string.IsNullOrEmpty(Hash))
                        {
                            sb.Append(Hash);
                        }
                    }
                    else if (string.IsNullOrEmpty(E164) && string.IsNullOrEmpty(Hash))
                    {
                        // A bare extension lives in the enterprise context
                        if (!string.IsNullOrEmpty(Ext))
                        {
                            sb.Append(Ext);
                        }
                        if (!string.IsNullOrEmpty(ExtHash))
                        {
                            sb.Append(ExtHash);
                        }
                        // Only a bare extension gets ";phone-context=enterprise"; full numbers
                        // take ";ext=" instead.
                        sb.Append(PHONECONTEXTENT);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(E164))
                        {
                            sb.Append(E164);
                        }
                        if (!string.IsNullOrEmpty(Hash))
                        {
                            sb.Append(Hash);
                        }
                        sb.Append(EXT);
                        if (!string.IsNullOrEmpty(Ext))
                        {
                            sb.Append(Ext);
                        }
                        if (!string.IsNullOrEmpty(ExtHash))
                        {
                            sb.Append(ExtHash);
                        }
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the cleaned up original URI this number was built from.
        /// </summary>
        public string OriginalUri
        {
            get { return Original; }
        }

        /// <summary>
        /// Checks the formats as would the static MightBeExtension function, but with the extra
        /// assumptions about what the extension is,
        /// e.g. that it does not start with +, presuming a telephone number
        /// that is an extension (for example if derived from telephone number
        /// that starts with something other than the international prefix).
        /// </summary>
        private string ExtGuess
        {
            get
            {
                RebuildNumberIfNeeded();
                string ret = null;
                if (!string.IsNullOrEmpty(Ext))
                {
                    ret = MightBeExtension(Ext);
                    // Returns null when the rules give back Ext unchanged, so the only result is
                    // one that differs from the Ext already stored.
                    if (!string.IsNullOrEmpty(ret) && ret.Equals(Ext))
                    {
                        ret = null;
                    }
                }
                else if (!string.IsNullOrEmpty(E164))
                {
                    ret = MightBeExtension(E164);
                }
                return ret;
            }
        }

        /// <summary>
        /// Checks the formats as would the static MightBeExtensionUri function, but with the extra
        /// assumptions about what the extension is,
        /// e.g. that it does not start with +,
        /// converting any diallable to a tel uri.
        /// </summary>
        public string ExtGuessUri
        {
            get
            {
                string ret = null;
                string possible = this.ExtGuess;
                if (!string.IsNullOrEmpty(possible))
                {
                    ret = TEL + possible + PHONECONTEXTENT;
                }
                return ret;
            }
        }

    #endregion //Methods
    #region Properties

        /// <summary>
        /// Gets the a debugging friendly version, e.g. tel:123# (originally: tel:123#)
        /// </summary>
        /// <value>The debug.</value>
        public override string Debug
        {
            get
            {
                if (IsDefined)
                {
                    return Uri + " (originally: " + Original + ")";
                }
                return EMPTYTEL;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a Tel.
        /// </summary>
        /// <returns><para>True</para><para>False</para></returns>
        public override bool IsTel
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is defined.
        /// </summary>
        /// <returns>True if defined, otherwise false.</returns>
        public override bool IsDefined
        {
            get
            {
                // SetVal always writes ";", so a Value of only ";" means both E164 and Ext are
                // empty.
                return !Value.Equals(SEMICOLON); // an empty Tel
            }
        }

        /// <summary>
        /// Gets a value indicating whether the length of this number
        /// is less than the minimum extension length defined in the dialling rules.
        /// </summary>
        public bool LengthLessThanExtentionLength
        {
            get
            {
                bool ret = false;
                DiallingRules rules = Tel.MyDiallingRules;

                if (rules != null)
                {
                    ret = rules.LengthLessThanExtentionLength(DiallableNumber.Length);
                }
                return ret;
            }
        }

        /// <summary>
        /// Removes characters that are not digit, "+", "#" or "*" from an E.164 number
        /// </summary>
        /// <param name="number">The number to clean</param>
        /// <returns>The number without any unexpected characters</returns>
        protected string CleanNum(string number)
        {
            bool foundPlus = false;
            bool foundNumber = false;
            StringBuilder ret = new StringBuilder();

            foreach (char ch in number)
            {
                // Only a '+' seen before any digit, '*' or '#' is kept. Every later '+' and all
                // other characters are dropped.
                if (ch == '+' && !foundPlus && !foundNumber)
                {
                    foundPlus = true;
                    ret.Append(ch);
                }
                else if (char.IsDigit(ch) || ch == '*' || ch == '#')
                {
                    foundNumber = true;
                    ret.Append(ch);
                }
            }
            // Input with no digit, '*' or '#' gives "", so a lone "+" is dropped too.
            if (!foundNumber)
            {
                ret = new StringBuilder();
            }
            return ret.ToString();
        }
        
#endregion

        /// <summary>
        /// Removes characters that are not digit, "*" or "#" from an E.164 extension
        /// </summary>
        /// <param name="number">The number to clean</param>
        /// <returns>The number without any unexpected characters</returns>
        protected string CleanExt(string number)
        {
            // Remove non-digit characters
            StringBuilder ret = new StringBuilder();
            foreach (char ch in number)
            {
                if (char.IsDigit(ch) || ch == '*' || ch == '#')
                {
                    ret.Append(ch);
                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// Applies normalization rules if they exist (are not null) to the number specified
        /// </summary>
        /// <param name="number">The number to normalize</param>
        /// <returns>The normalized number</returns>
        protected string Normalize(string number)
        {
            DiallingRules diallingRules = Tel.MyDiallingRules;
            if (diallingRules != null && !string.IsNullOrEmpty(number))
            {
                // Normalization is skipped when no rules are set, and the cleaned input is
                // returned as it is.
                return diallingRules.NormalizeUri(number, true);
            }
            return number;
        }

        private string Diallable(string number)
        {
            DiallingRules diallingRules = Tel.MyDiallingRules;
            if (diallingRules != null && !string.IsNullOrEmpty(number))
            {
                return diallingRules.NormalizeToDialable(number);
            }
            return number;
        }

        /// <summary>
        /// Checks the number for formats that look like an extension, i.e.
        /// (1) Has no + or #
        /// (2) Has no digit + the minimum local number length (defined in diallingrules, next minimumDetectExtractionLength for details)
        /// (3) Less than or equal to defaultExtentionLength
        /// </summary>
        /// <param name="ext">The phone number to evaluate</param>
        /// <remarks>
        /// To handle corporate dialling plans, digit dial codes of local area codes (differnt between nations)
        /// or internationalizing the extension is not attemped.
        /// </remarks>
        private string MightBeExtension(string ext)
        {
            string ret = null;
            DiallingRules diallingRules = Tel.MyDiallingRules;
            if (diallingRules != null && !string.IsNullOrEmpty(ext))
            {
                // With no rules set or empty input this returns null, so the number is never
                // treated as an extension.
                return diallingRules.MightBeExtention(ext);
            }
            return ret;
        }

        /// <summary>
        /// Gets the home string. The string "myself@home", geLocale'ed (could be e.g. "jag@hem") in the user current language.
        /// </summary>
        /// <returns>The locale'ed string</returns>
        public static string HomeString
        {
            get
            {
                if (Bootstrapper != null && Bootstrapper.LanguageManager != null)
                {
                    return Bootstrapper.LanguageManager.GetDisplayText("String_Myself") + "@" + Bootstrapper.LanguageManager.GetDisplayText("String_Home");
                }
                return DefaultHomeString;
            }
        }

        /// <summary>
        /// Gets the mobile string. The string "myself@mobile", geLocale'ed (could be e.g. "jag@mobile") in the user current language.
        /// </summary>
        /// <returns>The locale'ed string</returns>
        public static string MobileString
        {
            get
            {
                if (Bootstrapper != null && Bootstrapper.LanguageManager != null)
                {
                    return Bootstrapper.LanguageManager.GetDisplayText("String_Myself") + "@" + Bootstrapper.LanguageManager.GetDisplayText("String_Mobile");
                }
                return DefaultMobileString;
            }
        }

        /// <summary>
        /// Gets the other string. The string "myself@other", geLocale'ed (could be e.g. "jag@other") in the user current language.
        /// </summary>
        /// <returns>The locale'ed string</returns>
        public static string OtherString
        {
            get
            {
                if (Bootstrapper != null && Bootstrapper.LanguageManager != null)
                {
                    return Bootstrapper.LanguageManager.GetDisplayText("String_Myself") + "@" + Bootstrapper.LanguageManager.GetDisplayText("String_Other");
                }
                return DefaultOtherString;
            }
        }

        /// <summary>
        /// Removes the next hash for a sequence of digits, '#'s, '*'s and optionally '+' at the start of the input string.
        /// </summary>
        /// <param name="number">The input string that usually is an E.164 number with next hash</param>
        /// <returns>The input string with next hash removed</returns>
        public static string RemoveHash(string number)
        {
            if (!string.IsNullOrEmpty(number))
            {
                int hashIndex = number.IndexOf(HASH);
                if (hashIndex >= 0)
                {
                    // The match ignores case. The text from the hash up to the phone-context
                    // parameter is removed and the parameter itself kept; with no parameter,
                    // everything from the hash on is cut.
                    int phoneContextIndex = number.IndexOf(PHONECONTEXT, StringComparison.OrdinalIgnoreCase);
                    if (phoneContextIndex >= 0)
                    {
                        number = number.Remove(hashIndex, phoneContextIndex - hashIndex);
                    }
                    else
                    {
                        number = number.Substring(0, hashIndex);
                    }
                }
            }
            return number;
        }
    }

}
