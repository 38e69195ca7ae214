using System;

using System.Collections.Generic;

using System.Globalization;

using System.IO;

using System.Threading;

using System.Windows;

using System.Windows.Input;

using System.ComponentModel;

using TextBox = System.Windows.Controls.TextBox;

using UserControl = System.Windows.Controls.UserControl;

using System.Windows.Media;

using System.Windows.Threading;

namespace Framework
{
#region Using Directives

#endregion

    /// <summary>
    /// This is the class that wraps the Support sub-tab in the Settings menu
    /// </summary>
    public partial class SupportSetting : UserControl, INotifyPropertyChanged, ISetting
    { // partial class
       #region Private Fields

        /// <summary>
        /// This is the name of this log.
        /// </summary>
        private const string LOGTAG = "SupportSetting: ";

        /// <summary>
        /// Creates the actual configuration data manager.  This may not be terribly useful, if at all.
        /// </summary>
        private IConfigurationDataManager myConfigurationDataManager;

        /// <summary>
        /// This is a simple implementation for retrieving text in the proper language.
        /// </summary>
        private ILanguageManager myLanguageManager;

        /// <summary>
        /// This is a reference to the parent Settings Manager.
        /// </summary>
        private SettingsManager myParentManager;

        /// <summary>
        /// This is the name of this setting as shown on the Settings tab.
        /// </summary>
        private string settingName;

        /// <summary>
        /// State of the Debug mode check box.
        /// </summary>
        private bool debugMode;

        /// <summary>
        /// State of the Debug OneX mode.
        /// </summary>
        private bool debugOneXMode;

        /// <summary>
        /// Notify when something changes.
        /// </summary>
        private PropertyChangedEventHandler onPropertyChanged;

        /// <summary>
        /// This is the command for when a user wants to report an issue.
        /// </summary>
        private RelayCommand reportIssueCommand;

        /// <summary>
        /// Current email event handler.
        /// </summary>
        private EmailMessage emailHandler;

        /// <summary>
        /// This is the current addin log folder needed to create ZIP package.
        /// </summary>
        private string addinLogFolder;

        /// <summary>
        /// This is the current oneX log folder needed to create ZIP package.
        /// </summary>
        private string oneXLogFolder;

        /// <summary>
        /// Flag to show that a message has been sent out but not yet confirmed to be sent yet.
        /// </summary>
        private bool isIssueReportingInProgress;

        /// <summary>
        /// This is the body of the e-mail that pops up to send someone the zipped log files.
        /// </summary>
        private readonly string body;

        /// <summary>
        /// This is the string that is shown as the subject of the e-mail that pops up to send someone the zipped log files.
        /// </summary>
        private string subject;

        /// <summary>
        /// E-Mail address where help related emails are to be sent.
        /// </summary>
        private string contactEmailAddress;

        /// <summary>
        /// This is the path to the current directory on the local file system where the log files are.
        /// </summary>
        private string supportDir;

        /// <summary>
        /// Indicate if the directory exists.
        /// </summary>
        private bool canReport;

        /// <summary>
        /// Indicate the setting form needs updating.
        /// </summary>
        private bool needUpdate;

        /// <summary>
        /// Starting point of mouse drag to copy the contact address.
        /// </summary>
        private Point startPoint;

        #endregion Private Fields
        private bool isOneXEnabled = true;

        /// <summary>
        /// This object is used when sending emails.  This object is used for synchronization
        /// to pass data to the UI thread.
        /// </summary>
        private object lockObject = new object();

