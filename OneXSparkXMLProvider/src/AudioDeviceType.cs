using System;

namespace OneXSparkXMLProvider
{
	/// <summary>
	/// Audio device kinds use the names the audio settings use, for example PLAYBACK maps to
	/// "playback".
	/// </summary>
	public class AudioDeviceType
	{
		public enum TYPE : int
		{
			UNDEFINED,
			PLAYBACK,
			MICROPHONE,
			RINGER,
		}

		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.PLAYBACK:
					return "playback";
				case TYPE.MICROPHONE:
					return "microphone";
				case TYPE.RINGER:
					return "ringer";
			}
			// UNDEFINED gives string.Empty.
			return string.Empty;
		}

		public static TYPE GetTypeFromName(string sName)
		{
			// Case-sensitive match. Unknown names give UNDEFINED.
			if (sName.CompareTo("playback") == 0)
				return TYPE.PLAYBACK;
			else if (sName.CompareTo("microphone") == 0)
				return TYPE.MICROPHONE;
			else if (sName.CompareTo("ringer") == 0)
				return TYPE.RINGER;
			return TYPE.UNDEFINED;
		}
	}
}
