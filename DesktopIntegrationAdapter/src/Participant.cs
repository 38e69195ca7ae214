/*
 * Holds one conference member: an id and display name set at construction, a device, per-member
 * mute, hold, drop and active-speaker flags, and a back-reference to its Conferencce that
 * Conferencce.Add fills in. Every setter is internal, so only code in this assembly changes a
 * participant's state.
 */
using System;

namespace DesktopIntegration.Adapter
{
    public class Participant
    {
        public string Id
        {
            get;
            internal set;
        }

        public Participant(string _name, string id)
        {
            Id = id;
            name = _name;
        }
        public DeviceID DeviceId
        {
            get;
            internal set;
        }
        /// <summary>
        /// Reads DeviceId.Value directly, so DeviceId must be assigned before Extn is used or a
        /// NullReferenceException is thrown. The conference permission checks depend on this value.
        /// </summary>
        public string Extn
        {
            get { return DeviceId.Value; }
        }
        private Conferencce conference;
        public Conferencce Conference
        {
            get { return conference; }
            internal set { conference = value; }
        }
        public bool IsDropped
        {
            get;
            internal set;
        }
        public bool IsMuted
        {
            get;
            internal set;
        }
        public string connectionID
        {
            get;
            internal set;
        }
        public bool IsHeld
        {
            get;
            internal set;
        }
        public bool IsActiveSpeaker
        {
            get;
            internal set;
        }

        private string name;
        public String Name
        {
            get { return name; }
            internal set { name = value; }
        }
    }
}
