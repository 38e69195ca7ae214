/*
 * Builds the row of mid-call buttons on a call control bar window for a connected conversation,
 * swaps each button's image on hover and press, and forwards clicks to the conversation manager.
 * UpdateServicesIcons is the entry point: once the window is loaded and the conversation is
 * "connected", it runs UpdateMidCallButtonsInConnectedState on the application dispatcher. That
 * method clears CallControlPane and lays the buttons out left to right, adding each Create
 * method's returned width plus fixed spacers to a running x offset. Each Create method adds its
 * button to the canvas, wires mouse handlers and sets a localized tooltip. Popup menus for
 * numbers, transfer and conference are filled one grid row at a time, with a running menuCount as
 * the row index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Automation;
using System.Diagnostics;
using System.Windows.Automation.Peers;
using Framework;
using System.Windows.Interop;
using System.Windows.Threading;


namespace LyncAddin
{
    public partial class LyncCallControlBar : Window, interop.UIAutomationCore.IUIAutomationStructureChangedEventHandler, Framework.ICallControlBar
    {
        public void UpdateMidCallButtonsInConnectedState()
        {
            // The pane is rebuilt from scratch on each call. MultiTransferButton and
            // MultiConferenceButton are the same instances every time, and a WPF element can have
            // only one visual parent, so re-adding them without this Clear would fail.
            CallControlPane.Children.Clear();
            double iconpos = 0;
            bool transferAdded = false;

            // End call is always placed first, at x = 0. Its width is the image MaxWidth of 22, so
            // the next offset is 22 + 4 = 26.
            double icnWidth = CreateEndCallIcon(iconpos);
            iconpos += icnWidth + 4; //spacer

            // Hold appears only when the conversation exposes a "hold" connection URI and that
            // function is enabled. Continuing the example, hold at 26 moves the offset to 26 + 22
            // + 5 = 53.
            if (myConversation.HasConnectionURI("hold") &&
                SupportedFunctionsManager.isThisFuctionEnabled("hold"))
            {
                iconpos += CreateHoldCallIcon(iconpos) + 5; //spacer
            }
            // Transfer is shown when the manager allows it for this conversation, or when admin
            // extend-call is enabled, which BuildTransferMenu turns into an extend-call row. It
            // gets 5 units of spacing on each side, and transferAdded records that it was placed.
            if (myConversationManager.DisplayTransferButton(myConversation) || myConfigurationDataManager.AdminEnableExtendCall)
            {
                iconpos += 5; //spacer
                iconpos += CreateTransferCallIcon(iconpos) + 5; //spacer
                transferAdded = true;
            }
            // The conference button type decides both which button is built and how the spacing is
            // adjusted around it.
            ConferenceButtonType conferenceButtonType = myConversationManager.DisplayConferenceButton(myConversation);
            switch (conferenceButtonType)
            {
                case ConferenceButtonType.JoinConference:
                    // Join follows a transfer button 4 units closer. With transfer at 58 and width
                    // w, the join button sits at 58 + w + 5 - 4.
                    if (transferAdded) iconpos -= 4;
                    iconpos += CreateConferenceCallIcon(conferenceButtonType, iconpos);
                    iconpos += 5; //spacer
                    break;

                case ConferenceButtonType.NotDisplay:
                    break;

                // Covers InitiateConference and every other value except NotDisplay and
                // JoinConference. If no transfer was placed, 5 units of leading space are added.
                // For types other than InitiateConference the overload returns 0, so only the
                // spacer adjustments move the offset.
                default:
                    if (!transferAdded) iconpos += 5;
                    iconpos += CreateConferenceCallIcon(conferenceButtonType, iconpos);
                    iconpos -= 4; //spacer
                    break;
            }
            // The dial pad button is added only when enableDTMF returns true.
            if (enableDTMF())
            {
                iconpos += CreateDialpadIcon(iconpos) + 5; //spacer
            }

            iconpos += 5; //spacer
            // A vertical bar separates the call-handling buttons from the audio buttons, and
            // whatever width it returns is added to the offset.
            iconpos += CreateVerticalBar(iconpos);

            // Speaker volume also needs non-null current audio settings, besides the URI and
            // function checks used for the other buttons.
            if (myConversation.HasConnectionURI("speakervolumecontrol") &&
                SupportedFunctionsManager.isThisFuctionEnabled("speakervolumecontrol") &&
                mySettingsManager.GetCurrentAudioSettings() != null)
            {
                iconpos += 4; //spacer
                iconpos += CreateSpeakerControlButton(iconpos) - 2; //space for speaker control button is too much so -2
            }
            // The URI and function names are passed with this casing, so these lookups must accept
            // "Mute" as written.
            if (myConversation.HasConnectionURI("Mute")  &&
                SupportedFunctionsManager.isThisFuctionEnabled("Mute"))
            {
                iconpos += CreateMuteIcon(iconpos) + 4; //spacer
            }

            // The video button goes at the final offset. Its width is not added because nothing is
            // laid out to its right from here.
            CreateCCBarVideoButton(iconpos);

            // The timer is anchored to the right edge, so its position does not depend on how many
            // buttons came before it.
            CreateConversationTimer();
        }


        #region cc services event handlers

        /// <summary>
        /// Create the transfer call bar icon
        /// </summary>
        private double CreateTransferCallIcon(double leftPosition)
        {
            // This reuses the same MultiTransferButton on every rebuild. Unlike the other Create
            // methods, it returns the button's Width rather than an image MaxWidth.
            CallControlPane.Children.Add(MultiTransferButton);
            Canvas.SetLeft(MultiTransferButton, leftPosition);

            ToolTip tt = new ToolTip();
            tt.Content = myLanguageManager.GetDisplayText("String_TransferToolTip");
            UpdateToolTipPositionInXP(tt, CCBarBorder);
            MultiTransferButton.ToolTip = tt;
            MultiTransferButton.Visibility = Visibility.Visible;

            return MultiTransferButton.Width;
        }

        private void Transfer_MouseLeave(object sender, EventArgs e)
        {
            // While the transfer popup is open or a transfer preview is active, the pressed images
            // stay after the pointer leaves, so the button keeps looking engaged while its menu is
            // up.
            if (transferListPopup.IsOpen || transferPreview)
            {
                transferCall.Source = myImageStore.TransferCallImageMouseDown;
                transferCallChevron.Source = myImageStore.ChevronImageMouseDown;
            }
            else
            {
                transferCall.Source = myImageStore.TransferCallImage;
                transferCallChevron.Source = myImageStore.ChevronImage;
            }
        }

        private void Transfer_MouseEnter(object sender, EventArgs e)
        {
            // Hovering also keeps the pressed look while the menu or preview is active. Otherwise
            // it shows the hover images.
            if (transferListPopup.IsOpen || transferPreview)
            {
                transferCall.Source = myImageStore.TransferCallImageMouseDown;
                transferCallChevron.Source = myImageStore.ChevronImageMouseDown;
            }
            else
            {
                transferCall.Source = myImageStore.TransferCallImageMouseOver;
                transferCallChevron.Source = myImageStore.ChevronImageMouseOver;
            }
        }

        private void Transfer_MouseDown(object sender, EventArgs e)
        {
            // Both the icon and the chevron switch together so the split button reads as one
            // control.
            transferCall.Source = myImageStore.TransferCallImageMouseDown;
            transferCallChevron.Source = myImageStore.ChevronImageMouseDown;
        }

        /// <summary>
        /// A new Image is built for each state change because the button content is replaced as a
        /// whole. The MaxWidth of 22 matches the images set by the Create methods.
        /// </summary>
        private void UnHold_MouseEnter(object sender, EventArgs e)
        {
            Image img = new Image();
            img.Source = myImageStore.HoldCallImageMouseOver;
            img.MaxWidth = 22;
            unHoldButton.Content = img;
        }

        private void UnHold_MouseLeave(object sender, EventArgs e)
        {
            Image img = new Image();
            // Leaving the un-hold button restores the "on" hold image rather than the plain one,
            // so it still shows that the call is held.
            img.Source = myImageStore.HoldCallImageON;
            img.MaxWidth = 22;
            unHoldButton.Content = img;
        }

        private void Hold_MouseEnter(object sender, EventArgs e)
        {
            Image img = new Image();
            img.Source = myImageStore.HoldCallImageMouseOver;
            img.MaxWidth = 22;
            holdButton.Content = img;
        }

        private void Hold_MouseLeave(object sender, EventArgs e)
        {
            Image img = new Image();
            // Restores the plain hold image that CreateHoldCallIcon sets.
            img.Source = myImageStore.HoldCallImage;
            img.MaxWidth = 22;
            holdButton.Content = img;
        }

        /// <summary>
        /// This method create conference buttons for the call control pane
        /// </summary>
        //NoConference this case is not applicable for conversation with call states
       
        private double CreateConferenceCallIcon(ConferenceButtonType confButton, double leftPosition)
        {
            // InitiateConference reuses MultiConferenceButton with its choice tooltip.
            // JoinConference builds a fresh single button through the overload. Any other value
            // adds nothing and returns 0.
            switch (confButton)
            {
                case ConferenceButtonType.InitiateConference:
                    CallControlPane.Children.Add(MultiConferenceButton);
                    Canvas.SetLeft(MultiConferenceButton, leftPosition);
                    ToolTip tt = new ToolTip();
                    tt.Content = myLanguageManager.GetDisplayText("String_ConferenceChoiceToolTip");
                    UpdateToolTipPositionInXP(tt, CCBarBorder);
                    MultiConferenceButton.ToolTip = tt;
                    MultiConferenceButton.Visibility = Visibility.Visible;
                    return MultiConferenceButton.Width;

                case ConferenceButtonType.JoinConference:
                    return CreateConferenceCallIcon(leftPosition);

                default:
                    return 0;
            }
        }

        private void Conference_MouseLeave(object sender, EventArgs e)
        {
            // Mirrors Transfer_MouseLeave: the pressed look stays while the conference popup or
            // preview is active.
            if (conferenceListPopup.IsOpen || conferencePreview)
            {
                conferenceCall.Source = myImageStore.ConferenceImageMouseDown;
                conferenceCallChevron.Source = myImageStore.ChevronImageMouseDown;
            }
            else
            {
                conferenceCall.Source = myImageStore.ConferenceImage;
                conferenceCallChevron.Source = myImageStore.ChevronImage;
            }
        }

        private void Conference_MouseEnter(object sender, EventArgs e)
        {
            // Shows the pressed images while the menu or preview is active, and the hover images
            // otherwise.
            if (conferenceListPopup.IsOpen || conferencePreview)
            {
                conferenceCall.Source = myImageStore.ConferenceImageMouseDown;
                conferenceCallChevron.Source = myImageStore.ChevronImageMouseDown;
            }
            else
            {
                conferenceCall.Source = myImageStore.ConferenceImageMouseOver;
                conferenceCallChevron.Source = myImageStore.ChevronImageMouseOver;
            }
        }

        private void Conference_MouseDown(object sender, EventArgs e)
        {
            conferenceCall.Source = myImageStore.ConferenceImageMouseDown;
            conferenceCallChevron.Source = myImageStore.ChevronImageMouseDown;
        }

        private void CreateConversationTimer()
        {
            // myTimerUtility supplies the TextBlock. This method only styles it, positions it 6
            // from the right and 9 from the bottom of the pane, and adds it.
            TextBlock conversationtimer = myTimerUtility.CreateConversationTimer();
            conversationtimer.Background = Brushes.Transparent;
            conversationtimer.VerticalAlignment = VerticalAlignment.Center;
            conversationtimer.TextAlignment = TextAlignment.Center;
            Canvas.SetRight(conversationtimer, 6);
            Canvas.SetBottom(conversationtimer, 9);
            CallControlPane.Children.Add(conversationtimer);
        }

        private double CreateEndCallIcon(double leftPosition)
        {
            // A new Button is created on every rebuild, and the endcallButton field always points
            // at the latest one, which the hover handlers update. FindResource throws if
            // "MidCallButton" is missing, and the cast yields null if that resource is not a
            // ControlTemplate.
            endcallButton = new Button();
            endcallButton.Name = "EndCall";
            endcallButton.Template = FindResource("MidCallButton") as ControlTemplate;
            Image endCallImage = new Image();
            endCallImage.Source = myImageStore.EndCallImage;
            endCallImage.MaxWidth = 22;
            endcallButton.Content = endCallImage;
            CallControlPane.Children.Add(endcallButton);
            Canvas.SetLeft(endcallButton, leftPosition);
            // The tunnelling Preview event is used because Button handles the bubbling
            // MouseLeftButtonDown itself, so a handler on that event would not run on a normal
            // click.
            endcallButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(endCall_PreviewMouseLeftButtonDown);
            endcallButton.MouseEnter += new MouseEventHandler(Endcall_MouseEnter);
            endcallButton.MouseLeave += new MouseEventHandler(Endcall_MouseLeave);
            ToolTip tt = new ToolTip();
            tt.Content = myLanguageManager.GetDisplayText("String_EndToolTip");
            UpdateToolTipPositionInXP(tt, CCBarBorder);
            endcallButton.ToolTip = tt;
            // Returns the image MaxWidth (22), not the button's rendered width. The layout spacing
            // in UpdateMidCallButtonsInConnectedState is tuned around this value.
            return endCallImage.MaxWidth;
        }

        private void Endcall_MouseEnter(object sender, EventArgs e)
        {
            Image endCallImage = new Image();
            endCallImage.Source = myImageStore.EndCallImageMouseOver;
            endCallImage.MaxWidth = 22;
            // Acts on the endcallButton field, so it updates whichever end-call button was built
            // last.
            endcallButton.Content = endCallImage;
        }

        private void Endcall_MouseLeave(object sender, EventArgs e)
        {
            Image endCallImage = new Image();
            endCallImage.Source = myImageStore.EndCallImage;
            endCallImage.MaxWidth = 22;
            endcallButton.Content = endCallImage;
        }

        private double CreateHoldCallIcon(double leftPosition)
        {
            // Built the same way as the end-call button, with a hold image, hold tooltip and a
            // click that calls HoldCall.
            holdButton = new Button();
            holdButton.Name = "HoldCall";
            holdButton.Template = FindResource("MidCallButton") as ControlTemplate;
            Image holdImage = new Image();
            holdImage.Source = myImageStore.HoldCallImage;
            holdImage.MaxWidth = 22;
            holdButton.Content = holdImage;
            CallControlPane.Children.Add(holdButton);
            Canvas.SetLeft(holdButton, leftPosition);
            holdButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(holdCall_PreviewMouseLeftButtonDown);
            holdButton.MouseEnter += new MouseEventHandler(Hold_MouseEnter);
            holdButton.MouseLeave += new MouseEventHandler(Hold_MouseLeave);
            ToolTip tt = new ToolTip();
            tt.Content = myLanguageManager.GetDisplayText("String_HoldToolTip");
            UpdateToolTipPositionInXP(tt, CCBarBorder);
            holdButton.ToolTip = tt;
            return holdImage.MaxWidth;
        }
        
        private double CreateConferenceCallIcon(double leftPosition)
        {
            // The single join-conference button. Its press calls JoinConference through
            // conference_MouseLeftButtonDown, which is wired to the Preview event for the same
            // reason as the other buttons.
            confButton = new Button();
            confButton.Name = "ConferenceCall";
            confButton.Template = FindResource("MidCallButton") as ControlTemplate;
            Image conferenceImage = new Image();
            conferenceImage.Source = myImageStore.ConferenceImage;
            conferenceImage.MaxWidth = 22;
            confButton.Content = conferenceImage;
            CallControlPane.Children.Add(confButton);
            Canvas.SetLeft(confButton, leftPosition);
            confButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(conference_MouseLeftButtonDown);
            confButton.MouseEnter += new MouseEventHandler(Conf_MouseEnter);
            confButton.MouseLeave += new MouseEventHandler(Conf_MouseLeave);
            ToolTip tt = new ToolTip();
            tt.Content = myLanguageManager.GetDisplayText("String_ConferenceToolTip");
            UpdateToolTipPositionInXP(tt, CCBarBorder);
            confButton.ToolTip = tt;
            return conferenceImage.MaxWidth;
        }

        private void Conf_MouseEnter(object sender, EventArgs e)
        {
            Image conferenceImage = new Image();
            conferenceImage.Source = myImageStore.ConferenceImageMouseOver;
            conferenceImage.MaxWidth = 22;
            // Replaces the content of the confButton field, that is, the most recently built join
            // button.
            confButton.Content = conferenceImage;
        }

        private void Conf_MouseLeave(object sender, EventArgs e)
        {
            Image conferenceImage = new Image();
            conferenceImage.Source = myImageStore.ConferenceImage;
            conferenceImage.MaxWidth = 22;
            confButton.Content = conferenceImage;
        }

        private double CreateDialpadIcon(double leftPosition)
        {
            // A press shows the pressed image and presents the dial pad. See
            // dtmfDialPad_PreviewMouseLeftButtonDown.
            dialpadButton = new Button();
            dialpadButton.Name = "DTMFButton";
            dialpadButton.Template = FindResource("MidCallButton") as ControlTemplate;
            Image dialPadImage = new Image();
            dialPadImage.Source = myImageStore.DialPadImage;
            dialPadImage.MaxWidth = 22;
            dialpadButton.Content = dialPadImage;
            CallControlPane.Children.Add(dialpadButton);
            Canvas.SetLeft(dialpadButton, leftPosition);
            dialpadButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(dtmfDialPad_PreviewMouseLeftButtonDown);
            dialpadButton.MouseEnter += new MouseEventHandler(Dialpad_MouseEnter);
            dialpadButton.MouseLeave += new MouseEventHandler(Dialpad_MouseLeave);
            ToolTip tt = new ToolTip();
            tt.Content = myLanguageManager.GetDisplayText("String_DialPadToolTip");
            UpdateToolTipPositionInXP(tt, CCBarBorder);
            dialpadButton.ToolTip = tt;
            return dialPadImage.MaxWidth;
        }
        private void Dialpad_MouseEnter(object sender, EventArgs e)
        {
            Image buttonimage = new Image();
            buttonimage.MaxWidth = 22;
            buttonimage.Source = myImageStore.DialPadImageMouseOver;
            dialpadButton.Content = buttonimage;
        }

        private void Dialpad_MouseLeave(object sender, EventArgs e)
        {
            Image buttonimage = new Image();
            buttonimage.MaxWidth = 22;
            // If the dial pad is open, the pressed image stays after the pointer leaves, and
            // dialpadButtonImageRevert records that the button still has to be reverted. Otherwise
            // the normal image is restored and the flag is cleared.
            if (myDialPadManager.IsDialPadAvailableAndVisible())
            {
                dialpadButtonImageRevert = true;
                buttonimage.Source = myImageStore.DialPadImageMouseDown;
            }
            else
            {
                dialpadButtonImageRevert = false;
                buttonimage.Source = myImageStore.DialPadImage;
            }
            dialpadButton.Content = buttonimage;
        }

        public void RepaintDialpadIcon()
        {
            // Puts the dial pad button back to its normal image and clears the revert flag. As a
            // public method it can be used once the dial pad is no longer shown.
            dialpadButtonImageRevert = false;
            Image buttonimage = new Image();
            buttonimage.MaxWidth = 22;
            buttonimage.Source = myImageStore.DialPadImage;
            dialpadButton.Content = buttonimage;
        }
        private double CreateMuteIcon(double leftPosition)
        {
            string resourceName = "String_Mute";
            muteButton = new Button();
            muteButton.Name = "MuteButton";
            muteButton.Template = FindResource("MidCallButton") as ControlTemplate;
            Image muteImage = new Image();
            // The image and tooltip key come from the mute state at build time. The hover handlers
            // later swap only the image, so the tooltip text stays as set here until the next
            // rebuild.
            if (myAudioManager.AudioMuted)
            {
                resourceName = "String_Unmute";
                muteImage.Source = myImageStore.UnmuteImageON;
            }
            else
            {
                muteImage.Source = myImageStore.MuteImage;
            }
            muteImage.MaxWidth = 22;
            muteButton.Content = muteImage;
            CallControlPane.Children.Add(muteButton);
            Canvas.SetLeft(muteButton, leftPosition);
            muteButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(mute_PreviewMouseLeftButtonDown);
            muteButton.MouseEnter += new MouseEventHandler(Mute_MouseEnter);
            muteButton.MouseLeave += new MouseEventHandler(Mute_MouseLeave);
            ToolTip tt = new ToolTip();
            tt.Content = myLanguageManager.GetDisplayText(resourceName);
            UpdateToolTipPositionInXP(tt, CCBarBorder);
            muteButton.ToolTip = tt;
            return muteImage.MaxWidth;
        }

        private void Mute_MouseEnter(object sender, EventArgs e)
        {
            Image muteimage = new Image();
            muteimage.MaxWidth = 22;
            // Reads AudioMuted on each hover, so the image follows the current state even though
            // the tooltip does not.
            if (myAudioManager.AudioMuted)
            {
                muteimage.Source = myImageStore.UnmuteImageMouseOver;
            }
            else
            {
                muteimage.Source = myImageStore.MuteImageMouseOver;
            }
            muteButton.Content = muteimage;
        }

        private void Mute_MouseLeave(object sender, EventArgs e)
        {
            Image muteimage = new Image();
            muteimage.MaxWidth = 22;
            // On leave, a muted call shows the "unmute on" image and an unmuted call shows the
            // plain mute image, the same choice CreateMuteIcon makes.
            if (myAudioManager.AudioMuted)
            {
                muteimage.Source = myImageStore.UnmuteImageON;
            }
            else
            {
                muteimage.Source = myImageStore.MuteImage;
            }
            muteButton.Content = muteimage;
        }
        #endregion cc services event handlers


        /// <summary>
        /// Update call pane after getting  a dvents from LCallControlManager
        /// </summary>
        public void UpdateServicesIcons()
        {
            try
            {
                // Nothing is rebuilt before the window is loaded or unless the state string is
                // exactly "connected".
                if (IsLoaded && myConversation.State == "connected")
                {
                    // The duration timer is stopped before the pane is rebuilt. The rebuild then
                    // adds a fresh timer TextBlock through CreateConversationTimer.
                    myTimerUtility.StopConversationDurationTimer();

                    Dispatcher dispatcher = Application.Current.Dispatcher;

                    // UI elements must be touched on the dispatcher thread. Off that thread the
                    // rebuild is queued with BeginInvoke, so it runs after this method returns,
                    // and exceptions it throws are not caught by this try.
                    if (!dispatcher.CheckAccess())
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => UpdateMidCallButtonsInConnectedState()));
                    }
                    else
                    {
                        UpdateMidCallButtonsInConnectedState();
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is rethrown. Any other exception is only logged, and the pane
                // keeps its previous content.
                throw;
            }
            catch (Exception ex)
            {
                // Sometimes takes more time for minimizing the search window even after clicking, seems exception causes due the NativeConversation is null (CTI Conversation itself) 
                // to use native conversation. So place in try catch
                Logger.Debug("LyncCallControlBar: CallControlBar-UpdateServicesIcons Exception: ", ex);
            }
        }

        public void holdDurationTimer_Tick()
        {
        }
        #region iconmouseevents

        private void resume_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Asks the conversation manager to take the held call back.
            myConversationManager.RetrieveCall(myConversation);
        }

        private void holdCall_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            myConversationManager.HoldCall(myConversation);
        }

        private void conference_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            myConversationManager.JoinConference(myConversation);
        }

        private void dtmfDialPad_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image buttonimage = new Image();
            buttonimage.Source = myImageStore.DialPadImageMouseDown;
            buttonimage.MaxWidth = 22;
            dialpadButton.Content = buttonimage;
            myDialPadManager.PresentDialPad(); 
        }

        private void holdCall_MouseOver(object sender, RoutedEventArgs e)
        {
            myConversationManager.HoldCall(myConversation);
        }

        private void endCall_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The timer is stopped before the call is ended. For EC500 calls the pane is also
            // switched to idle right here.
            myTimerUtility.StopConversationDurationTimer();
            myConversationManager.EndCall(myConversation);
            if (myConversation.IsThisCallEC500)
            {
                updateControlPaneToIdle();
            }
        }

        #endregion iconmouseevents

        private void HideCallControlPopUps()
        {
            // Only the volume popup is closed here.
            if (volumeControlPopup.IsOpen)
            {
                volumeControlPopup.IsOpen = false;
            }
        }

        IContact findConversationContactForCallButton()
        {
            // Picks the single remote contact the call button should dial. It returns null when
            // the native conversation does not have exactly one participant, and it keeps the
            // cached participant whenever that contact still matches.
            IContact participant = null;
            try
            {
                // The cached participant is the first entry of myConversation.Participants, or
                // null when there is none.
                if (myConversation.Participants != null && myConversation.Participants.Count > 0)
                {
                    participant = myConversation.Participants.Values.First<IContact>();
                }

                ContactDictionary contacts = ((LyncAddinConversationManager)myConversationManager).GetParticipants(myConversation.NativeConversation.Participants);
                // No participants, or two or more, means there is no single contact to call.
                if (contacts == null || contacts.Count == 0 || contacts.Count >= 2)
                {
                    return null;
                }
                else if (participant == null)
                {
                    // With no cached participant, the single native contact is stored through
                    // UpdateContactForCallButton and returned.
                    myConversation.UpdateContactForCallButton(contacts.Values.First<IContact>());
                    return contacts.Values.First<IContact>();
                }
                else
                {
                    bool bMatch = false;

                    // A match is tried first by SIP URI as a dictionary key. Failing that, the
                    // work telephone URIs, then the other telephone URIs, must both be non-empty
                    // and equal.
                    if (participant.SipUri != null && contacts.ContainsKey(participant.SipUri))
                    {
                        bMatch = true;
                    }
                    else
                    {
                        foreach (IContact c in contacts.Values)
                        {
                            if (!AddinURI.IsNullOrEmpty(c.WorkTelUri) && !AddinURI.IsNullOrEmpty(participant.WorkTelUri) &&
                                c.WorkTelUri.Equals(participant.WorkTelUri))
                            {
                                bMatch = true;
                                break;
                            }
                            else if (!AddinURI.IsNullOrEmpty(c.OtherTelUri) && !AddinURI.IsNullOrEmpty(participant.OtherTelUri) &&
                                c.OtherTelUri.Equals(participant.OtherTelUri))
                            {
                                bMatch = true;
                                break;
                            }
                        }
                    }

                    if (bMatch)
                    {
                        return participant;
                    }

                    // With no match, a cached participant that has no work number is replaced by
                    // the native contact.
                    if (AddinURI.IsNullOrEmpty(participant.WorkTelUri))
                    {
                        myConversation.UpdateContactForCallButton(contacts.Values.First<IContact>());
                        return contacts.Values.First<IContact>();
                    }
                    // This repeats the work-number comparison. When no contact matches, the native
                    // contact replaces the cached one and is returned.
                    foreach (IContact c in contacts.Values)
                    {
                        if (!AddinURI.IsNullOrEmpty(c.WorkTelUri) && c.WorkTelUri.Equals(participant.WorkTelUri))
                        {
                            return participant;

                        }
                    }
                    myConversation.UpdateContactForCallButton(contacts.Values.First<IContact>());
                    return contacts.Values.First<IContact>();
                }
            }
            catch (System.NullReferenceException ex)
            {
                // A null anywhere in the chain, for example a missing NativeConversation, is
                // logged and treated as "no contact".
                Logger.Debug(LOGTAG + ex.ToString());
                return null;
            }
        }

        int AddNumberMenuLabel(IContact contact, int menuCount)
        {
            // Each early return leaves menuCount unchanged, so no header row is used.
            if (contact == null)
            {
                return menuCount;
            }

            // The header naming the contact is added only when the native conversation has more
            // than two participants.
            if (myConversation.NativeConversation.Participants.Count <= 2)
            {
                return menuCount;
            }

            if (String.IsNullOrEmpty(contact.Name))
            {
                return menuCount;
            }

            // No header is added when the contact's other telephone URI is the same as its SIP
            // URI.
            if (!AddinURI.IsNullOrEmpty(contact.OtherTelUri) && contact.OtherTelUri.Equals(contact.SipUri))
            {
                return menuCount;
            }

            string text = myLanguageManager.GetDisplayText("String_NumberListMsg");

            // A trailing period is removed from the localized text so the name can follow after a
            // colon, giving text of the form "<message>: <name>".
            if (text.EndsWith("."))
                text = text.Substring(0, text.Length - 1);

            text = text + ": " + contact.Name;
            // The post-increment passes the current row to PopulateGrid and returns the next one.
            // Starting from 0, the label takes row 0 and the method returns 1.
            PopulateGrid(BuildLabel("CallButtonLabel", text, 25, 0), menuCount++);

            return menuCount;
        }

        void BuildEC500Question()
        {
            int menuCount = 0;
            // Rows and children are both cleared so that row indices start again at 0 for the new
            // menu.
            popupGrid.Children.Clear();
            popupGrid.RowDefinitions.Clear();

            // Only EC500 calls get the take-control item, placed in row 0. Otherwise the popup is
            // left empty.
            if (myConversation.IsThisCallEC500)
            {
                MenuItem ec500Item = BuildEC500MenuItem(myLanguageManager.GetDisplayText("String_EC500TakeControl"), this.myConversation);
                PopulateGrid(ec500Item, menuCount);
                menuCount++;
            }
        }
        void BuildNumberMenu()
        {
            int menuCount = 0;
            popupGrid.Children.Clear();
            popupGrid.RowDefinitions.Clear();

            IContact contact = findConversationContactForCallButton();

            // Items are added in the order Work, Mobile, Home, Other, skipping any number type for
            // which BuildNumberMenuItem returns null. menuCount stays equal to the next free row.
            if (contact != null)
            {
                menuCount = AddNumberMenuLabel(contact, menuCount);

                MenuItem item = BuildNumberMenuItem(contact, "Work");
                if (item != null)
                {
                    PopulateGrid(item, menuCount);
                    menuCount++;
                }

                item = BuildNumberMenuItem(contact, "Mobile");
                if (item != null)
                {
                    PopulateGrid(item, menuCount);
                    menuCount++;
                }

                item = BuildNumberMenuItem(contact, "Home");
                if (item != null)
                {
                    PopulateGrid(item, menuCount);
                    menuCount++;
                }

                item = BuildNumberMenuItem(contact, "Other");
                if (item != null)
                {
                    PopulateGrid(item, menuCount);
                    menuCount++;
                }
            }



            // The "no call" label appears only when nothing was added. If the header label was
            // added but no numbers were, menuCount is 1 and this label is skipped.
            if (menuCount == 0)
            {
                PopulateGrid(BuildLabel("CallButtonLabel", myLanguageManager.GetDisplayText("String_NoCall_CallButtonLabel"), 25, 10), menuCount++);
            }
        }

        int BuildTransferMenu()
        {
            // populate the transfer list
            int menuCount = 0;
            // Clearing here keeps the row indices passed to PopulateTransferGrid starting at 0.
            transferPopupGrid.Children.Clear();
            transferPopupGrid.RowDefinitions.Clear();
            IList<IConversation> conversations = myConversationManager.GetConversationsForServices();
            // We have to given this check whether the conversation list contains more than 1 conversation because the Transfer/Finish option
            // will be displayed when there are more than 2 conversations. After transferring if even the call is completed for one person in transferee list 
            // and still exists, then Transfer /Finish option should be enabled
            if (conversations.Count > 1)
            {
                // The header takes row 0. For example, with three conversations where both others
                // have a participant, the rows are header, item, item, and menuCount ends at 3.
                PopulateTransferGrid(BuildTransferMenuLabel(), menuCount++);

                foreach (IConversation conversation in conversations)
                {
                    // The current conversation is compared by reference and left out of its own
                    // transfer list.
                    if (conversation != myConversation)
                    {
                        // The first participant of each other conversation names the row. A
                        // conversation with no participants yet is skipped.
                        IContact contact = conversation.Participants.Values.FirstOrDefault<IContact>();
                        if (contact == null)
                        {
                            continue;
                        }

                        MenuItem item = BuildTransferMenuItem(contact.Name, conversation);
                        if (item != null)
                        {
                            PopulateTransferGrid(item, menuCount);
                            menuCount++;
                        }
                    }
                }
            }

            // The extend-call row is added last whenever the admin setting is on, even when the
            // conversation list has only one entry. The returned count is 0 only when there is
            // neither a transfer list nor extend-call.
            if (myConfigurationDataManager.AdminEnableExtendCall)
            {
                MenuItem extendCallMenuItem = this.BuildExtendCallMenuItem(BuildExtendCallLabel());
                this.PopulateTransferGrid(extendCallMenuItem, menuCount);
                menuCount++;
            }
            return menuCount;            
        }

        public MenuItem BuildExtendCallMenuItem(string extendCallTarget)
        {
            // Header and Tag both hold the target string, so extendCall_Click can read the target
            // from Tag. Fixed height 20 and minimum width 160 keep the row uniform in the popup
            // grid.
            MenuItem item = new MenuItem();
            item.Header = extendCallTarget;
            item.FontSize = 11;
            item.FontStyle = GUIConstants.FontStyle;
          
            item.FontFamily = GUIConstants.FontFamily;

            item.Tag = extendCallTarget;
            item.Click += new RoutedEventHandler(this.extendCall_Click);
            item.Height = 20;
            item.MinWidth = 160;
            item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            item.HorizontalAlignment = HorizontalAlignment.Stretch;
    
            return item;
        }

        int BuildConferenceMenu()
        {
            // populate the conference list
            int menuCount = 0;
            // The header row is always added, so the count returned is at least 1 even when no
            // other conversation exists.
            conferencePopupGrid.Children.Clear();
            conferencePopupGrid.RowDefinitions.Clear();

            PopulateConferenceGrid(BuildConferenceMenuLabel(), menuCount++);
            foreach (IConversation conversation in myConversationManager.GetConversationsForServices())
            {
                if (conversation != myConversation)
                {
                    // Every other conversation needs at least one participant here, since First
                    // throws on an empty sequence.
                    IContact contact = conversation.Participants.Values.First<IContact>();

                    MenuItem item = BuildConferenceMenuItem(contact.Name, conversation);
                    if (item != null)
                    {
                        PopulateConferenceGrid(item, menuCount);
                        menuCount++;
                    }
                }
            }
            return menuCount;
        }


        void PopulateGrid(UIElement phoneNumber, int menuCount)
        {
            // Adds one RowDefinition per call and places the element at row menuCount. The rows
            // line up only when callers pass 0, 1, 2 and so on after clearing popupGrid.
            RowDefinition newDef = new RowDefinition();
            popupGrid.RowDefinitions.Add(newDef);
            Grid.SetRow(phoneNumber, menuCount);
            popupGrid.Children.Add(phoneNumber);
        }
    }
}
