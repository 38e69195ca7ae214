namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// The client of the adapter (the provider): its configuration and session, and the callbacks
    /// through which CSTAEventHandler passes on what the server's events carry. The callbacks run on
    /// the adapter's event and heartbeat threads.
    /// </summary>
    public interface INotification
    {
        ClientConfig Config { get; }

        string SessionId { get; set; }

        void AdapterErrorOccured(AdapterError error);

        /// <summary>
        /// A call of the user changed: callId names it for AnswerCall, HoldCall, ClearCall and the
        /// others; localState is the user's own connection (alerting on an incoming call).
        /// </summary>
        void CallStateChanged(string callId, CallEventType eventType, LocalConnectionState? localState, string callingDevice, string calledDevice, EventCause? cause);

        void ConferenceChanged(Conferencce conference);

        void MicrophoneMuteChanged(bool microphoneMuteOn);

        void RecordingChanged(string callId, bool recording);

        void ForwardingChanged(ForwardingType forwardingType, bool forwardStatus, string forwardTo);

        void DoNotDisturbChanged(bool doNotDisturbOn);

        /// <summary>
        /// The heartbeat keeps failing; ServerLinkUp follows when it answers again, and the client
        /// then logs in anew.
        /// </summary>
        void ServerLinkDown();

        void ServerLinkUp();

        /// <summary>
        /// The IP Office is out of service; the user is logged out until BackInService, after which
        /// the client logs in anew.
        /// </summary>
        void OutOfService();

        void BackInService();

        /// <summary>
        /// The server ended the session.
        /// </summary>
        void LoggedOut();

        void VoiceMailSnapshotReceived(AVMMessage[] messages);

        void VoiceMailMessageChanged(AVMMessage message);

        void CallLogChanged(callLogEntry entry);

        void PresenceChanged(PresenceState[] states);

        void TelephonyPresenceChanged(TelephonyPresence presence);

        void DirectoryChanged();

        void InstantMessageReceived(IM im);

        void PhotoChanged(string jid);
    }
}
