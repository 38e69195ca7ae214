using System;
using System.Collections;
using System.Collections.Generic;
using Framework;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// This handles delaying events sent to platform as callbacks can be nested and streamline that reporting.
    /// Note: This class is intended to improve performance and avoid recursion.
    /// </summary>
    class DelayedEventManager
    {
        private const string LOGTAG = "DelayedEventHandler: ";

        private Dictionary<string,DelayedEvent> delayedEvents;

        private SparkXMLEventHandler myEventHandler;

        private IConfigurationDataManager myConfigurationDataManager;

        internal DelayedEventManager(SparkXMLEventHandler eventHandler, IConfigurationDataManager configDataMgr)
        {
            // Keyed by connection id, so each connection holds at most one pending delayed event
            // at a time.
            this.delayedEvents = new Dictionary<string,DelayedEvent>();
            this.myEventHandler = eventHandler;
            this.myConfigurationDataManager = configDataMgr;
        }

        /// <summary>
        /// Add delayed event for a connection.
        /// </summary>
        /// <param name="connectionId">Identify the call and session to this connection on the Platform</param>
        /// <param name="eventToDelay">Message is sent/handled after the timeToWait interval passes</param>
        /// <param name="timeToWait">A value greater than Zero is expected</param>
        internal void DelayEvent(String connectionId, BaseMessage eventToDelay, int timeToWait)
        {
            // The delayed event gets this manager so it can remove its own entry once it has been
            // sent on.
            AddDelayedEvent(new DelayedEvent(connectionId, eventToDelay, this.myEventHandler, timeToWait, this, this.myConfigurationDataManager));
        }

        /// <summary>
        /// Check if connectionId has already been queued up to delay all messages with a non-zero interval.
        /// </summary>
        /// <param name="connectionId">Identify the call and session to this connection on the Platform</param>
        internal bool IsDelayingEventsForThisConnectionId(String connectionId)
        {
            // The same SyncRoot guards add and remove, so this lookup never sees the dictionary
            // halfway through a change.
            lock (((ICollection)delayedEvents).SyncRoot)
            {
                // A null or empty id reports false instead of letting ContainsKey throw on null.
                if (!string.IsNullOrEmpty(connectionId) && delayedEvents.ContainsKey(connectionId))
                {
                    return true;
                }
                return false;
            }
        }

        internal bool HandleEvent(string connectionId, BaseMessage updateMessage)
        {

            // True means the message went to the queued event for this connection, so the caller
            // should not send it itself.
            DelayedEvent delayedEvent;
            lock (((ICollection)delayedEvents).SyncRoot)
            {
                this.delayedEvents.TryGetValue(connectionId, out delayedEvent);
            }
            if (delayedEvent != null)
            {
                delayedEvent.HandleEvent(updateMessage);
                return true;
            }
            return false;
        }

        private void AddDelayedEvent(DelayedEvent delayedEvent)
        {
            lock (((ICollection)delayedEvents).SyncRoot)
            {
                try
                {
                    // A duplicate id throws ArgumentException, which is logged below; the entry
                    // already queued stays and the new delayed event is dropped.
                    this.delayedEvents.Add(delayedEvent.connectionId,delayedEvent);
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory is passed up rather than logged like other failures.
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug(LOGTAG + "AddDelayedEvent exception ", e);
                }
            }
        }

        /// <summary>
        /// This is added to so other delayed events can be added and is called from handle event so the record can be removed
        /// after the delayedEvent is sent to the event handler.
        /// </summary>
        internal void RemoveDelayedEvent(DelayedEvent delayedEvent)
        {
            lock (((ICollection)delayedEvents).SyncRoot)
            {
                try
                {
                    // Removes whatever entry holds this connection id; a missing id does nothing.
                    this.delayedEvents.Remove(delayedEvent.connectionId);
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug(LOGTAG + "RemoveDelayedEvent exception ", e);
                }
            }
        }

    }
}
