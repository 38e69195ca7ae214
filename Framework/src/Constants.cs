using System;
using System.Linq;

namespace Framework
{
	/// <summary>
	/// Every member is a const, so its value is copied into each assembly that reads it at build
	/// time; after changing a value, rebuild every project that uses it or it keeps the old one.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// LYNC_PROJECT_NAME
		/// </summary>
        public const string LYNC_PROJECT_NAME = "LyncAddin";

		/// <summary>
		/// MOC_PROJECT_NAME
		/// </summary>
        public const string MOC_PROJECT_NAME = "MocAddin";

		/// <summary>
		/// CONTACT_FILE_NAME
		/// </summary>
        public const string CONTACT_FILE_NAME = "ContactInfo.xml";

		/// <summary>
		/// UNKNOWN_CONTACT
		/// </summary>
        public const string UNKNOWN_CONTACT = "unknown";

		/// <summary>
		/// LYNC_MESSAGE_BOX_TITLE
		/// </summary>
        public const string LYNC_MESSAGE_BOX_TITLE = "Galdevia Microsoft Lync Integration";

		/// <summary>
		/// MOC_MESSAGE_BOX_TITLE
		/// </summary>
        public const string MOC_MESSAGE_BOX_TITLE = "Galdevia MC Add-in";

        public const string ProductName = "Galdevia Microsoft Lync Integration";
        public const string LyncAddinProductName = "Galdevia Microsoft Lync Integration";
        public const string MOCAddinProductName = "Galdevia Microsoft Communicator Add-in";

        public const string CopyRight = "© 2012 Galdevia Inc. ";

        // MOC version validation
        public const string MOC_VERSION_REQUIRED = "3.5.6907.196";
        public const string LYNC_VERSION_REQUIRED = "4.0.7577.0";

        // Find MOC client registry storage
        public const string MOC_REGISTRY_PATH = "SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
        /// <summary>
        /// The Wow6432Node variants are where the 32-bit view of HKLM\SOFTWARE appears when it is
        /// read from a 64-bit process. Each x64 path must stay the same as its plain path with that
        /// one segment inserted.
        /// </summary>
        public const string MOC_X64_REGISTRY_PATH = "SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
        /// <summary>
        /// This is the same key as MOC_REGISTRY_PATH, and the x64 pair below matches too, so both
        /// client checks read the same registry location.
        /// </summary>
        public const string LYNC_REGISTRY_PATH = "SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
        public const string LYNC_X64_REGISTRY_PATH = "SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";

        public const string MCADDIN_REGISTRY_PATH = "SOFTWARE\\Galdevia\\Galdevia MC Add-in";
        public const string MCADDIN_X64_REGISTRY_PATH = "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia MC Add-in";
        public const string LYNCADDIN_REGISTRY_PATH = "SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration";
        public const string LYNCADDIN_X64_REGISTRY_PATH = "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia Microsoft Lync Integration";

        public const string MVC_LOCALE_REGISTRY_PATH = "SOFTWARE\\Microsoft\\Communicator\\SessionManager\\Apps\\{856A7FDB-05E8-4fE8-B3FB-8A51F0A4A393}";
        /// <summary>
        /// This path uses "Software" and a verbatim string where its neighbours use "SOFTWARE" and
        /// escaped backslashes. Registry key names are case-insensitive and both string forms
        /// produce the same backslashes, so the path still matches.
        /// </summary>
        public const string MVC_X64_LOCALE_REGISTRY_PATH = @"Software\Wow6432Node\Microsoft\Communicator\SessionManager\Apps\{856A7FDB-05E8-4fE8-B3FB-8A51F0A4A393}";
        public const string MVID_LOCALE_REGISTRY_PATH = "SOFTWARE\\Microsoft\\Communicator\\SessionManager\\Apps\\{97CB4263-96B1-4CBE-81AE-D3955FF182B9}";
        public const string MVID_X64_LOCALE_REGISTRY_PATH = @"Software\Wow6432Node\Microsoft\Communicator\SessionManager\Apps\{97CB4263-96B1-4CBE-81AE-D3955FF182B9}";

        public const string COMMUNICATOR_POLICY_SETTING_PATH = @"Software\Policies\Microsoft\Communicator";
        public const string COMMUNICATOR_TELEPHONY_KEY_NAME = "TelephonyMode";
        public const string COMMUNICATOR_COMPONENT_ID_KEY_NAME = "ComponentID";
        /// <summary>
        /// MVC_NAME and MVID_NAME hold the same value name, read under their separate application
        /// keys.
        /// </summary>
        public const string MVC_NAME = "Name";
        public const string MVID_NAME = "Name";

        /// <summary>
        /// The trailing spaces are part of the value. A trimmed string would no longer equal this
        /// one in an exact comparison, so keep the spaces as written.
        /// </summary>
        public const string LYNC_MAINWINDOW_TITLE = "Microsoft Lync          ";

        // MOC response msg
        public const string CALL_NOT_FOUND = "call not found";
        public const int DIALPAD_ICON_OFFSET = 20;

        public const string MOCEXE = "communicator.exe";

        public const string GaldeviaName = "Galdevia";
        public const string GaldeviaLyncAddinName = "Galdevia Microsoft Lync Integration";
        public const string GaldeviaMocAddinName = "Galdevia MC Add-in";

        /// <summary>
        /// HELP_SETS_NAME
        /// </summary>
        public const string HELP_SETS_NAME = "NN10850";

        /// <summary>
        /// REST_HELP_SETS_NAME
        /// </summary>
        public const string REST_HELP_SETS_NAME = "02-604123";

        public const string IPOREST_HELP_SETS_NAME = "02-604138";

        public const string DEVICE_TYPE_COMPUTER = "computer";
        public const string DEVICE_TYPE_PHONE = "phone";
        public const string DEVICE_TYPE_TELECOMMUTER = "telecommuter";

        public const string PROVIDER_TYPE_CM323 = "cm323";
        public const string PROVIDER_TYPE_CM323SC = "cm323sc";
        public const string PROVIDER_TYPE_REST = "rest";
        public const string PROVIDER_TYPE_TELECOMMUTER = "telecommuter";
        public const string PROVIDER_TYPE_IPOREST = "iporest";

