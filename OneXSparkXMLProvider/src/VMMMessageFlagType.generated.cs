/*
 * Converts voice message flags between the TYPE enum and the lowercase names "read", "private" and
 * "urgent". Unmatched input gives UNDEFINED or an empty string.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class VMMMessageFlagType
	{
		public enum TYPE : int
		{
			UNDEFINED,
			READ,
			PRIVATE,
			URGENT,
		}

		/// <summary>
		/// UNDEFINED and values outside the enum return string.Empty.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.READ:
					return "read";
				case TYPE.PRIVATE:
					return "private";
				case TYPE.URGENT:
					return "urgent";
			}
			return string.Empty;
		}

		/// <summary>
		/// Case-sensitive, so "Urgent" returns UNDEFINED rather than URGENT.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("read") == 0)
				return TYPE.READ;
			else if (sName.CompareTo("private") == 0)
				return TYPE.PRIVATE;
			else if (sName.CompareTo("urgent") == 0)
				return TYPE.URGENT;
			return TYPE.UNDEFINED;
		}
	}
}
