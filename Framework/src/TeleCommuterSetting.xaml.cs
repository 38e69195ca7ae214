using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;

namespace Framework
{
    /// <summary>
    /// The numbers the telecommuter mode can ring: the ones the user adds here (AvailablePhoneNumbers)
    /// and the user's own published mobile, home and other numbers (PrepopulatedNumbers). The
    /// page edits a copy of the configured list; SaveChanges hands both lists to the provider
    /// through SetTeleCommuterPhoneNumber.
    /// </summary>
    public partial class TeleCommuterSetting : UserControl, ISetting, INotifyPropertyChanged
    {
        private const string LOGTAG = "TeleCommuterSetting: ";

        private ILanguageManager myLanguageManager;
        private IPopupManager myPopupManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IBootstrapper myBootstrapper;
        private IConfigurationDataManager myConfigurationDataManager;
        private string settingName;
        private ObservableCollection<StringTel> availablePhoneNumbers;
        private ObservableCollection<StringTel> prepopulatedNumbers;
        /// <summary>
        /// Set when the user adds, edits or removes a number, so that an untouched page sends
        /// nothing.
        /// </summary>
        private bool changed;

        public event PropertyChangedEventHandler PropertyChanged;

        public TeleCommuterSetting(ILanguageManager languageManager, IPopupManager popupManager, PreferredDeviceManager preferredDeviceManager, IBootstrapper bootstrapper, IConfigurationDataManager configurationDataManager)
        {
            myLanguageManager = languageManager;
            myPopupManager = popupManager;
            myPreferredDeviceManager = preferredDeviceManager;
            myBootstrapper = bootstrapper;
            myConfigurationDataManager = configurationDataManager;
            settingName = myLanguageManager.GetDisplayText("String_TeleCommuterSetting");
            LoadNumbers();
            InitializeComponent();
        }

        /// <summary>
        /// Owner window handle for the add number dialog.
        /// </summary>
        public IntPtr WinHandle { get; set; }

        public string SettingName
        {
            get { return settingName; }
        }

        public ObservableCollection<StringTel> AvailablePhoneNumbers
        {
            get { return availablePhoneNumbers; }
        }

        public ObservableCollection<StringTel> PrepopulatedNumbers
        {
            get { return prepopulatedNumbers; }
        }

        public string AddButtonLabel
        {
            get { return myLanguageManager.GetDisplayText("String_AddButtonLabel"); }
        }

        public string EditButtonLabel
        {
            get { return myLanguageManager.GetDisplayText("String_EditButtonLabel"); }
        }

        public string RemoveButtonLabel
        {
            get { return myLanguageManager.GetDisplayText("String_RemoveButtonLabel"); }
        }

        /// <summary>
        /// Builds new lists rather than clearing the old ones: after a save the provider keeps the
        /// page's lists as the configured ones.
        /// </summary>
        private void LoadNumbers()
        {
            availablePhoneNumbers = new ObservableCollection<StringTel>();
            if (myConfigurationDataManager.AvailableTelecommuterNumbers != null)
            {
                foreach (StringTel number in myConfigurationDataManager.AvailableTelecommuterNumbers)
                {
                    availablePhoneNumbers.Add(new StringTel(number.Name, number.Number));
                }
            }
            OnPropertyChanged("AvailablePhoneNumbers");
            LoadPrepopulatedNumbers();
            changed = false;
        }

        /// <summary>
        /// The user's own mobile, home and other numbers, as the client publishes them.
        /// </summary>
        private void LoadPrepopulatedNumbers()
        {
            prepopulatedNumbers = new ObservableCollection<StringTel>();
            AddPrepopulatedNumber("Mobile", "String_MobileTag");
            AddPrepopulatedNumber("Home", "String_HomeTag");
            AddPrepopulatedNumber("Other", "String_OtherTag");
            OnPropertyChanged("PrepopulatedNumbers");
        }

        private void AddPrepopulatedNumber(string type, string tagId)
        {
            Tel number = myBootstrapper.ClientManager.ObtainMyPhoneNumber(PhoneNumberType.GetType(type));
            if (!AddinURI.IsNullOrEmpty(number))
            {
                prepopulatedNumbers.Add(new StringTel(myLanguageManager.GetDisplayText(tagId), number));
            }
        }

        /// <summary>
        /// The numbers are shown in their diallable form, which the new rules may change.
        /// </summary>
        public void HandleDiallingRulesChange()
        {
            LoadPrepopulatedNumbers();
            CollectionViewSource.GetDefaultView(availablePhoneNumbers).Refresh();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            EditNumber(null);
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            StringTel selected = AvailableNumbersListBox.SelectedItem as StringTel;
            if (selected != null)
            {
                EditNumber(selected);
            }
        }

        /// <summary>
        /// On OK the dialog itself removes the edited entry from the list; the new one is added.
        /// </summary>
        private void EditNumber(StringTel selected)
        {
            AddTeleCommuterPhoneNumberDialogBox dialog = new AddTeleCommuterPhoneNumberDialogBox(myLanguageManager, myPopupManager, prepopulatedNumbers, availablePhoneNumbers, selected, WinHandle);
            new WindowInteropHelper(dialog).Owner = WinHandle;
            if (dialog.ShowDialog() == true)
            {
                availablePhoneNumbers.Add(dialog.ValidatedPhoneNumber);
                changed = true;
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            StringTel selected = AvailableNumbersListBox.SelectedItem as StringTel;
            if (selected != null)
            {
                availablePhoneNumbers.Remove(selected);
                changed = true;
            }
        }

        public void UndoChanges()
        {
            LoadNumbers();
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
                isSuccessful = myPreferredDeviceManager.GetPreferredProvider().SetTeleCommuterPhoneNumber(this);
                Logger.Debug(LOGTAG + "SaveChanges " + availablePhoneNumbers.Count + " numbers, result " + isSuccessful);
            }
            // The page goes on with its own copy of what is now configured.
            LoadNumbers();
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
