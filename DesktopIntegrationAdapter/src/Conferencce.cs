/*
 * Tracks one conference call: its primary call id, connection id and name, plus a list of
 * Participant objects kept in the order they were added. Add links each participant back to this
 * conference. Find, FindById and Contains scan that list in order and stop at the first match. The
 * permission checks compare the originator's extension with the Adapter's Extension, so Adapter
 * must be set before they are read whenever Originator is non-null.
 */
using System;
using System.Collections.Generic;

namespace DesktopIntegration.Adapter
{
    public class Conferencce 
    {
        private IAdapter adapter;
        public bool IsMeetMeConference
        {
            get { return isMeetMeConference; }
        }

        public Participant Originator
        {
            get { return originator; }
            internal set { originator = value; }
        }

        public string ConnectionId
        {
            get;
            internal set;
        }
        public IEnumerable<Participant> Participants
        {
            get { return participants; }
        }
        private Participant originator;
        private List<Participant> participants;
        private bool isMeetMeConference;
        private string primaryCallId;

        public Conferencce(string _primaryCallId, string connectionId, bool isMeetMeConf, string conferenceName)
        {
            
            isMeetMeConference = isMeetMeConf;
            ConnectionId = connectionId;
            this.primaryCallId = _primaryCallId;
            this.name = conferenceName;
            Number = string.Empty;
            // conferenceName must be non-null, because its Length is read here. Number is the name
            // minus its first five characters: "abcde123" (length 8) gives Substring(5, 3) =
            // "123". A name of exactly five characters gives an empty Number, and a shorter name
            // keeps string.Empty.
            if (name.Length >= 5)
            {
                Number = name.Substring(5, name.Length - 5);
            }
            participants = new List<Participant>();
            
        }
        public IAdapter Adapter
        {
            get { return adapter; }
            set { adapter = value; }
        }
        /// <summary>
        /// No duplicate check is made, so adding the same participant twice lists it twice and
        /// ParticipantCount counts both.
        /// </summary>
        public void Add(Participant participant)
        {
            participant.Conference = this;
            participants.Add(participant);
        }
        /// <summary>
        /// List.Remove drops only the first matching reference, and participant.Conference still
        /// points at this conference afterwards.
        /// </summary>
        public void Remove(Participant participant)
        {
            participants.Remove(participant);
           
        }
        /// <summary>
        /// Matches on DeviceId.Value, so every participant in the list needs a non-null DeviceId or
        /// the scan throws.
        /// </summary>
        public bool Contains(string extn)
        {
            foreach (Participant participant in participants)
            {
                if (participant.DeviceId.Value == extn)
                    return true;
            }
            return false;
        }
        public int ParticipantCount
        {
            get { return participants.Count; }
        }
        public bool CanMuteParticipants
        {
            // True only when an originator exists and its extension equals the local adapter's
            // extension; false when Originator is null.
            get
            {
                if (originator != null && originator.Extn == adapter.Extension)
                    return true;
                return false;
            }
        }
        public bool CanDropParticipants
        {
            get
            {
                if (originator != null && originator.Extn == adapter.Extension)
                    return true;
                return false;
            }
        }
        public bool CanLockConference
        {
            get
            {
                // Uses the same originator check as muting and dropping, and also requires the
                // conference to have been created as a meet-me conference.
                if ((isMeetMeConference) && (originator != null) && (originator.Extn == adapter.Extension))
                    return true;
                return false;
            }
        }
        public string PrimaryCall
        {
            get { return primaryCallId; }
            internal set { primaryCallId = value; }
        }
        /// <summary>
        /// Returns the first participant whose device value equals extn, or null. Unlike Contains,
        /// it hands back the object, so callers can update that participant.
        /// </summary>
        internal Participant Find(string extn)
        {
            foreach (Participant participant in participants)
            {
                if (participant.DeviceId.Value == extn)
                    return participant;
            }
            return null;
        }

        /// <summary>
        /// Looks up by Participant.Id rather than by device, and returns null when nothing matches.
        /// </summary>
        internal Participant FindById(string id)
        {
            foreach (Participant item in participants)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
        public bool IsLocked
        {get; internal set;}
        public bool IsMuted
        { get; internal set; }
        private String name;
        public String Name
        {
            get { return name; }
        }
        public String Number
        {
            get;
            internal set;
        }
        public Participant ActiveSpeaker
        {
            get;
            internal set;
        }

    }
}
