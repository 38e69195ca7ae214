using System;
using System.Text;
using System.Windows.Controls;
using System.ComponentModel;

namespace Framework
{
    /// <summary>
    /// Read-only about page: nothing can be edited, so validation and saving always succeed and
    /// undo does nothing.
    /// </summary>
    public class AboutSetting : ISetting, INotifyPropertyChanged
    {
        IConfigurationDataManager myConfigurationDataManager;
        ILanguageManager myLanguageManager;

        /// <summary>
        /// Sets name of advanced setting.
        /// </summary>
        string settingName;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// constructor
        /// </summary>
        public AboutSetting(ILanguageManager langMgr, IConfigurationDataManager configDataMgr)
        {
            myConfigurationDataManager = configDataMgr;
            myLanguageManager = langMgr;
            // Looked up once here, so the name does not follow a later language change.
            settingName = myLanguageManager.GetDisplayText("String_AboutSetting");

        }

        public string ProductName
        {
            get
            {
                return myConfigurationDataManager.ProductName;
            }
        }

        public string CopyRight
        {
            get
            {
                // Fixed owner text followed by the localized rights notice.
                return "© 2012 Galdevia Inc. " + myLanguageManager.GetDisplayText("String_AllRightsReserved");
            }
        }

        public string AddinBuildNumber
        {
            get
            {
                return myConfigurationDataManager.AddinBuildNumber;
            }
        }

        public string AddinVersionNumber
        {
            get
            {
                return myConfigurationDataManager.AddinVersionNumber;
            }
        }

        public string AddinVersionNumberLabel
        {
            get
            {
                return myLanguageManager.GetDisplayText("String_AddinVersionNumberLabel") + " " + AddinVersionPresentation;
            }
        }

        public string AddinVersionPresentation
        {
            get
            {
                // Version and build on the first line, the provider list after a CRLF.
                return myConfigurationDataManager.AddinVersionNumber + " " + myConfigurationDataManager.AddinBuildNumber + "\r\n" + formatProviderList();
            }
        }

        public void PerformPostDisplayOperations()
        {

        }
        private String formatProviderList()
        {
            // 49 is only an initial capacity; the builder grows as needed.
            StringBuilder sb = new StringBuilder(49);

            System.Collections.Generic.IList<ProviderType> allTypes = this.myConfigurationDataManager.GetProviderTypes();
            // Each provider type is followed by a space, then the active one goes in parentheses.
            // Types A and B with B active give "A B (B)"; an empty list gives just "(B)".
            for (int i = 0; i < allTypes.Count; ++i)
            {
                sb.Append(allTypes[i].ToString() + " ");
            }
            sb.Append('(');
            sb.Append(this.myConfigurationDataManager.ActiveProviderType.ToString());
            sb.Append(')');

            return sb.ToString();
        }

        /// <summary>
        /// Gets name of advanced setting.
        /// </summary>
        public string SettingName
        {
            get
            {
                return settingName;
            }
        }

        /// <summary>
        /// This method is called when the parent settings window is canceled
        /// </summary>
        public void UndoChanges()
        {

        }

        /// <summary>
        /// This method is used by the AdvancedSettingsControl in order to validate the settings under the hood for correct values
        /// </summary>
        /// <param name="window">AdvancedSettingsControl</param>
        public bool ValidateChanges(SettingsWindow window)
        {
            return true;
        }

        /// <summary>
        /// This method is called when security manager tries saving the new settings
        /// </summary>
        public bool SaveChanges()
        {
            return true;
        }

        protected void OnPropertyChanged(string name)
        {

        }

        /// <summary>
        /// This method is called when start up
        /// </summary>
        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {

        }
    }
}
