using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The options pane docked under the Lync main window: the mode (computer, phone,
    /// telecommuter) and the switch between them, call forwarding for the mode in use, the
    /// settings, and the progress of starting, switching and recovering. Through the
    /// LyncNativeMainWindowMonitor it creates, it shows the phone button beside the contact
    /// selected in the Lync contact list; the button opens that contact's numbers to call.
    /// </summary>
    public partial class LyncUserOptionsPane : Window, IUserOptionsPane
    {
        private const string LOGTAG = "LyncUserOptionsPane: ";

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        private IBootstrapper myBootstrapper;
        private IConfigurationDataManager myConfigurationDataManager;
        private ILanguageManager myLanguageManager;
        private IImageStore myImageStore;
        private IClientManager myClientManager;
        private LyncNativeMainWindowMonitor mainWindowMonitor;
        private DispatcherTimer followTimer;
        private SettingsWindow settingsWindow;
        private ContactCard contactCard;
        private IContact selectedContact;
        /// <summary>
        /// Where the phone button is, in screen pixels.
        /// </summary>
        private Rect phoneButtonPos;
        private IntPtr mocHandle = IntPtr.Zero;
        private string currentMode = "phone";
        /// <summary>
        /// For the rest and iporest providers: where forwarding is set, and the forwarding in
        /// force, which a cancel deletes.
        /// </summary>
        private string forwardsHref;
        private string forwardHref;
        private bool callForwarded;
        private bool isClosed;

        public LyncUserOptionsPane(IBootstrapper bootstrapper)
        {
            myBootstrapper = bootstrapper;
            myConfigurationDataManager = bootstrapper.ConfigurationDataManager;
            myLanguageManager = bootstrapper.LanguageManager;
            myImageStore = bootstrapper.ImageStore;
            myClientManager = bootstrapper.ClientManager;
            InitializeComponent();

            LogoImage.Source = myImageStore.GaldeviaLogImage;
            SettingsButtonImage.Source = myImageStore.SettingsImage;
            SettingsButton.ToolTip = myLanguageManager.GetDisplayText("String_UserOptionSettings");

            followTimer = new DispatcherTimer();
            followTimer.Interval = TimeSpan.FromMilliseconds(500);
            followTimer.Tick += new EventHandler(followTimer_Tick);
        }

        #region IUserOptionsPane

        public IntPtr OptionPaneHandle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        /// <summary>
        /// Shows the pane under the Lync main window; the modes appear once the provider is
        /// enabled (UpdateOptionPane).
        /// </summary>
        public void enable(string mode)
        {
            Logger.Debug(LOGTAG + "enable " + mode);
            currentMode = DeviceTypeOf(mode);
            ModePanel.Visibility = Visibility.Collapsed;
            ProgressPanel.Visibility = Visibility.Collapsed;
            FollowClientWindow();
            followTimer.Start();
        }

        /// <summary>
        /// The settings window closes with the pane (its OptionPane_Closed).
        /// </summary>
        public void disable()
        {
            Logger.Debug(LOGTAG + "disable");
            followTimer.Stop();
            if (mainWindowMonitor != null)
            {
                mainWindowMonitor.UnsubscribeUIAutomation();
                mainWindowMonitor = null;
            }
            HidePhoneNumberListButton();
            CloseContactCard();
            if (!isClosed)
            {
                Close();
            }
        }

        public void hide()
        {
            followTimer.Stop();
            HidePhoneNumberListButton();
            if (!isClosed)
            {
                Hide();
            }
        }

        public bool IsMocOrAddinAtTop()
        {
            IntPtr foreground = NativeMethods.GetForegroundWindow();
            return foreground != IntPtr.Zero && (foreground == mocHandle || foreground == OptionPaneHandle);
        }

        /// <summary>
        /// Switches to the provider of the mode (a device type or a provider name) off the UI
        /// thread, as the provider logs in again, and then shows the mode in use.
        /// </summary>
        public void SwitchMode(string mode, bool allowSameProvider)
        {
            PreferredDeviceManager preferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            ProviderType providerType = ProviderTypeOf(mode);
            Tel telecommuterNumber = preferredDeviceManager.SelectedTelecommuterNumber;
            Logger.UpdateLogFile(LOGTAG + "SwitchMode " + mode + " to " + providerType);

            string deviceType = DeviceTypeOf(providerType.ToString());
            string progressMsg = string.Empty;
            if (deviceType.Equals("computer"))
            {
                progressMsg = myLanguageManager.GetDisplayText("String_SettingToComputerMode");
            }
            else if (deviceType.Equals("phone"))
            {
                progressMsg = myLanguageManager.GetDisplayText("String_SettingToPhoneMode");
            }
            UpdateOptionPaneToInProgress(progressMsg, true);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                args.Result = preferredDeviceManager.SwitchPreferredDevice(providerType, telecommuterNumber, allowSameProvider);
            };
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Error != null)
                {
                    Logger.Debug(LOGTAG + "SwitchMode Exception ", args.Error);
                }
                else
                {
                    Logger.UpdateLogFile(LOGTAG + "SwitchMode to " + providerType + " result " + args.Result);
                }
                UpdateOptionPane((preferredDeviceManager.GetPreferredProvider() == null) ? currentMode : preferredDeviceManager.GetDeviceTypeByActiveProvider());
            };
            worker.RunWorkerAsync();
        }

        public void UpdateOptionPane(string mode)
        {
            ShowMode(mode);
            ShowCallForwarding();
        }

        /// <summary>
        /// A set of call forwarding waits for its result, which comes as UpdateOptionPane.
        /// </summary>
        public void UpdateOptionPaneForSetCallFwd(string mode)
        {
            ShowMode(mode);
            CallForwardButton.IsEnabled = false;
            CallForwardImage.Source = myImageStore.ForwardingImageSelected;
        }

        public void EnableCallForwardButton(string mode, bool enable)
        {
            if (DeviceTypeOf(mode).Equals(currentMode))
            {
                CallForwardButton.IsEnabled = enable;
            }
        }

        /// <summary>
        /// With bNeedRebuild the modes give way to the message until the next UpdateOptionPane;
        /// without it the message is shown beside them.
        /// </summary>
        public void UpdateOptionPaneToInProgress(string progressMsg, bool bNeedRebuild)
        {
            ProgressText.Text = progressMsg;
            ProgressPanel.Visibility = Visibility.Visible;
            if (bNeedRebuild)
            {
                TelecommuterModeButton.IsChecked = false;
                CallForwardButton.IsChecked = false;
                ModePanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// contactPos is the selected contact's row, or its own add or call button when the small
        /// phone button is on; contactListPos the visible list. Both in screen pixels.
        /// </summary>
        public void ShowPhoneNumberListButton(Rect contactPos, Rect contactListPos, IContact contact)
        {
            if (contact == null || AddinURI.IsNullOrEmpty(contact.SipUri) || !IsVisible
                || (contactListPos.Height > 0 && (contactPos.Top < contactListPos.Top || contactPos.Bottom > contactListPos.Bottom)))
            {
                HidePhoneNumberListButton();
                return;
            }
            selectedContact = contact;
            if (myConfigurationDataManager.EnableSmallPhoneIcon)
            {
                // Over the contact's own add or call button.
                PhoneNumberListButtonImage.Source = myImageStore.SmallPhoneButtonImage;
                phoneButtonPos = contactPos;
            }
            else
            {
                // A square at the right end of the contact's row.
                PhoneNumberListButtonImage.Source = myImageStore.BigPhoneButtonImage;
                phoneButtonPos = new Rect(contactPos.Right - contactPos.Height, contactPos.Top, contactPos.Height, contactPos.Height);
            }
            Matrix transform = TransformToDevice();
            PhoneNumberListButton.Width = phoneButtonPos.Width / transform.M11;
            PhoneNumberListButton.Height = phoneButtonPos.Height / transform.M22;
            PhoneNumberListButtonPopup.HorizontalOffset = phoneButtonPos.Left / transform.M11;
            PhoneNumberListButtonPopup.VerticalOffset = phoneButtonPos.Top / transform.M22;
            PhoneNumberListButtonPopup.IsOpen = true;
        }

        public void HidePhoneNumberListButton()
        {
            PhoneNumberListButtonPopup.IsOpen = false;
        }

        #endregion

        #region Modes

        /// <summary>
        /// The device type of a mode given as a device type or as a provider name, mapped as
        /// PreferredDeviceManager.GetDeviceTypeByActiveProvider maps the providers.
        /// </summary>
        private static string DeviceTypeOf(string mode)
        {
            switch ((mode ?? string.Empty).ToLower())
            {
                case "computer":
                case "cm323":
                    return "computer";
                case "telecommuter":
                    return "telecommuter";
                default:
                    return "phone";
            }
        }

        /// <summary>
        /// A configured provider name stands for itself; phone mode is the rest or iporest
        /// provider when one is configured (SwitchPreferredDevice switches to those), else cm323sc.
        /// </summary>
        private ProviderType ProviderTypeOf(string mode)
        {
            IList<ProviderType> providerTypes = myConfigurationDataManager.GetProviderTypes();
            foreach (ProviderType providerType in providerTypes)
            {
                if (providerType.ToString().Equals(mode, StringComparison.OrdinalIgnoreCase))
                {
                    return providerType;
                }
            }
            switch (DeviceTypeOf(mode))
            {
                case "computer":
                    return ProviderType.GetProviderType("cm323");
                case "telecommuter":
                    return ProviderType.GetProviderType("telecommuter");
            }
            if (providerTypes.Contains(ProviderType.GetProviderType("rest")))
            {
                return ProviderType.GetProviderType("rest");
            }
            if (providerTypes.Contains(ProviderType.GetProviderType("iporest")))
            {
                return ProviderType.GetProviderType("iporest");
            }
            return ProviderType.GetProviderType("cm323sc");
        }

        /// <summary>
        /// A button for each configured mode; the one in use shows selected.
        /// </summary>
        private void ShowMode(string mode)
        {
            currentMode = DeviceTypeOf(mode);
            ProgressPanel.Visibility = Visibility.Collapsed;
            ModePanel.Visibility = Visibility.Visible;

            IList<ProviderType> providerTypes = myConfigurationDataManager.GetProviderTypes();
            ComputerModeButton.Visibility = providerTypes.Contains(ProviderType.GetProviderType("cm323")) ? Visibility.Visible : Visibility.Collapsed;
            PhoneModeButton.Visibility = (providerTypes.Contains(ProviderType.GetProviderType("cm323sc"))
                || providerTypes.Contains(ProviderType.GetProviderType("rest"))
                || providerTypes.Contains(ProviderType.GetProviderType("iporest"))) ? Visibility.Visible : Visibility.Collapsed;
            TelecommuterModeButton.Visibility = providerTypes.Contains(ProviderType.GetProviderType("telecommuter")) ? Visibility.Visible : Visibility.Collapsed;

            ComputerModeImage.Source = currentMode.Equals("computer") ? myImageStore.UseComputerImageSelected : myImageStore.UseComputerImage;
            PhoneModeImage.Source = currentMode.Equals("phone") ? myImageStore.DeskPhoneImageSelected : myImageStore.DeskPhoneImage;
            TelecommuterModeImage.Source = currentMode.Equals("telecommuter") ? myImageStore.UseTelecommuterImageMouseDown : myImageStore.UseTelecommuterImage;
        }

        private void ComputerModeButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchMode("computer", false);
        }

        private void PhoneModeButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchMode("phone", false);
        }

        /// <summary>
        /// Telecommuter mode rings one of the numbers the user added in the settings or one of the
        /// user's own; with none the provider tells that a number is needed.
        /// </summary>
        private void TelecommuterModeButton_Checked(object sender, RoutedEventArgs e)
        {
            TelecommuterMenu.Children.Clear();
            if (myConfigurationDataManager.AvailableTelecommuterNumbers != null)
            {
                foreach (StringTel number in myConfigurationDataManager.AvailableTelecommuterNumbers)
                {
                    AddNumberItem(TelecommuterMenu, number.ToString(), number.Number, myImageStore.UseTelecommuterImage, TelecommuterNumber_Click);
                }
            }
            AddMyNumberItems(TelecommuterMenu, TelecommuterNumber_Click);
            if (TelecommuterMenu.Children.Count == 0)
            {
                TelecommuterModeButton.IsChecked = false;
                SwitchMode("telecommuter", false);
            }
        }

        /// <summary>
        /// Another number means logging in again, even when telecommuter mode is in use.
        /// </summary>
        private void TelecommuterNumber_Click(object sender, RoutedEventArgs e)
        {
            TelecommuterModeButton.IsChecked = false;
            myBootstrapper.PreferredDeviceManager.SelectedTelecommuterNumber = (Tel)((MenuItem)sender).Tag;
            SwitchMode("telecommuter", true);
        }

        #endregion

        #region Call forwarding

        private bool IsRestProviderActive()
        {
            ProviderType activeProviderType = myConfigurationDataManager.ActiveProviderType;
            return activeProviderType == ProviderType.GetProviderType("rest") || activeProviderType == ProviderType.GetProviderType("iporest");
        }

        /// <summary>
        /// Reads the forwarding of the mode in use off the UI thread (the rest providers ask their
        /// server) and shows it: off, forwarded (to the number in the tooltip) or unavailable.
        /// </summary>
        private void ShowCallForwarding()
        {
            // CallForwardingManager sets forwarding in the computer and phone modes only.
            if (!myConfigurationDataManager.EnableCFW || currentMode.Equals("telecommuter"))
            {
                CallForwardButton.Visibility = Visibility.Collapsed;
                return;
            }
            CallForwardButton.Visibility = Visibility.Visible;
            CallForwardButton.IsEnabled = false;

            ICallForwardingManager callForwardingManager = myBootstrapper.CallForwardingManager;
            bool restProvider = IsRestProviderActive();
            string newForwardsHref = null;
            string newForwardHref = null;
            string forwardedTo = null;
            bool forwarded = false;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                if (restProvider)
                {
                    newForwardsHref = callForwardingManager.GetRESTCallForwarding();
                    if (callForwardingManager.CallForwardingAvailable)
                    {
                        StringStringDictionary status = callForwardingManager.GetCallForwarding(newForwardsHref);
                        if (status != null)
                        {
                            status.TryGetValue("forwardhref", out newForwardHref);
                            status.TryGetValue("endpointuri", out forwardedTo);
                        }
                        forwarded = !string.IsNullOrEmpty(forwardedTo);
                    }
                }
                else
                {
                    callForwardingManager.GetSparkCallForwarding();
                    forwarded = callForwardingManager.CallForwardingEnabled;
                    forwardedTo = callForwardingManager.SparkForwardedNumber.DiallableNumber;
                }
            };
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Error != null)
                {
                    Logger.Debug(LOGTAG + "ShowCallForwarding Exception ", args.Error);
                }
                bool available = (args.Error == null) && callForwardingManager.CallForwardingAvailable;
                forwardsHref = newForwardsHref;
                forwardHref = newForwardHref;
                callForwarded = available && forwarded;
                CallForwardButton.IsEnabled = available;
                if (!available)
                {
                    CallForwardImage.Source = myImageStore.ForwardingOffImage;
                }
                else
                {
                    CallForwardImage.Source = callForwarded ? myImageStore.ForwardingImageSelected : myImageStore.ForwardingImage;
                }
                CallForwardButton.ToolTip = (callForwarded && !string.IsNullOrEmpty(forwardedTo)) ? forwardedTo : null;
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The numbers to forward to (voice mail and the user's own), and None while forwarded.
        /// </summary>
        private void CallForwardButton_Checked(object sender, RoutedEventArgs e)
        {
            CallForwardMenu.Children.Clear();
            Tel voiceMail = myConfigurationDataManager.GetVoiceMailDN();
            if (voiceMail != null && !string.IsNullOrEmpty(voiceMail.DiallableNumber))
            {
                AddNumberItem(CallForwardMenu, myLanguageManager.GetDisplayText("String_VoiceMailLabel") + ":" + voiceMail.DiallableNumber,
                    voiceMail, myImageStore.ForwardingVoiceMailImage, ForwardNumber_Click);
            }
            AddMyNumberItems(CallForwardMenu, ForwardNumber_Click);
            if (callForwarded)
            {
                AddNumberItem(CallForwardMenu, myLanguageManager.GetDisplayText("String_None"), null, myImageStore.ForwardingOffImage, CancelForwarding_Click);
            }
        }

        /// <summary>
        /// The rest providers set forwarding at once; the OneX provider reports the set through its
        /// forwarding events, which update the pane.
        /// </summary>
        private void ForwardNumber_Click(object sender, RoutedEventArgs e)
        {
            CallForwardButton.IsChecked = false;
            CallForwardButton.IsEnabled = false;
            Tel number = (Tel)((MenuItem)sender).Tag;
            bool restProvider = IsRestProviderActive();
            string href = restProvider ? forwardsHref : null;
            Logger.UpdateLogFile(LOGTAG + "Set call forwarding to " + number.Debug);
            RunForwardingRequest(delegate { myBootstrapper.CallForwardingManager.SetCallForward(href, number); }, restProvider);
        }

        private void CancelForwarding_Click(object sender, RoutedEventArgs e)
        {
            CallForwardButton.IsChecked = false;
            CallForwardButton.IsEnabled = false;
            string href = IsRestProviderActive() ? forwardHref : null;
            Logger.UpdateLogFile(LOGTAG + "Cancel call forwarding");
            RunForwardingRequest(delegate { myBootstrapper.CallForwardingManager.CancelCallForward(href); }, true);
        }

        /// <summary>
        /// The providers wait for their servers, so a request runs off the UI thread.
        /// </summary>
        private void RunForwardingRequest(Action request, bool updateAfter)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                request();
            };
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Error != null)
                {
                    Logger.Debug(LOGTAG + "Call forwarding request Exception ", args.Error);
                }
                if (updateAfter || args.Error != null)
                {
                    UpdateOptionPane(currentMode);
                }
            };
            worker.RunWorkerAsync();
        }

        #endregion

        #region Number menus

        /// <summary>
        /// The user's own mobile, home and other numbers.
        /// </summary>
        private void AddMyNumberItems(StackPanel menu, RoutedEventHandler click)
        {
            AddMyNumberItem(menu, "Mobile", "String_MobileTag", myImageStore.MobileImage, click);
            AddMyNumberItem(menu, "Home", "String_HomeTag", myImageStore.HomeImage, click);
            AddMyNumberItem(menu, "Other", "String_OtherTag", myImageStore.OtherImage, click);
        }

        private void AddMyNumberItem(StackPanel menu, string type, string tagId, BitmapImage icon, RoutedEventHandler click)
        {
            Tel number = myClientManager.ObtainMyPhoneNumber(PhoneNumberType.GetType(type));
            if (!AddinURI.IsNullOrEmpty(number) && !string.IsNullOrEmpty(number.DiallableNumber))
            {
                AddNumberItem(menu, myLanguageManager.GetDisplayText(tagId) + number.DiallableNumber, number, icon, click);
            }
        }

        private void AddNumberItem(StackPanel menu, string label, Tel number, BitmapImage icon, RoutedEventHandler click)
        {
            MenuItem item = new MenuItem();
            item.Header = label;
            item.Tag = number;
            item.Icon = new Image { Source = icon, Width = 16, Height = 16 };
            item.FontSize = 11;
            item.FontFamily = GUIConstants.FontFamily;
            item.Click += click;
            menu.Children.Add(item);
        }

        #endregion

        #region Settings and contact card

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (settingsWindow != null && settingsWindow.IsLoaded)
            {
                settingsWindow.Activate();
                return;
            }
            settingsWindow = new SettingsWindow(myBootstrapper.SettingsManager, myLanguageManager, myBootstrapper.PopupManager, myBootstrapper.UserOptionsPaneManager);
            settingsWindow.Show();
        }

        /// <summary>
        /// The contact card lists the contact's numbers, and a click on one calls it.
        /// </summary>
        private void PhoneNumberListButton_Click(object sender, RoutedEventArgs e)
        {
            HidePhoneNumberListButton();
            CloseContactCard();
            ContactDictionary contacts = new ContactDictionary();
            contacts.Add(selectedContact.SipUri, selectedContact);
            // The card takes its place from the Lync window's top left corner, in pixels.
            ContactCard.Win32Point position = new ContactCard.Win32Point();
            position.X = (int)(phoneButtonPos.Left - myClientManager.ClientWindowLeft);
            position.Y = (int)(phoneButtonPos.Top - myClientManager.ClientWindowTop);
            contactCard = new ContactCard(contacts, myClientManager, myBootstrapper, position);
        }

        private void CloseContactCard()
        {
            if (contactCard != null && contactCard.IsLoaded)
            {
                contactCard.stopStayOpenTimerAndClose();
            }
            contactCard = null;
        }

        #endregion

        #region Docking

        private void followTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                FollowClientWindow();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "followTimer_Tick Exception: ", ex);
            }
        }

        /// <summary>
        /// Keeps the pane under the Lync main window (at the bottom of the work area when that
        /// window reaches it), hidden while the window is minimized or hidden. A new main window
        /// gets the pane and a new monitor.
        /// </summary>
        private void FollowClientWindow()
        {
            IntPtr handle = new IntPtr(myClientManager.ClientWindowHWND);
            if (handle != mocHandle)
            {
                AttachToClientWindow(handle);
            }

            NativeMethods.RECT rect;
            if (handle == IntPtr.Zero || !IsWindowVisible(handle) || IsIconic(handle) || !NativeMethods.GetWindowRect(handle, out rect))
            {
                if (IsVisible)
                {
                    HidePhoneNumberListButton();
                    Hide();
                }
                return;
            }

            Matrix transform = TransformToDevice();
            Width = (rect.Right - rect.Left) / transform.M11;
            Left = rect.Left / transform.M11;
            Top = Math.Min(rect.Bottom / transform.M22, SystemParameters.WorkArea.Bottom - Height);
            if (!IsVisible)
            {
                Show();
            }
            // The phone button belongs to the contact list and goes when another program is in
            // front.
            if (!IsMocOrAddinAtTop())
            {
                HidePhoneNumberListButton();
            }
        }

        /// <summary>
        /// Owned by the Lync main window, the pane stays above it; the monitor watches its contact
        /// list for the phone button.
        /// </summary>
        private void AttachToClientWindow(IntPtr handle)
        {
            Logger.Debug(LOGTAG + "AttachToClientWindow " + handle);
            if (mainWindowMonitor != null)
            {
                mainWindowMonitor.UnsubscribeUIAutomation();
                mainWindowMonitor = null;
            }
            mocHandle = handle;
            new WindowInteropHelper(this).Owner = handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }
            try
            {
                mainWindowMonitor = new LyncNativeMainWindowMonitor(this, handle, myBootstrapper.ContactManager, myClientManager,
                    myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled, myConfigurationDataManager.EnableSmallPhoneIcon);
                mainWindowMonitor.SubscribeToUIAutomation();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "AttachToClientWindow: the contact list cannot be watched. ", e);
                mainWindowMonitor = null;
            }
        }

        /// <summary>
        /// The screen's scaling; before the pane has a presentation source it counts as none.
        /// </summary>
        private Matrix TransformToDevice()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                return source.CompositionTarget.TransformToDevice;
            }
            return Matrix.Identity;
        }

        private void OptionsPane_Closed(object sender, EventArgs e)
        {
            isClosed = true;
            followTimer.Stop();
        }

        #endregion
    }
}
