// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the running Lync client that the add-in
// is hosted beside. It can't be had here, so this assembly keeps the client in the process itself:
// one client, signed in as the Windows user, with its contacts and conversations in memory. Only
// the members that LyncAddin calls, under the SDK's names, written from those callers.
using System;

namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        Invalid,
        SignedOut,
        SignedIn
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; private set; }
        public ClientState NewState { get; private set; }
    }

    /// <summary>
    /// The client: GetClient gives the one instance of the process, signed in as the user the
    /// contacts file names, else as sip:user@domain of the Windows account that runs it.
    /// </summary>
    public class LyncClient
    {
        private static readonly object clientLock = new object();
        private static LyncClient client;
        private static Extensibility.Automation automation;

        private LyncClient()
        {
            ContactManager = new ContactManager();
            ConversationManager = new Conversation.ConversationManager();
            string domain = String.IsNullOrEmpty(Environment.UserDomainName) ? Environment.MachineName : Environment.UserDomainName;
            Self = new Self(ContactManager.GetContactByUri(ContactManager.SelfUri ?? ("sip:" + Environment.UserName + "@" + domain).ToLowerInvariant()));
            State = ClientState.SignedIn;
        }

        public static LyncClient GetClient()
        {
            lock (clientLock)
            {
                if (client == null)
                {
                    client = new LyncClient();
                }
                return client;
            }
        }

        public static Extensibility.Automation GetAutomation()
        {
            lock (clientLock)
            {
                if (automation == null)
                {
                    automation = new Extensibility.Automation(GetClient());
                }
                return automation;
            }
        }

        public ClientState State { get; private set; }

        public Self Self { get; private set; }

        public ContactManager ContactManager { get; private set; }

        public Conversation.ConversationManager ConversationManager { get; private set; }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
    }
}
