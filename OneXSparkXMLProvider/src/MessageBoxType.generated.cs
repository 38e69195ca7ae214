/*
 * Converts message box button layouts between the TYPE enum and their text names. GetNameFromType
 * and GetTypeFromName list the same nineteen names, so a name produced by one is parsed back to
 * the same member by the other. UNDEFINED has no name and is the result for any unmatched string.
 */
using System;

namespace OneXSparkXMLProvider
{
	public class MessageBoxType
	{
		/// <summary>
		/// UNDEFINED is 0, so OK is 1 and HELP is 19; the integer values follow this order.
		/// </summary>
		public enum TYPE : int
		{
			UNDEFINED,
			OK,
			OKCANCEL,
			YESNO,
			NONE,
			LOGOFF,
			CONTINUECANCEL,
			INACTIVELOGIN,
			EMERGCALLINPROG,
			CONTINUELOGOFF,
			DEFAULTCANCEL,
			APPOINTMENTPOPUP,
			APPOINTMENTPOPUPCALL,
			OKCONFIG,
			CANCEL,
			TALKCANCEL,
			YESCANCEL,
			EXIT,
			BACK,
			HELP,
		}

		/// <summary>
		/// The names mix casing styles. Some are all lowercase, such as "okcancel" and
		/// "inactivelogin", while others are camelCase, such as "continueCancel" and
		/// "appointmentPopUp", so each must be kept exactly as written.
		/// </summary>
		public static string GetNameFromType(TYPE eType)
		{
			switch (eType)
			{
				case TYPE.OK:
					return "ok";
				case TYPE.OKCANCEL:
					return "okcancel";
				case TYPE.YESNO:
					return "yesno";
				case TYPE.NONE:
					return "none";
				case TYPE.LOGOFF:
					return "logoff";
				case TYPE.CONTINUECANCEL:
					return "continueCancel";
				case TYPE.INACTIVELOGIN:
					return "inactivelogin";
				case TYPE.EMERGCALLINPROG:
					return "emergcallinprog";
				case TYPE.CONTINUELOGOFF:
					return "continueLogoff";
				case TYPE.DEFAULTCANCEL:
					return "defaultCancel";
				case TYPE.APPOINTMENTPOPUP:
					return "appointmentPopUp";
				case TYPE.APPOINTMENTPOPUPCALL:
					return "appointmentPopUpCall";
				case TYPE.OKCONFIG:
					return "okConfig";
				case TYPE.CANCEL:
					return "cancel";
				case TYPE.TALKCANCEL:
					return "talkCancel";
				case TYPE.YESCANCEL:
					return "yesCancel";
				case TYPE.EXIT:
					return "exit";
				case TYPE.BACK:
					return "back";
				case TYPE.HELP:
					return "help";
			}
			return string.Empty;
		}

		/// <summary>
		/// Each branch compares the whole string, so "appointmentPopUpCall" does not stop at the
		/// "appointmentPopUp" branch and correctly returns APPOINTMENTPOPUPCALL. Because matching
		/// is case-sensitive, "OkCancel" or "continuecancel" returns UNDEFINED. A null name throws
		/// on the first CompareTo.
		/// </summary>
		public static TYPE GetTypeFromName(string sName)
		{
			if (sName.CompareTo("ok") == 0)
				return TYPE.OK;
			else if (sName.CompareTo("okcancel") == 0)
				return TYPE.OKCANCEL;
			else if (sName.CompareTo("yesno") == 0)
				return TYPE.YESNO;
			else if (sName.CompareTo("none") == 0)
				return TYPE.NONE;
			else if (sName.CompareTo("logoff") == 0)
				return TYPE.LOGOFF;
			else if (sName.CompareTo("continueCancel") == 0)
				return TYPE.CONTINUECANCEL;
			else if (sName.CompareTo("inactivelogin") == 0)
				return TYPE.INACTIVELOGIN;
			else if (sName.CompareTo("emergcallinprog") == 0)
				return TYPE.EMERGCALLINPROG;
			else if (sName.CompareTo("continueLogoff") == 0)
				return TYPE.CONTINUELOGOFF;
			else if (sName.CompareTo("defaultCancel") == 0)
				return TYPE.DEFAULTCANCEL;
			else if (sName.CompareTo("appointmentPopUp") == 0)
				return TYPE.APPOINTMENTPOPUP;
			else if (sName.CompareTo("appointmentPopUpCall") == 0)
				return TYPE.APPOINTMENTPOPUPCALL;
			else if (sName.CompareTo("okConfig") == 0)
				return TYPE.OKCONFIG;
			else if (sName.CompareTo("cancel") == 0)
				return TYPE.CANCEL;
			else if (sName.CompareTo("talkCancel") == 0)
				return TYPE.TALKCANCEL;
			else if (sName.CompareTo("yesCancel") == 0)
				return TYPE.YESCANCEL;
			else if (sName.CompareTo("exit") == 0)
				return TYPE.EXIT;
			else if (sName.CompareTo("back") == 0)
				return TYPE.BACK;
			else if (sName.CompareTo("help") == 0)
				return TYPE.HELP;
			return TYPE.UNDEFINED;
		}
	}
}
