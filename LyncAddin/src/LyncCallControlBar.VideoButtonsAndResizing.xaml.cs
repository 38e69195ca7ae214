/*
 * Manages the video part of the call control bar: hiding and sizing the video pane and video
 * window, the buttons that start, accept, decline or close video, and mouse-driven resizing of the
 * bar together with the native conversation window. Sizing starts from the bar's width. A video
 * height is derived, pushed to the video window and VideoGrid, and the bar height is then rebuilt
 * from the conversation window height converted to device-independent units. The Create*Icon
 * methods add the answer buttons to the VideoControlPane canvas and return the width each one
 * uses, and CollapseVideoPortion clears that canvas again. Resizing works as a flag machine: a
 * mouse-down on an edge rectangle sets isResizing and resizeType, moves resize while the left
 * button is held, and button-up or leaving the rectangle applies one last resize and clears the
 * flag.
 */
namespace LyncAddin
{
    using interop.UIAutomationCore;
    using Framework;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Threading;
    using System.Windows.Shapes;
    using LyncAddin;
    using System.Windows.Controls.Primitives;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for LyncCallControlBar.xaml
    /// </summary>
    public partial class LyncCallControlBar : Window, ICallControlBar, IUIAutomationStructureChangedEventHandler
    {
        /// <summary>
        /// Collapse video portion of call control bar
        /// </summary>
        public void CollapseVideoPortion(bool force = true)
        {
            // With no video window the method does nothing at all, including leaving
            // videoBarWaitToShow untouched.
            if (myVideoWindow != null)
            {
                // The warning flag is cleared on every call that has a video window, whether or
                // not the video bar is currently shown.
                videoWarningWithCCBarButton = false;

                // Check if video bar is present or not. If not simply return.
                if (VideoControlPaneGrid.Height.Value > 0)
                {
                    // When the remote side has stopped video and the caller did not force, the bar
                    // is switched to its remote-stop look instead of being hidden. The default
                    // force=true always takes the hide branch.
                    if ((myVideoWindow.VideoControlViewModel.State.Equals("remoteStop")) && !force)
                    {
                        UpdateVideoBarToRemoteStopState();
                    }
                    else
                    {
                        // A zero row height hides the pane. Clearing the canvas lets the
                        // Create*Icon methods add the same buttons again later, since WPF throws
                        // when an element that is already a child is added a second time.
                        VideoControlPaneGrid.Height = new GridLength(0);
                        VideoControlPane.Children.Clear();
                        // Any deferred remote-stop display is dropped because the bar has just
                        // been hidden.
                        videoBarWaitToShow = false;
                    }

                    // This runs after either branch above, so the video itself is hidden even when
                    // the bar is kept in its remote-stop state.
                    if ((myVideoWindow != null) && (myVideoWindow.Visibility != System.Windows.Visibility.Collapsed))
                    {
                        myVideoWindow.RemoveVideoUserControl();
                        myVideoWindow.Visibility = Visibility.Collapsed;
                        // Removing the VideoGrid height takes away the space reserved for video,
                        // which UpdateWindowHeight below then reflects in the window size.
                        VideoGrid.Height = new GridLength(0);
                    }

                    if (VideoAltButtonPopup.IsOpen)
                    {
                        VideoAltButtonPopup.IsOpen = false;
                    }

                    // Before the window has loaded, layout sizes are not usable, so the height
                    // update is skipped.
                    if (IsLoaded)
                    {
                        UpdateWindowHeight();
                    }

                    // CanMinimize turns off frame resizing while no video is shown.
                    this.ResizeMode = ResizeMode.CanMinimize;
                    this.VideoAcceptButton.Visibility = System.Windows.Visibility.Collapsed;
                    this.VideoDeclineButton.Visibility = System.Windows.Visibility.Collapsed;
                    this.VideoAltButton.Visibility = System.Windows.Visibility.Collapsed;
                    Logger.Debug("LyncCallControlBar:  Collapse video window and video bar.");
                }
                else
                {
                    // The bar is not shown and the window has not loaded yet, so a non-forced
                    // remote-stop request is remembered and returns early. A later non-forced call
                    // made after load picks it up in the branch below.
                    if (!IsLoaded && myVideoWindow.VideoControlViewModel.State.Equals("remoteStop") && !force)
                    {
                        videoBarWaitToShow = true;
                        return;
                    }
                    else if (IsLoaded && !force && videoBarWaitToShow)
                    {
                        // After load, the remembered request is shown only if the state is still
                        // remoteStop. The flag is cleared in either case so the request is handled
                        // once.
                        if (myVideoWindow.VideoControlViewModel.State.Equals("remoteStop"))
                        {
                            UpdateVideoBarToRemoteStopState();
                        }
                        
                        videoBarWaitToShow = false;
                        return;
                    }

                    // Forced calls, or calls with nothing pending, simply clear the deferred flag.
                    videoBarWaitToShow = false;
                }
            }
        }

