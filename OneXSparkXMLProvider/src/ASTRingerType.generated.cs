/*
 * Converts ASTRingerType.TYPE to a lowercase name and back. Each of the four defined members has
 * one name, and UNDEFINED is the fallback both ways.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class ASTRingerType
	{
		/// <summary>
		/// UNDEFINED is at 0, so an unset field of this type reads as UNDEFINED.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			NORMAL,
			ABBREVIATED,
			DELAYED,
			NORING,
		}

		/// <summary>
		/// UNDEFINED or an out-of-range value returns string.Empty.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.NORMAL:
					return "normal";
				case TYPE.ABBREVIATED:
					return "abbreviated";
				case TYPE.DELAYED:
					return "delayed";
				case TYPE.NORING:
					return "noring";
			}
			return string.Empty;
		}

		/// <summary>
		/// This is the reverse of GetNameFromType, and the match is case-sensitive. For example,
		/// "noring" gives NORING, while "NoRing" or "" gives UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("normal") == 0)
				return TYPE.NORMAL;
			else if (sName.CompareTo("abbreviated") == 0)
				return TYPE.ABBREVIATED;
			else if (sName.CompareTo("delayed") == 0)
				return TYPE.DELAYED;
			else if (sName.CompareTo("noring") == 0)
				return TYPE.NORING;
			return TYPE.UNDEFINED;
		}
	}
}