        public const string APPLICATION_PATH = "ApplicationPath";
        public const string DEFAULT_PROVIDER = "DefaultProvider";
        public const string ACTIVE_PROVIDER = "ActiveProvider";
        public const string SUPPORTED_PROVIDERS = "SupportedProviders";
        public const string SUPPORTED_EMAIL_ADDRESS = "SupportEmailAddress";
        public const string Debug = "Debug";
        public const string Branding = "Branding";
        public const string DEFAULTTHEME = "DefaultTheme";
        public const string VoiceMailDN = "VoiceMailDN";
        public const string PUBLISH_PRESENCE_ENABLED = "PublishPresenceEnabled";
        public const string ONGOING_CALLS_AT_LAST_SHUTDOWN = "ActiveCallAtLastShutdown";
        public const string IPHash = "IPHash";
        public const string IPHash_ENABLED = "IPHash_Enabled";
        public const string VersionNum = "VersionNum";
        public const string BuildNum = "BuildNum";
        public const string PBX_PREFIXES = "PBXPrefixes";
        public const string SwitchModeTimer = "SwitchModeTimer";
        public const string EnableRedirect = "EnableRedirect";
        public const string EnableDTMF = "EnableDTMF";
        public const string EnableCFWD = "EnableCFWD";
        public const string SystemType = "SystemType";
        public const string SystemType_CS1000 = "CS1000";

        public const string CUSoftware = "software";
        public const string CUIMProvider = "IM Providers";
        public const string CUCommunicator = "Communicator";
        public const string CUUpAndRunning = "UpAndRunning";
        public const string SmallPhoneIcon = "SmallPhoneIcon";
        public const string URLHandlerSendHash = "URLHandlerSendHash";
        /// <summary>
        /// Only 2 and 0 are named here. Any other stored value matches neither constant.
        /// </summary>
        public const int CUCommunicatorRunning = 2;
        public const int CUCommunicatorStopped = 0;

        public const string ONE_X_REGISTRY_SUBKEY = "OneXSparkXMLProvider";
        public const string ONE_X_REGISTRY_SERVER_IP = "ServerIP";
        public const string ONE_X_REGISTRY_SERVER_PORT = "ServerPort";
        public const string ONE_X_REGISTRY_ENABLED = "Enabled";
        public const string ONE_X_REGISTRY_ONEXENGINEPATH = "OneXEnginePath";
        public const string ONE_X_REGISTRY_DATA_PATH_EXTENSION = "DataPathExtension";
        public const string OneXRegistryLogPathExtension = "LogPathExtension";
        public const string ONE_X_ONEXCENGINEEXE = "onexcengine.exe";
        public const string ONE_X_ONEXCUIEXE = "onexcui.exe";
        public const string ONE_XC_REGISTRY_PATH = "SOFTWARE\\Galdevia\\Galdevia one-X Communicator for MSI";
        public const string ONE_XC_X64_REGISTRY_PATH = "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia one-X Communicator for MSI";
        public const string ONE_XC_CS1000_REGISTRY_PATH = "SOFTWARE\\Galdevia\\Galdevia CS 1000 one-X Communicator for Lync";
        public const string ONE_XC_CS1000_X64_REGISTRY_PATH = "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia CS 1000 one-X Communicator for Lync";
        public const string ONE_XC_REGISTRY_SUBKEY = "Settings";
        public const string ONE_XC_PRODUCTVERSION = "ProductVersion";
        /// <summary>
        /// This version has a leading zero in its last part. Parsing it as a System.Version reads
        /// that part as 8, while a string comparison treats it as "08". Make sure both sides of a
        /// comparison use the same form.
        /// </summary>
        public const string ONE_XC_PRODUCTVERSION_REQUIRED = "6.0.1.08";
        public const string ONE_X_PBXSTATIONNUMBERMAXLENGTH = "PBXStationNumberMaxLength";
        public const string ONE_X_ENABLE_TIMEOUT = "OneXEnableTimeout";
        public const string ONE_X_ENABLE_LOG_FOR_GETSETTINGS = "OneXLogGetSettingsResponse";
        public const string ONE_X_SET_CALL_FWD_WAITING_TIMER = "OneXSetCallFwdWaitingTimer";
        public const string ONE_X_XML_CONFIGURATION_FILE = "configurator.xml";
        public const string ONE_X_CONFIGURED = "OneXConfigured";

        public const string ADMINENABLEVIDEO = "AdminEnableVideo";
        public const string VIDEOANSWERWITH = "VideoAnswerWith";
        public const string DISABLESCREENSAVER = "DisableScreenSaver";
        public const string PIPRATIO = "PIPRatio";
        public const string PIPLOCATION = "PIPLocation";
        public const string INCOMINGVIDEOWAITTIMER = "IncomingVideoWaitTimer";
        public const string OUTGOINGVIDEOWAITTIMER = "OutgoingVideoWaitTimer";
        public const string ADMINENABLEEC500 = "AdminEnableEC500";
        public const string ADMINENABLEEXTENDCALL = "AdminEnableExtendCall";

        public const string ONE_X_DIALING_RULES_FILE = "dialingRules.xml";
        /// <summary>
        /// The dialing-rules modes are stored as the strings "0", "1" and "2", so compare them as
        /// strings, not ints.
        /// </summary>
        public const string ONE_X_DIALING_RULES_DISABLE = "0";
        public const string ONE_X_DIALING_RULES_ENABLE = "1";
        public const string ONE_X_DIALING_RULES_USER = "2";
        public const string RINGTONEWAV = "ringback.wav";

        public const string REST_REGISTRY_SUBKEY = "RestProvider";
        public const string REST_REGISTRY_SERVER_IP = "ServerIP";
        public const string REST_REGISTRY_SERVER_PORT = "ServerPort";
        public const string REST_REGISTRY_SERVER_HTTPS_PORT = "ServerHttpsPort";
        public const string REST_REGISTRY_HTTPS_ENABLED = "HttpsEnabled";
        public const string REST_REGISTRY_ENABLED = "Enabled";
        public const string REST_FORCE_NO_CACHE = "ForceNoCache";

