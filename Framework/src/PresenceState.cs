/*
 * Abstract base that stores an integer availability and custom status text, while subclasses
 * decide whether a call is in progress and how availability reads as text.
 */
using System;

namespace Framework
{

    public abstract class PresenceState
    {
        private int availability;
        private String customStatus;

        public abstract bool IsInACall();
        public abstract String AvailabilityString();

        public int Availability
        {
            get { return availability; }
            set { this.availability = value; }
        }

        public String CustomStatus
        {
            get { return customStatus; }
            set { this.customStatus = value; }
        }
    }

}
