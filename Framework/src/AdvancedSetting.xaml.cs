using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace Framework
{
    /// <summary>
    /// The codec and media encryption settings of the phone engine. The page edits copies of the
    /// preferred provider's rules; SaveChanges sends them through SetAdvancedSettings, which
    /// reads them back through CodecsToDictionary and SecurityRulesToDictionary.
    /// </summary>
    public partial class AdvancedSetting : UserControl, ISetting, INotifyPropertyChanged
    {
        private const string LOGTAG = "AdvancedSetting: ";

        private ILanguageManager myLanguageManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private string settingName;
        private CodecRules codecRules;
        private SecurityRules securityRules;
        /// <summary>
        /// Set when the user changes a value, so that an untouched page sends nothing.
        /// </summary>
        private bool changed;

        public event PropertyChangedEventHandler PropertyChanged;

        public AdvancedSetting(ILanguageManager languageManager, PreferredDeviceManager preferredDeviceManager)
        {
            myLanguageManager = languageManager;
            myPreferredDeviceManager = preferredDeviceManager;
            settingName = myLanguageManager.GetDisplayText("String_AdvancedSetting");
            LoadFromProvider();
            InitializeComponent();
        }

        public string SettingName
        {
            get { return settingName; }
        }

        /// <summary>
        /// The pending codec rules.
        /// </summary>
        public CodecRules CodecRules
        {
            get { return codecRules; }
        }

        /// <summary>
        /// The pending media encryption rules.
        /// </summary>
        public SecurityRules SecurityRules
        {
            get { return securityRules; }
        }

        public IEnumerable G729Types
        {
            get { return Enum.GetValues(typeof(CodecRules.G729TYPE)); }
        }

        public StringStringDictionary CodecsToDictionary(SettingsNameMap settingsNameMap)
        {
            return codecRules.ToDictionary(settingsNameMap);
        }

        public StringStringDictionary SecurityRulesToDictionary(SettingsNameMap settingsNameMap)
        {
            return securityRules.ToDictionary(settingsNameMap);
        }

        private void LoadFromProvider()
        {
            IProvider provider = myPreferredDeviceManager.GetPreferredProvider();
            codecRules = new CodecRules();
            codecRules.Merge(provider.GetCodecRules());
            securityRules = new SecurityRules();
            securityRules.Merge(provider.GetSecurityRules());
            changed = false;
            OnPropertyChanged("CodecRules");
            OnPropertyChanged("SecurityRules");
        }

        private void Rules_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            changed = true;
        }

        public void UndoChanges()
        {
            LoadFromProvider();
        }

        public bool ValidateChanges(SettingsWindow window)
        {
            return true;
        }

        public bool SaveChanges()
        {
            bool isSuccessful = true;
            if (changed)
            {
                Logger.Debug(LOGTAG + "SaveChanges " + securityRules);
                isSuccessful = myPreferredDeviceManager.GetPreferredProvider().SetAdvancedSettings(this);
            }
            // Afterwards the page shows what the provider holds, whether or not it took the change.
            LoadFromProvider();
            return isSuccessful;
        }

        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {
        }

        public void PerformPostDisplayOperations()
        {
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
