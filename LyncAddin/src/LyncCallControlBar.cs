/*
 * Code-behind for a WPF window that acts as a per-conversation call control bar, built on the Lync
 * client model. It builds the flyout content for the make-call, transfer and conference toggle
 * buttons: phone-number menu items, menu items whose Tag carries a target conversation, and labels
 * and grid rows. Clicks on that content go through myConversation and myConversationManager, and
 * most are blocked while a device switch is in progress. The window also redraws the pane for the
 * held state, keeps the audio controls in step, and shows, moves and closes one incoming-call
 * toast held in incomingPop. The template images found in the Initialized handlers are shared
 * state that the hover, press and popup-closed handlers later change.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Microsoft.Lync.Model;

using Framework;

namespace LyncAddin  {
    /// <summary>
    /// Interaction logic for LyncCallControlBar.xaml
    /// </summary>
    public partial class LyncCallControlBar : Window,ICallControlBar  {

        #region public_functions

        // This function will populate the transferList based on the active conversations.
        private void PopulateTransferGrid(System.Windows.UIElement transferTarget, int menuCount) {
            // A new row is added on every call, so the rows match the items only if callers pass
            // menuCount as 0, 1, 2 and so on, in step with the calls. WPF clamps a Grid.Row value
            // beyond the last row into that row, so a skipped or repeated count would make items
            // overlap.
            RowDefinition newRow;
            newRow = new RowDefinition();
            transferPopupGrid.RowDefinitions.Add(newRow);
            Grid.SetRow(transferTarget, menuCount);
            transferPopupGrid.Children.Add(transferTarget);
        }

        // This function will populate the conferenceList based on the active conversations.
        private void PopulateConferenceGrid(System.Windows.UIElement conferenceTarget, int menuCount) {
            // Same row-per-call scheme as the transfer grid: menuCount must equal the number of
            // items already added so that each conference target gets its own row.
            RowDefinition newRow;
            newRow = new RowDefinition();
            conferencePopupGrid.RowDefinitions.Add(newRow);
            Grid.SetRow(conferenceTarget, menuCount);
            conferencePopupGrid.Children.Add(conferenceTarget);
        }

        // Builds a phone number menu item for the given number type of the contact.
        private System.Windows.Controls.MenuItem BuildNumberMenuItem(IContact contact, String name) {
            // A null contact or number type produces no item at all, so callers must skip a null
            // result rather than add it to a menu.
            if (contact == null || name == null) {
                return null;
            }
            follow = false;
            // The "Other" icon and an empty Tel are the defaults, so a name that matches none of
            // the four branches keeps Tel.EMPTY and is rejected by the empty check below.
            Image imgToUse = ImageToDisplay("Other");
            Tel telURI = Tel.EMPTY;
            string telTag = string.Empty;
            try {
                if (name.Equals("Work")) {
                    telURI = contact.WorkTelUri;
                    // The localized tag loses its ": " separator before becoming the tooltip; for
                    // example a tag text of "Work: " becomes "Work".
                    telTag = myLanguageManager.GetDisplayText("String_WorkTag").Replace(": ", string.Empty);
                    imgToUse = ImageToDisplay("Work");
                } else if (name.Equals("Home")) {
                    telURI = contact.HomeTelUri;
                    telTag = myLanguageManager.GetDisplayText("String_HomeTag").Replace(": ", string.Empty);
                    imgToUse = ImageToDisplay("Home");
                } else if (name.Equals("Mobile")) {
                    telURI = contact.MobileTelUri;
                    telTag = myLanguageManager.GetDisplayText("String_MobileTag").Replace(": ", string.Empty);
                    imgToUse = ImageToDisplay("Mobile");
                } else if (name.Equals("Other")) {
                    telURI = contact.OtherTelUri;
                    telTag = myLanguageManager.GetDisplayText("String_OtherTag").Replace(": ", string.Empty);
                    imgToUse = ImageToDisplay("Other");
                }
            } catch (OutOfMemoryException) {
                throw;
            } catch (Exception) {
                return null;
            }
            // A contact with no number of this type gets no menu entry, so the menu only lists
            // numbers that can be dialled.
            if (AddinURI.IsNullOrEmpty(telURI)) {
                return null;
            }
            TextBlock tb = new TextBlock();
            tb.Text = telURI.DiallableNumber;
            tb.FontSize = 11;
            tb.FontStyle = GUIConstants.FontStyle;
            tb.FontFamily = GUIConstants.FontFamily;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            //Creating Menu items to list
            MenuItem item = new MenuItem();
            item.Header = tb;
            item.Icon = imgToUse;
            // The number type ("Work", "Home", "Mobile" or "Other") is stored in Name because
            // phone1_Click reads it back from the clicked item to set CalledPhoneType.
            item.Name = name;
            item.ToolTip = telTag;
            item.Click += phone1_Click;
            item.MinWidth = 160;
            item.Height = 25;
            return item;
        }

        /// <summary>
        /// Maps a number type to its icon; an unrecognised type returns an Image with no Source,
        /// which still takes up the icon slot with the same size and margin.
        /// </summary>
        private Image ImageToDisplay(string imageTypeToUse) {
            Image img = new Image();
            if (imageTypeToUse.Equals("Work")) {
                img.Source = myImageStore.WorkImage;
            } else if (imageTypeToUse.Equals("Home")) {
                img.Source = myImageStore.HomeImage;
            } else if (imageTypeToUse.Equals("Mobile")) {
                img.Source = myImageStore.MobileImage;
            } else if (imageTypeToUse.Equals("Other")) {
                img.Source = myImageStore.OtherImage;
            }
            img.MaxHeight = 27;
            img.Margin = new Thickness(0, 0, 3, 0);
            img.HorizontalAlignment = HorizontalAlignment.Left;
            return img;
        }

        private Label BuildLabel(string name, string msg) {
            // Default menu label geometry: height 20 and a left indent of 10.
            return BuildLabel(name, msg, 20, 10);
        }

        /// <summary>
        /// The fixed MinWidth of 160 matches the menu items built below, so labels and items line
        /// up in the same flyout column.
        /// </summary>
        private Label BuildLabel(string name, string msg, double height, double leftMargin) {
            Label menuLabel = new Label();
            menuLabel.Content = msg;
            menuLabel.Name = name;
            menuLabel.Height = height;
            menuLabel.FontSize = 11;
            menuLabel.FontStyle = GUIConstants.FontStyle;
            menuLabel.FontFamily = GUIConstants.FontFamily;
            menuLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
            menuLabel.MinWidth = 160;
            menuLabel.Margin = new Thickness(leftMargin, 0, 0, 0);
            return menuLabel;
        }

        private Label BuildTransferMenuLabel() {
            return BuildLabel("transferMenu", myLanguageManager.GetDisplayText("String_TransferMenuLabel"));
        }

        // This will build the transfer menu items according to the active conversation objects available in the
        // application.
        public MenuItem BuildTransferMenuItem(String transferTarget, IConversation toConversation) {
            // The target conversation travels in Tag; transfer_Click casts it back to
            // IConversation, so Tag must always hold one for items wired to that handler.
            MenuItem transferItem = new MenuItem();
            transferItem.Header = transferTarget;
            transferItem.FontSize = 11;
            transferItem.FontStyle = GUIConstants.FontStyle;
            transferItem.FontFamily = GUIConstants.FontFamily;
            transferItem.Tag = toConversation;
            transferItem.Click += transfer_Click;
            transferItem.Height = 20;
            transferItem.MinWidth = 160;
            transferItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            transferItem.HorizontalAlignment = HorizontalAlignment.Stretch;
            return transferItem;
        }

        // This will build the extend call menu item.
        public MenuItem BuildEC500MenuItem(String EC500String, IConversation toConversation) {
            // Like the transfer item, this keeps the conversation in Tag, but its click handler
            // acts on myConversation rather than reading the Tag.
            MenuItem ec500item = new MenuItem();
            ec500item.Header = EC500String;
            ec500item.FontSize = 11;
            ec500item.FontStyle = GUIConstants.FontStyle;
            ec500item.FontFamily = GUIConstants.FontFamily;
            ec500item.Tag = toConversation;
            ec500item.Click += ec500_Click;
            ec500item.Height = 20;
            ec500item.MinWidth = 160;
            ec500item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            ec500item.HorizontalAlignment = HorizontalAlignment.Stretch;
            return ec500item;
        }

        private Label BuildConferenceMenuLabel() {
            return BuildLabel("conferenceMenu", myLanguageManager.GetDisplayText("String_ConferenceMenuLabel"));
        }


        // This will build the Conference menu items according to the active conversation objects available in the
        // application.
        public MenuItem BuildConferenceMenuItem(String conferenceTarget, IConversation toConversation) {
            // conference_Click reads the consulted conversation back from Tag, so any item wired
            // to it must carry an IConversation there.
            MenuItem conferenceItem = new MenuItem();
            conferenceItem.Header = conferenceTarget;
            conferenceItem.FontSize = 11;
            conferenceItem.FontStyle = GUIConstants.FontStyle;
            conferenceItem.FontFamily = GUIConstants.FontFamily;
            conferenceItem.Tag = toConversation;
            conferenceItem.Click += conference_Click;
            conferenceItem.Height = 20;
            conferenceItem.MinWidth = 160;
            conferenceItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            conferenceItem.HorizontalAlignment = HorizontalAlignment.Stretch;
            return conferenceItem;
        }

        // This method checks whether the window related to the given conversation window is the "Send a File" window.
        private bool IsSendFileWindowOpened(System.IntPtr mocWind) {
            try {
                // Looks up a window related to the given handle; a zero result means there is none
                // and the method answers false without reading any text.
                System.IntPtr rv = GetWindow(mocWind, 6);
                int rv1 = rv.ToInt32();
                if (rv1 > 0) {
                    int length = GetWindowTextLength(rv);
                    // The buffer gets one extra character for the terminating null that
                    // GetWindowText writes, so a title of length 11 needs capacity 12.
                    StringBuilder sb = new StringBuilder(length + 1);
                    GetWindowText(rv, sb, sb.Capacity);
                    string sendFileWindowText = sb.ToString();
                    // The match is a substring test on the window title, so the check depends on
                    // the English caption text.
                    if (!string.IsNullOrEmpty(sendFileWindowText) && sendFileWindowText.Contains("Send a File")) {
                        return true;
                    }
                }
                return false;
            } catch (OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.Debug("LyncCallControlBar: GetWindowText exception: ", e);
                return false;
            }
        }

        /// <summary>
        /// Reconciles the pane with the real conversation state after a confirmation popup, because
        /// the conversation may have changed or ended while the popup was showing.
        /// </summary>
        private void CheckForActiveConversationAfterPopupHasClosed() {
            // The user might have gone and closed the conversation while we were waiting for him to accept or reject the confirmation popup.
            // Since we can't cancel popups, we check if the current conversation has terminated
            if(myConversationManager.GetConversationsInACall().Contains(myConversation)){
                // The user just accepted the confirmation popup and returned to existing conversation
                if (myConversation.State != "connected" && myConversation.State != "held") {
                    // The dialout conversation went to initiated or to disconnected states so we need to update the CC
                    updateControlPaneToIdle();
                }
                else
                {
                    // We don't need to update the CC since the dialout conversation remained connected (or went into held)
                    Logger.Debug("LyncCallControlBar: Conversation session id " + myConversation.SessionID + " transitioned to connected while waiting for user to accept a popup confirmation.");
                }
            } else {
                // We had returned to idle when waiting for the user to confirm the popup since the
                // user closed the active conversation, so we need to update the CC
                updateControlPaneToIdle();
            }
        }

        // This will build the extend call label text.
        private String BuildExtendCallLabel() {
            // Returns the localized text only; the caller decides where the label goes.
            return myLanguageManager.GetDisplayText("String_ExtendCallLabel");
        }
        #endregion


        #region Events

        // This event handler will be launched when the Phone no. menu control has been selected.
        public void phone1_Click(object sender, RoutedEventArgs e) {
            //Setting this flag to false, as a result of the click the flyout would have set to close. This will ensure the states are consistent.
            phoneNumberListPopup.IsOpen = false;
            // The phone type is recorded before any checks, so the conversation remembers which
            // number was picked even if the call is then deferred or refused.
            myConversation.CalledPhoneType = ((MenuItem)e.Source).Name;
            // While the preferred device is switching modes, no call is started; the pane goes to
            // idle with a retry message instead.
            if (myPreferredDeviceManager.SwitchModeInProgress) {
                updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                return;
            }
            // If the conversation manager refuses the call, the pane is reconciled with whatever
            // state the conversation is now in rather than assuming it is still pending.
            if (!myConversationManager.CanInitiateThisCall(myConversation)) {
                CheckForActiveConversationAfterPopupHasClosed();
                return;
            }
            myConversationManager.MakeCall(myConversation);
        }


        // If the transfer control is selected this method will be called.
        public void transfer_Click(object sender, RoutedEventArgs e) {
            //Setting this flag to false, as a result of the click the flyout would have set to close. This will ensure the states are consistent.
            transferListPopup.IsOpen = false;
            // The consulted conversation comes from the clicked menu item's Tag set by
            // BuildTransferMenuItem; a Source that is not such a MenuItem would throw here.
            IConversation consult = (IConversation)((MenuItem)e.Source).Tag;
            if (myPreferredDeviceManager.SwitchModeInProgress) {
                updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                return;
            }
            myConversationManager.TransferCall(myConversation, consult);

        }

        //Conversation window of active conversation to extend will be opened
        public void extendCall_Click(object sender, RoutedEventArgs e) {
            // This handler closes the transfer flyout, so it is meant for an item shown in that
            // flyout; the mode-switch guard is the same as for the other actions.
            transferListPopup.IsOpen = false;
            if (myPreferredDeviceManager.SwitchModeInProgress) {
                updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                return;
            }
            myConversationManager.ExtendCall(myConversation);
        }


        /// <summary>
        /// Takes control of the EC500 call...
        /// </summary>
        public void ec500_Click(object sender, RoutedEventArgs e) {
            // Closes the phone-number flyout, then hands the current conversation to the manager
            // unless a device mode switch is under way.
            phoneNumberListPopup.IsOpen = false;
            if (myPreferredDeviceManager.SwitchModeInProgress) {
                updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                return;
            }
            myConversationManager.takeControlOfEC500Call(myConversation);
        }


        // If the Conference control is selected this method will be called. If the preferred device is video and the video window is open and the intended
        // recipient doesn't support video then the video call will be ended before making a conference.
        public void conference_Click(object sender, RoutedEventArgs e) {
            conferenceListPopup.IsOpen = false;
            // The cast happens before the mode-switch check, so a bad Tag fails even when the
            // action would have been deferred.
            IConversation consult = (IConversation)((MenuItem)e.Source).Tag;

            if (myPreferredDeviceManager.SwitchModeInProgress) {
                updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                return;
            }

            // An active video session is stopped only when the window, its view model and the
            // video manager all exist and the session has not already ended; otherwise the
            // conference join goes ahead unchanged.
            if (myVideoWindow != null && myVideoWindow.VideoControlViewModel != null &&
                !VideoControlModelState.IsVideoEnded(myVideoWindow.VideoControlViewModel.State) && myVideoManager != null) {
                myVideoWindow.VideoControlViewModel.StopVideoSession();
            }

            myConversationManager.JoinConference(myConversation, consult);
        }


        // THis will update the timer on the call control pane whenever an event is raised.
        public void timer_Tick() {
            // The speaker mute state is polled only while audio settings exist and the speaker
            // button group is actually shown on the pane.
            if ((mySettingsManager.GetCurrentAudioSettings() != null) && CallControlPane.Children.Contains(SpeakerVolumeControlButtonGroup)) {
                myAudioControlsHelper.CheckSpeakerMuteStatusOnPC(speakerMuteButton);
            }

        }

        // The following methods will update the call control pane for the different scenarios.
        public void updateCallControlPaneToHeld() {
            // Open flyouts are hidden and the pane is emptied first, so no controls from the
            // connected state stay behind the held-state layout.
            HideCallControlPopUps();
            CallControlPane.Children.Clear();
            // The connected-duration timer stops here, and a separate held timer is started
            // further down to show how long the call has been on hold.
            myTimerUtility.StopConversationDurationTimer();
            unHoldButton = new System.Windows.Controls.Button();
            unHoldButton.Name = "UnHoldCall";
            unHoldButton.Template = (ControlTemplate)FindResource("MidCallButton");
            Image holdCallImg = new Image();
            holdCallImg.Source = myImageStore.HoldCallImageON;
            holdCallImg.MaxWidth = 22;
            unHoldButton.Content = holdCallImg;
            this.CallControlPane.Children.Add(unHoldButton);
            Canvas.SetLeft(unHoldButton, 2);
            // Both the button and its caption start a resume on a left press, so clicking either
            // one takes the call off hold.
            unHoldButton.PreviewMouseLeftButtonDown += resume_PreviewMouseLeftButtonDown;
            unHoldButton.MouseEnter += UnHold_MouseEnter;
            unHoldButton.MouseLeave += UnHold_MouseLeave;
            TextBlock unHoldText = new TextBlock();
            // The caption is centred vertically only once loaded, because its ActualHeight is not
            // known before layout.
            unHoldText.Loaded += TextBox_Loaded;
            unHoldText.Text = myLanguageManager.GetDisplayText("String_Resume");
            unHoldText.TextWrapping = TextWrapping.Wrap;
            unHoldText.MaxWidth = 300;
            unHoldText.FontSize = 11;
            unHoldText.FontStyle = GUIConstants.FontStyle;
            unHoldText.FontFamily = GUIConstants.FontFamily;
            unHoldText.Background = System.Windows.Media.Brushes.Transparent;
            unHoldText.TextAlignment = TextAlignment.Left;
            Canvas.SetLeft(unHoldText, 35);
            this.CallControlPane.Children.Add(unHoldText);
            unHoldText.PreviewMouseLeftButtonDown += resume_PreviewMouseLeftButtonDown;
            // The held timer text block is built by the timer utility and only styled and placed
            // here, anchored 20 from the right and 9 from the bottom.
            TextBlock timingOnHold = myTimerUtility.BeginTimingConversationHeld();
            timingOnHold.FontSize = 11;
            timingOnHold.FontStyle = GUIConstants.FontStyle;
            timingOnHold.FontFamily = GUIConstants.FontFamily;
            timingOnHold.Background = System.Windows.Media.Brushes.Transparent;
            timingOnHold.VerticalAlignment = VerticalAlignment.Center;
            timingOnHold.TextAlignment = TextAlignment.Left;
            Canvas.SetRight(timingOnHold, 20);
            Canvas.SetBottom(timingOnHold, 9);
            this.CallControlPane.Children.Add(timingOnHold);
        }

        public void updateCallControlPaneToTransferInProgress() {

        }

        public void updateCallControlPaneToTransferFailed() {

        }

        #endregion Events

        #region Private Events

        // This event will be used to adjust the margins based on the height of the callcontrolpane. The below code
        // will bring the textbox closer to the centre of the callcontrol pane.
        private void TextBox_Loaded(object sender, RoutedEventArgs e) {
            try {
                TextBlock textItem = (TextBlock)sender;
                // Splits the spare height evenly above and below, rounded up; for a pane 40 high
                // and text 15 high, (40 - 15) / 2 = 12.5 becomes a 13 margin on each side.
                Double textMargin = Math.Ceiling((CallControlPane.ActualHeight - (textItem).ActualHeight) / 2);

                textItem.Margin = new Thickness(0, textMargin, 0, textMargin);
            } catch (OutOfMemoryException) {
                throw;
            } catch (Exception ep) {
                Logger.Debug("LyncCallControlBar: TextBox_Loaded Exception :", ep);
            }
        }

        private void MultiCallButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // This runs on the press, before the toggle is checked, so the flyout content is
            // chosen here and MultiCallButton_Checked then only opens it.
            if (myPreferredDeviceManager.GetPreferredProvider().SparkEC500State().Equals("on")) {
                // A call already marked as extended always gets the EC500 question, whatever the
                // provider type.
                if (myConversation.IsThisCallEC500) {
                    BuildEC500Question();
                    return;
                } else {
                    //Hide EC500  for CMD within the phone no. test only.
                    if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323") || myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323sc")) {
                        if (myConversation.IsRemoteSession && myConversationManager.GetConversationsInACall().Count > 1) {
                            myConversation.IsThisCallEC500 = true;
                            BuildEC500Question();
                            return;
                        } else {
                            BuildNumberMenu();
                            return;
                        }
                    } else {
                        BuildNumberMenu();
                        return;
                    }
                }
            } else {
                BuildNumberMenu();
                return;
            }
        }       

        private void MultiTransferButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The press sets the preview flag and the release clears it; the popup-closed handler
            // clears it too, so it cannot stay set after the flyout goes away.
            transferPreview = true;
        }

        private void MultiTransferButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            transferPreview = false;
            // Releasing the button restores the normal transfer and chevron images in place of the
            // hover or pressed ones.
            transferCall.Source = myImageStore.TransferCallImage;
            transferCallChevron.Source = myImageStore.ChevronImage;
        }

        private void MultiConferenceButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Same press/release flag pattern as the transfer button, reset again in
            // conferenceListPopup_Closed.
            conferencePreview = true;
        }

        private void MultiConferenceButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            conferencePreview = false;
            conferenceCall.Source = myImageStore.ConferenceImage;
            conferenceCallChevron.Source = myImageStore.ChevronImage;
        }

        private void MultiCallButton_Checked(object sender, RoutedEventArgs e) {
            // The flyout opens relative to the button, dropped by the button's height plus 2 so it
            // sits just below it.
            phoneNumberListPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            phoneNumberListPopup.VerticalOffset = MultiCallButton.ActualHeight + 2;
            phoneNumberListPopup.IsOpen = true;
        }

        private void MultiTransferButton_Checked(object sender, RoutedEventArgs e) {
            // The transfer menu is rebuilt on every open so it lists the conversations active at
            // that moment.
            BuildTransferMenu();
            transferListPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            transferListPopup.VerticalOffset = MultiTransferButton.ActualHeight + 2;
            transferListPopup.IsOpen = true;
        }

        private void MultiConferenceButton_Checked(object sender, RoutedEventArgs e) {
            //Refresh Conference grid when checking.
            ConferenceButtonType buttonTypeToSet = myConversationManager.DisplayConferenceButton(myConversation);
            switch (buttonTypeToSet) {
                case (ConferenceButtonType.conferenceMenu):
                    BuildConferenceMenu();
                    break;
                default:
                    break;
            }
            conferenceListPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            conferenceListPopup.VerticalOffset = MultiConferenceButton.ActualHeight + 2;
            conferenceListPopup.IsOpen = true;
        }

        private void phoneNumberListPopup_Closed(object sender, EventArgs e) {
            // Closing the flyout restores the idle images and unchecks the toggle, so the next
            // click checks it again and reopens the flyout.
            multiCall.Source = myImageStore.MakeCallImage;
            multiCallChevron.Source = myImageStore.ChevronGreenImage;
            MultiCallButton.IsChecked = false;
        }

        private void transferListPopup_Closed(object sender, EventArgs e) {
            transferCall.Source = myImageStore.TransferCallImage;
            transferCallChevron.Source = myImageStore.ChevronImage;
            MultiTransferButton.IsChecked = false;
            // Clearing the preview flag here covers a flyout closed by clicking elsewhere, where
            // the button's release handler never runs.
            transferPreview = false;
        }

        private void conferenceListPopup_Closed(object sender, EventArgs e) {
            conferenceCall.Source = myImageStore.ConferenceImage;
            conferenceCallChevron.Source = myImageStore.ChevronImage;
            MultiConferenceButton.IsChecked = false;
            conferencePreview = false;
        }

        #endregion

        #region LocalFunctions

        /* This function is to check if any of the child windows are opened 
         * on the LyncCallControlBar
         */
        public bool IsConversationChildWindowOpened() {
            return IsAnyChildWindowOpened();
        }


        //Do not display IM Menu if REST and DTMF is set to false
        private bool REST_DisableDTMF() {
            // Returns true only when the preferred provider is the "rest" type and the EnableDTMF
            // setting is "false" in any letter case; for example "FALSE" turns DTMF off, but an
            // empty or other value does not.
            if (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("rest")) && myConfigurationDataManager.EnableDTMF.ToLower().Equals("false")) {
                return true;
            } else {
                return false;
            }
        }

        private bool enableDTMF() {
            // DTMF is offered only when all three hold: not switched off by the REST rule, the
            // conversation exposes a "generate_dtmf" connection URI, and that function is enabled.
            if (!REST_DisableDTMF() && myConversation.HasConnectionURI("generate_dtmf") && SupportedFunctionsManager.isThisFuctionEnabled("generate_dtmf")) {
                return true;
            }
            return false;
        }

        private void MultiConferenceButton_Initialized(object sender, EventArgs e) {
            // ApplyTemplate builds the visual tree early, so the named template images can be
            // found during initialization instead of after the first layout.
            bool b = MultiConferenceButton.ApplyTemplate();
            if (b) {
                //Now you can access the elements:
                conferenceCall = (Image)MultiConferenceButton.Template.FindName("imgConference", MultiConferenceButton);
                conferenceCallChevron = (Image)MultiConferenceButton.Template.FindName("imgConfChevron", MultiConferenceButton);
                // The conference button starts hidden once its template is applied; something else
                // has to make it visible.
                MultiConferenceButton.Visibility = System.Windows.Visibility.Hidden;
                // Only the main image is null-checked; the chevron gets the same hover and press
                // handlers so the pair reacts as one control.
                if (conferenceCall != null) {
                    conferenceCall.Source = myImageStore.ConferenceImage;
                    conferenceCall.MouseLeave += Conference_MouseLeave;
                    conferenceCall.MouseEnter += Conference_MouseEnter;
                    conferenceCall.MouseDown += Conference_MouseDown;
                    conferenceCallChevron.Source = myImageStore.ChevronImage;
                    conferenceCallChevron.MouseLeave += Conference_MouseLeave;
                    conferenceCallChevron.MouseEnter += Conference_MouseEnter;
                    conferenceCallChevron.MouseDown += Conference_MouseDown;
                }
            } else {
                Logger.Debug("LyncCallControlBar:  MultiConferenceButton ApplyTemplate() failed. ");
            }
        }

        private void MultiTransferButton_Initialized(object sender, EventArgs e) {
            bool b = MultiTransferButton.ApplyTemplate();
            if (b) {
                transferCall = (Image)MultiTransferButton.Template.FindName("imgTransferCall", MultiTransferButton);
                transferCallChevron = (Image)MultiTransferButton.Template.FindName("imgTransChevron", MultiTransferButton);
                // Like the conference button, the transfer button starts hidden after its template
                // is applied.
                MultiTransferButton.Visibility = System.Windows.Visibility.Hidden;
                if (transferCall != null) {
                    transferCall.Source = myImageStore.TransferCallImage;
                    transferCall.MouseLeave += Transfer_MouseLeave;
                    transferCall.MouseEnter += Transfer_MouseEnter;
                    transferCall.MouseDown += Transfer_MouseDown;
                    transferCallChevron.Source = myImageStore.ChevronImage;
                    transferCallChevron.MouseLeave += Transfer_MouseLeave;
                    transferCallChevron.MouseEnter += Transfer_MouseEnter;
                    transferCallChevron.MouseDown += Transfer_MouseDown;
                }
            } else {
                Logger.Debug("LyncCallControlBar:  MultiTransferButton ApplyTemplate() failed. ");
            }
        }

        private void MultiCallButton_Initialized(object sender, EventArgs e) {
            bool b = MultiCallButton.ApplyTemplate();
            if (b) {
                //Now you can access the elements:
                multiCall = (Image)MultiCallButton.Template.FindName("imgMakeCall", MultiCallButton);
                multiCallChevron = (Image)MultiCallButton.Template.FindName("imgMakeCallChevron", MultiCallButton);
                // Unlike the transfer and conference buttons, the make-call button stays visible
                // after initialization.
                if (multiCall != null) {
                    multiCall.Source = myImageStore.MakeCallImage;
                    multiCall.MouseLeave += MultiCall_MouseLeave;
                    multiCall.MouseEnter += MultiCall_MouseEnter;
                    multiCall.MouseDown += MultiCall_MouseDown;
                    multiCallChevron.Source = myImageStore.ChevronGreenImage;
                    multiCallChevron.MouseLeave += MultiCall_MouseLeave;
                    multiCallChevron.MouseEnter += MultiCall_MouseEnter;
                    multiCallChevron.MouseDown += MultiCall_MouseDown;
                }
            } else {
                Logger.Debug("LyncCallControlBar:  MultiCallButton ApplyTemplate() failed. ");
            }
        }

        private void MultiCall_MouseLeave(object sender, EventArgs e) {
            // While the flyout is open, the pressed images stay on even when the pointer leaves,
            // so the button keeps looking active.
            if (phoneNumberListPopup.IsOpen) {
                multiCall.Source = myImageStore.MakeCallImageMouseDown;
                multiCallChevron.Source = myImageStore.ChevronGreenImageMouseDown;
            } else {
                multiCall.Source = myImageStore.MakeCallImage;
                multiCallChevron.Source = myImageStore.ChevronGreenImage;
            }
        }

        private void MultiCall_MouseEnter(object sender, EventArgs e) {
            if (phoneNumberListPopup.IsOpen) {
                multiCall.Source = myImageStore.MakeCallImageMouseDown;
                multiCallChevron.Source = myImageStore.ChevronGreenImageMouseDown;
            } else {
                // Hover images are shown only when the flyout is closed; an open flyout keeps the
                // pressed look.
                multiCall.Source = myImageStore.MakeCallImageMouseOver;
                multiCallChevron.Source = myImageStore.ChevronGreenImageMouseOver;
            }
        }

        private void MultiCall_MouseDown(object sender, EventArgs e) {
            // The press shows the pressed images at once; phoneNumberListPopup_Closed later
            // restores the idle ones.
            multiCall.Source = myImageStore.MakeCallImageMouseDown;
            multiCallChevron.Source = myImageStore.ChevronGreenImageMouseDown;
        }

        // This function will create the Incoming call toast.
        public void createPopUp(String contactName, int heightFactor) {
            // Only one toast is kept: an existing one is closed and dropped before the new one
            // replaces it.
            if (incomingPop != null) {
                HidePopUp();
            }
            incomingPop = new LyncIncomingToast(contactName, myConversation, myConversationManager, myCommunicator, myConfigurationDataManager, myPreferredDeviceManager, myLanguageManager, myImageStore);
            double leftVal, topVal;
            incomingPop.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            Rect screenSize = System.Windows.SystemParameters.WorkArea;
            // There is a 10 pixel margin that has to be taken into account, hence adding 10 to the factor.
            leftVal = screenSize.Width - incomingPop.Width - 10;
            // heightFactor stacks toasts upward from the bottom of the work area, each slot being
            // the toast height plus a 10 pixel gap; for a height of 1040, a toast 100 high and
            // factor 2, Top is 1040 - 2 * 110 = 820.
            topVal = System.Windows.SystemParameters.WorkArea.Height - heightFactor * (((incomingPop.Height) + 10));
            incomingPop.Left = leftVal;
            incomingPop.Top = topVal;
            incomingPop.Show();
            Logger.Debug("LyncCallControlBar: CallControlBar.createPopUp present toast");
        }

        public void UpdatePopup(String contactName) {
            // Needs a toast created by createPopUp and not yet hidden; incomingPop is null after
            // HidePopUp.
            incomingPop.UpdateCallingName(contactName);
        }

        public void ReplacePopUp(int heightFactor) {
            // Moves the existing toast to a new stacking slot with the same formula as
            // createPopUp, hiding it first and showing it again at the new spot; incomingPop must
            // not be null.
            incomingPop.Hide();
            double leftVal, topVal;
            Rect screenSize = System.Windows.SystemParameters.WorkArea;
            // There is a 10 pixel margin that has to be taken into account, hence adding 10 to the factor.
            leftVal = screenSize.Width - incomingPop.Width - 10;
            topVal = System.Windows.SystemParameters.WorkArea.Height - heightFactor * (((incomingPop.Height) + 10));
            incomingPop.Left = leftVal;
            incomingPop.Top = topVal;
            incomingPop.Show();
        }

        //This function will hide the popup if it is launched.
        public void HidePopUp() {
            if (incomingPop == null) {
                return;
            }
            try {
                // Topmost is cleared before hiding and closing; the field is set to null only
                // after Close succeeds, so on a failure it still refers to the old toast.
                incomingPop.Topmost = false;
                incomingPop.Hide();
                incomingPop.Close();
                incomingPop = null;
                Logger.Debug("LyncCallControlBar: HidePopup toast closed");
            } catch (OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.Debug("LyncCallControlBar: HidePopUp Exception: ", e);
            }
        }

        // This function will hide the popup if it is launched and mark the call control as
        // a candidate for disposal.
        public void HidePopUpAndDispose() {
            HidePopUp();
            // Disposal follows only when the client's conversation window is gone, so a bar with
            // an open conversation window survives the toast closing.
            if (myConversation.ClientConversationWindowIsNull) {
                dispose();
            }
        }

        #endregion

        #region CallControlButtonActions

        private void mute_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Toggles the microphone based on the audio manager's current state, so each press
            // flips it once.
            if (myAudioManager.AudioMuted) {
                myAudioManager.UnmuteMicrophone();
            } else {
                myAudioManager.MuteMicrophone();
            }
        }

        private double CreateVerticalBar(double leftPosition) {
            Image verticalBar = new Image();
            verticalBar.Source = myImageStore.VerticalBarImage;
            CallControlPane.Children.Add(verticalBar);
            Canvas.SetLeft(verticalBar, leftPosition);
            Canvas.SetBottom(verticalBar, 3);
            // Returns a fixed advance of 2 for the bar instead of the image's measured width.
            return 2;
        }

        private double CreateSpeakerControlButton(double leftPosition) {
            myAudioControlsHelper.BuildSpeakerControlButton(speakerMuteButton, VolumeControlButton);
            CallControlPane.Children.Add(SpeakerVolumeControlButtonGroup);
            Canvas.SetLeft(SpeakerVolumeControlButtonGroup, leftPosition);

            // Returns the group's width as the sum of its two buttons, so with buttons 30 and 20
            // wide the next control goes 50 further along.
            return speakerMuteButton.Width + VolumeControlButton.Width;
        }

        public void UpdateSpeakerControlButton() {
            Logger.Debug("LyncCallControlBar: CallControlBar-UpdateSpeakerControlButton start");
            // The mute button is re-enabled first; the group is rebuilt only if it is currently on
            // the pane, so a hidden group is left alone.
            if (!speakerMuteButton.IsEnabled) {
                speakerMuteButton.IsEnabled = true;
            }
            if (CallControlPane.Children.Contains(SpeakerVolumeControlButtonGroup)) {
                myAudioControlsHelper.BuildSpeakerControlButton(speakerMuteButton, VolumeControlButton);
            }

        }

        private void speakerMuteButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The click logic lives in the audio controls helper; this handler only forwards the
            // press to it.
            myAudioControlsHelper.speakerMuteButton_Click(sender, e);
        }

        #endregion
    }
}