        public const string IPOREST_REGISTRY_SUBKEY = "IPORestProvider";
        public const string IPOREST_REGISTRY_SERVER_IP = "ServerIP";
        public const string IPOREST_REGISTRY_SERVER_PORT = "ServerPort";
        public const string IPOREST_REGISTRY_SERVER_HTTPS_PORT = "ServerHttpsPort";
        public const string IPOREST_REGISTRY_HTTPS_ENABLED = "HttpsEnabled";
        public const string IPOREST_REGISTRY_ENABLED = "Enabled";
        public const string IPOREST_FORCE_NO_CACHE = "ForceNoCache";
        public const string IPOREST_USER_ACCOUNT = "UserAccount";
        public const string IPOREST_USER_PASSWORD = "UserPassword";
        public const string IPOREST_REGISTRY_DP_OUTSIDE_CODE = "DialPlanOutsideLineAccessCode";
        public const string IPOREST_REGISTRY_DP_COUNTRY_CODE = "DialPlanCountryCode";
        public const string IPOREST_REGISTRY_DP_AREA_CODE = "DialPlanAreaCode";
        public const string IPOREST_REGISTRY_DP_PBX_PREFIX = "DialPlanPBXPrefix";
        public const string IPOREST_REGISTRY_DP_LONG_DISTANCE_CODE = "DialPlanLongDistanceAccessCode";
        public const string IPOREST_REGISTRY_DP_INTERNATIONAL_CODE = "DialPlanInternationalAccessCode";
        public const string IPOREST_REGISTRY_DP_EXTENSION_LENGTH_LIST = "DialPlanExtensionLengthList";
        public const string IPOREST_REGISTRY_DP_NATIONAL_PHONE_LENGTH_LIST = "DialPlanNationalPhoneNumbLengthList";
        public const string IPOREST_REGISTRY_DP_USER_ENABLE_DIAL_RULES = "UserEnableDialingRules";
        public const string IPOREST_REGISTRY_DP_INCLUDE_AREA_CODE = "DialPlanIncludeAreaCode";

        // Call actions
        public const string AnswerCall = "answer";
        public const string RedirectCall = "redirect";
        public const string HoldCall = "hold";
        public const string RetrieveCall = "retrieve";
        public const string EndCall = "disconnect";
        public const string DTMF = "generate_dtmf";
        /// <summary>
        /// This action is capitalized while the other call actions are lower-case. Exact string
        /// matching therefore depends on keeping it as written.
        /// </summary>
        public const string Mute = "Mute";
        public const string SpeakerVolumeControl = "speakervolumecontrol";

        // Presence
        public const string PRESENCE_AVAILABLE = "available";
        public const string PRESENCE_INACTIVE = "inactive";
        public const string PRESENCE_BUSY = "busy";
        public const string PRESENCE_BUSY_IDLE = "busy-idle";
        public const string PRESENCE_DO_NOT_DISTURB = "do not disturb";
        public const string PRESENCE_BE_RIGHT_BACK = "be right back";
        public const string PRESENCE_AWAY = "away";
        public const string PRESENCE_OFFLINE = "offline";
        /// <summary>
        /// String comparisons are case-sensitive by default, and this value is mixed-case unlike
        /// the other presence names. Use the constant itself rather than a retyped literal.
        /// </summary>
        public const string PRESENCE_IN_A_CALL = "In A Call";
        public const string PRESENCE_UNKNOWN = "unknown";

        // Dial pad keys
        public const string One_Key = "1";
        public const string Two_ABC = "2";
        public const string Three_DEF = "3";
        public const string Four_GHI = "4";
        public const string Five_JKL = "5";
        public const string Six_MNO = "6";
        public const string Seven_PQRS = "7";
        public const string Eight_TUV = "8";
        public const string Nine_WXYZ = "9";
        public const string Zero_Key = "0";
        public const string Star_Key = "*";
        /// <summary>
        /// "%23" is the percent-encoded form of '#', so this key can be placed in a URL or query
        /// string without being taken as a fragment marker. The other keys need no encoding.
        /// </summary>
        public const string Pound_Key = "%23";

        // Call forward
        public const bool Call_Forward_Monitor = true;
        /// <summary>
        /// 270000 ms is 4.5 minutes.
        /// </summary>
        public const int Call_Forward_Timer = 270000;
        public const int Call_Fwd_In_Progress_Close_Timer = 5000;
        /// <summary>
        /// The default wait is 60000 ms (60 s). Set_Call_Fwd_Waiting_Timer_MIN (40000 ms, or 40 s)
        /// is the lower bound, so the default must stay at or above it.
        /// </summary>
        public const int Set_Call_Fwd_Waiting_Timer_DEFAULT = 60000;
        public const int Set_Call_Fwd_Waiting_Timer_MIN = 40000;
        public const int Call_Fwd_Clicking_Timer = 2000;

        // EC500
        public const bool EC500_Monitor = true;
        public const int EC500_Timer = 270000;
        public const int EC500_In_Progress_Close_Timer = 5000;
        /// <summary>
        /// These follow the same rule as the call forward timers: the 60 s default must stay at or
        /// above the 40 s minimum.
        /// </summary>
        public const int Set_EC500_Waiting_Timer_DEFAULT = 60000;
        public const int Set_EC500_Waiting_Timer_MIN = 40000;
        public const int EC500_Clicking_Timer = 2000;

        // Telecommuter
        public const string TELECOMMUTER_NUMBER_FILE = "devices.xml";
        /// <summary>
        /// The separator includes the trailing space. Splitting on ":" alone would leave a leading
        /// space on the second part.
        /// </summary>
        public const string TELECOMMUTER_SEPARATOR = ": ";

