/*
 * Collects a display name and phone number for a telecommuter entry in a WPF dialog whose title
 * and labels come from the language manager. Pressing OK trims both inputs and checks the number
 * with IsValid. IsValid requires digits only, with an optional leading plus, and rejects any
 * number already in either collection passed in by the caller. On success the previously selected
 * entry, if it has a number, is removed from the caller's available-numbers collection. The result
 * is then stored in the object exposed by ValidatedPhoneNumber, and setting DialogResult to true
 * closes the dialog. Callers read the result after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace Framework
{
    /// <summary>
    /// Interaction logic for AddTeleCommuterPhoneNumberDialogBox.xaml
    /// </summary>
    public partial class AddTeleCommuterPhoneNumberDialogBox : Window, INotifyPropertyChanged
    {
        private const UInt32 SWP_ASYNCWINDOWPOS = 0x4000;
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;
        private const UInt32 SWP_NOACTIVATE = 0x0010;
        private const UInt32 SWP_HIDEWINDOW = 0x0080;
        private const UInt32 SWP_NOREDRAW = 0x0008;

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, UInt32 uFlags);

        private const string LOGTAG = "AddTeleCommuterPhoneNumberDialogBox: ";
        private IntPtr ownerWinHandle = IntPtr.Zero;
        private ILanguageManager myLanguageManager;
        private IPopupManager myPopupManager;
        private ObservableCollection<StringTel> availablePhoneNumbers;
        private ObservableCollection<StringTel> mobileHomeOtherNumbers;
        private StringTel selectedTeleCommuterNumber;

        /// <summary>
        /// Starts as an empty entry rather than null because ValidatedNumber and OKButton_Click
        /// dereference it without a null check.
        /// </summary>
        private StringTel validatedPhoneNumber = new StringTel(string.Empty, Tel.EMPTY);
        /// <summary>
        /// Matches strings made only of digits, including the empty string.
        /// </summary>
        private Regex numericPattern = new Regex("^[0-9]*$");
        /// <summary>
        /// Also allows one leading plus, so "+4930" passes here while "49-30" fails both patterns.
        /// </summary>
        private Regex numericPlusPrefixPattern = new Regex("^(\\+)?[0-9]*$");

        public AddTeleCommuterPhoneNumberDialogBox(ILanguageManager languageManager, IPopupManager popupManager, 
            ObservableCollection<StringTel> mobileHomeOtherNumbers, ObservableCollection<StringTel> availablePhoneNumbers, StringTel selectedTeleCommuterNumber, IntPtr ownerWinHandle)
        {
            this.InitializeComponent();
            myLanguageManager = languageManager;
            myPopupManager = popupManager;
            this.mobileHomeOtherNumbers = mobileHomeOtherNumbers;
            this.availablePhoneNumbers = availablePhoneNumbers;
            this.selectedTeleCommuterNumber = selectedTeleCommuterNumber;
            this.ownerWinHandle = ownerWinHandle;
            Title = myLanguageManager.GetDisplayText("String_AddTeleCommuterPhoneNumber");
            this.newTeleCommuterNameLabel.Content = myLanguageManager.GetDisplayText("String_TeleCommuterName");
            this.newTeleCommuterNumberLabel.Content = myLanguageManager.GetDisplayText("String_TeleCommuterNumber");
            this.okButton.Content = myLanguageManager.GetDisplayText("String_OKButtonLabel");
            this.cancelButton.Content = myLanguageManager.GetDisplayText("String_CancelButtonLabel");
        }

        public StringTel ValidatedPhoneNumber
        {
            get { return validatedPhoneNumber; }
        }

        public String ValidatedName
        {
            get { return validatedPhoneNumber == null ? String.Empty : validatedPhoneNumber.Name; }
            set
            {
                if (validatedPhoneNumber == null) validatedPhoneNumber = new StringTel(string.Empty, Tel.EMPTY);
                validatedPhoneNumber.Name = value;
                OnPropertyChanged("ValidatedName");
            }
        }

        public Tel ValidatedNumber
        {
            get { return validatedPhoneNumber.Number; }
            set
            {
                validatedPhoneNumber.Number = value;
                OnPropertyChanged("ValidatedNumber");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Trim is applied only to non-empty text, so null or "" passes through unchanged,
            // while " 123 " becomes "123".
            string name = string.IsNullOrEmpty(newTeleCommuterName.Text) ? newTeleCommuterName.Text : newTeleCommuterName.Text.Trim();
            string number = string.IsNullOrEmpty(newTeleCommuterNumber.Text) ? newTeleCommuterNumber.Text : newTeleCommuterNumber.Text.Trim();
            Tel numberTel = new TelString(number);
            if (IsValid(name, numberTel))
            {
                // Removes the entry being replaced so the list no longer holds it; this runs only
                // after IsValid, so the duplicate check still sees the old entry.
                if (selectedTeleCommuterNumber != null && !AddinURI.IsNullOrEmpty(selectedTeleCommuterNumber.Number))
                {
                    availablePhoneNumbers.Remove(selectedTeleCommuterNumber);
                }
                validatedPhoneNumber.Name = name;
                validatedPhoneNumber.Number = numberTel;
                this.DialogResult = true;
            }
            // A handle of -1 is HWND_TOPMOST; this runs whether or not validation passed, so the
            // owner is re-raised even while the dialog stays open after an error.
            SetWindowPos(ownerWinHandle, new IntPtr(-1), 0, 0, 0, 0, (SWP_NOSIZE | SWP_NOMOVE));
        }

        /// <summary>
        /// Validate the phone number (not empty, numeric, not duplicated)
        /// </summary>
        /// <param name="name">The display name</param>
        /// <param name="number">The phone number</param>
        /// <returns>A flag indicating whether the input name pairs map is valid</returns>
        private bool IsValid(string name, Tel number)
        {
            // Checks run in a fixed order: format, then the available numbers, then the mobile,
            // home and other numbers. The first failure shows its own message and returns false.
            // Any exception is logged and also counts as invalid.
            try
            {
                // A number fails if AddinURI reports it empty or if its DiallableNumber matches
                // neither pattern.
                if (AddinURI.IsNullOrEmpty(number) || (false == numericPattern.Match(number.DiallableNumber).Success && false == numericPlusPrefixPattern.Match(number.DiallableNumber).Success))
                {
                    myPopupManager.ShowErrorMsgDialog(this, myLanguageManager.GetDisplayText("String_NumberSettingInvalid"), MessageBoxButton.OK);
                    return false;
                }

                foreach (StringTel pair in availablePhoneNumbers)
                {
                    // Compares using Tel.Equals against each entry's Number; the first match stops
                    // the loop.
                    if (number.Equals(pair.Number))
                    {
                        myPopupManager.ShowErrorMsgDialog(this, myLanguageManager.GetDisplayText("String_TelecommuterSettingDuplicateNumber"), MessageBoxButton.OK);
                        return false;
                    }
                }

                foreach (StringTel pair in mobileHomeOtherNumbers)
                {
                    if (number.Equals(pair.Number))
                    {
                        myPopupManager.ShowErrorMsgDialog(this, myLanguageManager.GetDisplayText("String_DuplicateNumberWithPublishedNumbers"), MessageBoxButton.OK);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + " Validate telecommuter name and number failed.", ex);
                return false;
            }
        }
    }
}
