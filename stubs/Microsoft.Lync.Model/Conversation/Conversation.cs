// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Conversation): a conversation, its
// participants and its modalities (instant messaging only).
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        internal ParticipantCollectionChangedEventArgs(Participant participant)
        {
            Participant = participant;
        }

        public Participant Participant { get; private set; }
    }

    public class Participant
    {
        internal Participant(Conversation conversation, Contact contact, bool isSelf)
        {
            Conversation = conversation;
            Contact = contact;
            IsSelf = isSelf;
        }

        public Conversation Conversation { get; private set; }
        public Contact Contact { get; private set; }
        public bool IsSelf { get; private set; }
    }

    public class Conversation
    {
        private readonly List<Participant> participants = new List<Participant>();

        internal Conversation(Contact self)
        {
            participants.Add(new Participant(this, self, true));
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.InstantMessage, new InstantMessageModality() }
            };
        }

        public IList<Participant> Participants
        {
            get
            {
                lock (participants)
                {
                    return new List<Participant>(participants).AsReadOnly();
                }
            }
        }

        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;
        /// <summary>
        /// Never raised in this stub, which has no way to remove a participant; the Lync SDK raises
        /// it when a participant leaves the conversation.
        /// </summary>
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantRemoved;

        /// <summary>Adds the contact unless it already takes part, and tells the subscribers.</summary>
        public Participant AddParticipant(Contact contact)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }
            Participant participant;
            lock (participants)
            {
                participant = participants.Find(p => p.Contact == contact);
                if (participant != null)
                {
                    return participant;
                }
                participant = new Participant(this, contact, false);
                participants.Add(participant);
            }
            EventHandler<ParticipantCollectionChangedEventArgs> handler = ParticipantAdded;
            if (handler != null)
            {
                handler(this, new ParticipantCollectionChangedEventArgs(participant));
            }
            return participant;
        }
    }
}
