/*
 * Keeps the add-in's own conversation objects in step with the Lync client's native conversations
 * and windows. Enable queues a pass over the native conversations that already exist onto the WPF
 * dispatcher and subscribes to ConversationAdded and ConversationRemoved. Each added native
 * conversation is matched first by native conversation (waiting list, then tracked list), then by
 * participant set, and a new add-in conversation is built only when nothing matches. Participant
 * events reconcile the add-in participant list with the native one; in conference sessions a
 * removal either re-adds the party as an audio conference contact or feeds a one-shot 3 second
 * timer that shows a single warning. The right-click flow first fills RightClickParticipants
 * through GetContactInfo and then reads it in GetConversationFromContactInfo, while
 * rightClickConversationCreated is a flag that several handlers set and
 * IsRightClickConversationCreated reads and clears.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Collections;
using System.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using Framework;
using System.Timers;
using System.Windows.Threading;

namespace LyncAddin
{
    public class LyncAddinConversationManager : AddinConversationManager
    {
        private const string LOGTAG = "LyncAddinConversationManager: ";
        /// <summary>
        /// Null until the NativeConversationManager setter runs; subscribing and the
        /// existing-window pass both do nothing while it is null.
        /// </summary>
        private Microsoft.Lync.Model.Conversation.ConversationManager myNativeConversationManager;

        /// <summary>
        /// Guards rightClickConversationCreated, which is written from event handlers and read
        /// through IsRightClickConversationCreated.
        /// </summary>
        private object rightClickConversationLock = new object();
        /// <summary>
        /// Set to true whenever a conversation is built from a native window or a tracked
        /// conversation's participants change; IsRightClickConversationCreated clears it when it
        /// reports true.
        /// </summary>
        private bool rightClickConversationCreated;
        /// <summary>
        /// Device type of the last callee that resolved in AddCalleeToRightClickParticipants, so
        /// with several callees the last one found wins; GetConversationFromContactInfo copies it
        /// onto the conversation it returns.
        /// </summary>
        private string RightClickedPhoneType = null;

        /// <summary>
        /// Contacts from the most recent GetContactInfo call, keyed by SIP URI; null until that
        /// method has run once.
        /// </summary>
        private ContactDictionary RightClickParticipants = null;

        //used to warn when multiple participants have been removed from a call, e.g. during a batch disconnect
        private System.Timers.Timer participantRemovalWaitTimer = null;
        /// <summary>
        /// Guards the removal timer and, inside the timer callback, the removal count.
        /// </summary>
        private object participantRemovaWaitTimerLock = new object();
        /// <summary>
        /// Counts conference removals seen since the pending timer started; the timer callback
        /// resets it to zero.
        /// </summary>
        private int numberOfParticipantsBeingRemoved = 0;

        /// <summary>
        /// Only stores the bootstrapper and its presence handler; the native conversation manager
        /// is assigned later through NativeConversationManager.
        /// </summary>
        public LyncAddinConversationManager(IBootstrapper bootstrapper)
        {
            myBootstrapper = bootstrapper;
            myPresenceEventHandler = bootstrapper.PresenceEventHandler;
        }

        public Microsoft.Lync.Model.Conversation.ConversationManager NativeConversationManager
        {
            get { return myNativeConversationManager; }
            set { myNativeConversationManager = value; }
        }

        /// <summary>
        /// Rebuilds the right-click participant set from the given callee URIs. Any exception other
        /// than OutOfMemoryException is logged and swallowed, so RightClickParticipants may end up
        /// holding only the callees resolved before the failure. For example, three URIs of which
        /// one cannot be resolved give a dictionary of two, and the count above one is logged as a
        /// conference case.
        /// </summary>
        public void GetContactInfo(List<AddinURI> calleeList)
        {
            try
            {
                Logger.Debug(LOGTAG + "GetContactInfo - " +  AddinURI.getStringAddinURIList(calleeList));

                // A fresh dictionary on each call keeps contacts from an earlier right-click out
                // of the lookup.
                RightClickParticipants = new ContactDictionary();
                AddCalleeToRightClickParticipants(calleeList);

                if (RightClickParticipants.Count > 1)
                {
                    //Lync-AD required
                    Logger.Debug(LOGTAG + "GetContactInfo - Lync-Addin is in the conference call.");
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "Exception: ", ex);
            }
        }

        /// <summary>
        /// Resolves each URI through the contact manager; URIs that give no contact are logged and
        /// skipped rather than failing the whole list.
        /// </summary>
        private void AddCalleeToRightClickParticipants(List<AddinURI> calleeList)
        {
            IContact callee;

            foreach (AddinURI ad in calleeList)
            {
                Logger.Debug(LOGTAG + "AddCalleeToRightClickParticipants - fetch contact for: " + ad.Debug);
                callee = myContactManager.GetContact(ad);

                if (callee != null)
                {
                    // Overwritten on every resolved callee, which is why only the last one's
                    // device type is kept.
                    RightClickedPhoneType = callee.GetDeviceTypeByHierarchy();
                    RightClickParticipants.Add(callee.SipUri, callee);
                }
                else
                {
                    Logger.Debug(LOGTAG + "AddCalleeToRightClickParticipants - ObtainNativeContact for user: " + ad.Debug + " failed.");                    
                }
            }
        }

        /// <summary>
        /// Looks up an existing conversation whose participants match RightClickParticipants. A
        /// match is returned only when it has exactly one participant, and then it is stamped with
        /// the stored phone type. A match with three participants gives null, as does no match at
        /// all.
        /// </summary>
        public IConversation GetConversationFromContactInfo()
        {            
            IConversation con = findAssociatedConversation(RightClickParticipants);

            if (con != null)
            {
                if (con.Participants.Count != 1)
                    return null;
                else
                    con.CalledPhoneType = this.RightClickedPhoneType;
            }

            return con;
        }

        /// <summary>
        /// Test-and-clear under the lock: after one creation, two calls in a row return true and
        /// then false, so each creation is reported only once.
        /// </summary>
        public 
            
            bool IsRightClickConversationCreated()
        {
            lock (rightClickConversationLock)
            {
                if (rightClickConversationCreated)
                {
                    rightClickConversationCreated = false;
                    return true;
                }
                else
                    return false;
            }
        }        

        /// <summary>
        /// Builds an add-in conversation for an incoming call and registers it. The call is dropped
        /// with only a log line while rejectNewConversations is set. CallDirection is assigned only
        /// after HandleCallEvent and AddConversation have run.
        /// </summary>
        public override void CreateIncomingConversation(CallEventArgs e, ContactDictionary contacts)
        {          

            if (rejectNewConversations)
            {
                Logger.Debug(LOGTAG + "Received incoming conversation while Disabling - the call will not be presented");
                return;
            }

            LyncAddinConversation con = new LyncAddinConversation(contacts, myBootstrapper);

            con.HandleCallEvent(e);

            AddConversation(con);

            Logger.Debug(LOGTAG + "Incoming Conversation created " + contacts.ToString());

            con.CallDirection = AddinConversation.CallingDirection.IncomingCall;
        }

        /// <summary>
        /// Outgoing path: the conversation starts from the given state and destination phone type
        /// and has no native window attached yet. The caller gets the registered instance.
        /// </summary>
        public override IConversation createConversation(ContactDictionary contacts, String state, String destinationPhoneType)
        {
            LyncAddinConversation con = new LyncAddinConversation(contacts,state, destinationPhoneType, myBootstrapper);
            AddConversation(con);

            Logger.Debug(LOGTAG + "Conversation created " + contacts.ToString());

            return con;
        }     

        /// <summary>
        /// Used when a native conversation has no matching add-in conversation. If the window or
        /// its conversation is null, this logs and returns without registering anything or setting
        /// the right-click flag.
        /// </summary>
        private void createConversation(ConversationWindow window, ContactDictionary participants)
        {
            if (window == null || window.Conversation == null)
            {
                Logger.Debug(LOGTAG + "createConversation: native  window or converation null");

                return;
            }

            LyncAddinConversation con = new LyncAddinConversation(window, participants, myBootstrapper);

            AddConversation(con);

            Logger.Debug(LOGTAG + "Conversation created " + getStringParticipantList(window.Conversation.Participants));

            // Setting the flag here lets IsRightClickConversationCreated report that a
            // window-driven conversation now exists.
            lock (rightClickConversationLock)
            {
                this.rightClickConversationCreated = true;
            }
        }        

        /// <summary>
        /// Linear search of the tracked conversations under the list's SyncRoot, matching by Equals
        /// on the native conversation. The not-found log runs after the lock has been released.
        /// </summary>
        private LyncAddinConversation findAssociatedConversation(Microsoft.Lync.Model.Conversation.Conversation conToFind)
        {
            lock (((ICollection)conversations).SyncRoot)
            {
                foreach (LyncAddinConversation conversation in conversations)
                {
                    if (conversation != null && conversation.NativeConversation != null && conversation.NativeConversation.Equals(conToFind))
                    {
                        Logger.Debug(LOGTAG + "findAssociatedConversation: Associated conversation found: " + conversation.Participants.ToString());
                        return conversation;
                    }
                }
            }

            Logger.Debug(LOGTAG + "findAssoiciatedConversation: Associated conversation not found: " + getStringParticipantList(conToFind.Participants));
            return null;
        }

        /// <summary>
        /// Produces a string such as "uri1;uri2;" with a trailing separator, or a fixed message for
        /// an empty list; it is used only for logging.
        /// </summary>
        private String getStringParticipantList(IList<Microsoft.Lync.Model.Conversation.Participant> contacts)
        {
            StringBuilder sb = new StringBuilder();

            if (contacts.Count == 0)
            {
                return "The contact list is empty.";
            }

            foreach (Microsoft.Lync.Model.Conversation.Participant participant in contacts)
            {
                sb.Append(participant.Contact.Uri + ";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Conversations still waiting for their native window are checked first. On a miss the
        /// search falls back to the tracked list, so a conversation in either collection is found.
        /// </summary>
        private LyncAddinConversation findConversationWaitingForWindowCreation(Microsoft.Lync.Model.Conversation.Conversation conToFind)
        {
            lock (((ICollection)conversationsWaitingForNativeWindowCreation).SyncRoot)
            {
                foreach (LyncAddinConversation conversation in conversationsWaitingForNativeWindowCreation.Keys)
                {
                    if (conversation != null && conversation.NativeConversation != null && conversation.NativeConversation.Equals(conToFind))
                    {
                        Logger.Debug(LOGTAG + "findConversationWaitingForWindowCreation: Associated conversation found: " + conversation.Participants.ToString());
                        return conversation;
                    }
                }
            }

            Logger.Debug(LOGTAG + "findConversationWaitingForWindowCreation: Associated conversation not found in waiting list - searching list of conversations.");
            return findAssociatedConversation(conToFind);
        }

        /// <summary>
        /// The native event can arrive off the UI thread, so the work is queued to the WPF
        /// dispatcher at Send priority. BeginInvoke returns at once, so this handler finishes
        /// before the conversation is processed.
        /// </summary>
        private void myConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            Logger.Debug(LOGTAG + "myConversationManager_ConversationAdded - Submit OnConversationAddedTask to Main Queue.");

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                OnConversationAddedTask(sender, e);
            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// Brings the add-in conversation in line with the native participant list when someone
        /// joins. Audio conference pseudo contacts are not added. The flag is set for any tracked
        /// conversation, and exceptions other than OutOfMemoryException are logged and swallowed.
        /// </summary>
        private void Conversation_ParticipantAdded(object sender, ParticipantCollectionChangedEventArgs e)
        {
            try
            {
                LyncAddinConversation conversation = (LyncAddinConversation)findAssociatedConversation(e.Participant.Conversation);
                if (conversation != null)
                {
                    Logger.Debug(LOGTAG + "Conversation_ParticipantAdded, associated conversation found.");
                    // Skips URIs containing "@" plus the lowercased localized audio conference
                    // text, which is the form of the contacts that Conversation_ParticipantRemoved
                    // re-adds natively. Contains is case-sensitive, so only lowercase matches are
                    // skipped.
                    if (!(e.Participant.Contact.Uri.Contains("@" + myBootstrapper.LanguageManager.GetDisplayText("String_AudioConference").ToLower())))
                    {
                        AddinURI addinURI = AddinURI.Create(e.Participant.Contact.Uri);
                        IContact contactUser = myContactManager.GetContact(addinURI);

                        conversation.AddParticipant(contactUser);

                        //If participant were removed from the conference call, the removal events can be triggered IN DIFFERENT SEQUENCE
                        //To cover the scenario where the last removal event is triggered firstly followed by the other removal events

                        if (!base.IsConferenceConversation(conversation.SessionID) && e.Participant.Conversation.Participants.Count == 2 && (conversation.Participants.Count + 1) > e.Participant.Conversation.Participants.Count)
                        {
                            // Removal is deferred to a second loop so that Participants.Values is
                            // not changed while it is being enumerated.
                            List<IContact> participantsGonnaBeRemoved = new List<IContact>();

                            //Remapping Lync AD
                            foreach (IContact iContact in conversation.Participants.Values)
                            {
                                // The local user is never marked for removal, even when absent
                                // from the native list.
                                if (!iContact.IsSelf)
                                {
                                    bool foundInNativeConversation = false;

                                    foreach (Participant nativeParticipant in e.Participant.Conversation.Participants)
                                    {
                                        if (iContact.SipUri.IntelligentEquals(nativeParticipant.Contact.Uri))
                                        {
                                            Logger.Debug(LOGTAG + "Lookup Contact: " + "found " + iContact.Name + " in Lync conversation");
                                            foundInNativeConversation = true;
                                            break;
                                        }
                                    }

                                    if (!foundInNativeConversation)
                                    {
                                        Logger.Debug(LOGTAG + "Lookup Contact: " + "not found " + iContact.Name + " in Lync conversation");
                                        participantsGonnaBeRemoved.Add(iContact);
                                    }
                                }
                            }


                            foreach (IContact iContact in participantsGonnaBeRemoved)
                            {
                                conversation.RemoveParticipant(iContact);
                            }
                        }
                    }

                    // Set for every tracked conversation, including when the joiner was an audio
                    // conference pseudo contact.
                    lock (rightClickConversationLock)
                    {
                        this.rightClickConversationCreated = true;
                    }
                }
                else
                {
                    Logger.Debug(LOGTAG + "Conversation_ParticipantAdded, no associated conversation found.");
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.UpdateLogFile(LOGTAG + "Exception when handling add participant " + ex);
            }
        }

        /// <summary>
        /// Reacts to a participant leaving, but only while the client window for the conversation
        /// still exists, and under the participant collection's SyncRoot. A non-self contact is
        /// dropped when the conversation is not in a call. Conference sessions without an IM
        /// session re-add the party as an audio conference contact once. Conference sessions with
        /// an IM session count the removal for the batched warning.
        /// </summary>
        private void Conversation_ParticipantRemoved(object sender, ParticipantCollectionChangedEventArgs e)
        {
            try
            {
                LyncAddinConversation conversation = (LyncAddinConversation)findAssociatedConversation(e.Participant.Conversation);                

                if (conversation != null)
                {
                    Logger.Debug(LOGTAG + "Conversation_ParticipantRemoved, associated conversation found.");
                    AddinURI addinURI = AddinURI.Create(e.Participant.Contact.Uri);
                    IContact contactUser = myContactManager.GetContact(addinURI);

                    lock (((ICollection)conversation.Participants).SyncRoot)
                    {
                        if (conversation.IsClientConversationWindowStillExist())
                        {
                            //As some participants may already been removed from the conversation by default, i.e. Add-In will not allow spoofing ...
                            //If participant is disconnected, or ended without ever connected, we want to remove it from the conversation
                            if (conversation.State != null && !AddinConversationState.isInACall(conversation.State))
                            {

                                if (!contactUser.IsSelf)
                                {
                                    conversation.RemoveParticipant(contactUser);
                                }

                            }

                            if (conversation.SessionID != null)
                            {
                                // Recovering from a click to call action, in this case we have a SIP one to one conversation
                                // OR having a conference call with people gone ...                                

                                if (this.IsConferenceConversation(conversation.SessionID) && !conversation.CheckIMSession())
                                {
                                    // Builds a lowercase name of the form "<part before
                                    // @>@<localized audio conference text>". For example, a
                                    // friendly name whose part before "@" is "Ann" becomes "ann@"
                                    // plus that text. It falls back to the localized unknown text
                                    // when the contact has no Name, and an "@" at position 0 is
                                    // not cut because IndexOf must be above zero.
                                    string audioConfExtECString = myBootstrapper.LanguageManager.GetDisplayText("String_Unknown");
                                    if (contactUser.Name != null)
                                    {
                                        audioConfExtECString = contactUser.SipUri.FriendlyName;
                                        if (audioConfExtECString.IndexOf("@") > 0)
                                        {
                                            audioConfExtECString = audioConfExtECString.Substring(0, audioConfExtECString.IndexOf("@"));
                                        }                                        
                                    }
                                    audioConfExtECString += "@" + myBootstrapper.LanguageManager.GetDisplayText("String_AudioConference");
                                    audioConfExtECString = audioConfExtECString.ToLower();

                                    SipURI temp = new SipURI(audioConfExtECString);
                                    IContact audioConf = myContactManager.BuildContactFromSip(temp);

                                    // Casts to LyncAddinContact, so the contact manager must
                                    // return that type; when no native contact is attached, the
                                    // client manager is asked to obtain one.
                                    Microsoft.Lync.Model.Contact nativeConferenceContact = ((LyncAddinContact)audioConf).NativeContact;

                                    if (nativeConferenceContact == null)
                                    {
                                        nativeConferenceContact = ((LyncClientManager)myCommunicator).ObtainNativeContact(audioConf.SipUri);
                                    }

                                    if (nativeConferenceContact != null)
                                    {
                                        // Each audio conference string is re-added at most once
                                        // per conversation. A second removal of the same party
                                        // only logs.
                                        if (!conversation.HasParticipantAlreadyBeenReadded(audioConfExtECString))
                                        {

                                            conversation.NativeConversation.AddParticipant(nativeConferenceContact);

                                            //When we re-add the participant, the removal event will be triggered again...this tag helps us to skip the repeated participant removal                                        
                                            conversation.AddParticipantToReaddedList(audioConfExtECString);

                                            // Show warning message to user
                                            
                                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                myPopupManager.ShowWarningMsg(null, contactUser.Name + myBootstrapper.LanguageManager.GetDisplayText("String_NamedParticipantRemoval"));
                                            }), DispatcherPriority.Send);
                                        }
                                        else
                                        {
                                            Logger.Debug(LOGTAG + "Participant " + audioConfExtECString + " has already been removed from this conversation before, this will no longer be re-added to the participant list.");

                                        }

                                    }


                                }
                                else if (this.IsConferenceConversation(conversation.SessionID) && conversation.CheckIMSession())
                                {
                                    //Conference AD 
                                    numberOfParticipantsBeingRemoved++;

                                    // Only the first call while no timer is pending creates one;
                                    // later removals just raise the count.
                                    StartParticipantRemovalWaitTimer();
                                }
                            }

                        }
                    }

                    lock (rightClickConversationLock)
                    {
                        this.rightClickConversationCreated = true;
                    }
                }
                else
                {
                    Logger.Debug(LOGTAG + "Conversation_ParticipantRemoved, no associated conversation found.");
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.UpdateLogFile(LOGTAG + "Exception when handling remove participant " + ex);
            }
        }

        /// <summary>
        /// Creates a one-shot 3000 ms timer only if none is pending, so all removals inside that
        /// window share a single warning. AutoReset false stops the timer from refiring on its own.
        /// </summary>
        public void StartParticipantRemovalWaitTimer()
        {
            lock (participantRemovaWaitTimerLock)
            {
                if (participantRemovalWaitTimer == null)
                {
                    //Starts another 3 second timer to show warning message
                    participantRemovalWaitTimer = new System.Timers.Timer(3000);

                    if (participantRemovalWaitTimer != null)
                    {
                        //Set to only fire once, not to auto reset or restart
                        participantRemovalWaitTimer.AutoReset = false;
                        participantRemovalWaitTimer.Elapsed += new ElapsedEventHandler(ParticipantRemovalWarningEvent);
                        participantRemovalWaitTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread when the 3 seconds pass. It picks the multiple-removal message
        /// when more than one removal was counted, for example 3 removals giving the multiple
        /// message and 1 giving the single one. It then resets the count and drops the timer so the
        /// next removal starts a fresh window.
        /// </summary>
        private void ParticipantRemovalWarningEvent(Object source, ElapsedEventArgs e)
        {
            lock (participantRemovaWaitTimerLock)
            {
                if (numberOfParticipantsBeingRemoved > 1)
                {
                    // Show warning message to user
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        myPopupManager.ShowWarningMsg(null, myBootstrapper.LanguageManager.GetDisplayText("String_MultipleParticipantRemoval"));
                    }), DispatcherPriority.Send);

                }
                else
                {
                    // Show warning message to user
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        myPopupManager.ShowWarningMsg(null, myBootstrapper.LanguageManager.GetDisplayText("String_SingleParticipantRemoval"));
                    }), DispatcherPriority.Send);
                }

                //clean up the timer and count
                numberOfParticipantsBeingRemoved = 0;

                participantRemovalWaitTimer.Stop();
                // Removing a new delegate works because delegates compare equal when their target
                // and method match.
                participantRemovalWaitTimer.Elapsed -= new ElapsedEventHandler(ParticipantRemovalWarningEvent);
                // Nulling the field is what lets StartParticipantRemovalWaitTimer create the next
                // timer.
                participantRemovalWaitTimer = null;
            }

        }

        /// <summary>
        /// True only when the add-in conversation has a native conversation that the native manager
        /// still lists.
        /// </summary>
        public bool IsAssociatedNativeConversationExisting(LyncAddinConversation con)
        {
            if (con.NativeConversation == null)
                return false;

            return myNativeConversationManager.Conversations.Contains(con.NativeConversation);
        }         

        /// <summary>
        /// Only conversations that arrive through ConversationAdded get participant handlers
        /// attached here, after matching has run. Conversations picked up in
        /// CreateConversationsForExistingWindows use the other overload and are not subscribed.
        /// </summary>
        private void OnConversationAddedTask(Object sender, ConversationManagerEventArgs e)
        {
            OnConversationAddedTask(e.Conversation);

            e.Conversation.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(this.Conversation_ParticipantAdded);
            e.Conversation.ParticipantRemoved += new EventHandler<ParticipantCollectionChangedEventArgs>(this.Conversation_ParticipantRemoved);
        }

        /// <summary>
        /// Attaches the native window to the right add-in conversation. A conversation waiting for
        /// a window, or already tracked by native conversation, gets the window directly. Otherwise
        /// a match is sought by participant set. When nothing matches, a new conversation is built.
        /// </summary>
        private void OnConversationAddedTask(Microsoft.Lync.Model.Conversation.Conversation con)
        {
            try
            {
                Logger.Debug(LOGTAG + "OnConversationAddedTask - fetch associated conversation for list of contacts.");

                LyncAddinConversation conversation = findConversationWaitingForWindowCreation(con);
                ConversationWindow window = LyncClient.GetAutomation().GetConversationWindow(con);

                if (conversation != null)
                {
                    conversation.AddLyncWindow(window);
                }
                else
                {
                    ContactDictionary contacts = GetParticipants(con.Participants);
                    conversation = (LyncAddinConversation)this.findAssociatedConversation(contacts);

                    if (conversation != null)
                    {
                        // When the participant match already owns a different window, that window
                        // is attached again and the new duplicate is closed.
                        if (conversation.NativeConversationWindow != null && conversation.NativeConversationWindow != window)
                        {
                            conversation.AddLyncWindow(conversation.NativeConversationWindow);
                            window.Close();
                        }
                        else
                        {
                            // While the add-in conversation is closing through XClickClosing, a
                            // newly opened native window is closed instead of attached.
                            if (!conversation.XClickClosing)
                            {
                                conversation.AddLyncWindow(window);
                            }
                            else
                            {
                                window.Close();
                            }
                        }
                    }
                    else
                    {
                        // Cleared first, so the flag ends up true only if createConversation
                        // actually builds a conversation; it stays false when the window was null.
                        rightClickConversationCreated = false;
                        Logger.Debug(LOGTAG + "OnConversationAddedTask - creating conversation object.");
                        createConversation(window, contacts);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.UpdateLogFile(LOGTAG + "Exception when window created " + ex);
            }
        }        

        /// <summary>
        /// Turns native participants into a contact dictionary, leaving out the local user and any
        /// empty URI. When a participant's URI is tel but resolves to a contact keyed by SIP, a
        /// tel-based contact is built instead, so that participant is keyed by the tel number.
        /// Unresolved URIs are skipped.
        /// </summary>
        public ContactDictionary GetParticipants(IList<Microsoft.Lync.Model.Conversation.Participant> participants)
        {            
            ContactDictionary conversationParticipants = new ContactDictionary();
            
            foreach (Microsoft.Lync.Model.Conversation.Participant participant in participants)
            {
                if (!participant.IsSelf)
                {
                    IContact contact = null;
                    AddinURI sipURI = AddinURI.Create(participant.Contact.Uri);
                    if (!AddinURI.IsNullOrEmpty(sipURI))
                    {
                        contact = myContactManager.GetContact(sipURI);
                        if (sipURI.IsTel && contact != null && contact.SipUri.IsSip)
                            contact = myContactManager.BuildContactFromTel((Tel)sipURI);

                        if (contact != null)
                            conversationParticipants.Add(contact.SipUri, contact);
                    }
                }
            }

            return conversationParticipants;
        }

        /// <summary>
        /// The lookup runs on the event thread, but cleanup is queued to the dispatcher. The
        /// participant handlers are detached right away so that a removed conversation no longer
        /// reaches Conversation_ParticipantAdded or Conversation_ParticipantRemoved.
        /// </summary>
        private void myConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {   
            Logger.UpdateLogFile(LOGTAG + "myConversationManager_ConversationRemoved: " + "Handle conversation window destroyed event");
            LyncAddinConversation con = (LyncAddinConversation)findAssociatedConversation(e.Conversation);

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                HandleWindowCloseEvent(con);
            }), DispatcherPriority.Send);


            e.Conversation.ParticipantAdded -= new EventHandler<ParticipantCollectionChangedEventArgs>(this.Conversation_ParticipantAdded);
            e.Conversation.ParticipantRemoved -= new EventHandler<ParticipantCollectionChangedEventArgs>(this.Conversation_ParticipantRemoved);
        }
                             
        /// <summary>
        /// Null conversations, ones whose window is already null, and ones already being cleaned up
        /// are ignored. The in-process flag is set and the window reference is cleared before
        /// cleanup, so a repeated close event does not run it twice.
        /// </summary>
        private void HandleWindowCloseEvent(LyncAddinConversation con)
        {         
            if (con != null && !con.ClientConversationWindowIsNull && !con.RespondToMOCWindowDestroiedInProcess)
            {
                con.RespondToMOCWindowDestroiedInProcess = true;
                con.SetClientConversationWindowToNull();
                Logger.UpdateLogFile(LOGTAG + "HandleWindowCloseEvent: " + "Associated conversation found. Start cleaning up conversation");
                con.HandleWindowCloseEvent();
            }
        }

        /// <summary>
        /// Queues the existing-conversation pass to the dispatcher, subscribes to native events,
        /// and then returns the base result. Because the pass is queued, it runs after the
        /// subscription is in place.
        /// </summary>
        public override bool Enable()
        {
            Logger.Debug(LOGTAG + "Enable");

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                CreateConversationsForExistingWindows();
            }), DispatcherPriority.Send);

            SubscribeToConversationEvents();

            return base.Enable();
        }

        /// <summary>
        /// Detaches the native conversation events before handing over to the base Disable.
        /// </summary>
        public override bool Disable()
        {
            Logger.Debug(LOGTAG + "Disable");

            UnSubscribeToConversationEvents();

            return base.Disable();
        }

        /// <summary>
        /// Runs the added-conversation path for every native conversation that already exists, then
        /// calls SetIMSessionOnAllSessions once they are all processed.
        /// </summary>
        private void CreateConversationsForExistingWindows()
        {
            if (myNativeConversationManager != null)
            {
                foreach (Microsoft.Lync.Model.Conversation.Conversation con in myNativeConversationManager.Conversations)
                {
                    OnConversationAddedTask(con);
                }

                //IM conferencing hack for lync - here because client opens existing windows for ad              
                this.SetIMSessionOnAllSessions();
            }
        }

        /// <summary>
        /// Skipped when no native manager has been assigned, so Enable before assignment listens to
        /// nothing.
        /// </summary>
        private void SubscribeToConversationEvents()
        {
            if (myNativeConversationManager != null)
            {
                myNativeConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(myConversationManager_ConversationAdded);
                myNativeConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(myConversationManager_ConversationRemoved);
            }
        }

        /// <summary>
        /// Mirrors SubscribeToConversationEvents; the new delegates match the subscribed ones by
        /// target and method.
        /// </summary>
        private void UnSubscribeToConversationEvents()
        {
            myNativeConversationManager.ConversationAdded -= new EventHandler<ConversationManagerEventArgs>(myConversationManager_ConversationAdded);
            myNativeConversationManager.ConversationRemoved -= new EventHandler<ConversationManagerEventArgs>(myConversationManager_ConversationRemoved);
        }

        /// <summary>
        /// Overridden to do nothing, so active calls are left as they are on restart.
        /// </summary>
        public override void HandleActiveCallsOnRestart()
        {
            //Ignore call ending when call info box restarts
            return;
        }

    }
}