        public SupportSetting(ILanguageManager langMgr, IConfigurationDataManager configDataMgr, SettingsManager prtManager)
        {
            // Set the configuration data manager.
            myConfigurationDataManager = configDataMgr;

            // Get the Log folders.
            oneXLogFolder = myConfigurationDataManager.OneXLogPath;
            addinLogFolder = Logger.LogDir;

            // Set the language manager.
            myLanguageManager = langMgr;

            // Set the parent manager.
            myParentManager = prtManager;

            // Set the name of this SettingControl.
            settingName = myLanguageManager.GetDisplayText("String_SupportSetting");

            // These config file references must come before the InitializeComponent() call -- the Bindings in the XAML file must have these fields already configured.
            DebugMode = myConfigurationDataManager.isInDebugMode();
            DebugOneXMode = myConfigurationDataManager.IsOneXInDebugMode;

            // Set the support directory for the ZIP file.
            supportDir = myConfigurationDataManager.GetAddinSupportDirectory;

            // Create the Plugin support directory if it does not already exist.
            canReport = Utilities.CreateDirectoryIfNeeded(supportDir);

            // Set the email handler.
            emailHandler = configDataMgr.EmailHandler;

            // body and subject are set only when a mail client is valid, and otherwise stay null.
            // Completed is subscribed only then too, so EmailCompleted never runs without a mail
            // client.
            if (myConfigurationDataManager.HasValidMailClient)
            {
                // Set the contact address so the user can select the text and copy to the clipboard
                // to paste into a browser instance.
                contactEmailAddress = myConfigurationDataManager.SupportEmailAddress;
                body = string.Format(myLanguageManager.GetDisplayText("String_ReportProblem_Body"), Environment.NewLine);
                subject = myLanguageManager.GetDisplayText("String_ReportProblem_Subject");

                // Set up the event to fire off when the mail is sent.
                emailHandler.Completed += this.EmailCompleted;
            }

            InitializeComponent();

            // The provider type is compared case-insensitively through its lower-cased name. For
            // "rest" and "iporest", oneX debug levels are left untouched on save and undo, and
            // oneX folders are not zipped. isOneXEnabled starts as true.
            if (myConfigurationDataManager.ActiveProviderType.ToString().ToLower().Equals("rest") || myConfigurationDataManager.ActiveProviderType.ToString().ToLower().Equals("iporest"))
            {
                this.isOneXEnabled = false;
            }

            // No pending GUI restore at start.
            this.needUpdate = false;
        }

        #region Public Properties

        /// <summary>
        /// Gets supported settings name for Settings tab.
        /// </summary>
        public string SettingName
        {
            get { return settingName; }
        }

        /// <summary>
        /// Validate the data provided is valid on behalf of the setting.  Returns a boolean value indicating whether
        /// validation has succeeded.
        /// </summary>
        public bool ValidateChanges(SettingsWindow window)
        {
           return true;
        }

        /// <summary>
        /// Save changes to settings made on the tab.
        /// </summary>
        public bool SaveChanges()
        { // SaveChanges()
            StringStringDictionary dict = new StringStringDictionary();
            bool returnCode = true;

            // Only receive the event when the values are different.
            if (!debugMode.Equals(myConfigurationDataManager.isInDebugMode()))
            {
                // Change the Debug Mode. Always log the addin log.
                myConfigurationDataManager.ChangeDebugMode(debugMode);

                // Check if OneX is enabled, this is to avoid the log cpu usage and memory impact.
                if (isOneXEnabled)
                {
                    // oneX debug mode follows the add-in debug mode. The oneX levels are written
                    // only when they differ from the stored oneX state.
                    DebugOneXMode = debugMode;
                    if (DebugOneXMode != myConfigurationDataManager.IsOneXInDebugMode)
                    {
                        // Now set all the values in the dictionary.
                        if (DebugOneXMode)
                        {
                            // Sets localLog to LogLevel 6, this is to get SIP messages.
                            dict.Add("LocalLogLevel", "6");
                            dict.Add("LocalCategoryList", "ALL,");

                            // Sets AVAudioManager log to LogLevel 6, this is to get audio related logs.
                            dict.Add("AudioLogLevel", "6");
                            dict.Add("AudioCategoryList", "TRACE,API,DEBUG,");

                            // Sets VideoAdaptor to LogLevel 6, this is to get video related logs.
                            dict.Add("VideoAdaptorLogLevel", "6");
                            dict.Add("VideoAdaptorLogSelectedCategories", "TRACE,API,DEBUG,");
                        }
                        else
                        {
                            // Remove localLog
                            dict.Add("LocalLogLevel", "3");
                            dict.Add("LocalCategoryList", string.Empty);

                            // Remove AVAudioManager log
                            dict.Add("AudioLogLevel", "3");
                            dict.Add("AudioCategoryList", string.Empty);

                            // Remove VideoAdaptor log.
                            dict.Add("VideoAdaptorLogLevel", "0");
                            dict.Add("VideoAdaptorLogSelectedCategories", string.Empty);
                        }

                        // Only this call can make SaveChanges return false. The add-in debug mode
                        // has already been changed by then, whatever this returns.
                        returnCode = myParentManager.SetOneXDebugSettings(dict);
                    }
                }
            }

            // If sending email fails and the support directory needs updated
            if (this.needUpdate)
            {
                // Restore the GUI
                this.RestoreGUIForEMailProblem();

                // Clear the flag.
                this.needUpdate = false;
            }

            return returnCode;
        }

