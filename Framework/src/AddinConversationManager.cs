/*
 * Tracks every call conversation of the add-in and sits between user actions, provider call events
 * and the conversation windows. Initialize copies the collaborators from the bootstrapper, Enable
 * opens the manager to new calls, and Disable empties every list and cleans up any conference or
 * transfer. User actions such as MakeCall, AnswerCall, HoldCall, RetrieveCall and EndCall are
 * checked against per-system rules and then forwarded to the preferred provider.
 * UpdateActiveConversations turns reported call states into one active conversation, busy presence
 * and the retrieval of held calls. The conversation list is guarded by its SyncRoot and the active
 * conversation by its own lock. Sign-out with calls in progress runs through
 * HandleActiveCallsOnDisable, which prompts the user, ends or keeps the calls and waits for their
 * disconnect states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Framework
{
    /// <summary>
    /// Subclasses supply incoming-call handling, conversation creation and restart handling. This
    /// class reads every collaborator from myBootstrapper but never assigns that field, so a
    /// subclass must set it before Initialize runs.
    /// </summary>
    public abstract class AddinConversationManager : IConversationManager, IManageable
    {
        private const string LOGTAG = "AddinConversationManager: ";

        /// <summary>
        /// All conversations the manager knows of. AddConversation, RemoveConversation and
        /// ClearConversations change it only while holding the list's ICollection.SyncRoot, and
        /// most lookups take the same lock.
        /// </summary>
        protected List<IConversation> conversations = new List<IConversation>();
        /// <summary>
        /// Conversations whose native window is still being created, each keyed to the moment it
        /// was marked. It is created in Initialize, so it is null until then.
        /// CanInitiateThisCallWithReason refuses a makingcall conversation that is still listed
        /// here. Entries leave on a disconnected event or when a later sweep finds them older than
        /// 5000 ms.
        /// </summary>
        protected Dictionary<IConversation, DateTime> conversationsWaitingForNativeWindowCreation;
        /// <summary>
        /// Guards activeConversation. RemoveConversation and HandleServiceProviderOutofService take
        /// it before the conversation list lock. C# Monitor locks are reentrant, so
        /// DeactivateConversation can take it again while they hold it.
        /// </summary>
        protected object activeConversationLock = new object();
        /// <summary>
        /// Maps session ID to the last known call state for the calls being ended during sign-out.
        /// HandleActiveCallsOnDisable rebuilds it on each run and HandleCallEventDuringDisable
        /// keeps it current. EndConversationsOnDisable polls it to learn when a call has left the
        /// in-call states.
        /// </summary>
        private StringStringDictionary conversationsBeingHandledDuringDisable;
        /// <summary>
        /// Serializes runs of HandleActiveCallsOnDisable. A second run waits until the first has
        /// finished with the sign-out dictionary and cleared it.
        /// </summary>
        private Object handleActiveCallsOnDisableLock = new Object();
        /// <summary>
        /// Starts true, so nothing can be placed or accepted before Enable.
        /// HandleActiveCallsOnDisable sets it back to true. While it is set, CanInitiateNewCall,
        /// CanAcceptNewCall and the call rules refuse, and CleanupFailedMakeCall does nothing.
        /// </summary>
        protected bool rejectNewConversations = true;
        /// <summary>
        /// Read through SuppressCallEvents. It stays true until Enable, and the sign-out handlers
        /// set it again just before they end the ongoing calls.
        /// </summary>
        protected bool suppressCallEvents = true;

        /// <summary>
        /// Maps the session ID of a held call that the user is ending to the conversation that was
        /// active at that moment. When the disconnected event for that session arrives, the mapped
        /// conversation is retrieved if it is held by then. It is created in Initialize.
        /// </summary>
        private IDictionary<string, IConversation> conversationsToBeRetrievedOnHeldSessionDisconnected;

        // Active Conversations
        protected IConversation activeConversation;
        /// <summary>
        /// At most one conference exists at a time. JoinConference creates it when none is running,
        /// HoldCall, RetrieveCall and EndCall route the leader's actions to it, and Disable cleans
        /// it up.
        /// </summary>
        protected IConference activeConference;
        /// <summary>
        /// TransferCall starts a transfer only while this is null, so a second request during a
        /// running transfer is ignored. DeactivateConversation reports every deactivated
        /// conversation to the current transfer.
        /// </summary>
        protected ITransfer activeTransfer;
        protected string delayedSessionId;

        // Activated at Initialize
        protected IAudioManager myAudioManager;
        protected IPhoneManager myPhoneManager;
        protected IContactManager myContactManager;
        protected IPresenceEventHandler myPresenceEventHandler;
        protected IConfigurationDataManager myConfigurationDataManager;
        protected PreferredDeviceManager myPreferredDeviceManager;
        protected IPopupManager myPopupManager;
        protected IUserOptionsPaneManager myUserOptionsPaneManager;
        protected ILanguageManager myLanguageManager;
        protected IClientManager myCommunicator;
        protected IBootstrapper myBootstrapper;
        protected IVideoManager myVideoManager;
        protected SettingsManager mySettingsManager;

        // Misc
        private Object presenceSetlock = new Object();
        /// <summary>
        /// Set once busy presence has been published and cleared once presence is restored.
        /// Overlapping calls therefore publish only once, and presence is restored only when no
        /// other call is still in progress. It is read and written under presenceSetlock.
        /// </summary>
        private bool presencePublished = false;

        /// <summary>
        /// Clears the window idle time when a live call becomes active and restores it per
        /// conversation on deactivation.
        /// </summary>
        private WindowsTimersUtil myWindowsTimerUtil;

        /// <summary>
        /// Implemented by subclasses to build the conversation for an incoming call from the event
        /// and its resolved contacts.
        /// </summary>
        public abstract void CreateIncomingConversation(CallEventArgs e, ContactDictionary contacts);

        /// <summary>
        /// Implemented by subclasses. PerformMakeCallFromBusinessCard and
        /// TransferSessionIDToNewConversation call it with an initial state string and a device or
        /// phone type.
        /// </summary>
        public abstract IConversation createConversation(ContactDictionary contacts, string state, string destinationPhoneType);

        public abstract void HandleActiveCallsOnRestart();

        /// <summary>
        /// Must run before Enable or any call handling. It creates the two dictionaries that the
        /// call paths lock on and copies each collaborator reference out of myBootstrapper. A
        /// collaborator replaced in the bootstrapper afterwards is not seen until Initialize runs
        /// again. Running it again also drops any pending window-creation and retrieval entries.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            conversationsWaitingForNativeWindowCreation = new Dictionary<IConversation, DateTime>();
            conversationsToBeRetrievedOnHeldSessionDisconnected = new Dictionary<string, IConversation>();

            activeConversation = null;
            activeConference = null;
            myContactManager = myBootstrapper.ContactManager;
            myPresenceEventHandler = myBootstrapper.PresenceEventHandler;
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myCommunicator = myBootstrapper.ClientManager;
            myAudioManager = myBootstrapper.AudioManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myPopupManager = myBootstrapper.PopupManager;
            myUserOptionsPaneManager = myBootstrapper.UserOptionsPaneManager;
            myLanguageManager = myBootstrapper.LanguageManager;
            myPhoneManager = myBootstrapper.PhoneManager;
            myVideoManager = myBootstrapper.VideoManager;
            mySettingsManager = myBootstrapper.SettingsManager;
            myWindowsTimerUtil = WindowsTimersUtil.getInstance(myBootstrapper);

            Logger.Debug(LOGTAG + "Initialized");
        }

        /// <summary>
        /// Opens the manager to new calls and call events and subscribes to dialling-rule changes;
        /// Disable unsubscribes the same handler. The result is always true.
        /// </summary>
        public virtual bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");
            rejectNewConversations = false;
            suppressCallEvents = false;
            Tel.DiallingRulesChanged += OnDiallingRulesChanged;
            return true;
        }

        /// <summary>
        /// Tears down in a fixed order. It disposes the call control bars and empties the
        /// conversation list, drops the pending window and retrieval entries, and forgets the
        /// active conversation. Then it cleans up and drops any conference and transfer. It does
        /// not set rejectNewConversations; HandleActiveCallsOnDisable is the path that closes the
        /// manager to new calls. The result is always true.
        /// </summary>
        public virtual bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabled");
            ClearConversations();
            ClearConversationsWatitingForWindowCreation();
            ClearConversationsToBeRetrievedlOnHeldSessionDisconnected();
            activeConversation = null;
            if (activeConference != null)
            {
                activeConference.CleanUp();
            }
            activeConference = null;
            if (activeTransfer != null)
            {
                activeTransfer.CleanUp();
            }
            activeTransfer = null;
            Tel.DiallingRulesChanged -= OnDiallingRulesChanged;
            return true;
        }

        /// <summary>
        /// Outcome of CanInitiateThisCallWithReason; only CanInitiate lets the call go ahead.
        /// Callers treat OnlyOneActiveCallInRestMode specially: they push a failed event onto the
        /// conversation through CleanupFailedMakeCall.
        /// </summary>
        private enum CanInitiateCallReason
        {
            CanInitiate,
            RejectingNewConversations,
            OnlyOneConversationPerContact,
            SecondCallForbidden,
            OnlyOneActiveCallInRestMode,
            ActiveLinesLimit,
            PrimaryDNLimitation
        }

        /// <summary>
        /// Reads the active conversation under activeConversationLock, so a caller never sees the
        /// field halfway through a switch by ActivateConversation or DeactivateConversation.
        /// </summary>
        public IConversation ActiveConversation
        {
            get
            {
                lock (activeConversationLock)
                {
                    return activeConversation;
                }
            }
        }

        /// <summary>
        /// Assigning null runs CleanUp on the current conference before dropping it. Assigning a
        /// conference simply stores it.
        /// </summary>
        public IConference ActiveConference
        {
            set
            {
                if (value == null)
                {
                    activeConference.CleanUp();
                }

                activeConference = value;
            }
            get
            {
                return activeConference;
            }
        }

        /// <summary>
        /// Assigning null runs CleanUp on the current transfer before dropping it. Assigning a
        /// transfer simply stores it.
        /// </summary>
        public ITransfer ActiveTransfer
        {
            set
            {
                if (value == null)
                {
                    activeTransfer.CleanUp();
                }

                activeTransfer = value;
            }
            get
            {
                return activeTransfer;
            }
        }

        public String DelayedSessionId
        {
            set
            {
                delayedSessionId = value;
            }
            get
            {
                return delayedSessionId;
            }
        }

        /// <summary>
        /// Maps a call state from an event onto the active-conversation bookkeeping. makingcall,
        /// answering, connecting and connected make the conversation active, and held only makes
        /// sure busy presence is published. disconnected deactivates it, retrieves any call waiting
        /// on this session and drops it from the window-creation list. disconnecting changes
        /// nothing. Every other state, such as alerting or failed, deactivates the conversation.
        /// </summary>
        public void UpdateActiveConversations(IConversation con, CallEventArgs e)
        {
            switch (e.State)
            {
                case "makingcall":
                case "answering":
                case "connecting":
                case "connected":
                    ActivateConversation(con);
                    break;
                case "held":
                    PublishPresenceBusyOnThePhone(con);
                    break;
                case "disconnected":
                    DeactivateConversation(con);
                    // On CS1000 systems EndCall never records a call to retrieve, so the retrieval
                    // lookup is skipped there.
                    if (myConfigurationDataManager.SystemType != "CS1000")
                    {
                        RetrieveConversationsWaitingForHeldSessionDisconnected(e);
                    }
                    UnmarkConversationWaitingForWindowCreation(con);
                    break;
                case "disconnecting":
                    //do nothing
                    break;

                default:
                    DeactivateConversation(con);
                    break;
            }
        }

        /// <summary>
        /// Makes con the single active conversation; re-activating the current one or passing null
        /// does nothing. When nothing is active, it publishes busy presence, clears the window idle
        /// time unless con is held, and disables video on the in-call conversations before
        /// switching. When another call is active, that call is held if connected or ended if still
        /// being set up. A held call, or one in any other state, is left as it is.
        /// </summary>
        private void ActivateConversation(IConversation con)
        {
            Logger.Debug(LOGTAG + "ActivateConversation con state=" + con.State + " activeConversation=" + activeConversation);

            lock (activeConversationLock)
            {
                if (con == null)
                {
                    return;
                }

                if (activeConversation == con)
                {
                    return;
                }

                if (activeConversation == null)
                {
                    PublishPresenceBusyOnThePhone(con);

                    // RetrieveCall activates a conversation while it is still held, so in that
                    // case the idle time is not cleared here.
                    if (con.State != "held")
                    {
                        myWindowsTimerUtil.ClearWindowIdleTime();
                    }
                    DisableAnyActiveVideoCalls();

                    activeConversation = con;
                    UpdateSettingsPanel();
                }
                else
                {
                    // For example, with A connected and active, answering B puts A on hold and
                    // makes B active. Had A still been in makingcall, it would have been ended
                    // instead. In this branch presence, idle time and the settings panel are not
                    // touched, because a call was already active.
                    switch (activeConversation.State)
                    {
                        case "connected":
                            HoldCall(activeConversation);
                            break;
                        case "answering":
                        case "connecting":
                        case "makingcall":
                            EndCall(activeConversation);
                            break;
                    }
                    activeConversation = con;
                }
            }
        }

        /// <summary>
        /// Runs for every deactivated conversation, whether active or not: it informs any running
        /// transfer, ends the video view and resets the call direction to Unknown. Only when con is
        /// the active conversation, or nothing is active, does it clear the active slot. In that
        /// case it also tries to restore presence, restores the idle time and refreshes the
        /// settings.
        /// </summary>
        private void DeactivateConversation(IConversation con)
        {
            Logger.Debug(LOGTAG + "DeactivateConversation");
            lock (activeConversationLock)
            {
                if (con == null)
                {
                    return;
                }

                if (activeTransfer != null)
                {
                    activeTransfer.callDisconnected(con);
                }

                // The null case is included so that a conversation ending while nothing is active
                // still restores presence and idle time.
                if (activeConversation == null || con == activeConversation)
                {
                    Logger.Debug(LOGTAG + "DeactivateConversation: conversation called: " + con.Called);
                    activeConversation = null;
                    
                    ClearPresenceBusyOnThePhone(con);
                    myWindowsTimerUtil.RestoreWindowIdleTime(con);
                    UpdateSettingsPanel();
                }
                //when we disconnect the call the connected party might become active call so we need to update the service icons
                else if (activeConversation.State == "connected" && !activeConversation.IsThisCallEC500)
                {
                    activeConversation.CallControlBar.UpdateServicesIcons();
                }

                if (con.VideoControlViewModel != null)
                {
                    con.VideoControlViewModel.ConversationEnded();
                }

                con.CallDirection = AddinConversation.CallingDirection.Unknown;

            }
        }

        /// <summary>
        /// Refreshes the audio, dialling-rule and phone settings after the active call changes.
        /// Each manager is skipped while it is still null. The phone settings update is queued on
        /// the WPF dispatcher at Send priority. It therefore runs on the UI thread, asynchronously,
        /// even when this method is called from a provider event thread.
        /// </summary>
        public void UpdateSettingsPanel()
        {
            if (myAudioManager != null)
            {
                myAudioManager.UpdateAudioSettings();
            }

            if (mySettingsManager != null && mySettingsManager.DialPlanSettings != null)
            {
                mySettingsManager.DialPlanSettings.AllowOrDisallowDiallingRulesUpdate();
            }

            if (myPhoneManager != null)
            {
                Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                    {
                        myPhoneManager.UpdatePhoneSettings();
                    })), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// This is not a pure query. When the underlying check refuses, it may show a popup and may
        /// also remove con and close its window.
        /// </summary>
        public bool CanInitiateThisCall(IConversation con)
        {
            return CanInitiateThisCallWithReason(con) == CanInitiateCallReason.CanInitiate;
        }

        /// <summary>
        /// Applies the call rules in a fixed order and returns at the first refusal, usually after
        /// showing a popup. Rules: reject while signed out; con already in a call; another in-call
        /// conversation dialling the same number; one connecting call on CS1000 or iporest; any
        /// call at all on rest. Then the CS1000 line limits apply. A refused conversation without
        /// an IM session is removed and its window closed by CleanupConversationAndWindowOnDisable.
        /// </summary>
        private CanInitiateCallReason CanInitiateThisCallWithReason(IConversation con)
        {
            if (rejectNewConversations)
            {
                return CanInitiateCallReason.RejectingNewConversations;
            }

            // You can now have 2 conversation objects, regardless of whether exactly in the same set of contacts with 2 qualifications:
            // 1. A conversation shall be enable to be a idle/makingcall conversation (never be a call conversation).
            // 2. A restored conversation shall be in conversationsWaitingForNativeWindowCreation list (and not in a call conversation)
            // Other than the above 2 cases, detect duplicated conversation and refuse the call, otherwise:
            // > For CS1k, only one call conversation is allowed regardless of the people in the conversation,
            // > For other type of system, only one conversation is allowed per group of contacts

            if (GetConversationsInACall().Contains(con))
            {
                // con is itself already in a call. Only a makingcall conversation that is no
                // longer waiting for its native window may continue. Because this branch matched,
                // the else-if rules below are skipped even when it does not return, so only the
                // CS1000 line checks remain.
                if (con.State != "makingcall")
                {
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_Only1ConversationPerContact"));
                    return CanInitiateCallReason.OnlyOneConversationPerContact;
                }
                else if (conversationsWaitingForNativeWindowCreation.ContainsKey(con))
                {
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_Only1ConversationPerContact"));
                    return CanInitiateCallReason.OnlyOneConversationPerContact;
                }
            }
            else if (CompareConversationsWithNormalizedNumbers(con.Called, false))
            {
                // This is reached only when con is not in a call itself, so a match means another
                // in-call conversation already dials the same number. A conversation that also has
                // an IM session is kept and only the popup is shown; otherwise it is removed and
                // its window closed.
                if (!con.HasIMSession)
                {
                    // clean up the conversation object which we were trying to create shortly
                    CleanupConversationAndWindowOnDisable(con);
                }
                myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_Only1ConversationPerContact"));
                return CanInitiateCallReason.OnlyOneConversationPerContact;
            }
            else if (myConfigurationDataManager.SystemType == "CS1000" && HasConversationsInConnectingState())
            {
                // We only allow 2nd call from the initial making call state which has not created the conversation window yet
                if (con.State == "makingcall" || con.State == "idle")
                {
                    // On CS1000, while any conversation is connecting, a new call from makingcall
                    // or idle is refused. A conversation in any other state passes this rule and
                    // goes on to the line checks below.
                    if (!con.HasIMSession)
                    {
                        // clean up the conversation object which we were trying to create shortly
                        CleanupConversationAndWindowOnDisable(con);
                    }
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_SecondCallForbidden"));
                    return CanInitiateCallReason.SecondCallForbidden;
                }
            }
            else if (myPreferredDeviceManager.PreferredProviderType == ProviderType.GetProviderType("iporest") && HasConversationsInConnectingState())
            {
                // We only allow 2nd call from the initial making call state which has not created the conversation window yet
                if (con.State == "makingcall" || con.State == "idle")
                {
                    // Same rule for the iporest provider type on other systems: while some
                    // conversation is connecting, a makingcall or idle conversation is refused
                    // with SecondCallForbidden.
                    if (!con.HasIMSession)
                    {
                        // clean up the conversation object which we were trying to create shortly
                        CleanupConversationAndWindowOnDisable(con);
                    }
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_SecondCallForbidden"));
                    return CanInitiateCallReason.SecondCallForbidden;
                }
            }
            else if (myPreferredDeviceManager.PreferredProviderType == ProviderType.GetProviderType("rest") && IsAnyConversationInaCall())
            {
                // rest providers allow only one call at a time. The popup is queued on the
                // dispatcher and con is not cleaned up here. MakeCall, MakeVideoCall and
                // MakeCallFromContactCard react to this reason by pushing a failed event through
                // CleanupFailedMakeCall.
                Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_SecondCallForbidden"));
                })), DispatcherPriority.Send);
                return CanInitiateCallReason.OnlyOneActiveCallInRestMode;
            }

            // The CS1000 line limits apply after the rules above. When two conversations are
            // already in an active call state, both lines are taken and the result is
            // ActiveLinesLimit. MakeCall puts a call on the Transfer line only while Primary is
            // busy. So if Primary is free but Transfer is still busy, for example after the first
            // call ended, the call is refused with PrimaryDNLimitation.
            if (myConfigurationDataManager.SystemType == "CS1000")
            {
                if (GetConversationsInAnActiveCallState().Count == 2)
                {
                    if (!con.HasIMSession)
                    {
                        // clean up the conversation object which we were trying to create shortly
                        CleanupConversationAndWindowOnDisable(con);
                    }

                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_ActiveLinesLimit"));
                    return CanInitiateCallReason.ActiveLinesLimit;
                }
                else if (!IsCS1KLineBusy(CS1KLineType.Primary) && IsCS1KLineBusy(CS1KLineType.Transfer))
                {
                    if (!con.HasIMSession)
                    {
                        // clean up the conversation object which we were trying to create shortly
                        CleanupConversationAndWindowOnDisable(con);
                    }

                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_PrimaryDNLimitation"));
                    return CanInitiateCallReason.PrimaryDNLimitation;
                }
            }
            return CanInitiateCallReason.CanInitiate;
        }

        /// <summary>
        /// Finds another conversation that con can be redirected to. It needs the same called
        /// number by IntelligentEquals, a different native window handle and fewer than two
        /// participants. Exceptions from reading a conversation's window data skip that
        /// conversation; only OutOfMemoryException is rethrown. Returns null when nothing matches.
        /// </summary>
        public IConversation FindOpenConversation(IConversation con)
        {
            foreach (IConversation openConversation in conversations)
            {
                try
                {
                    if (!Tel.IsNullOrEmpty(openConversation.Called) && openConversation.Called.IntelligentEquals(con.Called)
                        && openConversation.ClientConversationWindowHWND != con.ClientConversationWindowHWND
                        && openConversation.Participants.Count < 2)
                    {
                        return openConversation;
                    }
                }
                catch (NullReferenceException)
                {
                    // Being thrown by Communicator, so this is indicates that clientConversationWindow no longer exists and is already in suspended state, so closing of the Conversation Window could quietly be skipped
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (COMException)
                {
                    // Being thrown by Communicator, so this is indicates that clientConversationWindow no longer exists and is already in suspended state, so closing of the Conversation Window could quietly be skipped
                }
                catch (Exception)
                {
                    Logger.Debug("AddinConversationManager: FindOpenConversation - Exception caught accessing Conversation Window. Assume closed");
                }
            }
            return null;
        }

        /// <summary>
        /// Lighter check for the contact card path, used before the target conversation is known.
        /// Only the sign-out flag and the one-call rule for rest providers apply here. The full
        /// rules run later in CanInitiateThisCallWithReason.
        /// </summary>
        public bool CanInitiateNewCall()
        {
            if (rejectNewConversations)
            {
                return false;
            }

            if (myPreferredDeviceManager.PreferredProviderType == ProviderType.GetProviderType("rest") && IsAnyConversationInaCall())
            {
                Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_SecondCallForbidden"));
                })), DispatcherPriority.Send);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gate for incoming calls. It refuses while signed out, or on CS1000 once two
        /// conversations are in an active call state, which is the same limit that ActiveLinesLimit
        /// applies to outgoing calls.
        /// </summary>
        public bool CanAcceptNewCall()
        {
            if (rejectNewConversations)
            {
                return false;
            }

            if (myConfigurationDataManager.SystemType == "CS1000" && GetConversationsInAnActiveCallState().Count == 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first conversation in list order whose Called equals called. The comparison
        /// is made with called.Equals, so called must not be null.
        /// </summary>
        public IConversation FindConversationByCalled(Tel called)
        {
            foreach (IConversation conv in conversations)
            {
                if (called.Equals(conv.Called))
                {
                    return conv;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list built under the list lock. Callers can iterate it while conversations
        /// are added or removed, though the states it was built from may change afterwards.
        /// AddinConversationState.isInACall decides which conversations count. If the list field is
        /// null, an empty list is returned.
        /// </summary>
        public IList<IConversation> GetConversationsInACall()
        {
            IList<IConversation> conversationsInACall = new List<IConversation>();

            if (conversations != null)
            {
                lock (((ICollection)conversations).SyncRoot)
                {
                    foreach (IConversation con in conversations)
                    {
                        if (con != null && AddinConversationState.isInACall(con.State))
                        {
                            conversationsInACall.Add(con);
                        }
                    }
                }
            }

            return conversationsInACall;
        }

        /// <summary>
        /// True when an in-call conversation has a Called number equal to numberToCompare by
        /// Tel.Equals. A null or empty number never matches. CanInitiateThisCallWithReason calls
        /// this only after finding that con is not in a call, so any match there is a different
        /// conversation.
        /// </summary>
        public bool CompareConversationsWithNormalizedNumbers(Tel numberToCompare, bool isIncoming)
        {
            if (!Tel.IsNullOrEmpty(numberToCompare))
            {
                Logger.Debug("AddinConversationManager: CompareConversationsWithNormalizedNumbers: Post normalized uri to be used in the comparison is " + numberToCompare.Debug);

                lock (((ICollection)conversations).SyncRoot)
                {
                    foreach (IConversation con in conversations)
                    {
                        // This is not IsThisCallEC500 on purpose
                        if (con != null && AddinConversationState.isInACall(con.State) && (!Tel.IsNullOrEmpty(con.Called)))
                        {
                            Tel called = con.Called;
                            Logger.Debug("AddinConversationManager: CompareConversationsWithNormalizedNumbers: Comparing requested number " + numberToCompare.Debug + " to existing uri " + called.Debug);
                            if (called.Equals(numberToCompare))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any conversation is in the connecting state. The CS1000 and iporest
        /// rules in CanInitiateThisCallWithReason use it to refuse a second outgoing call.
        /// </summary>
        public bool HasConversationsInConnectingState()
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation con in conversations)
                {
                    if (con != null && con.State == "connecting")
                    {
                        return true;
                    }
                }              
            }
            return false;
        }

        /// <summary>
        /// Collects the conversations that are currently alerting, in list order, into a new list.
        /// </summary>
        public IList<IConversation> GetConversationsInAlertingState()
        {
            IList<IConversation> conversationsInAlertingState = new List<IConversation>();

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation con in conversations)
                {
                    if (con != null && (con.State == "alerting"))
                    {
                        conversationsInAlertingState.Add(con);
                    }
                }
            }
            return conversationsInAlertingState;
        }

        /// <summary>
        /// Scans the window-waiting dictionary, not the conversation list, and locks that
        /// dictionary's SyncRoot. It returns the pending outgoing calls in makingcall or
        /// connecting.
        /// </summary>
        public IList<IConversation> GetWaitingForWindowConversationsInMakingCallConnectingState()
        {
            IList<IConversation> conversationsInMakingCallConnectingState = new List<IConversation>();

            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                foreach (IConversation key in conversationsWaitingForNativeWindowCreation.Keys)
                {
                    if (key != null)
                    {
                        if (key.State == "makingcall" || key.State == "connecting")
                        {
                            conversationsInMakingCallConnectingState.Add(key);
                        }
                    }
                }
            }
            return conversationsInMakingCallConnectingState;
        }

        public IList<IConversation> GetConversationsForServices()
        {
            return GetConversationsForServices(null);
        }

        /// <summary>
        /// Returns the candidates for transfer and conference actions: the active-call
        /// conversations, plus the one whose session is connectedSessionId, minus the members of a
        /// running conference. Example: A and C are in a running conference and B is a separate
        /// call. For B's session this returns only B. Once the conference has ended, A and C count
        /// again.
        /// </summary>
        public IList<IConversation> GetConversationsForServices(String connectedSessionId)
        {
            if (activeConference == null)
            {
                return GetConversationsInAnActiveCallState(connectedSessionId);
            }

            IList<IConversation> services = new List<IConversation>();
            foreach (IConversation con in GetConversationsInAnActiveCallState(connectedSessionId))
            {
                if (!activeConference.IsConferenceConversation(con.SessionID))
                {
                    services.Add(con);
                }
                else if (activeConference.ConferenceEnded)
                {
                    services.Add(con);
                }
            }
            return services;
        }

        /// <summary>
        /// Always false on CS1000. Otherwise the button shows when con is not in a running
        /// conference and there are at least two service conversations. Example: two active calls A
        /// and B give a count of 2 for A, so the button shows; with only A the count is 1 and it
        /// hides.
        /// </summary>
        public bool DisplayTransferButton(IConversation con)
        {
            // There is functionality issue when transferring8/9 system
            if (myConfigurationDataManager.SystemType == "CS1000")
            {
                return false;
            }

            return (activeConference == null ||
                    !activeConference.IsConferenceConversation(con.SessionID) ||
                    activeConference.ConferenceEnded)
                   && GetConversationsForServices(con.SessionID).Count > 1;
        }

        /// <summary>
        /// Always None on CS1000. Inside a running conference, a member gets None when no call
        /// outside the conference remains and MultiChoice otherwise. A non-member gets
        /// SingleAction, to join the existing conference. Without a running conference, more than
        /// one active call gives MultiChoice.
        /// </summary>
        public ConferenceButtonType DisplayConferenceButton(IConversation con)
        {
            if (myConfigurationDataManager.SystemType != "CS1000")
            {
                if (activeConference != null && !activeConference.ConferenceEnded)
                {
                    // It's a active conference
                    if (activeConference.IsConferenceConversation(con.SessionID))
                    {
                        // This belongs to the active conference
                        if (GetConversationsForServices(con.SessionID).Count == 0)
                        {
                            // This is the last member of the active conference
                            return ConferenceButtonType.None;
                        }
                        else
                        {
                            return ConferenceButtonType.MultiChoice;
                        }
                    }
                    else
                    {
                        return ConferenceButtonType.SingleAction;
                    }
                }
                else
                {
                    IList<IConversation> otherConversationsInACall = GetConversationsInAnActiveCallState(con.SessionID);
                    if (otherConversationsInACall.Count > 1)
                    {
                        return ConferenceButtonType.MultiChoice;
                    }
                }
            }
            return ConferenceButtonType.None;
        }

        /// <summary>
        /// Returns the first conversation whose SessionID equals sessionID. A null or empty ID
        /// returns null without scanning.
        /// </summary>
        public IConversation findAssociatedConversationbySessionID(String sessionID)
        {
            if (String.IsNullOrEmpty(sessionID))
            {
                return null;
            }

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation con in conversations)
                {
                    if (con.SessionID == sessionID)
                    {
                        return con;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as findAssociatedConversationbySessionID, but it matches the session ID recorded
        /// when a conversation was disconnected.
        /// </summary>
        public IConversation FindAssociatedConversationbyDisconnectedSessionID(String sessionID)
        {
            if (String.IsNullOrEmpty(sessionID))
            {
                return null;
            }

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation con in conversations)
                {
                    if (con.DisconnectedSessionID == sessionID)
                    {
                        return con;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The match is decided by each conversation's Equals overload, called with the participant
        /// dictionary. Both outcomes are logged with the participants.
        /// </summary>
        public IConversation findAssociatedConversation(ContactDictionary participants)
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    if (conv != null && conv.Equals(participants))
                    {
                        Logger.Debug("AddinConversationManager: Associated conversation found: " + participants.ToString());
                        return conv;
                    }
                }
            }

            Logger.Debug("AddinConversationManager: Associated conversation not found: " + participants.ToString());
            return null;
        }

        /// <summary>
        /// Returns the first conversation whose Called equals called. Equals is called on each
        /// conversation's Called value.
        /// </summary>
        public IConversation FindAssociatedConversationByCalled(Tel called)
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    if (conv.Called.Equals(called))
                    {
                        Logger.Debug("AddinConversationManager: Associated conversation found: " + conv.Participants.ToString());
                        return conv;
                    }
                }
            }

            Logger.Debug("AddinConversationManager: Associated conversation not found: " + called.ToString());
            return null;
        }

        /// <summary>
        /// Only conversations whose native window still exists are compared. The handle is compared
        /// as a 32-bit value via ToInt32. The call control bar is returned, not the conversation.
        /// </summary>
        public ICallControlBar FindAssociatedConversationWindowbyWindowHandle(IntPtr hwd)
        {
            Logger.Debug("AddinConversationManager: FindAssociatedConversationWindowbyWindowHandle. Check if MOC conversation window still exists.");

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    if (conv.IsClientConversationWindowStillExist() && conv.ClientConversationWindowHWND == hwd.ToInt32())
                    {
                        // We return the ICallControlBar so in some case we can update the callback
                        return conv.CallControlBar;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as FindAssociatedConversationWindowbyWindowHandle, but it returns the
        /// conversation itself.
        /// </summary>
        public IConversation FindAssociatedConversationByWindowHandle(IntPtr hwd)
        {
            Logger.Debug("AddinConversationManager: FindAssociatedConversationByWindowHandle: Handle= " + hwd.ToInt32());

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    if (conv.IsClientConversationWindowStillExist() && conv.ClientConversationWindowHWND == hwd.ToInt32())
                    {
                        return conv;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first conversation with as many participants as contacts that has a
        /// participant number matching a requested contact. The participant number is the work
        /// number, or the other number when the work number is empty. It matches when it equals any
        /// of the requested contact's work, home, mobile or other numbers. Example: a requested
        /// contact with mobile 5551 matches a one-party conversation whose participant has no work
        /// number and other number 5551.
        /// </summary>
        public IConversation findConversationForOneX(ContactDictionary contacts)
        {
            Tel tel;

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    foreach (IContact contact in contacts.Values)
                    {
                        // On a participant count mismatch, break leaves the loop over the
                        // requested contacts, and the search moves on to the next conversation.
                        if (conv.Participants.Count != contacts.Count)
                        {
                            break;
                        }
                        foreach (IContact person_contact in conv.Participants.Values)
                        {
                            tel = person_contact.WorkTelUri;
                            if (Tel.IsNullOrEmpty(tel))
                            {
                                tel = person_contact.OtherTelUri;
                            }

                            if (!Tel.IsNullOrEmpty(tel))
                            {
                                if (!Tel.IsNullOrEmpty(contact.WorkTelUri) && contact.WorkTelUri.Equals(tel))
                                {
                                    return conv;
                                }

                                if (!Tel.IsNullOrEmpty(contact.HomeTelUri) && contact.HomeTelUri.Equals(tel))
                                {
                                    return conv;
                                }

                                if (!Tel.IsNullOrEmpty(contact.MobileTelUri) && contact.MobileTelUri.Equals(tel))
                                {
                                    return conv;
                                }

                                if (!Tel.IsNullOrEmpty(contact.OtherTelUri) && contact.OtherTelUri.Equals(tel))
                                {
                                    return conv;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Calls SetIMSession on every conversation while holding the list lock.
        /// </summary>
        public void SetIMSessionOnAllSessions()
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    conv.SetIMSession();
                }
            }
        }

        /// <summary>
        /// No duplicate check is made, so adding the same conversation twice leaves two entries.
        /// Errors other than OutOfMemoryException are logged and swallowed.
        /// </summary>
        public void AddConversation(IConversation con)
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                try
                {
                    conversations.Add(con);
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: AddConversation exception ", e);
                }
            }
        }

        /// <summary>
        /// Takes activeConversationLock before the list lock, the same order as
        /// HandleServiceProviderOutofService. It deactivates con before removing it, so presence,
        /// idle time and any transfer are updated while con is still listed. Errors other than
        /// OutOfMemoryException are logged and swallowed.
        /// </summary>
        public void RemoveConversation(IConversation con)
        {
            lock (activeConversationLock)
            lock (((ICollection)conversations).SyncRoot)
            {
                try
                {
                    DeactivateConversation(con);
                    conversations.Remove(con);
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: RemoveConversation exception ", e);
                }
            }
        }

        /// <summary>
        /// Called only from ClearConversations, which already holds the list lock. It disposes each
        /// call control bar that is still present, and logs each disposal to the log file.
        /// </summary>
        private void CleanupLeftOverConversations()
        {
            if (conversations.Count > 0)
            {
                foreach (IConversation conv in conversations)
                {
                    if (conv.CallControlBar != null)
                    {
                        Logger.UpdateLogFile("AddinConversationManager: CleanupLeftOverConversations conversation " + conv.Participants.ToString());
                        conv.CallControlBar.dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the remaining call control bars, then empties the list, both under the list
        /// lock. The conversations are not deactivated; Disable resets activeConversation itself
        /// right after.
        /// </summary>
        private void ClearConversations()
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                try
                {
                    CleanupLeftOverConversations();
                    conversations.Clear();
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: ClearConversations exception ", e);
                }
            }
        }

        private void ClearConversationsWatitingForWindowCreation()
        {
            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                try
                {
                    conversationsWaitingForNativeWindowCreation.Clear();
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: ClearConversationsWatitingForWindowCreation exception ", e);
                }
            }
        }

        private void ClearConversationsToBeRetrievedlOnHeldSessionDisconnected()
        {
            lock (((ICollection)conversationsToBeRetrievedOnHeldSessionDisconnected).SyncRoot)
            {
                try
                {
                    conversationsToBeRetrievedOnHeldSessionDisconnected.Clear();
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: ClearConversationsWatitingForWindowCreation exception ", e);
                }
            }
        }

        /// <summary>
        /// Deactivates each conversation first and then lets it react to the outage. A failure in
        /// one conversation is logged and the loop continues with the next. The video manager is
        /// told last, while both locks are still held.
        /// </summary>
        public void HandleServiceProviderOutofService()
        {
            Logger.UpdateLogFile("AddinConversationManager: Provider is out of Service");
            lock (activeConversationLock)
            {
                lock (((ICollection)conversations).SyncRoot)
                {
                    foreach (IConversation conv in conversations)
                    {
                        try
                        {
                            DeactivateConversation(conv);
                            conv.HandleProviderOutofService();
                        }
                        catch (OutOfMemoryException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            Logger.UpdateLogFile(e.ToString());
                        }
                    }
                    myVideoManager.HandleServiceProviderOutofService();
                }
            }
        }

        /// <summary>
        /// Lets each conversation react to the provider coming back, without changing the active
        /// conversation. A failure in one conversation is logged and the loop continues with the
        /// next. The video manager is told after the list lock is released.
        /// </summary>
        public virtual void HandleServiceProviderRestore()
        {
            Logger.UpdateLogFile("AddinConversationManager: Provider is back");

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    try
                    {
                        conv.HandleProviderRestore();
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Logger.UpdateLogFile(e.ToString());
                    }
                }
            }
            myVideoManager.HandleServiceProviderRestore();
        }

        public bool IsAnyConversationInaCall()
        {
            if (GetConversationsInACall().Count > 0)
            {
                return true;
            }
            return false;
        }

        public IList<IConversation> GetConversationsInAnActiveCallState()
        {
            return GetConversationsInAnActiveCallState(null);
        }

        /// <summary>
        /// A conversation counts when its state is an active call and it has a session ID. It also
        /// counts, regardless of state, when its session ID equals connectedSessionId. Passing a
        /// caller's own session therefore makes sure that conversation is counted even before its
        /// state turns active.
        /// </summary>
        public IList<IConversation> GetConversationsInAnActiveCallState(String connectedSessionId)
        {
            IList<IConversation> conversationsInAnActiveCallState = new List<IConversation>();

            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation con in conversations)
                {
                    if (con != null)
                    {
                        if ((AddinConversationState.isInAnActiveCall(con.State) && !String.IsNullOrEmpty(con.SessionID))
                            || (connectedSessionId != null && con.SessionID == connectedSessionId))
                        {
                            conversationsInAnActiveCallState.Add(con);
                        }
                    }
                }
            }
            return conversationsInAnActiveCallState;
        }

        public Boolean IsAnyConversationInActiveCallState()
        {
            if (GetConversationsInAnActiveCallState().Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places an outgoing call for con. It may hand the call to an existing conversation for
        /// the same number, and it rejects an empty number. After the call rules, the CS1000 line
        /// is assigned and short numbers on cm323 are refused. The makingcall state is pushed, and
        /// then the preferred provider is asked to dial.
        /// </summary>
        public void MakeCall(IConversation con)
        {
            IConversation openConversation = FindOpenConversation(con);
            // Another conversation already dials the same number from a different window. con is
            // removed with its window, and the call is placed on that conversation instead.
            if (openConversation != null)
            {
                CleanupConversationAndWindowOnDisable(con);
                MakeCall(openConversation);
                return;
            }

            if (Tel.IsNullOrEmpty(con.Called))
            {
                Logger.Debug("AddinConversationManager: Error: Attempted to make call with null or empty called party");
                con.CallControlBar.updateControlPaneToIdleWithRetryInfo("String_MakeCallFailed");
                myPopupManager.ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_CallNumberNotDefined"));
                return;
            }

            Logger.Debug("AddinConversationManager: MakeCall - checking if Conversation Window still exists.");
            CanInitiateCallReason reason = CanInitiateThisCallWithReason(con);

            // The call goes ahead only when every rule passes and the native window still exists.
            // An OnlyOneActiveCallInRestMode refusal becomes a failed event on con. Other refusals
            // have already shown their popup inside the check.
            if (reason == CanInitiateCallReason.CanInitiate && con.IsClientConversationWindowStillExist())
            {
                if (con != null)
                {
                    Logger.Debug("AddinConversationManager: Begin to make call for conversation with session ID: " + con.SessionID);
                }

                DisableAnyActiveVideoCalls();

                IProvider preferredProvider = myPreferredDeviceManager.GetPreferredProvider();
                // Example: with a call already on the Primary line, the new call is placed on the
                // Transfer line; otherwise it takes Primary. IsCS1KLineBusy and the
                // PrimaryDNLimitation rule rely on this assignment.
                if (myConfigurationDataManager.SystemType == "CS1000")
                {
                    if (IsCS1KLineBusy(CS1KLineType.Primary))
                    {
                        con.LineType = CS1KLineType.Transfer;
                    }
                    else
                    {
                        con.LineType = CS1KLineType.Primary;
                    }
                }

                //Make Call with short extensions through CM 323 is not allowed
                if (preferredProvider.ProviderInService
                    && preferredProvider.GetProviderType() == ProviderType.GetProviderType("cm323")
                    && con.Called.LengthLessThanExtentionLength)
                {
                    // The failed event is raised locally with the number-not-defined reason, so
                    // the provider never receives a dial request.
                    con.HandleCallEvent(new CallEventArgs(Tel.MyNumber, Tel.MyNumber.Uri, con.Called, con.Called.Uri,
                                                          con.SessionID, "failed",
                                                          ConversationStateReasonText.GetReasonText(
                                                              "String_CallNumberNotDefined")));
                    return;
                }

                con.VideoCallFromPersona = false; 
                con.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, con.Called, string.Empty,
                                                      con.SessionID, "makingcall"));

                // The preferred provider is fetched again here. A provider that dropped out after
                // the earlier check takes the failed path, which also puts the conversation into
                // its out-of-service handling.
                if (myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    myPreferredDeviceManager.GetPreferredProvider().MakeCall(Tel.MyNumber, con.Called);
                    myConfigurationDataManager.LastNumberDialed = con.Called;
                }
                else
                {
                    Logger.Debug("AddinConversationManager: Error: Attempted to make call while provider not in service.");
                    con.HandleCallEvent(new CallEventArgs(Tel.MyNumber, Tel.MyNumber.Uri, con.Called, con.Called.Uri,
                                                          con.SessionID, "failed",
                                                          ConversationStateReasonText.GetReasonText(
                                                              "String_MakeCallFailed")));
                    con.HandleProviderOutofService();
                }
            }
            else if (reason == CanInitiateCallReason.OnlyOneActiveCallInRestMode)
            {
                CleanupFailedMakeCall(con);
            }
        }

        /// <summary>
        /// Same flow as MakeCall, with these differences. There is no redirect to an existing
        /// conversation and no CS1000 line assignment. VideoCallFromPersona is set before dialling
        /// and reset on failure. The video-unavailable warning does not stop the call.
        /// </summary>
        public void MakeVideoCall(IConversation con)
        {
            if (Tel.IsNullOrEmpty(con.Called))
            {
                Logger.Debug("AddinConversationManager: Error: Attempted to make video call with null or empty called party");
                myPopupManager.ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_CallNumberNotDefined"));
                return;
            }
            // When the video settings response has arrived and video is off, the persona menu is
            // updated and a warning is shown. Execution still continues to place the call.
            if (!myVideoManager.VideoEnabled && myVideoManager.ReceivedVideoGetSettingsResponse)
            {
                myBootstrapper.ConfigurationDataManager.UpdateVideoPersonaMenu(myVideoManager.VideoEnabled);
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_WarnVideoCallNotAvailable"));
            }

            Logger.Debug("AddinConversationManager: MakeVideoCall - checking if Conversation Window still exists.");
            CanInitiateCallReason reason = CanInitiateThisCallWithReason(con);

            if (reason == CanInitiateCallReason.CanInitiate && con.IsClientConversationWindowStillExist())
            {
                if (con != null)
                {
                    Logger.Debug("AddinConversationManager: Begin to make video call for conversation with session ID: " + con.SessionID);
                }

                DisableAnyActiveVideoCalls();

                IProvider preferredProvider = myPreferredDeviceManager.GetPreferredProvider();
                //Video Call with short extensions through CM 323 is not allowed
                if (preferredProvider.ProviderInService
                    && preferredProvider.GetProviderType() == ProviderType.GetProviderType("cm323")
                    && con.Called.LengthLessThanExtentionLength)
                {
                    con.HandleCallEvent(new CallEventArgs(Tel.MyNumber, Tel.MyNumber.Uri, con.Called, con.Called.Uri,
                                                          con.SessionID, "failed",
                                                          ConversationStateReasonText.GetReasonText(
                                                              "String_CallNumberNotDefined")));
                    return;
                }

                con.VideoCallFromPersona = true;
                con.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, con.Called, string.Empty, con.SessionID, "makingcall"));

                if (myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    myPreferredDeviceManager.GetPreferredProvider().MakeCall(Tel.MyNumber, con.Called);
                    myConfigurationDataManager.LastNumberDialed = con.Called;
                }
                else
                {
                    Logger.Debug("AddinConversationManager: Error: Attempted to make call while provider not in service.");
                    con.VideoCallFromPersona = false; 
                    con.HandleCallEvent(new CallEventArgs(Tel.MyNumber, Tel.MyNumber.Uri, con.Called, con.Called.Uri,
                                                          con.SessionID, "failed",
                                                          ConversationStateReasonText.GetReasonText(
                                                              "String_MakeCallFailed")));
                    con.HandleProviderOutofService();
                }
            }
            else if (reason == CanInitiateCallReason.OnlyOneActiveCallInRestMode)
            {
                CleanupFailedMakeCall(con);
            }
        }

        /// <summary>
        /// Looks up the conversation for the contacts, then checks it against the call rules before
        /// calling. A refusal returns early; the rest-provider refusal also marks the conversation
        /// failed. A NullReferenceException anywhere in this path is logged and swallowed.
        /// </summary>
        public void MakeCallFromContactCard(ContactDictionary contacts, string phoneType)
        {
            try
            {
                if (CanInitiateNewCall())
                {
                    IConversation con = findAssociatedConversation(contacts);
                    if (con == null)
                    {
                        // Fallback lookup by the first contact's number of the requested type. On
                        // a match, that conversation's own CalledPhoneType replaces phoneType, so
                        // the call uses the number type the conversation already has.
                        var called = contacts.Values.First().GetPhoneNumberByType(PhoneNumberType.GetType(phoneType));
                        con = FindAssociatedConversationByCalled(called);
                        if (con != null)
                        {
                            phoneType = con.CalledPhoneType;
                            Logger.Debug("AddinConversationManager: Secondary conversation lookup match");
                        }
                    }
                    Logger.Debug("AddinConversationManager: MakeCallFromContactCard - finding associated conversation for list of contacts, with phoneType = " + phoneType);

                    if (con != null)
                    {
                        CanInitiateCallReason reason = CanInitiateThisCallWithReason(con);
                        if (reason != CanInitiateCallReason.CanInitiate)
                        {
                            if (con.Participants != null && con.Participants.Count > 0)
                            {
                                KeyValuePair<AddinURI, IContact> tmp = con.Participants.First();
                                if (tmp.Value != null)
                                {
                                    Logger.Debug("AddinConversationManager: Received request to initiate 2nd call to party " + con.Participants.First().Value.SipUri + " with whom we are already in a call - 2nd call will be rejected.");
                                }
                            }

                            if (reason == CanInitiateCallReason.OnlyOneActiveCallInRestMode)
                            {
                                CleanupFailedMakeCall(con);
                            }

                            return;
                        }
                    }

                    PerformMakeCallFromBusinessCard(contacts, con, phoneType);
                }
                else if (!rejectNewConversations)
                {
                    // CanInitiateNewCall refused while the manager still accepts conversations,
                    // which here means the rest one-call rule. The matching conversation, if any,
                    // is marked failed; a null result is ignored by CleanupFailedMakeCall.
                    CleanupFailedMakeCall(findAssociatedConversation(contacts));
                }
            }
            catch (NullReferenceException) // Swallow exceptions in the case where phone type is not available on a selected contact
            {
                Logger.Debug("AddinConversationManager: MakeCallFromContactCard - swallowed unhandled NullReferenceException");
            }
        }

        /// <summary>
        /// Picks how to call from a contact card. It reuses an existing conversation through
        /// MakeCall, or hands it to mode-switch handling during a device switch. It creates a new
        /// conversation and window when there is none. When the provider is out of service, it only
        /// opens a plain native window. Active video on every in-call conversation is disabled
        /// first.
        /// </summary>
        private void PerformMakeCallFromBusinessCard(ContactDictionary contacts, IConversation con, string phoneType)
        {

            DisableAnyActiveVideoCalls();
            bool switchingMode = myPreferredDeviceManager.SwitchModeInProgress;

            if (con != null && myPreferredDeviceManager.GetPreferredProvider().ProviderInService
                && !switchingMode && con.IsClientConversationWindowStillExist())
            {
                // Prevent old conversation window from closing if it cannot support a video call
                if (con.KeepConversationWindowOpen() == false)
                {
                    // Dropping con sends the flow into the branches that create a new conversation
                    // and window.
                    con = null;
                    Logger.Debug("AddinConversationManager: Failed to prevent existing conversation window closure - will create a new conversation");
                }
            }

            if (con != null && myPreferredDeviceManager.GetPreferredProvider().ProviderInService && !switchingMode)
            {
                con.CalledPhoneType = phoneType;
                // MakeCall is queued on the dispatcher at Send priority rather than run inline. It
                // therefore runs on the UI thread after this method returns.
                Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                    {
                        MakeCall(con);
                    })), DispatcherPriority.Send);

            }
            else if (switchingMode)
            {
                // In this case the native conversation window was already closed
                if (con != null)
                {
                    con.CalledPhoneType = phoneType;
                    con.HandleSwitchingMode();
                }
                else
                {
                    IConversation newCon = createConversation(contacts, "makingcall", phoneType);
                    newCon.CreateConversationWindow();
                }
            }
            else if (myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                IConversation newCon = createConversation(contacts, "makingcall", phoneType);
                newCon.CreateConversationWindow();
            }
            else
            {
                // With the provider out of service and no mode switch in progress, only a native
                // window for the first contact's SIP URI is opened. No call is attempted.
                myCommunicator.CreateConversationWindow(contacts.Values.First().SipUri, null);
            }
        }

        /// <summary>
        /// Pushes a failed make-call event onto con. This happens only while conversations are
        /// accepted, con exists, its native window is still open and it is not already in a call. A
        /// live call is therefore never marked failed here.
        /// </summary>
        protected void CleanupFailedMakeCall(IConversation con)
        {
            if (!rejectNewConversations && con != null && con.IsClientConversationWindowStillExist() && !AddinConversationState.isInACall(con.State))
            {
                con.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, con.Called, string.Empty, con.SessionID, "failed", ConversationStateReasonText.GetReasonText("String_MakeCallFailed")));
            }
        }

        /// <summary>
        /// Called before placing, answering or retrieving a call, and on activation. It disables
        /// active video on every conversation that is in a call and has a video view model.
        /// </summary>
        public void DisableAnyActiveVideoCalls()
        {
            if (IsAnyConversationInaCall())
            {
                foreach (IConversation con in GetConversationsInACall())
                {
                    if (con.VideoControlViewModel != null)
                    {
                        con.VideoControlViewModel.DisableActiveVideo();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the message in the call control bar of the first conversation that has both a
        /// video view model and a control bar. If there is none, a warning popup without an owner
        /// window is queued on the dispatcher.
        /// </summary>
        public void ShowVideoWarningMsg(string msg)
        {
            ICallControlBar ccb = null;

            foreach (IConversation con in conversations)
            {
                if (con.VideoControlViewModel != null && con.CallControlBar != null)
                {
                    ccb = con.CallControlBar;
                    break;
                }
            }

            if (ccb != null)
            {
                ccb.ShowVideoWarningMsg(msg);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                    {
                        myPopupManager.ShowWarningMsg(null, msg);
                    })), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Refuses silently when CanAcceptNewCall is false, and fails the answer when there is no
        /// session ID. On CS1000 it picks the line. Unless the provider is a cm323 type, it pushes
        /// answering, then asks the preferred provider to answer. When the provider is unavailable,
        /// the answer fails with the answer-failure reason.
        /// </summary>
        public void AnswerCall(IConversation con)
        {
            if (!CanAcceptNewCall())
            {
                Logger.Debug("AddinConversationManager: Error: Cannot accept a new call at this time");
                return;
            }

            if (String.IsNullOrEmpty(con.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: Answer Call Attempted with a null or empty sessionID");
                con.HandleCallEvent(new CallEventArgs(null, null, null, null, String.Empty, "failed", ConversationStateReasonText.GetReasonText("String_AnswerCallFailure")));
                return;
            }

            DisableAnyActiveVideoCalls();

            // Example: with a call already on Primary, an incoming call is answered on the
            // CallWait line; otherwise it takes Primary.
            if (myConfigurationDataManager.SystemType == "CS1000")
            {
                if (IsCS1KLineBusy(CS1KLineType.Primary))
                {
                    con.LineType = CS1KLineType.CallWait;
                }
                else
                {
                    con.LineType = CS1KLineType.Primary;
                }
            }

            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                //For CS1K and non-ACM R8 providers set to answering
                // Prevent timer from starting on first click of answer for ACM R8
                if (myConfigurationDataManager.SystemType == "CS1000" ||
                    (myPreferredDeviceManager.ActiveProvider.GetProviderType() != ProviderType.GetProviderType("cm323") &&
                    myPreferredDeviceManager.ActiveProvider.GetProviderType() != ProviderType.GetProviderType("cm323sc")))

                {
                    // On a non-CS1000 system with a cm323 or cm323sc provider, the conversation is
                    // not moved to answering here. Only the provider request is sent.
                    con.HandleCallEvent(new CallEventArgs(Tel.EMPTY, String.Empty, con.Called, String.Empty, con.SessionID, "answering"));
                }

                myPreferredDeviceManager.GetPreferredProvider().AnswerCall(con.SessionID);
            }
            else
            {
                Logger.UpdateLogFile("AddinConversationManager: Error: Answer call attempted while Provider not in service");
                con.HandleCallEvent(new CallEventArgs(null, null, null, null, con.SessionID, "failed", ConversationStateReasonText.GetReasonText("String_AnswerCallFailure")));
            }
        }


        /// <summary>
        /// Marks con as redirected and removes it, which also deactivates it, before the provider
        /// is told. con.SessionID is still read from the removed object for the provider request.
        /// When the provider is unavailable, nothing changes apart from a log entry.
        /// </summary>
        public void RedirectCall(IConversation con, Tel redirectedTel)
        {

            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                con.HandleCallEvent(new CallEventArgs(Tel.EMPTY, String.Empty, con.Called, String.Empty, con.SessionID, "redirected"));
                RemoveConversation(con);

                myPreferredDeviceManager.GetPreferredProvider().RedirectCall(con.SessionID, redirectedTel); 
            }
            else
            {
                Logger.UpdateLogFile("AddinConversationManager: Error: Redirect call attempted while Provider not in service");
            }
        }

        /// <summary>
        /// The conference leader holds the whole conference instead. A conversation without a
        /// session ID, or an unavailable provider, only produces a log entry.
        /// </summary>
        public void HoldCall(IConversation con)
        {
            if (activeConference != null && activeConference.IsLeaderConversation(con))
            {
                activeConference.HoldConference();
                return;
            }

            if (String.IsNullOrEmpty(con.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: Hold Call Attempted with a null or empty sessionID");
                return;
            }

            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().HoldCall(con.SessionID);
            }
            else
            {
                Logger.UpdateLogFile("AddinConversationManager: Error: Hold call attempted while Provider not in service");
            }
        }

        /// <summary>
        /// The conference leader resumes the whole conference instead. Otherwise the conversation
        /// may be activated at once, video on other calls is disabled, and the provider is asked to
        /// retrieve the session.
        /// </summary>
        public void RetrieveCall(IConversation con)
        {
            if (activeConference != null && activeConference.IsLeaderConversation(con))
            {
                activeConference.UnholdConference();
                return;
            }

            if (String.IsNullOrEmpty(con.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: Retrieve Call Attempted with a null or empty sessionID");
                return;
            }

            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                // Don't set the conversation active if the provider is the CS1K. Wait for the
                // webservice response to arrive first.
                if ((myConfigurationDataManager.SystemType != "CS1000") && (myPreferredDeviceManager.GetPreferredProvider().GetProviderType() != ProviderType.GetProviderType("iporest")) || myPreferredDeviceManager.GetPreferredProvider().GetProviderType() == ProviderType.GetProviderType("rest"))
                {
                    // The condition reads as (not CS1000 and not iporest) or rest. Examples:
                    // CS1000 with a rest provider activates at once; CS1000 with iporest waits for
                    // the provider's connected event to activate through
                    // UpdateActiveConversations.
                    ActivateConversation(con);
                }

                DisableAnyActiveVideoCalls();
                myPreferredDeviceManager.GetPreferredProvider().RetrieveCall(con.SessionID);
            }
            else
            {
                Logger.UpdateLogFile("AddinConversationManager: Error: Retrieve call attempted while Provider not in service");
            }
        }


        /// <summary>
        /// Ending a held call on a non-CS1000 system first tells the conversation and records the
        /// active call for retrieval. A conference leader ends the whole conference. Otherwise
        /// disconnecting is pushed and the provider ends the session, with a failed event when
        /// there is no session or the provider is unavailable.
        /// </summary>
        public void EndCall(IConversation con)
        {
            if (myConfigurationDataManager.SystemType != "CS1000" && con.State == "held")
            {
                con.HandleEndCallRequestedWhileHeld();// a release by us will not give us a release event due to the JoinCall etc. hence this call
                MarkActiveConversationForRetrievalOnHeldCallDisconnected(con);
            }

            if (activeConference != null && activeConference.IsLeaderConversation(con))
            {
                activeConference.EndConference();
                return;
            }

            // disconnecting is pushed before the session check, so even a failed end attempt
            // passes through that state first.
            con.HandleCallEvent(new CallEventArgs(Tel.EMPTY, String.Empty, con.Called, String.Empty, con.SessionID, "disconnecting"));

            if (String.IsNullOrEmpty(con.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: End Call Attempted with a null or empty sessionID");
                con.HandleCallEvent(new CallEventArgs(null, null, null, null, String.Empty, "failed", ConversationStateReasonText.GetReasonText("String_EndCallFailed")));

                return;
            }

            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().EndCall(con.SessionID);
            }
            else
            {
                Logger.UpdateLogFile("AddinConversationManager: Error: End call attempted while Provider not in service");
                con.HandleCallEvent(new CallEventArgs(null, null, null, null, con.SessionID, "failed", ConversationStateReasonText.GetReasonText("String_EndCallFailed")));
            }
        }

        /// <summary>
        /// Passes the denial code unchanged to the provider.
        /// AreAnyExistingConversationsActiveWithThisContact uses code 0 to decline an unanswered
        /// duplicate. When the provider is unavailable, only a log entry is written.
        /// </summary>
        public void IngoreCall(IConversation con, int denialCode)
        {
            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().IngoreCall(con.SessionID, denialCode);
            }
            else
            {
                Logger.UpdateLogFile("AddinConversationManager: Error: Ignore call attempted while Provider not in service");
            }
        }

        /// <summary>
        /// Records the current active conversation for retrieval once the held call finishes
        /// disconnecting. Nothing is recorded when the held call is itself active, nothing is
        /// active, or the active call is held. Example: B is held and A is active. Ending B stores
        /// B's session mapped to A, and A's running video is paused.
        /// </summary>
        private void MarkActiveConversationForRetrievalOnHeldCallDisconnected(IConversation heldConBeingDisconnected)
        {
            if (heldConBeingDisconnected == activeConversation || activeConversation == null)
            {
                return;
            }

            if (activeConversation.State == "held")
            {
                return;
            }

            lock (((ICollection)conversationsToBeRetrievedOnHeldSessionDisconnected).SyncRoot)
            {
                try
                {
                    // A second end request for the same held session replaces the mapped
                    // conversation and leaves its video alone; video is paused only on the first
                    // entry.
                    if (!conversationsToBeRetrievedOnHeldSessionDisconnected.ContainsKey(heldConBeingDisconnected.SessionID))
                    {
                        conversationsToBeRetrievedOnHeldSessionDisconnected.Add(heldConBeingDisconnected.SessionID, activeConversation);

                        // pause video because it will need to be restarted (new RTP session)
                        if (activeConversation.VideoControlViewModel != null && VideoControlModelState.IsVideoActive(activeConversation.VideoControlViewModel.State))
                        {
                            activeConversation.VideoControlViewModel.PauseVideoSession(false);
                        }
                    }
                    else
                    {
                        conversationsToBeRetrievedOnHeldSessionDisconnected[heldConBeingDisconnected.SessionID] = activeConversation;
                    }
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: MarkActiveConversationForRetrievalOnThisCallEnded exception ", e);
                }
            }
        }

        /// <summary>
        /// Consumes the retrieval entry for the disconnected session. The entry is removed whether
        /// or not it is used. The mapped conversation is retrieved only if it is held at this
        /// moment; otherwise its new state is only logged.
        /// </summary>
        private void RetrieveConversationsWaitingForHeldSessionDisconnected(CallEventArgs e)
        {
            if (conversationsToBeRetrievedOnHeldSessionDisconnected.Count > 0)
            {
                IConversation con;
                lock (((ICollection)conversationsToBeRetrievedOnHeldSessionDisconnected).SyncRoot)
                {
                    try
                    {
                        // Keys are session IDs, so an event for a session that was never recorded
                        // leaves the dictionary unchanged.
                        if (conversationsToBeRetrievedOnHeldSessionDisconnected.TryGetValue(e.SessionID, out con))
                        {
                            conversationsToBeRetrievedOnHeldSessionDisconnected.Remove(e.SessionID);
                            if (con.State == "held")
                            {
                                RetrieveCall(con);
                                Logger.Debug("AddinConversationManager: RetrieveConversationsWaitingForKeySessionDisconnect - Retrieving: " + con.SessionID);
                            }
                            else
                            {
                                Logger.Debug("AddinConversationManager: RetrieveConversationsWaitingForKeySessionDisconnect:  No need to retrieve conversation because state changed to " + con.State);
                            }
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("AddinConversationManager: RetrieveConversationsWaitingForKeySessionDisconnect exception ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Both sessions must exist. While no transfer is running, the transfer object is created
        /// first, and the provider request follows only when the provider is enabled and in
        /// service.
        /// </summary>
        public void TransferCall(IConversation con, IConversation toCon)
        {
            if (String.IsNullOrEmpty(con.SessionID) || String.IsNullOrEmpty(toCon.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: Transfer Call Attempted with a null or empty sessionID");
                return;
            }

            // (d12970) this is to avoid transferring call to a conversation in another transfer. Should not happen, only when user clicks fast.
            if (activeTransfer == null)
            {
                activeTransfer = new AddinTransfer(myBootstrapper, con, toCon); // This will create a transfer conversation and we update the .TransferToConversation of the conversation with the new con. In the callback of this we will define what action to take depending on the state of the transfered conversation. (in   activeTransfer.callStateUpdate()o

                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    myPreferredDeviceManager.GetPreferredProvider().TransferCall(con.SessionID, toCon.SessionID);
                }
            }
        }

        /// <summary>
        /// When the provider exposes the extend button, it extends the call and the EC500 manager
        /// records con's session. Otherwise only the request is logged. Nothing happens when the
        /// provider is unavailable.
        /// </summary>
        public void ExtendCall(IConversation conv)
        {
            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                if (myPreferredDeviceManager.GetPreferredProvider().IsSparkExtendCallButtonEnabled)
                {
                    Logger.Debug("AddinConversationManager: Extend Call invoked");
                    myPreferredDeviceManager.GetPreferredProvider().ExtendCall();

                    myBootstrapper.EC500Manager.ThisIsAnEC500Call(conv.SessionID);
                }
                else
                {
                    Logger.Debug("AddinConversationManager: Extend Call requested by user.  Extend Call feature button is not enabled in the SPARK AST FeatureList");
                }
            }
        }

        /// <summary>
        /// Adds a conversation to the running conference; without a session ID or a running
        /// conference, the request is only logged.
        /// </summary>
        public void JoinConference(IConversation conferencee)
        {
            if (String.IsNullOrEmpty(conferencee.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: Join Conference Call Attempted with a null or empty sessionID");
                return;
            }

            if (activeConference == null)
            {
                Logger.Debug("AddinConversationManager: Error: Join Conference Call Attempted when no conference ctive");
                return;
            }

            activeConference.AddToConference(conferencee);
        }

        /// <summary>
        /// Starts a conference with leaderCon and conferencee when none is running. Otherwise
        /// conferencee joins the existing one and leaderCon is not used.
        /// </summary>
        public void JoinConference(IConversation leaderCon, IConversation conferencee)
        {
            if (String.IsNullOrEmpty(leaderCon.SessionID) || String.IsNullOrEmpty(conferencee.SessionID))
            {
                Logger.Debug("AddinConversationManager: Error: Join Conference Call Attempted with a null or empty sessionID");
                return;
            }

            if (activeConference == null)
            {
                activeConference = new AddinConference(myBootstrapper, leaderCon, conferencee);
                activeConference.StartConference();
            }
            else
            {
                activeConference.AddToConference(conferencee);
            }
        }

        /// <summary>
        /// Asks the preferred provider to join con's session with JoinCall. A null conversation, an
        /// empty session or an unavailable provider ends the request without any change.
        /// </summary>
        public void takeControlOfEC500Call(IConversation con)
        {
            if (con != null)
            {
                if (String.IsNullOrEmpty(con.SessionID))
                {
                    Logger.Debug("AddinConversationManager: Error: EC500 retrieval Attempted with a null or empty sessionID");
                    return;
                }
            }
            else
            {
                Logger.Debug("AddinConversationManager: Error: EC500 retrieval Attempted with a null or empty conversation");
                return;
            }

            Logger.Debug("AddinConversationManager: The EC500 conversation to take control of is session id = " + con.SessionID);

            if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().JoinCall(con.SessionID);
            }
        }

        // Publish/ clear busy presence span.

        private void PublishPresenceBusyOnThePhone(IConversation con)
        {
            // Publishes busy presence only when publishing is enabled and it has not already been
            // published, so several overlapping calls publish it once. The flag is set under
            // presenceSetlock.
            Logger.Debug("AddinConversationManager: PublishPresenceBusyOnThePhone presencePublished=" + presencePublished);
            if (myConfigurationDataManager.PublishPresenceEnabled())
            {
                lock (presenceSetlock)
                {
                    if (!presencePublished)
                    {
                        myPresenceEventHandler.PublishPresenceBusyOnThePhone();
                    }
                    presencePublished = true;
                }
            }
        }

        private void ClearPresenceBusyOnThePhone(IConversation con)
        {
            // Restores pre-call presence only when busy was published and no other conversation is
            // still answering, connected, connecting, making a call or held while the provider is
            // in service. Example: A connected and B held; when A ends, B keeps presence busy.
            // With the provider out of service, other calls do not keep it busy.
            Logger.Debug("AddinConversationManager: ClearPresenceBusyOnThePhone presencePublished=" + presencePublished);
            if (myConfigurationDataManager.PublishPresenceEnabled())
            {
                lock (presenceSetlock)
                {
                    if (presencePublished == true)
                    {
                        foreach (IConversation aconversation in GetConversationsInACall())
                        {
                            if (con != aconversation)
                            {
                                if (aconversation.State == "answering" || aconversation.State == "connected" || aconversation.State == "connecting" || aconversation.State == "makingcall" || aconversation.State == "held")
                                {
                                    if (myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        myPresenceEventHandler.RestorePresenceToPreCallState();
                        presencePublished = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the session IDs of in-call conversations, each followed by a semicolon. Example:
        /// sessions a and b give "a;b;". With no calls an empty string is stored.
        /// </summary>
        public void SetCallStatusAtShutdown()
        {
            string value = string.Empty;
            foreach (IConversation c in this.GetConversationsInACall())
            {
                if (c != null)
                {
                    value = value + c.SessionID + ";";
                }
            }
            myConfigurationDataManager.SetCallsInACallAtShutdown(value);
        }

        /// <summary>
        /// Closes the manager to new calls, then sorts the in-call conversations. Alerting ones are
        /// terminated at once, ones without a session are logged and skipped, and the rest are
        /// recorded with their state and handed to the prompt-and-end logic. Returns what that
        /// logic reports, or false when there was nothing to handle.
        /// </summary>
        public bool HandleActiveCallsOnDisable()
        {
            bool terminateCallsOnDisable;

            lock (handleActiveCallsOnDisableLock)
            {
                Logger.Debug("AddinConversationManager: handle active calls.");
                rejectNewConversations = true;
                terminateCallsOnDisable = false;
                IList<IConversation> ongoingConversations = new List<IConversation>();
                conversationsBeingHandledDuringDisable = new StringStringDictionary();
                foreach (IConversation conv in GetConversationsInACall())
                {
                    if (conv != null)
                    {
                        // An unanswered incoming call is dropped without prompting the user about
                        // it.
                        if (conv.State == "alerting")
                        {
                            TerminateConversation(conv);
                        }
                        else if (String.IsNullOrEmpty(conv.SessionID))
                        {
                            Logger.UpdateLogFile("AddinConversationManager: HandleActiveCallsOnDisable - Conversation has invalid SessionID; state=" + conv.State + "\nparticipants=" + ((conv.Participants == null) ? String.Empty : conv.Participants.ToString()));
                        }
                        else
                        {
                            conversationsBeingHandledDuringDisable.Add(conv.SessionID, conv.State);
                            ongoingConversations.Add(conv);
                        }
                    }
                }

                if (ongoingConversations.Count > 0)
                {

                    terminateCallsOnDisable = HandleActiveCallsOnDisable(ongoingConversations);
                }

                // Every conversation that is in a call but not in the handled list is terminated.
                // That covers calls that arrived during the prompt and calls skipped above for
                // lacking a session ID.
                TerminateCallsReceivedDuringRestart(ongoingConversations);

                // Cleanup the conversationsBeingHandledDuringDisable
                conversationsBeingHandledDuringDisable.Clear();
            }
            return terminateCallsOnDisable;
        }

        /// <summary>
        /// Used for computer and telecommuter mode, where the user has no choice. Each call is
        /// ended and waited for, then removed with its window. The result is always true.
        /// </summary>
        protected bool HandleActiveComputerModeCallsOnDisable(IList<IConversation> ongoingConversations)
        {
            Logger.Debug("AddinConversationManager: Handle Active ComputerMode Calls On Disable.");
            // All active conversations will be ended
            suppressCallEvents = true;
            foreach (IConversation activeConversation in ongoingConversations)
            {
                EndConversationsOnDisable(activeConversation);
                CleanupConversationAndWindowOnDisable(activeConversation);
            }
            return true;
        }

        /// <summary>
        /// Yes ends every call and waits for each. Any other answer keeps the calls. In that case,
        /// when the native client is signed back in, the first conversation gets the disconnected
        /// notice and the flag turns true. Otherwise each disconnected call gets a notice and each
        /// live call a restore message. Every conversation is removed with its window afterwards.
        /// Returns true only through the signed-back path.
        /// </summary>
        protected bool HandleActivePhoneModeCallsOnDisable(IList<IConversation> ongoingConversations, MessageBoxResult choice)
        {
            Logger.Debug("AddinConversationManager: Handle Active PhoneMode Calls On Disable.");
            // All active conversations will be ended
            suppressCallEvents = true;
            bool conversationDisconnected = false;

            foreach (IConversation activeConversation in ongoingConversations)
            {
                // Yes is the only choice that ends calls, and it never sets
                // conversationDisconnected, so the result is false.
                if (choice == MessageBoxResult.Yes)
                {
                    EndConversationsOnDisable(activeConversation);
                    if (myCommunicator.IsClientSignBack() && activeConversation != null)
                    {
                        Logger.Debug("AddinConversationManager: HandleActiveCalls - checking if conversation window still exist when acknowlege terminate call after communicator is back up.");

                        if (!activeConversation.IsClientConversationWindowStillExist())
                        {
                            activeConversation.CallControlBar.dispose();
                        }
                    }
                }
                else if (myCommunicator.IsClientSignBack())
                {
                    // conversationDisconnected is set after the first conversation in this branch,
                    // so later conversations skip the notice.
                    if (activeConversation != null && activeConversation.State == "disconnected" && !conversationDisconnected)
                    {
                        // if the Add-in is restarted right after the other party disconnected the call
                        // but native client Call Control Bar window is NOT yet closed for some time
                        // A notification window will be shown to inform user that the call was disconnected by the far end
                        myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_CallWasDisconnected") + myLanguageManager.GetDisplayText("String_MocAddinRestart"));
                    }
                    Logger.Debug("AddinConversationManager: HandleActiveCalls - checking if conversation window still exist when communicator is back up.");
                    if (activeConversation != null && !activeConversation.IsClientConversationWindowStillExist())
                    {
                        activeConversation.CallControlBar.dispose();
                    }
                    conversationDisconnected = true;
                }
                else if (activeConversation != null && activeConversation.State == "disconnected" && !conversationDisconnected)
                {
                    myPopupManager.ShowInfoMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_CallWasDisconnected"));
                }
                else if (activeConversation != null && activeConversation.State != "disconnected" && !conversationDisconnected)
                {
                    // if the Add-in is restarted during a non-disonnected call
                    // A notification window will be shown to inform user that the call will be restored after restart
                    // the call will be restored in the PreferredDeviceManager.ProviderEnabledCallBack of the restarted instance
                    myBootstrapper.UserOptionsPaneManager.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_RestartCallRestore"), false);
                    // Waits 500 ms after posting the restore message, once for each conversation
                    // that reaches this branch, before that conversation is cleaned up.
                    System.Threading.Thread.Sleep(500);
                }

                CleanupConversationAndWindowOnDisable(activeConversation);
            }
            return conversationDisconnected;
        }

        /// <summary>
        /// Ends one call during sign-out. The conference leader ends the whole conference;
        /// otherwise the provider ends the session. It then waits for the state in the sign-out
        /// dictionary to leave the in-call states. Without a session ID, or with the provider
        /// unavailable, it pushes a failed event instead.
        /// </summary>
        private void EndConversationsOnDisable(IConversation activeConversation)
        {
            if (activeConversation != null)
            {
                if (String.IsNullOrEmpty(activeConversation.SessionID))
                {
                    activeConversation.HandleCallEvent(new CallEventArgs(null, null, null, null, String.Empty, "failed", ConversationStateReasonText.GetReasonText("String_EndCallFailed")));
                    return;
                }
                else if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    if (activeConference != null && activeConference.IsLeaderConversation(activeConversation))
                    {
                        activeConference.EndConference();
                    }
                    else
                    {
                        myPreferredDeviceManager.GetPreferredProvider().EndCall(activeConversation.SessionID);
                    }

                    // The loop checks every 100 ms for at most 2000 ms, so about 20 checks.
                    // HandleCallEventDuringDisable updates the state that ends the wait. After the
                    // timeout, the call is treated as ended anyway.
                    DateTime timeoutBeginTime = DateTime.Now;
                    while (AddinConversationState.isInACall(conversationsBeingHandledDuringDisable[activeConversation.SessionID]))
                    {
                        //Wait for two seconds
                        if ((DateTime.Now - timeoutBeginTime).TotalMilliseconds <= 2000)
                        {
                            Logger.Debug("AddinConversationManager: EndConversationsOnDisable: Waiting for current conversation to end before handling next call");
                            Thread.Sleep(100);
                        }
                        else
                        {
                            Logger.Debug("AddinConversationManager: EndConversationsOnDisable Error: Disconnected event not received from provider for conversation: " + activeConversation.SessionID + ".  Attempting to proceed with disable anyways.");
                            break;
                        }
                    }

                    // disconnected is pushed locally whether or not the provider confirmed it, so
                    // the cleanup that follows sees an ended call.
                    activeConversation.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, activeConversation.Called, string.Empty, activeConversation.SessionID, "disconnected"));
                }
                else
                {
                    Logger.UpdateLogFile("AddinConversationManager: Error: End call attempted while Provider not in service");
                    activeConversation.HandleCallEvent(new CallEventArgs(null, null, null, null, activeConversation.SessionID, "failed", ConversationStateReasonText.GetReasonText("String_EndCallFailed")));
                }
            }
        }

        /// <summary>
        /// Only sessions registered by the current sign-out pass are updated; events for other
        /// sessions leave the dictionary unchanged.
        /// </summary>
        public void HandleCallEventDuringDisable(AbstractEventArgs e)
        {
            if (conversationsBeingHandledDuringDisable.ContainsKey(e.SessionID))
            {
                conversationsBeingHandledDuringDisable[e.SessionID] = e.State;
            }
        }

        /// <summary>
        /// Removes the conversation, which also deactivates it, only when its native window still
        /// exists. It then closes that window and disposes a loaded call control bar. Failures are
        /// logged and swallowed, except OutOfMemoryException.
        /// </summary>
        private void CleanupConversationAndWindowOnDisable(IConversation activeConversation)
        {
            try
            {
                Logger.Debug("AddinConversationManager: CleanupConversationAndWindowOnDisable - checking if Add-in Conversation window still exists.");

                // If conversation window still exists in Microsoft Windows OS, then proceed with closing and cleanup

                if (activeConversation != null && activeConversation.IsClientConversationWindowStillExist())
                {

                    RemoveConversation(activeConversation);
                }

                if (activeConversation.IsClientConversationWindowStillExist())
                {
                    activeConversation.CloseClientConversationWindow();
                }

                if (activeConversation.CallControlBar != null && activeConversation.CallControlBar.IsCallControlBarLoaded)
                {
                    activeConversation.CallControlBar.dispose();
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("AddinConversationManager: Error closing conversation window.  Possibly because the window no longer exists. " + e.StackTrace);
            }
        }

        // Reorder the sequence of ongoingConversations
        // Put the activeConversation the first on the list, so actions taken follows ACM-Reject1KCalls-ProcessingSequenceRelatedbugfixes.
        protected IList<IConversation> ReorderOngoingConversations(IList<IConversation> ongoingConversations)
        {
            // Moves activeConversation to the front, in place, and returns the same list. Example:
            // [A, B, C] with C active becomes [C, A, B]. When the active conversation is absent or
            // already first, the order is unchanged.
            if (ongoingConversations.Count > 1)
            {
                for (int index = 0; index < ongoingConversations.Count; index++)
                {
                    if (ongoingConversations.ElementAt(index) == activeConversation)
                    {
                        if (index > 0)
                        {
                            IConversation swapConversation = ongoingConversations.ElementAt(index);
                            ongoingConversations.RemoveAt(index);
                            ongoingConversations.Insert(0, swapConversation);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return ongoingConversations;
        }

        /// <summary>
        /// Lets other code ignore call events while sign-out is ending calls. It becomes false
        /// again only when Enable runs.
        /// </summary>
        public bool SuppressCallEvents
        {
            get
            {
                return suppressCallEvents;
            }
        }

        private void TerminateCallsReceivedDuringRestart(IList<IConversation> previousOngoingConversations)
        {
            // These are calls that were received while the Add-in was restarting
            foreach (IConversation conv in GetConversationsInACall())
            {
                if (conv != null && !previousOngoingConversations.Contains(conv))
                {
                    TerminateConversation(conv);
                }
            }
        }

        /// <summary>
        /// Pushes disconnected onto the conversation. When a native window is attached, it also
        /// removes the conversation, closes and forgets the window, and disposes the call control
        /// bar.
        /// </summary>
        private void TerminateConversation(IConversation ongoingConversation)
        {
            Logger.Debug(LOGTAG + "TerminateCOnversation starts ");
            ongoingConversation.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, ongoingConversation.Called, string.Empty, ongoingConversation.SessionID, "disconnected"));
            if (!ongoingConversation.ClientConversationWindowIsNull)
            {
                RemoveConversation(ongoingConversation);
                ongoingConversation.CloseClientConversationWindow();
                ongoingConversation.SetClientConversationWindowToNull();
                ongoingConversation.CallControlBar.dispose();
            }
        }

        /// <summary>
        /// Moves a provider session from oldConversation to a conversation for the new remote
        /// number, for example after the far end changes. It reuses an idle conversation for that
        /// contact or creates one. If another live call with that contact exists, nothing moves and
        /// oldConversation is returned.
        /// </summary>
        public IConversation TransferSessionIDToNewConversation(IConversation oldConversation, Tel newNumber, string newState, bool forceHoldUnholdEvent, CallEventArgs eventToProcess)
        {
            IContact newContact = myContactManager.GetContact(newNumber);

            if (!AreAnyExistingConversationsActiveWithThisContact(oldConversation, newContact, true))
            {
                string oldSessionId = oldConversation.SessionID;
                // The old conversation gives up the session before the new one is looked up, so
                // session lookups afterwards find only the new conversation.
                oldConversation.SessionID = null;

                ContactDictionary newcontacts = new ContactDictionary();
                newcontacts.Add(newContact.SipUri, newContact);
                // Only a conversation that is not in a call is reused. Otherwise a new one is
                // created with the device type matching the new number.
                IConversation newConversation = FindAnExistingNonActiveConversationWithContacts(newcontacts);

                if (newConversation == null)
                {
                    newConversation = createConversation(newcontacts, newState, newContact.GetDeviceTypeByNumber(newNumber));
                }
                newConversation.SessionID = oldSessionId;
                newConversation.IsRemoteSession = eventToProcess.IsRemoteSessionEstablished;

                //This is due tothe fact that the when the call is put on hold,
                // the far end will send a caveo and in that case the conversation window
                // has already changed to the retrieved party
                if (forceHoldUnholdEvent)
                {
                    newConversation.ForceHoldUnholdRequest = true;
                    newConversation.ForceHoldUnholdSent = false;
                }

                // A new window will pick up the state when it is created. An existing window
                // receives the hold or unhold event immediately.
                if (newConversation.ClientConversationWindowIsNull)
                {
                    newConversation.CreateConversationWindow();
                }
                else
                {
                    // Process the hold or unhold event immediately
                    newConversation.HandleCallEvent(eventToProcess);
                }

                return newConversation;
            }
            else
            {
                Logger.Debug("AddinConversationManager: remoteParty changed to " + newNumber + ", however we are already in another call with " + newNumber + " so the conversation window cannot be updated...");
                return oldConversation;
            }
        }

        // Helper functions to manage conversations awaiting native windows
        public void MarkConversationWaitingForWindowCreation(IConversation con)
        {
            // Records the first time a conversation was marked; marking it again keeps the
            // original time, so the 5000 ms limit counts from the first mark.
            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                try
                {
                    if (!conversationsWaitingForNativeWindowCreation.ContainsKey(con))
                    {
                        conversationsWaitingForNativeWindowCreation.Add(con, DateTime.Now);
                    }
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: AddConversationWaitingForWindowCreation exception ", e);
                }
            }

            // The sweep runs at ApplicationIdle priority, when the UI thread is idle. By then the
            // new entry is far younger than 5000 ms, so the sweep removes only entries left over
            // from earlier marks.
            Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    RemoveConversationsWaitingTooLongForWindowCreation();
                })), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Removing a conversation that is not listed changes nothing. Errors, such as reading the
        /// participants of a conversation without them, are logged and swallowed, except
        /// OutOfMemoryException.
        /// </summary>
        public void UnmarkConversationWaitingForWindowCreation(IConversation con)
        {
            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                try
                {
                    Logger.Debug("AddinConversationManager: UnmarkConversationWaitingForWindowCreation: " + String.Join(",", con.Participants.Select(p => p.Key.Debug).ToArray()));
                    conversationsWaitingForNativeWindowCreation.Remove(con);
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug("AddinConversationManager: RemoveConversationWaitingForWindowCreation exception ", e);
                }
            }
        }

        /// <summary>
        /// Example: an entry marked at T is removed by a sweep that runs after T plus 5000 ms.
        /// Expired entries are collected first and unmarked after the enumeration ends, because a
        /// Dictionary throws when it is modified while being enumerated.
        /// </summary>
        private void RemoveConversationsWaitingTooLongForWindowCreation()
        {
            IList<IConversation> conversationThatTookToLongForWindChreation = new List<IConversation>();
            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                foreach (KeyValuePair<IConversation, DateTime> kvp in conversationsWaitingForNativeWindowCreation)
                {
                    //Wait for 5 seconds to find an appropriate window
                    if (DateTime.Now.Subtract(kvp.Value).TotalMilliseconds > 5000)
                    {
                        conversationThatTookToLongForWindChreation.Add(kvp.Key);
                    }
                }
            }

            foreach (IConversation conv in conversationThatTookToLongForWindChreation)
            {
                UnmarkConversationWaitingForWindowCreation(conv);
            }
        }

        /// <summary>
        /// Reads membership under the dictionary's lock, so it stays consistent with concurrent
        /// marking and sweeping.
        /// </summary>
        public bool IsConversationWaitingForWindowCreation(IConversation con)
        {
            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                if (conversationsWaitingForNativeWindowCreation.ContainsKey(con))
                {
                    return true;
                }
            }
            return false;
        }

        public Boolean IsConferenceConversation(String sessionID)
        {
            if (activeConference == null)
            {
                return false;
            }

            return activeConference.IsConferenceConversation(sessionID);
        }

        /// <summary>
        /// True when a different in-call conversation has exactly one participant and that
        /// participant is contact, matched by SIP URI.
        /// </summary>
        public bool IsInAnotherCallWithThisContact(IConversation con, IContact contact)
        {
            foreach (IConversation aconversation in GetConversationsInACall())
            {
                if (con != aconversation)
                {
                    // there is no need for the check of equality of participants to the contact 1:1; because we only deal with 1:1 conversations in this link method of the present Thinlineclient data structure
                    if ((aconversation.Participants.Count == 1) && aconversation.Participants.ContainsKey(contact.SipUri))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as IsInAnotherCallWithThisContact, with one exception. An alerting
        /// conversation with no native window does not count as active. When declineToastIfFound is
        /// set, that call is also declined with code 0.
        /// </summary>
        private bool AreAnyExistingConversationsActiveWithThisContact(IConversation con, IContact contact, Boolean declineToastIfFound)
        {
            foreach (IConversation aconversation in GetConversationsInACall())
            {
                if (con != aconversation)
                {
                    // there is no need for the check of equality of participants to the contact 1:1; because we only deal with 1:1 conversations in this link method of the present Thinlineclient data structure
                    if ((aconversation.Participants.Count == 1) && aconversation.Participants.ContainsKey(contact.SipUri))
                    {
                        // Returns false at the first such alerting match without looking at the
                        // remaining conversations.
                        if ((aconversation.State == "alerting") && aconversation.ClientConversationWindowIsNull)
                        {
                            if (declineToastIfFound)
                            {
                                IngoreCall(aconversation, 0);
                            }
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        // Returns an existing conversation instance matching the provided participant list
        // This is different than FindOpenConversation in that it only returns a match if the
        // conversation is idle, disconnected or alerting
        public IConversation FindAnExistingNonActiveConversationWithContacts(ContactDictionary contacts)
        {
            IConversation con = findAssociatedConversation(contacts);
            if ((con != null) && (!AddinConversationState.isInACall(con.State)))
            {
                return con;
            }
            return null;
        }

        /// <summary>
        /// A line counts as busy when a conversation with a session ID and an active call state is
        /// assigned that line type. MakeCall and AnswerCall use it to pick lines, and the
        /// PrimaryDNLimitation rule uses it to refuse calls.
        /// </summary>
        public bool IsCS1KLineBusy(CS1KLineType lType)
        {
            foreach (IConversation aconversation in conversations)
            {
                if ((aconversation.SessionID != null) && AddinConversationState.isInAnActiveCall(aconversation.State) && (aconversation.LineType == lType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the main window while sign-out runs. Computer and telecommuter modes only inform
        /// the user and end all calls. Other modes ask Yes or No, with a video-specific message
        /// when a call has video available but stopped or was started as a video call. The main
        /// window is hidden again at the end.
        /// </summary>
        public bool HandleActiveCallsOnDisable(IList<IConversation> ongoingConversations)
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Visibility = Visibility.Hidden;
            }

            bool conversationDisconnected;

            // These modes carry the audio on the computer, so the calls cannot survive sign-out,
            // and the user is offered only OK.
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer") ||
                myPreferredDeviceManager.PreferredProviderType == ProviderType.GetProviderType("telecommuter"))
            {
                conversationDisconnected = HandleActiveCallsOnDisableSignOutError(ongoingConversations);
            }
            else
            {

                //Activecalls on Disable sent to the Provider
                MessageBoxResult choice;
                bool videoInProgress = false;

                // Only conversations that are still in a call and were in the handled list are
                // checked for video.
                foreach (IConversation conv in GetConversationsInACall())
                {
                    if (conv != null && ongoingConversations.Contains(conv))
                    {
                        // check if video is in progress for an active call
                        if (conv.VideoControlViewModel != null && (VideoControlModelState.IsVideoAvailableStopped(conv.VideoControlViewModel.State) || conv.VideoCallFromPersona))
                        {
                            videoInProgress = true;
                        }
                    }
                }

                if (videoInProgress)
                {
                    choice = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_SignOutVideoInProgress") + "?", MessageBoxButton.YesNo);
                }
                else
                {
                    choice = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_SignOutTerminateCall"), MessageBoxButton.YesNo);
                }
                conversationDisconnected = HandleActivePhoneModeCallsOnDisable(ReorderOngoingConversations(ongoingConversations), choice);
            }

            if (Application.Current.MainWindow != null)
            {

                Application.Current.MainWindow.Hide();
            }

            return conversationDisconnected;
        }

        /// <summary>
        /// Shows an OK-only error dialog, then ends every ongoing call with the active one first,
        /// and always returns true.
        /// </summary>
        private bool HandleActiveCallsOnDisableSignOutError(IList<IConversation> ongoingConversations)
        {
            string content;
            // For the Chinese UI culture the two texts are joined without a space; in other
            // cultures a single space separates them.
            if (myLanguageManager.CurrentUICultureIsChinese)
                content = myLanguageManager.GetDisplayText("String_SignoutWithCall") + myLanguageManager.GetDisplayText("String_TerminateCall");
            else
                content = myLanguageManager.GetDisplayText("String_SignoutWithCall") + " " + myLanguageManager.GetDisplayText("String_TerminateCall");



            myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, content, MessageBoxButton.OK);

            // For ComputerMode, change active participant to be ended first to prevent 'Session already ended' error
            return HandleActiveComputerModeCallsOnDisable(ReorderOngoingConversations(ongoingConversations));
        }

        /// <summary>
        /// Passes the new video availability to every conversation while holding the list lock.
        /// </summary>
        public void HandleVideoStateChange(bool videoEnabled)
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (IConversation conv in conversations)
                {
                    conv.HandleVideoStateChange(videoEnabled);
                }
            }
        }

        /// <summary>
        /// Uses the active provider, unlike the call paths above, which check the preferred
        /// provider. It is false while the device manager or its active provider is missing.
        /// </summary>
        public bool ProviderInService
        {
            get
            {
                return myPreferredDeviceManager != null && myPreferredDeviceManager.ActiveProvider != null && myPreferredDeviceManager.ActiveProvider.ProviderInService;
            }
        }

        /// <summary>
        /// Handler for Tel.DiallingRulesChanged, subscribed in Enable. The rebuild is queued on the
        /// UI dispatcher at Normal priority.
        /// </summary>
        public void OnDiallingRulesChanged(EventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(((Action)(() =>
                {
                    HandleDiallingRulesChange();
                })), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Rebuilds each conversation's participants so that telephone numbers are resolved again
        /// under the new dialling rules. The old dictionary's SyncRoot is locked while the
        /// replacement is built, and the old dictionary is emptied afterwards.
        /// </summary>
        private void HandleDiallingRulesChange()
        {
            Logger.Debug("AddinConversationManager: HandleDiallingRulesChange - rebuild the conversation participant lists");
            if (conversations != null)
            {
                lock (((ICollection)conversations).SyncRoot)
                {
                    foreach (IConversation conv in conversations)
                    {
                        if (conv != null)
                        {
                            lock (((ICollection)conv.Participants).SyncRoot)
                            {
                                ContactDictionary oldParticipants = conv.Participants;
                                conv.Participants = new ContactDictionary();

                                foreach (AddinURI addinUri in oldParticipants.Keys)
                                {
                                    // Telephone URIs are cloned and resolved again through the
                                    // contact manager. Non-telephone URIs are copied across with
                                    // their existing contacts.
                                    if (addinUri.IsTel)
                                    {
                                        AddinURI number = AddinURI.Clone(addinUri);
                                        IContact thisContact = myContactManager.GetContact(number);
                                        // Resolution can map several numbers to one contact, so
                                        // duplicates are skipped; the user's own contact is
                                        // dropped. Example: two old numbers that now resolve to
                                        // the same contact leave a single participant.
                                        if (!conv.Participants.ContainsKey(thisContact.SipUri) && !thisContact.IsSelf)
                                        {
                                            conv.Participants.Add(thisContact.SipUri, thisContact);
                                        }
                                    }
                                    else if (!conv.Participants.ContainsKey(addinUri))
                                    {
                                        conv.Participants.Add(addinUri, oldParticipants[addinUri]);
                                    }
                                }

                                oldParticipants.Clear();
                                oldParticipants = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
