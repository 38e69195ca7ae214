/*
 * Builds a settings page that edits a working copy of the phone account held by AccountManager:
 * extension, password, a server list, and a domain shown only for one system type.
 * LoadFromAccountManager fills the copy, and UndoChanges reuses it to drop edits. The add and
 * remove buttons change the server collection in place. SaveChanges compares each field with
 * AccountManager and writes only the fields that differ and that their editable flags allow. The
 * password is not data-bound, so the Loaded handler, LoadFromAccountManager and the
 * PasswordChanged handler move it between the field and the PasswordBox; the other setters raise
 * PropertyChanged for bound controls.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Framework
{
    /// <summary>
    /// The phone account: extension, password, the SIP server list and, on CS1000, the domain.
    /// The page edits a copy of what AccountManager holds; SaveChanges writes the changed values
    /// back with their server updates, which the provider then sends (for iporest the settings
    /// manager sends them through SetAccountSettings).
    /// </summary>
    public partial class PhoneSetting : UserControl, ISetting, INotifyPropertyChanged
    {
        private const string LOGTAG = "PhoneSetting: ";
        /// <summary>
        /// AccountManager keeps the server list as one string joined with this character.
        /// ServerList joins with it and LoadFromAccountManager splits on it, so both sides must use
        /// the same separator.
        /// </summary>
        private const char ServerListSeparator = ',';

        private ILanguageManager myLanguageManager;
        private IPopupManager myPopupManager;
        private IConfigurationDataManager myConfigurationDataManager;
        private string settingName;
        private string extension = string.Empty;
        private string password = string.Empty;
        private string domain = string.Empty;
        /// <summary>
        /// The list box binds to this instance directly, and the instance is never replaced.
        /// Clearing and refilling it in LoadFromAccountManager therefore updates the view without a
        /// PropertyChanged for AvailableServers.
        /// </summary>
        private ObservableCollection<string> availableServers = new ObservableCollection<string>();
        /// <summary>
        /// Both flags start false, so SaveChanges skips the extension and the password until a
        /// caller sets the public properties to true.
        /// </summary>
        private bool extensionEditable;
        private bool passwordEditable;
        /// <summary>
        /// The server list and domain may change only while no call is up.
        /// </summary>
        private bool serverSettingsEditable;
        private string warningText = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public PhoneSetting(ILanguageManager languageManager, bool serverSettingsEditable, IPopupManager popupManager, IConfigurationDataManager configurationDataManager)
        {
            myLanguageManager = languageManager;
            myPopupManager = popupManager;
            myConfigurationDataManager = configurationDataManager;
            // ServerSettingsEditable has no setter, so this value stays fixed for the life of the
            // page.
            this.serverSettingsEditable = serverSettingsEditable;
            // The title is fetched once here, while each label property below looks up its text on
            // every read.
            settingName = myLanguageManager.GetDisplayText("String_PhoneSetting");
            InitializeComponent();
            // A PasswordBox cannot be bound, so it is filled each time the page is shown.
            Loaded += new RoutedEventHandler((object sender, RoutedEventArgs e) => PasswordText.Password = password);
        }

        /// <summary>
        /// Owner window handle for the add server dialog.
        /// </summary>
        public IntPtr WinHandle { get; set; }

        public string SettingName
        {
            get { return settingName; }
        }

        public string ExtensionLabel
        {
            get { return myLanguageManager.GetDisplayText("String_ExtensionLabel"); }
        }

        public string PasswordLabel
        {
            get { return myLanguageManager.GetDisplayText("String_PasswordLabel"); }
        }

        public string ServerListLabel
        {
            get { return myLanguageManager.GetDisplayText("String_ServerListLabel"); }
        }

        public string DomainLabel
        {
            get { return myLanguageManager.GetDisplayText("String_DomainLabel"); }
        }

        public string AddButtonLabel
        {
            get { return myLanguageManager.GetDisplayText("String_AddButtonLabel"); }
        }

        public string RemoveButtonLabel
        {
            get { return myLanguageManager.GetDisplayText("String_RemoveButtonLabel"); }
        }

        /// <summary>
        /// This is computed from the configuration on each read and raises no PropertyChanged. A
        /// binding only sees a new system type when it reads the property again.
        /// </summary>
        public Visibility DomainVisibility
        {
            get { return IsCS1000 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string Extension
        {
            get { return extension; }
            set
            {
                extension = value;
                OnPropertyChanged("Extension");
            }
        }

        public string Domain
        {
            get { return domain; }
            set
            {
                domain = value;
                OnPropertyChanged("Domain");
            }
        }

        public ObservableCollection<string> AvailableServers
        {
            get { return availableServers; }
        }

        public bool ExtensionEditable
        {
            get { return extensionEditable; }
            set
            {
                extensionEditable = value;
                OnPropertyChanged("ExtensionEditable");
            }
        }

        public bool PasswordEditable
        {
            get { return passwordEditable; }
            set
            {
                passwordEditable = value;
                OnPropertyChanged("PasswordEditable");
            }
        }

        public bool ServerSettingsEditable
        {
            get { return serverSettingsEditable; }
        }

        public string WarningText
        {
            get { return warningText; }
        }

        /// <summary>
        /// Tells the user why the settings are asked for (e.g. a refused login).
        /// </summary>
        public void SetWarningText(string text)
        {
            // A null text is stored as empty, so the bound warning never receives null.
            warningText = text ?? string.Empty;
            OnPropertyChanged("WarningText");
        }

        private bool IsCS1000
        {
            // This is an exact, case-sensitive match on the configured system type. It decides
            // both whether the domain is visible and whether SaveChanges writes it.
            get { return myConfigurationDataManager.SystemType == "CS1000"; }
        }

        private string ServerList
        {
            // For servers a and b this gives "a,b", and an empty collection gives an empty string.
            get { return string.Join(ServerListSeparator.ToString(), availableServers.ToArray()); }
        }

        public void LoadFromAccountManager()
        {
            AccountManager account = AccountManager.Instance;
            Extension = account.GetUserAccount();
            // The password goes into the field rather than a property because the PasswordBox is
            // unbound. If the control is not loaded yet, the Loaded handler copies the field in
            // later.
            password = account.GetUserPassword();
            if (IsLoaded)
            {
                PasswordText.Password = password;
            }
            Domain = account.GetDomain();
            // The old entries are removed first, so a reload never appends to stale servers.
            availableServers.Clear();
            // A null list is treated as empty, and empty entries are dropped before trimming. For
            // example, "a, b,,c" loads as a, b and c.
            foreach (string server in (account.GetServerList() ?? string.Empty).Split(new char[] { ServerListSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                availableServers.Add(server.Trim());
            }
        }

        private void PasswordText_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // This tracks every keystroke, so SaveChanges compares against what is currently
            // typed.
            password = PasswordText.Password;
        }

        private void AddServerButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current collection. Its ValidatedServer is added only when
            // ShowDialog returns true, so cancelling or closing leaves the list unchanged.
            AddServerDialogBox dialog = new AddServerDialogBox(myLanguageManager, myPopupManager, availableServers, myConfigurationDataManager, WinHandle);
            // This makes the dialog modal over the window identified by WinHandle. With a zero
            // handle the dialog has no owner.
            new WindowInteropHelper(dialog).Owner = WinHandle;
            if (dialog.ShowDialog() == true)
            {
                availableServers.Add(dialog.ValidatedServer);
            }
        }

        private void RemoveServerButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection. Remove deletes the first equal string, so with
            // duplicate entries only the first match goes.
            if (ServerListBox.SelectedItem != null)
            {
                availableServers.Remove((string)ServerListBox.SelectedItem);
            }
        }

        public void UndoChanges()
        {
            // Reloading discards every unsaved edit, including what is typed in a loaded
            // PasswordBox.
            LoadFromAccountManager();
        }

        public bool ValidateChanges(SettingsWindow window)
        {
            // Nothing is checked here, so SaveChanges always proceeds.
            return true;
        }

        /// <summary>
        /// Only values that differ from AccountManager's are written, each queuing its server
        /// update.
        /// </summary>
        public bool SaveChanges()
        {
            AccountManager account = AccountManager.Instance;
            // Writes here pass true, whereas IPORestProvider.Enable passes false when it only
            // mirrors registry values. A changed field is still skipped when its editable flag is
            // off.
            if (extensionEditable && extension != account.GetUserAccount())
            {
                account.SetUserAccount(extension, true);
            }
            if (passwordEditable && password != account.GetUserPassword())
            {
                account.SetUserPassword(password, true);
            }
            if (serverSettingsEditable)
            {
                // The lists are compared as joined strings, so reordering the same servers counts
                // as a change.
                if (ServerList != account.GetServerList())
                {
                    account.SetServerList(ServerList, true);
                }
                // The domain is written only when IsCS1000 holds, which is also when the page
                // shows it.
                if (IsCS1000 && domain != account.GetDomain())
                {
                    account.SetDomain(domain, true);
                }
            }
            Logger.Debug(LOGTAG + "SaveChanges " + account);
            return true;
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
