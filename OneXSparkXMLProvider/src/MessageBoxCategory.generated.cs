/*
 * Converts the message box category enum to "local" or "status" and back, using UNDEFINED for
 * anything else.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class MessageBoxCategory
	{
		public enum TYPE : int
		{
			UNDEFINED,
			LOCAL,
			STATUS,
		}

		/// <summary>
		/// Unmatched values give an empty string.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.LOCAL:
					return "local";
				case TYPE.STATUS:
					return "status";
			}
			return string.Empty;
		}

		/// <summary>
		/// The match is case-sensitive, so "Local" returns UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("local") == 0)
				return TYPE.LOCAL;
			else if (sName.CompareTo("status") == 0)
				return TYPE.STATUS;
			return TYPE.UNDEFINED;
		}
	}
}
