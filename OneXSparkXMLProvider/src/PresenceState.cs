using System;

namespace OneXSparkXMLProvider
{
	/// <summary>
	/// The presence the engine asks for. BUSY and ONPHONECALL publish busy-on-the-phone; any other
	/// value restores the state from before the call.
	/// </summary>
	public class PresenceState
	{
		public enum TYPE : int
		{
			UNDEFINED,
			AVAILABLE,
			BUSY,
			ONPHONECALL,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.AVAILABLE:
					return "available";
				case TYPE.BUSY:
					return "busy";
				case TYPE.ONPHONECALL:
					return "on-phone-call";
			}
			// UNDEFINED gives string.Empty.
			return string.Empty;
		}

		public static TYPE GetTypeFromName(string sName)
		{
			// Case-sensitive match. Unknown names give UNDEFINED.
			if (sName.CompareTo("available") == 0)
				return TYPE.AVAILABLE;
			else if (sName.CompareTo("busy") == 0)
				return TYPE.BUSY;
			else if (sName.CompareTo("on-phone-call") == 0)
				return TYPE.ONPHONECALL;
			return TYPE.UNDEFINED;
		}
	}
}
