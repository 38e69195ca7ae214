/*
 * Converts call redirect reasons between the TYPE enum and their text names, with UNDEFINED as the
 * fallback in both directions. The two methods use the same ten names, so each defined member
 * round-trips.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class RedirectReason
	{
		public enum TYPE : int
		{
			UNDEFINED,
			CFI,
			CFB,
			CFNR,
			PICKUP,
			SAC,
			COVERBUSY,
			COVERNOREPLY,
			BRIDGEON,
			VDN,
			TRANSFER,
		}

		/// <summary>
		/// Name casing varies. The abbreviations are uppercase ("CFI", "VDN"), others are lowercase
		/// with hyphens ("cover-no-reply"), and "Transfer" starts with a capital, so any change
		/// here must also be made in GetTypeFromName.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.CFI:
					return "CFI";
				case TYPE.CFB:
					return "CFB";
				case TYPE.CFNR:
					return "CFNR";
				case TYPE.PICKUP:
					return "pickup";
				case TYPE.SAC:
					return "SAC";
				case TYPE.COVERBUSY:
					return "cover-busy";
				case TYPE.COVERNOREPLY:
					return "cover-no-reply";
				case TYPE.BRIDGEON:
					return "bridge-on";
				case TYPE.VDN:
					return "VDN";
				case TYPE.TRANSFER:
					return "Transfer";
			}
			return string.Empty;
		}

		/// <summary>
		/// This is case-sensitive. "Transfer" gives TRANSFER, but "transfer" and "Pickup" give
		/// UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("CFI") == 0)
				return TYPE.CFI;
			else if (sName.CompareTo("CFB") == 0)
				return TYPE.CFB;
			else if (sName.CompareTo("CFNR") == 0)
				return TYPE.CFNR;
			else if (sName.CompareTo("pickup") == 0)
				return TYPE.PICKUP;
			else if (sName.CompareTo("SAC") == 0)
				return TYPE.SAC;
			else if (sName.CompareTo("cover-busy") == 0)
				return TYPE.COVERBUSY;
			else if (sName.CompareTo("cover-no-reply") == 0)
				return TYPE.COVERNOREPLY;
			else if (sName.CompareTo("bridge-on") == 0)
				return TYPE.BRIDGEON;
			else if (sName.CompareTo("VDN") == 0)
				return TYPE.VDN;
			else if (sName.CompareTo("Transfer") == 0)
				return TYPE.TRANSFER;
			return TYPE.UNDEFINED;
		}
	}
}
