/*
 * Converts the join type enum to "bridge" or "single-step-conference" and parses those names back.
 * Unknown values map to UNDEFINED or an empty string.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class JoinType
	{
		public enum TYPE : int
		{
			UNDEFINED,
			BRIDGE,
			SINGLESTEPCONFERENCE,
		}

		/// <summary>
		/// UNDEFINED and unlisted values yield string.Empty.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.BRIDGE:
					return "bridge";
				case TYPE.SINGLESTEPCONFERENCE:
					return "single-step-conference";
			}
			return string.Empty;
		}

		/// <summary>
		/// The name must match exactly, hyphens included; "singlestepconference" gives UNDEFINED.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("bridge") == 0)
				return TYPE.BRIDGE;
			else if (sName.CompareTo("single-step-conference") == 0)
				return TYPE.SINGLESTEPCONFERENCE;
			return TYPE.UNDEFINED;
		}
	}
}
