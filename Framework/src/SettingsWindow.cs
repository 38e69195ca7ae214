/*
 * Runs a settings dialog and also defines a contact dictionary whose text form lists its entries.
 * The constructor localizes the button labels and finds a help folder for the current UI culture,
 * falling back to en-US. If that folder lacks index.html, it is filled from a zip package found in
 * it. Once the window's handle exists, the settings list is hooked up and its first page is shown.
 * Changing pages and pressing OK both require the current page to validate, and any close that is
 * not a successful OK cancels the pending changes through the settings manager. The static REST
 * and MOC flags are set by each constructor and read by the static HelpFilePath.
 */
namespace Framework
{
    using Microsoft.VisualBasic;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Ports;
    using System.IO.Packaging;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Markup;

    /// <summary>
    /// Dictionary whose ToString renders every entry as key='value'; or, when empty, a fixed
    /// message.
    /// </summary>
    public class ContactDictionary : Dictionary<AddinURI, IContact>
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Count == 0)
            {
                return "The contact list is empty. ";
            }
            // Each entry ends with "; ", so two entries give "a='x'; b='y'; " with the trailing
            // separator kept.
            foreach (KeyValuePair<AddinURI, IContact> pair in this)
            {
                sb.Append(pair.Key.ToString()).Append("='").Append(pair.Value.ToString()).Append("'; ");
            }
            return sb.ToString();
        }
    }

    public partial class SettingsWindow : Window, IComponentConnector, IStyleConnector
    {
        private const string LOGTAG = "SettingsWindow: ";
        private WindowInteropHelper thisHandle;
        private SettingsManager mySettingsManager;
        protected ILanguageManager myLanguageManager;
        protected IPopupManager myPopupManager;
        protected IUserOptionsPaneManager myUserOptionsPaneManager;
        private bool okButtonClicked = false;
        private string helpFilePath;
        /// <summary>
        /// Both flags are static, so the last constructed window's values decide which help folder
        /// any later HelpFilePath call uses.
        /// </summary>
        private static bool isRESTCS1KActive = false;
        private static bool isForMoc = false;
        private static char[] invalidChars = Path.GetInvalidFileNameChars();
        private static string defaultLocale = "en-US";
        /// <summary>
        /// Folder of the executing assembly, and the root under which every help folder is built.
        /// </summary>
        private static string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private static bool focusHandlersRegistered = false;

        public ISetting CurrentSelection { get; set; }

        public SettingsWindow(SettingsManager settingsManager, ILanguageManager languageManager, IPopupManager popupManager, IUserOptionsPaneManager userOptionsPaneManager)
        {
            this.mySettingsManager = settingsManager;
            this.myLanguageManager = languageManager;
            this.myPopupManager = popupManager;
            this.myUserOptionsPaneManager = userOptionsPaneManager;
            this.InitializeComponent();
            // Class handlers apply to every TextBox and PasswordBox in the application, not only
            // this window. With handledEventsToo set to true, they run even when another handler
            // marked focus as handled.
            // They cannot be removed, so they are registered once and hold no window.
            if (!focusHandlersRegistered)
            {
                focusHandlersRegistered = true;
                EventManager.RegisterClassHandler(typeof(TextBox), Control.GotKeyboardFocusEvent, new RoutedEventHandler(HandleGotFocusEvent), true);
                EventManager.RegisterClassHandler(typeof(PasswordBox), Control.GotKeyboardFocusEvent, new RoutedEventHandler(HandleGotFocusEvent), true);
            }
            this.OKButton.Content = this.myLanguageManager.GetDisplayText("String_OKButtonLabel");
            this.CancelButton.Content = this.myLanguageManager.GetDisplayText("String_CancelButtonLabel");
            this.HelpButton.Content = this.myLanguageManager.GetDisplayText("String_HelpButtonLabel");
            this.Title = this.myLanguageManager.GetDisplayText("String_UserOptionSettings");
            // These flags must be set before HelpFilePath runs below, because they choose between
            // the resthelp and help folders.
            isRESTCS1KActive = this.mySettingsManager.IsRESTActiveProvider;
            isForMoc = this.mySettingsManager.IsForMOC;
            if (HtmlViewerExists())
            {
                string item = this.myLanguageManager.CurrentUICultureName;
                this.helpFilePath = HelpFilePath(item);
                // Retries with en-US only when the localized lookup failed and the culture was not
                // already en-US, so the same folder is never searched twice.
                if (string.IsNullOrEmpty(this.helpFilePath) && (item != defaultLocale))
                {
                    this.helpFilePath = HelpFilePath(defaultLocale);
                }
            }
            else
            {
                Logger.UpdateLogFile("SettingsWindow: Viewer for .html files not defined, unable to launch help");
            }
            // Reached both when no help folder was found and when no .html viewer is registered,
            // since helpFilePath then stays null.
            if (string.IsNullOrEmpty(this.helpFilePath))
            {
                this.myPopupManager.ShowErrorMsg(this, this.myLanguageManager.GetDisplayText("String_HelpUnavailable"));
                this.HelpButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only checks that a .html key exists under HKEY_CLASSES_ROOT, not what program it names.
        /// </summary>
        public static bool HtmlViewerExists()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(".html"))
            {
                return (key != null);
            }
        }

        /// <summary>
        /// Cuts the locale to its first two characters when it has a hyphen and is not pt-BR, zh-CN
        /// or any name containing "en". For example, "fr-FR" becomes "fr", while "pt-BR", "en-GB"
        /// and "de" are returned unchanged. The checks are case-sensitive substring matches.
        /// </summary>
        public static string NormanizeLocaleFormat(string locale)
        {
            if (!locale.Contains("pt-BR") && !locale.Contains("zh-CN") && !locale.Contains("en") && locale.Contains("-"))
            {
                return locale.Substring(0, 2);
            }
            return locale;
        }

        /// <summary>
        /// Returns the help folder path with a trailing backslash, or null on any failure. For
        /// example, "fr-FR" without REST maps to baseDir\fr\help\, and "en-US" maps to
        /// baseDir\help\ with no locale level.
        /// </summary>
        public static string HelpFilePath(string locale)
        {
            string tempFileDir = string.Empty;
            const long minSize = 500000;
            string Locale = NormanizeLocaleFormat(locale);
            if (isRESTCS1KActive && isForMoc)
                tempFileDir = baseDir +@"\"+ (Locale == defaultLocale ? string.Empty : Locale + @"\") + @"resthelp\";        
            else
                tempFileDir = baseDir +@"\"+ (Locale == defaultLocale ? string.Empty : Locale + @"\") + @"help\" ;
            try
            {
                if (Directory.Exists(tempFileDir))
                {
                    Logger.Debug("SettingsWindow: Found Help sets directory.");
                    // An existing index.html means the help is already unpacked, so the folder is
                    // returned without extracting anything.
                    if (File.Exists(tempFileDir + "index.html"))
                    {
                        return tempFileDir;
                    }
                    var sourceFile = string.Empty;
                    // The first file matching one of the three prefixes with a .zip extension, in
                    // enumeration order, is used, and any others are ignored.
                    foreach (FileInfo file in new DirectoryInfo(tempFileDir).GetFiles())
                    {
                        var fileName = file.Name;
                        if ((fileName.StartsWith("NN10850") && fileName.EndsWith(".zip")) ||
                            (fileName.StartsWith("02-604123") && fileName.EndsWith(".zip")) ||
                            (fileName.StartsWith("02-604138") && fileName.EndsWith(".zip")))
                        {
                            sourceFile = tempFileDir + fileName;
                            break;
                        }
                    }
                    // sourceFile is still empty when nothing matched, and File.Exists returns
                    // false for an empty path, so control falls through to the "not found" log.
                    if (File.Exists(sourceFile))
                    {
                        // The first two characters of baseDir give the drive, such as "C:". The
                        // 500000-byte minimum is a fixed threshold and is not compared with the
                        // archive's size.
                        var freeSpace = new DriveInfo(baseDir.Substring(0, 2)).AvailableFreeSpace;
                        if (freeSpace >= minSize)
                        {
                            // Opens the zip as a System.IO.Packaging package and writes each part
                            // into the help folder as a flat file named from its URI.
                            using (var package = Package.Open(sourceFile, FileMode.Open, FileAccess.Read))
                            {
                                foreach (var part in package.GetParts())
                                {
                                    string targetFilename = Path.Combine(tempFileDir, CreateFilenameFromUri(part.Uri));
                                    using (Stream source = part.GetStream(FileMode.Open, FileAccess.Read))
                                    using (Stream destination = File.OpenWrite(targetFilename))
                                    {
                                        // Copies the part in 4 KB chunks until Read returns 0.
                                        byte[] buffer = new byte[4 * 1024];
                                        int read;
                                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            destination.Write(buffer, 0, read);
                                        }
                                    }
                                }
                            }
                            return tempFileDir;
                        }
                        else
                        {
                            Logger.UpdateLogFile($"SettingsWindow: Insufficient free space to install help files; free={freeSpace}; path={tempFileDir}");
                        }
                    }
                }
                // Logged when the folder is missing, when no matching zip exists, or when free
                // space is too low.
                Logger.UpdateLogFile("SettingsWindow: Help files not found; path=" + tempFileDir);
            }
            catch (OutOfMemoryException) { throw; }
            catch (Exception exc)
            {
                // Any failure other than out-of-memory is logged and turned into a null result;
                // out-of-memory is rethrown above.
                Logger.UpdateLogFile($"SettingsWindow: Failed to install help files; path={tempFileDir}\n{exc}");
            }
            return null;
        }

        /// <summary>
        /// Strips leading slashes and replaces each character not allowed in file names with '_'.
        /// Because '/' is among those characters on Windows, "/images/a.png" becomes
        /// "images_a.png", so nested parts land in one folder.
        /// </summary>
        private static string CreateFilenameFromUri(Uri uri)
        {
            string cleaned_uri = uri.OriginalString.TrimStart('/');
            StringBuilder filename = new StringBuilder(cleaned_uri.Length);
            foreach (char letter in cleaned_uri)
            {
                filename.Append(Array.IndexOf(invalidChars, letter) < 0 ? letter : '_');
            }
            return filename.ToString();
        }

        public SettingsManager MySettingsManager
        {
            get
            {
                return this.mySettingsManager;
            }
            set
            {
                this.mySettingsManager = value;
            }
        }

        /// <summary>
        /// Any close other than a successful OK discards the pending changes, including Cancel, the
        /// title bar button and the option pane closing.
        /// </summary>
        protected virtual void Settings_Closing(object sender, CancelEventArgs e)
        {
            if (!this.okButtonClicked)
            {
                this.mySettingsManager.CancelSettingChanges();
            }
        }

        protected virtual void Settings_Unloaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("SettingsWindow:  Settings_Unloaded");
            // Removal with a new delegate works because delegates with the same target and method
            // compare equal, which matches the subscriptions made in Settings_SourceInitialized.
            this.myUserOptionsPaneManager.GetUserOptionsPane().Closed -= new EventHandler(this.OptionPane_Closed);
            this.AvailableSettings.SelectionChanged -= new SelectionChangedEventHandler(this.AvailableSettings_SelectionChanged);
        }

        protected virtual void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the page validation and the save must succeed. The flag is set before Close so
            // that Settings_Closing does not cancel what was just saved.
            if (this.CurrentSelection.ValidateChanges(this) && this.mySettingsManager.SaveSettingChanges())
            {
                this.okButtonClicked = true;
                base.Close();
            }
        }

        protected virtual void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        protected virtual void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (Process.Start(@"file:///" + this.helpFilePath + "index.html"))
                    Logger.Debug(@"SettingsWindow: Help page loaded." + @"file:///" + this.helpFilePath + "index.html");
            }
            catch (OutOfMemoryException) { throw; }
            catch (Exception exc)
            {
                Logger.UpdateLogFile($"SettingsWindow: HelpButton_Click; path={this.helpFilePath}\n{exc}");
                this.myPopupManager.ShowErrorMsg(this, this.myLanguageManager.GetDisplayText("String_HelpUnavailable"));
            }
        }

        public virtual void Settings_SourceInitialized(object sender, EventArgs e)
        {
            // Clearing CurrentSelection first makes the first selection change skip validation.
            // The handler is attached before SelectedIndex is set to 0, so that change navigates
            // to the first page and runs its post-display operations.
            this.CurrentSelection = null;         
            this.thisHandle = new WindowInteropHelper(this);
            // The window handle exists only from SourceInitialized on, so the settings manager
            // gets it here rather than in the constructor.
            this.mySettingsManager.BarHandle = this.thisHandle.Handle;
            this.mySettingsManager.SettingsManager_SourceInitialized(sender, e);
            this.AvailableSettings.SelectionChanged += new SelectionChangedEventHandler(this.AvailableSettings_SelectionChanged);
            this.AvailableSettings.SelectedIndex = 0;
            this.myUserOptionsPaneManager.GetUserOptionsPane().Closed += new EventHandler(this.OptionPane_Closed);
        }

        public virtual void OptionPane_Closed(object sender, EventArgs e)
        {
            Logger.Debug("SettingsWindow: Closing setting window since Option pane closed");
            base.Close();
        }

        private void AvailableSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedItem raises this event again. In that nested call SelectedItem
            // equals CurrentSelection, so the else branch navigates to the same page again. The
            // RemovedItems check skips validation when nothing was deselected.
            ListBox myListbox = (ListBox) sender;
            // If the current page's changes are not valid, keep it selected
            if (((this.CurrentSelection != null) && (myListbox.SelectedItem != this.CurrentSelection)) && (((e.RemovedItems != null) && (e.RemovedItems.Count > 0)) && !this.CurrentSelection.ValidateChanges(this)))
            {
                myListbox.SelectedItem = this.CurrentSelection;
            }
            else
            {
                this.CurrentSelection = (ISetting) myListbox.SelectedItem;
                this.SettingFrame.NavigationService.Navigate(this.CurrentSelection);
                this.CurrentSelection.PerformPostDisplayOperations();
            }
        }

        /// <summary>
        /// Has no body, so selection changes in this and the next three device and bit-rate boxes
        /// do nothing in this window.
        /// </summary>
        private void AvailablePlayBackDevicesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void AvailableRecordDevicesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void AvailableCameraDevicesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void AvailableVideoBitRates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public bool ShowErrorMsgDialog(string messageId)
        {
            // Shows a message with only an OK button and reports whether OK was the answer.
            return ShowErrorMsgDialog(messageId, MessageBoxButton.OK, MessageBoxResult.OK);
        }

        public bool ShowErrorMsgDialog(string messageId, MessageBoxButton button, MessageBoxResult expected)
        {
            // The text is looked up by messageId, and the result is true only when the popup's
            // result equals the expected button.
            return (this.myPopupManager.ShowErrorMsgDialog(this, this.myLanguageManager.GetDisplayText(messageId), button) == expected);
        }

        /// <summary>
        /// Selects all text when a text or password box gets keyboard focus, so typing replaces the
        /// old contents.
        /// </summary>
        private static void HandleGotFocusEvent(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
            else if (sender is PasswordBox)
            {
                (sender as PasswordBox).SelectAll();
            }
        }
    }
}
