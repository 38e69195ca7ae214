/*
 * Turns conversation state-change events into updates of a call control bar, its incoming-call
 * popups, its timers and the dial pad. A subclass fills the protected dependency properties, then
 * assigns MyConversation, before any handler runs, because every handler reads MyCCBarConversation
 * and MyCCBar without null checks. Most Handle*State methods switch on the conversation's State
 * string to pick the bar update for the transition, and several fall back to a shared idle or
 * cleanup step. Popups for conversations still alerting are numbered by position, and
 * ReplaceActivePopups renumbers them whenever one is hidden or disposed.
 */
using System;
using System.Linq;

namespace Framework
{
    public abstract class CCBarSystemStateChangeHandler
    {
        /// <summary>
        /// Supplied by the subclass; HandleFailedState calls it with "String_AnswerCallFailure"
        /// only when the reason is "String_CallAnswerFail" and State is "alerting" or "answering".
        /// </summary>
        public abstract void ShowAnsweringFailedMsg(string msg);

        /// <summary>
        /// The conversation every handler reads; it stays null until the MyConversation setter
        /// runs.
        /// </summary>
        protected IConversation MyCCBarConversation { get; set; }
        protected CCBarTimerUtility MyTimerUtility { get; set; }
        protected ICallControlBar MyCCBar { get; set; }
        protected DialPadManager MyDialPadManager { get; set; }
        protected PreferredDeviceManager MyPreferredDeviceManager { get; set; }
        protected IConversationManager MyConversationManager { get; set; }
        protected IEC500Manager MyEC500Manager { get; set; }

        #region ConversationStateEventHandlers
        /// <summary>
        /// Write-only setter that gives the handler and the bar the same conversation; MyCCBar must
        /// already be set, or the second assignment throws a NullReferenceException.
        /// </summary>
        public IConversation MyConversation
        {
            set
            {
                this.MyCCBarConversation = value;
                this.MyCCBar.MyConversation = value;
            }
        }

        public void HandleMakingCallState(String contactName, ConversationStateReasonText reason)
        {
            MyCCBar.HandleMakingCallState(contactName, reason);
        }

        public void HandleAlertingState(String contactName)
        {
            // A remote session removes its own popup and renumbers the rest, and creates the
            // client window only when the preferred provider reports EC500 as "on" and no window
            // exists yet.
            if (MyCCBarConversation.IsRemoteSession)
            {
                MyCCBar.HidePopUp();              
                ReplaceActivePopups();
                if (MyPreferredDeviceManager.GetPreferredProvider().SparkEC500State().Equals("on") &&
                    MyCCBarConversation.ClientConversationWindowIsNull)
                {
                    MyCCBarConversation.CreateConversationWindow();
                    return;
                }
            }
            else
            {
                var existingAlertingConversations = MyConversationManager.GetConversationsInAlertingState();
                // A conversation already in the alerting list only refreshes its popup; a new one
                // takes the next slot, e.g. two others alerting gives slot 3.
                if (existingAlertingConversations.Contains(MyCCBarConversation))
                {
                    MyCCBar.UpdatePopup(contactName);
                }
                else
                {
                    MyCCBar.createPopUp(contactName, existingAlertingConversations.Count + 1);
                }
            }
        }

        /// <summary>
        /// Numbers the other alerting conversations from 1 in list order, skipping this one, so its
        /// slot closes up: for [A, this, B], A gets 1 and B gets 2.
        /// </summary>
        public void ReplaceActivePopups()
        {
            var existingAlertingConversations = MyConversationManager.GetConversationsInAlertingState();
            int i = 1;
            foreach(var conv in existingAlertingConversations)
            {
                if (conv != MyCCBarConversation)
                {
                    conv.CallControlBar.ReplacePopUp(i);
                    i++;
                }
            }

        }