        // Audio devices
        public const string PlaybackDevice = "playback";
        public const string RecordDevice = "microphone";
        public const string Ringer = "ringer";
        public const string GetAudioDevicesResponse = "GetAudioDevicesResponse";
        public const string SetAudioDevicesResponse = "SetAudioDevicesResponse";
        public const string SetVolumeResponse = "SetVolumeResponse";
        public const string MuteStateEvent = "MuteStateEvent";
        public const string MuteMediaResponse = "MuteMediaResponse";
        public const string UnmuteMediaResponse = "UnmuteMediaResponse";
        public const string MuteSpeakerResponse = "MuteSpeakerResponse";
        public const string UnMuteSpeakerResponse = "UnMuteSpeakerResponse";
        public const string GetVolumeResponse = "GetVolumeResponse";
        public const string DeviceMuteStatusEvent = "DeviceMuteStatusEvent";
        public const int DefaultPlaybackVolume = 75;

        // Connections
        public const string CONNECTION_URI = "ConnectionURI";
        public const string CONNECTION_STATE = "ConnectionState";
        public const string CONNECTION_OWNER_LINE = "ConnectionOwnerLine";
        public const string ASSOCIATED_CONNECTIONS_URI = "AssociatedConnectionsURI";

        /// <summary>
        /// The private constructor stops instances from being created. Members are reached through
        /// the type name, such as Constants.eReturnCode.
        /// </summary>
        private Constants()
        {
        }

        /// <summary>
        /// Constants for LoginProfile implementation
        /// </summary>
        public enum eReturnCode : int   // return codes
        {
	
	    /// <summary>
	    /// Zero is the only success value in the first block. RC_REGISTRATION_SUCCESS (36) and
	    /// RC_AUD_CALL_SUCCESS (505) are also success results, so a plain "!= 0" test reads them as
	    /// failures.
	    /// </summary>
	    RC_SUCCESS = 0,					 // The action was successful
	    RC_FAILED,							// A general failure, when one of the other error
										// codes can not be set as the returned error code
	    RC_IN_PROGRESS,				  // An action is already in progress.  When an initial
										// variant of the action API has been used to start the
										// action (e.g. contactStatus instead of getContactStatus)
	    RC_BUSY,							// The telephony application can not perform the action
										// because its resource (e.g. a call appearance) is already in use
	    RC_NOT_IMPLEMENTED,				 // Action not supported (not implmented)
	    RC_TIMEDOUT,						// Timeout of request
	    RC_CANCELLED,					 // Cancel of initial variant of the action API

	    // Configured Constant Indicating storage not found
	    RC_NOT_FOUND,						// Not found condition

	    RC_NOT_SUPPORTED,				   // Action not supported by the TAPI service provider
	    RC_NOT_INITIALIZED,				 // The TSPI provider/driver has not yet been initialized
	    RC_INVALID_TYPE,					// The device or file does not have a proper type
	    RC_INVALID_PERMISSION,			  // Invalid Operation Permission
	    RC_INVALID_PARAMETER,			   // Invalid requested parameter
	    RC_PROFILE_NOT_FOUND,			   // The profile ID is not found
	    RC_PROFILE_ALREADY_EXISTS,		  // The profile already exists
	    RC_NOT_REGISTERED,				  // The endpoint is not registered
	    RC_REGISTERED,					  // This endpoint has already been registred
	    RC_INVALID_STATE,				   // Invalid state

	    RC_SESSION_CREATION_FAILED,		 // The new session creation has failed
	    RC_SESSION_NOT_FOUND,			   // The request session ID is not found
	    RC_BAD_REQUEST_MESSAGE,			 // Controller failed to process an event because the message has a bad syntax
	    RC_INTERNAL_ERROR,				  // Internal general error
	    RC_DISCOVERY_IN_PROGRESS,		   // Discovery in progress
	    RC_DISCOVERY_START_FAILURE,		 // Discovery start failure
	    RC_INITIALIZATION_FAILURE,		  // Initialization failure
	    RC_REGISTRATION_IN_PROGRESS,		// Registration in progress
	    RC_REGISTRATION_FAILURE,			// Registration unsuccessful
	    RC_REGISTRATION_TIMEOUT,			// Registration timeout
	    RC_LOGIN_ACTIVATION_IN_PROGRESS,	// Login activation in progress
	    RC_NULL_SIP_PROXY_SERVER_LIST,	  // Null Sip proxy server list
	    RC_REGISTRATION_FAILURE_FOREIGN_DOMAIN, // Registration Failure, foreign domain
	    RC_REGISTRATION_FAILURE_NOT_CS1000,	 // Registration Failure, not CS1000
	    RC_DEACTIVATION_IN_PROGRESS,	    //Deactivation in progress action result
	    RC_ACTIVATION_IN_PROGRESS,		  // Activation in progress action result
	    RC_UNREGISTRATION_START_FAILURE,	// Un-registration start failure
	    RC_UNREGISTRATION_IN_PROGRESS,	  // Un-registration in progress
	    RC_REGISTRATION_SUCCESS,			// Registration is successful
	    RC_UNREGISTRATION_FAILURE_ACTIVE_SESSIONS, // Unregistration failed because there are still active sessions
	    RC_UNREGISTRATION_FAILURE,		  // Unregistration failed
	    RC_UNREGISTRATION_TIMEOUT,		  // Unregistration timeout
	    /// <summary>
	    /// The numbers in these trailing comments are protocol status codes, not the enum values.
	    /// For example, RC_FAILURE_AUTHORIZATION is 40, RC_FAILURE_NOT_FOUND is 41 and
	    /// RC_REMOTE_BUSY is 48, so casting a received status such as 401 to this enum does not
	    /// land on the matching member.
	    /// </summary>
	    RC_FAILURE_AUTHORIZATION,		   // 401 Authorization Failure
	    RC_FAILURE_NOT_FOUND,			   // 404 Not Found Failure
	    RC_REQUEST_NOT_ACCEPTABLE,		  // 406 Not Acceptable Failure
	    RC_GENERAL_FAILURE,				 // General Failure
	    RC_USER_UNAVAILABLE,				// 480 User Unavailable
	    RC_REQUEST_TIMEDOUT,				// 4503 Request Timed Out
	    RC_REQUEST_CANCELLED,			   // 487 Request Cancelled
	    RC_FORBIDDEN,					   // 403 Forbidden
	    RC_REMOTE_BUSY,					 // 486 Busy
	    RC_BAD_LINESTATE,				   // Action is not permitted from the current state of the line
	    RC_CONTACTS_EMPTY,				  // Contacts not found
	    RC_CONTACT_EXISTS,				  // Duplicate contact
	    RC_SESSION_TYPE_NOT_SUPPORTED,	  // Requested session type not supported
	    RC_SESSION_TERMINATION_FAILED,	  // Call termination failed
	    RC_SESSION_STATE_INVALID,		   // Invalid action because of the current session state

