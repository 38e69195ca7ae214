/*
 * Converts socket connection event kinds between the TYPE enum and uppercase names that repeat the
 * member names. Unknown input maps to UNDEFINED, and UNDEFINED maps to an empty string.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class SocketConnectionEventType
	{
		/// <summary>
		/// UNDEFINED is 0, so CONNECTED is 1 and DISCONNECTED is 4.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			CONNECTED,
			CONNECTING,
			CONNECTTIMEOUT,
			DISCONNECTED,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.CONNECTED:
					return "CONNECTED";
				case TYPE.CONNECTING:
					return "CONNECTING";
				case TYPE.CONNECTTIMEOUT:
					return "CONNECTTIMEOUT";
				case TYPE.DISCONNECTED:
					return "DISCONNECTED";
			}
			return string.Empty;
		}

		/// <summary>
		/// Whole strings are compared, so "CONNECTING" is not taken for "CONNECTED". "connected"
		/// returns UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("CONNECTED") == 0)
				return TYPE.CONNECTED;
			else if (sName.CompareTo("CONNECTING") == 0)
				return TYPE.CONNECTING;
			else if (sName.CompareTo("CONNECTTIMEOUT") == 0)
				return TYPE.CONNECTTIMEOUT;
			else if (sName.CompareTo("DISCONNECTED") == 0)
				return TYPE.DISCONNECTED;
			return TYPE.UNDEFINED;
		}
	}
}