        public void HandleConnectedState()
        {
            // Every branch except "held" restarts conversation timing, and "connected" does so
            // only for an EC500 call.
            switch (MyCCBarConversation.State)
            {
                case "idle":
                case "answering":
                case "disconnected":
                    MyTimerUtility.BeginTimingConversationDuration();
                    if (!MyCCBarConversation.ClientConversationWindowIsNull)
                    {
                        MyCCBar.UpdateMidCallButtonsInConnectedState();
                    }
                    break;
                case "alerting":
                case "ignored":
                    // An incoming call answered from the popup must drop that popup and renumber
                    // the remaining ones before timing starts.
                    MyCCBar.HidePopUp();                    
                    ReplaceActivePopups();                    
                    MyTimerUtility.BeginTimingConversationDuration();
                    if (!MyCCBarConversation.ClientConversationWindowIsNull)
                    {
                        MyCCBar.UpdateMidCallButtonsInConnectedState();
                    }
                    break;
                case "makingcall":
                case "connecting":
                    MyTimerUtility.BeginTimingConversationDuration();
                    MyCCBar.UpdateMidCallButtonsInConnectedState();
                    break;
                case "held":
                    // Retrieving from hold stops the hold timer and does not call
                    // BeginTimingConversationDuration, unlike the other branches.
                    MyTimerUtility.StopHoldDurationTimer();
                    MyCCBar.UpdateMidCallButtonsInConnectedState();
                    MyDialPadManager.HandleRetrievedState();
                    break;
                case "connected":
                    if (MyCCBarConversation.IsThisCallEC500)
                    {
                        MyCCBar.HidePopUp();
                        ReplaceActivePopups();
                        MyTimerUtility.BeginTimingConversationDuration();
                        if (!MyCCBarConversation.ClientConversationWindowIsNull)
                        {
                            MyCCBar.UpdateMidCallButtonsInConnectedState();
                        }
                    }
                    break;
            }

            //start the video active wait time once connected
            if (MyCCBarConversation.VideoControlViewModel != null)
            {
                // Runs for every previous state, including states that no case matches.
                MyCCBarConversation.VideoControlViewModel.StartVideoActiveWaitTimer();
            }
        }

        public void HandleUnansweredState()
        {
            switch (MyCCBarConversation.State)
            {
                case "alerting":
                    MyCCBar.HidePopUpAndDispose();
                    ReplaceActivePopups();
                    break;
            }
        }

        public void HandleIngoredState()
        {
            switch (MyCCBarConversation.State)
            {
                case "alerting":
                    MyCCBar.HidePopUp();
                    ReplaceActivePopups();
                    break;
            }
        }

        public void HandleDisconnectedState(ConversationStateReasonText reason)
        {
            switch (MyCCBarConversation.State)
            {
                case "alerting":
                    MyCCBar.HidePopUpAndDispose();                    
                    ReplaceActivePopups();
                    break;
            }

            // The branches are exclusive and checked in order: an open IM session or child window
            // keeps the bar as an idle pane, and only the later branches close anything.
            if (MyCCBarConversation.HasIMSession || MyCCBar.IsConversationChildWindowOpened())
            {
                MyCCBar.updateControlPaneToIdle();
            }
            else if ((!MyCCBarConversation.ClientConversationWindowIsNull) && !MyTimerUtility.IsCloseWindowTimerEnabled())
            {
                // The reason is compared with the text for "unanswered" to choose the no-answer
                // message over the generic disconnect message.
                if (reason.Equals(ConversationStateReasonText.GetReasonText("unanswered")))
                {
                    MyCCBar.updateCallControlPaneToIdleWithInfo("String_CallNoAnswer");
                }
                else
                {
                    MyCCBar.updateCallControlPaneToIdleWithInfo("String_CallDisconneted");
                }

                MyTimerUtility.InitializeAndStartCloseWindowTimer();
            }
            else if ((MyCCBarConversation.ClientConversationWindowIsNull) && (MyCCBar.IsCallControlBarLoaded))
            {
                // With no client window, the bar is closed only while window destruction is being
                // handled in process or when the position monitor timer is not running.
                if (MyCCBarConversation.RespondToMOCWindowDestroiedInProcess || !MyTimerUtility.IsPosMonitorTimerRunning)
                {
                    MyCCBar.CloseCallControlBarWindow();
                    MyCCBar.CleanupVideoControlInErrorCases();
                }
            }
            else if (MyCCBarConversation.ClientConversationWindowIsNull && !MyCCBar.IsCallControlBarLoaded)
            {
                MyCCBar.CleanupVideoControlInErrorCases();
            }
        }