	    RC_NO_DELETE_LAST_PROFILE,		  // Dynamic profiles, cannot be deleted.
	    RC_NO_DELETE_ACTIVE_PROFILE,		// Active Profile Cannot be Deleted

	    RC_SERVER_LINK_FAILED,			  // 502 Server link failed
	    RC_GATEWAY_ERROR,				   // 504 Gateway Error
	    RC_INSUFFICIENT_SPACE_ON_REMOTE,	// 507 Insufficient Space on remote
	    RC_DAV_UNPROCESSABLE_ENTITY,		// DAV unprocessable entity error
	    RC_DAV_LOCKED,					  // DAV Locked error
	    RC_DAV_METHOD_FAILURE,			  // DAV method failure error
	    RC_DAV_RESPONSE_EMPTY,			  // DAV response is empty - e.g no result when searching a person in LDAP
	    RC_DAV_PARSE_ERROR,				 // Error when parsing an XML response (Neither DAV nor Weather XML)
	    RC_WML_PARSE_ERROR,				 // Error when parsing a WML response

	    RC_PRIMARY_CONTROLLER_INACTIVE,  // OIR only - this endpoint has been commanded to be inactive

	    RC_CACHE,						   // Cache action failure
	    RC_CONTACT_CACHE_LIMIT_REACHED,	 // Contact Cache is Full
	    RC_CONTACT_CACHE_MULTIPLE_OPERATIONS, // Multiple Conact Cache Operations

	    RC_CONTACT_LIMIT_REACHED,		   // Contact Limit Reached

	    /// <summary>
	    /// The count restarts here at 400, so RC_REGISTRATION_FAILURE_ACTIVE_SESSION is 401 and
	    /// RC_UNREGISTRATION_FORCE_BY_SERVER is 407.
	    /// </summary>
	    RC_REGISTRATION_FAILURE_EXISTING_LOGIN = 400,	// Registration Failure, existing agent login
	    RC_REGISTRATION_FAILURE_ACTIVE_SESSION,		  // Registration Failure, active session
		// Registration Failure, TCP or TLS required due to presence of NAPT or Proxy
	    RC_REGISTRATION_FAILURE_NAPT_IN_EFFECT,
	    RC_REGISTRATION_FAILURE_OUT_OF_SERVICE,		  // Registration Failure, out of service
	    RC_REGISTRATION_FAILURE_LIMIT_REACHED,		   // Registration Failure, maximum endpoint limit reached
		// Registration Failure, conflicting mobile extension settings
	    RC_REGISTRATION_FAILURE_INCOMPATIBLE_EMERGENCY_OPTION,
	    RC_REGISTRATION_FAILURE_INVALID_SETTYPE,		 // Registration Failure, SetType invalid
	    RC_UNREGISTRATION_FORCE_BY_SERVER,		   // Unregistration forced by server

	    /// <summary>
	    /// This run counts up from 500 and ends with RC_CONFERENCE_SERVER_RESOURCES_ALL_USED at
	    /// exactly 528, one below the explicit 529 that follows. Adding a member anywhere in the
	    /// run pushes its last member onto 529. C# accepts the duplicate without a warning, so two
	    /// names would then share one value.
	    /// </summary>
	    RC_AUD_START_CALL_ERROR = 500,				  // General Failure
	    RC_AUD_START_CALL_NO_CODEC_ERROR,			   // Start call failed due to no codec match error
	    RC_AUD_CONFERENCE_DROP_FAILED,				  // Failed to drop call from conference
	    RC_AUD_SESSION_NOT_FOUND,					   // Conversation not found
	    RC_AUD_START_CALL_IGNORED,				  // No sound card available but local restrictions not set
	    RC_AUD_CALL_SUCCESS,						 // Call succeeded
	    RC_AUD_START_CALL_NO_SOUND_CARD_AVAILABLE,	  // No sound card is available for use.
		// Call succeeded but monitor failed because sound card is already in use
	    RC_AUD_START_CALL_SOUND_CARD_ERROR,
	    RC_AUD_CONFERENCE_ADD_FAILED,				// Conference cannot be added to a new call
	    RC_AUD_MAX_CONFERENCE_LIMIT_REACHED,			// Reached maximum number of conference user limit
	    RC_AUD_TERMINATION_FAILURE,					  // General call termination failure
	    RC_AUD_SOUND_CARD_UNAVAILABLE,				   // Sound card is already in use
	    RC_AUD_NO_SOUND_CARD_AVAILABLE,				  // No sound card is available for use
	    RC_AUD_LOCAL_RESOURCES_NOT_INITIALIZED,			// Local audio svc resources not initialized
	    RC_AUD_HANDSFREE_FORBIDDEN,				  // Handsfree is not allowed because of no-speaker policy
	    RC_CALL_HISTORY_EMPTY,						   // There are no records in the call history
	    RC_PLAYBACK_MONITOR_FAILED,					 // Dialtone Playback Monitor Failed
	    RC_RECORD_MONITOR_FAILED,					// Dialtone Record Monitor Failed
	    RC_ALTERNATE_PLAYBACK_MONITOR_FAILED,		   // Alternate Playback Monitor Failed
	    RC_SEARCH_DIRECTORY_NOT_FOUND,				  // Unable to find the request search directory
	    RC_SEARCH_FAILED,							   // General directory search failure
	    RC_SEARCH_TIMEDOUT,							 // Directory search timed out
	    RC_CONFERENCE_CREATION_FAILED,				  // Conference creation failed
	    RC_CONFERENCE_NOT_FOUND,						   // Conference is not found
	    RC_CONFERENCE_LIMIT_REACHED,					   // Conference limit reached
	    RC_ALREADY_RUNNING,							// Call Already Running
    	
