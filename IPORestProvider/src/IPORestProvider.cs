/*
 * Implements the iporest provider by driving a TalriLix adapter. Enable loads the account, server
 * and dial plan from the registry, mirrors them into AccountManager and logs in. Disable stops the
 * adapter and drops per-call state. The adapter reports back through the INotification members:
 * CallStateChanged maps each call event to a conversation state, stores the latest event and
 * buttons per call id under updateLock, and passes it on. Call-control methods each wrap one
 * adapter request in Send, which refuses while out of service and turns exceptions into logged
 * error popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DesktopIntegration.Adapter;
using Framework;
using OnexPServicesWrapper.LoginService;

namespace IPORestProvider
{
    /// <summary>
    /// The "iporest" provider: the user's IP Office extension, driven through the DesktopIntegration
    /// adapter (TalriLix), which logs in with the account kept under HKCU ...\IPORestProvider and
    /// reports the server's events back through INotification. Session ids are the IP Office call ids.
    /// </summary>
    public class IPORestProvider : IProvider, IManageable, INotification
    {
        private const string LOGTAG = "IPORestProvider: ";
        private const string ApplicationId = "GaldeviaIPOLyncAddinPHX";
        /// <summary>
        /// This guards latestCallEvents, supportedFunctionsFromResponse and madeCall, which both
        /// the adapter callbacks and the call-control methods read and change.
        /// </summary>
        private readonly object updateLock = new object();

        private TalriLix adapter;
        private ClientConfig config;
        /// <summary>
        /// The field is volatile so a write made on one thread is seen by reads on others. Send
        /// checks it before every request, and GoOutOfService and LoginAgain use it to act only
        /// once per change.
        /// </summary>
        private volatile bool inService = false;

        /// <summary>
        /// Enable and Login set these so a caller can see why Enable returned false. Each attempt
        /// in Enable clears the first two.
        /// </summary>
        public bool IsInvalidLoginCredentials { get; set; }
        public bool ServerUnreachable { get; set; }
        public bool IsRestartRequired { get; set; }

        private ICallEventHandler callEventHandler = null;
        private ICallForwardingManager callForwardingManager = null;
        private ILanguageManager myLanguageManager = null;
        private IConversationManager myConversationManager = null;
        private IConfigurationDataManager myConfigurationDataManager = null;
        private PreferredDeviceManager myPreferredDeviceManager = null;
        private IPopupManager myPopupManager = null;
        private IEC500Manager ec500Manager = null;

        /// <summary>
        /// This maps each call id to the button names FunctionsForState gives for its latest state.
        /// ExtractSupportedFunctionsFromResponse hands out this same dictionary, not a copy.
        /// </summary>
        private IDictionary<string, IList<string>> supportedFunctionsFromResponse = new Dictionary<string, IList<string>>();

        /// <summary>
        /// The last event raised for each call, whose parties the later events of the call reuse
        /// (held, retrieved and cleared events name no devices).
        /// </summary>
        private readonly Dictionary<string, CallEventArgs> latestCallEvents = new Dictionary<string, CallEventArgs>();

        /// <summary>
        /// The parties of the call MakeCall placed, until the server's first event names its call id.
        /// </summary>
        private CallEventArgs madeCall = null;

        /// <summary>
        /// JoinToConference sets both, and the next ConferenceChanged consumes them. Only one join
        /// can be pending at a time, because a second join overwrites the first.
        /// </summary>
        private string joiningSessionId = null;
        private string joiningConferenceId = null;

        public bool IsEC500FeatureEnabled
        {
            get;
            set;
        }

        public bool IsSparkExtendCallButtonEnabled
        {
            get { return false; }
        }

        public bool IsGetSettingsRequestVideoInProgress
        {
            get { return false; }
        }

        public IPORestProvider(ILanguageManager myLanguageManager, IConfigurationDataManager myConfigurationDataManager,
            IConversationManager myConversationManager, PreferredDeviceManager prefDevMgr, IPopupManager appPopupManager)
        {
            this.myLanguageManager = myLanguageManager;
            this.myConfigurationDataManager = myConfigurationDataManager;
            this.myConversationManager = myConversationManager;
            this.myPreferredDeviceManager = prefDevMgr;
            this.myPopupManager = appPopupManager;
        }

        public void Initialize()
        {
            // Nothing is prepared here, because all setup happens in Enable.
            return;
        }

        public bool ProviderInService
        {
            get { return inService; }
        }

        /// <summary>
        /// Reads the account and the server from the registry, hands them to the account manager (the
        /// phone settings page shows them from there) and logs in. A refused or missing account sets
        /// IsInvalidLoginCredentials, a server that cannot be reached ServerUnreachable; the preferred
        /// device manager then asks the user for the settings.
        /// </summary>
        public bool Enable()
        {
            RegistryHelper regHelper = myConfigurationDataManager.RegHelper;
            // Read again: SetAccountSettings and SetDialPlanSettings write the values behind the cache.
            regHelper.ReadIPOCurrentUserRegistryData();
            // Missing registry values become empty strings, so the check below catches them as
            // well as blanks.
            string userAccount = regHelper.IPORestUserAccount ?? string.Empty;
            string userPassword = regHelper.IPORestUserPassword ?? string.Empty;
            string serverIP = regHelper.IPORestServerIP ?? string.Empty;

            // These values are mirrored with false, unlike the true that PhoneSetting.SaveChanges
            // passes, so the settings page shows what the registry holds.
            AccountManager.Instance.SetUserAccount(userAccount, false);
            AccountManager.Instance.SetUserPassword(userPassword, false);
            AccountManager.Instance.SetServerList(serverIP, false);
            // The dial plan is applied before the credential check, so dialling rules follow the
            // registry even when no login is attempted.
            Tel.MyDiallingRules = GetDiallingRules();

            // Both flags are reset on each attempt, and only the check below or Login sets one
            // again.
            IsInvalidLoginCredentials = false;
            ServerUnreachable = false;
            // All three values are required, and a missing one is reported as invalid credentials
            // rather than an unreachable server.
            if (string.IsNullOrEmpty(userAccount) || string.IsNullOrEmpty(userPassword) || string.IsNullOrEmpty(serverIP))
            {
                Logger.UpdateLogFile(LOGTAG + "Cannot enable IPORest Provider: account or server not configured.");
                IsInvalidLoginCredentials = true;
                return false;
            }

            Logger.UpdateLogFile(LOGTAG + "Enable IPORestProvider: " + userAccount + "@" + serverIP + ":" + regHelper.IPORestServerPort);
            config = new ClientConfig(userAccount, userPassword, serverIP, regHelper.IPORestServerPort, ApplicationId,
                string.Empty, myConfigurationDataManager.AddinVersionNumber ?? string.Empty, serverIP);
            // Each Enable builds a fresh adapter over the new config. SetAccountSettings calls
            // Disable first, so the previous adapter is stopped before it is replaced.
            adapter = new TalriLix(this, false);
            return Login();
        }

        private bool Login()
        {
            // The code starts as UNKNOWN, so if the adapter throws without assigning it, the
            // switch below matches no case.
            userLoginResponseLoginFailureCode failureCode = userLoginResponseLoginFailureCode.UNKNOWN;
            userLoginResponseXmppConnectionFailureCode xmppFailureCode;
            try
            {
                inService = adapter.Login(config, out failureCode, out xmppFailureCode);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Login failed: " + e.Message, e);
                inService = false;
            }

            Logger.UpdateLogFile(LOGTAG + "Login: inService = " + inService + ", failure code = " + failureCode);
            // Only the listed failure codes set a flag. Any other code, including UNKNOWN, leaves
            // both flags as they were, and the method simply returns false.
            switch (failureCode)
            {
                case userLoginResponseLoginFailureCode.INVALID_CREDENTIALS:
                case userLoginResponseLoginFailureCode.UNAUTHORIZED:
                    IsInvalidLoginCredentials = true;
                    break;
                case userLoginResponseLoginFailureCode.SERVER_COMMUNICATION_FAILURE:
                case userLoginResponseLoginFailureCode.SERVICE_UNAVAILABLE:
                case userLoginResponseLoginFailureCode.SYSTEM_DOWN:
                    ServerUnreachable = true;
                    break;
            }
            return inService;
        }

        public bool Disable()
        {
            // The provider is marked out of service first, so Send refuses any request while the
            // adapter is being stopped.
            inService = false;
            if (adapter != null)
            {
                try
                {
                    // A failure while stopping is only logged, and the per-call state below is
                    // still cleared.
                    adapter.StopHeartbeatTimer();
                    adapter.Stop();
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug(LOGTAG + "Logout failed: " + e.Message, e);
                }
            }
            // Clearing under the lock keeps it from interleaving with a callback that is updating
            // the same maps.
            lock (updateLock)
            {
                latestCallEvents.Clear();
                supportedFunctionsFromResponse.Clear();
                madeCall = null;
            }
            Logger.UpdateLogFile("IPORestProvider Disabled.");
            return true;
        }

        #region INotification

        public ClientConfig Config
        {
            get { return config; }
        }

        public string SessionId { get; set; }

        public void AdapterErrorOccured(AdapterError error)
        {
            Logger.UpdateLogFile(LOGTAG + "Adapter error: " + error.Message);
        }

        /// <summary>
        /// Raises the call's state as the other providers report it; the buttons of the session follow
        /// from that state.
        /// </summary>
        public void CallStateChanged(string callId, CallEventType eventType, LocalConnectionState? localState, string callingDevice, string calledDevice, EventCause? cause)
        {
            Logger.Debug(LOGTAG + "CallStateChanged " + callId + " " + eventType + " local " + localState + " " + callingDevice + " -> " + calledDevice + " cause " + cause);
            // A null state means the event changes nothing the add-in tracks. Such events are
            // dropped, as are events without a call id and any event arriving before a handler is
            // set.
            string state = MapToConversationState(eventType, localState);
            if (string.IsNullOrEmpty(callId) || state == null || callEventHandler == null)
            {
                return;
            }
            ConversationStateReasonText reason = ConversationStateReasonText.GetReasonText(string.Empty);
            // As for rest: a busy far end leaves the call making, with the busy reason.
            if (state == "failed" && cause == EventCause.busy)
            {
                state = "makingcall";
                reason = ConversationStateReasonText.GetReasonText("busy");
            }

            CallEventArgs e;
            lock (updateLock)
            {
                CallEventArgs known;
                // The parties are chosen in order: from the call's earlier event, then from the
                // pending MakeCall when the calling device is the user's extension, and otherwise
                // from the devices named in this event.
                if (latestCallEvents.TryGetValue(callId, out known))
                {
                    e = new CallEventArgs(known.Calling, known.CallingName, known.Called, known.CalledName, callId, state, reason);
                }
                else if (madeCall != null && IsMyDevice(callingDevice))
                {
                    e = new CallEventArgs(madeCall.Calling, string.Empty, madeCall.Called, string.Empty, callId, state, reason);
                    // The conversation that is making this call takes the session id the server gave it.
                    IConversation active = myConversationManager.ActiveConversation;
                    // Only an active conversation that is still making a call to the same called
                    // party takes the server's id.
                    if (active != null && active.State == "makingcall" && active.Called == madeCall.Called)
                    {
                        active.SessionID = callId;
                    }
                    madeCall = null;
                }
                else
                {
                    e = new CallEventArgs(DeviceTel(callingDevice), string.Empty, DeviceTel(calledDevice), string.Empty, callId, state, reason);
                }

                // A cleared call drops its remembered parties and its buttons. Any other state
                // stores this event and replaces the buttons: for example, a Held event with no
                // local state gives held, with retrieve and disconnect.
                if (state == "disconnected")
                {
                    latestCallEvents.Remove(callId);
                    supportedFunctionsFromResponse.Remove(callId);
                }
                else
                {
                    latestCallEvents[callId] = e;
                    // This enters updateLock again, which the same thread is allowed to do.
                    UpdateSupportedFunctionsFromResponse(callId, FunctionsForState(state));
                }
            }
            // The handler is called after the lock is released, so its work does not hold
            // updateLock.
            callEventHandler.HandleCallEvent(e);
        }

        public void ConferenceChanged(Conferencce conference)
        {
            // Any conference change completes the pending join. The stored session is reported as
            // joined to joiningConferenceId, and joiningSessionId is cleared so the join is
            // reported only once.
            string sessionId = joiningSessionId;
            Logger.Debug(LOGTAG + "ConferenceChanged, joining session " + sessionId);
            if (sessionId != null && callEventHandler != null)
            {
                joiningSessionId = null;
                callEventHandler.HandleCallEvent(new ConferenceEventArgs(joiningConferenceId, sessionId, "conferenceJoined"));
            }
        }

        public void MicrophoneMuteChanged(bool microphoneMuteOn)
        {
            Logger.Debug(LOGTAG + "MicrophoneMuteChanged " + microphoneMuteOn);
        }

        public void RecordingChanged(string callId, bool recording)
        {
            Logger.Debug(LOGTAG + "RecordingChanged " + callId + " " + recording);
        }

        public void ForwardingChanged(ForwardingType forwardingType, bool forwardStatus, string forwardTo)
        {
            Logger.Debug(LOGTAG + "ForwardingChanged " + forwardingType + " " + forwardStatus + " " + forwardTo);
            // Only immediate forwarding is tracked, the only type that GetForwardsHref,
            // SetCallForwarding and CancelCallForwarding use.
            if (forwardingType == ForwardingType.forwardImmediate && callForwardingManager != null)
            {
                callForwardingManager.CallForwardingEnabled = forwardStatus;
                // Raise Event to get all most current call forwarding status
                callForwardingManager.HandleCallForwardingEvent(new CallForwardingEventArgs(Constants.DEVICE_TYPE_PHONE, false));
            }
        }

        public void DoNotDisturbChanged(bool doNotDisturbOn)
        {
            Logger.Debug(LOGTAG + "DoNotDisturbChanged " + doNotDisturbOn);
        }

        public void ServerLinkDown()
        {
            Logger.UpdateLogFile(LOGTAG + "Server link down.");
            // A lost link and a server logout show the same connection-down text, while
            // OutOfService shows the device text.
            GoOutOfService("String_ServerConnectionDown");
        }

        public void ServerLinkUp()
        {
            Logger.UpdateLogFile(LOGTAG + "Server link up; logging in again.");
            LoginAgain();
        }

        public void OutOfService()
        {
            Logger.UpdateLogFile(LOGTAG + "IP Office out of service.");
            GoOutOfService("String_DeviceOutOfService");
        }

        public void BackInService()
        {
            Logger.UpdateLogFile(LOGTAG + "IP Office back in service; logging in again.");
            LoginAgain();
        }

        public void LoggedOut()
        {
            Logger.UpdateLogFile(LOGTAG + "The server ended the session.");
            GoOutOfService("String_ServerConnectionDown");
        }

        public void VoiceMailSnapshotReceived(AVMMessage[] messages)
        {
            Logger.Debug(LOGTAG + "VoiceMailSnapshotReceived " + messages.Length);
        }

        public void VoiceMailMessageChanged(AVMMessage message)
        {
            Logger.Debug(LOGTAG + "VoiceMailMessageChanged");
        }

        public void CallLogChanged(callLogEntry entry)
        {
            Logger.Debug(LOGTAG + "CallLogChanged");
        }

        public void PresenceChanged(DesktopIntegration.Adapter.PresenceState[] states)
        {
            Logger.Debug(LOGTAG + "PresenceChanged " + states.Length);
        }

        public void TelephonyPresenceChanged(TelephonyPresence presence)
        {
            Logger.Debug(LOGTAG + "TelephonyPresenceChanged");
        }

        public void DirectoryChanged()
        {
            Logger.Debug(LOGTAG + "DirectoryChanged");
        }

        public void InstantMessageReceived(IM im)
        {
            Logger.Debug(LOGTAG + "InstantMessageReceived");
        }

        public void PhotoChanged(string jid)
        {
            Logger.Debug(LOGTAG + "PhotoChanged " + jid);
        }

        private void GoOutOfService(string reasonKey)
        {
            // Only the first of a run of down notifications acts: once out of service, later ones
            // raise no second popup or conversation cleanup.
            if (inService)
            {
                inService = false;
                myConversationManager.HandleServiceProviderOutofService();
                ShowErrorMsg(reasonKey);
            }
        }

        private void LoginAgain()
        {
            // The provider logs in again only when Enable created an adapter and the provider is
            // currently out of service. The conversation manager is told of the restore only when
            // that login succeeds.
            if (adapter != null && !inService && Login())
            {
                myConversationManager.HandleServiceProviderRestore();
            }
        }

        #endregion

        public ProviderType GetProviderType()
        {
            // This returns the shared instance for the iporest name, so it equals other lookups of
            // that name by reference.
            return ProviderType.GetProviderType(Constants.PROVIDER_TYPE_IPOREST);
        }

        public void SetCallEventHandler(ICallEventHandler handler)
        {
            this.callEventHandler = handler;
        }

        public void SetCallForwardingEventHandler(ICallForwardingManager handler)
        {
            this.callForwardingManager = handler;
        }

        public void SetAudioEventHandler(Framework.IAudioManager handler)
        {
            /* do nothing */
        }

        public void SetVideoEventHandler(Framework.IVideoManager handler)
        {
            /* do nothing */
        }

        public void SetEC500EventHandler(IEC500Manager handler)
        {
            this.ec500Manager = handler;
        }

        public void SetSettingsEventHandler(SettingsManager handler)
        {
        }

        public IList<string> GetSupportedFunctions()
        {
            // It returns null because this provider reports buttons per call through
            // ExtractSupportedFunctionsFromResponse.
            return null;
        }

        public IDictionary<string, IList<string>> ExtractSupportedFunctionsFromResponse()
        {
            return this.supportedFunctionsFromResponse;
        }

        /// <summary>
        /// Replaces the list for a session under the lock the event thread takes.
        /// </summary>
        public void UpdateSupportedFunctionsFromResponse(string sessionID, IList<string> mySupportFunctionsList)
        {
            lock (updateLock)
            {
                // The session's previous list is replaced, not merged.
                this.supportedFunctionsFromResponse[sessionID] = mySupportFunctionsList;
            }
        }

        /// <summary>
        /// The add-in's state for a call event: the user's own connection state, except that a call
        /// the user places reads connecting until the far end alerts (then makingcall, as for rest).
        /// Null for events that change no state the add-in knows (a parked call).
        /// </summary>
        private static string MapToConversationState(CallEventType eventType, LocalConnectionState? localState)
        {
            // The event type is checked first. Held, Established and Retrieved fall through to the
            // local state whenever one is given. For example, Established with local state hold
            // gives held, and Delivered with local state connected gives makingcall.
            switch (eventType)
            {
                case CallEventType.Cleared:
                    return "disconnected";
                case CallEventType.Failed:
                    return "failed";
                case CallEventType.Initiated:
                case CallEventType.Originated:
                    return "connecting";
                case CallEventType.Delivered:
                    return localState == LocalConnectionState.alerting ? "alerting" : "makingcall";
                case CallEventType.Held:
                    if (localState == null) { return "held"; }
                    break;
                case CallEventType.Established:
                case CallEventType.Retrieved:
                    if (localState == null) { return "connected"; }
                    break;
            }
            // This is also reached for event types not listed above. A null local state, or one
            // not listed here, yields null.
            switch (localState)
            {
                case LocalConnectionState.initiated:
                    return "connecting";
                case LocalConnectionState.alerting:
                    return "alerting";
                case LocalConnectionState.connected:
                    return "connected";
                case LocalConnectionState.hold:
                    return "held";
                case LocalConnectionState.fail:
                    return "failed";
                case LocalConnectionState.@null:
                    return "disconnected";
            }
            return null;
        }

        /// <summary>
        /// The buttons of a session in a state, by the names the call control bar asks for.
        /// </summary>
        private static IList<string> FunctionsForState(string state)
        {
            // Any other state, including failed, gets an empty list, which means no buttons.
            switch (state)
            {
                case "alerting":
                    return new List<string> { "answer", "redirect", "disconnect" };
                case "connected":
                    return new List<string> { "hold", "disconnect", "generate_dtmf" };
                case "held":
                    return new List<string> { "retrieve", "disconnect" };
                case "connecting":
                case "makingcall":
                    return new List<string> { "disconnect" };
            }
            return new List<string>();
        }

        private bool IsMyDevice(string device)
        {
            // This compares against the extension in the current ClientConfig. Before Enable
            // builds one, no device counts as the user's.
            return !string.IsNullOrEmpty(device) && config != null && device == config.extn;
        }

        private Tel DeviceTel(string device)
        {
            if (IsMyDevice(device))
            {
                return Tel.MyNumber;
            }
            // A named device becomes a tel URI, so device 201 gives tel:201. An empty one maps to
            // the unknown-number value.
            return string.IsNullOrEmpty(device) ? Tel.UNKNOWNNUMBERTEL : new TelURI("tel:" + device);
        }

        private string LatestState(string sessionid)
        {
            lock (updateLock)
            {
                CallEventArgs e;
                // This returns null for a call with no remembered event, which TransferCall and
                // JoinToConference then treat as not held.
                return latestCallEvents.TryGetValue(sessionid, out e) ? e.State : null;
            }
        }

        private static ConnectionID Connection(string sessionid)
        {
            // The call id becomes the only item of the adapter's connection identifier.
            return new ConnectionID() { Items = new object[] { sessionid } };
        }

        private string ActiveSessionId()
        {
            IConversation active = myConversationManager.ActiveConversation;
            // This is empty when no conversation is active or it has no id yet, and the mute
            // requests then carry an empty session.
            return active != null && active.SessionID != null ? active.SessionID : string.Empty;
        }

        /// <summary>
        /// Sends one request through the adapter; a failure is logged and shown with the given text.
        /// Returns whether the request went out.
        /// </summary>
        private bool Send(string what, string sessionid, Action request, string failureTextKey)
        {
            if (!inService)
            {
                // This should not happen because ESP should have disabled all functions
                Logger.Debug(LOGTAG + "Error: " + what + " was invoked while not in service - this should have been prevented and handled by the calling method");
                return false;
            }
            try
            {
                // The lambda's body, including any Connection it builds, runs only here and on the
                // calling thread.
                Logger.UpdateLogFile(LOGTAG + what + " request: " + sessionid);
                request();
                return true;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                // All other exceptions stop here, so callers learn of a failure only from the
                // false return.
                Logger.Debug(LOGTAG + what + " failed " + e.Message, e);
                ShowErrorMsg(failureTextKey);
                return false;
            }
        }

        private void ShowErrorMsg(string textKey)
        {
            Logger.UpdateLogFile(LOGTAG + "ShowErrorMsg " + textKey);
            if (myPopupManager != null)
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText(textKey));
            }
        }

        private void HandleCleanUpCallEvent(Tel calling, Tel called, string sessionid, string state, ConversationStateReasonText reason)
        {
            // Null parties and a null reason get placeholders, so EndCall and TransferCall can
            // raise a cleanup event without knowing the call's details.
            if (calling == null) { calling = Tel.UNKNOWNNUMBERTEL; }
            if (called == null) { called = Tel.UNKNOWNNUMBERTEL; }
            if (reason == null) { reason = ConversationStateReasonText.GetReasonText(string.Empty); }
            // The calling name is the calling party's friendly name. The called name is built as a
            // tel URI from the called party's diallable number.
            this.callEventHandler.HandleCallEvent(new CallEventArgs(calling, calling.FriendlyName, called, "tel:" + called.DiallableNumber, sessionid, state, reason));
        }

        public void MakeCall(Tel calling, Tel called)
        {
            lock (updateLock)
            {
                // This is recorded before the request goes out, so a first event arriving during
                // the request already finds it. It is cleared again if the request fails.
                madeCall = new CallEventArgs(calling, string.Empty, called, string.Empty, string.Empty, "makingcall");
            }
            // The adapter dials called.IPODialableNumber, while called.Debug only goes to the log.
            if (!Send("MakeCall", called.Debug, () => adapter.MakeCall(called.IPODialableNumber, string.Empty, string.Empty), "String_MakingCallFailure"))
            {
                lock (updateLock)
                {
                    madeCall = null;
                }
                // A failure while in service is raised as a failed call with a make-call reason.
                // Out of service, nothing is raised because Send already refused.
                if (inService)
                {
                    HandleCleanUpCallEvent(calling, called, string.Empty, "failed", ConversationStateReasonText.GetReasonText("String_MakeCallFailed"));
                }
            }
        }

        public void AnswerCall(string sessionid)
        {
            Send("AnswerCall", sessionid, () => adapter.AnswerCall(Connection(sessionid)), "String_AnswerCallFailure");
        }

        public void EndCall(string sessionid)
        {
            // If the request fails while in service, a failed event with unknown parties is raised
            // for the session.
            if (!Send("EndCall", sessionid, () => adapter.ClearCall(Connection(sessionid)), "String_EndCallFailed") && inService)
            {
                HandleCleanUpCallEvent(null, null, sessionid, "failed", ConversationStateReasonText.GetReasonText("String_EndCallFailed"));
            }
        }

        public void IngoreCall(string sessionid, int denialCode)
        {
        }

        public void HoldCall(string sessionid)
        {
            Send("HoldCall", sessionid, () => adapter.HoldCall(Connection(sessionid)), "String_HoldCallFailure");
        }

        public void RetrieveCall(string sessionid)
        {
            Send("RetrieveCall", sessionid, () => adapter.RetrieveCall(Connection(sessionid)), "String_RetrieveCallFailure");
        }

        public void JoinCall(string sessionid)
        {
            // No Conference related implementation for REST / AMS mode
        }

        /// <summary>
        /// Transfers the held call of the two to the party of the other, as the IP Office joins them.
        /// </summary>
        public void TransferCall(string fromSessionid, string toSessionid)
        {
            // Whichever call the latest events show as held goes second to CompleteTransfer, and
            // if neither is known as held, toSessionid is used. For example, from=A (held) and
            // to=B gives CompleteTransfer(B, A).
            string held = LatestState(fromSessionid) == "held" ? fromSessionid : toSessionid;
            string active = held == fromSessionid ? toSessionid : fromSessionid;
            if (!Send("TransferCall", fromSessionid + " to " + toSessionid, () => adapter.CompleteTransfer(Connection(active), Connection(held)), "String_TransferCallFailed") && inService)
            {
                // On failure, the from session is reported connected again with unknown parties.
                HandleCleanUpCallEvent(null, null, fromSessionid, "connected", null);
            }
        }

        public void RedirectCall(string redirectUri, Tel redirectedTel)
        {
            // redirectUri serves as the id of the call to deflect.
            Send("RedirectCall", redirectUri + " to " + redirectedTel.Debug, () => adapter.DeflectCall(Connection(redirectUri), redirectedTel.IPODialableNumber, string.Empty), "String_RedirectCallFailure");
        }

        public void ExtendCall()
        {
            // No Conference related implementation for REST / AMS mode
        }

        /// <summary>
        /// The dial pad sends "#" escaped for a query string (Constants.Pound_Key); the IP Office
        /// takes the key itself.
        /// </summary>
        public void SendDialpadRequest(string sessionid, string dialpadKeys)
        {
            // For example, "%23" is unescaped to "#" before it is sent.
            Send("SendDialpadRequest", sessionid + " " + dialpadKeys, () => adapter.SendDTMFDigit(Connection(sessionid), Uri.UnescapeDataString(dialpadKeys)), "String_SendDTMFDigitsFailure");
        }

        public void GetCallSessionInformationList(string sessionid)
        {
        }

        /// <summary>
        /// The IP Office has no conference until two calls are joined, so the leader's call names the
        /// conference; JoinToConference then joins each call to it.
        /// </summary>
        public void CreateConference()
        {
            IConference conference = myConversationManager.ActiveConference;
            // This needs service and an active conference whose leader call already has an id.
            // Otherwise it shows an error popup and raises no event.
            if (!inService || conference == null || conference.LeaderConversation == null || string.IsNullOrEmpty(conference.LeaderConversation.SessionID))
            {
                Logger.Debug(LOGTAG + "Error: CreateConference without a leading call in service");
                ShowErrorMsg("String_CreateConferenceCallFailed");
                return;
            }
            string leader = conference.LeaderConversation.SessionID;
            // No server request is made: the leader's session id is reported as both the
            // conference id and the session id.
            callEventHandler.HandleCallEvent(new ConferenceEventArgs(leader, leader, "conferenceCreated"));
        }

        public void JoinToConference(string sessionid, string conferenceid)
        {
            // The leader's own call already names the conference, so it is reported joined at
            // once.
            if (sessionid == conferenceid)
            {
                callEventHandler.HandleCallEvent(new ConferenceEventArgs(conferenceid, sessionid, "conferenceJoined"));
                return;
            }
            // As in TransferCall, the held call is found from the latest events, and if sessionid
            // is not held, conferenceid is used. ConferenceCall receives the held call first, the
            // reverse of CompleteTransfer's order.
            string held = LatestState(sessionid) == "held" ? sessionid : conferenceid;
            string active = held == sessionid ? conferenceid : sessionid;
            // Both ids are stored before sending, so a ConferenceChanged that arrives during the
            // request finds them. Only the session id is cleared on failure, which is enough for
            // ConferenceChanged to report nothing.
            joiningConferenceId = conferenceid;
            joiningSessionId = sessionid;
            if (!Send("JoinToConference", sessionid + " to " + conferenceid, () => adapter.ConferenceCall(Connection(held), Connection(active)), "String_JoinConferenceFailed"))
            {
                joiningSessionId = null;
            }
        }

        public void RemoveFromConference(string session, string conference)
        {
        }

        public void EndConference(string conferenceId, string sessionId) { }

        public void HoldConference(string conferenceId) { }

        public void UnholdConference(string conferenceId) { }

        public void SetConferenceHeldStates(string confId, string state)
        {
        }

        /// <summary>
        /// The IP Office forwards the user's extension itself, so the forwards "href" is the
        /// forwarding type: forward all calls.
        /// </summary>
        public string GetForwardsHref(string line)
        {
            // Callers get an empty string while the provider is out of service, instead of the
            // type name.
            return inService ? ForwardingType.forwardImmediate.ToString() : string.Empty;
        }

        /// <summary>
        /// The keys RestAdapter gives: endpointuri and forwardhref while forwarding is on, empty when
        /// it is off, out of service or on failure.
        /// </summary>
        public StringStringDictionary GetCallForwardingStatus(string forwardsHref)
        {
            StringStringDictionary result = new StringStringDictionary();
            if (!inService)
            {
                return result;
            }
            try
            {
                // Only an immediate forward that is switched on fills the result. For example,
                // forwarding on to 300 gives endpointuri tel:300 and forwardhref forwardImmediate.
                foreach (ForwardListItem item in adapter.GetForwarding())
                {
                    if (item.forwardingType == ForwardingType.forwardImmediate && item.forwardStatus)
                    {
                        result.Add("endpointuri", "tel:" + item.forwardDN);
                        result.Add("forwardhref", item.forwardingType.ToString());
                        Logger.Debug(LOGTAG + "Call Forwarded to Line: " + item.forwardDN);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Get call forwarding status fail: " + e.Message, e);
            }
            return result;
        }

        public string SetCallForwarding(string forwardHref, Tel forwardedUri)
        {
            if (!Send("SetCallForwarding", forwardedUri.Debug, () => adapter.SetForwarding(forwardedUri.IPODialableNumber, true, ForwardingType.forwardImmediate, 0, null), "String_SetCallForwardingFailure"))
            {
                // A failed request returns an empty string while in service and null while out of
                // service. On success, the manager is marked enabled and the type name is returned
                // as the href, matching GetForwardsHref.
                return inService ? string.Empty : null;
            }
            callForwardingManager.CallForwardingEnabled = true;
            return ForwardingType.forwardImmediate.ToString();
        }

        public void CancelCallForwarding(string forwardHref)
        {
            // Forwarding is switched off with an empty destination. The manager's flag is cleared
            // only when the request went out.
            if (Send("CancelCallForwarding", forwardHref, () => adapter.SetForwarding(string.Empty, false, ForwardingType.forwardImmediate, 0, null), "String_CancelCallForwardingFailure"))
            {
                callForwardingManager.CallForwardingEnabled = false;
            }
        }

        public void StopCallForwardingWaitTimer(bool wait)
        {
        }

        public void SetSparkCallForwarding(Tel forwardedUri)
        {
        }

        public string GetSparkCallForwardingStatus()
        {
            return String.Empty;
        }

        public string GetEC500sHref(string line)
        {
            Logger.Debug(LOGTAG + "GetEC500sHref doesnt do anything as EC500 is not supported in IP Office mode. ");
            // This returns null, and GetEC500Status, SetEC500 and SparkEC500State likewise return
            // empty results.
            return null;
        }

        public StringStringDictionary GetEC500Status(string EC500sHref)
        {
            return new StringStringDictionary();
        }

        public string SetEC500(string ec500Href)
        {
            Logger.Debug(LOGTAG + "Error: SetEC500 - not implemented");
            return string.Empty;
        }

        public void CancelEC500(string EC500Href)
        {
            Logger.Debug(LOGTAG + "Error: CancelEC500 not implemented");
        }

        public void SetSparkEC500()
        {
        }

        public string SparkEC500State()
        {
            //not needed
            return string.Empty;
        }

        public bool SwitchLoginModeOnSpark(bool isDeviceOutofService, ProviderType providerType, Tel telecommuterNumber)
        {
            return false;
        }

        public bool IsDifferentExtension()
        {
            return false;
        }

        public void SetIsDifferentExtension(bool isDiffExt)
        {
        }

        public ProviderEnableError GetProviderEnableError()
        {
            // This always returns None; Enable's outcome is reported through
            // IsInvalidLoginCredentials and ServerUnreachable.
            return Framework.ProviderEnableError.None;
        }

        public bool GetAudioDevices()
        {
            return true;
        }

        public void SetAudioDevices(Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices, bool ringerEnabled, bool ringerSecondarySpecified)
        {
        }

        public void SetAudioDeviceVolume(string deviceType, string deviceName, int volume, string deviceGUID)
        {
        }

        public void GetAudioDeviceVolume(string deviceType, string deviceName)
        {
        }

        public void MuteUnmuteSpeaker(string deviceType, string deviceName, int volume, bool isMuteRequest)
        {
        }

        public void MuteMicrophone()
        {
            string sessionid = ActiveSessionId();
            // The id is captured once, so the lambda sends the same session that Send logs.
            Send("MuteMicrophone", sessionid, () => adapter.SetMicrophoneMuteOn(true, sessionid), "String_MuteMicrophoneFailure");
        }

        public void UnmuteMicrophone()
        {
            string sessionid = ActiveSessionId();
            Send("UnmuteMicrophone", sessionid, () => adapter.SetMicrophoneMuteOn(false, sessionid), "String_UnmuteMicrophoneFailure");
        }

        public void SendVideoWindowRequest(string localPanel, string RemotePanel)
        {
        }

        public void RequestSetCameraAcquireMode(bool acquireCamera)
        {
        }

        public void SendSessionMediaActionRequest(string action, string mediaType, string connectionId)
        {
        }

        public bool GetVideoCameraInfo()
        {
            return false;
        }

        public bool GetSettingsRequestVideo(IList<string> settings)
        {
            return false;
        }

        public bool SetSettingsRequestVideo(StringStringDictionary dictionary)
        {
            return false;
        }

        public void GetSelectSettingsRequest(string[] settings)
        {
        }

        public void GetSettingsRequest()
        {
        }

        public void GetSettingsRequestDebug()
        {
        }

        public bool SetSettingsRequestDebug(StringStringDictionary dictionary)
        {
            return true;
        }

        /// <summary>
        /// The user's IP Office dial plan, kept with the account under HKCU.
        /// </summary>
        public DiallingRules GetDiallingRules()
        {
            // This reads the cached registry values, so callers refresh the cache first, as Enable
            // and SetDialPlanSettings do.
            RegistryHelper regHelper = myConfigurationDataManager.RegHelper;
            DiallingRules rules = new DiallingRules(myConfigurationDataManager);
            rules.OutsideLinePrefix = regHelper.IPODialPlanOutsideLineAccessCode;
            rules.CountryCode = regHelper.IPODialPlanCountryCode;
            rules.AreaCode = regHelper.IPODialPlanAreaCode;
            rules.ExchangeCode = regHelper.IPODialPlanPBXPrefix;
            rules.LongDistancePrefix = regHelper.IPODialPlanLongDistanceAccessCode;
            rules.InternationalPrefix = regHelper.IPODialPlanInternationalAccessCode;
            rules.ExtensionLengths = regHelper.IPODialPlanExtensionLengthList;
            rules.NationalLengths = regHelper.IPODialPlanNationalPhoneNumbLengthList;
            rules.UserEnableDialingRules = regHelper.IPOUserEnableDialingRules;
            return rules;
        }

        public CodecRules GetCodecRules()
        {
            return new CodecRules();
        }

        public SecurityRules GetSecurityRules()
        {
            return new SecurityRules();
        }

        /// <summary>
        /// Writes the changed dial plan values next to the account and dials by them from now on.
        /// </summary>
        public bool SetDialPlanSettings(DialPlanSettings dialPlanSettings)
        {
            DiallingRules rules = dialPlanSettings.Rules;
            RegistryHelper regHelper = myConfigurationDataManager.RegHelper;
            // A null rule value leaves the stored entry unchanged, while an empty string is still
            // written.
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_OUTSIDE_CODE, rules.OutsideLinePrefix);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_COUNTRY_CODE, rules.CountryCode);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_AREA_CODE, rules.AreaCode);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_PBX_PREFIX, rules.ExchangeCode);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_LONG_DISTANCE_CODE, rules.LongDistancePrefix);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_INTERNATIONAL_CODE, rules.InternationalPrefix);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_EXTENSION_LENGTH_LIST, rules.ExtensionLengths);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_NATIONAL_PHONE_LENGTH_LIST, rules.NationalLengths);
            UpdateIfSet(Constants.IPOREST_REGISTRY_DP_USER_ENABLE_DIAL_RULES, rules.UserEnableDialingRules);
            // The cache is reread before the rules are rebuilt, so the values just written take
            // effect in Tel.MyDiallingRules.
            regHelper.ReadIPOCurrentUserRegistryData();
            Tel.MyDiallingRules = GetDiallingRules();
            return true;
        }

        private void UpdateIfSet(string keyName, string value)
        {
            if (value != null)
            {
                // This writes into the user's registry values, which Enable and GetDiallingRules
                // read back after the cache is refreshed.
                myConfigurationDataManager.RegHelper.updateIPOUserRegistryData(keyName, value);
            }
        }

        public bool SetAdvancedSettings(AdvancedSetting codecRulesSettings)
        {
            return true;
        }

        public bool SetTeleCommuterPhoneNumber(TeleCommuterSetting teleCommuterSetting)
        {
            // This returns success without storing anything.
            return true;
        }

        /// <summary>
        /// Stores the account changes the phone settings page queued (extension, password and the
        /// server, the first of the list) and logs in again with them.
        /// </summary>
        public bool SetAccountSettings(StringStringDictionary dictionary)
        {
            bool changed = false;
            // Only the three account keys count. Any other key is skipped by continue and does not
            // mark a change.
            foreach (KeyValuePair<string, string> setting in dictionary)
            {
                switch (setting.Key)
                {
                    case "SipUserAccount":
                        UpdateIfSet(Constants.IPOREST_USER_ACCOUNT, setting.Value);
                        break;
                    case "SipUserPassword":
                        UpdateIfSet(Constants.IPOREST_USER_PASSWORD, setting.Value);
                        break;
                    case "SipProxyServerList":
                        // Only the first server of the list is stored: "srvA, srvB" stores srvA,
                        // and a null value stores an empty string.
                        UpdateIfSet(Constants.IPOREST_REGISTRY_SERVER_IP, (setting.Value ?? string.Empty).Split(',')[0].Trim());
                        break;
                    default:
                        continue;
                }
                changed = true;
            }
            if (!changed)
            {
                // When nothing was stored, there is no logout or new login.
                return true;
            }
            // Pending updates are dropped. Enable then refills AccountManager from the registry
            // values just written and logs in with them, and its result is the method's result.
            AccountManager.Instance.ClearServerUpdates();
            Disable();
            return Enable();
        }

        public bool SetLoginSettings(StringIntDictionary dictionary)
        {
            // Both login-settings methods return success and store nothing.
            return true;
        }

        public bool SetLoginSettingsForTeleCommuterMode(StringIntDictionary loginModeDictionary, StringStringDictionary teleCommuterNumberDictionary)
        {
            return true;
        }
    }
}