        public void HandleFailedState(String reason)
        {
            // Branches that return skip the fallback at the end; branches that break go on to it,
            // where a missing window with an unloaded bar gets video cleanup and any other case
            // gets an idle pane.
            switch (MyCCBarConversation.State)
            {
                case "alerting":
                    if (reason.Equals("String_CallAnswerFail"))
                    {
                        ShowAnsweringFailedMsg("String_AnswerCallFailure");
                    }
                    MyCCBar.HidePopUpAndDispose();
                    ReplaceActivePopups();
                    break;
                case "answering":
                    if (reason.Equals("String_CallAnswerFail"))
                    {
                        ShowAnsweringFailedMsg("String_AnswerCallFailure");
                    }
                    // Answering always returns here, whether or not the failure message was shown,
                    // so the fallback never runs for it.
                    return;
                case "makingcall":
                    if (HandleFailedMakingCallState(reason))
                    {
                        return;
                    }
                    break;
                case "idle":
                    if (HandleFailedIdleState(reason))
                    {
                        return;
                    }
                    break;
                case "connecting":
                case "disconnecting":
                case "disconnected":
                    // Without an IM session or child window, the bar shows the reason and starts
                    // closing; with either one, it shows retry info and starts the refresh timer.
                    // A missing client window matches neither branch and falls to the fallback.
                    if ((!MyCCBarConversation.HasIMSession) && (!MyCCBar.IsConversationChildWindowOpened()) && !MyCCBarConversation.ClientConversationWindowIsNull)
                    {
                        MyCCBar.updateCallControlPaneToIdleWithInfo(reason);
                        MyTimerUtility.InitializeAndStartCloseWindowTimer();
                        return;
                    }
                    else if ((MyCCBarConversation.HasIMSession || MyCCBar.IsConversationChildWindowOpened()) && !MyCCBarConversation.ClientConversationWindowIsNull)
                    {
                        MyCCBar.updateControlPaneToIdleWithRetryInfo(reason);
                        MyTimerUtility.InitializeAndStartRefreshCCbarFailedStateTimer();
                        return;
                    }
                    break;
            }

            if (MyCCBarConversation.ClientConversationWindowIsNull && !MyCCBar.IsCallControlBarLoaded)
            {
                MyCCBar.CleanupVideoControlInErrorCases();
            }
            else
            {
                MyCCBar.updateControlPaneToIdle();
            }
        }

        /// <summary>
        /// Returns true, so the caller skips its fallback, exactly when a client window exists;
        /// without one, nothing is shown here.
        /// </summary>
        private bool HandleFailedMakingCallState(String reason)
        {
            bool resetCommandButtons = false;
            if (!MyCCBarConversation.ClientConversationWindowIsNull)
            {
                switch (reason)
                {
                    case "String_CallNumberNotDefined":
                    case "String_MakeCallFailedNoLine":
                        MyCCBar.updateCallControlPaneToIdleWithInfo(reason);
                        break;
                    case "String_MakeCallFailed":
                        MyCCBar.updateControlPaneToIdleWithRetryInfo(reason);
                        // The close timer starts only when nothing else keeps the window in use:
                        // no IM session and no child window.
                        if ((!MyCCBarConversation.HasIMSession) &&
                            (!MyCCBar.IsConversationChildWindowOpened()) &&
                            !MyCCBarConversation.ClientConversationWindowIsNull)
                        {
                            MyTimerUtility.InitializeAndStartCloseWindowTimer();
                        }
                        break;
                    default:
                        MyCCBar.updateControlPaneToIdleWithRetryInfo(reason);
                        break;
                }
                resetCommandButtons = true;
            }
            return resetCommandButtons;
        }