        /// <summary>
        /// Undo changes on the tab.
        /// </summary>
        public void UndoChanges()
        {
            // DebugMode raises no PropertyChanged, so the reset is announced here to update the
            // check box.
            DebugMode = myConfigurationDataManager.isInDebugMode();
            OnPropertyChanged("DebugMode");
            if (isOneXEnabled)
            {
                DebugOneXMode = myConfigurationDataManager.IsOneXInDebugMode;
            }

            // If sending email fails and the support directory needs updated
            if (this.needUpdate)
            {
                // Restore the GUI
                this.RestoreGUIForEMailProblem();

                // Clear the flag.
                this.needUpdate = false;
            }
        }

        /// <summary>
        /// Gets or sets state of the Debug mode check box.
        /// </summary>
        public bool DebugMode
        { // debugModeEnabled
            get { return debugMode; }
            set { debugMode = value; }
        } // debugModeEnabled

        /// <summary>
        /// Gets or sets state of the Debug OneX mode check box.
        /// </summary>
        public bool DebugOneXMode
        { // DebugOneXMode
            get { return debugOneXMode; }
            set { debugOneXMode = value; }
        } // DebugOneXMode

        /// <summary>
        /// Gets text for the label of the Enable Debug Mode in the supported language.
        /// </summary>
        public string EnableDebugModeLabel
        { // EnableDebugModeLabel
            get { return myLanguageManager.GetDisplayText("String_EnableDebugModeLabel"); }
        } // EnableDebugModeLabel

        /// <summary>
        /// Gets the contact e-mail address.
        /// </summary>
        public string ContactEmailLabel
        { // ContactEmailLabel
            get { return contactEmailAddress; }
        } // ContactEmailLabel

        /// <summary>
        /// Gets text for the Email label in the supported language.
        /// </summary>
        public string SupportEmailLabel
        { // SupportEmailLabel
            get
            {
                // Use the contact label if the email address is set.
                if (!string.IsNullOrEmpty(contactEmailAddress))
                {
                    return myLanguageManager.GetDisplayText("String_ContactEmailLabel");
                }

                // With no contact address the label area shows a warning instead of a contact
                // caption.
                return myLanguageManager.GetDisplayText("String_WarnNoEmailClient");
            }
        } // SupportEmailLabel

        /// <summary>
        /// Gets text for the text on the Send Button.
        /// </summary>
        public string SendButtonText
        { // SendButtonText
            get
            {
                if (myConfigurationDataManager.HasValidMailClient)
                {
                    return myLanguageManager.GetDisplayText("String_SupportSend");
                }

                return myLanguageManager.GetDisplayText("String_CreateLogZipFile");
            }
        } // SendButtonText

