/*
 * Holds one call session's fields and writes or reads them as child XML elements through the
 * XMLObject helpers. SerializeProperties writes the elements, and DeserializeProperties parses
 * them back from an XML string. Each optional int is paired with a Specified flag: the flag
 * decides whether the element is written and records whether it was found on reading. A nested
 * BridgedSessionInformation is written and read through that type's own SerializeProperties and
 * DeserializeProperties.
 */
using System;
using System.Xml;

namespace OneXSparkXMLProvider
{
	public class CallSessionInformation : XMLObject
	{
		public CallSessionInformation() : base()
		{
			// default construction
		}

		/// <summary>
		/// Two null references compare equal, and exactly one null compares unequal. Only when both
		/// are set does the comparison move on to Equals; the object casts keep this operator from
		/// calling itself.
		/// </summary>
		public static bool operator ==(CallSessionInformation lhs, CallSessionInformation rhs)
		{
			if ((object) lhs == null && (object) rhs == null)
				return (true);
			else if ((object) lhs == null || (object) rhs == null)
				return (false);
			return (lhs.Equals(rhs));
		}

		public static bool operator !=(CallSessionInformation lhs, CallSessionInformation rhs)
		{
			return (!(lhs == rhs));
		}

		/// <summary>
		/// The base comparison runs first, and then the fields are checked one by one, stopping at
		/// the first difference.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Returns false for null and for any object that is not a CallSessionInformation,
			// before the cast below.
			if ((obj as CallSessionInformation) == null)
				return (false);
			if (!base.Equals(obj))
				return (false);
			CallSessionInformation comp = (CallSessionInformation) obj;
			if (connectionId != comp.connectionId)
				return (false);
			if (remoteAddress != comp.remoteAddress)
				return (false);
			if (remoteUserExtension != comp.remoteUserExtension)
				return (false);
			if (remoteUserName != comp.remoteUserName)
				return (false);
			if (remoteUserContactId != comp.remoteUserContactId)
				return (false);
			if (remoteUserContactIdSpecified != comp.remoteUserContactIdSpecified)
				return (false);
			// This uses BridgedSessionInformation's own != operator or reference comparison,
			// whichever that type provides.
			if (bridgeInformation != comp.bridgeInformation)
				return (false);
			if (isConferenceSession != comp.isConferenceSession)
				return (false);
			if (conferenceId != comp.conferenceId)
				return (false);
			if (conferenceIdSpecified != comp.conferenceIdSpecified)
				return (false);
			if (connectionState != comp.connectionState)
				return (false);
			if (startTime != comp.startTime)
				return (false);
			if (lineAppearanceId != comp.lineAppearanceId)
				return (false);
			if (lineAppearanceIdSpecified != comp.lineAppearanceIdSpecified)
				return (false);
			if (lineAppearanceOwner != comp.lineAppearanceOwner)
				return (false);
			if (lineAppearanceOwnerLabel != comp.lineAppearanceOwnerLabel)
				return (false);
			if (remoteSession != comp.remoteSession)
				return (false);
			if (outgoing != comp.outgoing)
				return (false);
			return (true);
		}

		public override int GetHashCode()
		{
			return (base.GetHashCode());
		}

