/*
 * Maps an availability text to a Lync ContactAvailability value through exact, case-sensitive
 * comparisons. "In A Call" only matches that exact capitalisation. Null or any unrecognised text
 * falls through to Free.
 */
using System;
using Microsoft.Lync.Model;

namespace LyncAddin
{
	public static class ContactAvailabilityHelper
	{
		public static ContactAvailability GetContactAvailabity(String contactAvailabilityValue)
		{
			if ("unknown".Equals(contactAvailabilityValue))
			{
				return ContactAvailability.None;
			}
			else if ("away".Equals(contactAvailabilityValue))
			{
				return ContactAvailability.Away;
			}
			else if ("busy".Equals(contactAvailabilityValue))
			{
				return ContactAvailability.Busy;
			}
			else if ("be right back".Equals(contactAvailabilityValue))
			{
				return ContactAvailability.TemporarilyAway;
			}
			else if ("do not disturb".Equals(contactAvailabilityValue))
			{
				return ContactAvailability.DoNotDisturb;
			}
			else if ("In A Call".Equals(contactAvailabilityValue))
			{
				// A call in progress is reported as Busy, the same value as "busy".
				return ContactAvailability.Busy;
			}
			else if ("inactive".Equals(contactAvailabilityValue))
			{
				return ContactAvailability.FreeIdle;
			}

			return ContactAvailability.Free;
		}
	}
}