        /// <summary>
        /// Call when exceptions happened in media handling.
        /// </summary>
        public void CleanupVideoControlInErrorCases()
        {
            // Only the video user control is detached here. Pane heights, buttons and window
            // visibility are left as they are.
            if (myVideoWindow != null)
            {
                myVideoWindow.RemoveVideoUserControl();
            }
        }

        /// <summary>
        /// Setup video window size
        /// </summary>
        public void UpdateVideoWindowSize()
        {
            // Width is the client width inside both vertical frame borders. For example, an
            // ActualWidth of 400 with a 4-unit border gives 392.
            double width = this.ActualWidth - SystemParameters.ResizeFrameVerticalBorderWidth * 2;  // Calcuate the actual width
            // This height is only used for the positive-size test below. The height actually
            // applied comes from CalculateDisiredVideoWindowHeight.
            double height = width / myConversation.VideoControlViewModel.RemoteAspectRatio; // Calculate the correct aspect ratio

            // A window that is not loaded or is hidden may have no presentation source, so the
            // device transform below could not be read.
            if (IsLoaded && (Visibility != System.Windows.Visibility.Hidden))
            {
                // M22 is device pixels per device-independent unit vertically, for example 1.25 at
                // 120 DPI.
                Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                if (height > 0 && width > 0 && myVideoWindow != null)
                {
                    // In big-preview mode sizing is driven by the local aspect ratio instead, and
                    // the rest of this branch is skipped.
                    if (myConversation.VideoControlViewModel.BigPreview)
                    {
                        UpdateVideoWindowSizeWithBigPreview();
                        return;
                    }
                    else
                    {
                        height = CalculateDisiredVideoWindowHeight();
                        // Reset the remote and local video size and location
                        myVideoWindow.SetVideoWindowSize(height, width);
                        myVideoWindow.SetVideoControlSizeWhenResizingConversation(height, width);
                        // The grid row takes the same height given to the video window, so the bar
                        // reserves exactly that space.
                        VideoGrid.Height = new GridLength(height);
                        windowHelper.SetPaneBorderHeight();
                        // MinHeight is recomputed from the new video height before Height itself
                        // is set.
                        this.MinHeight = CalcualteMinWindowHeight();
                        // The bar height is the conversation window height in device-independent
                        // units, plus the pane offset, plus the video height. For example, 500 px
                        // at M22 1.25 gives 400, and with an offset of 60 and a video height of
                        // 300 the bar becomes 760.
                        this.Height = myConversation.ClientConversationWindowHeight / transform.M22 + windowHelper.PaneOffset + VideoGrid.Height.Value;
                        windowHelper.UpdateBlurWindow();
                        ValidateWindowPosition();
                    }
                }
            }
            else
            {
                Logger.Debug("LyncCallControlBar:  UpdateVideoWindowSize not processed due to the call control bar not currently loaded or in min/max size");
            }
        }

        /// <summary>
        /// Follows the same sizing sequence as UpdateVideoWindowSize, but uses the local aspect
        /// ratio. It also pins the local video to the top-left corner and makes it visible, so the
        /// local preview fills the video area.
        /// </summary>
        private void UpdateVideoWindowSizeWithBigPreview()
        {
            Logger.Debug("LyncCallControlBar:  UpdateVideoWindowSizeWithBigPreview. Video state " + this.myVideoWindow.VideoControlViewModel.State);
            if ((myVideoWindow != null) && IsLoaded && (Visibility != System.Windows.Visibility.Hidden))
            {
                double width = this.ActualWidth - SystemParameters.ResizeFrameVerticalBorderWidth * 2;  // Calcuate the actual width
                // Calculate the correct aspect ratio for the Big preview size
                double height = width / myConversation.VideoControlViewModel.LocalAspectRatio;

                // If the width is not positive or the local aspect ratio is not positive, nothing
                // is resized.
                if (height > 0 && width > 0)
                {
                    height = CalculateDisiredVideoWindowHeight();
                    // Reset the local size and location
                    myVideoWindow.SetVideoWindowSize(height, width);
                    myVideoWindow.SetVideoControlSizeWhenResizingConversation(height, width);
                    // Top and left are reset to zero so the preview starts at the video area's
                    // origin rather than at a previous offset.
                    myVideoWindow.VideoControlViewModel.LocalVideoWindowTop = 0;
                    myVideoWindow.VideoControlViewModel.LocalVideoWindowLeft = 0;
                    myVideoWindow.VideoControlViewModel.LocalWindowVisibility = Visibility.Visible;
                    VideoGrid.Height = new GridLength(height);
                    // The transform is read only after the loaded and visible checks above, which
                    // guarantee a presentation source.
                    Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                    windowHelper.SetPaneBorderHeight();
                    this.MinHeight = CalcualteMinWindowHeight();
                    this.Height = myConversation.ClientConversationWindowHeight / transform.M22 + windowHelper.PaneOffset + VideoGrid.Height.Value;
                    windowHelper.UpdateBlurWindow();
                    ValidateWindowPosition();
                }
            }
        }

        /// <summary>
        /// The click is forwarded to the view model and the bar itself changes nothing.
        /// </summary>
        private void VideoControlButton_Click(object sender, RoutedEventArgs e)
        {
            if (myVideoWindow != null)
            {
                if (myVideoWindow.VideoControlViewModel != null) 
                {
                    myVideoWindow.VideoControlViewModel.UserClickVideoControl();
                }
            }
        }

