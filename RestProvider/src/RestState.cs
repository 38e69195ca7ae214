/// <summary>
/// This class defines all the states that RestProvider needs to maintain
/// </summary>
namespace RestProvider
{
    /// <summary>
    /// String constants for call states as they appear in the service's responses, plus a mapping
    /// that normalizes them for the add-in's conversation state.
    /// </summary>
    internal class RestState
    {
        public const string Idle = "idle";
        public const string Connecting = "connecting";
        public const string MakingCall = "makingcall";
        public const string Connected = "connected";
        /// <summary>
        /// Two spellings of the held state are kept, Held_AIE30 and Held_AIE23, and the mapper
        /// below folds both into "held".
        /// </summary>
        public const string Held_AIE30 = "held";
        public const string Held_AIE23 = "on_hold";
        public const string Unanswered = "unanswered";

        public const string Alerting = "alerting";
        public const string Answering = "answering";
        public const string Disconnecting = "disconnecting";
        public const string Disconnected = "disconnected";
        public const string Redirected = "redirected";

        /// <summary>
        /// Returns the input unchanged for each known state except "on_hold". An unknown string, or
        /// null, matches no case and leaves the "idle" default. For example, "on_hold" gives "held"
        /// and "ringing" gives "idle".
        /// </summary>
        public static string MapRestStateToAddinConversationState(string state)
        {
            string conversationState = RestState.Idle;
            switch (state)
            {
                case RestState.Idle:
                    conversationState = RestState.Idle;
                    break;
                case RestState.Connecting:
                    conversationState = RestState.Connecting;
                    break;
                case RestState.MakingCall:
                    conversationState = RestState.MakingCall;
                    break;
                case RestState.Connected:
                    conversationState = RestState.Connected;
                    break;
                case RestState.Held_AIE30:
                    conversationState = RestState.Held_AIE30;
                    break;
                // The only case that changes the value: "on_hold" becomes "held", so callers
                // compare against a single held state.
                case RestState.Held_AIE23:
                    conversationState = RestState.Held_AIE30;
                    break;
                case RestState.Unanswered:
                    conversationState = RestState.Unanswered;
                    break;
                case RestState.Alerting:
                    conversationState = RestState.Alerting;
                    break;
                case RestState.Answering:
                    conversationState = RestState.Answering;
                    break;
                case RestState.Disconnecting:
                    conversationState = RestState.Disconnecting;
                    break;
                case RestState.Disconnected:
                    conversationState = RestState.Disconnected;
                    break;
                case RestState.Redirected:
                    conversationState = RestState.Redirected;
                    break;
            }
            return conversationState;
        }
    }
}
