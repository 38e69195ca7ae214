/*
 * Manages the call control bar's volume popup and its video section: the volume toggle opens a
 * popup, which hides a visible video window and shows it again on close. On the video side,
 * VideoEnabled lazily builds the video window, its view model link, its tooltip and the spinner,
 * and CreateCCBarVideoButton places the bar's video button. Each UpdateVideoBar* method clears
 * VideoControlPane and rebuilds it from icons and a wrapped message, laying them out with left and
 * right offsets. UpdateVideoDisplay maps the video view-model state to those bar layouts and to
 * the video window's size and position. Shared flags (acceptStatePending,
 * videoWarningWithCCBarButton, videoWindowHideActivated, updateVideoOnceLoaded,
 * videoBarWaitToShow) carry state between these calls when the window is not yet loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Framework;
using interop.UIAutomationCore;
using System.Windows.Threading;
using Microsoft.Lync.Model;

namespace LyncAddin
{
    public partial class LyncCallControlBar : Window, ICallControlBar, IUIAutomationStructureChangedEventHandler
    {
        #region Methods/Functions/Routines
        /// <summary>
        /// Refreshes the mid-call buttons, but only once the window is loaded and the conversation
        /// state string is exactly "connected"; otherwise it does nothing.
        /// </summary>
        public void UpdateMuteIcon()
        {
            try
            {
                if (this.IsLoaded)
                {
                    if (myConversation.State == "connected")
                    {
                        UpdateMidCallButtonsInConnectedState();
                    }

                }
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory errors are rethrown rather than swallowed, while every other
                // exception is only logged.
                throw;
            }
            catch (Exception exp)
            {
                Logger.Debug("LyncCallControlBar: CallControlBar-UpdateMuteIcon Exception: ", exp);
            }
        }

        /// <summary>
        /// ApplyTemplate builds the button's template tree during initialization; a false result,
        /// which also means no visuals were added, is only logged and initialization continues.
        /// </summary>
        private void speakerMuteButton_Initialized(object sender, EventArgs e)
        {
            bool result = speakerMuteButton.ApplyTemplate();

            if (result == false)
            {
                Logger.Debug("LyncCallControlBar:  speakerMuteButton ApplyTemplate() failed. ");
            }
        }

        /// <summary>
        /// Same template pre-application as the speaker mute button, applied to the volume toggle.
        /// </summary>
        private void volumeControlButton_Initialized(object sender, EventArgs e)
        {
            bool result = VolumeControlButton.ApplyTemplate();

            if (result == false)
            {
                Logger.Debug("LyncCallControlBar:  volumeControlButton ApplyTemplate() failed. ");
            }
        }

        /// <summary>
        /// Slider changes are passed straight to the audio helper, which owns the playback volume
        /// logic.
        /// </summary>
        private void PlayBackDeviceVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.myAudioControlsHelper.PlayBackDeviceVolume_ValueChanged(sender, e);
        }

        private void VolumeControlButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Guarded because the helper may not exist yet when the first click arrives.
            if (this.myAudioControlsHelper != null)
            {
                this.myAudioControlsHelper.volumeControlPopup(true);
            }
        }

        /// <summary>
        /// Runs when the volume popup opens, after VolumeControlButton_Checked sets IsOpen.
        /// </summary>
        private void volumeControlPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Hides the video window only if it is actually visible, and records that in
                // videoWindowHideActivated so the close handler reshows only a window this handler
                // hid.
                if (this.myVideoWindow != null && this.myVideoWindow.IsVisible)
                {
                    this.myVideoWindow.Hide();
                    this.videoWindowHideActivated = true;
                }

                // Unlike the click handler, this call does not check myAudioControlsHelper for
                // null; a null helper throws here and ends up logged by the catch below.
                this.myAudioControlsHelper.volumeControlPopup_Opened(sender, e, this.PlayBackDeviceVolumeSlider);
                this.myAudioControlsHelper.volumeControlPopup(true);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Logger.Debug("LyncCallControlBar: .volumeControlPopup_Opened Exception : ", exp);
            }
        }

        /// <summary>
        /// Resetting IsChecked lets the toggle button raise Checked again, and so reopen the popup,
        /// on the next click.
        /// </summary>
        private void volumeControlPopup_Closed(object sender, EventArgs e)
        {
            this.VolumeControlButton.IsChecked = false;

            if (this.myAudioControlsHelper != null)
            {
                this.myAudioControlsHelper.volumeControlPopup(false);
            }

            // Restores the video window only when the open handler hid it, then clears the flag so
            // a later close does not show it again.
            if (this.myVideoWindow != null && this.videoWindowHideActivated == true)
            {
                this.myVideoWindow.Show();
                this.videoWindowHideActivated = false;
            }
        }

        /// <summary>
        /// Checking the toggle is what opens the popup; the popup's Closed handler unchecks it.
        /// </summary>
        private void VolumeControlButton_Checked(object sender, RoutedEventArgs e)
        {
            this.volumeControlPopup.IsOpen = true;
        }

        private void PlayBackDeviceVolumeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            this.myAudioControlsHelper.PlayBackDeviceVolumeSlider_Loaded(sender, e, this.PlayBackDeviceVolumeSlider);
        }

        /// <summary>
        /// Read-only access to the EC500 manager held by this bar.
        /// </summary>
        internal IEC500Manager EC500Manager
        {
            get
            {
                return this.myEC500Manager;
            }
        }

        /// <summary>
        /// Returns the video manager's enabled flag and, when it is true, makes sure the video
        /// window exists.
        /// </summary>
        private bool VideoEnabled()
        {
            bool bVeenabled = this.myVideoManager.VideoEnabled;
            if (bVeenabled == true)
            {
                // On first use it creates the video window, gives its view model to the
                // conversation, builds the bar button tooltip from that same view model and
                // creates the spinner. The spinner is built in the same step as the window, and
                // UpdateVideoBarToInitiatingState uses VideoSpinner after checking only
                // myVideoWindow.
                if (this.myVideoWindow == null)
                {
                    this.myVideoWindow = new LyncVideoWindow(this.myVideoManager, this.myConversation, this.myLanguageManager, this.myConfigurationDataManager, this.myConversationManager);
                    this.myConversation.VideoControlViewModel = this.myVideoWindow.VideoControlViewModel;
                    this.myCCBarVideoButtonToolTip = new CCBarVideoButtonToolTip(this.myVideoWindow.VideoControlViewModel, CCBarVideoButton);
                    this.InitializeVideoSpinner();
                }
                else if (this.myVideoWindow != null && this.myVideoWindow.VideoControlViewModel != null && NeedResetVideoControl == true)
                {
                    this.myVideoWindow.VideoControlViewModel.RetrieveVideoControl();
                }
                // The reset request is cleared on every enabled pass, so RetrieveVideoControl runs
                // at most once per request.
                NeedResetVideoControl = false;
            }

            return bVeenabled;
        }

        /// <summary>
        /// The spinner starts hidden at 24 by 24; its Loaded and Unloaded handlers are attached
        /// once here.
        /// </summary>
        private void InitializeVideoSpinner()
        {
            this.VideoSpinner = new Spinner();
            this.VideoSpinner.Width = 24;
            this.VideoSpinner.Height = 24;
            this.VideoSpinner.Visibility = Visibility.Hidden;
            this.VideoSpinner.Loaded += this.VideoSpinner_Loaded;
            this.VideoSpinner.Unloaded += this.VideoSpinner_Unloaded;
        }

        /// <summary>
        /// Adds the bar's video button at xPosition and returns the width it took up. It returns 0
        /// when the conversation belongs to the active conference or when video is not enabled.
        /// </summary>
        private double CreateCCBarVideoButton(double xPosition)
        {
            double vButtonbarWidth = 0;

            IConference activeConference = this.myConversationManager.ActiveConference;
            if (activeConference != null && activeConference.IsConferenceConversation(myConversation.SessionID))
            {
                return vButtonbarWidth;
            }

            if (this.VideoEnabled() == true)
            {
                Logger.Debug("LyncCallControlBar:  CreateCCBarVideoButton. Current video state " + this.myVideoWindow.VideoControlViewModel.State);
                this.CallControlPane.Children.Add(this.CCBarVideoButton);
                Canvas.SetLeft(this.CCBarVideoButton, xPosition);

                BitmapImage videoEnabledImage;

                // The button is clickable, with the active icon, only when video is available but
                // stopped; any other state shows the disabled "maybe" icon.
                if (VideoControlModelState.IsVideoAvailableStopped(this.myVideoWindow.VideoControlViewModel.State))
                {
                    this.CCBarVideoButton.IsEnabled = true;
                    videoEnabledImage = this.myImageStore.VideoActiveImage;
                }
                else
                {
                    this.CCBarVideoButton.IsEnabled = false;
                    videoEnabledImage = this.myImageStore.VideoMaybeImage;
                }

                Image ccBarButtonIcon = new Image();
                ccBarButtonIcon.Source = videoEnabledImage;
                ccBarButtonIcon.MaxWidth = 22;
                this.CCBarVideoButton.Content = ccBarButtonIcon;
                this.CCBarVideoButton.MouseEnter += this.CCBarVideoButton_MouseEnter;
                this.CCBarVideoButton.MouseLeave += this.CCBarVideoButton_MouseLeave;

                // Visibility depends on whether the video pane is expanded (grid height not 0). An
                // expanded pane showing a warning that wants the button shows it. An expanded pane
                // with no camera hides it. An expanded pane with a running camera shows it only
                // while video is stopped. A collapsed pane always shows it.
                if (this.videoWarningWithCCBarButton == true && this.VideoControlPaneGrid.Height.Value != 0.0)
                {
                    this.CCBarVideoButton.Visibility = Visibility.Visible;
                }
                else if (!this.myVideoManager.CameraStarted && this.VideoControlPaneGrid.Height.Value != 0.0)
                {
                    this.CCBarVideoButton.Visibility = Visibility.Hidden;
                }
                else if (this.myVideoManager.CameraStarted && this.VideoControlPaneGrid.Height.Value != 0.0)
                {
                    // The height test repeats the enclosing condition, so only the stopped check
                    // decides here.
                    if (this.VideoControlPaneGrid.Height.Value != 0.0 && VideoControlModelState.IsVideoStopped(this.myVideoWindow.VideoControlViewModel.State))
                    {
                        this.CCBarVideoButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.CCBarVideoButton.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.CCBarVideoButton.Visibility = Visibility.Visible;
                }

                // The tooltip and its top placement are assigned only once, the first time the
                // button has no tooltip.
                if (this.CCBarVideoButton.ToolTip == null)
                {
                    ToolTipService.SetPlacementTarget(this.CCBarVideoButton, this.CCBarVideoButton);
                    ToolTipService.SetPlacement(this.CCBarVideoButton, System.Windows.Controls.Primitives.PlacementMode.Top);
                    this.CCBarVideoButton.ToolTip = this.myCCBarVideoButtonToolTip;
                }

                vButtonbarWidth = CCBarVideoButton.Width;
            }

            return vButtonbarWidth;
        }

        /// <summary>
        /// Swaps in the hover image, choosing active or maybe with the same state test
        /// CreateCCBarVideoButton used. It reads myVideoWindow without a null check, so it assumes
        /// the button was created by that method.
        /// </summary>
        private void CCBarVideoButton_MouseEnter(object sender, EventArgs e)
        {
            Image ccBarButtonIcon = new Image();
            ccBarButtonIcon.MaxWidth = 22;

            if (VideoControlModelState.IsVideoAvailableStopped(this.myVideoWindow.VideoControlViewModel.State))
            {
                ccBarButtonIcon.Source = this.myImageStore.VideoActiveImageMouseOver;
            }
            else
            {
                ccBarButtonIcon.Source = this.myImageStore.VideoMaybeImageMouseOver;
            }

            this.CCBarVideoButton.Content = ccBarButtonIcon;
        }

        /// <summary>
        /// Restores the non-hover image matching the current video state.
        /// </summary>
        private void CCBarVideoButton_MouseLeave(object sender, EventArgs e)
        {
            Image ccBarButtonIcon = new Image();
            ccBarButtonIcon.MaxWidth = 22;

            if (VideoControlModelState.IsVideoAvailableStopped(this.myVideoWindow.VideoControlViewModel.State))
            {
                ccBarButtonIcon.Source = this.myImageStore.VideoActiveImage;
            }
            else
            {
                ccBarButtonIcon.Source = this.myImageStore.VideoMaybeImage;
            }

            this.CCBarVideoButton.Content = ccBarButtonIcon;
        }

        /// <summary>
        /// Shows the incoming-video offer with decline, alternate-accept and accept icons, all
        /// stacked from the right edge.
        /// </summary>
        public void UpdateVideoBarToAcceptState()
        {
            // If the bar is not loaded yet, nothing is drawn; acceptStatePending is set instead so
            // the accept layout can be requested again later.
            if ((this.IsLoaded) == true)
            {
                this.acceptStatePending = false;
                this.VideoControlPane.Children.Clear();

                double fLeft = 4;
                double fRight = 0;

                if (this.myVideoWindow != null && this.myVideoWindow.VideoControlViewModel != null)
                {
                    // Each Create call gets the right offset used so far and returns its width, so
                    // fRight grows as icons are added. For example, three 24-wide icons give
                    // fRight 72, then 76 after the padding below, and the message may use the pane
                    // width minus 4 minus 76.
                    fRight += this.CreateVideoDeclineIcon(fRight);
                    fRight += this.CreateVideoAltAcceptIcon(fRight);
                    fRight += this.CreateVideoAcceptIcon(fRight);
                }

                fRight += 4;
                TextBlock message = this.CreateVideoBarMessage("String_VideoRemoteStart", this.VideoControlPane.ActualWidth - fLeft - fRight);
                Canvas.SetLeft(message, fLeft);
                this.VideoControlPane.Children.Add(message);
                this.UpdateWindowHeightIfLoaded();

                // Let's flash the conv window if it's in the background
                IntPtr hWnd = GetForegroundWindow();
                // The bar and the conversation window are compared with the current foreground
                // window by handle; the flash happens only when neither is in front.
                int nFocusedWnd = hWnd.ToInt32();
                if (nFocusedWnd != this.barHandle.ToInt32() && nFocusedWnd != this.mocWindHandle.ToInt32())
                {
                    FlashWindowEx(this.mocWindHandle, FlashMode.DEFAULT, 20);
                }
                return;
            }

            this.acceptStatePending = true;
        }

        /// <summary>
        /// Shows the "initiating" message with a close icon on the right and the spinner placed
        /// just after the text.
        /// </summary>
        private void UpdateVideoBarToInitiatingState()
        {
            if (this.myVideoWindow != null)
            {
                this.VideoControlPane.Children.Clear();

                const double fLeft = 4;
                double fRight = 0;

                fRight += this.AddVideoCloseIcon();
                // The reserved space uses the spinner's current ActualWidth plus 4; for example,
                // close 24 plus spinner 24 plus 4 gives 52, leaving pane width minus 56 for the
                // text.
                fRight += this.VideoSpinner.ActualWidth + 4;

                TextBlock messageText = this.CreateVideoBarMessage("String_VideoInitiating", this.VideoControlPane.ActualWidth - fLeft - fRight);
                // Tagging the message with the spinner tells VideoInfoMessage_Loaded to move the
                // spinner beside the text once its real width is known.
                messageText.Tag = this.VideoSpinner;
                Canvas.SetLeft(messageText, fLeft);
                this.VideoControlPane.Children.Add(messageText);

                Canvas.SetTop(this.VideoSpinner, 3);
                this.VideoControlPane.Children.Add(this.VideoSpinner);

                this.UpdateWindowHeightIfLoaded();
            }
        }

        /// <summary>
        /// Acts only while the video pane is expanded; it shows a warning and marks that the bar
        /// video button is not needed alongside it.
        /// </summary>
        public void UpdateVideoBarToNoVideoState()
        {
            if (this.VideoControlPaneGrid.Height.Value > 0)
            {
                this.UpdateVideoBarWithImageAndMessage(this.myImageStore.VideoWarningImage, "String_VideoUnavailable", false);
            }
        }

        /// <summary>
        /// Remote-stop information message that keeps the bar video button available.
        /// </summary>
        private void UpdateVideoBarToRemoteStopState()
        {
            this.UpdateVideoBarWithImageAndMessage(this.myImageStore.VideoInformationImage, "String_VideoRemoteStop", true);
        }

        /// <summary>
        /// No-camera warning; the optional argument defaults to keeping the bar video button.
        /// </summary>
        public void UpdateVideoBarWithVideoControlsNoCamera()
        {
            this.UpdateVideoBarWithImageAndMessage(this.myImageStore.VideoWarningImage, "String_VideoNoCamera");
        }

        /// <summary>
        /// Shared layout for a single icon plus a message with a close button, drawn only when the
        /// video window exists. It also drops any pending accept-state request.
        /// </summary>
        private void UpdateVideoBarWithImageAndMessage(BitmapImage bitMap, string stringName, bool needCCBarButton = true)
        {
            if (this.myVideoWindow != null)
            {
                if (this.acceptStatePending == true)
                {
                    this.acceptStatePending = false;
                }

                this.VideoControlPane.Children.Clear();

                double fLeft = 4;
                double fRight = 0;

                Image bIcon = new Image();
                bIcon.Source = bitMap;
                bIcon.Width = 24;
                bIcon.Height = 24;
                bIcon.Visibility = Visibility.Visible;

                Canvas.SetTop(bIcon, 3);
                Canvas.SetLeft(bIcon, fLeft);
                this.VideoControlPane.Children.Add(bIcon);
                // With the 24-wide icon placed at 4, text starts at 32. The close icon reserves 24
                // plus 4, so in a 300-wide pane the message may be 300 - 32 - 28 = 240 wide.
                fLeft += bIcon.Width + 4;
                fRight += this.AddVideoCloseIcon() + 4;

                TextBlock message = this.CreateVideoBarMessage(stringName, this.VideoControlPane.ActualWidth - fLeft - fRight);
                Canvas.SetLeft(message, fLeft);
                this.VideoControlPane.Children.Add(message);
                // Records whether this message should keep the bar video button;
                // CreateCCBarVideoButton reads this flag.
                this.videoWarningWithCCBarButton = needCCBarButton;

                this.UpdateWindowHeightIfLoaded();
            }
        }

        /// <summary>
        /// Builds a left-aligned, wrapping 11-point message whose text comes from the language
        /// manager by string name. MaxWidth bounds the wrapping to the space between the left and
        /// right icons.
        /// </summary>
        private TextBlock CreateVideoBarMessage(string stringName, double useableWidth)
        {
            TextBlock textBlock = new TextBlock();
            // Vertical centering and spinner placement need the measured size, so they happen in
            // the Loaded handler rather than here.
            textBlock.Loaded += this.VideoInfoMessage_Loaded;
            textBlock.Text = this.myLanguageManager.GetDisplayText(stringName);
            textBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
            textBlock.MaxWidth = useableWidth;
            textBlock.FontSize = 11;
            textBlock.FontStyle = Framework.GUIConstants.FontStyle;
            textBlock.FontFamily = Framework.GUIConstants.FontFamily;
            textBlock.Background = Brushes.Transparent;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.TextAlignment = TextAlignment.Left;
            return textBlock;
        }

        private void VideoInfoMessage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBlock textBlock = (TextBlock)sender;
                // Centers the text vertically with equal top and bottom margins, rounded up: a
                // 30-high pane and a 15-high text give ceil(7.5) = 8. Text taller than the pane
                // gives a negative margin.
                double vmargin = Math.Ceiling((this.VideoControlPane.ActualHeight - textBlock.ActualHeight) / 2);
                textBlock.Margin = new Thickness(0, vmargin, 0, vmargin);

                // Only the initiating layout sets Tag, and there the spinner is placed 4 units
                // after the text's right end.
                if (textBlock.Tag != null)
                {
                    Canvas.SetLeft(this.VideoSpinner, Canvas.GetLeft(textBlock) + textBlock.ActualWidth + 4);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Logger.Debug("LyncCallControlBar: VideoInfoMessage_Loaded Exception :", exp);
            }
        }

        /// <summary>
        /// Rebuilds the pane with live controls instead of a message: pause/resume while video is
        /// active, and the close icon while video is available but stopped.
        /// </summary>
        public void UpdateVideoBarWithVideoControlsAvailable()
        {
            this.VideoControlPane.Children.Clear();

            double fLeft = 0;

            if (this.myVideoWindow != null && this.myVideoWindow.VideoControlViewModel != null)
            {
                if (VideoControlModelState.IsVideoActive(this.myVideoWindow.VideoControlViewModel.State))
                {
                    fLeft += this.CreateVideoPauseResumeIcon(fLeft) + 4;
                }

                if (VideoControlModelState.IsVideoAvailableStopped(this.myVideoWindow.VideoControlViewModel.State))
                {
                    this.AddVideoCloseIcon();
                }
                // No warning is shown in this layout, so the flag is cleared.
                this.videoWarningWithCCBarButton = false;
            }
        }
        #endregion Methods/Functions/Routines

        #region VideoMute Button Based Functions
        /// <summary>
        /// Sets the pause/resume button's image and tooltip from LocalVideoMuted: when muted it
        /// offers "resume" with the ON image, otherwise "pause" with the normal image.
        /// </summary>
        private void addVideoPauseResumeButtonContent()
        {
            ToolTip localVideoMuteToolTip = new ToolTip();
            BitmapImage videoMuteImage;

            if (this.myVideoWindow.VideoControlViewModel.LocalVideoMuted)
            {
                localVideoMuteToolTip.Content = this.myLanguageManager.GetDisplayText("String_VideoResume");
                videoMuteImage = this.myImageStore.VideoMuteImageON;
            }
            else
            {
                localVideoMuteToolTip.Content = this.myLanguageManager.GetDisplayText("String_VideoPause");
                videoMuteImage = this.myImageStore.VideoMuteImage;
            }

            Image image = new Image();
            image.Source = videoMuteImage;
            image.MaxWidth = 24;
            this.VideoControlButton.Content = image;
            this.VideoControlButton.Visibility = Visibility.Visible;

            localVideoMuteToolTip.PlacementTarget = this.VideoControlButton;
            localVideoMuteToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
            localVideoMuteToolTip.VerticalOffset = 4;
            this.VideoControlButton.ToolTip = localVideoMuteToolTip;
            this.VideoControlButton.MouseEnter += this.VideoMute_MouseEnter;
            this.VideoControlButton.MouseLeave += this.VideoMute_MouseLeave;
        }

        /// <summary>
        /// The hover image is the same whether or not local video is muted.
        /// </summary>
        private void VideoMute_MouseEnter(object sender, EventArgs e)
        {
            Image image = new Image();
            image.MaxWidth = 24;
            image.Source = this.myImageStore.VideoMuteImageMouseOver;
            this.VideoControlButton.Content = image;
        }

        /// <summary>
        /// Leaving restores the image that matches the muted state, as in
        /// addVideoPauseResumeButtonContent.
        /// </summary>
        private void VideoMute_MouseLeave(object sender, EventArgs e)
        {
            Image image = new Image();
            image.MaxWidth = 24;

            if (this.myVideoWindow.VideoControlViewModel.LocalVideoMuted)
            {
                image.Source = this.myImageStore.VideoMuteImageON;
            }
            else
            {
                image.Source = this.myImageStore.VideoMuteImage;
            }

            this.VideoControlButton.Content = image;
        }

        /// <summary>
        /// Places the pause/resume button at leftPosition, fills its content and returns its width
        /// to the caller.
        /// </summary>
        private double CreateVideoPauseResumeIcon(double leftPosition)
        {
            this.VideoControlPane.Children.Add(this.VideoControlButton);
            Canvas.SetLeft(this.VideoControlButton, leftPosition);
            this.addVideoPauseResumeButtonContent();
            Logger.Debug("LyncCallControlBar:  CreateVideoControlIcon. Adding button " + this.VideoControlButton.ToolTip.ToString());
            return this.VideoControlButton.Width;
        }

        /// <summary>
        /// Refreshes only a pause/resume button that is already in the pane, while the bar is
        /// loaded and connected.
        /// </summary>
        public void UpdateVideoPauseResumeIcon()
        {
            if (this.IsLoaded && myConversation.State == "connected" && this.VideoControlPane.Children.Contains(this.VideoControlButton))
            {
                this.addVideoPauseResumeButtonContent();
            }
        }
        #endregion VideoMute Button Based Functions

        #region VideoClose Button Based Functions
        /// <summary>
        /// Adds the close button anchored 3 units from the pane's right edge. It returns a fixed 24
        /// to reserve, or 0 without adding anything when there is no video window.
        /// </summary>
        private double AddVideoCloseIcon()
        {
            double vButtonbarWidth = 0;

            if (this.myVideoWindow != null)
            {
                ToolTip localVideoClosePopupEXToolTip = new ToolTip();
                BitmapImage videoPopupExImage = this.myImageStore.VideoCloseImage;

                // The tooltip says "stop" while the video window is visible and "dismiss" when
                // only the message bar is showing.
                if (this.myVideoWindow.IsVisible)
                {
                    localVideoClosePopupEXToolTip.Content = this.myLanguageManager.GetDisplayText("String_VideoStop");
                }
                else
                {
                    localVideoClosePopupEXToolTip.Content = this.myLanguageManager.GetDisplayText("String_VideoMsgDismiss");
                }

                Image image = new Image();
                image.Source = videoPopupExImage;
                image.MaxWidth = 24;
                this.VideoCloseButton.Content = image;
                this.VideoCloseButton.Visibility = Visibility.Visible;
                this.VideoCloseButton.MouseEnter += this.VideoCloseButton_MouseEnter;
                this.VideoCloseButton.MouseLeave += this.VideoCloseButton_MouseLeave;
                vButtonbarWidth = 24;

                Canvas.SetRight(this.VideoCloseButton, 3);
                localVideoClosePopupEXToolTip.PlacementTarget = this.VideoCloseButton;
                // When the OS check returns "xp", the tooltip is pushed right by the button width
                // plus the border's right thickness.
                if (Utilities.CheckOSVersion().Equals("xp"))
                {
                    localVideoClosePopupEXToolTip.HorizontalOffset = vButtonbarWidth + this.CCBarBorder.BorderThickness.Right;
                }
                localVideoClosePopupEXToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                localVideoClosePopupEXToolTip.VerticalOffset = 4;
                this.VideoCloseButton.ToolTip = localVideoClosePopupEXToolTip;
                this.VideoControlPane.Children.Add(this.VideoCloseButton);
                Logger.Debug("LyncCallControlBar:  CreateVideoDeEscalationIcon. Adding De-escalate button. ");
            }

            return vButtonbarWidth;
        }

        /// <summary>
        /// Hover image for the close button.
        /// </summary>
        private void VideoCloseButton_MouseEnter(object sender, EventArgs e)
        {
            Image image = new Image();
            image.Source = this.myImageStore.VideoCloseImageMouseOver;
            image.MaxWidth = 24;
            this.VideoCloseButton.Content = image;
        }

        /// <summary>
        /// Restores the normal close image.
        /// </summary>
        private void VideoCloseButton_MouseLeave(object sender, EventArgs e)
        {
            Image image = new Image();
            image.Source = this.myImageStore.VideoCloseImage;
            image.MaxWidth = 24;
            this.VideoCloseButton.Content = image;
        }
        #endregion VideoClose Button Based Functions

        #region Video CCBar Button Based Functions
        /// <summary>
        /// Reveals the bar's video button when connected, when the button has been added to the
        /// call pane and when the accept button is not showing.
        /// </summary>
        public void UpdateCCBarVideoButtonIcon()
        {
            if(myConversation.State == "connected")
            { 
                if (this.CallControlPane.Children.Contains(this.CCBarVideoButton) && this.VideoAcceptButton.Visibility != Visibility.Visible)
                {
                    this.CCBarVideoButton.Visibility = Visibility.Visible;
                }
            }
        }

        public void UpdateCCBarRenegotiateVideoButtonIcon()
        {
            if (this.CallControlPane != null)
            {
                // Re-enables the bar's video button as a retry while the view-model state is the
                // string "unknown" and no renegotiation attempt has been recorded.
                if (this.CallControlPane.Children.Contains(this.CCBarVideoButton) && this.myVideoWindow != null && 
                    this.myVideoWindow.VideoControlViewModel.State.Equals("unknown") && !videoRenegotiationAttemptPerformed)
                {
                    this.CCBarVideoButton.IsEnabled = true;
                    Logger.Debug("LyncCallControlBar:  Negotiation has not completed yet, enabling the retry button. ");
                }
            }
        }

        #endregion Video CCBar Button Based Function

        #region MakeCall Button Based Functions
        /// <summary>
        /// Adds the escalate-to-video button to the call pane at leftPosition and gives it the
        /// shared video-call tooltip.
        /// </summary>
        private void CreateVideoMakeCallButton(double leftPosition)
        {
            this.CallControlPane.Children.Add(this.VideoMakeCallButton);
            Canvas.SetLeft(this.VideoMakeCallButton, leftPosition);
            BitmapImage makeVideoCallImage = this.myImageStore.EscalateToVideoImage;

            Image image = new Image();
            image.Source = makeVideoCallImage;
            image.MaxWidth = 22;
            this.VideoMakeCallButton.Content = image;
            this.VideoMakeCallButton.Visibility = Visibility.Visible;
            this.VideoMakeCallButton.MouseEnter += this.VideoMakeCallButton_MouseEnter;
            this.VideoMakeCallButton.MouseLeave += this.VideoMakeCallButton_MouseLeave;
            this.VideoMakeCallButton.ToolTip = this.myVideoCallButtonToolTip;
            Logger.Debug("LyncCallControlBar:  CreateVideoMakeCallButton. Adding Video Make Call button. ");
        }

        /// <summary>
        /// Hover image for the escalate-to-video button.
        /// </summary>
        private void VideoMakeCallButton_MouseEnter(object sender, EventArgs e)
        {
            Image image = new Image();
            image.MaxWidth = 22;
            image.Source = this.myImageStore.EscalateToVideoImageMouseOver;
            this.VideoMakeCallButton.Content = image;
        }

        /// <summary>
        /// Restores the normal escalate image.
        /// </summary>
        private void VideoMakeCallButton_MouseLeave(object sender, EventArgs e)
        {
            Image image = new Image();
            image.MaxWidth = 22;
            image.Source = this.myImageStore.EscalateToVideoImage;
            this.VideoMakeCallButton.Content = image;
        }
        #endregion MakeCall Button Based Functions

        #region Video Accept Button Based Functions
        /// <summary>
        /// Applies the template first, because the "videoControl" image can only be found by name
        /// in a template that has been applied; the image gets the active icon.
        /// </summary>
        private void VideoControlButton_Initialized(object sender, EventArgs e)
        {
            bool result = this.VideoControlButton.ApplyTemplate();

            if (result == true)
            {
                Image image = (Image)this.VideoControlButton.Template.FindName("videoControl", this.VideoControlButton);

        if (image != null)
                {
                    image.Source = this.myImageStore.VideoActiveImage;
                }
            }
            else
            {
                Logger.Debug("LyncCallControlBar:  VideoControlButton ApplyTemplate() failed. ");
            }
        }
        #endregion Video Accept Button Based Functions

        #region Common Functions : Video Methods/Functions/Routines
        /// <summary>
        /// Brings the bar and video window in line with the view-model state; when the video window
        /// does not exist, only the connected-state refresh at the end runs.
        /// </summary>
        public void UpdateVideoDisplay()
        {
            if (this.myVideoWindow != null)
            {
                Logger.Debug("LyncCallControlBar:  UpdateVideoDisplay. Video state " + this.myVideoWindow.VideoControlViewModel.State);
                if (VideoControlModelState.IsVideoAvailable(this.myVideoWindow.VideoControlViewModel.State) == true)
                {
                    // Active video with a loaded bar opens the window: it adds the user control,
                    // hides its text and expands the pane grid to the border height plus the
                    // resize frame height minus 1.
                    if (VideoControlModelState.IsVideoActive(this.myVideoWindow.VideoControlViewModel.State) == true)
                    {
                        if (this.IsLoaded == true)
                        {

                            this.myVideoWindow.AddVideoUserControl();
                            this.myVideoWindow.VideoWindowTextVisibility = Visibility.Collapsed;
                            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                            this.VideoControlPaneGrid.Height = new GridLength(this.VideoControlPaneBorder.Height + (SystemParameters.ResizeFrameHorizontalBorderHeight - 1));
                            videoBarWaitToShow = false;

                            // A hidden bar keeps the video window hidden; otherwise the window is
                            // sized and positioned under the bar.
                            if (this.Visibility == Visibility.Hidden)
                            {
                                this.myVideoWindow.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                this.SetVideoSizePosition();
                            }

                            if (this.myVideoManager.CameraStarted != true)
                            {
                                this.UpdateVideoBarWithVideoControlsNoCamera();
                            }
                            else
                            {
                                this.UpdateVideoBarWithVideoControlsAvailable();
                            }

                            Logger.Debug("LyncCallControlBar:  UpdateVideoDisplay open video window. Video state " + myVideoWindow.VideoControlViewModel.State);
                        }
                        else
                        {
                            // Before load, the update is deferred through updateVideoOnceLoaded.
                            Logger.Debug("LyncCallControlBar:  UpdateVideoDisplay unable to open video window due to call control bar not loaded, cache update till available. Video state " +
                                                myVideoWindow.VideoControlViewModel.State);
                            this.updateVideoOnceLoaded = true;
                        }
                    }
                    else
                    {
                        // Video that is available but not active also defers before load. After
                        // load it expands the pane only when videoBarWaitToShow and
                        // updateVideoOnceLoaded are both set.
                        if (this.IsLoaded == false)
                        {
                            this.updateVideoOnceLoaded = true;
                        }
                        else
                        {
                            if (this.IsLoaded == true && videoBarWaitToShow == true && this.updateVideoOnceLoaded == true)
                            {
                                this.VideoControlPaneGrid.Height = new GridLength(this.VideoControlPaneBorder.Height + (SystemParameters.ResizeFrameHorizontalBorderHeight - 1));
                                this.UpdateWindowHeight();
                                videoBarWaitToShow = false;
                            }
                        }
                    }
                }
                else if (this.myVideoWindow.VideoControlViewModel.NeedUpdateVideoControl == true)
                {
                    // With no availability, a pending control update still adds the user control
                    // instead of collapsing.
                    this.myVideoWindow.AddVideoUserControl();
                    Logger.Debug("LyncCallControlBar:  UpdateVideoDisplay add video control. Video state " + this.myVideoWindow.VideoControlViewModel.State);
                }
                else
                {
                    // don't collapse the video window if the video call is trigger from persona menu for LYIOPT-143                          
                    if (!myConversation.VideoCallFromPersona)
                    {

                        // Video Availability = None, collapse window, to allow for basic call control only
                        this.CollapseVideoPortion(false);

                        Logger.Debug("LyncCallControlBar:  UpdateVideoDisplay close video window. Video state " + myVideoWindow.VideoControlViewModel.State);
                    }
                    else
                    {
                        Logger.Debug("LyncCallControlBar:  UpdateVideoDisplay Video call from Persona Menu in progress, restrict collapsing of the video window. Video state " 
                            +  myVideoWindow.VideoControlViewModel.State);
                    }

                }
                // The update request is consumed on every pass that has a video window, whichever
                // branch ran.
                this.myVideoWindow.VideoControlViewModel.NeedUpdateVideoControl = false;
            }

            // Mid-call buttons are refreshed on every call while connected, even without a video
            // window.
            if (myConversation.State == "connected")
            {
                UpdateMidCallButtonsInConnectedState();
            }
        }

        /// <summary>
        /// Sizes the video window by preview mode and docks it directly under the bar.
        /// </summary>
        private void SetVideoSizePosition()
        {
            Logger.Debug("SetVideoSizePosition");
            if (this.myVideoWindow.VideoControlViewModel.BigPreview)
            {
                this.UpdateVideoWindowSizeWithBigPreview();
            }
            else
            {
                this.UpdateVideoWindowSize();
            }

            // M22 is the vertical device-pixel scale. Dividing the conversation window's height by
            // it converts that height to the same units as Top and the pane heights, so the video
            // top is Top plus that height, the frame border, the call pane and the video pane
            // border.
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            if (this.CCBarRectangle.IsVisible == true)
            {
                this.myVideoWindow.SetVideoWindowLocation(Left + SystemParameters.ResizeFrameVerticalBorderWidth,
                    Top + (this.myConversation.ClientConversationWindowHeight / m.M22) + SystemParameters.ResizeFrameHorizontalBorderHeight + CallControlPane.Height + VideoControlPaneBorder.Height);
            }
            else
            {
                this.myVideoWindow.SetVideoWindowLocation(Left + SystemParameters.ResizeFrameVerticalBorderWidth,
                    Top + (this.myConversation.ClientConversationWindowHeight / m.M22) + SystemParameters.ResizeFrameHorizontalBorderHeight + CallControlPane.Height + VideoControlPaneBorder.Height);
            }

            // A window that has never loaded must be shown once; after that, toggling Visibility
            // is enough.
            if (!this.myVideoWindow.IsLoaded)
            {
                this.myVideoWindow.Show();
            }
            else
            {
                this.myVideoWindow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Computes the remote video height from the bar width and the aspect ratio, shrinking the
        /// conversation window when the result would overflow the work area. Returns 0 without a
        /// video window.
        /// </summary>
        private double CalculateDisiredVideoWindowHeight()
        {
            double remoteHeight = 0.0;
            if (this.myVideoWindow != null)
            {
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                double exactWidth = this.ActualWidth - 2 * SystemParameters.ResizeFrameVerticalBorderWidth;

                if (this.myConversation.VideoControlViewModel.BigPreview == true)
                {
                    // For example, ActualWidth 330 with 5-unit borders leaves 320; at a 16:9 ratio
                    // that gives 180. Big preview uses the local ratio, otherwise the remote one.
                    remoteHeight = exactWidth / this.myConversation.VideoControlViewModel.LocalAspectRatio;
                }
                else
                {
                    remoteHeight = exactWidth / this.myConversation.VideoControlViewModel.RemoteAspectRatio;
                }

                double desiredWindowHeight = SystemParameters.ResizeFrameHorizontalBorderHeight * 2 + CallControlPane.Height + remoteHeight + VideoControlPaneBorder.Height +
                    (this.myConversation.ClientConversationWindowHeight / m.M22);

                if ((desiredWindowHeight) > SystemParameters.WorkArea.Height)
                {
                    // the window is too high. We must resize the conversation window so that the videowindow will fit within
                    // the standard 10 pixels or so offset from the bottom of the desktop
                    int newConversationHeight = (int)(this.myConversation.ClientConversationWindowHeight - (desiredWindowHeight - SystemParameters.WorkArea.Height) * m.M22);
                    myConversation.NativeConversationWindow.Resize(myConversation.ClientConversationWindowWidth, newConversationHeight);
                    // The conversation height is read again after Resize; only a real shrink that
                    // now fits the work area replaces remoteHeight with the leftover space.
                    // Otherwise the unclamped height is returned.
                    if (this.myConversation.ClientConversationWindowHeight > newConversationHeight)
                    {
                        // We have managed to resize the conversation window to make room for the video
                        if (this.myConversation.ClientConversationWindowHeight < SystemParameters.WorkArea.Height * m.M22)
                        {
                            //Now since the converstion window is smaller than the avialable area we are guaranteed that we can fit the video. 
                            //since the above resize is based upon the current position without resampling from the conversation window
                            //the difference in size will ensure that we have sufficient room. The conversation window will not move
                            //Just recalculate desiredWindowHeight
                            remoteHeight = SystemParameters.WorkArea.Height - (this.myConversation.ClientConversationWindowHeight / m.M22) -
                                SystemParameters.ResizeFrameHorizontalBorderHeight * 2 - CallControlPane.Height - VideoControlPaneBorder.Height;
                        }
                    }
                }
            }
            return remoteHeight;
        }
        #endregion
    }
}
