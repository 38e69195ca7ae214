using System;

namespace OneXSparkXMLProvider
{
	/// <summary>
	/// Why video went idle: "LocalStop" or "RemoteStop", as the video control compares them.
	/// </summary>
	public class VideoIdleReason
	{
		public enum TYPE : int
		{
			UNDEFINED,
			LOCALSTOP,
			REMOTESTOP,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.LOCALSTOP:
					return "LocalStop";
				case TYPE.REMOTESTOP:
					return "RemoteStop";
			}
			// UNDEFINED gives string.Empty.
			return string.Empty;
		}

		public static TYPE GetTypeFromName(string sName)
		{
			// Case-sensitive match. Unknown names give UNDEFINED.
			if (sName.CompareTo("LocalStop") == 0)
				return TYPE.LOCALSTOP;
			else if (sName.CompareTo("RemoteStop") == 0)
				return TYPE.REMOTESTOP;
			return TYPE.UNDEFINED;
		}
	}
}
