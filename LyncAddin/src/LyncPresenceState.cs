using System;
using System.Collections.Generic;
using Microsoft.Lync.Model;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// A presence of the Lync client: its availability and the custom status published with it.
    /// "In a call" is Busy with the add-in's in-a-call status; the availability text uses the
    /// presence names of Constants.
    /// </summary>
    public class LyncPresenceState : PresenceState
    {
        /// <summary>
        /// The custom status id the add-in publishes as the activity while the user is on the phone.
        /// </summary>
        private const int IN_A_CALL_STATUS = 1;

        public static readonly LyncPresenceState FREE = new LyncPresenceState(ContactAvailability.Free);
        public static readonly LyncPresenceState BUSY = new LyncPresenceState(ContactAvailability.Busy);
        public static readonly LyncPresenceState BUSY_IN_A_CALL = new LyncPresenceState(ContactAvailability.Busy, IN_A_CALL_STATUS);
        public static readonly LyncPresenceState INVALID = new LyncPresenceState(ContactAvailability.Invalid);

        private readonly ContactAvailability contactAvailability;
        private readonly int lyncCustomStatus;

        public LyncPresenceState(ContactAvailability availability)
            : this(availability, 0)
        {
        }

        /// <summary>
        /// activity is the activity list the client reports; its first entry that is a positive
        /// number is the custom status.
        /// </summary>
        public LyncPresenceState(ContactAvailability availability, IList<object> activity)
            : this(availability, CustomStatusFromActivity(activity))
        {
        }

        private LyncPresenceState(ContactAvailability availability, int customStatus)
        {
            contactAvailability = availability;
            lyncCustomStatus = customStatus;
            Availability = (int)availability;
            CustomStatus = customStatus > 0 ? customStatus.ToString() : null;
        }

        public ContactAvailability ContactAvailability
        {
            get { return contactAvailability; }
        }

        public int LyncCustomStatus
        {
            get { return lyncCustomStatus; }
        }

        public override bool IsInACall()
        {
            return contactAvailability == ContactAvailability.Busy && lyncCustomStatus == IN_A_CALL_STATUS;
        }

        public override string AvailabilityString()
        {
            switch (contactAvailability)
            {
                case ContactAvailability.Free:
                    return Constants.PRESENCE_AVAILABLE;
                case ContactAvailability.FreeIdle:
                    return Constants.PRESENCE_INACTIVE;
                case ContactAvailability.Busy:
                    return IsInACall() ? Constants.PRESENCE_IN_A_CALL : Constants.PRESENCE_BUSY;
                case ContactAvailability.BusyIdle:
                    return Constants.PRESENCE_BUSY_IDLE;
                case ContactAvailability.DoNotDisturb:
                    return Constants.PRESENCE_DO_NOT_DISTURB;
                case ContactAvailability.TemporarilyAway:
                    return Constants.PRESENCE_BE_RIGHT_BACK;
                case ContactAvailability.Away:
                    return Constants.PRESENCE_AWAY;
                case ContactAvailability.Offline:
                    return Constants.PRESENCE_OFFLINE;
                default:
                    return Constants.PRESENCE_UNKNOWN;
            }
        }

        private static int CustomStatusFromActivity(IList<object> activity)
        {
            if (activity != null)
            {
                foreach (object entry in activity)
                {
                    int status;
                    if (entry != null && int.TryParse(entry.ToString(), out status) && status > 0)
                    {
                        return status;
                    }
                }
            }
            return 0;
        }
    }
}
