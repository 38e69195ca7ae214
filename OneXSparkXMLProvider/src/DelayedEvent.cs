using System;
using System.Collections.Generic;
using Framework;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Diagnostics;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Holds one session event until the remote address looks complete or the timer runs out, and
    /// queues later events for that session so that they follow it in order.
    /// </summary>
    internal class DelayedEvent
    {
        #region Private Constants
        //Debug logging details:
        private const string LOGTAG = "DelayedEvent: ";
        #endregion Private Constants

        #region Internal Variables
        internal string connectionId;
        #endregion Internal Variables

        #region Private Variables
        // Class used to hold a sevent and an event handler to process it.
        private BaseMessage eventToDelay = null;
        private SparkXMLEventHandler myEventHandler;
        private DelayedEventManager myDelayedEventManager;
        private bool establishedEventReceived = false;
        private bool sendIncompleteRemoteAddressOnEstablishedEvent = false;
        private Framework.Tel remoteAddress = Framework.Tel.EMPTY;
        private System.Timers.Timer waitTimer = new System.Timers.Timer();
        private IList<BaseMessage> eventQueue = new System.Collections.Generic.List<BaseMessage>();
        private object delayedEventLock = new object();
        private Framework.IConfigurationDataManager myConfigurationDataManager = null;
        #endregion Private Variables

        #region Internal Methods

        internal DelayedEvent(string connectionId,
            BaseMessage eventToDelay, SparkXMLEventHandler eventHandler,
            int timeToWait, DelayedEventManager delayedEventHandler, IConfigurationDataManager configDataMgr)
        {

            this.connectionId = connectionId;
            this.eventToDelay = eventToDelay;
            this.myEventHandler = eventHandler;
            this.myDelayedEventManager = delayedEventHandler;
            this.remoteAddress = new TelString(GetRemoteAddress(eventToDelay));
            this.waitTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerEvent);
            this.waitTimer.Interval = timeToWait;
            this.waitTimer.Enabled = true;
            myConfigurationDataManager = configDataMgr;
            Logger.Debug(LOGTAG + "New DelayedEvent for session: " + connectionId + ".  Event Delayed: " + eventToDelay.ToString());
        }


        /// <summary>
        /// Only these three event types carry an address; any other type gives an empty string.
        /// </summary>
        private string GetRemoteAddress(BaseMessage eventToDelay)
        {
            if (eventToDelay is SessionCreatedEvent)
            {
                return ((SessionCreatedEvent)eventToDelay).remoteAddress;
            }
            else if (eventToDelay is IncomingSessionEvent)
            {
                return ((IncomingSessionEvent)eventToDelay).remoteAddress;
            }
            else if (eventToDelay is SessionUpdatedEvent)
            {
                return ((SessionUpdatedEvent)eventToDelay).remoteAddress;
            }
            return string.Empty;
        }

        //need to use lock to make sure that the callback event occurs before we stop the
        // timer. - since we can not cancel a pending timer event callback this is the best
        // we can do to ensure we do not process a callback while handling the real thing.
        void OnTimerEvent(object sender, EventArgs e)
        {
            lock (delayedEventLock)
            {
                // The timer may already have been stopped by a real event while this callback
                // waited on the lock; checking Enabled under the lock keeps a stale callback from
                // releasing the events a second time.
                if (waitTimer.Enabled)
                {
                    // An answer request that reaches the timeout means no EstablishedEvent
                    // arrived, which is treated as a failed answer rather than a delay to release.
                    if (eventToDelay is AcceptSessionRequest)
                    {
                        HandleAnswerFailed();
                    }
                    else
                    {
                        Logger.Debug(LOGTAG + " OnTimerEvent - Processing Delayed Events. ");
                        ProcessQueuedEvents();
                    }
                }
            }
        }
        private void HandleAnswerFailed()
        {
            // The timer is stopped first so that a later callback sees Enabled as false and does
            // nothing.
            StopWaitTimer();
            #region Logging
            Logger.UpdateLogFile(LOGTAG + "EstablishedEvent not recieved in a timely fashion following AcceptSessionRequest for session Id: " + connectionId);
            #endregion Logging
            //Hold the active session data for the Hardware to respond
            myEventHandler.HoldActiveSessionsForAnswerFailed();
            // This entry is removed before the queued events are replayed and before the call is
            // cleaned up.
            myDelayedEventManager.RemoveDelayedEvent(this);
            HandleQueuedEvents();
            //Clear the Call wait dialog
            myEventHandler.HandleCleanUpCallEvent(Tel.EMPTY, Tel.EMPTY, this.connectionId, "failed", ConversationStateReasonText.GetReasonText("String_CallAnswerFail"));
            myEventHandler.CleanupCachedCurrentCallData(connectionId);
        }

        // We have waited long enough and want to process a delayed event.
        private void ProcessQueuedEvents()
        {
            StopWaitTimer();
            Logger.Debug(LOGTAG + "Process Delayed Event for session ID: " + connectionId + ".  Event: " + eventToDelay.ToString());
            // An established session that still has no remote address goes to the fallback path,
            // which either waits once more or drops the session; answer requests are left out
            // because they never need an address.
            if (establishedEventReceived && AddinURI.IsNullOrEmpty(remoteAddress) && !(eventToDelay is AcceptSessionRequest))
            {
                HandleEmptyRemoteAddressWithEstablishedEventReceived();
                return;
            }
            // For these types the entry is removed before the handler runs, while the final branch
            // removes it after.
            if (eventToDelay is SessionUpdatedEvent || eventToDelay is SessionEndedEvent || eventToDelay is FailedEvent)
            {
                myDelayedEventManager.RemoveDelayedEvent(this);
                myEventHandler.HandleSparkXMLEvent(eventToDelay);
            }
            else if (eventToDelay is AcceptSessionRequest)
            {
                Logger.Debug(LOGTAG + "Firing deferred Answering event for session ID: " + connectionId);
                //call handler is handling the call instead of the SparkXMLProvider
                myEventHandler.CallEventHandler.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, remoteAddress, string.Empty, ((AcceptSessionRequest)eventToDelay).connectionId.ToString(), "answering"));
                myDelayedEventManager.RemoveDelayedEvent(this);
            }
            else
            {
                myEventHandler.HandleSparkXMLEvent(eventToDelay);
                myDelayedEventManager.RemoveDelayedEvent(this);
            }
            // The queued events always follow the held event, so they keep the order in which they
            // arrived.
            HandleQueuedEvents();
        }
        private void StopWaitTimer()
        {
            // The check lets this be called more than once, for instance from both the timer and
            // an event path.
            if (waitTimer.Enabled)
            {
                waitTimer.Enabled = false;
                waitTimer.Stop();
            }
        }
        private void HandleQueuedEvents()
        {
            // The caller holds delayedEventLock, so nothing can be added to the list while it is
            // being read.
            foreach (BaseMessage delayedEvent in eventQueue)
            {
                Logger.Debug(LOGTAG + "Process Queued Event for session ID: " + connectionId + ".  Event: " + delayedEvent.ToString());
                if (delayedEvent is AcceptSessionRequest)
                {
                    myEventHandler.CallEventHandler.HandleCallEvent(new CallEventArgs(Tel.EMPTY, string.Empty, remoteAddress, string.Empty, ((AcceptSessionRequest)delayedEvent).connectionId.ToString(), "answering"));
                }
                else
                {
                    myEventHandler.HandleSparkXMLEvent(delayedEvent);
                }
            }
            // The queue is cleared only after every event has been handled.
            eventQueue.Clear();
        }

        private void EnqueueEvent(BaseMessage delayedEvent)
        {
            lock (delayedEventLock)
            {
                try
                {
                    Logger.Debug(LOGTAG + "EnqueueEvent: Enqueuing delayed event for Session: " + connectionId + ".  Event: " + delayedEvent.ToString());
                    eventQueue.Add(delayedEvent);
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory is thrown again, but any other failure is logged and the event
                    // is lost.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Debug(LOGTAG + "EnqueueEvent exception ", ex);
                }
            }
        }

        internal void HandleEvent(BaseMessage updateMessage)
        {
            // The lock is held for the whole dispatch, so an incoming event and the timer callback
            // never run at the same time.
            lock (delayedEventLock)
            {
                // Identify and queue any events recieved while this delayed event is still pending. 
                // At present there are only 3 types which need to use the delayed event handling,
                // In order to handle the queueing properly, we must add new sparkXML event types to alot of the below
                // decisions but they are not yet seen.
                if (updateMessage is SessionUpdatedEvent)
                {
                    HandleSessionUpdatedEvent((SessionUpdatedEvent)updateMessage);
                }
                else if (updateMessage is SessionEndedEvent || updateMessage is FailedEvent)
                {
                    HandleTerminatingEvent(updateMessage);
                }
                else if (updateMessage is EstablishedEvent)
                {
                    HandleEstablishedEvent((EstablishedEvent)updateMessage);
                }
                else
                {
                    //We are going to handle this event but we should check to see if we still have a delayed event to complete
                    EnqueueEvent(updateMessage);
                }
            }
        }
        #endregion Internal Methods

        private void HandleEmptyRemoteAddressWithEstablishedEventReceived()
        {
            // A first pass with no remote address restarts the timer at 7500 ms and returns, so
            // the session gets one more wait; a second pass with the interval already 7500 decides
            // here instead of waiting again.
            if (this.waitTimer.Interval == 7500)
            {
                if ((eventToDelay is SessionEndedEvent) || ((myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323sc")) && !myEventHandler.CallForwardingManager.CallForwardingTimerEnabled))
                {
                    //If the forwarding timer is enabled, meaning CallMe/CFA is enabled . Since we are not firing an incoming call event, give it a clean state.
                    //we should not display the cancel dlg and return the last state.
                    Logger.UpdateLogFile(LOGTAG + "Session: " + connectionId + " Has been established for too long without receiving any remoteAddress - Assume this session is not important and ignoring it");
                    myDelayedEventManager.RemoveDelayedEvent(this);
                    if (myEventHandler.CallForwardingManager.CallForwardingTimerEnabled)
                        myEventHandler.CallForwardingManager.CallForwardingStopTimer();
                }
                else if (!myEventHandler.CallForwardingManager.CallForwardingTimerEnabled)
                {
                    myEventHandler.HandleSparkXMLEvent(eventToDelay);
                    myDelayedEventManager.RemoveDelayedEvent(this);
                }
            }
            else
            {
                // The interval is set before Start, so the next elapse comes after 7500 ms.
                this.waitTimer.Interval = 7500;
                this.waitTimer.Start();
            }
        }

        private void HandleSessionUpdatedEvent(SessionUpdatedEvent sessionUpdatedEvent)
        {
            // While an answer is pending, updates are only queued, and the held answer request
            // stays as it is.
            if (eventToDelay is AcceptSessionRequest)
            {
                EnqueueEvent(sessionUpdatedEvent);
            }
            else
            {
                // The newest update replaces the held event, so only the latest address is passed
                // on.
                eventToDelay = (SessionUpdatedEvent)sessionUpdatedEvent;
                int oldRemoteAddressLength = remoteAddress.OriginalLength;
                remoteAddress = new TelString(((SessionUpdatedEvent)eventToDelay).remoteAddress);
                // A growth of exactly one character means another digit arrived, so the wait
                // restarts at 7500 ms and the event stays held, e.g. "12" to "123".
                if ((remoteAddress.OriginalLength - oldRemoteAddressLength) == 1)//resetting the wait time if got the correct remote address. 
                {
                    waitTimer.Interval = 7500;
                    sendIncompleteRemoteAddressOnEstablishedEvent = false;
                }
                else if (remoteAddress.OriginalLength == 1 && oldRemoteAddressLength == 1)
                    sendIncompleteRemoteAddressOnEstablishedEvent = true;
                else
                    ProcessQueuedEvents();
            }
        }

        private void HandleEstablishedEvent(EstablishedEvent establishedEvent)
        {
            // When the address stayed at one character, the call is reported as connected with
            // that partial address and this entry is removed; the EstablishedEvent itself is never
            // queued or passed on.
            if (sendIncompleteRemoteAddressOnEstablishedEvent)
            {
                waitTimer.Enabled = false;
                myEventHandler.CallEventHandler.HandleCallEvent(new CallEventArgs(Tel.MyNumber, null, remoteAddress, null, ((EstablishedEvent)establishedEvent).connectionId.ToString(), "connected"));
                myDelayedEventManager.RemoveDelayedEvent(this);
            }
            else
            {
                establishedEventReceived = true;
                EnqueueEvent(establishedEvent);
                // An answer request only waits for the call to connect, so an EstablishedEvent
                // releases it and the queue at once.
                if (eventToDelay is AcceptSessionRequest)
                {
                    ProcessQueuedEvents();
                }
            }
        }

        private void HandleTerminatingEvent(BaseMessage updateMessage)
        {
            //This logic is created to solve the problem when we dont get remote address information.
            //we used to give the skinny popup information when we only have "outcalling" event. and this makes
            //the skinyy popup dispaly as an incoming call. the only fix is to drop the oucalling event.
            Logger.Debug(LOGTAG + "HandleEvent:  Processing all delayed events because a SessionEndedEvent was received for Session: " + connectionId);
            // With no usable address the queued events and the held event are dropped, and only
            // the terminating event is passed on, so a partial call does not show as a new call.
            if (AddinURI.IsNullOrEmpty(remoteAddress))
            {
                eventQueue.Clear();
                eventToDelay = updateMessage;
            }
            else if (remoteAddress.OriginalLength <= 1)
            {
                //Dropping the "outcalling" as it is the same problem noted above.
                eventQueue.Clear();
                eventToDelay = updateMessage;
            }
            else
            {
                EnqueueEvent(updateMessage);
            }
            // Every terminating event ends the delay, whichever branch ran.
            ProcessQueuedEvents();
        }
    }

}