        /// <summary>
        /// "String_CallNumberNotDefined" is handled only with a client window, while
        /// "String_MakeCallFailed" is handled without one; any other reason returns false and
        /// reaches the caller's fallback.
        /// </summary>
        private bool HandleFailedIdleState(String reason)
        {
            bool resetCommandButtons = false;
            if (reason.Equals("String_CallNumberNotDefined") && !MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.updateCallControlPaneToIdleWithInfo(reason);
                resetCommandButtons = true;
            }
            else if (reason.Equals("String_MakeCallFailed"))
            {
                MyCCBar.updateCallControlPaneToIdleWithInfo(reason);
                if ((!MyCCBarConversation.HasIMSession) && (!MyCCBar.IsConversationChildWindowOpened()) && !MyCCBarConversation.ClientConversationWindowIsNull)
                {
                    MyTimerUtility.InitializeAndStartCloseWindowTimer();
                }
                resetCommandButtons = true;
            }
            return resetCommandButtons;
        }

        public void HandleBusyState()
        {
            // Busy applies only while a call is being placed; any other state is logged and leaves
            // the bar unchanged.
            switch (MyCCBarConversation.State)
            {
                case "makingcall":
                case "connecting":
                    MyCCBar.updateControlPaneToIdleWithRetryInfo("String_MakeCallFailed");
                    break;
                default:
                    Logger.UpdateLogFile("Error:  CallControlBar requested to enter an invalid state:  Busy");
                    break;
            }
        }

        public void HandleRedirectedState()
        {
            // The bar is disposed only when no client window exists; with a window, a redirect
            // changes nothing here.
            if (MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.dispose();
            }
        }

        public void HandleHeldState()
        {
            // Only idle, connecting and connected collapse the video, clear VideoCallFromPersona
            // and show the held pane, but the dial pad is told about the hold in every case.
            switch (MyCCBarConversation.State)
            {
                case "idle":
                case "connecting":
                case "connected":
                    MyCCBar.CollapseVideoPortion(true);
                    MyCCBarConversation.VideoCallFromPersona = false;
                    MyCCBar.updateCallControlPaneToHeld();
                    break;
            }
            MyDialPadManager.HandleHeldState();
        }

        public void HandleProviderOutofService()
        {
            // The popup is hidden even without a client window; the pane update and the video
            // reset flag need one.
            MyCCBar.HidePopUp();
            if (!MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.updateCallControlPaneToIdleWithInfo("String_ProviderOutofService");
                MyCCBar.NeedResetVideoControl = true;
            }
        }

        public void HandleProviderRestore()
        {
            if (!MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.updateControlPaneToIdle();
            }
            // The IM session is rechecked before HasIMSession is read, so the close-timer decision
            // uses the current value.
            MyCCBarConversation.CheckIMSession();
            if ((!MyCCBarConversation.HasIMSession) && (!MyCCBar.IsConversationChildWindowOpened()) && !MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyTimerUtility.InitializeAndStartCloseWindowTimer();
            }
        }

        public void HandleSwitchingMode()
        {
            if (!MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
            }
        }

        public void HandleWindowCloseEvent()
        {
            MyCCBar.HandleWindowCloseEvent();
        }
        #endregion

        public ICallControlBar CCBar
        {
            get
            {
                return MyCCBar;
            }
        }

        public void UpdateCCBarOnHeld(Boolean maintainConversationTime)
        {
            // Timing restarts when no connected time exists yet or when the caller passes false;
            // e.g. true with a running time keeps the duration going across the hold.
            if ((MyTimerUtility.IsConversationConnectedTimeNull) || (maintainConversationTime == false))
            {
                MyTimerUtility.BeginTimingConversationDuration();
            }
            if (!MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.updateCallControlPaneToHeld();
            }
            MyCCBar.ShowCallControlBarWindow();
            MyDialPadManager.HandleHeldState();
        }

