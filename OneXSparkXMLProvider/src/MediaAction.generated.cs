/*
 * Converts a media action enum to its lowercase name and back. Every member except UNDEFINED has
 * one name, and unknown input maps to UNDEFINED.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class MediaAction
	{
		/// <summary>
		/// UNDEFINED sits at 0, so UPDATE is 1 and UNMUTE is 5.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			UPDATE,
			START,
			STOP,
			MUTE,
			UNMUTE,
		}

		/// <summary>
		/// Anything without a case, including UNDEFINED, returns an empty string.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.UPDATE:
					return "update";
				case TYPE.START:
					return "start";
				case TYPE.STOP:
					return "stop";
				case TYPE.MUTE:
					return "mute";
				case TYPE.UNMUTE:
					return "unmute";
			}
			return string.Empty;
		}

		/// <summary>
		/// Whole strings are compared, so "unmute" never matches the "mute" branch. A null name
		/// throws.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("update") == 0)
				return TYPE.UPDATE;
			else if (sName.CompareTo("start") == 0)
				return TYPE.START;
			else if (sName.CompareTo("stop") == 0)
				return TYPE.STOP;
			else if (sName.CompareTo("mute") == 0)
				return TYPE.MUTE;
			else if (sName.CompareTo("unmute") == 0)
				return TYPE.UNMUTE;
			return TYPE.UNDEFINED;
		}
	}
}
