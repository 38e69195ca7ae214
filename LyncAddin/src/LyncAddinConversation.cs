using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using Microsoft.Lync.Model.Conversation;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// This class represents a Lync conversation
    /// </summary>
    public class LyncAddinConversation : AddinConversation
    {
        const string LOGTAG = "LyncAddinConversation: ";
        /// <summary>
        /// The native Lync conversation
        /// </summary>
        private Conversation myNativeConversation = null;
        /// <summary>
        /// The native Lync conversation window
        /// </summary>
        private ConversationWindow myNativeConversationWind = null;
        /// <summary>
        /// The presence manager used for presence lookups
        /// </summary>
        private LyncPresenceManager myPresenceManager;
        /// <summary>
        /// The video control model
        /// </summary>
        private VideoControlModel videoModel;

        public LyncAddinConversation()
        {
        }

        /// <summary>
        /// Constructor to build a conversation with Lync window resource
        /// </summary>
        /// <param name="window">The lync window resource</param>
        /// <param name="contacts">Participants of this conversation</param>
        public LyncAddinConversation(ConversationWindow window, ContactDictionary contacts,
            IBootstrapper bootstrapper)
        {
            // The window must be stored before anything reads the conversation from it, because
            // the conversation is taken from the window on the next line.
            myNativeConversationWind = window;
            myNativeConversation = window.Conversation;
            myPresenceManager = (LyncPresenceManager) bootstrapper.PresenceEventHandler;

            // Subscribing needs myNativeConversation, so this call must stay after the
            // conversation is assigned.
            SubscribeForInstantMessageEvents();
            participants = contacts;

            // The conversation starts in the "idle" state; the window already exists, so no
            // creation is pending.
            InitializeCommunicatorConversation(bootstrapper, "idle");
            // The handler is built after InitializeCommunicatorConversation because it receives
            // myBootstrapper, which that call is expected to set.
            ccbarSystemStateChangeHandler = new LyncCCBarStateChangeHandler(this, myBootstrapper);
        }

        /// <summary>
        /// Constructor to build a conversation without Lync window resource
        /// </summary>
        /// <param name="contacts">Participants of this conversation</param>
        public LyncAddinConversation(ContactDictionary contacts, IBootstrapper bootstrapper)
        {
            // No native window or conversation is attached here, so
            // SubscribeForInstantMessageEvents is not called; it would read a null conversation.
            myPresenceManager = (LyncPresenceManager) bootstrapper.PresenceEventHandler;
            participants = contacts;
            
            InitializeCommunicatorConversation(bootstrapper, "idle");
            ccbarSystemStateChangeHandler = new LyncCCBarStateChangeHandler(this, myBootstrapper);
        }

        /// <summary>
        /// Constructor to build a conversation without Lync window resource
        /// </summary>
        /// <param name="contacts">Participants of this conversation</param>
        /// <param name="state">state value to be used</param>
        /// <param name="destinationType">Initial destination type for the address range matching purpose</param>
        public LyncAddinConversation(ContactDictionary contacts,
                                 string state, string destinationType,
                                 IBootstrapper bootstrapper)
        {
            myPresenceManager = (LyncPresenceManager) bootstrapper.PresenceEventHandler;
            participants = contacts;
            // The destination type is passed on for address range matching by the base class.
            InitializeCommunicatorConversation(bootstrapper, state, destinationType);
            ccbarSystemStateChangeHandler = new LyncCCBarStateChangeHandler(this, myBootstrapper);
        }

        /// <summary>
        /// This property indicates the AddinConversation, which can be accessed by the ccbar.  The set method
        /// is included for unit test purposes.
        /// </summary>
        public override VideoControlModel VideoControlViewModel
        {
            get
            {
                return videoModel;
            }
            set
            {
                videoModel = value;
            }
        }
        /// <summary>
        /// This property retrieves the window's HWND
        /// </summary>
        public override int ClientConversationWindowHWND
        {
            get
            {
                // Unlike the size and position getters, this one has no null check, so it throws
                // when no native window is attached.
                return myNativeConversationWind.Handle.ToInt32();
            }
        }
        /// <summary>
        /// This property retrieves the conversation window's width.  Set method is included for unit test
        /// usage.
        /// </summary>
        public override int ClientConversationWindowWidth
        {
            get
            {
                // A missing window reports zero rather than throwing; the height, top and left
                // getters follow the same rule.
                return (myNativeConversationWind == null) ? 0 : myNativeConversationWind.Width;
            }
            set
            {
            }
        }
        /// <summary>
        /// This property retrieves the conversation window's height.  Set method is included for unit test
        /// usage.
        /// </summary>
        public override int ClientConversationWindowHeight
        {
            get
            {
                return (myNativeConversationWind == null) ? 0 : myNativeConversationWind.Height;
            }
            set
            {
            }
        }
        /// <summary>
        /// This property retrieves the conversation window's top postion.  Set method is included for unit test
        /// usage.
        /// </summary>
        public override int ClientConversationWindowTop
        {
            get
            {
                return (myNativeConversationWind == null) ? 0 : myNativeConversationWind.Top;
            }
            set
            {
            }
        }
        /// <summary>
        /// This property retrieves the conversation window's left position.  Set method is 
        /// provided for unit test usage.
        /// </summary>
        public override int ClientConversationWindowLeft
        {
            get
            {
                return (myNativeConversationWind == null) ? 0 : myNativeConversationWind.Left;
            }
            set
            {
            }
        }
        /// <summary>
        /// Closes the native conversation window.
        /// </summary>
        public override void CloseClientConversationWindow()
        {
            if (myNativeConversationWind != null)
            {
                Logger.Debug(LOGTAG + "Close native conversation window.");
                myNativeConversationWind.Close();
            }
        }
        /// <summary>
        /// Determines whether the client conversation window is null.
        /// </summary>
        public override bool ClientConversationWindowIsNull
        {
            get
            {
                return (myNativeConversationWind == null);
            }   
        }
        /// <summary>
        /// Sets the native conversation window to null.  Since CloseClientConversationWindow 
        /// calls the native conversation window's close method, the native conversation window
        /// gets a closed event.
        /// </summary>
        public override void SetClientConversationWindowToNull()
        {
            Logger.Debug(LOGTAG + "Set client conversation window to null");
            // Only the reference is dropped; the native window is not closed here.
            myNativeConversationWind = null;
        }
        /// <summary>
        /// This method does the important job of creating the Lync conversation window through 
        /// the native API.  Note the callback that will be invoked when the window has been 
        /// created on the UI thread by the Lync automation.  Also, note that resources like
        /// the native conversation (myNativeConversation)
        /// and native conversation window (myNativeConversationWind) will be become available
        /// as part of the callback.
        /// </summary>
        public override void CreateConversationWindow()
        {
            // Without participants there is nothing to start a conversation with, so no creation
            // is marked as pending.
            if (participants == null || participants.Count == 0)
            {
                Logger.Debug(LOGTAG + "Participants is null or zero, no conversationwindow will be created.");
                return;
            }
            // A second request while one is still pending is ignored, so only one native window is
            // started per conversation.
            if (myAddinConversationManager.IsConversationWaitingForWindowCreation(this))
            {
                return;
            }
            // The pending mark is cleared either by CreateConversationWindowFailCleanup or by
            // AddLyncWindow when the window arrives.
            myAddinConversationManager.MarkConversationWaitingForWindowCreation(this);
            String[] participantsToBeAdded = new String[participants.Count];
            for (int i = 0; i < participants.Count; i++)
            {
                participantsToBeAdded[i] = participants.Values.ElementAt(i).SipUri.Uri;
            }

            // A single phone-number participant is rewritten into the form the native client
            // displays instead of its raw URI.
            if ((participants.Count == 1) && (participants.Values.ElementAt(0)).SipUri.IsTel)
            {
                // Make sure the phone number was not in international format
                Tel myTel = (Tel)participants.Values.ElementAt(0).SipUri;
                // A number that starts with the unknown-number prefix keeps the rest of its
                // digits, but the prefix is replaced by the friendly name.
                if (myTel.DiallableNumber.StartsWith(Tel.UNKNOWNNUMBERTEL.DiallableNumber))
                    participantsToBeAdded[0] = Tel.UNKNOWNNUMBERTEL.FriendlyName + myTel.DiallableNumber.Substring(Tel.UNKNOWNNUMBERTEL.DiallableNumber.Length);

                // When the number matches one of the user's own other, mobile or home numbers, the
                // matching label replaces the number; earlier rewrites are overwritten.
                if (myTel.IntelligentEquals(myAddinContactManager.MyContact.OtherTelUri))
                {
                    participantsToBeAdded[0] = Tel.OtherString;
                }
                else if (myTel.IntelligentEquals(myAddinContactManager.MyContact.MobileTelUri))
                {
                    participantsToBeAdded[0] = Tel.MobileString;
                }
                else if (myTel.IntelligentEquals(myAddinContactManager.MyContact.HomeTelUri))
                {
                    participantsToBeAdded[0] = Tel.HomeString;
                }

                if (!String.IsNullOrEmpty(participantsToBeAdded[0]))
                {
                    // Hash characters are stripped from whatever value was chosen above.
                    participantsToBeAdded[0] = Tel.RemoveHash(participantsToBeAdded[0]);                    
                }
            }

            try
            {
                LyncClient.GetAutomation();
                Logger.Debug(LOGTAG + "LyncClient.GetAutomation().BeginStartConversation starting.");

                // The window arrives later in ConversationWindowCreatedCallback; ar is only logged
                // here.
                IAsyncResult ar = LyncClient.GetAutomation().BeginStartConversation(AutomationModalities.InstantMessage,
                        participantsToBeAdded,
                        null,
                        new AsyncCallback(ConversationWindowCreatedCallback), null);

                Logger.Debug(LOGTAG + "LyncClient.GetAutomation().BeginStartConversation completed?  " + ar.IsCompleted);
            }
            catch (OutOfMemoryException)
            {
                // Out of memory is rethrown and not swallowed by the general handler below.
                throw;
            }
            catch (OperationException oe)
            {
                Logger.Debug(LOGTAG + "Could not create native conversation window oe: ", oe);
                // The pending mark is cleared so that later creation attempts are not blocked.
                CreateConversationWindowFailCleanup();
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Could not create native conversation window: ", e);
                CreateConversationWindowFailCleanup();
            }
        }
        /// <summary>
        /// This method does the important job of associating the native Lync conversation window, retrieved through
        /// Lync API, with the addon's Lync conversation model.  Indeed, it does not even check whether the UI thread  
        /// or listen loop is alive.
        /// </summary>
        /// <param name="ar">asynchronous state</param>
        private void ConversationWindowCreatedCallback(IAsyncResult ar)
        {
             // This runs on the thread the automation API uses for the callback, not necessarily
             // the UI thread, so UI work is sent to the dispatcher.
             try
            {
                Logger.Debug(LOGTAG + "ConversationWindowCreatedCallBack: Automation Callback called. Operation completed?  " + ar.IsCompleted);
                ConversationWindow nativeWind = LyncClient.GetAutomation().EndStartConversation(ar);
                // Starting a conversation can return a window that another add-in conversation
                // already owns; the handle is used to find that owner.
                IConversation existingCon = myAddinConversationManager.FindAssociatedConversationByWindowHandle(nativeWind.Handle);

                // Deal with the situation when we attempted to launch a new native Lync conversation
                // window, while the conversation window we attempted to create already exists (matching HWND)
                if (existingCon != null)
                {
                    // The existing window is not taken over here; the conflict is resolved on the
                    // UI thread at Send priority.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => CreateConversationWindowAlreadyExists(existingCon)), DispatcherPriority.Send);
                    return;
                }
 
                // The window is assigned before its conversation is read, and the conversation
                // before subscribing, because each step reads the one before it.
                myNativeConversationWind = nativeWind;
                
                Logger.Debug(LOGTAG + "LyncClient.GetAutomation().EndStartConversation finished.");
                NativeConversation = myNativeConversationWind.Conversation;
                SubscribeForInstantMessageEvents();
                Logger.Debug(LOGTAG + "CreateConversationWindow finished.");
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (OperationException oe)
            {
                Logger.Debug(LOGTAG + "ConversationWindowCreatedCallback: Could not create native conversation window oe: ", oe);
                CreateConversationWindowFailCleanup();
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "ConversationWindowCreatedCallback: Could not create native conversation window: ", e);
                CreateConversationWindowFailCleanup();
            }
        }
        /// <summary>
        /// Resolve an issue causing the broken Lync ConversationWindow by reattempting the makeCall, or alerting the user
        /// that the original LMIM conversation cannot be retrieved.
        /// </summary>
        /// <param name="existingCon"></param>
        private void CreateConversationWindowAlreadyExists(IConversation existingCon)
        {
            // For a call in progress, the call is retried on the conversation that already owns
            // the window instead of failing at once.
            if (this.State.Equals("makingcall"))
            {
                Logger.Debug(LOGTAG + "Attempt to create a new native Lync Conversation window for a MakeCall - conversation already exists but mismatched against the Addon");
                // The state is set to "idle" for the duration of the retry and set back to
                // "makingcall" afterwards, so the cleanup below still removes this conversation.
                this.State = "idle";
                if (myAddinConversationManager.CanInitiateThisCall(existingCon))
                {
                    string deviceType = null;

                    // Need to get the deviceType for the called party in order make the makeCall using the confirmed window resource
                    foreach (KeyValuePair<AddinURI, IContact> entry in existingCon.Participants)
                    {
                        IContact c = entry.Value;
                        // The called number is looked up on each participant of the existing
                        // conversation until one gives a device type.
                        deviceType = c.GetDeviceTypeByNumber(this.Called);
                        if (!String.IsNullOrEmpty(deviceType))
                        {
                            break;
                        }
                    }

                    if (!String.IsNullOrEmpty(deviceType))
                    {
                        Logger.Debug(LOGTAG + "Native Lync converstion window mismatch corrected. Attempting makeCall");
                        existingCon.CalledPhoneType = deviceType;
                        // We retrieved the existing conversation in the middle of makeCall
                        // Let's repeat the same call to the existing conversation
                        myAddinConversationManager.MakeCall(existingCon);
                    }
                    else
                    {
                        // Unable to retrieve the missing Lync conversation window
                        Logger.UpdateLogFile("Native Lync converstion window mismatch. Unable to correct and perform makeCall due to issues with the Participant list - called party cannot be located");

                        // Alert the user that the conversation window cannot be retrieved
                        myBootstrapper.PopupManager.ShowErrorMsg(Application.Current.MainWindow, myBootstrapper.LanguageManager.GetDisplayText("String_OpenNativeWindowMismatch"));
                    }

                }
                this.State = "makingcall";
            }
            else
            {
                Logger.Debug(LOGTAG + "Native Conversation associated with this window already exists - aborting");

                // Alert the user that the conversation window cannot be retrieved
                myBootstrapper.PopupManager.ShowErrorMsg(Application.Current.MainWindow, myBootstrapper.LanguageManager.GetDisplayText("String_OpenNativeWindowMismatch"));

            }
            // Cleanup runs on every path, so this conversation never keeps the pending mark once
            // the window turns out to belong to another conversation.
            CreateConversationWindowFailCleanup();
        }
        /// <summary>
        /// This method will be executed on the UI thread if the window creation failed.
        /// </summary>
        private void CreateConversationWindowFailCleanup()
        {
            // The method can be reached from the automation callback thread, so it re-posts itself
            // onto the UI thread and returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => CreateConversationWindowFailCleanup()), DispatcherPriority.Send);
                return;
            }
            myAddinConversationManager.UnmarkConversationWaitingForWindowCreation(this);

            // Want to remove the conversation when remove == false, this is for MakeCall.  Clean it
            // up now
            if (state == "makingcall")
            {
                // A conversation created for a call is removed outright once its window cannot be
                // created.
                Remove();
                return;
            }

            // When we fail to create a conversation window, we should stop listening to the mid-call-removal
            // event. Otherwise, the conversation window will be removed when this LyncAddinConversation times
            // out.
            this.RespondToMOCWindowDestroiedInProcess = false;
        }
        /// <summary>
        /// An attempt to determine whether there were any IM exchanges in a given Converstion
        /// </summary>
        internal void SubscribeForInstantMessageEvents()
        {
            Modality imModality;

            // If the conversation has no IM modality, nothing is subscribed and HasIMSession is
            // only set elsewhere.
            if (myNativeConversation.Modalities.TryGetValue(ModalityTypes.InstantMessage, out imModality))
            {
                (imModality as InstantMessageModality).InstantMessageReceived += new EventHandler<MessageSentEventArgs>(LyncAddinConversation_InstantMessageReceived); 
            }
        }
        /// <summary>
        /// An attempt to determine whether there were any IM exchanges in a given Converstion
        /// </summary>
        private string imText;
        /// <summary>
        /// An attempt to determine whether there were any IM exchanges in a given Converstion
        /// </summary>
        internal void LyncAddinConversation_InstantMessageReceived(object sender, MessageSentEventArgs e)
        {
            // Only the first message text is stored; later messages just keep HasIMSession set.
            if (String.IsNullOrEmpty(imText))
            {
                imText += e.Text;
            }
            this.HasIMSession = true;
        }
        /// <summary>
        /// Public method to determine whether a Lync conversation is an IM converation.
        /// </summary>
        /// <returns>bool</returns>
        public override bool CheckIMSession()
        {
            // The flag is recomputed on each call, so it stays false when the window or
            // conversation is missing.
            this.HasIMSession = false;
            try
            {
                Modality imModality;

                if (myNativeConversationWind != null && myNativeConversation != null
                    && myNativeConversation.Modalities.TryGetValue(ModalityTypes.InstantMessage, out imModality))
                {
                    object iMType;
                    // A non-empty IM session type, or text recorded from a received message, marks
                    // the conversation as an IM session.
                    imModality.Properties.TryGetValue(ModalityProperty.IMSessionType, out iMType);

                    if (!String.IsNullOrEmpty((string)iMType))
                    {
                        this.HasIMSession = true;
                    }
                    if (!String.IsNullOrEmpty(imText))
                    {
                        this.HasIMSession = true;
                    }
                }
            }
            catch (InvalidCastException)
            {
                Logger.Debug(LOGTAG + "CheckIMSession - The Lync window may be closed");
            }
            
            return this.HasIMSession;
        }
        /// <summary>
        /// Records that pre-existing windows were found for this conversation.
        /// </summary>
        public override void SetIMSession()
        {
            // A marker text is recorded so that a later CheckIMSession reports an IM session,
            // while the flag itself is left false for now.
            if (String.IsNullOrEmpty(imText))
            {
                imText += "Pre-existing windows found"; 
            }
            this.HasIMSession = false;
        }
        /// <summary>
        /// Clears the indicator that this conversation is an IM conversation.
        /// </summary>
        public override void ClearIMSession()
        {
            imText = String.Empty;
            this.HasIMSession = false;
        }
        /// <summary>
        /// Associates a native Lync conversation window with this conversation.
        /// </summary>
        /// <param name="conWindow">window resource</param>
        public void AddLyncWindow(ConversationWindow conWindow)
        {
            Logger.Debug(LOGTAG + "Adding Lync Window - check if Lync conversation window still exists.");

            // The pending mark is cleared even when an existing window is kept.
            myAddinConversationManager.UnmarkConversationWaitingForWindowCreation(this);
            // Do not override the window if it is already here
            if (!IsClientConversationWindowStillExist())
            {
                try
                {
                    myNativeConversationWind = conWindow;
                    NativeConversation = conWindow.Conversation;
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug(LOGTAG + "Error updating callcontrolbar state: " + e.StackTrace);
                }
            }

            // When we're adding a Lync window, the operation of mid-call-removal should have already completed.
            // So, we stop listening to the mid-call-removal event. When this(LyncAddinConversation) object times
            // out, the conversation window will not be closed.
            this.RespondToMOCWindowDestroiedInProcess = false;
            UpdateCCBarOnWindowAdded();
        }
        #region Accessors
        /// <summary>
        /// This method holds the conversation window that corresponds to this Lync conversation.
        /// </summary>
        public ConversationWindow NativeConversationWindow
        {
            set
            {
                myNativeConversationWind = value;
            }
            get
            {
                return myNativeConversationWind;
            }
        }
        /// <summary>
        /// This method holds the Lync conversation, retrieved from the native Lync conversation window.
        /// </summary>
        public Conversation NativeConversation
        {
            set
            {
                myNativeConversation = value;
            }
            get
            {
                return myNativeConversation;
            }
        }

        #endregion
        #region Private Mthods

        /// <summary>
        /// Swaps the first participant for the dialled party, then closes the current window;
        /// nulling the field before Close tells the close handling that this add-in caused it.
        /// </summary>
        protected override void UpdateDialedParty(IContact dialedParty, Tel calledNumber)
        {
            if (ShouldUpdateDialedParty(dialedParty))
            {
                Logger.Debug(LOGTAG + "UpdateDialedParty dialedParty " + dialedParty.Name + " phone number " + calledNumber.Debug);
                // Only the first participant is removed, so this assumes a conversation with at
                // least one participant.
                RemoveParticipant(Participants.Values.First());
                AddParticipant(dialedParty);
                CalledPhoneType = dialedParty.GetDeviceTypeByNumber(calledNumber);

                // When the called number does not match any known device, the contact's preferred
                // device type is used instead.
                if ("Unknown".Equals(CalledPhoneType))
                {
                    CalledPhoneType = dialedParty.GetDeviceTypeByHierarchy();
                }

                Logger.Debug(LOGTAG + "UpdateDialedParty refreshed CalledPhoneType " + CalledPhoneType);
                ConversationWindow oldWindow = myNativeConversationWind;

                // Setting the current native window to null before destroiy old window.
                // To, tell CloseClientConvesationWindow that the new window may be closed before old window.
                // And this procedure is initiatived by LyncAddin and not from outside.
                myNativeConversationWind = null;
                oldWindow.Close();

                // Tell ConversationWindowDestroiedCallback event that this window is closed by us and not from outside
                // So that the method responsed to ConversationWindowDestroiedCallback may not be executed.
                RespondToMOCWindowDestroiedInProcess = true;
                Logger.Debug("UpdateDialedParty closed window");
            }
        }

        #endregion

        /// <summary>
        /// Adds the participant to this conversation's own list and to the native conversation; the
        /// native list is checked separately, so each side gets the participant at most once.
        /// </summary>
        public override void AddConferenceParticipant(IContact participant)
        {
            if (!participants.ContainsKey(participant.SipUri))
            {
                AddParticipant(participant);
            }
            ContactDictionary nativeParticipants = (myAddinConversationManager as LyncAddinConversationManager).GetParticipants(this.NativeConversation.Participants);
            if (nativeParticipants == null)
            {
                return;
            }
            if (!nativeParticipants.ContainsKey(participant.SipUri))
            {
                Contact nativeContact = ((LyncAddinContact)participant).NativeContact;
                if (nativeContact == null)
                {
                    // Contacts without a cached native contact are resolved through the client
                    // manager; if that also fails, nothing is added natively.
                    nativeContact = ((LyncClientManager)myCommunicator).ObtainNativeContact(participant.SipUri);
                }
                if (nativeContact != null)
                {
                    NativeConversation.AddParticipant(nativeContact);
                }
            }
        }

        /// <summary>
        /// Exchanges participants, windows, conversations and state handlers between this
        /// conversation and con; each handler is then pointed back at its new owner before the bars
        /// refresh.
        /// </summary>
        public override void MoveToThisWindow(IConversation con)
        {
            if (con is LyncAddinConversation)
            {
                LyncAddinConversation lyncCon = (LyncAddinConversation)con;
                ContactDictionary temp = this.Participants;
                this.Participants = lyncCon.Participants;
                lyncCon.Participants = temp;
                ConversationWindow tempWindow = myNativeConversationWind;
                myNativeConversationWind = lyncCon.NativeConversationWindow;
                this.NativeConversation = myNativeConversationWind.Conversation;           
                lyncCon.myNativeConversationWind = tempWindow;
                // tempWindow is not null-checked, so this throws when this conversation had no
                // window.
                lyncCon.NativeConversation = tempWindow.Conversation;

                CCBarSystemStateChangeHandler temp1 = ccbarSystemStateChangeHandler;
                this.ccbarSystemStateChangeHandler = lyncCon.CcbarSystemStateChangeHandler;
                lyncCon.CcbarSystemStateChangeHandler = temp1;
                ccbarSystemStateChangeHandler.MyConversation = this;
                lyncCon.CcbarSystemStateChangeHandler.MyConversation = lyncCon;
                lyncCon.UpdateCCBarOnWindowAdded(true);
                UpdateCCBarOnWindowAdded(true);

                HasIMSession = lyncCon.HasIMSession;
                // This conversation now holds the other window's native conversation, so it
                // subscribes to that conversation's IM events.
                SubscribeForInstantMessageEvents();
                ReaddedParticipants = lyncCon.ReaddedParticipants;
            }
        }

        /// <summary>
        /// This prevents the method UpdateInitialDestination from replacing the participant with itself or another instance
        /// of the same contact
        /// </summary>
        /// <param name="dialedParty">this is a new instance for EXCEPTION hunting cases, or another existing instance from the same conversation for a self dialing
        ///  case</param>
        private bool ShouldUpdateDialedParty(IContact dialedParty)
        {
            // This check makes sure the initial destination actually has a number in it,
            // not just a "+" sign
            if (String.IsNullOrEmpty(dialedParty.Name.Replace("+", String.Empty)))
            {
                return false;
            }
            Contact selfContact = ((LyncAddinContact)dialedParty).NativeContact;
            // The next few rules also only apply for self dialing, which is only circumstance where dialedParty should be one of the Participants
            // "do not disturb" check
            if (selfContact != null && myPresenceManager.GetCurrentPresenceState(selfContact).AvailabilityString().Equals("do not disturb"))
            {
                return false;
            }
            if (dialedParty.IsSelf)
            {
                return false;
            }
            return true;
        }
    }
}