        public void UpdateCCBarOnConnected(Boolean maintainConversationTime)
        {
            MyCCBar.HidePopUp();
            ReplaceActivePopups();
            if ((MyTimerUtility.IsConversationConnectedTimeNull) || (maintainConversationTime == false))
            {
                MyTimerUtility.BeginTimingConversationDuration();
            }
            if (!MyCCBarConversation.ClientConversationWindowIsNull)
            {
                MyCCBar.updateCallControlPaneToConnected();
            }
            MyCCBar.ShowCallControlBarWindow();
            // With EC500 enabled, the revert step marks EC500 checking as finished and drops an
            // EC500 call back to idle.
            if (MyEC500Manager.EC500Enabled)
            {
                HandleEC500Revert();
            }
        }

        public void UpdateCCBarOnConnecting()
        {
            // The participant collection must not be empty, because First() throws
            // InvalidOperationException on an empty sequence.
            MyCCBar.HandleMakingCallState(MyCCBarConversation.Participants.Values.First().Name,
                MyCCBarConversation.SpecialReason);
            MyCCBar.ShowCallControlBarWindow();
        }

        public void UpdateCCBarOnIMReceivedDuringAlerting()
        {
            MyCCBar.updateControlPaneToIdle();
            // When the client window is in its min/max state, the bar is not shown now; the
            // position monitor timer is started instead.
            if (!MyCCBarConversation.IsClientConversationWindowInMinMaxState())
            {
                MyCCBar.ShowCallControlBarWindow();
            }
            else
            {
                MyTimerUtility.StartPosMonitorTimer();
            }
            if (MyEC500Manager.EC500Enabled)
            {
                HandleEC500Revert();
            }
        }

        public void UpdateCCBarToMakingCall()
        {
            // A conversation found by the same session ID means a call already exists, so the bar
            // only shows the connecting view and no new call is placed.
            IConversation associatedConversation = MyConversationManager.findAssociatedConversationbySessionID(MyCCBarConversation.SessionID);
            if (associatedConversation != null)
            {
                UpdateCCBarOnConnecting();
            }
            else
            {
                // During a device mode switch, the state is forced to idle and the user is told to
                // call later instead of a call being placed.
                if (MyPreferredDeviceManager.SwitchModeInProgress == true)
                {
                    // Since we switched to "Idle" state in Spaces Switch mode, call control bar was disabled.  
                    // We need to hide the popup screen and update the call control pane to "Idle" state so
                    // that the call control bar will be enabled but without any command.
                    // Specifically, the condition is that the call control bar is displayed due to IM message
                    // and the user is hanging up on the phone in switch mode.
                    MyCCBarConversation.State = "idle";
                    MyCCBar.updateControlPaneToIdleWithRetryInfo("String_SwitchingModeMakeCallLater");
                    MyCCBar.ShowCallControlBarWindow();
                }
                else
                {
                    Logger.Debug("CallControlBar - Update call control bar and make a call.");
                    MyCCBar.ShowCallControlBarWindow();
                    MyConversationManager.MakeCall(MyCCBarConversation);
                }
            }
        }

        public void UpdateCCBarWithVideoStateEvent(Boolean videoEnabled)
        {
            // Refreshes only when a client window exists and the bar is loaded, and only for
            // connected or idle; other states are ignored.
            if ((!MyCCBarConversation.ClientConversationWindowIsNull) && (MyCCBar.IsCallControlBarLoaded))
            {
                switch (MyCCBarConversation.State)
                {
                    case "connected":
                        MyCCBar.updateCallControlPaneToConnected();
                        break;
                    case "idle":
                        MyCCBar.updateControlPaneToIdle();
                        break;
                }
            }
        }

        public void HandleEC500Revert()
        {
            // FinishCheckingForEC500 is set whether or not the call is EC500, but only when a
            // client window exists.
            if ((!MyCCBarConversation.ClientConversationWindowIsNull))
            {
                if (MyCCBarConversation.IsThisCallEC500)
                {
                    MyCCBar.updateControlPaneToIdle();
                }
                MyCCBarConversation.FinishCheckingForEC500 = true;
            }
        }
    }
}