	    RC_AUD_MAX_CALL_LIMIT_REACHED,				  // Max call limit reached
	    RC_AUD_RESOURCE_RESERVATION_FAILED,			 // Audio resource reservation failed
	    RC_CONFERENCE_SERVER_RESOURCES_ALL_USED,		// Conference depleted its server resources
	    /// <summary>
	    /// This value matches NoAvailableCallAppearanceStatusCode, so the two stay interchangeable
	    /// only while both are 529.
	    /// </summary>
	    RC_OPTIM_INSUFFICIENT_NUMBER_OF_CALL_APPEARANCES = 529,	// Action denied since it would leave too few call appearances for normal calling
	    RC_AUTO_HOLD_FAILED,							// Forcing a held call failed
	    RC_AUTO_UNHOLD_ACTIVE,						  // Forcing a held call failed since it is needed for a conference

	    /// <summary>
	    /// This run gives 5000 to 5006 for the RDM codes. RC_R1_LICENSE_EXPIRED is 5007 and
	    /// RC_NOT_LICENSED is 5008, both implicit.
	    /// </summary>
	    RC_RDM_INVALID_RESPONSE = 5000,			   // Invalid response returned from remote data manager.
	    RC_RDM_INTERFACE_INIT_FAILED,			   // Interface creation failed
	    RC_RDM_INVALID_DATA_RECEIVED,			   // Invalid data received
	    RC_RDM_ERROR,						// Remote data Manager encountered an error
	    RC_RDM_INTERFACE_UNAVAILABLE,			   // Interface not available
	    RC_RDM_NOT_SUPPORTED,				   // Initiailzation not supported
	    RC_RDM_REQUEST_FAILURE,				// Remote data manager request failed.

	    RC_R1_LICENSE_EXPIRED,					   // R1 License expired

	    RC_NOT_LICENSED,						//Service not licensed
	    
	    RC_PROV_CM_UNKNOWN_PUBLIC_NUMBERING_ERROR = 6000,   // Unknown numbering plan error

	    RC_IM_MESSAGE_TIMEDOUT = 10000,			 // IM Send Message Timeout

	    /// <summary>
	    /// This value is set explicitly, so it stays 10001 even if members are added after
	    /// RC_IM_MESSAGE_TIMEDOUT.
	    /// </summary>
	    RC_UNKNOWN = 10001, // SIP Error Code

	    /// <summary>
	    /// From here on, every member carries an explicit value, so reordering these lines does not
	    /// renumber anything. New members still need numbers that are not already taken.
	    /// </summary>
	    RC_LM_NO_LICENSE_ACQUIRED = 20000,
	    RC_LM_NO_LICENSE_AVAILABLE = 20001,
	    RC_LM_AUTHENTICATION_FAILED = 20002,
	    RC_LM_CONNECTION_REFUSED = 20003,
	    RC_LM_FEATURE_NOT_FOUND = 20004,
	    RC_LM_INTERNAL_ERROR = 20005,
	    RC_LM_INVALID_PARAMETER = 20006,
	    RC_LM_INVALID_REQUEST_TO_SERVER = 20007,
	    RC_LM_INVALID_RESPONSE_FROM_SERVER = 20008,
	    RC_LM_LICENSE_EXPIRED = 20009,
	    RC_LM_NO_LICENSES_FOUND = 20010,
	    RC_LM_NO_ROUTE_TO_HOST = 20011,
	    RC_LM_NODATA = 20012,
	    RC_LM_NORECOVERY = 20013,
	    RC_LM_PRODUCT_NOT_FOUND = 20014,
	    RC_LM_SERVER_CONNECTION_PROBLEM = 20015,
	    RC_LM_TRYAGAIN = 20016,
	    RC_LM_UNKNOWNHOST = 20017,
	    RC_LM_INCOMPATABLE_SOFTWARE_VERSION = 20018,
	    RC_LM_TIMEOUT = 20019,
	    RC_LM_NOT_A_LICENSE_SERVER = 20020,
	    RC_LM_MULTI_SITE_INVALID = 20021,
	    RC_LM_SERVER_RESTARTING = 20022,
	    RC_LM_LICENSE_RENEWED = 20023,
	    RC_LM_LICENSE_RENEWED_FAILED = 20024,
	    RC_LM_LICENSE_ACQUIRE_RETRY_SUCCESS = 20025,
	    RC_LM_LICENSE_ACQUIRE_ABORTED = 20026,
	    RC_LM_LICENSE_ACQUIRE_TIMEOUT = 20027,

	    RC_SC_TLS_REQUIRED = 21000,
	    RC_SC_NO_ENDPOINT_FOUND = 21001,
	    RC_SC_ENDPOINT_REG_NO_TLS = 21002,
	    RC_SC_MULTIPLE_CONTACTS = 21003,
	    RC_SC_CONN_ERROR = 21004,

	    RC_1XS_INVALID_URL = 22000,
	    RC_1XS_INVALID_USERNAME_PASSWORD = 22001,
	    RC_1XS_SESSION_LOGGED_OFF = 22002,
	    RC_1XS_USERNAME_MISMATCH = 22003,
	    RC_1XS_FAILED_INITIALIZATION = 22004,
	    RC_1XS_USER_TERMINATED = 22005,
	    RC_1XS_CONTACTS_SEARCH_PENDING = 22006,
	    RC_1XS_COMMUNICATION_FAILURE = 22007,
		RC_TELECOMMUTER_SAME_AS_EXTN = 22008
		
        }
        public const string HELP_WINDOW = "About Microsoft Office Communicator 2007 R2";
        public const string OPTION_WINDOW = "Office Communicator - Options";
        public const string ADDCONTACT_WINDOW = "Add a Contact";
        public const string SETUPCAM_WINDOW = "Set Up Audio and Video - Webcam";
        public const string SETUPSOUND_WINDOW = "Set Up Audio and Video - Sounds";
        public const string SETUPSPEAKER_WINDOW = "Set Up Audio and Video - Speaker/Microphone or Speakerphone";
        public const string CHANGEFONT_WINDOW = "Change Font";
        public const string BROWSEFOLDER_WINDOW = "Browse for Folder";
        public const string EDITPHONE_WINDOW = "Edit Phone Number";
        public const string ADVANCEDCONNETION_WINDOW = "Advanced Connection Settings";
        public const string INVITE_CONTACT_WINDOW = "Invite a Contact";
        public const string CHANGE_CONVERSATION_SUBJECT_WINDOW = "Change Conversation Subject";
        public const string SEND_FILE_WINDOW = "Send a File";

