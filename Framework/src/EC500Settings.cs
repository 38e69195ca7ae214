/*
 * Settings page for a single on/off EC500 flag. The flag is a local copy read from the EC500
 * manager at construction, and EC500Mode raises PropertyChanged so bound views refresh.
 * UpdateEC500State and UndoChanges both reload the copy from the manager. SaveChanges calls the
 * manager only when the copy differs, and always reports success. Label text comes from the
 * language manager on each read.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Framework
{
    public partial class EC500Settings : UserControl, ISetting, INotifyPropertyChanged
    {
        private IConfigurationDataManager myConfigurationDataManager;
        private ILanguageManager myLanguageManager;
        private IEC500Manager myEC500Manager;
        private string settingName;
        private bool ec500Mode;

        public event PropertyChangedEventHandler PropertyChanged;

        public EC500Settings(ILanguageManager langMgr, IConfigurationDataManager configDataMgr, IEC500Manager ec500Manager)
        {
            myConfigurationDataManager = configDataMgr;
            myLanguageManager = langMgr;
            myEC500Manager = ec500Manager;
            // The setting name is read once here, while ProductName fetches the same text on every
            // read.
            settingName = myLanguageManager.GetDisplayText("String_EC500_Title");
            ec500Mode = myEC500Manager.EC500Enabled;
            InitializeComponent();
        }

        public bool EC500Mode
        {
            get
            {
                return ec500Mode;
            }
            set
            {
                ec500Mode = value;
                OnPropertyChanged("EC500Mode");
            }
        }

        public string ProductName
        {
            get
            {
                return myLanguageManager.GetDisplayText("String_EC500_Title");
            }
        }

        public string EnableEC500Label
        {
            get
            {
                return myLanguageManager.GetDisplayText("String_EC500_CheckBox_Label");
            }
        }

        public string EC500Label
        {
            get
            {
                return myLanguageManager.GetDisplayText("String_EC500Text");
            }
        }

        public string SettingName
        {
            get
            {
                return settingName;
            }
        }

        public void UpdateEC500State()
        {
            EC500Mode = myEC500Manager.EC500Enabled;
        }

        public void UndoChanges()
        {
            EC500Mode = myEC500Manager.EC500Enabled;
        }

        public bool SaveChanges()
        {
            // Comparing against the manager's current state means saving an unchanged flag makes
            // no call. Turning it on calls SetEC500 and off calls CancelEC500, each with the same
            // feature name.
            if (!ec500Mode.Equals(myEC500Manager.EC500Enabled))
            {
                if (ec500Mode)
                {
                    myEC500Manager.SetEC500("EC500");
                }
                else
                {
                    myEC500Manager.CancelEC500("EC500");
                }
            }
            return true;
        }

        /// <summary>
        /// Always passes; the page holds only a boolean.
        /// </summary>
        public bool ValidateChanges(SettingsWindow window)
        {
            return true;
        }

        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call can't cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {
        }

        public void PerformPostDisplayOperations()
        {
        }
    }
}
