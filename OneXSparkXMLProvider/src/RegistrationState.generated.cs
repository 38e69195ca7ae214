/*
 * Converts registration state between the TYPE enum and uppercase names, with UNDEFINED for
 * anything that is not listed.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class RegistrationState
	{
		/// <summary>
		/// UNDEFINED is 0, REGISTEREDACTIVE is 1, REGISTEREDINACTIVE is 2 and UNREGISTERED is 3.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			REGISTEREDACTIVE,
			REGISTEREDINACTIVE,
			UNREGISTERED,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.REGISTEREDACTIVE:
					return "REGISTEREDACTIVE";
				case TYPE.REGISTEREDINACTIVE:
					return "REGISTEREDINACTIVE";
				case TYPE.UNREGISTERED:
					return "UNREGISTERED";
			}
			return string.Empty;
		}

		/// <summary>
		/// Whole-string comparison keeps "REGISTEREDACTIVE" and "REGISTEREDINACTIVE" apart, and
		/// lowercase input gives UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("REGISTEREDACTIVE") == 0)
				return TYPE.REGISTEREDACTIVE;
			else if (sName.CompareTo("REGISTEREDINACTIVE") == 0)
				return TYPE.REGISTEREDINACTIVE;
			else if (sName.CompareTo("UNREGISTERED") == 0)
				return TYPE.UNREGISTERED;
			return TYPE.UNDEFINED;
		}
	}
}