        // LYNC APIs
        public const string LYNC_OPTION_WINDOW = "Lync - Options";
        public const string LYNC_HELP_WINDOW = "About Microsoft Lync 2010";

        // httpExchangeManager
        public const string HTTP_GET = "GET";
        public const string HTTP_POST = "POST";
        public const string HTTP_DELETE = "DELETE";

        //Timer
        public const int ShortSessionUpdatedEventTimer = 1000;
        /// <summary>
        /// This is 7.5 seconds, against 1 second for the short timer.
        /// </summary>
        public const int LongSessionUpdatedEventTimer = 7500;

        // MOC theme detection
        public const string WINDOWS7 = "window7";
        public const string WINDOWSXP = "xp";

        public const string THEME_GLASS_COLOR_PATH = @"SOFTWARE\Microsoft\Windows\DWM";
        public const string THEME_GLASS_COLOR_KEY = "ColorizationColor";
        public const string THEME_GLASS_COLORBALANCE_KEY = "ColorizationColorBalance";
        public const string THEME_GLASS_AFTERGLOW_BALANCE_KEY = "ColorizationAfterglowBalance";

        public const string AERO_THEME = "AERO";
        public const string LUNA_THEME = "LUNA";
        public const string CLASSIC_THEME = "CLASSIC";
        public const string ZUNE_THEME = "ZUNE";
        public const string ROYALE_THEME = "ROYALE";

        public const string SCREEN_SAVER_PATH = @"Control Panel\Desktop";
        public const string SCREEN_SAVER_EXE_KEY = "SCRNSAVE.EXE";
        public const string SCREEN_SAVER_ACTIVE_KEY = "ScreenSaveActive";

        public const int NETWORK_INITIALISATION_DELAY = 30;

        #region Communicator 2010
        public const string LYNC_NATIVE_MAINWINDOWPANE_CLASSNAME = "NativeHWNDHost";
        public const string LYNC_NATIVE_CONTACTLIST_AUTOMATIONID = "idVirtualList";
        public const string LYNC_NATIVE_CONTACTLIST_CLASSNAME = "BuddyListView";
        public const string LYNC_NATIVE_SEARCHRESULTLIST_AUTOMATIONID = "idSearchResults";
        public const string LYNC_NATIVE_SEARCHRESULTLIST_CLASSNAME = "SearchResults";
        public const string LYNC_NATIVE_CONTACTVIEWBUTTON_AUTOMATIONID = "idRadioButton0";
        public const string LYNC_NATIVE_STATUSVIEWBUTTON_AUTOMATIONID = "idRadioButton1";
        public const string LYNC_NATIVE_RELATIONSHIPVIEWBUTTON_AUTOMATIONID = "idRadioButton2";

        public const string LYNC_NATIVE_DISPLAYOPTIONLEFTBUTTON_AUTOMATIONID = "idDisplayOptionsLeftButton";
        public const string LYNC_NATIVE_DISPLAYOPTIONRIGHTBUTTON_AUTOMATIONID = "idDisplayOptionsRightButton";
        public const string LYNC_NATIVE_SHOWOPTIONBUTTON_AUTOMATIONID = "idShadowBarPanel";

        public const string LYNC_NATIVE_CONTACTLISTSCROLLBAR_CLASSNAME = "SimpleScrollBar";
        public const string LYNC_NATIVE_CONTACT_AUTOMATIONID = "idContactView";
        public const string LYNC_NATIVE_CONTACTGROUP_AUTOMATIONID = "idMlGroupView";
        public const string LYNC_NATIVE_SHAREWINDOW_CLASSNAME = "AtlAxWin90";
        public const string LYNC_NATIVE_CALLBUTTON_AUTOMATIONID = "idPhoneIconAndLabel";
        public const string LYNC_NATIVE_CALLBUTTON_CLASSNAME = "ContactClick2Call";
        public const string LYNC_NATIVE_ADDCONTACTBUTTON_AUTOMATIONID = "idAdd2Contacts";

        public const string MOC_NATIVE_MAINWINDOWPANE_CLASSNAME = "NativeHWNDHost";
        public const string MOC_NATIVE_CONTACTLIST_AUTOMATIONID = "idVirtualList";
        public const string MOC_NATIVE_CONTACTLIST_CLASSNAME = "VirtualListView"; 
        public const string MOC_NATIVE_CONTACTPHONEICONANDLABEL_AUTOMATIONID = "idPhoneIconAndLabel";
        public const string MOC_NATIVE_SEARCHRESULTLIST_AUTOMATIONID = "idSearchResultsPaneHook";
        public const string MOC_NATIVE_SEARCHRESULTLIST_CLASSNAME = "Element";
        public const string MOC_NATIVE_SEARCHRESULTLISTCLOSEBUTTON_AUTOMATIONID = "idSearchResultsClose";
        public const string MOC_NATIVE_SEARCHRESULTLISTNORESULTS_AUTOMATIONID = "idSearchNoResults";

        public const string MOC_NATIVE_DISPLAYOPTION_AUTOMATIONID = "idViewOptions";
        public const string MOC_NATIVE_CONTACTLISTSCROLLBAR_CLASSNAME = "SimpleScrollBar";
        public const string MOC_NATIVE_CONTACT_AUTOMATIONID = "idContactView";
        public const string MOC_NATIVE_CONTACTGROUP_AUTOMATIONID = "idContactGroupView";
        public const string MOC_NATIVE_IM_WINDOW_CLASSNAME = "IMWindowClass";
        public const string MOC_NATIVE_WINDOW_CLASSNAME = "Window";
        public const string MOC_NATIVE_IM_PARTICIPANT_AUTOMATIONID = "idRosterContact";

        public const int ContactFrameHeight = 24;
        public const int PhoneNumberListButtonLeftIndent = 32;
        #endregion

