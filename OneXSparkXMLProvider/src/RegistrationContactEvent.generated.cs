/*
 * Converts registration contact events between the TYPE enum and names that are the member names
 * in uppercase. Every member except UNDEFINED round-trips through the two methods.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class RegistrationContactEvent
	{
		/// <summary>
		/// The values run from UNDEFINED at 0 to REJECTED at 9, with UNREGISTERED at 8. This enum
		/// is separate from RegistrationState, where UNREGISTERED is 3, so an integer cannot be
		/// carried from one to the other.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			REGISTERED,
			CREATED,
			REFRESHED,
			SHORTENED,
			EXPIRED,
			DEACTIVATED,
			PROBATION,
			UNREGISTERED,
			REJECTED,
		}

		/// <summary>
		/// UNDEFINED and unlisted integers return string.Empty.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.REGISTERED:
					return "REGISTERED";
				case TYPE.CREATED:
					return "CREATED";
				case TYPE.REFRESHED:
					return "REFRESHED";
				case TYPE.SHORTENED:
					return "SHORTENED";
				case TYPE.EXPIRED:
					return "EXPIRED";
				case TYPE.DEACTIVATED:
					return "DEACTIVATED";
				case TYPE.PROBATION:
					return "PROBATION";
				case TYPE.UNREGISTERED:
					return "UNREGISTERED";
				case TYPE.REJECTED:
					return "REJECTED";
			}
			return string.Empty;
		}

		/// <summary>
		/// Only exact uppercase names match; "registered" returns UNDEFINED. A null name throws.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("REGISTERED") == 0)
				return TYPE.REGISTERED;
			else if (sName.CompareTo("CREATED") == 0)
				return TYPE.CREATED;
			else if (sName.CompareTo("REFRESHED") == 0)
				return TYPE.REFRESHED;
			else if (sName.CompareTo("SHORTENED") == 0)
				return TYPE.SHORTENED;
			else if (sName.CompareTo("EXPIRED") == 0)
				return TYPE.EXPIRED;
			else if (sName.CompareTo("DEACTIVATED") == 0)
				return TYPE.DEACTIVATED;
			else if (sName.CompareTo("PROBATION") == 0)
				return TYPE.PROBATION;
			else if (sName.CompareTo("UNREGISTERED") == 0)
				return TYPE.UNREGISTERED;
			else if (sName.CompareTo("REJECTED") == 0)
				return TYPE.REJECTED;
			return TYPE.UNDEFINED;
		}
	}
}
