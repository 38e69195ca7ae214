using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The core of the call control bar: its construction, the managers it works with, the idle,
    /// making-call and connected panes, and the window that follows the Lync conversation window.
    /// The bar lies over the conversation window (transparent there) and carries its panes below
    /// it, so its height is the conversation window's plus the pane offset plus the video row.
    /// </summary>
    public partial class LyncCallControlBar : Window, ICallControlBar
    {
        private const string LOGTAG = "LyncCallControlBar: ";

        /// <summary>
        /// The edge being dragged: right (E), left (W), bottom (S) or the resize grip.
        /// </summary>
        private enum ResizeType
        {
            E,
            W,
            S,
            Grip
        }

        /// <summary>
        /// The Win32 SWP_* flags passed to SetWindowPos.
        /// </summary>
        private enum SWP : uint
        {
            NOZORDER = 0x0004,
            NOOWNERZORDER = 0x0200,
            ASYNCWINDOWPOS = 0x4000
        }

        #region Fields

        private LyncAddinConversation myConversation;
        private IConversationManager myConversationManager;
        private ILanguageManager myLanguageManager;
        private IImageStore myImageStore;
        private IConfigurationDataManager myConfigurationDataManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private SettingsManager mySettingsManager;
        private IAudioManager myAudioManager;
        private IVideoManager myVideoManager;
        private IEC500Manager myEC500Manager;
        private IClientManager myCommunicator;
        private IPopupManager myPopupManager;
        private DialPadManager myDialPadManager;
        private CCBarTimerUtility myTimerUtility;
        private AudioControlsHelper myAudioControlsHelper;
        private LyncVideoWindow myVideoWindow;
        private CCBarVideoButtonToolTip myCCBarVideoButtonToolTip;
        private VideoCallButtonToolTip myVideoCallButtonToolTip;
        private ChromeHelper windowHelper;
        private LyncIncomingToast incomingPop;

        // Buttons built in code for each pane.
        private Button endcallButton;
        private Button holdButton;
        private Button unHoldButton;
        private Button confButton;
        private Button dialpadButton;
        private Button muteButton;

        // Images of the Multi* button templates, found when those buttons are initialized.
        private Image multiCall;
        private Image multiCallChevron;
        private Image transferCall;
        private Image transferCallChevron;
        private Image conferenceCall;
        private Image conferenceCallChevron;

        private TextBlock VideoAltMenuButtonText;
        private Spinner VideoSpinner;

        private bool follow;
        private bool transferPreview;
        private bool conferencePreview;
        private bool dialpadButtonImageRevert;
        private bool videoWindowHideActivated;
        private bool videoWarningWithCCBarButton;
        private bool acceptStatePending;
        private bool videoBarWaitToShow;
        private bool updateVideoOnceLoaded;
        private bool videoRenegotiationAttemptPerformed;
        private bool isResizing;
        private bool isProcessingResizing;
        private bool isClosed;
        private ResizeType resizeType;

        /// <summary>
        /// How far the video accept buttons overlap their neighbours.
        /// </summary>
        private double negativeButtonOffset = 1;

        private IntPtr barHandle = IntPtr.Zero;
        private IntPtr mocWindHandle = IntPtr.Zero;

        #endregion

        public LyncCallControlBar(LyncAddinConversation conversation, IBootstrapper bootstrapper)
        {
            myConversation = conversation;
            myConversationManager = bootstrapper.ConversationManager;
            myLanguageManager = bootstrapper.LanguageManager;
            myImageStore = bootstrapper.ImageStore;
            myConfigurationDataManager = bootstrapper.ConfigurationDataManager;
            myPreferredDeviceManager = bootstrapper.PreferredDeviceManager;
            mySettingsManager = bootstrapper.SettingsManager;
            myAudioManager = bootstrapper.AudioManager;
            myVideoManager = bootstrapper.VideoManager;
            myEC500Manager = bootstrapper.EC500Manager;
            myCommunicator = bootstrapper.ClientManager;
            myPopupManager = bootstrapper.PopupManager;
            myTimerUtility = new CCBarTimerUtility(this);
            myDialPadManager = new LyncDialPadManager(conversation, bootstrapper);
            myAudioControlsHelper = new AudioControlsHelper(bootstrapper);
            myVideoCallButtonToolTip = new VideoCallButtonToolTip(this);

            // The Initialized handlers of the XAML buttons read the image store, so the fields are
            // set before the components are built.
            InitializeComponent();

            // The buttons declared on the panes are placed there by the pane methods.
            CallControlPane.Children.Clear();
            VideoControlPane.Children.Clear();
            MultiCallButton.ToolTip = new CallButtonToolTip(this);
            BindingVideoAltButtonWithPopup();

            barHandle = new WindowInteropHelper(this).EnsureHandle();
            windowHelper = new ChromeHelper(barHandle, this, myConfigurationDataManager);
            windowHelper.InitializeWinComponents(CCBarBorderOutline, CCBarBorder, CCBarRectangle, CallControlPane, CallControlPaneGrid);
            windowHelper.InitializeIMWinVideoComponents(VideoControlPane, VideoControlPaneBorder, VideoControlPaneGrid, VideoGrid);
            windowHelper.SetPaneBorderHeight();
            UpdateNativeWindowHandle();
            // A conversation that comes with its window (one opened in Lync) shows the bar at once.
            if (!myConversation.ClientConversationWindowIsNull)
            {
                CheckAndInitializeCallControlPane();
            }
        }

        #region Properties

        public CCBarTimerUtility TimerUtility
        {
            get { return myTimerUtility; }
        }

        public DialPadManager DialPadManager
        {
            get { return myDialPadManager; }
        }

        public IConversation MyConversation
        {
            get { return myConversation; }
            set
            {
                myConversation = (LyncAddinConversation)value;
                // The dial pad sends its tones for the session of the bar's conversation.
                myDialPadManager.MyConversation = value;
            }
        }

        public bool IsCallControlBarLoaded
        {
            get { return IsLoaded; }
        }

        public bool IsCallControlBarClosed
        {
            get { return isClosed; }
        }

        /// <summary>
        /// Set when the provider goes out of service, so the video control is retrieved again the
        /// next time video is enabled.
        /// </summary>
        public bool NeedResetVideoControl { get; set; }

        public bool VideoRenegotiationAttemptPerformed
        {
            get { return videoRenegotiationAttemptPerformed; }
        }

        /// <summary>
        /// Raised while the code moves the bar (to follow the conversation window, or back into the
        /// work area), so that CallControlBar_LocationChanged does not move that window meanwhile.
        /// </summary>
        private bool DraggingConversationWindow { get; set; }

        #endregion

        #region Window

        /// <summary>
        /// Puts the idle pane on a bar that has none (or shows the outage while the provider is out
        /// of service) and shows the bar.
        /// </summary>
        public void CheckAndInitializeCallControlPane()
        {
            if (!myConversationManager.ProviderInService)
            {
                updateCallControlPaneToIdleWithInfo("String_ProviderOutofService");
            }
            else if (!CallControlPane.Children.Contains(MultiCallButton))
            {
                updateControlPaneToIdle();
            }
            ShowCallControlBarWindow();
        }

        /// <summary>
        /// Shows the bar under the conversation window; while that window is minimized or maximized
        /// the position monitor shows the bar once it is restored.
        /// </summary>
        public void ShowCallControlBarWindow()
        {
            if (isClosed || myConversation.ClientConversationWindowIsNull)
            {
                Logger.Debug(LOGTAG + "ShowCallControlBarWindow: no window to show, closed " + isClosed);
                return;
            }
            myTimerUtility.StartPosMonitorTimer();
            if (!myConversation.IsClientConversationWindowInMinMaxState())
            {
                FollowConversationWindow();
                Show();
            }
        }

        public void CloseCallControlBarWindow()
        {
            Logger.Debug(LOGTAG + "CloseCallControlBarWindow");
            myTimerUtility.StopTimers();
            myDialPadManager.CloseDialPad();
            if (myVideoWindow != null)
            {
                myVideoWindow.Hide();
            }
            if (!isClosed)
            {
                Close();
            }
        }

        /// <summary>
        /// The conversation window is gone. During a call the bar only hides, until a window is
        /// added again; otherwise it is disposed with its conversation.
        /// </summary>
        public void HandleWindowCloseEvent()
        {
            Logger.Debug(LOGTAG + "HandleWindowCloseEvent in state " + myConversation.State);
            if (AddinConversationState.isInACall(myConversation.State))
            {
                // Closed by the user during the call: a held event must not open it again.
                myConversation.XClickClosing = true;
                myTimerUtility.StopPosMonitorTimer();
                myDialPadManager.CloseDialPad();
                HideBar();
            }
            else
            {
                dispose();
            }
        }

        /// <summary>
        /// Stops a pending close of the conversation window; false when it has already closed.
        /// </summary>
        public bool KeepConversationWindowOpen()
        {
            return myTimerUtility.KeepConversationWindowOpen();
        }

        /// <summary>
        /// Takes the handle of the conversation window just added; owned by that window, the bar
        /// stays above it and is minimized with it.
        /// </summary>
        public void UpdateNativeWindowHandle()
        {
            if (myConversation.ClientConversationWindowIsNull)
            {
                return;
            }
            mocWindHandle = new IntPtr(myConversation.ClientConversationWindowHWND);
            if (!isClosed)
            {
                new WindowInteropHelper(this).Owner = mocWindHandle;
            }
        }

        public void dispose()
        {
            Logger.Debug(LOGTAG + "dispose");
            HidePopUp();
            CloseCallControlBarWindow();
            if (myVideoWindow != null)
            {
                myVideoWindow.RemoveVideoUserControl();
                myVideoWindow.Close();
                myVideoWindow = null;
            }
            myTimerUtility.CleanUp();
            windowHelper.Dispose();
        }

        /// <summary>
        /// Whether the conversation window has a dialog of its own open, such as "Send a File".
        /// </summary>
        private bool IsAnyChildWindowOpened()
        {
            return IsSendFileWindowOpened(mocWindHandle);
        }

        private void UpdateWindowHeight()
        {
            // A message or buttons put on the video control pane open its row.
            if (VideoControlPane.Children.Count > 0 && VideoControlPaneGrid.Height.Value == 0)
            {
                VideoControlPaneGrid.Height = new GridLength(VideoControlPaneBorder.Height + (SystemParameters.ResizeFrameHorizontalBorderHeight - 1));
            }
            windowHelper.SetPaneBorderHeight();
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            this.MinHeight = CalcualteMinWindowHeight();
            this.Height = myConversation.ClientConversationWindowHeight / transform.M22 + windowHelper.PaneOffset + VideoGrid.Height.Value;
            windowHelper.UpdateBlurWindow();
            myDialPadManager.MoveDialPad(this.Top, this.Left, this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value);
        }

        private void UpdateWindowHeightIfLoaded()
        {
            if (IsLoaded)
            {
                UpdateWindowHeight();
            }
        }

        /// <summary>
        /// Places the bar over the conversation window (screen pixels converted to WPF units) and
        /// brings the dial pad and the video window along.
        /// </summary>
        private void FollowConversationWindow()
        {
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            double left = myConversation.ClientConversationWindowLeft / transform.M11;
            double top = myConversation.ClientConversationWindowTop / transform.M22;
            double width = myConversation.ClientConversationWindowWidth / transform.M11;
            double height = myConversation.ClientConversationWindowHeight / transform.M22 + windowHelper.PaneOffset + VideoGrid.Height.Value;
            if (left == this.Left && top == this.Top && width == this.Width && height == this.Height)
            {
                return;
            }
            bool sizeChanged = (width != this.Width || height != this.Height);

            DraggingConversationWindow = true;
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
            DraggingConversationWindow = false;

            myDialPadManager.MoveDialPad(this.Top, this.Left, this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value);
            if (myVideoWindow != null && myVideoWindow.IsVisible)
            {
                myVideoWindow.SetVideoWindowLocation(this.Left + SystemParameters.ResizeFrameVerticalBorderWidth,
                    this.Top + myConversation.ClientConversationWindowHeight / transform.M22 + SystemParameters.ResizeFrameHorizontalBorderHeight + CallControlPane.Height + VideoControlPaneBorder.Height);
                if (sizeChanged)
                {
                    UpdateVideoWindowSize();
                }
            }
            windowHelper.UpdateBlurWindow();
        }

        private void HideBar()
        {
            if (myVideoWindow != null && myVideoWindow.IsVisible)
            {
                myVideoWindow.Hide();
            }
            Hide();
        }

        private void UpdateToolTipPositionInXP(ToolTip toolTip, Border border)
        {
            // On XP the tooltip is shifted by the thickness of the bar's border.
            if (Utilities.CheckOSVersion().Equals("xp"))
            {
                toolTip.HorizontalOffset = border.BorderThickness.Left;
                toolTip.VerticalOffset = border.BorderThickness.Top;
            }
        }

        private void CallControlBar_Loaded(object sender, RoutedEventArgs e)
        {
            windowHelper.UpdateIsGlassEnabled();
            windowHelper.SetPaneAreaBorderStyle();
            UpdateWindowHeight();
            // Video updates that arrived before the bar was loaded were kept until now.
            if (acceptStatePending)
            {
                UpdateVideoBarToAcceptState();
            }
            if (updateVideoOnceLoaded)
            {
                UpdateVideoDisplay();
                updateVideoOnceLoaded = false;
            }
        }

        private void CallControlBar_Closed(object sender, EventArgs e)
        {
            isClosed = true;
        }

        private void CallControlBar_ActivationChanged(object sender, EventArgs e)
        {
            windowHelper.UpdateBorderColor();
        }

        /// <summary>
        /// The bar moved on its own (placed back in the work area): the conversation window, the
        /// dial pad and the video window follow it.
        /// </summary>
        private void CallControlBar_LocationChanged(object sender, EventArgs e)
        {
            if (DraggingConversationWindow || myConversation.ClientConversationWindowIsNull || !myConversation.IsClientConversationWindowStillExist())
            {
                return;
            }
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            int left = (int)Math.Round(this.Left * transform.M11);
            int top = (int)Math.Round(this.Top * transform.M22);
            if (left != myConversation.ClientConversationWindowLeft || top != myConversation.ClientConversationWindowTop)
            {
                myConversation.NativeConversationWindow.Move(left, top);
            }
            myDialPadManager.MoveDialPad(this.Top, this.Left, this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value);
            if (myVideoWindow != null && myVideoWindow.IsVisible)
            {
                myVideoWindow.SetVideoWindowLocation(this.Left + SystemParameters.ResizeFrameVerticalBorderWidth,
                    this.Top + myConversation.ClientConversationWindowHeight / transform.M22 + SystemParameters.ResizeFrameHorizontalBorderHeight + CallControlPane.Height + VideoControlPaneBorder.Height);
            }
        }

        /// <summary>
        /// A drag of the resize grip, offered while the video shows, resizes the bar itself: a size
        /// that no longer matches the conversation window and the video row. The conversation
        /// window and the video follow it.
        /// </summary>
        private void CallControlBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (isResizing || ResizeMode != ResizeMode.CanResizeWithGrip || myConversation.ClientConversationWindowIsNull)
            {
                return;
            }
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            double conversationWidth = myConversation.ClientConversationWindowWidth / transform.M11;
            double barHeight = myConversation.ClientConversationWindowHeight / transform.M22 + windowHelper.PaneOffset + VideoGrid.Height.Value;
            if (Math.Abs(e.NewSize.Width - conversationWidth) >= 1 || Math.Abs(e.NewSize.Height - barHeight) >= 1)
            {
                resizeType = ResizeType.Grip;
                HandleAddinWindowResizing(Mouse.GetPosition(this));
            }
        }

        #endregion

        #region Panes

        /// <summary>
        /// The outgoing call is being set up: the end call button and the called party's name.
        /// </summary>
        public void HandleMakingCallState(string contactName, ConversationStateReasonText reason)
        {
            Logger.Debug(LOGTAG + "HandleMakingCallState " + contactName + " reason " + reason);
            HideCallControlPopUps();
            CallControlPane.Children.Clear();
            double iconpos = 2;
            iconpos += CreateEndCallIcon(iconpos) + 8;
            AddPaneText(contactName, iconpos);
        }

        public void updateCallControlPaneToConnected()
        {
            HideCallControlPopUps();
            UpdateMidCallButtonsInConnectedState();
        }

        /// <summary>
        /// No call: the make call button, and the video call button when video is enabled.
        /// </summary>
        public void updateControlPaneToIdle()
        {
            BuildIdlePane();
        }

        /// <summary>
        /// The idle pane with the reason the last attempt failed, so the user can try again.
        /// </summary>
        public void updateControlPaneToIdleWithRetryInfo(string info)
        {
            double iconpos = BuildIdlePane();
            AddPaneText(myLanguageManager.GetDisplayText(info), iconpos);
        }

        /// <summary>
        /// Only the message, with no call button (the call ended, or the provider is out of service).
        /// </summary>
        public void updateCallControlPaneToIdleWithInfo(string info)
        {
            EndCallPane();
            AddPaneText(myLanguageManager.GetDisplayText(info), 4);
        }

        /// <summary>
        /// Returns where the next item of the pane goes.
        /// </summary>
        private double BuildIdlePane()
        {
            EndCallPane();
            // The next call may try renegotiating its video again.
            videoRenegotiationAttemptPerformed = false;

            double iconpos = 2;
            CallControlPane.Children.Add(MultiCallButton);
            Canvas.SetLeft(MultiCallButton, iconpos);
            MultiCallButton.Visibility = Visibility.Visible;
            iconpos += MultiCallButton.Width + 5;

            if (myVideoManager.VideoEnabled)
            {
                CreateVideoMakeCallButton(iconpos);
                iconpos += VideoMakeCallButton.Width + 5;
            }
            return iconpos;
        }

        /// <summary>
        /// Clears the pane of a call that is over: its popups, its timers and its dial pad.
        /// </summary>
        private void EndCallPane()
        {
            HideCallControlPopUps();
            myTimerUtility.StopCallTimers();
            myDialPadManager.CloseDialPad();
            CallControlPane.Children.Clear();
        }

        private void AddPaneText(string text, double leftPosition)
        {
            TextBlock paneText = new TextBlock();
            // Centred vertically once its height is known, as the held pane's text is.
            paneText.Loaded += TextBox_Loaded;
            paneText.Text = text;
            paneText.TextWrapping = TextWrapping.Wrap;
            paneText.MaxWidth = 300;
            paneText.FontSize = 11;
            paneText.FontStyle = GUIConstants.FontStyle;
            paneText.FontFamily = GUIConstants.FontFamily;
            paneText.Background = Brushes.Transparent;
            paneText.TextAlignment = TextAlignment.Left;
            Canvas.SetLeft(paneText, leftPosition);
            CallControlPane.Children.Add(paneText);
        }

        #endregion

        #region Timers

        /// <summary>
        /// Keeps the bar under the conversation window, hides it while that window is minimized or
        /// maximized, and stops once the window is gone.
        /// </summary>
        public void posMonitorTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (myConversation.ClientConversationWindowIsNull || !myConversation.IsClientConversationWindowStillExist())
                {
                    myTimerUtility.StopPosMonitorTimer();
                    // The close that HandleDisconnectedState left to the monitor.
                    if (!AddinConversationState.isInACall(myConversation.State))
                    {
                        CloseCallControlBarWindow();
                    }
                    return;
                }

                if (myConversation.IsClientConversationWindowInMinMaxState())
                {
                    if (IsVisible)
                    {
                        HideBar();
                    }
                    return;
                }

                FollowConversationWindow();
                if (!IsVisible)
                {
                    Show();
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "posMonitorTimer_Tick Exception: ", ex);
            }
        }

        /// <summary>
        /// The call ended a moment ago: the conversation window and the bar close.
        /// </summary>
        public void closeWindowTimer_Tick()
        {
            Logger.Debug(LOGTAG + "closeWindowTimer_Tick closes the conversation window");
            myConversation.CloseClientConversationWindow();
            CloseCallControlBarWindow();
        }

        /// <summary>
        /// The failure shown ten seconds ago gives way to the idle pane.
        /// </summary>
        public void refreshCCbarFailedStateTimer_Tick()
        {
            if (!myConversation.ClientConversationWindowIsNull && !AddinConversationState.isInACall(myConversation.State))
            {
                updateControlPaneToIdle();
            }
        }

        #endregion

        #region Win32

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the window count times in the given mode.
        /// </summary>
        private static bool FlashWindowEx(IntPtr hWnd, FlashMode mode, uint count)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
            info.hwnd = hWnd;
            info.dwFlags = (uint)mode;
            info.uCount = count;
            info.dwTimeout = 0;
            return FlashWindowEx(ref info);
        }

        #endregion
    }
}
