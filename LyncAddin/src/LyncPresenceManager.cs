using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;


using Framework;
using System.Windows;
using System.Windows.Threading;

namespace  LyncAddin
{
    public class LyncPresenceManager : IPresenceEventHandler
    {
        private const string LOGTAG = "LyncPresenceManager: ";

        private LyncClientManager myClientManager = null;
        private IConversationManager myConversationManager = null;
        private LyncAddinContactManager myContactManager = null;
        private LyncPresenceState preCallState = new LyncPresenceState(ContactAvailability.Free);
        private ContactAvailability idleState;
        private Dispatcher dispatcher;

        // Counter to handle oss duplicate Busy-In-A-Call notifications from Lync Avalability Changed event.
        // If 0 --> Ignore event.
        private int outstandingBusyEvents = 0;
        private int presenceSaves = 0;
        private DateTime busyEventDeadline = DateTime.MinValue;
        private int offlineCounter = 0;


        public LyncPresenceManager(LyncClientManager clientManager, IConversationManager conversationMgr, LyncAddinContactManager contactMgr)
        {
            myConversationManager = conversationMgr;
            myContactManager = contactMgr;
            this.myClientManager = clientManager;
            // This captures the dispatcher of the thread that builds the manager. Lync events
            // arriving on other threads are marshalled back to it.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        internal void Enable()
        {
            if (myClientManager.ClientIsRunning())
            {
                Logger.Debug(LOGTAG + "Enable LyncPresenceManager. Lync client is running. " );
                myContactManager.Myself.Contact.ContactInformationChanged += SelfContact_ContactInformationChanged;
                // The in-a-call status is reset before the first save, so the saved pre-call state
                // is never a busy-in-a-call state.
                ResetInACallToFree();
                SaveCurrentPresenceState(false);
            }
        }

        internal void Disable()
        {
            try
            {
                if (myClientManager.ClientIsRunning() && myContactManager.Myself.Contact != null)
                {
                    myContactManager.Myself.Contact.ContactInformationChanged -= SelfContact_ContactInformationChanged;
                }
            }
            catch (OutOfMemoryException)
            {
                // OutOfMemoryException is rethrown; everything else is logged, because Lync may
                // already be gone during shutdown.
                throw;
            }
            catch (Exception)
            {
                Logger.Debug(LOGTAG + "Unable to unsubscribe to my ContactInformationChanged events - likely because Lync no longer available." );
            }
        }

        internal void ResetInACallToFree()
        {
            // Wait briefly for someone to get online, especially on startup.
            if (GetCurrentPresenceState().Availability < (int)ContactAvailability.Free)
            {
                Logger.UpdateLogFile(LOGTAG + " ResetInACallToFree: PresenceState unknown; delaying");
                // This is a single fixed pause when the availability is below Free, before the
                // offline wait loop below.
                Thread.Sleep(763);
            }

            // If the user has just logged off Lync and logged back in, then we need
            // to wait for Lync it to report his/her actual state.
            while (GetCurrentPresenceState().ContactAvailability.Equals(ContactAvailability.Offline) && offlineCounter < 50)
            {
                Logger.Debug(LOGTAG + "Lync presence status is OFFLINE; delaying...");
                offlineCounter++;
                Thread.Sleep(100);
            }

            // The counter is cleared so the next call gets the full 5-second wait again.
            offlineCounter = 0;

            // In case, we are still in a call, but not Lync call
            // We will set presence to "Free" to allow user to recieve Lync call.
            if (GetCurrentPresenceState().IsInACall())
            {
                SetPresenceProperty(LyncPresenceState.FREE);
            }
        }

        internal LyncPresenceState GetCurrentPresenceState(Contact user)
        {
            if (user == null)
            {
                // A missing contact yields INVALID rather than an exception.
                return LyncPresenceState.INVALID;
            }

            var stateInfo = user.GetContactInformation(new List<ContactInformationType> { ContactInformationType.Availability, ContactInformationType.ActivityId });
            var contAvailability = (ContactAvailability)stateInfo[ContactInformationType.Availability];
            var activity = (IList<object>)stateInfo[ContactInformationType.ActivityId];
            LyncPresenceState curState = new LyncPresenceState(contAvailability, activity);
            return curState;
        }

        internal LyncPresenceState GetCurrentPresenceState()
        {
            return this.GetCurrentPresenceState(myContactManager.Myself.Contact);
        }

        // Set the Lync presence property
        private void SetPresenceProperty(LyncPresenceState state)
        {
            Contact myself = myContactManager.Myself.Contact;
            var presenceInformation = new Dictionary<PublishableContactInformationType, object>();
            var myAvailability = state.ContactAvailability;


            // Availability is published only for Free or Busy. For any other state the dictionary
            // stays empty unless the Busy branch below adds an activity.
            if (myAvailability.Equals(ContactAvailability.Free) || myAvailability.Equals(ContactAvailability.Busy))
            {
                presenceInformation.Add(PublishableContactInformationType.Availability, state.Availability);
            }
            if (myAvailability.Equals(ContactAvailability.Busy))
            {
                // A custom status is published only when it is above zero. Zero or below means
                // there is no activity to send.
                if (state.LyncCustomStatus > 0)
                {
                    presenceInformation.Add(PublishableContactInformationType.ActivityId, state.LyncCustomStatus);
                    // This arms ProcessOutstandingBusyEvents so that the availability events
                    // caused by this publish are not treated as user changes and saved as the
                    // pre-call state.
                    outstandingBusyEvents = 2; // We only use 1 also, but this temporarily as we observed 2 events from Lync
                }
            }

            try
            {
                myContactManager.Myself.BeginPublishContactInformation(presenceInformation,
                  (result) =>
                  {
                      // The callback polls completion up to three times, 100 ms apart, then calls
                      // EndPublishContactInformation anyway. Any failure there surfaces inside the
                      // callback, not in the catch blocks below.
                      int RETRY = 0;
                      while (!result.IsCompleted)
                      {
                          if (RETRY > 2)
                          {
                              Logger.Debug(LOGTAG + "Fail to set user presence. Current user presence Availability=" + state.AvailabilityString() + "; CustomStatus=" + state.LyncCustomStatus + "  " + state.Availability);
                              break;
                          }
                          System.Threading.Thread.Sleep(100);
                          RETRY++;
                      }
                      myContactManager.Myself.EndPublishContactInformation(result);
                      if (result.IsCompleted)
                      {
                          Logger.Debug(LOGTAG + "Successfully set user presence to: Availability=" + state.AvailabilityString() + "; CustomStatus=" + state.LyncCustomStatus + "  " + state.Availability);
                      }
                  },
                  null);
            }
            catch (LyncClientException e)
            {
                Logger.UpdateLogFile(LOGTAG + "PublishContactInformation failed: Availability=" + state.AvailabilityString() + "; CustomStatus=" + state.LyncCustomStatus + ".  " + e);
            }
            catch (SystemException ex)
            {
                // Only the exception types listed in IsLyncException are logged and absorbed here;
                // any other SystemException is rethrown to the caller.
                if (IsLyncException(ex))
                {
                    Logger.UpdateLogFile(LOGTAG + "PublishContactInformation failed: Availability=" + state.AvailabilityString() + "; CustomStatus=" + state.LyncCustomStatus + ".  " + ex);
                }
                else
                {
                    // If it's not a lync exception, send it on its way...
                    throw;
                }
            }
        }

        private void SetAvailability()
        {
            try
            {
                LyncPresenceState myCurState = GetCurrentPresenceState();
                ContactAvailability state = myCurState.ContactAvailability;
                bool stateIsInACall = myCurState.IsInACall();
                bool clientIsInACall = myConversationManager.IsAnyConversationInActiveCallState() && myConversationManager.ProviderInService;

                // Reset outstandingBusyEvents when the state is below "Busy".
                if (state < ContactAvailability.Busy)
                {
                    outstandingBusyEvents = 0;
                }
                Logger.Debug(LOGTAG + "Availability changed event: Availability=" + myCurState.AvailabilityString() + "; stateIsInACall=" + stateIsInACall + "; clientIsInACall=" + clientIsInACall + " outstandingBusyEvents=" + outstandingBusyEvents);

                // Processing outstandingBusyEvents or not send it to OSS.
                if (!ProcessOutstandingBusyEvents()) // Do nothing if there are oustanding busy events (as we subscribe to 2 sources (OSS & Lync)
                {
                    // Busy is published only when the client reports an active call, the provider
                    // is in service, presence does not yet show in-a-call, and the state is below
                    // DoNotDisturb. Otherwise, when signed in, the state is only saved. Saves here
                    // pass false and do not count toward presenceSaves.
                    if  (!stateIsInACall                        // If Lync Oss Says we're not inacall...
                        && clientIsInACall != false               // ... and Lync client said we are
                        && state < ContactAvailability.DoNotDisturb   // ... and we can go to busy without explicitly changing state
                        && myClientManager.ClientIsSignedIn())    // ... and Lync is signed in to the server
                    {
                        PublishPresenceBusyOnThePhone();
                    }
                    else
                    {
                        if ( myClientManager.ClientIsSignedIn() )
                        {
                            SaveCurrentPresenceState(false);
                        }
                    }
                }

                // The idle state is updated even when the event was suppressed, so the
                // BusyIdle-to-Away tracking always follows every change.
                SetIdleState(state);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (NotSignedInException)
            {
                // Just an indication that Lync is not signed in.
                Logger.Debug(LOGTAG + "SetAvailability: Caught a known 'NotSignedIn' Exception.");
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "SetAvailability: ", ex);
            }
            return;
        }

        /// <summary>
        /// Returns true when the current availability event should be ignored because this add-in
        /// caused it. The count goes 2, then 1, then 0, with the last step only valid before
        /// busyEventDeadline.
        /// </summary>
        private bool ProcessOutstandingBusyEvents() 
        {
            bool suppress = true;
            if (outstandingBusyEvents == 2)
            {
                // Make sure to receive the 2nd "Busy In A Call" event processed for a special state
                outstandingBusyEvents = 1;
                // The first event after a busy publish is suppressed and opens a one-second
                // window; a second event inside that window is also suppressed, and any later one
                // is processed normally.
                busyEventDeadline = DateTime.Now.AddMilliseconds((double)1000);
            }
            else if (outstandingBusyEvents == 1 && busyEventDeadline > DateTime.Now)
            {
                // Consume the 2nd event from Lync then return
                outstandingBusyEvents = 0;
            }
            else
            {
                suppress = false;
            }
            return suppress;
        }

        private void SetIdleState(ContactAvailability objAvailability)
        {
            // Handle busy-idle as a special case - definitely set it
            if (objAvailability.Equals(ContactAvailability.BusyIdle))
            {
                idleState = ContactAvailability.BusyIdle;
            }
            // Handle away as a special case, but only use it if we
            // already know we were busy-idle
            // This allows 'Busy' to be away automatically or
            // 'Away' to be busy-idle'
            else if (objAvailability.Equals(ContactAvailability.Away))
            {
                // Away counts as idle only when it follows BusyIdle; otherwise it is a normal
                // state and leaves idleState unchanged.
                if (idleState.Equals(ContactAvailability.BusyIdle))
                {
                    idleState = ContactAvailability.Away;
                }
            }
            else // objAvailability != Away or BusyIdle
            {
                // Any other state clears the idle tracking.
                idleState = ContactAvailability.None;
            }
        }

        private void SelfContact_ContactInformationChanged(object sender, ContactInformationChangedEventArgs e)
        {
            if (e.ChangedContactInformation.Contains(ContactInformationType.Availability) && myClientManager.ClientIsSignedIn())
            {
                // Check if this is one of the special states where we should show an Idle indicator.
                dispatcher.BeginInvoke(new Action(SetAvailability), new object[0]);
            }
        }

        /// <summary>
        /// This method is called when the GUI calls or message indication is received or
        /// when user changes Lync Conversation window state from or to IM indication.
        /// </summary>
        public void PublishPresenceBusyOnThePhone()
        {
            // Only save the presence state & set the user busy if the current state isn't busy
            ContactAvailability contAvailability = GetCurrentPresenceState().ContactAvailability;
            // At Busy or above, busy is not published, but the state is still saved and counted so
            // the restore logic sees a save for this call.
            if (contAvailability < ContactAvailability.Busy)
            {
                SaveCurrentPresenceState(true);
                SetPresenceProperty(LyncPresenceState.BUSY_IN_A_CALL);
                // The count is set after the publish call because SetPresenceProperty already sets
                // it to 2 for busy states that have a custom status; both paths leave it at 2.
                outstandingBusyEvents = 2; // We only use 1 also, but this temporarily as we observed 2 events from Lync
            }
            else
            {
                SaveCurrentPresenceState(true);
            }
        }

        // Restore user presence to state saved at PublishPresenceBusyOnThePhone().
        public void RestorePresenceToPreCallState()
        {
            if (myClientManager.ClientIsSignedIn())
            {
                // Last chance check to see if the presence properties have changed. 
                // We only changed others state if we are able to restore to idle state.
                // This will make sure we don't overwrite the user's state.
                lock (preCallState)
                {
                    ContactAvailability Avail = GetCurrentPresenceState().ContactAvailability;
                    // Restoring is skipped when the user is at Busy or above and none of the other
                    // conditions hold. This keeps a status the user set during the call from being
                    // overwritten.
                    if (Avail < ContactAvailability.Busy         // The user's state is below busy
                        || GetCurrentPresenceState().IsInACall() // or we are still in a call (shouldn't be)
                        || idleState.Equals(ContactAvailability.Away)    // or if there was an idle state
                        || presenceSaves < 2                     // or if we missed the "Save Presence State" opportunity because the user was unavailable
                        )
                    {
                        SetPresenceProperty(preCallState);
                    }
                    // The count is cleared whether or not a restore was published, so every call
                    // cycle begins counting from zero.
                    presenceSaves = 0;
                }
            }
        }

        private void SaveCurrentPresenceState(bool updateCount)
        {
            LyncPresenceState myCurState = GetCurrentPresenceState();

            // Don't want to save a preCallState while we are in a call.
            // That tends to leak from either SetBusyPresenceState, LyncCall or Lync call event handler ... etc.
            if (!myCurState.IsInACall())
            {
                lock (preCallState)
                {
                    // if we are saving an "inactive" state; use free
                    if (myCurState.AvailabilityString().Equals("inactive"))
                    {
                        this.preCallState = LyncPresenceState.FREE;
                    }
                    // Same as busy because we need Busy-Idle state
                    else if (myCurState.AvailabilityString().Equals("busy-idle"))
                    {
                        preCallState = LyncPresenceState.BUSY;
                    }
                    // We should not save "Away" coming from a "Busy-idle" because we only want to restore to Busy
                    // if there wasn't an idle state.
                    else if (idleState.Equals(ContactAvailability.BusyIdle) && myCurState.AvailabilityString().Equals("away"))
                    {
                        Logger.Debug(LOGTAG + "Skip save for current presence state: away with busy-idle");
                    }
                    // Save the state we're currently in
                    else
                    {
                        preCallState = myCurState;
                        Logger.Debug(LOGTAG + "Saving current presence state: " + preCallState.Availability);
                    }
                }
                // When users trigger Lync call, SetPresenceBusy or PreCallFreeMyself counters must not be increased.
                if (updateCount)
                {
                    presenceSaves++;
                }
            }
        }

        /// <summary>
        /// Returns true for the SystemException types that are treated as Lync publish failures.
        /// </summary>
        private bool IsLyncException(SystemException ex)
        {
            return (ex is System.NotImplementedException ||
                ex is System.ArgumentException ||
                ex is System.NullReferenceException ||
                ex is System.NotSupportedException ||
                ex is System.ArgumentOutOfRangeException ||
                ex is System.IndexOutOfRangeException ||
                ex is System.InvalidOperationException ||
                ex is System.TypeLoadException ||
                ex is System.TypeInitializationException ||
                ex is System.InvalidCastException
                );
        }
    }
}
