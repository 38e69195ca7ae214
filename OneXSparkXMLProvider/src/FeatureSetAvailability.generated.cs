/*
 * Converts feature set availability between the enum and the names "FS-Unavailable" and
 * "FS-Available". Any other input gives UNDEFINED or an empty string.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class FeatureSetAvailability
	{
		public enum TYPE : int
		{
			UNDEFINED,
			FSUNAVAILABLE,
			FSAVAILABLE,
		}

		/// <summary>
		/// UNDEFINED returns an empty string.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.FSUNAVAILABLE:
					return "FS-Unavailable";
				case TYPE.FSAVAILABLE:
					return "FS-Available";
			}
			return string.Empty;
		}

		/// <summary>
		/// Comparison is case-sensitive, so "fs-available" returns UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("FS-Unavailable") == 0)
				return TYPE.FSUNAVAILABLE;
			else if (sName.CompareTo("FS-Available") == 0)
				return TYPE.FSAVAILABLE;
			return TYPE.UNDEFINED;
		}
	}
}
