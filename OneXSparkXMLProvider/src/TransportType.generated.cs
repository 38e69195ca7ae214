/*
 * Converts the transport type enum to lowercase names "udp", "tcp", "tls" and "auto" and back,
 * using UNDEFINED for anything else.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class TransportType
	{
		public enum TYPE : int
		{
			UNDEFINED,
			UDP,
			TCP,
			TLS,
			AUTO,
		}

		/// <summary>
		/// UNDEFINED returns an empty string.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.UDP:
					return "udp";
				case TYPE.TCP:
					return "tcp";
				case TYPE.TLS:
					return "tls";
				case TYPE.AUTO:
					return "auto";
			}
			return string.Empty;
		}

		/// <summary>
		/// Matching is case-sensitive, so "TCP" gives UNDEFINED. A null name throws on the first
		/// comparison.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("udp") == 0)
				return TYPE.UDP;
			else if (sName.CompareTo("tcp") == 0)
				return TYPE.TCP;
			else if (sName.CompareTo("tls") == 0)
				return TYPE.TLS;
			else if (sName.CompareTo("auto") == 0)
				return TYPE.AUTO;
			return TYPE.UNDEFINED;
		}
	}
}
