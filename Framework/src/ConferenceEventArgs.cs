/*
 * Pairs a conference identifier with the session and state fields inherited from
 * AbstractEventArgs.
 */
namespace Framework
{
    /// <summary>
    /// A conference's state change for one of its sessions.
    /// </summary>
    public class ConferenceEventArgs : AbstractEventArgs
    {
        public ConferenceEventArgs(string conferenceID, string sessionID, string state)
        {
            ConferenceID = conferenceID;
            SessionID = sessionID;
            State = state;
        }

        public string ConferenceID { get; set; }

        /// <summary>
        /// A null ID or session appears as empty text in the log line.
        /// </summary>
        public override string ToString()
        {
            return "ConferenceEventArgs: ConferenceID=" + ConferenceID + "; SessionID=" + SessionID + "; State=" + State;
        }
    }
}
