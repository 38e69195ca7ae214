using System;

namespace OneXSparkXMLProvider
{
	/// <summary>
	/// The kind of a USB device change: ADDED travels as "added" and REMOVE as "removed".
	/// </summary>
	public class USBDeviceChange
	{
		public enum TYPE : int
		{
			UNDEFINED,
			ADDED,
			REMOVE,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.ADDED:
					return "added";
				case TYPE.REMOVE:
					return "removed";
			}
			// UNDEFINED gives string.Empty.
			return string.Empty;
		}

		public static TYPE GetTypeFromName(string sName)
		{
			// Case-sensitive match. Unknown names give UNDEFINED.
			if (sName.CompareTo("added") == 0)
				return TYPE.ADDED;
			else if (sName.CompareTo("removed") == 0)
				return TYPE.REMOVE;
			return TYPE.UNDEFINED;
		}
	}
}