        private void CCBarVideoButton_Click(object sender, RoutedEventArgs e)
        {
            if (myVideoWindow != null)
            {
                if (myVideoWindow.VideoControlViewModel != null)
                {
                    // When video is available but stopped, the click asks the view model to start
                    // it. The button is disabled before the request, so further clicks are
                    // ignored.
                    if (VideoControlModelState.IsVideoAvailableStopped(myVideoWindow.VideoControlViewModel.State))
                    {
                        CCBarVideoButton.IsEnabled = false;
                        myVideoWindow.VideoControlViewModel.UserClickVideoStartStop(false, true);
                    }
                    else if (AddinConversationState.isInAnActiveCall(myConversation.State) && !videoRenegotiationAttemptPerformed)
                    {
                        // Otherwise, during an active call, a hold is sent to renegotiate video.
                        // Setting videoRenegotiationAttemptPerformed means this path runs at most
                        // once while that flag stays true.
                        CCBarVideoButton.IsEnabled = false;
                        videoRenegotiationAttemptPerformed = true;
                        // The conversation is marked before HoldCall is issued so the hold it
                        // sends is flagged as forced.
                        myConversation.ForceHoldUnholdSent = true;
                        myConversationManager.HoldCall(myConversation);
                    }
                }
            }
        }

        private void VideoMakeCallButton_Click(object sender, RoutedEventArgs e)
        {
            // While the preferred device mode is switching, the call is refused and the control
            // pane shows retry text instead.
            if (myPreferredDeviceManager.SwitchModeInProgress)
            {
                updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                return;
            }
            else if (!myConversationManager.CanInitiateThisCall(myConversation))
            {
                // The conversation manager refused this call, so the bar checks for an active
                // conversation once the popup has closed.
                CheckForActiveConversationAfterPopupHasClosed();
                return;
            }

            // Use one to one chat if it is possible
            ContactDictionary participantList = ((LyncAddinConversationManager)myConversationManager).GetParticipants(myConversation.NativeConversation.Participants);
            // A video call is placed only with exactly one participant. A null list or any other
            // count does nothing and gives no feedback.
            if (participantList != null && participantList.Count == 1)
            {
                myConversationManager.MakeVideoCall(myConversation);
            }
        }

        private void VideoAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (myVideoWindow != null)
            {
                if (myVideoWindow.VideoControlViewModel != null)
                {
                    // The accept prompt is cleared first. The first argument passes whether the
                    // video window is currently visible.
                    myVideoWindow.VideoControlViewModel.PromptUserToAcceptVideo = false;
                    myVideoWindow.VideoControlViewModel.UserClickVideoStartStop(myVideoWindow.IsVisible, false);
                }
            }
        }

        private void VideoDeclineButton_Click(object sender, RoutedEventArgs e)
        {
            if (myVideoWindow != null)
            {
                if (myVideoWindow.VideoControlViewModel != null)
                {
                    // Decline always passes true as the first argument, whatever the window's
                    // visibility.
                    myVideoWindow.VideoControlViewModel.UserClickVideoStartStop(true, false);
                }
            }
        }

