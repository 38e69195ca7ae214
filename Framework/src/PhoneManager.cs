namespace Framework
{
    /// <summary>
    /// Switches the account fields of the phone settings page on and off: the extension and
    /// password can be changed only for the iporest provider, which logs in again with them, and
    /// only while no call is up.
    /// </summary>
    public class PhoneManager : IPhoneManager
    {
        private const string LOGTAG = "PhoneManager: ";

        private IBootstrapper myBootstrapper;
        private SettingsManager mySettingsManager;
        private IConversationManager myConversationManager;
        private IConfigurationDataManager myConfigurationDataManager;

        public PhoneManager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
        }

        /// <summary>
        /// The managers are taken from the bootstrapper here, so this must run before the
        /// settings are updated.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            mySettingsManager = myBootstrapper.SettingsManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
        }

        public bool Enable()
        {
            return true;
        }

        public bool Disable()
        {
            return true;
        }

        public void EnablePhoneSettings()
        {
            SetPhoneSettingsEditable(true);
        }

        public void DisablePhoneSettings()
        {
            SetPhoneSettingsEditable(false);
        }

        public void UpdatePhoneSettings()
        {
            if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("iporest"))
                && !myConversationManager.IsAnyConversationInaCall())
            {
                EnablePhoneSettings();
            }
            else
            {
                DisablePhoneSettings();
            }
        }

        /// <summary>
        /// Does nothing while the settings hold no phone page.
        /// </summary>
        private void SetPhoneSettingsEditable(bool editable)
        {
            PhoneSetting phoneSetting = mySettingsManager.PhoneSetting;
            if (phoneSetting != null)
            {
                Logger.Debug(LOGTAG + "Phone settings editable = " + editable);
                phoneSetting.ExtensionEditable = editable;
                phoneSetting.PasswordEditable = editable;
            }
        }
    }
}
