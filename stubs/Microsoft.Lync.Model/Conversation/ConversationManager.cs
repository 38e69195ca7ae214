// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Conversation): the client's conversations.
// Conversations are added by the automation's StartConversation and removed when their window closes.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class ConversationManager
    {
        private readonly List<Conversation> conversations = new List<Conversation>();

        internal ConversationManager()
        {
        }

        public IList<Conversation> Conversations
        {
            get
            {
                lock (conversations)
                {
                    return new List<Conversation>(conversations).AsReadOnly();
                }
            }
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        /// <summary>Lists a new conversation and tells the subscribers.</summary>
        internal void AddConversation(Conversation conversation)
        {
            // Unlike the Lync SDK, whose public AddConversation takes no argument and returns the
            // conversation it creates, this internal one only lists a conversation made elsewhere
            // and returns nothing.
            lock (conversations)
            {
                conversations.Add(conversation);
            }
            EventHandler<ConversationManagerEventArgs> handler = ConversationAdded;
            if (handler != null)
            {
                handler(this, new ConversationManagerEventArgs(conversation));
            }
        }

        internal void RemoveConversation(Conversation conversation)
        {
            bool removed;
            lock (conversations)
            {
                removed = conversations.Remove(conversation);
            }
            EventHandler<ConversationManagerEventArgs> handler = ConversationRemoved;
            if (removed && handler != null)
            {
                handler(this, new ConversationManagerEventArgs(conversation));
            }
        }
    }
}
