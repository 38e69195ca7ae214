// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Extensibility): the automation that opens
// conversation windows. StartConversation makes a conversation of the signed-in user and the given
// participants and opens its window.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Lync.Model.Extensibility
{
    [Flags]
    public enum AutomationModalities
    {
        InstantMessage = 1
    }

    /// <summary>What a started conversation may carry besides its participants; the add-in passes none.</summary>
    public enum AutomationModalitySettings
    {
    }

    public class Automation
    {
        private readonly LyncClient client;
        private readonly List<ConversationWindow> windows = new List<ConversationWindow>();
        private int lastHandle = 0x10000;

        internal Automation(LyncClient client)
        {
            this.client = client;
        }

        public IAsyncResult BeginStartConversation(AutomationModalities conversationModes, IEnumerable<string> participantUris,
            IEnumerable<KeyValuePair<AutomationModalitySettings, object>> contextData, AsyncCallback callback, object state)
        {
            return StandInAsyncResult.Run(() => StartConversation(participantUris), callback, state);
        }

        public ConversationWindow EndStartConversation(IAsyncResult asyncResult)
        {
            return (ConversationWindow)StandInAsyncResult.End(asyncResult);
        }

        /// <summary>The open window of the conversation, or null when it has none.</summary>
        public ConversationWindow GetConversationWindow(Conversation.Conversation conversation)
        {
            lock (windows)
            {
                return windows.FirstOrDefault(w => w.Conversation == conversation);
            }
        }

        private ConversationWindow StartConversation(IEnumerable<string> participantUris)
        {
            List<string> uris = (participantUris ?? Enumerable.Empty<string>()).ToList();
            if (uris.Count == 0 || uris.Any(u => String.IsNullOrEmpty(u) || u.Trim().Length == 0))
            {
                throw new OperationException("A conversation needs one or more participant URIs");
            }
            List<Contact> contacts = uris.Select(u => client.ContactManager.GetContactByUri(u)).ToList();

            // The conversation is complete, with its window, when the client tells of it.
            Conversation.Conversation conversation = new Conversation.Conversation(client.Self.Contact);
            foreach (Contact contact in contacts)
            {
                conversation.AddParticipant(contact);
            }
            ConversationWindow window;
            lock (windows)
            {
                lastHandle += 4;
                window = new ConversationWindow(this, conversation, new IntPtr(lastHandle));
                windows.Add(window);
            }
            client.ConversationManager.AddConversation(conversation);
            return window;
        }

        /// <summary>Closing a window ends its conversation.</summary>
        internal void CloseWindow(ConversationWindow window)
        {
            bool removed;
            lock (windows)
            {
                removed = windows.Remove(window);
            }
            if (removed)
            {
                client.ConversationManager.RemoveConversation(window.Conversation);
            }
        }
    }
}
