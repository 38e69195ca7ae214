/*
 * Declares read-only string properties for dialing-rule, codec and media-encryption settings, each
 * of which a concrete subclass must supply; this base class holds no state or logic of its own.
 */
namespace Framework
{
	public abstract class SettingsNameMap
	{
		public abstract string OutsideLinePrefix { get; }
		public abstract string CountryCode { get; }
		public abstract string AreaCode { get; }
		public abstract string ExchangeCode { get; }
		public abstract string InternationalPrefix { get; }
		public abstract string LongDistancePrefix { get; }
		public abstract string ExtensionLengths { get; }
		public abstract string NationalLengths { get; }
		public abstract string LocalCallPrefix { get; }
		/// <summary>
		/// The Chk-prefixed members return strings rather than booleans, so any on/off reading of
		/// them happens outside this class.
		/// </summary>
		public abstract string ChkEnableISAC { get; }
		public abstract string ChkISACSWBSupport { get; }
		public abstract string ChkEnableG722 { get; }
		public abstract string ChkEnableG729 { get; }
		public abstract string ChkEnableCN { get;  }
		public abstract string ChkEnableG711Alaw { get;  }
		public abstract string ChkEnableG711mulaw { get;  }
		public abstract string MediaEncryptionParameters { get;  }
		public abstract string EnableDialingRules { get;  }
	}
}
