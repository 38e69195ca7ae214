using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Framework
{
    public abstract class AddinConversation : IConversation
    {
        public enum CallingDirection
        {
            Unknown,
            IncomingCall,
            OutgoingCall
        }

        private const string LOGTAG = "AddinConversation: ";

        // Holds the call sessionid (differs from the Conversation ID)
        private string sessionId;
        protected ContactDictionary participants = new ContactDictionary();
        private string disconnectedSessionId; // holds the sessionid for a call that was disconnected

        // StateLock is used to ensure exclusive access to AddinConversation State property
        protected object stateLock = new object();

        protected string state;
        protected IConversationManager myAddinConversationManager;
        protected IContactManager myAddinContactManager;
        protected PreferredDeviceManager myPreferredDeviceManager;
        protected IClientManager myCommunicator;
        protected IBootstrapper myBootstrapper;
        protected string destinationType;
        protected ConversationStateReasonText specialReason;
        protected CCBarSystemStateChangeHandler ccbarSystemStateChangeHandler;
        private IExtRequestManager myExtRequestManager;
        protected CS1KLineType lineType;

        private bool hasIMSession;
        private bool isRemoteSession;
        private bool respondToMOCWindowDestroiedInProcess;
        private bool ignoreStateChangedToConnected;
        private bool videoCallFromPersona;
        private bool forceHoldUnholdRequest;
        private bool forceHoldUnholdSent;
        private CallingDirection callDirection;

        // holds the dictionary of contacts for video renegotiation calls, the temporary contact ID will be the PK
        private Dictionary<string, string> readdedParticipants = new Dictionary<string, string>();
        private object readdedParticipantsLock = new object();

        private IEC500Manager myEC500Manager;

        // holds whether we have determined that this call is for an EC500 number dialed
        private bool isThisCallEC500;
        private bool finishCheckingForEC500;

        private bool xClickClosing;

        public abstract VideoControlModel VideoControlViewModel { get; set; }

        public abstract int ClientConversationWindowHWND { get; }

        public abstract int ClientConversationWindowWidth { get; set; }

        public abstract int ClientConversationWindowHeight { get; set; }

        public abstract int ClientConversationWindowTop { get; set; }

        public abstract int ClientConversationWindowLeft { get; set; }

        public abstract void CloseClientConversationWindow();

        public abstract bool ClientConversationWindowIsNull { get; }

        public abstract void SetClientConversationWindowToNull();

        public abstract void CreateConversationWindow();

        public abstract bool CheckIMSession();

        public abstract void SetIMSession();

        public abstract void ClearIMSession();

        protected abstract void UpdateDialedParty(IContact dialedParty, Tel callednumber);

        public abstract void AddConferenceParticipant(IContact participant);

        public abstract void MoveToThisWindow(IConversation conversation);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern bool IsZoomed(HandleRef hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern bool IsIconic(HandleRef hWnd);

        protected void InitializeCommunicatorConversation(IBootstrapper bootstrapper, string state)
        {
            InitializeCommunicatorConversation(bootstrapper, state, getParticipantPhoneType());
        }

        protected void InitializeCommunicatorConversation(IBootstrapper bootstrapper, string state, string destinationType)
        {
            myBootstrapper = bootstrapper;
            myCommunicator = myBootstrapper.ClientManager;
            myAddinConversationManager = myBootstrapper.ConversationManager;
            myAddinContactManager = myBootstrapper.ContactManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myExtRequestManager = myBootstrapper.ExtRequestManager;
            myEC500Manager = myBootstrapper.EC500Manager;
            IsThisCallEC500 = false;
            FinishCheckingForEC500 = false;
            this.state = state;
            this.destinationType = destinationType;
            HasIMSession = false;
        }

        public bool IsThisCallEC500
        {
            get { return isThisCallEC500; }
            set { isThisCallEC500 = value; }
        }

        public bool FinishCheckingForEC500
        {
            get { return finishCheckingForEC500; }
            set { finishCheckingForEC500 = value; }
        }

        public bool XClickClosing
        {
            get { return xClickClosing; }
            set { xClickClosing = value; }
        }

        public bool HasIMSession
        {
            get { return hasIMSession; }
            set { hasIMSession = value; }
        }

        public CCBarSystemStateChangeHandler CcbarSystemStateChangeHandler
        {
            get { return ccbarSystemStateChangeHandler; }
            set { ccbarSystemStateChangeHandler = value; }
        }

        public ICallControlBar CallControlBar
        {
            get { return ccbarSystemStateChangeHandler.CCBar; }
        }

        public string SessionID
        {
            get { return sessionId; }

            set
            {
                sessionId = value;
                //enables Called to be set properly in scenario where MOC does not externally raise a connected event but rather the disconnected event
                DisconnectedSessionID = string.Empty;
            }
        }

        public string DisconnectedSessionID
        {
            get { return disconnectedSessionId; }
            set { disconnectedSessionId = value; }
        }

        public ContactDictionary Participants
        {
            get { return participants; }
            set { participants = value; }
        }

        public Tel Called
        {
            get { return getCalledPartyNumber(); }
        }

        public string CalledPhoneType
        {
            get { return destinationType; }
            set { destinationType = value; }
        }

        public string State
        {
            get { return state; }
            set { state = value; }
        }

        public bool IsRemoteSession
        {
            get { return isRemoteSession; }
            set { isRemoteSession = value; }
        }

        public ConversationStateReasonText SpecialReason
        {
            get { return specialReason; }
            set { specialReason = value; }
        }

        public bool RespondToMOCWindowDestroiedInProcess
        {
            get { return respondToMOCWindowDestroiedInProcess; }
            set { respondToMOCWindowDestroiedInProcess = value; }
        }

        // returns whether this is a communicator (LYNC or MOC) agent conversation or a 
        // communicator aura client active PHONE conversation
        public CS1KLineType LineType
        {
            get { return lineType; }
            set { lineType = value; }
        }

        public bool VideoCallFromPersona
        {
            get { return videoCallFromPersona; }
            set { videoCallFromPersona = value; }
        }

        public bool ForceHoldUnholdRequest
        {
            get { return forceHoldUnholdRequest; }
            set { forceHoldUnholdRequest = value; }
        }

        public bool ForceHoldUnholdSent
        {
            get { return forceHoldUnholdSent; }
            set { forceHoldUnholdSent = value; }
        }

        public CallingDirection CallDirection
        {
            get { return callDirection; }
            set { callDirection = value; }
        }

        /// <summary>
        /// Matches when both sets have the same size and every non-self contact passed has a
        /// participant with an equal SIP URI; self contacts are skipped but still count toward the
        /// size check.
        /// </summary>
        public bool Equals(ContactDictionary contacts)
        {
            if (Logger.SetToDebug)
            {
                Logger.Debug(LOGTAG + "Attempting to match contacts with the conversation having session ID: " + SessionID);
                foreach (KeyValuePair<AddinURI, IContact> existingParticipant in participants)
                {
                    Logger.Debug(LOGTAG + "Existing contact " + existingParticipant.Value.Name + " is already associated with the conversation session ID: " + SessionID);
                }
            }

            // The number of participants associated with the conversation do no match the number of contacts passed
            // so it cannot be a match
            if (contacts.Count != participants.Count)
            {
                return false;
            }

            //Do these contacts match the contacts associated with this conversation
            foreach (IContact lookupContact in contacts.Values)
            {
                if (lookupContact.IsSelf)
                {
                    // we are looking at ourselves so go to the next contact
                    continue;
                }

                bool match = false;
                foreach (IContact existingParticipant in participants.Values)
                {
                    if (lookupContact.SipUri.IntelligentEquals(existingParticipant.SipUri))
                    {
                        Logger.Debug(LOGTAG + "Lookup Contact: " + lookupContact.Name + " is associated with conversation session ID: " + SessionID);
                        match = true;
                        break;
                    }
                }

                if (!match)
                {
                    Logger.Debug(LOGTAG + "Lookup Contact: " + lookupContact.Name + " is NOT associated with conversation session ID: " + SessionID);
                    return false;
                }
            }

            return true;
        }

        private void handleAlertingState(CallEventArgs e)
        {
            CallDirection = CallingDirection.IncomingCall;
            // Only a state where no call is in progress on this conversation lets a new ring
            // update the manager and bar; alerting during connected, held and similar states is
            // ignored.
            switch (State)
            {
                case "idle":
                case "alerting":
                case "disconnected":
                case "disconnecting":
                case "unanswered":
                case "redirected":
                case "failed":
                    myAddinConversationManager.UpdateActiveConversations(this, e);
                    string contactName = e.CallingName;
                    // With no calling name the first participant is used, preferring its device
                    // name; First() throws if there are no participants, which HandleCallEvent
                    // logs and swallows.
                    if (string.IsNullOrEmpty(contactName))
                    {
                        IContact contact = Participants.Values.First();
                        if (string.IsNullOrEmpty(contact.DeviceName))
                        {
                            contactName = contact.Name;
                        }
                        else
                        {
                            contactName = contact.DeviceName;
                        }
                    }

                    Logger.UpdateLogFile(LOGTAG + "handleAlertingState: State " + State + " ContactName " + contactName);
                    ccbarSystemStateChangeHandler.HandleAlertingState(contactName);
                    break;
                default:
                    return;
            }
        }

        private void handleIngoredState(CallEventArgs e)
        {
            switch (State)
            {
                case "alerting":
                    Logger.UpdateLogFile("AddinConversation:  handleIngoredState: Current State " + State);
                    ccbarSystemStateChangeHandler.HandleIngoredState();
                    break;
                default:
                    return;
            }
        }

        private void handleConnectingState(CallEventArgs e)
        {
            CallDirection = CallingDirection.OutgoingCall;
            myAddinConversationManager.UpdateActiveConversations(this, e);
        }

        // handleConnectedState may be reached as part of an existing conversation (idle->connecting->connected)
        // or may be the first step in a new conversation (connected).  In that second case, the contact should be looked up
        // so that the conversation window title is populated and the voice/video/im controls are populated
        protected void handleConnectedState(CallEventArgs e)
        {
            // Direction is decided from the calling number, because connected can be the first
            // event seen for a conversation.
            if (Tel.MyNumber.Equals(e.Calling))
            {
                CallDirection = CallingDirection.OutgoingCall;
            }
            else
            {
                CallDirection = CallingDirection.IncomingCall;
            }

            myAddinConversationManager.UpdateActiveConversations(this, e);

            if (myExtRequestManager != null)
            {
                myExtRequestManager.NotifyConnect(SessionID, e.Called);
            }

            // When an existing IM conversation takes over the call, it handles the event itself
            // and this conversation does nothing further.
            if(!FindExistingIMConversationWithThisCall(e))
            {
                IConversation possiblyUpdatedConversation = UpdateConversationParticipants(e);

                // A different conversation means the session was handed over in a transfer: this
                // one is disconnected locally and the other is registered as connected under the
                // session ID it now holds.
                if (possiblyUpdatedConversation != this)
                {
                    // The synthetic event carries only the session ID and state, so e.Called is
                    // null when passed to NotifyDisconnect.
                    handleDisconnectedState(new CallEventArgs(null, null, null, null, sessionId, "disconnected"));
                    State = "disconnected";
                    myAddinConversationManager.UpdateActiveConversations(possiblyUpdatedConversation,
                                                                        new CallEventArgs(null, null, null, null, possiblyUpdatedConversation.SessionID, "connected"));
                }
                else
                {
                    if (ClientConversationWindowIsNull)
                    {
                        Logger.Debug("AddinConversation: Conversation - handleConnectedState, create converstaion window for " + Participants.Values.First().SipUri.Debug);
                        CreateConversationWindow();
                    }
                    else
                    {
                        ccbarSystemStateChangeHandler.HandleConnectedState();
                    }
                }
            }
        }

        private void ForceToHold()
        {
            if (ForceHoldUnholdRequest)
            {
                ForceHoldUnholdRequest = false;
                Logger.Debug("AddinConversation: Conversation is to be forcibly held to renegotiate video capabilities, holding conversation.");
                // A hold is sent once per request; the flag is cleared first so a repeated
                // window-added update does not hold again.
                myPreferredDeviceManager.GetPreferredProvider().HoldCall(SessionID);
                ForceHoldUnholdSent = true;
            }
        }

        protected void handleHeldState(CallEventArgs e)
        {
            if (ClientConversationWindowIsNull)
            {
                myAddinConversationManager.UpdateActiveConversations(this, e);

                // A window closed by the user is not recreated for a held call.
                if (xClickClosing)
                {
                    Logger.Debug("AddinConversation: Conversation - handleHeldState - supressing the creation of a conversation window for " + Participants.Values.First().SipUri.Debug + " due to receiving HandleWindowCloseEvent");
                }
                else
                {
                    // No window is created for a call that is already disconnecting.
                    if (State != "disconnecting")
                    {
                        Logger.Debug("AddinConversation: Conversation - handleHeldState - create conversation window for " + Participants.Values.First().SipUri.Debug);
                        CreateConversationWindow();
                    }
                    else
                    {
                        Logger.Debug("AddinConversation: Conversation - handleHeldState - supressing the creation of a conversation window for " + Participants.Values.First().SipUri.Debug + " as it is disconnecting");
                    }
                }
            }
            else
            {
                // With a window present, the manager is updated only when coming from idle; the
                // bar is always updated.
                switch (state)
                {
                    case "idle":
                        myAddinConversationManager.UpdateActiveConversations(this, e);
                        break;
                    default:
                        break;
                }
                
                ccbarSystemStateChangeHandler.HandleHeldState();
            }

            // First we need to force to hold on the conversation before unholding and forcing an update.
            if (ForceHoldUnholdSent)
            {
                Logger.Debug("AddinConversation: Conversation was forcibly held to renegotiate video capabilities, unhold conversation.");
                myPreferredDeviceManager.GetPreferredProvider().RetrieveCall(SessionID);
                ForceHoldUnholdSent = false;
            }
        }

        private void handleAnsweringState(CallEventArgs e)
        {
            CallDirection = CallingDirection.IncomingCall;
            myAddinConversationManager.UpdateActiveConversations(this, e);
        }

        private void handleMakingCallState(CallEventArgs e)
        {
            CallDirection = CallingDirection.OutgoingCall;
            myAddinConversationManager.UpdateActiveConversations(this, e);
            ccbarSystemStateChangeHandler.HandleMakingCallState(Participants.Values.First().Name, e.ReasonText);
        }

        // Call reaches this state when the call has set ringing for a period of time and the receiving party has failed to answer
        // The error code associated with the state says the reason the call was not answered
        private void handleUnansweredState(CallEventArgs e)
        {
            switch (state)
            {
                // Only a call that was ringing in is cleared; the session ID is emptied before the
                // manager update so the manager sees a conversation with no session.
                case "alerting":
                    // Remove this from activeConversations. This is a very unique state for active conversations where we want
                    // to remove the conversation if there is no visible conversation window.  This call state is "special" 
                    // in that a new session ID is normally generated as soon as UNANSWERED is reached.  As such, we need to remove
                    // this conversation explicitly when the no window exists on an "unanswered" call state.  Eventually, the 
                    // conversation window will appear when called for a new call which will lead to connected/held states where
                    // close window, persona and remove are already handled and can close the conversation down properly.
                    SessionID = string.Empty;
                    myAddinConversationManager.UpdateActiveConversations(this, e);

                    // Without a window nothing else would remove the conversation, since a new
                    // session ID follows an unanswered call.
                    if (ClientConversationWindowIsNull)
                    {
                        Remove();
                    }
                    break;
                default:
                    break;
            }

            ccbarSystemStateChangeHandler.HandleUnansweredState();
        }

        private void handleDisconnectingState(CallEventArgs e)
        {
            if (myExtRequestManager != null)
            {
                myExtRequestManager.NotifyDisconnect(SessionID, e.Called);
            }

            myAddinConversationManager.UpdateActiveConversations(this, e);
        }

        protected void handleDisconnectedState(CallEventArgs e)
        {
            // Outside requesters are told before SessionID is cleared, so they receive the ID of
            // the call that ended.
            if (myExtRequestManager != null)
            {
                myExtRequestManager.NotifyDisconnect(SessionID, e.Called);
            }

            // The old ID is kept in DisconnectedSessionID after SessionID is cleared; the order
            // matters because the SessionID setter itself empties DisconnectedSessionID.
            string oldSessionID = SessionID;
            // Clear out the session ID since it is no longer valid and an active conversation should have a valid session ID
            SessionID = string.Empty;
            DisconnectedSessionID = oldSessionID;
            ignoreStateChangedToConnected = false;

            myAddinConversationManager.UpdateActiveConversations(this, e);

            // This statement will normally only be executed for a conversation that has a window and has just terminated a call,
            // but the conversation itself is not destroyed as a result.
            if (ClientConversationWindowIsNull)
            {
                // Remove this from activeConversations because the other branches will handle removing it.
                Remove();
            }

            //Whether there is an IM session or not we need to request a call count
            CheckIMSession();

            ccbarSystemStateChangeHandler.HandleDisconnectedState(e.ReasonText);
        }

        private void handleRedirectedState()
        {
            if (ClientConversationWindowIsNull)
            {
                // Remove this from activeConversations since the conversation window does not exist for this state
                Remove();
            }

            ccbarSystemStateChangeHandler.HandleRedirectedState();
        }

        // to handle the three scenarios in which an invalid DN is entered
        private void handleFailedState(CallEventArgs e)
        {
            // Remove runs before the session ID is cleared and the manager is updated, so the
            // manager is called for a conversation it no longer lists.
            if (ClientConversationWindowIsNull)
            {
                // Remove this from activeConversations since the conversation window does not exist for this state
                Remove();
            }

            // Clear out the session ID since it is no longer valid and an active conversation should have a valid session ID
            SessionID = string.Empty;
            myAddinConversationManager.UpdateActiveConversations(this, e);

            //Whether there is an IM session or not we need to request a call count
            CheckIMSession();

            // Each known reason text maps to its own resource key; a reason text that matches none
            // of these leaves the call control bar unchanged.
            if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText(string.Empty)))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_CallDisconneted");
            }
            else if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText("String_InvalidCalledParty")))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_InvalidCalledParty");
            }
            else if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText("String_MakeCallFailed")))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_MakeCallFailed");
            }
            else if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText("String_EndCallFailed")))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_EndCallFailed");
            }
            else if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText("String_CallNumberNotDefined")))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_CallNumberNotDefined");
            }
            else if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText("String_CallAnswerFail")))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_CallAnswerFail");
            }
            else if (e.ReasonText.Equals(ConversationStateReasonText.GetReasonText("String_MakeCallFailedNoLine")))
            {
                ccbarSystemStateChangeHandler.HandleFailedState("String_MakeCallFailedNoLine");
            }
        }

        private void handleBusyState()
        {
            // Busy only updates the bar while dialing; the state itself still becomes busy in
            // processStateChange.
            switch (State)
            {
                case "connecting":
                case "makingcall":
                    ccbarSystemStateChangeHandler.HandleMakingCallState(string.Empty,
                       ConversationStateReasonText.GetReasonText("busy"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Outages for the cm323sc and cm323 providers are handled on the WPF dispatcher at Send
        /// priority; for others the state is set to idle at once on the calling thread and only the
        /// bar update is dispatched.
        /// </summary>
        public void HandleProviderOutofService()
        {
            Logger.Debug("AddinConversation: HandleProviderOutofService: conversation called: " + Called);
            if (myPreferredDeviceManager.ActiveProvider.GetProviderType() == ProviderType.GetProviderType("cm323sc"))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => this.HandleProviderOutofServiceCM323SC()), System.Windows.Threading.DispatcherPriority.Send);
            }
            else if (myPreferredDeviceManager.ActiveProvider.GetProviderType() == ProviderType.GetProviderType("cm323"))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => this.HandleProviderOutofServiceCM323()), System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                state = "idle";
                Application.Current.Dispatcher.BeginInvoke((Action)(() => ccbarSystemStateChangeHandler.HandleProviderOutofService()), System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// The session ID is cleared for every state, including held, so a held conversation stays
        /// open without a session.
        /// </summary>
        public void HandleProviderOutofServiceCM323SC()
        {
            SessionID = string.Empty;

            // only set to idle if the state is not held because the held conversation should stay open even when
            // the VC disappears for whatever reason
            if (state != "held")
            {
                state = "idle";
            }
            //handle the ccbar updates as well
            ccbarSystemStateChangeHandler.HandleProviderOutofService();
        }

        public void HandleProviderOutofServiceCM323()
        {
            SessionID = string.Empty;
            state = "idle";
            ccbarSystemStateChangeHandler.HandleProviderOutofService();
        }

        public void HandleProviderRestore()
        {
            if (myPreferredDeviceManager.ActiveProvider.GetProviderType() == ProviderType.GetProviderType("cm323sc"))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => this.HandleProviderRestoreCM323SC()), System.Windows.Threading.DispatcherPriority.Send);
            }
            else if (myPreferredDeviceManager.ActiveProvider.GetProviderType() == ProviderType.GetProviderType("cm323"))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => this.HandleProviderRestoreCM323()), System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                state = "idle";
                Application.Current.Dispatcher.BeginInvoke((Action)(() => ccbarSystemStateChangeHandler.HandleProviderRestore()), System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// A held conversation becomes idle; a conversation still in a call is left alone so the
        /// call can end normally; anything else also becomes idle.
        /// </summary>
        public void HandleProviderRestoreCM323SC()
        {
            // if the conversation is in a held state still after the event
            // of a Provider restore, then make it idle.
            if (state == "held")
            {
                state = "idle";
                //handle the ccbar updates as well
                ccbarSystemStateChangeHandler.HandleProviderRestore();
            }
            // we want to ensure in the case that a call is ending and a provider restore come through
            // to let the call come end and move the conversation into an idle state.
            // Otherwise, move it to idle
            else if (!AddinConversationState.isInACall(state))
            {
                state = "idle";
                //handle the ccbar updates as well
                ccbarSystemStateChangeHandler.HandleProviderRestore();
            }
        }

        public void HandleProviderRestoreCM323()
        {
            // Restore the conversation to idle
            state = "idle";
            //handle the ccbar updates as well
            ccbarSystemStateChangeHandler.HandleProviderRestore();
        }

        /// <summary>
        /// Dispatched at Normal priority, unlike the outage and restore updates that use Send.
        /// </summary>
        public void HandleSwitchingMode()
        {
            state = "idle";
            Application.Current.Dispatcher.BeginInvoke((Action)(() => ccbarSystemStateChangeHandler.HandleSwitchingMode()), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public bool KeepConversationWindowOpen()
        {
            return ccbarSystemStateChangeHandler.CCBar.KeepConversationWindowOpen();
        }

        public void Remove()
        {
            myAddinConversationManager.RemoveConversation(this);
        }

        public bool HasConnectionURI(string key)
        {
            Logger.Debug(LOGTAG + "HasConnectionURI() with provider type of " + myPreferredDeviceManager.GetPreferredProvider().GetProviderType().ToString());
            // REST providers report supported functions per session, so the key is looked up under
            // this SessionID; other providers have one function list for the device.
            if ((myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("rest"))) ||
                (myPreferredDeviceManager.GetPreferredProvider().GetProviderType().Equals(ProviderType.GetProviderType("iporest"))))
            {
                IDictionary<string, IList<string>> sessionIDFunctionsMapping = myPreferredDeviceManager.GetPreferredProvider().ExtractSupportedFunctionsFromResponse();

                // look up the supported functions by looking at the sessionID in the list provided by the REST service
                IList<string> supportedFunctions;
                // TryGetValue leaves the list null for an unknown session ID, which is then
                // treated as unsupported.
                sessionIDFunctionsMapping.TryGetValue(SessionID, out supportedFunctions);
                if (supportedFunctions != null && supportedFunctions.Count > 0)
                {
                    if (supportedFunctions.Contains(key))
                    {
                        return true;
                    }
                }

            }
            else
            {
                if (myPreferredDeviceManager.GetSupportedFunctions().Contains(key))
                {
                    return true;
                }
            }
            return false;
        }

        private string getParticipantPhoneType()
        {
            // Returns "Unknown" for no participants or a null first entry; the type comes from the
            // first participant only.
            if ((participants != null) && (participants.Count > 0) && (participants.Values.First() != null))
            {
                return participants.Values.First().GetDeviceTypeByHierarchy();
            }

            Logger.UpdateLogFile("AddinConversation: getParticipantPhoneType - no contact returning unknown");
            return "Unknown";
        }

        /// <summary>
        /// The work number is the default; the first participant's home, mobile or other number is
        /// used only when destinationType is exactly "Home", "Mobile" or "Other". Returns null for
        /// no participants.
        /// </summary>
        private Tel getCalledPartyNumber()
        {
            if ((participants != null) && (participants.Count > 0))
            {
                Tel destination = participants.Values.First().WorkTelUri;

                if (destinationType == "Home")
                {
                    destination = participants.Values.First().HomeTelUri;
                }
                else if (destinationType == "Mobile")
                {
                    destination = participants.Values.First().MobileTelUri;
                }
                else if (destinationType == "Other")
                {
                    destination = participants.Values.First().OtherTelUri;
                }

                return destination;
            }
            else
            {
                return null;
            }
        }

        public void HandleCallEvent(CallEventArgs e)
        {
            try
            {
                Logger.UpdateLogFile("AddinConversation.HandleCallEvent start for sessionID: " + e.SessionID + " event: " + e.State);

                // SessionID is overwritten before dispatch, and its setter also clears
                // DisconnectedSessionID, so handlers see the event's session and no stale
                // disconnected ID.
                SessionID = e.SessionID;
                IsRemoteSession = e.IsRemoteSessionEstablished;

                processStateChange(e);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "AddinConversation.HandleCallEvent Exception: ", ex);
            }
        }
        
        protected void processStateChange(CallEventArgs e)
        {
            // Handlers and the final state assignment run as one unit under stateLock, so two call
            // events for the same conversation cannot interleave their previous-state checks.
            lock (stateLock)
            {
                switch (e.State)
                {
                    case "alerting":
                        handleAlertingState(e);
                        break;
                    case "makingcall":
                        handleMakingCallState(e);
                        break;
                    case "answering":
                        handleAnsweringState(e);
                        break;
                    case "connecting":
                        handleConnectingState(e);
                        break;
                    case "busy":
                        handleBusyState();
                        break;
                    case "connected":
                        // Set by HandleEndCallRequestedWhileHeld when no client window exists;
                        // returning here also skips the state assignment and the settings panel
                        // update, so State stays as it was. Only handleDisconnectedState clears
                        // the flag.
                        if (ignoreStateChangedToConnected)
                        {
                            return;
                        }
                        else
                        {
                            handleConnectedState(e);
                        }
                        break;
                    case "held":
                        handleHeldState(e);
                        break;
                    case "disconnecting":
                        handleDisconnectingState(e);
                        break;
                    case "unanswered":
                        handleUnansweredState(e);
                        break;
                    case "ignored":
                        handleIngoredState(e);
                        break;
                    case "disconnected":
                        handleDisconnectedState(e);
                        break;
                    case "redirected":
                        handleRedirectedState();
                        break;
                    case "failed":
                        handleFailedState(e);
                        break;
                }

                // The state is recorded only after the handler has run, so every handler above
                // sees the previous state in State and the new one in e.State; reversing this
                // order would break the state switches inside the handlers.
                switch (State)
                {
                    // a disconnected conversation ignores a connected event that arrives without a session ID
                    case "disconnected":
                        // The trailing "!= makingcall" test is always true whenever the "==
                        // connected" test is, so it never changes the result.
                        if (!(String.IsNullOrEmpty(SessionID) && e.State == "connected" && e.State != "makingcall"))
                        {
                            State = e.State;
                        }
                        break;

                    // while answering, a late alerting event does not change the state
                    case "answering":
                        if (e.State != "alerting")
                        {
                            State = e.State;
                        }
                        break;

                    default:
                        State = e.State;
                        break;
                }

                if (State == "disconnected")
                {
                    myAddinConversationManager.UpdateSettingsPanel();
                }
            }
        }

        public void HandleWindowCloseEvent()
        {
            ccbarSystemStateChangeHandler.HandleWindowCloseEvent();

            //if MOC/Lync is still open on this contact or it is an active conversation dont destroy the conversation
            if ((IsClientConversationWindowStillExist()) || AddinConversationState.isInACall(state))
            {
                Logger.UpdateLogFile("AddinConversation: HandleWindowCloseEvent conversation is still up after the event is handled. Reason is MOC/Lync window exists? " + IsClientConversationWindowStillExist() + " or this is an activeConversation");
            }
            else
            {
                Remove();
                if (participants != null)
                {
                    participants.Clear();
                    participants = null;
                }

                ResetReaddedParticipantList();
            }
        }

        /// <summary>
        /// Makes a later connected event ignored only when no client window is left to show the
        /// call.
        /// </summary>
        public void HandleEndCallRequestedWhileHeld()
        {
            if (!IsClientConversationWindowStillExist())
            {
                ignoreStateChangedToConnected = true;
            }
        }

        // Find out if a conversation window exists by checking for a valid window handle
        public bool IsClientConversationWindowStillExist()
        {
            try
            {
                int hWnd = this.ClientConversationWindowHWND;
                // Any handle of zero or below, or an exception from the handle getter, counts as
                // no window.
                return (hWnd <= 0) ? false : true;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception)
            {
                Logger.Debug("AddinConversation: Conversation Window does not exist for this coversation.");
            }

            return false;
        }

        /// <summary>
        /// Returns true when the client window is minimized or maximized, false when it is restored
        /// or missing.
        /// </summary>
        public bool IsClientConversationWindowInMinMaxState()
        {
            bool isMinimized = false;
            if (IsClientConversationWindowStillExist())
            {
                // the HandleRef passes the int conversation window handle and saves it for return in the function asking to ensure the
                // correct handle is made
                HandleRef conversationHandle = new HandleRef(this, (IntPtr)ClientConversationWindowHWND);
                isMinimized = IsIconic(conversationHandle);

                if (!isMinimized)
                {
                    isMinimized = IsZoomed(conversationHandle);
                }
            }
            return isMinimized;
        }

        public void UpdateCCBarOnWindowAdded()
        {
            UpdateCCBarOnWindowAdded(false);
        }

        public void UpdateCCBarOnWindowAdded(bool maintainConversationTime)
        {
            Logger.Debug("AddinConversation: UpdateCCBarOnWindowAdded() in " + State + " State.");
            ccbarSystemStateChangeHandler.CCBar.UpdateNativeWindowHandle();

            // Each state refreshes the bar to match; a connected conversation also performs any
            // pending forced hold.
            if (State == "connected")
            {
                ccbarSystemStateChangeHandler.UpdateCCBarOnConnected(maintainConversationTime);
                ForceToHold();
            }           
            else if (State == "makingcall")
            {
                ccbarSystemStateChangeHandler.UpdateCCBarToMakingCall();
            }
           else if (State == "alerting")
            {
                ccbarSystemStateChangeHandler.UpdateCCBarOnIMReceivedDuringAlerting();
            }
            else if (State == "connecting")
            {
                ccbarSystemStateChangeHandler.UpdateCCBarOnConnecting();
            }
            else if (State == "held")
            {
                ccbarSystemStateChangeHandler.UpdateCCBarOnHeld(maintainConversationTime);
            }
            else if (State == "idle")
            {
                //re-initialize the Call Control Pane if it was uninitialized due to provider changes
                CallControlBar.CheckAndInitializeCallControlPane();
            }
            else if (State == "disconnected")
            {
                //only reinitialize the Call Control Pane if CCBar is reset to its inactive state
                //and is then used to make a new call.  CM for SC scenario may hit this state...
                if (!CallControlBar.IsCallControlBarClosed)
                {
                    //re-initialize the Call Control Pane if it was uninitialized due to provider changes
                    CallControlBar.CheckAndInitializeCallControlPane();
                }

                handleDisconnectedState(new CallEventArgs(null, null, null, null, SessionID, "disconnected"));
            }
            else
            {
                // Unlisted states, such as alerting variants or failed, are treated like idle.
                Logger.Debug("AddinConversation: Missing ConversationState. Treating as Idle. " + State);
                CallControlBar.CheckAndInitializeCallControlPane();
            }
        }

        // Add and Remove Contact to Conversation
        public void RemoveParticipant(AddinURI uri)
        {
            if (!AddinURI.IsNullOrEmpty(uri))
            {
                // Participant changes lock the collection's SyncRoot; participants becomes null
                // after HandleWindowCloseEvent removes the conversation, so these calls then
                // throw.
                lock (((System.Collections.ICollection)participants).SyncRoot)
                {
                    if (participants.ContainsKey(uri))
                    {
                        participants.Remove(uri);
                    }
                }
            }
        }

        public void RemoveParticipant(IContact participant)
        {
            if (participant != null)
            {
                RemoveParticipant(participant.SipUri);
            }
        }

        public void AddParticipant(IContact participant)
        {
            if (participant != null)
            {
                lock (((System.Collections.ICollection)participants).SyncRoot)
                {
                    // The SIP URI is the key: a duplicate URI or the user's own contact is never
                    // added.
                    if (!participants.ContainsKey(participant.SipUri) && !participant.IsSelf)
                    {
                        participants.Add(participant.SipUri, participant);
                    }
                }
            }
        }

        // this add a contact or updates an existing contact for making a call from this conversation window when no contact currently exists.
        // this is a special case for the first step in making a contact.  In this situation, the person may hit make a call or change the destination,
        // either way, calling a destination contact is different than what it would be if the call were made as the result of another mechanism.
        public void UpdateContactForCallButton(IContact contact)
        {
            //if there is already a call in progress then do not allow the contact to be changed
            if (AddinConversationState.isInAnActiveCall(this.State))
            {
                return;
            }
            else
            {
                if (Participants.Count == 0)
                {
                    AddParticipant(contact);
                }
                else
                {
                    if (!Participants.Values.First().Equals(contact))
                    {
                        lock (((System.Collections.ICollection)participants).SyncRoot)
                        {
                            if (participants != null)
                            {
                                participants.Clear();
                            }
                        }

                        AddParticipant(contact);
                    }
                }
            }
        }

        // When an Initial transfer takes place that involves passing the call through another device and back, such as with ECC for example
        // where HOST->R2->EC500IID and then EC500 IID->R2->HOST in a transfer operation, events will be received in the following order as
        // a result.
        // 1. the first event represents the conclusion of HOST->R2->EC500IID and will update the existing conversation info as normal
        // 2. the second event represents EC500IID->R2->HOST, but we must determine that the EC500IID is the one that is already assigned to
        // the conversation and NOT the one being called by the new conversation because the new conversation is called direct and not via the R2.
        // This method returns the existing conversation when it determines that the parties listed in the calling and called party fields are
        // already participants of the coversation and thus the conversation to be returned is the old conversation.
        protected IConversation UpdateConversationParticipants(CallEventArgs e)
        {
            Logger.Debug(LOGTAG + "UpdateConversationParticipants State=" + State + " " + e.ToString());
            bool isVideoAvailable = false;

            // A conference session, or an event where calling equals called, leaves the
            // participants unchanged.
            if (myAddinConversationManager.IsConferenceConversation(e.SessionID) || e.Calling == e.Called)
            {
                // Do not update the participant in this instance, because this is a conference scenario. 
                // The user has currently merged all the participants together so no one is calling anyone yet.
                // But this conversation has participants!
                return this;
            }
            else
            {
                // If the calling is us, then the primary contact will appear in the called party field.
                if (Tel.MyNumber.Equals(e.Calling))
                {
                    // An unknown called number is skipped, since looking it up would not identify
                    // the dialed party.
                    if (!Tel.UNKNOWNNUMBERTEL.Equals(e.Called))
                    {
                        IContact dialedParty = myAddinContactManager.GetContact(e.Called);
                        if (!dialedParty.IsSelf && !Participants.ContainsKey(dialedParty.SipUri))
                        {
                            // A TEL contact that matches any number of an existing participant is
                            // the same person on another device, so it is neither added nor
                            // treated as a transfer.
                            if (!dialedParty.SipUri.IsTel ||
                                (dialedParty.SipUri.IsTel && !IsParticipantsNumber((Tel)dialedParty.SipUri)))
                            {
                                // During makingcall or connecting the dialed party is still being
                                // set, so the participant is updated in place; in any later state
                                // a new called party means the call was transferred or redirected.
                                switch (State)
                                {
                                    case "makingcall":
                                    case "connecting":

                                        // check that we are not talking to someone at a different phone number
                                        if (!myAddinConversationManager.IsInAnotherCallWithThisContact(this, dialedParty))
                                        {
                                            UpdateDialedParty(dialedParty, e.Called);
                                        }
                                        // Returns this even when the contact is already in another
                                        // call, so the caller never disconnects this conversation
                                        // in that case.
                                        return this;
                                    default:
                                        // need to update the participant with this UpdateConversationParticipants in the event of
                                        // a redirect of an inbound call.
                                        Logger.Debug(LOGTAG + "UpdateConversationParticipants. It is a transfer.");
                                        // The video state is taken only when a video model exists;
                                        // otherwise the transfer is reported with video not
                                        // available.
                                        if (VideoControlViewModel != null)
                                        {
                                            isVideoAvailable = VideoControlModelState.IsVideoAvailableStopped(VideoControlViewModel.State);
                                        }
                                        return myAddinConversationManager.TransferSessionIDToNewConversation(this, e.Called, e.State, isVideoAvailable, e);
                                }
                            }
                        }
                    }
                }

                // Inbound case: a calling party that is neither a participant nor one of their
                // numbers means the call was transferred to this user, so the session moves to a
                // new conversation.
                if (Tel.MyNumber.Equals(e.Called) && !Tel.UNKNOWNNUMBERTEL.Equals(e.Calling))
                {
                    if (!Participants.ContainsKey(myAddinContactManager.GetContact(e.Calling).SipUri) && !IsParticipantsNumber(e.Calling))
                    {
                        // update the currentSessionId with the transfer event that says the same sessionID exists on the new connection
                        if (VideoControlViewModel != null)
                        {
                            isVideoAvailable = VideoControlModelState.IsVideoAvailableStopped(VideoControlViewModel.State);
                        }
                        return myAddinConversationManager.TransferSessionIDToNewConversation(this, e.Calling, e.State, isVideoAvailable, e);
                    }
                }
            }

            return this;
        }

        // returns true is any of the participants particular TEL number is the same as the one provided
        private bool IsParticipantsNumber(Tel phoneNumber)
        {
            if (!AddinURI.IsNullOrEmpty(phoneNumber))
            {
                foreach (IContact participant in Participants.Values)
                {
                    if (!"Unknown".Equals(participant.GetDeviceTypeByNumber(phoneNumber)))
                    {
                        Logger.Debug("AddinConversation: IsParticipantsNumber contact friendlyname " + participant.Name + " has the phone number " + phoneNumber.Debug);
                        // they are indeed a participant
                        return true;
                    }
                }
            }

            // else, if unknown, then the person was not in the list of participants so no match found, return false
            return false;
        }

        // this is solely used to determine if an IM session already exists that aligns to the SIP contact that the phone call is associated with
        // if there is an existing IM session open, then the phone call should be associated with that conversation instead of a new conversation
        private bool FindExistingIMConversationWithThisCall(CallEventArgs e)
        {
            bool foundAnExistingConversation = false;
            if (Tel.MyNumber.Equals(e.Calling))
            {
                // Calling party is me, so the other party is the called party
                IContact updatedContact = myAddinContactManager.GetContact(e.Called);
                Logger.Debug("AddinConversation: FindExistingIMConversationWithThisCall updatedContact Name " + updatedContact.Name + " sipuri " + updatedContact.SipUri.Debug);
                if (!Participants.ContainsKey(updatedContact.SipUri) && updatedContact.SipUri.IsSip)
                {
                    switch (State)
                    {
                        case "makingcall":
                        case "connecting":
                            // check that we are not talking to someone at a different phone number
                            if (!myAddinConversationManager.IsInAnotherCallWithThisContact(this, updatedContact))
                            {
                                ContactDictionary onlyParticipant = new ContactDictionary();
                                AddinURI contactURI = updatedContact.SipUri;
                                onlyParticipant.Add(contactURI, updatedContact);
                                IConversation existingConversation = myAddinConversationManager.FindAnExistingNonActiveConversationWithContacts(onlyParticipant);
                                // Only a different conversation with a live client window
                                // qualifies, and not when the contact URI already equals this
                                // conversation's called number.
                                if (existingConversation != null && existingConversation != this && existingConversation.IsClientConversationWindowStillExist()
                                    && !Called.Equals(contactURI))
                                {
                                    // The session moves to the existing window's conversation;
                                    // this one gives up its ID (set to null, not empty), is marked
                                    // disconnected and closes its window before the event is
                                    // replayed on the other conversation.
                                    existingConversation.SessionID = this.SessionID;
                                    this.SessionID = null;
                                    // now the regular state of the session can be updated with the in-progress state!
                                    existingConversation.State = this.State;
                                    existingConversation.CalledPhoneType = updatedContact.GetDeviceTypeByNumber(e.Called);
                                    this.State = "disconnected";

                                    CloseClientConversationWindow();
                                    // Replaying the event runs HandleCallEvent on the existing
                                    // conversation, which again sets its SessionID from the event
                                    // and runs its state machine.
                                    existingConversation.HandleCallEvent(e);
                                    return true;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return foundAnExistingConversation;
        }

        public void HandleVideoStateChange(bool videoEnabled)
        {
            ccbarSystemStateChangeHandler.UpdateCCBarWithVideoStateEvent(videoEnabled);
        }

        public bool HasParticipantAlreadyBeenReadded(string tempContactPlaceholder)
        {
            lock(readdedParticipantsLock)
            {
                // ContainsKey alone decides the result; the count check adds nothing.
                if((readdedParticipants.Count > 0) && readdedParticipants.ContainsKey(tempContactPlaceholder))
                {
                    return true;
                }
            }
            return false;
        }

        // tempcontactplaceholder is primary key value is a dummy value to allow taking advantage of the Dictionary class for a list of unique contact IDs
        public void AddParticipantToReaddedList(string tempContactPlaceholder)
        {
            lock(readdedParticipantsLock)
            {
                // Values are always null; the dictionary is used only for unique keys, and Add
                // throws if the placeholder is already present, so callers check
                // HasParticipantAlreadyBeenReadded first.
                readdedParticipants.Add(tempContactPlaceholder, null);
            }
        }
        
        public void ResetReaddedParticipantList()
        {
            lock(readdedParticipantsLock)
            {
                readdedParticipants.Clear();
            }
        }
        
        public Dictionary<string, string> ReaddedParticipants
        {
            get
            {
                // The lock only guards reading the reference; callers using the returned
                // dictionary are outside the lock.
                lock(readdedParticipantsLock)
                {
                    return readdedParticipants;
                }
            }
            set
            {
                lock(readdedParticipantsLock)
                {
                    readdedParticipants = value;
                }
            }
        }
    }
}
