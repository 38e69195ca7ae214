/*
 * Runs a multi-party conference through the preferred provider. StartConference asks the provider
 * for a conference, and the conferenceCreated event stores its id. Conversations in
 * waitingToJoinConversations are then invited one at a time. Each invite records
 * joiningConversation and starts a one-shot five-second timer. A matching conferenceJoined or
 * joinConferenceFailed event stops the timer and invites the next conversation, and if neither
 * arrives the timer injects a failure. Joined parties become participants of the leader
 * conversation, call events are filtered or held back, and every event is processed under
 * stateLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Framework
{
    public class AddinConference : IConference
    {
        private const string LOGTAG = "AddinConference: ";

        /// <summary>
        /// The conversation that stands for the whole conference; joined parties are added to it as
        /// participants, and handleConferenceJoined may replace it with another conversation.
        /// </summary>
        protected IConversation leaderConversation;

        /// <summary>
        /// Conversation whose join request is in flight; addWaitingPartiesToConference sets it,
        /// join success or failure clears it, and the timer checks it to decide whether to inject a
        /// failure.
        /// </summary>
        protected IConversation joiningConversation;

        protected IConversationManager myAddinConversationManager;

        protected PreferredDeviceManager myPreferredDeviceManager;

        protected IBootstrapper myBootstrapper;

        protected ICallEventHandler myCallEventHandler;

        private string conferenceId;

        /// <summary>
        /// Session the provider reports as the conference's established leg; when it differs from
        /// the leader's session after a join, the leader is moved or renamed to match.
        /// </summary>
        protected string pendingLeaderSessionId;

        /// <summary>
        /// Latest disconnected call event, held back instead of forwarded; only
        /// CleanUpJoinConferenceFailed replays it.
        /// </summary>
        protected CallEventArgs deferredDisconnect;

        /// <summary>
        /// Connected event for a session still waiting to join; it is replayed to the leader after
        /// a join if its session matches the leader's.
        /// </summary>
        protected CallEventArgs deferredConnect;

        private bool conferenceEnded;

        /// <summary>
        /// Counts conferenceJoined events that passed the session check, the leader's included;
        /// unhold needs three or more, and a failed join closes a conference with one or fewer.
        /// </summary>
        protected int parties;

        /// <summary>
        /// Queue of conversations still to be invited; only its head is invited at a time, and
        /// entries leave it on join success or failure.
        /// </summary>
        protected List<IConversation> waitingToJoinConversations = new List<IConversation>();

        /// <summary>
        /// Taken by the conference commands and by call and conference event processing so state
        /// changes don't interleave.
        /// </summary>
        protected object stateLock = new object();

        /// <summary>
        /// Join timeout of 5000 ms; the constructor turns AutoReset off so it fires once per Start.
        /// </summary>
        private Timer conferenceJoinTimer = new Timer(5000.0);

        public bool ConferenceEnded
        {
            get
            {
                return conferenceEnded;
            }
            set
            {
                conferenceEnded = value;
            }
        }

        public AddinConference(IBootstrapper bootstrapper, IConversation leaderConversation, IConversation toCon)
        {
            myBootstrapper = bootstrapper;
            myAddinConversationManager = myBootstrapper.ConversationManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myCallEventHandler = myBootstrapper.CallEventHandler;
            // Both parties are queued before leaderConversation is assigned, so the null-leader
            // check in addToWaitingConversations lets the leader itself into the queue, first,
            // making it the first session invited once the conference exists.
            addToWaitingConversations(leaderConversation);
            addToWaitingConversations(toCon);
            this.leaderConversation = leaderConversation;
            conferenceJoinTimer.AutoReset = false;
            conferenceJoinTimer.Stop();
            conferenceJoinTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        /// <summary>
        /// Null until a conferenceCreated event stores an id.
        /// </summary>
        public string GetConferenceId()
        {
            if (conferenceId != null)
            {
                return conferenceId;
            }
            return null;
        }

        public string GetConferenceLeaderConversationId()
        {
            if (leaderConversation.SessionID != null)
            {
                return leaderConversation.SessionID;
            }
            return null;
        }

        /// <summary>
        /// Sends a create request only while no id is stored; the id arrives later through
        /// conferenceCreated, so repeated calls before that event each send a request.
        /// </summary>
        public void StartConference()
        {
            lock (stateLock)
            {
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    if (!conferenceStarted())
                    {
                        myPreferredDeviceManager.GetPreferredProvider().CreateConference();
                    }
                }
                else
                {
                    Logger.UpdateLogFile("AddinConference: Error: StartConference call attempted while Provider not in service");
                }
            }
        }

        /// <summary>
        /// End, hold and unhold share one pattern: they act only when the provider is enabled and
        /// in service and a conference id exists; with the provider unavailable they log, and
        /// without an id they do nothing.
        /// </summary>
        public void EndConference()
        {
            lock (stateLock)
            {
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    if (conferenceStarted())
                    {
                        myPreferredDeviceManager.GetPreferredProvider().EndConference(conferenceId, leaderConversation.SessionID);
                    }
                }
                else
                {
                    Logger.UpdateLogFile("AddinConference: Error: EndConference call attempted while Provider not in service");
                }
            }
        }

        public void HoldConference()
        {
            lock (stateLock)
            {
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    if (conferenceStarted())
                    {
                        myPreferredDeviceManager.GetPreferredProvider().HoldConference(conferenceId);
                    }
                }
                else
                {
                    Logger.UpdateLogFile("AddinConference: Error: HoldConference call attempted while Provider not in service");
                }
            }
        }

        public void UnholdConference()
        {
            lock (stateLock)
            {
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    if (conferenceStarted())
                    {
                        myPreferredDeviceManager.GetPreferredProvider().UnholdConference(conferenceId);
                    }
                }
                else
                {
                    Logger.UpdateLogFile("AddinConference: Error: UnholdConference call attempted while Provider not in service");
                }
            }
        }

        /// <summary>
        /// Queues the conversation and, once the conference exists, invites the head of the queue,
        /// which may be an earlier entry rather than the one just added.
        /// </summary>
        public void AddToConference(IConversation conferencee)
        {
            lock (stateLock)
            {
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    addToWaitingConversations(conferencee);
                    if (conferenceStarted())
                    {
                        addWaitingPartiesToConference();
                    }
                }
                else
                {
                    Logger.UpdateLogFile("AddinConference: Error: AddToConference call attempted while Provider not in service");
                }
            }
        }

        private bool conferenceStarted()
        {
            return !string.IsNullOrEmpty(conferenceId);
        }

        /// <summary>
        /// Skips null, the current leader and conversations already queued, so each conversation is
        /// queued at most once.
        /// </summary>
        private void addToWaitingConversations(IConversation con)
        {
            if (con != null && con != leaderConversation && !waitingToJoinConversations.Contains(con))
            {
                waitingToJoinConversations.Add(con);
            }
        }

        /// <summary>
        /// Logs and swallows every exception except OutOfMemoryException, so a failing handler
        /// doesn't reach the caller.
        /// </summary>
        public void HandleCallEvent(CallEventArgs e)
        {
            try
            {
                Logger.UpdateLogFile("AddinConference.HandleCallEvent for sessionID: " + e.SessionID + " event: " + e.State);
                processCallStateChange(e);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug("AddinConference: AddinConference.HandleCallEvent Exception: ", ex);
            }
        }

        /// <summary>
        /// Disconnected and connected states get special handling; every other state, or a null
        /// state, goes straight to the matching conversation.
        /// </summary>
        private void processCallStateChange(CallEventArgs e)
        {
            lock (stateLock)
            {
                string state = e.State;
                if (state != null)
                {
                    switch (state)
                    {
                        case "disconnected":
                            handleConversationDisconnected(e);
                            return;
                        case "connected":
                            handleConversationConnected(e);
                            return;
                    }
                }
                proxyEventToConversation(e);
            }
        }

        private void handleConversationDisconnected(CallEventArgs e)
        {
            // Only the most recent disconnect is kept; an earlier one is overwritten.
            deferredDisconnect = e;
        }

        private void handleConversationConnected(CallEventArgs e)
        {
            // A connect for a session still in the queue is held until that session's join
            // completes.
            if (IsWaitingToJoinConference(e.SessionID))
            {
                deferredConnect = e;
            }
            else
            {
                proxyEventToConversation(e);
            }
        }

        private void proxyEventToConversation(CallEventArgs e)
        {
            // Events for sessions that are neither the leader's nor queued are dropped.
            IConversation conversation = findConversationBySessionId(e.SessionID);
            if (conversation != null)
            {
                conversation.HandleCallEvent(e);
            }
        }

        public void HandleConferenceEvent(ConferenceEventArgs e)
        {
            try
            {
                Logger.UpdateLogFile("AddinConference.HandleConferenceEvent for conferenceID: " + e.ConferenceID + " event: " + e.State);
                // Creation events are accepted before any id is stored because they are what
                // supply the id; all other events must carry this conference's id.
                if (conferenceIdIsValid(e) || e.State == "conferenceCreated" || e.State == "createConferenceFailed")
                {
                    processConferenceStateChange(e);
                }
                else
                {
                    Logger.UpdateLogFile("AddinConference.HandleConferenceEvent recieved for another conferenceID: " + e.ConferenceID + " event: " + e.State + "(our conferenceID is " + ConferenceId + ")");
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug("AddinConference.HandleCallEvent Exception: ", ex);
            }
        }

        private void processConferenceStateChange(ConferenceEventArgs e)
        {
            // Runs outside stateLock. If an id is already stored and the event names a different
            // conference, that conference is ended. Example: with ConferenceId C1, a
            // conferenceCreated event for C2 ends C2, and handleConferenceCreated then ignores it
            // because an id is set.
            if (ConferenceId != null && e.ConferenceID != null && e.ConferenceID != ConferenceId && myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().EndConference(e.ConferenceID, e.SessionID);
            }
            lock (stateLock)
            {
                string state = e.State;
                if (state != null)
                {
                    switch (state)
                    {
                        case "conferenceCreated":
                            handleConferenceCreated(e);
                            return;
                        case "conferenceJoined":
                            handleConferenceJoined(e);
                            return;
                        case "conferenceEnded":
                            handleConferenceEnded(e);
                            return;
                        case "establishedEvent":
                            handleEstablishedEvent(e);
                            return;
                        case "joinConferenceFailed":
                            handleJoinConferenceFailed(e);
                            return;
                        case "createConferenceFailed":
                            handleCreateConferenceFailed(e);
                            return;
                        case "endConferenceFailed":
                            handleEndConferenceFailed(e);
                            return;
                        case "conferenceUnoldFailed":
                            handleUnholdConferenceFailed(e);
                            return;
                        case "conferenceHoldFailed":
                            handleHoldConferenceFailed(e);
                            return;
                        case "conferenceHeld":
                            handleConferenceHeldEvent(e);
                            return;
                        case "conferenceUnheld":
                            handleConferenceUnheldEvent(e);
                            return;
                        // sessionUpdate and any unlisted state change nothing.
                        case "sessionUpdate":
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Held and unheld events push the new state to the leader as a synthetic call event and
        /// then record it with the provider for this conference id.
        /// </summary>
        private void handleConferenceHeldEvent(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: handleConferenceHeldEvent: " + e.SessionID);
            leaderConversation.HandleCallEvent(new CallEventArgs(null, null, null, null, leaderConversation.SessionID, "held"));
            myPreferredDeviceManager.GetPreferredProvider().SetConferenceHeldStates(conferenceId, "held");
        }

        private void handleConferenceUnheldEvent(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: handleConferenceUnheldEvent for session: " + e.SessionID);
            leaderConversation.HandleCallEvent(new CallEventArgs(null, null, null, null, leaderConversation.SessionID, "connected"));
            myPreferredDeviceManager.GetPreferredProvider().SetConferenceHeldStates(conferenceId, "connected");
        }

        private void handleEstablishedEvent(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: Pending Leader Session is " + e.SessionID);
            // Stored even when no unhold follows; handleConferenceJoined compares it with the
            // leader's session.
            pendingLeaderSessionId = e.SessionID;
            // Unholds only when the established session is the leader's, at least three parties
            // have joined and the leader is held. UnholdConference takes stateLock again, which
            // works because C# locks are re-entrant on the same thread.
            if (pendingLeaderSessionId.Equals(leaderConversation.SessionID) && parties >= 3 && leaderConversation.State.Equals("held"))
            {
                Logger.Debug("AddinConference: Trying to revert the conference to an unheld state " + e.SessionID);
                UnholdConference();
            }
        }

        private void handleConferenceEnded(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: handleConferenceEnded for session: " + e.SessionID);
            leaderConversation.HandleCallEvent(new CallEventArgs(null, null, null, null, leaderConversation.SessionID, "disconnected"));
            conferenceEnded = true;
            // A running timer means a join is in flight, so ActiveConference stays set;
            // CleanUpJoinConferenceFailed clears it later by checking conferenceEnded.
            if (!conferenceJoinTimer.Enabled)
            {
                myAddinConversationManager.ActiveConference = null;
            }
        }

        private void handleConferenceCreated(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: handleConferenceCreated for session: " + e.SessionID);
            // Only the first creation is taken. Storing the id then invites the head of the queue,
            // normally the leader.
            if (!conferenceStarted())
            {
                conferenceId = e.ConferenceID;
                addWaitingPartiesToConference();
            }
        }

        private void handleConferenceJoined(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: handleConferenceJoined for session: " + e.SessionID);
            IConversation conversation = findConversationBySessionId(e.SessionID);
            if (conversation != null)
            {
                // A join for any conversation other than the one invited is logged and otherwise
                // ignored: the party count and next invite are skipped and the timer keeps
                // running.
                if (joiningConversation != conversation)
                {
                    Logger.Debug("AddinConference: ERROR: Recieved join confirmation for session " + conversation.SessionID + ", expected session " + joiningConversation.SessionID);
                    return;
                }
                joiningConversation = null;
                conferenceJoinTimer.Stop();
                // The leader's own join only leaves the queue and sets the pending leader to the
                // leader's session, so later joins take the plain path unless an establishedEvent
                // changes it.
                if (conversation == leaderConversation)
                {
                    waitingToJoinConversations.Remove(conversation);
                    pendingLeaderSessionId = leaderConversation.SessionID;
                }
                else
                {
                    try
                    {
                        Logger.Debug("AddinConference: Adding: " + conversation.Participants.First().Value + " to conversation " + leaderConversation.SessionID);
                        // The joined conversation's first participant is added to the leader; a
                        // failure here is logged and join handling continues.
                        leaderConversation.AddConferenceParticipant(conversation.Participants.First().Value);
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("AddinConference: ERROR: adding contact to conference " + ex.StackTrace);
                    }
                    // When the established session differs from the leader's, the leader follows
                    // it. Example: leader A, pending B; if B just joined, B takes over A's window
                    // and becomes leader while A gets a disconnected event; if C joined instead,
                    // the leader is renamed to B and C gets a disconnected event.
                    if (leaderConversation.SessionID != pendingLeaderSessionId)
                    {
                        if (conversation.SessionID == pendingLeaderSessionId)
                        {
                            Logger.Debug("AddinConference: Transfering conference from session " + leaderConversation.SessionID + " to session " + pendingLeaderSessionId);
                            IConversation conversation2 = findConversationBySessionId(pendingLeaderSessionId);
                            conversation2.MoveToThisWindow(leaderConversation);
                            leaderConversation.HandleCallEvent(new CallEventArgs(null, null, null, null, leaderConversation.SessionID, "disconnected"));
                            leaderConversation = conversation2;
                        }
                        else
                        {
                            leaderConversation.SessionID = pendingLeaderSessionId;
                            conversation.HandleCallEvent(new CallEventArgs(null, null, null, null, conversation.SessionID, "disconnected"));
                        }
                    }
                    else
                    {
                        // Otherwise the joined conversation gets a disconnected event, its
                        // participant now being part of the leader.
                        conversation.HandleCallEvent(new CallEventArgs(null, null, null, null, conversation.SessionID, "disconnected"));
                    }
                    // Replays a held-back connect once the leader's session is the one it named,
                    // which can become true right after a rename or transfer.
                    if (deferredConnect != null && deferredConnect.SessionID == leaderConversation.SessionID)
                    {
                        Logger.Debug("AddinConference: Sending Deferred Connect");
                        leaderConversation.HandleCallEvent(deferredConnect);
                    }
                    waitingToJoinConversations.Remove(conversation);
                }
            }
            else
            {
                Logger.Debug("AddinConference: Unable to find conversation with sessionID: " + e.SessionID + " waiting to join conference " + e.ConferenceID + " to report state " + e.State);
            }
            // Counts the join even when the session wasn't found, then invites the next queued
            // conversation.
            parties++;
            addWaitingPartiesToConference();
        }

        private void handleJoinConferenceFailed(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: handleJoinConferenceFailed for session: " + e.SessionID);
            IConversation conversation = findConversationBySessionId(e.SessionID);
            if (conversation != null)
            {
                // Cleanup runs only for the conversation actually being joined, but the reporting
                // conversation leaves the queue either way.
                if (joiningConversation != conversation)
                {
                    Logger.Debug("AddinConference: ERROR: Recieved join confirmation for session " + conversation.SessionID + ", expected session " + joiningConversation.SessionID);
                }
                else
                {
                    Logger.Debug("AddinConference: Failed to add session " + conversation.SessionID + " to conference. Cleaning up");
                    CleanUpJoinConferenceFailed();
                }
                waitingToJoinConversations.Remove(conversation);
            }
            else
            {
                Logger.Debug("AddinConference: Unable to find conversation with sessionID: " + e.SessionID + " waiting to join conference " + e.ConferenceID + " to report state " + e.State);
            }
            // Moves on to the next queued conversation whether or not cleanup ran.
            addWaitingPartiesToConference();
        }

        /// <summary>
        /// Resets the in-flight join and flushes held work: the deferred disconnect is forwarded
        /// and the manager's delayed session is ended. An ended conference is then released, and
        /// one with one party or fewer first removes the leader from the provider's conference.
        /// </summary>
        private void CleanUpJoinConferenceFailed()
        {
            joiningConversation = null;
            conferenceJoinTimer.Stop();
            if (deferredDisconnect != null)
            {
                proxyEventToConversation(deferredDisconnect);
            }
            if (myAddinConversationManager.DelayedSessionId != null && myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                myPreferredDeviceManager.GetPreferredProvider().EndCall(myAddinConversationManager.DelayedSessionId);
            }
            if (conferenceEnded)
            {
                Logger.Debug("AddinConference: Closing ended conference");
                myAddinConversationManager.ActiveConference = null;
            }
            else if (parties <= 1)
            {
                Logger.Debug("AddinConference: Closing single party conference");
                if (myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    myPreferredDeviceManager.GetPreferredProvider().RemoveFromConference(leaderConversation.SessionID, ConferenceId);
                }
                myAddinConversationManager.ActiveConference = null;
            }
        }

        /// <summary>
        /// Creation, end, hold and unhold failures are only logged; no state changes.
        /// </summary>
        private void handleCreateConferenceFailed(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: Unable to create Conference. ConferenceEventArgs = " + e.ToString());
        }

        private void handleEndConferenceFailed(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: Unable to end Conference " + e.ConferenceID);
        }

        private void handleHoldConferenceFailed(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: Unable to hold Conference " + e.ConferenceID);
        }

        private void handleUnholdConferenceFailed(ConferenceEventArgs e)
        {
            Logger.Debug("AddinConference: Unable to unhold Conference " + e.ConferenceID);
        }

        public string ConferenceId
        {
            get
            {
                return conferenceId;
            }
            set
            {
                conferenceId = value;
            }
        }

        public IConversation LeaderConversation
        {
            get
            {
                return leaderConversation;
            }
            set
            {
                leaderConversation = value;
            }
        }

        public bool IsConferenceConversation(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return false;
            }
            // A session counts as part of the conference only while it is the leader's or still
            // queued; joined non-leader sessions leave the queue and stop counting.
            return sessionId == leaderConversation.SessionID || IsWaitingToJoinConference(sessionId);
        }

        public bool IsWaitingToJoinConference(string sessionId)
        {
            foreach (IConversation waitingToJoinConversation in waitingToJoinConversations)
            {
                if (sessionId == waitingToJoinConversation.SessionID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsLeaderConversation(IConversation con)
        {
            return con == leaderConversation;
        }

        private bool conferenceIdIsValid(ConferenceEventArgs e)
        {
            // False whenever no id is stored yet, whatever the event carries.
            return !string.IsNullOrEmpty(conferenceId) && conferenceId.Equals(e.ConferenceID);
        }

        /// <summary>
        /// Checks the leader first, then the queue; conversations that have joined and left the
        /// queue aren't found.
        /// </summary>
        private IConversation findConversationBySessionId(string sessionId)
        {
            if (sessionId == leaderConversation.SessionID)
            {
                return leaderConversation;
            }
            foreach (IConversation waitingToJoinConversation in waitingToJoinConversations)
            {
                if (sessionId == waitingToJoinConversation.SessionID)
                {
                    return waitingToJoinConversation;
                }
            }
            return null;
        }

        private void addWaitingPartiesToConference()
        {
            // Does nothing until an id exists or while the queue is empty; otherwise invites only
            // the head, so the queue drains one join at a time through the join handlers.
            if (!string.IsNullOrEmpty(conferenceId) && waitingToJoinConversations.Count > 0)
            {
                IConversation conversation = waitingToJoinConversations.First();
                if (conversation != null)
                {
                    Logger.Debug("AddinConference: Inviting session " + conversation.SessionID + " to the conference");
                    myPreferredDeviceManager.GetPreferredProvider().JoinToConference(conversation.SessionID, conferenceId);
                    joiningConversation = conversation;
                    conferenceJoinTimer.Start();
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread, as no SynchronizingObject is set. With a join in flight
        /// it injects joinConferenceFailed for that session so the normal failure path cleans up;
        /// otherwise it ends the delayed session if there is one and the provider is available.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (joiningConversation != null)
            {
                Logger.Debug("AddinConference: Timer popped for conference session" + joiningConversation.SessionID + " injecting failure event");
                myCallEventHandler.HandleCallEvent(new ConferenceEventArgs(conferenceId, joiningConversation.SessionID, "joinConferenceFailed"));
                return;
            }
            if (myAddinConversationManager.DelayedSessionId != null && myPreferredDeviceManager.ProviderEnabled && myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
            {
                Logger.Debug("AddinConference: Timer popped for conference session ending sesssion " + myAddinConversationManager.DelayedSessionId);
                myPreferredDeviceManager.GetPreferredProvider().EndCall(myAddinConversationManager.DelayedSessionId);
                return;
            }
            Logger.Debug("AddinConference: Timer popped for conference session no delayed session events found");
        }

        /// <summary>
        /// A new delegate for the same method and instance equals the one added in the constructor,
        /// so this removes that subscription.
        /// </summary>
        public void CleanUp()
        {
            if (conferenceJoinTimer != null)
            {
                conferenceJoinTimer.Elapsed -= new ElapsedEventHandler(OnTimedEvent);
            }
        }
    }
}
