namespace Framework
{
    /// <summary>
    /// A call's state change as a provider reports it: the two parties with their names, the
    /// session, the state and why the call got there.
    /// </summary>
    public class CallEventArgs : AbstractEventArgs
    {
        /// <summary>
        /// With no reason given the reason is the empty one, which the conversation takes as a
        /// plain disconnect.
        /// </summary>
        public CallEventArgs(Tel calling, string callingName, Tel called, string calledName, string sessionID, string state)
            : this(calling, callingName, called, calledName, sessionID, state, ConversationStateReasonText.GetReasonText(string.Empty))
        {
        }

        public CallEventArgs(Tel calling, string callingName, Tel called, string calledName, string sessionID, string state, ConversationStateReasonText reasonText)
        {
            Calling = calling;
            CallingName = callingName;
            Called = called;
            CalledName = calledName;
            SessionID = sessionID;
            State = state;
            ReasonText = reasonText;
        }

        public Tel Calling { get; set; }

        public string CallingName { get; set; }

        public Tel Called { get; set; }

        public string CalledName { get; set; }

        public ConversationStateReasonText ReasonText { get; set; }

        /// <summary> True when the provider reports the call as established on another device. </summary>
        public bool IsRemoteSessionEstablished { get; set; }

        public override string ToString()
        {
            return "CallEventArgs: Calling=" + (Calling == null ? "null" : Calling.Debug) + " (" + CallingName + "); Called=" + (Called == null ? "null" : Called.Debug) + " (" + CalledName + "); SessionID=" + SessionID + "; State=" + State + "; Reason=" + ReasonText + "; RemoteSession=" + IsRemoteSessionEstablished;
        }
    }
}
