namespace Framework
{
    /// <summary>
    /// What a conversation state string says about its call. A conversation is in a call from
    /// makingcall or alerting until disconnected; it is in an active call once the call is being
    /// set up or answered by this user and until it starts to end (an unanswered alerting call
    /// is not active).
    /// </summary>
    public static class AddinConversationState
    {
        public static bool isInACall(string state)
        {
            switch (state)
            {
                case "makingcall":
                case "alerting":
                case "answering":
                case "connecting":
                case "connected":
                case "held":
                case "disconnecting":
                    return true;
                default:
                    return false;
            }
        }

        public static bool isInAnActiveCall(string state)
        {
            switch (state)
            {
                case "makingcall":
                case "answering":
                case "connecting":
                case "connected":
                case "held":
                    return true;
                default:
                    return false;
            }
        }
    }
}
