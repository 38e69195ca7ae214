/*
 * Collects one new server address from the user, validates it and exposes the accepted value
 * through ValidatedServer. For the CS1000 system type the constructor also shows transport and
 * port inputs, preselecting TLS and port 5061, and OK combines all three into one string.
 * Accepting sets DialogResult to true, which closes the dialog. A rejected entry gets an error
 * popup from IsValid and the dialog stays open. The caller supplies the list of existing servers
 * that is used for the duplicate check.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Net;

namespace Framework
{
    /// <summary>
    /// Interaction logic for AddServerDialogBox.xaml
    /// </summary>
    public partial class AddServerDialogBox : Window
    {
        #region Private Fields
        /// <summary>
        /// Win32 SetWindowPos flag bits, combined with bitwise OR into the uFlags argument.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0X0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_HIDEWINDOW = 0x0080;
        private const uint SWP_NOREDRAW = 0x0008;
        private const uint SWP_ASYNCWINDOWPOS = 0x4000;

        private const string LOGTAG = "AddServerDialogBox: "; 
        private ILanguageManager myLanguageManager;
        private IPopupManager myPopupManager;
        private IConfigurationDataManager myConfigurationDataManager;
        private ObservableCollection<string> availableServers;
        private string validatedServer;
        private IntPtr ownerWinHandle;

        #endregion
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Int32 X, Int32 Y, Int32 cx, Int32 cy, UInt32 uFlags);

        public AddServerDialogBox(ILanguageManager languageManager, IPopupManager popupManager, ObservableCollection<string> availableServers, IConfigurationDataManager configurationDataManager, IntPtr ownerWinHandle)
        {
            this.myLanguageManager = languageManager;
            this.myPopupManager = popupManager;
            this.myConfigurationDataManager = configurationDataManager;

            // InitializeComponent creates the named controls, so every label and combo box
            // assignment below must come after it.
            InitializeComponent();

            this.availableServers = availableServers;
            this.ownerWinHandle = ownerWinHandle;
            this.Title = myLanguageManager.GetDisplayText("String_AddServerTitle");
            this.newServerLabel.Content = myLanguageManager.GetDisplayText("String_AddServerLabel");
            this.okButton.Content = myLanguageManager.GetDisplayText("String_OKButtonLabel");
            this.cancelButton.Content = myLanguageManager.GetDisplayText("String_CancelButtonLabel");

            // This is an exact, case-sensitive comparison; any other system type hides the
            // transport and port inputs, and Visibility.Hidden keeps their layout space.
            if (myConfigurationDataManager.SystemType == "CS1000")
            {

                this.transportLabel.Content = myLanguageManager.GetDisplayText("String_LabelTransportType");
                transportCmbBox.Items.Add(myLanguageManager.GetDisplayText("String_LabelTransportTypeTls")); 
                transportCmbBox.Items.Add(myLanguageManager.GetDisplayText("String_LabelTransportTypeTcp"));
                transportCmbBox.Items.Add(myLanguageManager.GetDisplayText("String_LabelTransportTypeUdp"));
                this.portLabel.Content = myLanguageManager.GetDisplayText("String_LabelPort");
                // TLS with 5061 is the same pair that transportCmbBox_SelectionChanged sets for a
                // TLS entry.
                this.transportCmbBox.Text = "TLS";
                this.portTextBox.Text = "5061"; 
            }
            else
            {
                this.transportLabel.Visibility = Visibility.Hidden;
                this.transportCmbBox.Visibility = Visibility.Hidden;
                this.portLabel.Visibility = Visibility.Hidden;
                this.portTextBox.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Null until OKButton_Click accepts an entry; read it after the dialog returns true.
        /// </summary>
        public string ValidatedServer
        {
            get
            {
                return this.validatedServer;
            }
        }

        public string AddServerLabel
        {
            get
            {
                return myLanguageManager.GetDisplayText("String_AddServerLabel");
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only non-empty text is trimmed; null or empty input passes through unchanged and
            // IsValid then rejects it.
            string server = string.IsNullOrEmpty(newServer.Text)? newServer.Text: newServer.Text.Trim();
            if (myConfigurationDataManager.SystemType == "CS1000")
            {
                // The transport is trimmed and lowercased, so a combo box showing TLS ends up as
                // tls in the result.
                string transport  = transportCmbBox.Text.Trim().ToLower();
                string port = portTextBox.Text.Trim();

                if (IsValid(server) &&
                    !string.IsNullOrEmpty(transport) &&
                    !string.IsNullOrEmpty(port))
                {
                    validatedServer = server + ":" + port + ";transport=" + transport;
                    this.DialogResult = true;
                }
            }
            else
            {


                if (IsValid(server))
                {
                    validatedServer = server;
                    this.DialogResult = true;
                }
            }
            // This runs after every OK click, accepted or not. An hWndInsertAfter of -1 is
            // HWND_TOPMOST, and SWP_NOSIZE with SWP_NOMOVE keep the owner window's size and
            // position, so only its z-order changes.
            SetWindowPos(ownerWinHandle, new IntPtr(-1), 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);


        }

        private bool IsValid(string server)
        {
            IPAddress ipaddress;

            // By operator precedence this reads: empty, or (not both IP checks pass and not a
            // valid FQDN). A string is therefore accepted when SettingsManager.IsValidIP and
            // IPAddress.TryParse both succeed, or when SettingsManager.IsValidFqdn does.
            if (string.IsNullOrEmpty(server) || !(SettingsManager.IsValidIP(server) && IPAddress.TryParse(server, out ipaddress)) && !SettingsManager.IsValidFqdn(server))
            {
                myPopupManager.ShowErrorMsgDialog(this, this.myLanguageManager.GetDisplayText("String_PhoneSettingInvalidServer"), MessageBoxButton.OK);
                return false;
            }

            // Duplicates are found by exact, case-sensitive match against the list passed to the
            // constructor.
            if (this.availableServers.Contains(server))
            {
                myPopupManager.ShowErrorMsgDialog(this, this.myLanguageManager.GetDisplayText("String_PhoneSettingDuplicateServer"), MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every selection change overwrites the port, including one the user typed. An item whose
        /// text contains TLS (case-sensitive) gets 5061, and any other item gets 5060.
        /// </summary>
        private void transportCmbBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((string) transportCmbBox.SelectedItem).Contains("TLS"))
            {
                portTextBox.Text = "5061";
            }
            else
            {
                portTextBox.Text = "5060";  
            }
        }
    }
}