        #region MAPI
        /// <summary>
        /// These flags are single bits (1, 2, 4, 8) meant to be combined with bitwise OR. For
        /// example, MAPI_LOGON_UI | MAPI_DIALOG is 9.
        /// </summary>
        public const int MAPI_LOGON_UI        = 0x00000001;
        public const int MAPI_NEW_SESSION     = 0x00000002;
        public const int MAPI_DIALOG_MODELESS = 0x00000004;
        public const int MAPI_DIALOG          = 0x00000008;
        /// <summary>
        /// This is an error result, not a flag. Its value 3 equals MAPI_LOGON_UI |
        /// MAPI_NEW_SESSION, so never OR it into a flags argument and never test for it with a bit
        /// mask.
        /// </summary>
        public const int MAPI_E_LOGIN_FAILURE = 0x00000003;

        public const string MAILCLIENT_REGISTRY_PATH = @"SOFTWARE\Clients\Mail";
        public const string MAILCLIENT_X64_REGISTRY_PATH = @"SOFTWARE\Wow6432Node\Clients\Mail";
        /// <summary>
        /// The leading backslash means this value is appended to a mail client key path, not opened
        /// on its own.
        /// </summary>
        public const string MAILCLIENT_INSTALLATION_REGISTRY_PATH = @"\InstallInfo";
        #endregion

        #region videocontrol
        public const string CameraAuto = "AUTO";
        public const string CameraNone = "NONE";

        /// <summary>
        /// These form the range 3000 to 200000 ms, or 3 s to 200 s. The minimum must stay below the
        /// maximum.
        /// </summary>
        public const int MinimumVideoWaitTimer = 3000;
        public const int MaximumVideoWaitTimer = 200000;

        // Response Event
        public const string GetVideoCameraInfoResponse = "GetVideoCameraInfoResponse";
        public const string SessionMediaActionResponse = "SessionMediaActionResponse";
        public const string SessionMediaVideoActivityEvent = "SessionMediaVideoActivityEvent";
        public const string SessionRemoteMuteEvent = "SessionRemoteMuteEvent";
        public const string VideoSignalingIdleEvent = "VideoSignalingIdleEvent";
        public const string SetVideoWindowResponse = "SetVideoWindowResponse";
        public const string SetCameraAcquireModeResponse = "SetCameraAcquireModeResponse";
        public const string CameraSelectionChangeEvent = "CameraSelectionChangeEvent";
        public const string VideoResolutionChangeEvent = "VideoResolutionChangeEvent";
        public const string VideoMuteEvent = "VideoMuteEvent";
        public const string VideoGetSettingsResponse = "VideoGetSettingsResponse";
        public const string VideoSetSettingsResponse = "VideoSetSettingsResponse";

        public const string MediaActionStop = "stop";
        public const string MediaActionStart = "start";
        public const string MediaTypeVideo = "video";
        public const string MediaActionMute = "mute";
        public const string MediaActionUnmute = "unmute";
        #endregion videocontrol

        #region call control
        public const string RequestId = "requestId";
        /// <summary>
        /// This number equals RC_OPTIM_INSUFFICIENT_NUMBER_OF_CALL_APPEARANCES; change both
        /// together.
        /// </summary>
        public const int NoAvailableCallAppearanceStatusCode = 529;
        /// <summary>
        /// This number equals RC_TIMEDOUT (5) in eReturnCode, which is implicitly numbered.
        /// Inserting a member before RC_TIMEDOUT would make the two disagree.
        /// </summary>
        public const int TimeOutCreateSessionResponseStatusCode = 5;

        #region phone page service
        // The hold / unhold minimum delay allows the phone page to
        // operate normally. When put on hold a tight retrieve of the
        // watched call can cause the endpoint to restart (MOC10096)
        public const ulong HoldUnholdMinDelay = 750;
        #endregion
        #endregion

        #region media control
        public const string GetSettingsResponse = "GetSettingsResponse";
        public const string SetSettingsResponse = "SetSettingsResponse";
        public const string LocalLogLevel = "LocalLogLevel";
        /// <summary>
        /// LogLevelValue and LogLevelIntValue are the same level in string and int form. Change
        /// them together.
        /// </summary>
        public const string LogLevelValue = "6";
        public const int LogLevelIntValue = 6;
        public const string LocalCategoryList = "LocalCategoryList";
        /// <summary>
        /// Category lists end with a trailing comma, so an appended category must keep the same
        /// "NAME," form.
        /// </summary>
        public const string LocalCategoryValue = "ALL,";
        public const string AudioLogLevel = "AudioLogLevel";
        public const string AudioCategoryList = "AudioCategoryList";
        public const string VideoLogLevel = "VideoAdaptorLogLevel";
        public const string VideoCategoryList = "VideoAdaptorLogSelectedCategories";
        /// <summary>
        /// This list uses the same trailing-comma format as LocalCategoryValue.
        /// </summary>
        public const string DeviceCategoryValue = "TRACE,API,DEBUG,";
        public const string LogLevelDefault = "3";
        public const string VideoLogDefault = "0";
        public const string LocalCategoryDefault = "";
        #endregion

        #region message helper
        public const int WaitForAllParticipantRemovedEvents = 3000;
        #endregion

        #region DisplayTelecommuteNotificationTask
        /// <summary>
        /// This is the Win32 index for a window's extended style when reading or writing it with
        /// GetWindowLong or SetWindowLong. WS_EX_TOPMOST is one bit within that style value, so
        /// test for it with a bitwise AND rather than equality.
        /// </summary>
        public const int GWL_EXSTYLE = -20;
        /// <summary>
        /// The value 8 is one bit in the extended style, so setting it with OR keeps the window's
        /// other extended style bits.
        /// </summary>
        public const long WS_EX_TOPMOST = 8; // hex 0x00000008L
        public const int IncomingToastBorder = 10;
        #endregion

        #region Message view manager
        public const int Swiching_Lync_Window_Size_Timer = 500;
        public const int NativeMOCLYNCMINPOS = -30000;
        #endregion

        #region const string use for json deserializer
        public const string DisplayName = "DisplayName";
        public const string Uri = "Uri";
        #endregion
    }
}