        /// <summary>
        /// Gets or sets text explaining the send button in the supported language.
        /// </summary>
        public string SendButtonExplainText
        { // SendButtonToolTipText
            get
            {
                if (myConfigurationDataManager.HasValidMailClient)
                {
                    return myLanguageManager.GetDisplayText("String_SupportSendExplain");
                }

                return myLanguageManager.GetDisplayText("String_SupportZipExplain");
            }
            set
            {
                // Assigning Text directly replaces the OneWay binding on txtbkExplain. From then
                // on its text comes only from this setter.
                this.txtbkExplain.Text = value;
                this.OnPropertyChanged("SendButtonExplainText");
            }
        } // SendButtonToolTipText

        public string ZipFileDirectory
        {
            get
            {
                // The folder is shown only without a mail client, because the zip is then kept
                // locally instead of being attached.
                if (myConfigurationDataManager.HasValidMailClient)
                {
                    return string.Empty;
                }
                else
                {
                    return supportDir;
                }
            }

            set
            {
                // Like SendButtonExplainText, this replaces the OneWay binding on txtbkZipDir.
                this.txtbkZipDir.Text = value;
                this.OnPropertyChanged("ZipFileDirectory");
            }
        }

        #endregion

        #region event handler

        /// <summary>
        /// Report issue to support
        /// </summary>
        private void ReportIssue()
        {
            // Set the flag to show a message was sent yet not confirmed.
            IsIssueReportingInProgress = true;

            // While a mail window is already open nothing happens. The pending flag set above
            // stays true until Completed fires.
            if (!emailHandler.IsOpen)
            {
                if (System.IO.Directory.Exists(this.supportDir))
                {
                    // Create zip package for log files
                    string packageName;

                    // This is an empty string when no log folder existed or zipping failed, and it
                    // is passed on as it is.
                    packageName = this.ZipDebugLogs();

                    if (myConfigurationDataManager.HasValidMailClient)
                    {
                        // Send email or send the log ZIP package
                        emailHandler.Create(this.contactEmailAddress, this.subject, this.body, packageName);
                    }
                    else
                    {
                        // Without a mail client the zip is only saved in supportDir, so there is
                        // nothing to wait for and the button is released at once.
                        IsIssueReportingInProgress = false;
                    }

                    // canReport is re-checked on every click against the current existence of
                    // supportDir.
                    this.canReport = true;
                }
                else
                {
                    IsIssueReportingInProgress = false;
                    this.canReport = false;

                    Logger.Debug(LOGTAG + " The support directory does not exist.");
                } // support directory does not exist
            }
        }

        /// <summary>
        /// Zip Log files for oneX and IPOS ,and copy to support directory
        /// </summary>
        /// <returns>zipped file name if success otherwise empty string</returns>
        private string ZipDebugLogs()
        {
            // Create a file for the Zip file in the support directory.
            string packageName = string.Format(CultureInfo.CurrentUICulture, "log_files_{0}.zip", DateTime.Now.ToString("s", CultureInfo.CurrentCulture).Replace(':', '-'));
            // The "s" format gives yyyy-MM-ddTHH:mm:ss. The colons become '-' because ':' is not
            // allowed in Windows file names, giving log_files_yyyy-MM-ddTHH-mm-ssZ-free names like
            // log_files_yyyy-MM-ddTHH-mm-ss.zip. Two clicks within the same second produce the
            // same name.
            string targetFilePath = Path.Combine(this.supportDir, packageName);

            List<string> logFiles = new List<string>();

            // Get the addin log folder.
            if (System.IO.Directory.Exists(this.addinLogFolder))
            {
                logFiles.Add(this.addinLogFolder);
            }

            // Get the oneX log folder.
            if (System.IO.Directory.Exists(this.oneXLogFolder))
            {
                // oneX folders are included only when oneX is enabled and its log folder exists.
                // The data path is added together with the log folder.
                if (this.isOneXEnabled)
                {
                    logFiles.Add(this.oneXLogFolder);

                    // Get the al and ec folders
                    logFiles.Add(myConfigurationDataManager.OneXDataPath);
                }
            }
            else
            {
                // The oneX directory doesn't exist.
                Logger.Debug(LOGTAG + " The oneX log directory does not exist.");
            }

            // The zip is attempted only when at least one folder was found. Otherwise, or on
            // failure, the result is an empty string.
            if (logFiles.Count > 0 && Utilities.ZipDirectories(logFiles, targetFilePath))
            {
                // Return the targetFilePath location.
                return targetFilePath;
            }
            else
            {
                return string.Empty;
            }

        } //// ZipDebugLogs()