        private void VideoCloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (myVideoWindow != null)
            {
                if (myVideoWindow.VideoControlViewModel != null)
                {
                    // A visible video window is stopped through the view model. Otherwise nothing
                    // is streaming, so the bar is collapsed locally and the icon and persona flag
                    // are reset.
                    if (myVideoWindow.IsVisible)
                    {
                        myVideoWindow.VideoControlViewModel.UserClickVideoStartStop(true, false);
                    }
                    else
                    {
                        CollapseVideoPortion();
                        UpdateCCBarVideoButtonIcon();
                        myConversation.VideoCallFromPersona = false;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the theme backgrounds to the video buttons and the alt popup. It then binds
        /// VideoAltButton.IsHitTestVisible to the inverse of the popup's IsOpen, so the alt button
        /// takes no clicks while its popup is open.
        /// </summary>
        private void BindingVideoAltButtonWithPopup()
        {
            Binding isHitTestVisibleBinding;
            isHitTestVisibleBinding = new Binding("IsOpen");
            // The default-theme setting chooses black, and otherwise dim gray. The MouseLeave
            // handlers below restore the same pair of colors.
            if (myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                VideoAltButtonPopupBorder.Background = Brushes.Black;
                VideoDeclineButtonTemplateBorder.Background = Brushes.Black;
                VideoAcceptButtonTemplateBorder.Background = Brushes.Black;
                VideoAltButtonTemplateBorder.Background = Brushes.Black;
            }
            else
            {
                VideoAltButtonPopupBorder.Background = Brushes.DimGray;
                VideoDeclineButtonTemplateBorder.Background = Brushes.DimGray; ;
                VideoAcceptButtonTemplateBorder.Background = Brushes.DimGray; ;
                VideoAltButtonTemplateBorder.Background = Brushes.DimGray;
            }            
            isHitTestVisibleBinding.Source = VideoAltButtonPopup;
            isHitTestVisibleBinding.Mode = BindingMode.OneWay;
            // FindResource throws if no resource named boolInverterConverter is reachable from
            // this window.
            isHitTestVisibleBinding.Converter = (IValueConverter)FindResource("boolInverterConverter");
            VideoAltButton.SetBinding(UIElement.IsHitTestVisibleProperty, isHitTestVisibleBinding);
        }

        /// <summary>
        /// Adds the accept button to the canvas at the given right offset, but only while the video
        /// window is not visible. It returns the button width, or 0 when nothing was added, so the
        /// caller can advance the position for the next button.
        /// </summary>
        private double CreateVideoAcceptIcon(double rightPosition)
        {
            double buttonWidth = 0;
            if ((myVideoWindow != null) && (myVideoWindow.Visibility != System.Windows.Visibility.Visible))
            {
                VideoControlPane.Children.Add(this.VideoAcceptButton);
                Canvas.SetRight(VideoAcceptButton, rightPosition);

                AcceptVideoButtonText.Text = myLanguageManager.GetDisplayText("String_VideoAccept");
                AcceptVideoButtonText.FontSize = 10;
                AcceptVideoButtonText.FontStyle = GUIConstants.FontStyle;
                AcceptVideoButtonText.FontFamily = GUIConstants.FontFamily;

                this.VideoAcceptButton.Visibility = System.Windows.Visibility.Visible;
                this.VideoAcceptButton.MouseEnter += new System.Windows.Input.MouseEventHandler(VideoAcceptButton_MouseEnter);
                this.VideoAcceptButton.MouseLeave += new System.Windows.Input.MouseEventHandler(VideoAcceptButton_MouseLeave);
                // The full width is returned here, while the decline and alt buttons subtract
                // negativeButtonOffset.
                buttonWidth = VideoAcceptButton.Width;
                Logger.Debug("LyncCallControlBar:  CreateVideoAcceptIcon. Adding Video accept button. ");

                // The main video button is hidden while the answer buttons are shown in its place.
                if (CCBarVideoButton.Visibility == System.Windows.Visibility.Visible)
                {
                    CCBarVideoButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            return buttonWidth;
        }

        /// <summary>
        /// On hover the border takes a fixed highlight color and the text turns black. MouseLeave
        /// restores the theme color and white text.
        /// </summary>
        private void VideoAcceptButton_MouseEnter(object sender, EventArgs e)
        {
            var converter = new System.Windows.Media.BrushConverter();
            this.VideoAcceptButtonTemplateBorder.Background = (Brush)converter.ConvertFrom("#00ddf3");
            this.AcceptVideoButtonText.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Restores the same theme background that BindingVideoAltButtonWithPopup applied.
        /// </summary>
        private void VideoAcceptButton_MouseLeave(object sender, EventArgs e)
        {
            if (myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                VideoAcceptButtonTemplateBorder.Background = Brushes.Black;
            }
            else
            {
                this.VideoAcceptButtonTemplateBorder.Background = Brushes.DimGray;
            }
            this.AcceptVideoButtonText.Foreground = Brushes.White;
        }

        /// <summary>
        /// Same pattern as CreateVideoAcceptIcon, applied to the decline button.
        /// </summary>
        private double CreateVideoDeclineIcon(double rightPosition)
        {
            double buttonWidth = 0;
            if ((myVideoWindow != null) && (myVideoWindow.Visibility != System.Windows.Visibility.Visible))
            {
                VideoControlPane.Children.Add(this.VideoDeclineButton);
                Canvas.SetRight(VideoDeclineButton, rightPosition);

                DeclineVideoButtonText.Text = myLanguageManager.GetDisplayText("String_VideoDecline");
                DeclineVideoButtonText.FontSize = 10;
                DeclineVideoButtonText.FontStyle = GUIConstants.FontStyle;
                DeclineVideoButtonText.FontFamily = GUIConstants.FontFamily;
                DeclineVideoButtonText.Foreground = Brushes.White;

                this.VideoDeclineButton.Visibility = System.Windows.Visibility.Visible;
                this.VideoDeclineButton.MouseEnter += new System.Windows.Input.MouseEventHandler(VideoDeclineButton_MouseEnter);
                this.VideoDeclineButton.MouseLeave += new System.Windows.Input.MouseEventHandler(VideoDeclineButton_MouseLeave);
                // Subtracting the offset makes the next button overlap this one. For example, a
                // width of 80 with an offset of 5 returns 75.
                buttonWidth = VideoDeclineButton.Width - negativeButtonOffset;
                Logger.Debug("LyncCallControlBar:  CreateVideoAcceptIcon. Adding Video decline button. ");

                if (CCBarVideoButton.Visibility == System.Windows.Visibility.Visible)
                {
                    CCBarVideoButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            return buttonWidth;
        }

        private void VideoDeclineButton_MouseEnter(object sender, EventArgs e)
        {
            var converter = new System.Windows.Media.BrushConverter();
            this.VideoDeclineButtonTemplateBorder.Background = (Brush)converter.ConvertFrom("#00ddf3");
            this.DeclineVideoButtonText.Foreground = Brushes.Black;
        }

        private void VideoDeclineButton_MouseLeave(object sender, EventArgs e)
        {
            if (myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                VideoDeclineButtonTemplateBorder.Background = Brushes.Black;
            }
            else
            {
                this.VideoDeclineButtonTemplateBorder.Background = Brushes.DimGray;
            }
            this.DeclineVideoButtonText.Foreground = Brushes.White;
        }

        /// <summary>
        /// Same pattern for the alt button, which shows a chevron image and a tooltip instead of
        /// text.
        /// </summary>
        private double CreateVideoAltAcceptIcon(double rightPosition)
        {
            double buttonWidth = 0;
            if ((myVideoWindow != null) && (myVideoWindow.Visibility != System.Windows.Visibility.Visible))
            {
                VideoControlPane.Children.Add(this.VideoAltButton);
                Canvas.SetRight(VideoAltButton, rightPosition);

                ToolTip tip = new ToolTip();
                tip.Content = myLanguageManager.GetDisplayText("String_VideoAlternative");

                BitmapImage img = myImageStore.ChevronAltImage;
                AltVideoButtonImage.Source = img;
                // The image width is fixed at 22 regardless of the source bitmap's size.
                AltVideoButtonImage.Width = 22;

                this.AltVideoButtonImage.Visibility = System.Windows.Visibility.Visible;
                this.VideoAltButton.Visibility = System.Windows.Visibility.Visible;
                this.VideoAltButton.ToolTip = tip;
                this.VideoAltButton.MouseEnter += new System.Windows.Input.MouseEventHandler(VideoAltButton_MouseEnter);
                this.VideoAltButton.MouseLeave += new System.Windows.Input.MouseEventHandler(VideoAltButton_MouseLeave);
                buttonWidth = VideoAltButton.Width - negativeButtonOffset;
                Logger.Debug("LyncCallControlBar:  VideoAltButton. Adding Video alt accept button. ");

                if (CCBarVideoButton.Visibility == System.Windows.Visibility.Visible)
                {
                    CCBarVideoButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            return buttonWidth;
        }

        private void VideoAltButton_MouseEnter(object sender, EventArgs e)
        {
            var converter = new System.Windows.Media.BrushConverter();
            this.VideoAltButtonTemplateBorder.Background = (Brush)converter.ConvertFrom("#00ddf3");

            // On hover the chevron is swapped for its black version so it stays visible on the
            // highlight. MouseLeave swaps it back.
            BitmapImage img = myImageStore.ChevronAltBlackImage;
            AltVideoButtonImage.Source = img;
        }

        private void VideoAltButton_MouseLeave(object sender, EventArgs e)
        {
            if (myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                VideoAltButtonTemplateBorder.Background = Brushes.Black;
            }
            else
            {
                this.VideoAltButtonTemplateBorder.Background = Brushes.DimGray;
            }
            BitmapImage img = myImageStore.ChevronAltImage;
            AltVideoButtonImage.Source = img;
        }

        /// <summary>
        /// Rebuilds the popup content from scratch on each mouse-down on the alt button, so it
        /// always holds a single accept-and-pause entry. Clearing the rows and children first stops
        /// them from piling up across presses.
        /// </summary>
        private void BuildVideoAltMenu()
        {
            VideoAltPopupGrid.Children.Clear();
            VideoAltPopupGrid.RowDefinitions.Clear();

            // The text block is kept in a field so the hover handlers can recolor the current
            // instance.
            VideoAltMenuButtonText = new TextBlock();
            VideoAltMenuButtonText.Text = myLanguageManager.GetDisplayText("String_VideoAcceptAndPause");
            VideoAltMenuButtonText.FontSize = 10;
            VideoAltMenuButtonText.FontStyle = GUIConstants.FontStyle;
            VideoAltMenuButtonText.FontFamily = GUIConstants.FontFamily;
            VideoAltMenuButtonText.Foreground = Brushes.White;
            VideoAltMenuButtonText.Height = 25;
            if (myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                VideoAltMenuButtonText.Background = Brushes.Black;
            }
            else
            {
                VideoAltMenuButtonText.Background = Brushes.DimGray;
            }

            // The entry's click handler, AltVideo_Click, accepts video muted and then closes the
            // popup.
            Button AcceptAndPauseButton = new Button();
            AcceptAndPauseButton.Content = VideoAltMenuButtonText;
            AcceptAndPauseButton.HorizontalAlignment = HorizontalAlignment.Center;
            AcceptAndPauseButton.VerticalAlignment = VerticalAlignment.Center;
            AcceptAndPauseButton.Name = "AcceptAndPause";
            AcceptAndPauseButton.Click += new RoutedEventHandler(AltVideo_Click);
            AcceptAndPauseButton.Height = 20;
            // The negative padding differs by OS version.
            if (Utilities.IsOSWindows7OrNewer)
            {
                AcceptAndPauseButton.Padding = new Thickness(-2);
            }
            else
            {
                AcceptAndPauseButton.Padding = new Thickness(-4);
            }

            AcceptAndPauseButton.MouseEnter += new System.Windows.Input.MouseEventHandler(VideoAltMenuButton_MouseEnter);
            AcceptAndPauseButton.MouseLeave += new System.Windows.Input.MouseEventHandler(VideoAltMenuButton_MouseLeave);

            // Adds one row definition and places the button at row index 1.
            PopulateAltVideoGrid(AcceptAndPauseButton, 1);
        }

        /// <summary>
        /// Hover recolors both the popup border and the entry text, so the whole popup appears
        /// highlighted.
        /// </summary>
        private void VideoAltMenuButton_MouseEnter(object sender, EventArgs e)
        {
            var converter = new System.Windows.Media.BrushConverter();
            this.VideoAltButtonPopupBorder.Background = (Brush)converter.ConvertFrom("#00ddf3");
            this.VideoAltMenuButtonText.Background = (Brush)converter.ConvertFrom("#00ddf3");
            this.VideoAltMenuButtonText.Foreground = Brushes.Black;
        }

        private void VideoAltMenuButton_MouseLeave(object sender, EventArgs e)
        {
            if (myConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                VideoAltButtonPopupBorder.Background = Brushes.Black;
                VideoAltMenuButtonText.Background = Brushes.Black;
            }
            else
            {
                this.VideoAltButtonPopupBorder.Background = Brushes.DimGray;
                this.VideoAltMenuButtonText.Background = Brushes.DimGray;
            }
            this.VideoAltMenuButtonText.Foreground = Brushes.White;
        }

        /// <summary>
        /// Accepts video muted through the view model when one exists. The popup is closed even
        /// when there is no video window.
        /// </summary>
        public void AltVideo_Click(object sender, RoutedEventArgs e)
        {
            if (myVideoWindow != null)
            {
                if (myVideoWindow.VideoControlViewModel != null)
                {
                    myVideoWindow.VideoControlViewModel.UserClickVideoAcceptMuted();
                }
            }

            VideoAltButtonPopup.IsOpen = false;
        }

        /// <summary>
        /// Appends one row definition, then places the element at the row given by menuCount and
        /// adds it to the grid.
        /// </summary>
        private void PopulateAltVideoGrid(UIElement altVideoTarget, int menuCount)
        {
            RowDefinition altMenu = new RowDefinition();
            this.VideoAltPopupGrid.RowDefinitions.Add(altMenu);
            Grid.SetRow(altVideoTarget, menuCount);
            this.VideoAltPopupGrid.Children.Add(altVideoTarget);
        }

        /// <summary>
        /// Opens the alt popup positioned relative to the alt button. For example, with the alt
        /// button 30 wide and the accept button 80 wide, the horizontal offset is 30 - 12 - 80 =
        /// -62, so the popup extends left over the accept button.
        /// </summary>
        private void VideoAcceptButton_Checked(object sender, RoutedEventArgs e)
        {
            VideoAltButtonPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            // indent to the left 12 pixels
            VideoAltButtonPopup.HorizontalOffset = VideoAltButton.ActualWidth - 12 - VideoAcceptButton.ActualWidth;
            // indent by the height of the button, two pixels
            VideoAltButtonPopup.VerticalOffset = VideoAltButton.ActualHeight + 2;
            // Opening the popup also disables hit testing on the alt button through the inverse
            // binding.
            VideoAltButtonPopup.IsOpen = true;
        }

        /// <summary>
        /// Preview events tunnel before the button handles the press, so the menu is rebuilt before
        /// the popup can open.
        /// </summary>
        private void VideoAltButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BuildVideoAltMenu();
        }

        /// <summary>
        /// Resetting IsOpen after the popup closes on its own also restores hit testing on the alt
        /// button through the binding.
        /// </summary>
        private void VideoAltButtonPopup_Closed(object sender, EventArgs e)
        {
            VideoAltButtonPopup.IsOpen = false;
        }

        /// <summary>
        /// The spinner is visible only while it is loaded into the visual tree.
        /// </summary>
        private void VideoSpinner_Loaded(object sender, RoutedEventArgs e)
        {
            VideoSpinner.Visibility = Visibility.Visible;
        }

        private void VideoSpinner_Unloaded(object sender, RoutedEventArgs e)
        {
            VideoSpinner.Visibility = Visibility.Collapsed;
        }

        #region Video Window ReSize Handling

        public void ShowVideoWarningMsg(string msg)
        {
            // This waits up to 25 × 200 ms = 5 s for the video window to become visible, so the
            // warning appears over it. The window is read through its dispatcher, and on the UI
            // thread there is no wait, since the window cannot change while that thread sleeps.
            for (int i = 0; i < 25; i++)
            {
                // A local copy lets the null check and the dispatcher lambda see the same window
                // even if the field changes meanwhile.
                var videoWindow = myVideoWindow;
                if ((videoWindow != null) && (videoWindow.Dispatcher.Invoke(() => videoWindow.Visibility) == System.Windows.Visibility.Visible))
                {
                    break;
                }
                if (this.Dispatcher.CheckAccess())
                {
                    break;
                }
                System.Threading.Thread.Sleep(200);
            }

            // The popup manager is created lazily on the first warning and kept in the field for
            // later ones.
            if (myPopupManager == null)
            {
                myPopupManager = new PopupManager("Galdevia Microsoft Lync Integration");
            }

            // The warning is queued on the application dispatcher at Send priority, so this method
            // returns without waiting for the popup.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                myPopupManager.ShowWarningMsg(this, msg);
            }), System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Runs on mouse move over an edge rectangle and acts only after one of the initiate
        /// handlers has set isResizing.
        /// </summary>
        private void window_Resize(object sender, MouseEventArgs e)
        {
            Rectangle resizeRectangle = (Rectangle)sender;
            if (isResizing)
            {
                // A released button here means the button-up was missed, so the resize ends now.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    isResizing = false;
                    resizeRectangle.ReleaseMouseCapture();
                }
                else
                {
                    // Capturing the mouse keeps moves flowing to the rectangle after the pointer
                    // leaves it. The position is taken relative to this window.
                    resizeRectangle.CaptureMouse();
                    HandleAddinWindowResizing(e.GetPosition(this));
                }
            }
        }

        /// <summary>
        /// The E type resizes from the right edge.
        /// </summary>
        private void window_initiateResizeWE(object sender, MouseButtonEventArgs e)
        {
            isResizing = true;
            resizeType = ResizeType.E;
        }

        /// <summary>
        /// The W type resizes from the left edge, which also moves the window.
        /// </summary>
        private void Window_initiateResizeWELeft(object sender, MouseButtonEventArgs e)
        {
            isResizing = true;
            resizeType = ResizeType.W;
        }

        /// <summary>
        /// Resize end point
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void window_endResize(object sender, MouseButtonEventArgs e)
        {
            // The final mouse position is applied once more before the resize ends.
            if (isResizing)
            {
                HandleAddinWindowResizing(e.GetPosition(this));
            }

            // The flag is cleared and capture released even if no resize was in progress.
            isResizing = false;
            Rectangle resizeRectangle = (Rectangle)sender;
            resizeRectangle.ReleaseMouseCapture();
        }

        /// <summary>
        /// Mouse isn't on rectangle anymore, must have went out too fast.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the rectangle mid-drag applies the last known position and ends the resize,
            // the same way button-up does.
            if (isResizing)
            {
                HandleAddinWindowResizing(e.GetPosition(this));
            }

            isResizing = false;
            Rectangle resizeRectangle = (Rectangle)sender;
            resizeRectangle.ReleaseMouseCapture();
        }

        /// <summary>
        /// Vertical resizing starts only when the video window is visible. With no video window,
        /// isResizing is left as it was.
        /// </summary>
        private void window_initiateResizeNS(object sender, MouseButtonEventArgs e)
        {
            // If Video Window  is visable and mouse left button is clicked then Resize the Window
            if (myVideoWindow != null)
            {
                if (myVideoWindow.IsVisible)
                {
                    isResizing = true;
                    resizeType = ResizeType.S;
                }
                else
                {
                    isResizing = false;
                }
            }
        }

        /// <summary>
        /// The actual resizing spot.
        /// </summary>
        /// <param name="point"></param>
        private void HandleAddinWindowResizing(Point point)
        {
            // Resizing is ignored once the native conversation window is gone.
            if (myConversation.NativeConversationWindow != null && myConversation.IsClientConversationWindowStillExist())
            {
                // isProcessingResizing blocks re-entry while a resize is running, so nested calls
                // from events raised during the resize are dropped.
                if (!isProcessingResizing)
                {
                    isProcessingResizing = true;

                    if (resizeType == ResizeType.E)
                    {
                        HandleAddinWindowResizingHorizontally(point);
                    }
                    else if (resizeType == ResizeType.W)
                    {
                        HandleAddinWindowResizingHorizontallyLeft(point);
                    }
                    else if (resizeType == ResizeType.S)
                    {
                        HandleAddinWindowResizingVertically(point);
                    }
                    else if (resizeType == ResizeType.Grip)
                    {
                        HandleAddinWindowResizingGrip();
                    }

                    isProcessingResizing = false;
                }
            }
        }

        /// <summary>
        /// The new width is the mouse X plus 5. For example, X 395 gives 400, which becomes 600 px
        /// at M11 1.5.
        /// </summary>
        private void HandleAddinWindowResizingHorizontally(Point point)
        {
            double width = point.X + 5;
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

            if (width > 0)
            {
                int widthInPixel = (int)(width * transform.M11);  // Calculcate the Width in pixel.
                // Below MinWidth the bar is clamped to MinWidth and the native window is not
                // resized.
                if (width >= this.MinWidth)
                {
                    myConversation.NativeConversationWindow.Resize(widthInPixel, myConversation.NativeConversationWindow.Height);
                    // If the native window did not reach the requested pixel width, the bar takes
                    // its actual width and MaxWidth is set there so further growth stops. For
                    // example, a request for 600 px that stays at 540 px gives 360 at M11 1.5.
                    if (myConversation.NativeConversationWindow.Width < widthInPixel)
                    {
                        this.Width = this.MaxWidth = myConversation.NativeConversationWindow.Width / transform.M11;
                    }
                    else
                    {
                        this.Width = width;
                    }
                }
                else
                {
                    this.Width = this.MinWidth;
                }

                // The dial pad is moved to follow the new bar geometry.
                myDialPadManager.MoveDialPad(this.Top, this.Left, this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value);

                // The video window takes its height from VideoGrid and its width from the bar
                // width inside both frame borders.
                if ((myVideoWindow != null) && myVideoWindow.IsVisible)
                {
                    myVideoWindow.SetVideoWindowSize(this.VideoGrid.ActualHeight, this.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2);
                    myVideoWindow.SetVideoControlSizeWhenResizingConversation(this.VideoGrid.ActualHeight, this.ActualWidth - SystemParameters.ResizeFrameVerticalBorderWidth * 2);
                }

                windowHelper.UpdateBlurWindow();
            }
        }

        /// <summary>
        /// Here point.X is measured from the bar's left edge, so a positive X shrinks the bar and a
        /// negative X grows it. For example, X 25 gives a width change of 20, which is 25 px at M11
        /// 1.25, for a new width of Width - 20.
        /// </summary>
        private void HandleAddinWindowResizingHorizontallyLeft(Point point)
        {
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            double width = point.X - 5;
            int widthInPixel = (int)(width * transform.M11);  // Calculcate the Width in pixel.

            double temporaryWidth = this.Width - width; // Get the width in device independed pixel

            // The native window's right edge in pixels is saved so it can be held fixed while the
            // left edge moves.
            int tempRight = myConversation.NativeConversationWindow.Left + myConversation.NativeConversationWindow.Width;
            int nativeConversationWindowWidth = myConversation.NativeConversationWindow.Width - widthInPixel;
            if (temporaryWidth >= this.MinWidth)
            {
                // When the bar is already at MaxWidth, further outward drags are ignored.
                if (this.Width == this.MaxWidth && width < 0)
                {
                    return;
                }

                //Some Magic happens here, I'm using the raw Windows.API.  
                NativeMethods.SetWindowPos(mocWindHandle, IntPtr.Zero, myConversation.NativeConversationWindow.Left + widthInPixel, myConversation.NativeConversationWindow.Top, nativeConversationWindowWidth, myConversation.NativeConversationWindow.Height, (UInt32)(SWP.NOOWNERZORDER | SWP.NOZORDER));
                // If the native window ended up narrower than requested, it is moved so its right
                // edge returns to tempRight, and MaxWidth is capped at that width.
                if (myConversation.NativeConversationWindow.Width < nativeConversationWindowWidth)
                {
                    //This is going to be the max width if lync can't size any larger, which would be if the addin window was at max width.
                    myConversation.NativeConversationWindow.Move(tempRight - myConversation.NativeConversationWindow.Width, myConversation.NativeConversationWindow.Top);
                    this.MaxWidth = myConversation.NativeConversationWindow.Width / transform.M11;
                }

                // The bar follows the native window's actual width and left edge, converted to
                // device-independent units.
                this.Width = myConversation.NativeConversationWindow.Width / transform.M11;
                this.Left = myConversation.NativeConversationWindow.Left / transform.M11;

                myDialPadManager.MoveDialPad(this.Top, this.Left, this.Height - windowHelper.PaneOffset + VideoControlPaneGrid.Height.Value);

                // The video window is placed inside the frame border, below the conversation area,
                // the call pane and the video pane border.
                if ((myVideoWindow != null) && myVideoWindow.IsVisible)
                {
                    if (CCBarRectangle.IsVisible)
                    {
                        myVideoWindow.SetVideoWindowLocation(this.Left + SystemParameters.ResizeFrameVerticalBorderWidth,
                                                                this.Top + myConversation.ClientConversationWindowHeight / transform.M22 + SystemParameters.ResizeFrameHorizontalBorderHeight +
                                                                CallControlPane.Height +
                                                                VideoControlPaneBorder.Height);
                    }
                    else
                    {
                        myVideoWindow.SetVideoWindowLocation(this.Left + SystemParameters.ResizeFrameVerticalBorderWidth,
                                                                this.Top + myConversation.ClientConversationWindowHeight / transform.M22 + SystemParameters.ResizeFrameHorizontalBorderHeight +
                                                                CallControlPane.Height +
                                                                VideoControlPaneBorder.Height);
                    }

                    myVideoWindow.SetVideoWindowSize(this.VideoGrid.ActualHeight, this.Width - SystemParameters.ResizeFrameVerticalBorderWidth * 2);
                    myVideoWindow.SetVideoControlSizeWhenResizingConversation(this.VideoGrid.ActualHeight, this.ActualWidth - SystemParameters.ResizeFrameVerticalBorderWidth * 2);
                }
            }
            else
            {
                // A proposed width below MinWidth is clamped, and the native window is left
                // untouched.
                this.Width = this.MinWidth;
            }

            // The blur window is updated on both paths, including the clamped one.
            windowHelper.UpdateBlurWindow();
        }
        #endregion
    }
}
