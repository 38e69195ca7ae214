/*
 * Converts ASTFeatureButtonType.TYPE values to their text names and back. GetNameFromType and
 * GetTypeFromName give each other's inputs for every member except UNDEFINED, which has no name.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class ASTFeatureButtonType
	{
		/// <summary>
		/// UNDEFINED is first, so its value is 0 and default(TYPE) is UNDEFINED.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			CALLAPPR,
			BRDGAPPR,
			AUTMSGWT,
			FNU,
			AUTODIAL,
		}

		/// <summary>
		/// Any value without a case, UNDEFINED included, falls through to an empty string; for
		/// example, passing (TYPE)9 returns "".
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.CALLAPPR:
					return "call-appr";
				case TYPE.BRDGAPPR:
					return "brdg-appr";
				case TYPE.AUTMSGWT:
					return "aut-msg-wt";
				case TYPE.FNU:
					return "FNU";
				case TYPE.AUTODIAL:
					return "autodial";
			}
			return string.Empty;
		}

		/// <summary>
		/// The match is case-sensitive, so "fnu" gives UNDEFINED and only "FNU" gives FNU. A null
		/// name throws on the first CompareTo.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("call-appr") == 0)
				return TYPE.CALLAPPR;
			else if (sName.CompareTo("brdg-appr") == 0)
				return TYPE.BRDGAPPR;
			else if (sName.CompareTo("aut-msg-wt") == 0)
				return TYPE.AUTMSGWT;
			else if (sName.CompareTo("FNU") == 0)
				return TYPE.FNU;
			else if (sName.CompareTo("autodial") == 0)
				return TYPE.AUTODIAL;
			return TYPE.UNDEFINED;
		}
	}
}
