using System.Collections.Generic;

namespace Framework
{
    /// <summary>
    /// Why a conversation reached its state, by the text key the call control bar shows for it
    /// ("" for none). There is one instance per key, so reasons compare with Equals or ==.
    /// </summary>
    public class ConversationStateReasonText
    {
        private static readonly Dictionary<string, ConversationStateReasonText> reasons = new Dictionary<string, ConversationStateReasonText>();

        private readonly string reasonText;

        private ConversationStateReasonText(string reasonText)
        {
            this.reasonText = reasonText;
        }

        public static ConversationStateReasonText GetReasonText(string reasonText)
        {
            string key = reasonText ?? string.Empty;
            lock (reasons)
            {
                ConversationStateReasonText reason;
                if (!reasons.TryGetValue(key, out reason))
                {
                    reason = new ConversationStateReasonText(key);
                    reasons.Add(key, reason);
                }
                return reason;
            }
        }

        public override string ToString()
        {
            return reasonText;
        }
    }
}
