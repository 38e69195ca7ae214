/*
 * Turns deserialized CSTA and conference event objects into INotification callbacks. Each public
 * handler casts its object argument to one event class, so an argument of the wrong type throws
 * InvalidCastException. Call events go through NotifyCallState, which uses CallId and Device to
 * reduce connections and devices to strings and maps absent optional fields to null. The
 * conferences dictionary is the only state kept between calls: OnConferencedEvent creates or
 * extends entries, the locked and active-speaker handlers update only entries already stored, and
 * OnCallClearedEvent removes them. The service-state handlers also set a flag on the shared
 * IAdapter before notifying the client.
 */
namespace DesktopIntegration.Adapter
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Passes what each event from the server carries on to the client through INotification;
    /// TalriLix calls the handler that matches the event's class. Conferences are kept here, as
    /// Conferencce objects, from the conference events until their call is cleared.
    /// </summary>
    public class CSTAEventHandler
    {
        private INotification client;
        /// <summary>
        /// Used only to set IsIpoOutOfService and to give each new Conferencce its Adapter.
        /// </summary>
        private IAdapter adapter;
        /// <summary>
        /// Keyed by the call id of the first new connection in a conferenced event, or by the
        /// primary old call id when that list is empty. Conference ids in lock and speaker events
        /// must match these keys to have any effect.
        /// </summary>
        private Dictionary<string, Conferencce> conferences = new Dictionary<string, Conferencce>();

        public CSTAEventHandler(INotification client, IAdapter adapter)
        {
            this.client = client;
            this.adapter = adapter;
        }

        /// <summary>
        /// Decodes the buffer as UTF-8 and removes only trailing NUL characters. For example, a
        /// fixed-size buffer holding "abc" followed by two zero bytes yields "abc", while a NUL
        /// inside the text is kept. A null buffer throws ArgumentNullException.
        /// </summary>
        public string ConvertByteArrayToString(byte[] buffer)
        {
            return Encoding.UTF8.GetString(buffer).TrimEnd('\0');
        }

        public void OnServerLinkDown()
        {
            client.ServerLinkDown();
        }

        public void OnServerLinkUp()
        {
            client.ServerLinkUp();
        }

        /// <summary>
        /// Reports each listed connection as a Snapshot call event with its local state. Calling
        /// device, called device and cause are always null here, and a null list reports nothing.
        /// </summary>
        public void OnSnapshotDataReceived(object cstaEvent)
        {
            SnapshotDeviceData snapshot = (SnapshotDeviceData)cstaEvent;
            if (snapshot.snapshotDeviceResponseInfo != null)
            {
                foreach (SnapshotDeviceResponseInfo info in snapshot.snapshotDeviceResponseInfo)
                {
                    client.CallStateChanged(CallId(info.connectionIdentifier), CallEventType.Snapshot, info.localConnectionState, null, null, null);
                }
            }
        }

        public void OnCallOriginatedEvent(object cstaEvent)
        {
            OriginatedEvent e = (OriginatedEvent)cstaEvent;
            // The Specified flags turn enum fields the message did not carry into null, so the
            // client can tell an absent state or cause from the enum's default value. The other
            // call-event handlers use the same pattern.
            NotifyCallState(e.originatedConnection, CallEventType.Originated, e.callingDevice, e.calledDevice,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallDeliveredEvent(object cstaEvent)
        {
            DeliveredEvent e = (DeliveredEvent)cstaEvent;
            NotifyCallState(e.connection, CallEventType.Delivered, e.callingDevice, e.calledDevice,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallEstablishedEvent(object cstaEvent)
        {
            EstablishedEvent e = (EstablishedEvent)cstaEvent;
            NotifyCallState(e.establishedConnection, CallEventType.Established, e.callingDevice, e.calledDevice,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallClearedEvent(object cstaEvent)
        {
            ConnectionClearedEvent e = (ConnectionClearedEvent)cstaEvent;
            // The null check is needed because Dictionary.Remove throws on a null key; removing an
            // id that is not stored does nothing. The entry is dropped before the client is
            // notified, so a later conferenced event with this key starts a fresh Conferencce.
            string callId = CallId(e.droppedConnection);
            if (callId != null)
            {
                conferences.Remove(callId);
            }
            NotifyCallState(e.droppedConnection, CallEventType.Cleared, null, null,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallHeldEvent(object cstaEvent)
        {
            HeldEvent e = (HeldEvent)cstaEvent;
            // Held, retrieved, initiated and cleared events pass no devices, so the client
            // receives null for the calling and called device.
            NotifyCallState(e.heldConnection, CallEventType.Held, null, null,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallRetrievedEvent(object cstaEvent)
        {
            RetrievedEvent e = (RetrievedEvent)cstaEvent;
            NotifyCallState(e.retrievedConnection, CallEventType.Retrieved, null, null,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallFailedEvent(object cstaEvent)
        {
            FailedEvent e = (FailedEvent)cstaEvent;
            NotifyCallState(e.failedConnection, CallEventType.Failed, e.callingDevice, e.calledDevice,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnServiceInitiatedEvent(object cstaEvent)
        {
            ServiceInitiatedEvent e = (ServiceInitiatedEvent)cstaEvent;
            NotifyCallState(e.initiatedConnection, CallEventType.Initiated, null, null,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallParkedEvent(object cstaEvent)
        {
            // Parked calls arrive as a QueuedEvent and are reported as CallEventType.Queued.
            QueuedEvent e = (QueuedEvent)cstaEvent;
            NotifyCallState(e.queuedConnection, CallEventType.Queued, e.callingDevice, e.calledDevice,
                e.localConnectionInfoSpecified ? e.localConnectionInfo : (LocalConnectionState?)null, e.causeSpecified ? e.cause : (EventCause?)null);
        }

        public void OnCallMutedEvent(object cstaEvent)
        {
            client.MicrophoneMuteChanged(((MicrophoneMuteEvent)cstaEvent).microphoneMuteOn);
        }

        public void OnAVMNewMessageEvent(object cstaEvent)
        {
            client.VoiceMailMessageChanged(((AVMNewMessageEvent)cstaEvent).message);
        }

        public void OnAVMMessageStateChangedEvent(object cstaEvent)
        {
            client.VoiceMailMessageChanged(((AVMMessageStateChangedEvent)cstaEvent).message);
        }

        public void OnAVMSnapshotEvent(object cstaEvent)
        {
            // A null message list becomes an empty array, so the client never receives null here.
            client.VoiceMailSnapshotReceived(((AVMSnapshotEvent)cstaEvent).message ?? new AVMMessage[0]);
        }

        public void OnOutOfServiceEvent(object cstaEvent)
        {
            // The flag is set before the client callback, so code run from OutOfService already
            // sees the new state; OnBackInServiceEvent clears it in the same order.
            adapter.IsIpoOutOfService = true;
            client.OutOfService();
        }

        public void OnBackInServiceEvent(object cstaEvent)
        {
            adapter.IsIpoOutOfService = false;
            client.BackInService();
        }

        public void OnCallLogEvent(object cstaEvent)
        {
            client.CallLogChanged(((CallLogEvent)cstaEvent).entry);
        }

        public void OnConferencedEvent(object cstaEvent)
        {
            ConferencedEvent e = (ConferencedEvent)cstaEvent;
            string primaryCallId = CallId(e.primaryOldCall);
            ConnectionListItem[] connections = e.conferenceConnections ?? new ConnectionListItem[0];
            // Example: if primaryOldCall is A and the first newConnection is B, the key is B; if
            // the list is empty or missing, the key falls back to A.
            string connectionId = connections.Length > 0 ? CallId(connections[0].newConnection) : primaryCallId;
            Conferencce conference;
            // A repeated event with the same key reuses the stored conference, so participants
            // build up across events instead of being replaced.
            if (!conferences.TryGetValue(connectionId, out conference))
            {
                conference = new Conferencce(primaryCallId, connectionId, false, string.Empty);
                conference.Adapter = adapter;
                conferences[connectionId] = conference;
            }
            foreach (ConnectionListItem item in connections)
            {
                // Endpoints without a value are skipped. A non-null result from Find means the
                // endpoint is already a participant, so it is not added again; a second event for
                // the same conference listing 201 and 203, where 201 exists, adds only 203.
                if (item.endpoint != null && conference.Find(item.endpoint.Value) == null)
                {
                    // The endpoint value fills both constructor arguments; the device id object
                    // and the new connection's call id are attached afterwards.
                    Participant participant = new Participant(item.endpoint.Value, item.endpoint.Value);
                    participant.DeviceId = item.endpoint;
                    participant.connectionID = CallId(item.newConnection);
                    conference.Add(participant);
                }
            }
            string conferencingDevice = Device(e.conferencingDevice);
            if (conferencingDevice != null)
            {
                // Find returns null when the conferencing device is not among the participants,
                // and Originator is then null.
                conference.Originator = conference.Find(conferencingDevice);
            }
            // Fires on every conferenced event, even when no participant was added.
            client.ConferenceChanged(conference);
        }

        public void OnConferenceLockedEvent(object cstaEvent)
        {
            ConferenceLockedEvent e = (ConferenceLockedEvent)cstaEvent;
            Conferencce conference;
            // Checking for null first avoids an ArgumentNullException from TryGetValue. An id with
            // no stored conference drops the event without notifying the client, so lock state
            // applies only after OnConferencedEvent has stored that conference.
            if (e.confUniqueId != null && conferences.TryGetValue(e.confUniqueId, out conference))
            {
                conference.IsLocked = e.isConfLocked;
                client.ConferenceChanged(conference);
            }
        }

        public void OnConferenceActiveSpeakerEvent(object cstaEvent)
        {
            ConferenceActiveSpeakerEvent e = (ConferenceActiveSpeakerEvent)cstaEvent;
            Conferencce conference;
            if (e.confUniqueId != null && conferences.TryGetValue(e.confUniqueId, out conference))
            {
                // Every participant is rewritten: an Id equal to activeSpeaker gives true and any
                // other gives false, so the previous speaker's flag is cleared.
                foreach (Participant participant in conference.Participants)
                {
                    participant.IsActiveSpeaker = participant.Id == e.activeSpeaker;
                }
                conference.ActiveSpeaker = conference.FindById(e.activeSpeaker);
                client.ConferenceChanged(conference);
            }
        }

        public void OnLogoutEvent(object cstaEvent)
        {
            client.LoggedOut();
        }

        public void OnARSRecordCallStartedEvent(object cstaEvent)
        {
            // CallId yields null when the connection or its Items are missing, and that null is
            // passed on to the client.
            client.RecordingChanged(CallId(((ARSRecordCallStartedEvent)cstaEvent).connection), true);
        }

        public void OnARSRecordCallStoppedEvent(object cstaEvent)
        {
            client.RecordingChanged(CallId(((ARSRecordCallStoppedEvent)cstaEvent).connection), false);
        }

        public void OnXMPPPresenceChangeEvent(object cstaEvent)
        {
            client.PresenceChanged(((presenceStates)cstaEvent).presenceState ?? new PresenceState[0]);
        }

        public void OnDirectoryChangeEvent(object cstaEvent)
        {
            client.DirectoryChanged();
        }

        public void OnTelephonyPresenceChangeEvent(object cstaEvent)
        {
            client.TelephonyPresenceChanged(((telephonyPresenceEvent)cstaEvent).telephonyPresence);
        }

        public void OnIMToReceiveEvent(object cstaEvent)
        {
            client.InstantMessageReceived(((IMToReceiveEvent)cstaEvent).im);
        }

        public void PhotoChangedEvent(object cstaEvent)
        {
            client.PhotoChanged(((PhotoChangedEvent)cstaEvent).jid);
        }

        public void DoNotDisturbSelfPresence(object cstaEvent)
        {
            client.DoNotDisturbChanged(((DoNotDisturbEvent)cstaEvent).doNotDisturbOn);
        }

        public void OnForwardingEvent(object cstaEvent)
        {
            ForwardingEvent e = (ForwardingEvent)cstaEvent;
            // forwardTo is optional; when it is absent the client receives null as the
            // destination.
            client.ForwardingChanged(e.forwardingType, e.forwardStatus, e.forwardTo != null ? e.forwardTo.Value : null);
        }

        private void NotifyCallState(ConnectionID connection, CallEventType eventType, SubjectDeviceID callingDevice, SubjectDeviceID calledDevice, LocalConnectionState? localState, EventCause? cause)
        {
            client.CallStateChanged(CallId(connection), eventType, localState, Device(callingDevice), Device(calledDevice), cause);
        }

        private static string CallId(ConnectionID connection)
        {
            // Returns Items[0] cast to string, or null when connection or Items is null or Items
            // is empty. A first item that is not a string throws InvalidCastException.
            return connection != null && connection.Items != null && connection.Items.Length > 0 ? (string)connection.Items[0] : null;
        }

        private static string Device(SubjectDeviceID device)
        {
            // Null when the device or its deviceIdentifier is missing; otherwise the identifier's
            // Value.
            return device != null && device.deviceIdentifier != null ? device.deviceIdentifier.Value : null;
        }
    }
}
