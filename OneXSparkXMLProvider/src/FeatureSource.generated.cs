/*
 * Converts the feature source enum to its text name and back. Only the two listed members have
 * names, and UNDEFINED covers everything else.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class FeatureSource
	{
		public enum TYPE : int
		{
			UNDEFINED,
			AVAYACMFNU,
			AUTMSGWT,
		}

		/// <summary>
		/// AUTMSGWT gives "aut-msg-wt", the same text that ASTFeatureButtonType uses for its own
		/// member.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.AVAYACMFNU:
					return "galdevia-cm-fnu";
				case TYPE.AUTMSGWT:
					return "aut-msg-wt";
			}
			return string.Empty;
		}

		/// <summary>
		/// A name that matches neither string exactly, including one that differs only in case,
		/// returns UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("galdevia-cm-fnu") == 0)
				return TYPE.AVAYACMFNU;
			else if (sName.CompareTo("aut-msg-wt") == 0)
				return TYPE.AUTMSGWT;
			return TYPE.UNDEFINED;
		}
	}
}
