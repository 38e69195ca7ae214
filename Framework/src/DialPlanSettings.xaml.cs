/*
 * Backs a settings page where the user edits the dialling rules of the preferred provider. Edits
 * are held in a pending DiallingRules object. Each bound property returns the pending value when
 * one is set, and otherwise reads through to the provider's current rules, so a null field in the
 * pending object means "unchanged". Fields are checked one at a time through the IDataErrorInfo
 * indexer, and all together by ValidateChanges before SaveChanges hands this control to the
 * provider. SaveChanges then clears the pending edits through UndoChanges, and
 * AllowOrDisallowDiallingRulesUpdate blocks sending while a conversation is active or in a call.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace Framework
{
    /// <summary>
    /// Interaction logic for DialPlanSettings.xaml
    /// </summary>
    public partial class DialPlanSettings : UserControl, IDataErrorInfo, ISetting, INotifyPropertyChanged
    {
        private const string LOGTAG = "DialPlanSettings: ";

        /// <summary>
        /// These names double as PropertyChanged names and as the column names passed to the
        /// IDataErrorInfo indexer, so each must match its property's name exactly for binding and
        /// validation to line up.
        /// </summary>
        private const string OutsideLinePrefixId  = "OutsideLinePrefix";
        private const string CountryCodeId        = "CountryCode";
        private const string AreaCodeId           = "AreaCode";
        private const string ExchangeCodeId       = "ExchangeCode";
        private const string LongDistancePrefixId = "LongDistancePrefix";
        private const string InternationalPrefixId= "InternationalPrefix";
        private const string ExtensionLengthsId   = "ExtensionLengths";
        private const string NationalLengthsId    = "NationalLengths";
        private const string IncludeAreaCodeId    = "IncludeAreaCode";

        private string settingName;
        /// <summary>
        /// Holds only the user's pending edits; a null field means the property getter falls back
        /// to the preferred provider's rules. UndoChanges replaces it with a new instance.
        /// </summary>
        private DiallingRules updatedRules;
        private ILanguageManager myLanguageManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IConversationManager myConversationManager;


        /// <summary>
        /// For example "0", "011" and "" pass, while "1a", "-1" and "1 2" fail.
        /// </summary>
        private Regex numericPattern = new Regex(@"^\d*$"); //only empty string or positive integers
        /// <summary>
        /// Traced: "3,4", "34" and "" pass, but "3," and "3,,4" fail, because every comma must be
        /// followed by at least one digit.
        /// </summary>
        private Regex numericListPattern = new Regex(@"^((\d+,)*\d)*$"); //only can be: (123,234,33) or 123 or ""

        //in special cases outside line prefix may contain *
        private Regex numericForOutsideLine = new Regex(@"^[\d\*]*$");

        /// <summary>
        /// Backing fields for the two list properties, written alongside the matching fields in
        /// updatedRules; the list getters test these rather than updatedRules.
        /// </summary>
        private string extensionLengths;
        private string nationalLengths;

        // Whether the dialling rules may be changed; false while a call is in progress.
        private bool changeDiallingRulesAllowed = true;


        public event PropertyChangedEventHandler PropertyChanged;

        public DialPlanSettings(
            ILanguageManager languageManager,
            PreferredDeviceManager preferredDeviceManager,
            IConversationManager conversationManager)
        {
            myLanguageManager = languageManager;
            myPreferredDeviceManager = preferredDeviceManager;
            myConversationManager = conversationManager;

            settingName = myLanguageManager.GetDisplayText("String_DialPlanSetting");
            updatedRules = new DiallingRules(null);
          
            InitializeComponent();

            // Once the control is loaded, each text box's current text is pushed back through its
            // binding into the matching property setter. That setter stores the text in
            // updatedRules and raises PropertyChanged for the field. IncludeAreaCode is not pushed
            // here.
            this.Loaded += new RoutedEventHandler((object sender, RoutedEventArgs e) =>
                {
                    //Update sources
                    this.OutsideLinePrefixText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.CountryCodeText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.AreaCodeText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.ExchangeCodeText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.LongDistancePrefixText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.InternationalPrefixText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.ExtensionLengthsText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    this.NationalLengthsText.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                });
        }

        public DiallingRules Rules
        {
            get
            {
                return updatedRules;
            }
        }

        public string SettingName
        {
            get
            {
                return settingName;
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bound controls can follow it;
        /// AllowOrDisallowDiallingRulesUpdate sets it and SaveChanges reads it.
        /// </summary>
        public bool ChangeDiallingRulesAllowed
        {
            get
            {
                return changeDiallingRulesAllowed;
            }
            set
            {
                changeDiallingRulesAllowed = value;
                OnPropertyChanged("ChangeDiallingRulesAllowed");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public void UndoChanges()
        {
            // Discards every pending edit, so from here on each getter reads the provider's rules
            // again.
            updatedRules = new DiallingRules(null);

            // Assigning through the properties rather than the fields raises PropertyChanged for
            // each one, so bound text boxes refresh to the provider values.
            OutsideLinePrefix = null;
            CountryCode = null;
            AreaCode = null;
            ExchangeCode = null;
            LongDistancePrefix = null;
            InternationalPrefix = null;

            ExtensionLengths = null;
            extensionLengths = null;
            NationalLengths = null;
            nationalLengths = null;

            // Reads the value derived from the provider's rules and writes it back. True copies
            // the effective area code into LocalCallPrefix, and false sets it to an empty string;
            // either way PropertyChanged is raised for IncludeAreaCode.
            IncludeAreaCode = IncludeAreaCode;
        }

        /// <summary>
        /// Validates changes of dialling rules.
        /// </summary>
        /// <param name="window">Window with settings</param>
        /// <returns>True if diallinig rules a valid</returns>
        public bool ValidateChanges(SettingsWindow window)
        {
            // Applies the same patterns as the per-field indexer to the effective values, pending
            // or provider. ExtensionLengths is the only field that may not be empty; null or empty
            // values pass in the others. Example: ExtensionLengths "4,5" with CountryCode "" is
            // valid, but ExtensionLengths "" is not.
            bool isDiallingRuleValid = IsNumericForOutsideLine(this.OutsideLinePrefix) &&
                IsNumeric(CountryCode) && IsNumeric(AreaCode) && IsNumeric(ExchangeCode)
                && IsNumeric(LongDistancePrefix) && IsNumeric(InternationalPrefix)
                && !string.IsNullOrEmpty(ExtensionLengths)
                && IsNumericList(ExtensionLengths) && IsNumericList(NationalLengths);

            if (!isDiallingRuleValid)
            {
                // The argument is a resource key, not display text.
                window.ShowErrorMsgDialog("String_SettingsInvalid");
                return false;
            }
   
            return true;
        }

        /// <summary>
        /// Passes the changed dialling rules to the preferred provider and resets
        /// the dialling rules.
        /// </summary>
        /// <returns>True on success</returns>
        public bool SaveChanges()
        {
            bool isSuccessful = true;

            // Nothing is sent when there are no pending edits or while a call blocks changes. The
            // result stays true in both cases, and the pending edits are still dropped below.
            if (!updatedRules.IsEmpty)
            {
                if (ChangeDiallingRulesAllowed)
                {
                    // The provider is passed this control, whose Rules and ToDictionary expose the
                    // pending edits.
                    isSuccessful = this.myPreferredDeviceManager.GetPreferredProvider().SetDialPlanSettings(this);
                }
            }

            // Runs whether or not the provider call succeeded, so a failed save also loses the
            // edits.
            UndoChanges();

            return isSuccessful;
        }

        private bool IsNumeric(string text)
        {
            // A null value is accepted, so a field that has no value anywhere is not an error.
            return (text == null ||
                text != null && numericPattern.Match(text).Success);
        }

        private bool IsNumericList(string text)
        {
            return (text == null ||
                text != null && numericListPattern.Match(text).Success);
        }

        //in special cases outside line prefix may contain *
        private bool IsNumericForOutsideLine(string text)
        {
            return (text == null ||
                text != null && numericForOutsideLine.Match(text).Success);
        }

        /// <summary>
        /// Localized message texts are looked up on every read, so they follow the current
        /// language.
        /// </summary>
        private string MsgMustBeNumber
        {
            get { return myLanguageManager.GetDisplayText("String_MustBeNumber"); }
        }
        private string MsgMustBeNumberList
        {
            get { return myLanguageManager.GetDisplayText ("String_MustBeNumberList"); }
        }

        /// <summary>
        /// Null means there is no object-level error; all validation is per field in the indexer
        /// below.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// WPF calls this with a property name; a non-null return marks that field invalid and
        /// supplies its message. Each check uses the effective value, so a provider value that
        /// breaks a pattern is flagged too. Names not listed here return null.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // OutsideLinePrefix has data type 'string' but it has to be a number
                if (columnName == OutsideLinePrefixId
                    && !IsNumericForOutsideLine(OutsideLinePrefix))
                {
                    return MsgMustBeNumber;
                }

                // CountryCode has data type 'string' but it has to be a number
                if (columnName == CountryCodeId && !IsNumeric(CountryCode))
                {
                    return MsgMustBeNumber;
                }

                // AreaCode has data type 'string' but it has to be a number
                if (columnName == AreaCodeId && !IsNumeric(AreaCode))
                {
                    return MsgMustBeNumber;
                }

                // ExchangeCode has data type 'string' but it has to be a number
                if (columnName == ExchangeCodeId && !IsNumeric(ExchangeCode))
                {
                    return MsgMustBeNumber;
                }

                // LongDistancePrefix has data type 'string' but it has to be a number
                if (columnName == LongDistancePrefixId && !IsNumeric(LongDistancePrefix))
                {
                    return MsgMustBeNumber;
                }

                // InternationalPrefix has data type 'string' but it has to be a number
                if (columnName == InternationalPrefixId && !IsNumeric(InternationalPrefix))
                {
                    return MsgMustBeNumber;
                }

                // ExtensionLengths is mandatory and has to be a comma separated list of numbers
                if (columnName == ExtensionLengthsId)
                {
                    // Unlike the other fields, an empty value is rejected here as well.
                    if (string.IsNullOrEmpty(ExtensionLengths) || !IsNumericList(ExtensionLengths))
                    {
                        return MsgMustBeNumberList;
                    }
                }

                // NationalLengths has data type 'string' but it has to be a comma separated list of numbers
                if (columnName == NationalLengthsId && !IsNumericList(NationalLengths))
                {
                    return MsgMustBeNumberList;
                }

                return null;
            }
        }

        public StringStringDictionary ToDictionary(SettingsNameMap settingsNameMap)
        {
            // Exports only the pending edits in updatedRules, not the provider values the getters
            // fall back to.
            return updatedRules.ToDictionary(settingsNameMap);
        }


        // Region: Dial Plan settings data for binding

        public string OutsideLinePrefixLabel
        {
            // Display labels for the form, looked up from the language manager on every read.
            get { return myLanguageManager.GetDisplayText("String_OutsideLinePrefixLabel"); }
        }

        public string OutsideLinePrefix
        {
            get 
            {
                // A null pending value means "not edited", so the provider's current rules are
                // queried on each read. An empty string counts as a real edit and is returned as
                // is.
                if (updatedRules.OutsideLinePrefix == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().OutsideLinePrefix;
                }

                return updatedRules.OutsideLinePrefix; 
            }
            set 
            {
                // Null is stored too, which turns the field back into a read-through of the
                // provider value.
                updatedRules.OutsideLinePrefix = value;
                OnPropertyChanged(OutsideLinePrefixId);
            }
        }

        public string CountryCodeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_CountryCodeLabel"); }
        }

        public string CountryCode
        {
            get 
            {
                if (updatedRules.CountryCode == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().CountryCode;
                }

                return updatedRules.CountryCode; 
            }
            set
            {
                updatedRules.CountryCode = value;
                OnPropertyChanged(CountryCodeId);
            }
        }

        public string AreaCodeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_AreaCodeLabel"); }
        }

        public string AreaCode
        {
            get 
            {
                if (updatedRules.AreaCode == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().AreaCode;
                }

                return updatedRules.AreaCode; 
            }
            set 
            {
                updatedRules.AreaCode = value;
                OnPropertyChanged(AreaCodeId);
            }
        }

        public string ExchangeCodeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_ExchangeCodeLabel"); }
        }

        public string ExchangeCode
        {
            get 
            {
                if (updatedRules.ExchangeCode == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().ExchangeCode;
                }

                return updatedRules.ExchangeCode; 
            }
            set
            {
                updatedRules.ExchangeCode = value;
                OnPropertyChanged(ExchangeCodeId);
            }
        }

        public string LongDistancePrefixLabel
        {
            get { return myLanguageManager.GetDisplayText("String_LongDistancePrefixLabel"); }
        }

        public string LongDistancePrefix
        {
            get 
            {
                if (updatedRules.LongDistancePrefix == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().LongDistancePrefix;
                }

                return updatedRules.LongDistancePrefix; 
            }
            set
            {
                updatedRules.LongDistancePrefix = value;
                OnPropertyChanged(LongDistancePrefixId);
            }
        }

        public string InternationalPrefixLabel
        {
            get { return myLanguageManager.GetDisplayText("String_InternationalPrefixLabel"); }
        }

        public string InternationalPrefix
        {
            get 
            {
                if (updatedRules.InternationalPrefix == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().InternationalPrefix;
                }

                return updatedRules.InternationalPrefix; 
            }
            set
            {
                updatedRules.InternationalPrefix = value;
                OnPropertyChanged(InternationalPrefixId);
            }
        }

        public string ExtensionLengthsLabel
        {
            get { return myLanguageManager.GetDisplayText("String_ExtensionLengthsLabel"); }
        }

        public string ExtensionLengths
        {
            get
            {
                // Tests the separate backing field, not updatedRules; the setter writes both
                // together and UndoChanges clears both.
                if (extensionLengths == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().ExtensionLengths;
                }

                return extensionLengths;
            }
            set
            {
                extensionLengths = value;
                updatedRules.ExtensionLengths = value;

                OnPropertyChanged(ExtensionLengthsId);
            }
        }

        public string NationalLengthsLabel
        {
            get { return myLanguageManager.GetDisplayText("String_NationalLengthsLabel"); }
        }

        public string NationalLengths
        {
            get
            {
                if (nationalLengths == null)
                {
                    return this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().NationalLengths;
                }

                return nationalLengths;
            }
            set
            {
                nationalLengths = value;
                updatedRules.NationalLengths = value;

                OnPropertyChanged(NationalLengthsId);
            }
        }

        public string NoteCommaSeparatedListLabel
        {
            get { return myLanguageManager.GetDisplayText("String_NoteCommaSeparatedListLabel"); }
        }

        public string IncludeAreaCodeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_IncludeAreaCodeLabel"); }
        }

        public bool IncludeAreaCode
        {
            get 
            {
                // Each part uses the pending value when one is set, otherwise the provider's.
                string areaCode = updatedRules.AreaCode != null ? updatedRules.AreaCode :
                    this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().AreaCode;

                string localCallPrefix = updatedRules.LocalCallPrefix != null ? updatedRules.LocalCallPrefix :
                    this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().LocalCallPrefix;

                // True only when both are non-empty: area code "613" with local prefix "613" gives
                // true, and an empty local prefix gives false.
                return !string.IsNullOrEmpty(areaCode) && !string.IsNullOrEmpty(localCallPrefix);
            }
            set
            {
                if (!value)
                {
                    // An empty string rather than null, so it overrides the provider's prefix
                    // instead of falling back to it, and the getter then reports false.
                    updatedRules.LocalCallPrefix = string.Empty;
                    OnPropertyChanged(IncludeAreaCodeId);
                    return;
                }


                string areaCode = updatedRules.AreaCode != null ? updatedRules.AreaCode :
                    this.myPreferredDeviceManager.GetPreferredProvider().GetDiallingRules().AreaCode;

                // With no effective area code, turning the option on changes nothing and raises no
                // PropertyChanged, so the getter keeps returning false.
                if (!string.IsNullOrEmpty(areaCode))
                {
                    // The local call prefix becomes the area code itself; for example, area code
                    // "613" gives prefix "613".
                    updatedRules.LocalCallPrefix = areaCode;
                    OnPropertyChanged(IncludeAreaCodeId);
                }
            }
        }


        /// <summary>
        /// stub for conformance to ISetting
        /// </summary>
        public void PerformPostDisplayOperations()
        {
        }

        /// <summary>
        /// stub for conformance to ISetting
        /// </summary>
        /// <param name="advancedSettingsEnabled"></param>
        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {
        }

        /// <summary>
        /// used to show that dial plan settings are disabled
        /// when the user is on a call.
        /// </summary>
        public void AllowOrDisallowDiallingRulesUpdate()
        {
            // With no conversation manager the flag keeps its current value, which starts as true.
            if (myConversationManager != null)
            {
                // Changes are allowed only when no conversation is in a call and there is no
                // active conversation at all.
                if (!myConversationManager.IsAnyConversationInaCall() &&
                    myConversationManager.ActiveConversation == null)
                {
                    // no calls so allow updating dialling rules
                    ChangeDiallingRulesAllowed = true;
                }
                else
                {
                    ChangeDiallingRulesAllowed = false;
                }
            }
        }
    }
}