        protected void OnPropertyChanged(string name)
        {
            if (onPropertyChanged != null)
            {
                onPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// This is the delegate for the event raised when email is sent.
        /// </summary>
        /// <param name="sender">Object sender creating the event</param>
        /// <param name="e">EventArgs</param>
        private void EmailCompleted(object sender, EventArgs e)
        { // EmailCompleted()
            // Serialises completion callbacks around needUpdate.
            lock (this.lockObject)
            { // lock

                EmailMessage email = sender as EmailMessage;

                Logger.Debug(LOGTAG + " The Last Error is " + this.emailHandler.LastError.ToString());

                if (email.LastError == 2)
                {
                    // The failure text and colour are changed on txtbkExplain, which belongs to
                    // the UI thread, so the update is queued to the dispatcher at Send priority
                    // rather than run here.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => this.UpdateGUIForEMailFailure()), DispatcherPriority.Send);

                    // Set the flag.
                    this.needUpdate = true;
                }
            }

            // Reset flag once user is aware of the issue
            IsIssueReportingInProgress = false;
        } // EmailCompleted()

        /// <summary>
        /// Gets or sets a value indicating whether issue reporting is in progress
        /// </summary>
        public bool IsIssueReportingInProgress
        {
            // The getter does not return the stored flag. It answers whether the send button may
            // be clicked, because it is bound to IsEnabled. It is true only when canReport is set
            // and no report is pending, and false whenever canReport is false.
            get
            {
                if (canReport)
                {
                    return !isIssueReportingInProgress;
                }
                else
                {
                    return canReport;
                }
            }

            set
            {
                // A notification is raised only when the pending flag itself changes. A change to
                // canReport alone is not announced, so the button state refreshes only on the next
                // change of this flag.
                if (isIssueReportingInProgress != value)
                {
                    isIssueReportingInProgress = value;
                    OnPropertyChanged("IsIssueReportingInProgress");
                }
            }
        }

        /// <summary>
        /// Gets command to report an issue.
        /// </summary>
        public ICommand ReportIssueCommand
        {
            get
            {
                if (this.reportIssueCommand == null)
                {
                    // Created once on first access. CanExecute is always true, and whether the
                    // button can be clicked is governed by the IsEnabled binding instead.
                    this.reportIssueCommand = new RelayCommand(param => this.ReportIssue(), param => true);
                }

                return this.reportIssueCommand;
            }
        }

        #endregion event handler

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add. Delegate.Combine builds a new delegate, and CompareExchange
                // installs it only if onPropertyChanged still holds the instance read here.
                // Otherwise the loop retries with the newer value, so concurrent subscribers are
                // not lost.
                PropertyChangedEventHandler handler = onPropertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)System.Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref onPropertyChanged, combined, assumed);
                } while (handler != assumed);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove, so a concurrent add or remove is
                // not overwritten.
                PropertyChangedEventHandler handler = onPropertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler removed = (PropertyChangedEventHandler)System.Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref onPropertyChanged, removed, assumed);
                } while (handler != assumed);
            }
        }
        #region public method

        #region Private Methods
        /// <summary>
        /// This method is not part of the interface, since users will want to call this directly when e911 enabled flag changes.
        /// </summary>
        /// <param name="advancedSettingsEnabled">Indicates whether or not to turn on the ability to set Debug Mode</param>
        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        { // EnableAdvancedSettings()
            // Do nothing.
        } // EnableAdvancedSettings()
    
        /// <summary>
        /// This method is used to respond to the check box event.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The RoutedEventArgs argument</param>
        protected void EnableDebugChecked(object sender, RoutedEventArgs e)
        { // EnableDebugChecked()
            // Update the change in the settings manager (which will use this to update necessary GUI elements elsewhere in the app)
            myParentManager.EnableAdvancedSettings(true);
        } // EnableDebugChecked()

        /// <summary>
        /// This method is used to respond to the check box event.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The RoutedEventArgs argument</param>
        protected void EnableDebugUnchecked(object sender, RoutedEventArgs e)
        { // EnableDebugUnchecked()
            // Unlike the Checked handler, this acts only for a CheckBox with content.
            if (sender is System.Windows.Controls.CheckBox)
            {
                System.Windows.Controls.CheckBox checkbox = (System.Windows.Controls.CheckBox)sender;

                if (checkbox.Content != null)
                {
                    // Update the change in the settings manager (which will use this to update necessary GUI elements
                    // elsewhere in the app
                    myParentManager.EnableAdvancedSettings(false);
                }
            }
        } // EnableDebugUnchecked()

        /// <summary>
        /// Called to perform any necessary operations after a user Clicks the tab to display the setting.  In this
        /// particular tab, this method is just a stub.
        /// </summary>
        public void PerformPostDisplayOperations()
        {
            // Do nothing.
        }

        /// <summary>
        /// This is used to perform cleanup like event unsubscription from email client.
        /// </summary>
        public void UnloadSupportSetting()
        {
            if (this.emailHandler != null)
            {
                // Remove the email event handler.
                this.emailHandler.Completed -= this.EmailCompleted;

                // After unloading, emailHandler is null.
                this.emailHandler = null;
            }
        }

        #endregion Public Methods

        #region Drag And Drop

        /// <summary>
        /// Flag the start position of the mouse click.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">Mouse button event.</param>
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           // Both handlers use GetPosition(null), so the start point and the current point share
           // the same reference and their difference is a true distance.
           this.startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Mouse moving handler to initiate a drag when necessary.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">Mouse event.</param>
        private void TextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = this.startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed && !string.IsNullOrEmpty(this.contactEmailAddress))
            {
                // The drag starts only past the system drag threshold, so a plain click on the
                // address does not begin a drag.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Start Drag operation.
                    DataObject dragData = new DataObject(this.contactEmailAddress);
                    // DoDragDrop blocks until the drop finishes or is cancelled.
                    DragDrop.DoDragDrop(this.txtContact, dragData, DragDropEffects.Move);
                }
            }
        }
        #endregion

        /// <summary>
        /// Called when an email fails to launch
        /// </summary>
        private void UpdateGUIForEMailFailure()
        {
            this.SendButtonExplainText = myLanguageManager.GetDisplayText("String_WarnEmailNotWorking");
            this.txtbkExplain.Foreground = new SolidColorBrush(Colors.Red);

            this.ZipFileDirectory = this.supportDir;
        }

        /// <summary>
        /// Called when an email fails to launch and is retried later when the user saves.
        /// </summary>
        private void RestoreGUIForEMailProblem()
        {
            // The normal text is restored only when a mail client is valid. Otherwise the failure
            // text stays.
            if (myConfigurationDataManager.HasValidMailClient)
            {
                this.SendButtonExplainText = myLanguageManager.GetDisplayText("String_SupportSendExplain");
                // Undoes the red foreground set on failure.
                this.txtbkExplain.Foreground = new SolidColorBrush(Colors.Black);

                this.ZipFileDirectory = string.Empty;
            }
        }

        #endregion
    }
}
