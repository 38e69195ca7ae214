/*
 * Converts a one-member enhanced category enum to the name "PowerManager" and back.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class MessageBoxEnhancedCategory
	{
		public enum TYPE : int
		{
			UNDEFINED,
			POWERMANAGER,
		}

		/// <summary>
		/// Only POWERMANAGER has a name; everything else returns string.Empty.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.POWERMANAGER:
					return "PowerManager";
			}
			return string.Empty;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "powermanager" returns UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("PowerManager") == 0)
				return TYPE.POWERMANAGER;
			return TYPE.UNDEFINED;
		}
	}
}
