using System;

namespace OneXSparkXMLProvider
{
	/// <summary>
	/// Media types use lower-case wire names, for example AUDIO maps to "audio".
	/// </summary>
	public class MediaType
	{
		public enum TYPE : int
		{
			UNDEFINED,
			AUDIO,
			VIDEO,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.AUDIO:
					return "audio";
				case TYPE.VIDEO:
					return "video";
			}
			// UNDEFINED gives string.Empty.
			return string.Empty;
		}

		public static TYPE GetTypeFromName(string sName)
		{
			// Case-sensitive match. Unknown names give UNDEFINED.
			if (sName.CompareTo("audio") == 0)
				return TYPE.AUDIO;
			else if (sName.CompareTo("video") == 0)
				return TYPE.VIDEO;
			return TYPE.UNDEFINED;
		}
	}
}