		/// <summary>
		/// Writes the elements in a fixed order. mediaType, remoteAddress and remoteUserName are
		/// always written. remoteUserExtension, lineAppearanceOwner and lineAppearanceOwnerLabel
		/// are written only when they are non-null. The three optional ints are written only when
		/// their Specified flag is true.
		/// </summary>
		public override void SerializeProperties(XmlTextWriter xmlWriter)
		{
			// Convert.ToString turns the int into decimal text; for example, 42 becomes "42".
			xmlWriter.WriteElementString("connectionId", Convert.ToString(connectionId));
			xmlWriter.WriteElementString("mediaType", mediaType);
			xmlWriter.WriteElementString("remoteAddress", remoteAddress);
			if (remoteUserExtension != null)
				xmlWriter.WriteElementString("remoteUserExtension", remoteUserExtension);
			xmlWriter.WriteElementString("remoteUserName", remoteUserName);
			if (remoteUserContactIdSpecified == true)
				xmlWriter.WriteElementString("remoteUserContactId", Convert.ToString(remoteUserContactId));
			// The bridge's fields are nested inside a bridgeInformation element, and the whole
			// block is skipped when the field is null.
			if (bridgeInformation != null)
			{
				xmlWriter.WriteStartElement (null, "bridgeInformation", null);
				bridgeInformation.SerializeProperties (xmlWriter);
				xmlWriter.WriteEndElement();
			}
			// The booleans go through WriteBoolElement and are read back by GetElementAsBool.
			WriteBoolElement(xmlWriter, "isConferenceSession", isConferenceSession);
			if (conferenceIdSpecified == true)
				xmlWriter.WriteElementString("conferenceId", Convert.ToString(conferenceId));
			xmlWriter.WriteElementString("connectionState", Convert.ToString(connectionState));
			xmlWriter.WriteElementString("startTime", Convert.ToString(startTime));
			if (lineAppearanceIdSpecified == true)
				xmlWriter.WriteElementString("lineAppearanceId", Convert.ToString(lineAppearanceId));
			if (lineAppearanceOwner != null)
				xmlWriter.WriteElementString("lineAppearanceOwner", lineAppearanceOwner);
			if (lineAppearanceOwnerLabel != null)
				xmlWriter.WriteElementString("lineAppearanceOwnerLabel", lineAppearanceOwnerLabel);
			WriteBoolElement(xmlWriter, "remoteSession", remoteSession);
			WriteBoolElement(xmlWriter, "outgoing", outgoing);
		}

		/// <summary>
		/// Fills every field from sXML, reading them in the same order that SerializeProperties
		/// writes them.
		/// </summary>
		public override void DeserializeProperties(string sXML)
		{
			// One flag is shared by the three optional int reads, and each result is copied into
			// its Specified field right after the read.
			bool bPresent = false;

			connectionId = GetElementAsInt(sXML, "connectionId");
			mediaType = GetElement(sXML, "mediaType");
			remoteAddress = GetElement(sXML, "remoteAddress");
			remoteUserExtension = GetElement(sXML, "remoteUserExtension");
			remoteUserName = GetElement(sXML, "remoteUserName");
			// The flag must be copied straight after each read, because the next optional read
			// reuses bPresent.
			remoteUserContactId = GetElementAsInt(sXML, "remoteUserContactId", ref bPresent);
			remoteUserContactIdSpecified = bPresent;
			// An empty result leaves bridgeInformation with whatever value it already had.
			string sStruct = GetElement(sXML, "bridgeInformation");
			// Only non-empty content creates a new BridgedSessionInformation, which then parses
			// its own substring.
			if (sStruct != string.Empty) {
				bridgeInformation = new BridgedSessionInformation();
				bridgeInformation.DeserializeProperties (sStruct);
			}
			isConferenceSession = GetElementAsBool(sXML, "isConferenceSession");
			conferenceId = GetElementAsInt(sXML, "conferenceId", ref bPresent);
			conferenceIdSpecified = bPresent;
			connectionState = GetElementAsInt(sXML, "connectionState");
			startTime = GetElementAsULong(sXML, "startTime");
			lineAppearanceId = GetElementAsInt(sXML, "lineAppearanceId", ref bPresent);
			lineAppearanceIdSpecified = bPresent;
			lineAppearanceOwner = GetElement(sXML, "lineAppearanceOwner");
			lineAppearanceOwnerLabel = GetElement(sXML, "lineAppearanceOwnerLabel");
			remoteSession = GetElementAsBool(sXML, "remoteSession");
			outgoing = GetElementAsBool(sXML, "outgoing");
		}
		
		public int connectionId;
	    public string mediaType;
	    public string remoteAddress;
		public string remoteUserExtension;
	    public string remoteUserName;
		public int remoteUserContactId;
		public bool remoteUserContactIdSpecified;
		public BridgedSessionInformation bridgeInformation;
		public bool isConferenceSession;
		public int conferenceId;
		public bool conferenceIdSpecified;
		public int connectionState;
		public UInt64 startTime;
		public int lineAppearanceId;
		public bool lineAppearanceIdSpecified;
		public string lineAppearanceOwner;
		public string lineAppearanceOwnerLabel;
		public bool remoteSession;
		/// <summary>
		/// This defaults to true, so a newly built object is outgoing until it is deserialized or
		/// set.
		/// </summary>
		public bool outgoing = true;
	}
}
