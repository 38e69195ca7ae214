/*
 * Converts the ringer mode enum to the names "on" and "off" and back, with UNDEFINED standing for
 * anything else.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class ASTRingerMode
	{
		public enum TYPE : int
		{
			UNDEFINED,
			ON,
			OFF,
		}

		/// <summary>
		/// UNDEFINED maps to an empty string.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.ON:
					return "on";
				case TYPE.OFF:
					return "off";
			}
			return string.Empty;
		}

		/// <summary>
		/// Matching is case-sensitive, so "On" returns UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("on") == 0)
				return TYPE.ON;
			else if (sName.CompareTo("off") == 0)
				return TYPE.OFF;
			return TYPE.UNDEFINED;
		}
	}
}
