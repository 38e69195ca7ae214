/*
 * Hands configuration values to the rest of the add-in, most of them read or written straight
 * through a single RegistryHelper that this class creates. A few values are worked out here: the
 * provider list is parsed from one delimited string, the data, log and support paths are built
 * under the roaming application data folder, and two flag strings are compared against "true".
 * Some values live only in memory for the life of the instance: the number lists, the product and
 * client names, the last number dialed and the engine debug flag. The bootstrapper is consulted
 * only when CurrentDeviceType or UpdateVideoPersonaMenu is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Framework
{
    /// <summary>
    /// Answers the configuration questions of the add-in from the registry through RegistryHelper,
    /// which reads every value in Enable and writes the changed ones back in Disable. The registry
    /// paths are set up at construction, because the bootstrapper picks the theme before
    /// Initialize runs.
    /// </summary>
    public class ConfigurationDataManager : IConfigurationDataManager
    {
        private const string LOGTAG = "ConfigurationDataManager: ";

        /// <summary>
        /// Stored without a null check; only CurrentDeviceType and UpdateVideoPersonaMenu use it.
        /// </summary>
        private IBootstrapper myBootstrapper;
        /// <summary>
        /// Created by the field initializer so it already exists when the constructor calls
        /// Initialize. RegHelper exposes this same instance.
        /// </summary>
        private RegistryHelper regHelper = new RegistryHelper();

        /// <summary>
        /// The theme in effect is the one stored at start; a change in the settings is stored at
        /// once (ThemeInRegistry) but takes effect only after the next start.
        /// </summary>
        private bool galdeviaDefaultThemeEnabled;

        /// <summary>
        /// regHelper.Initialize must run before GetDefaultTheme reads the theme. LastNumberDialed
        /// starts as Tel.EMPTY, not null.
        /// </summary>
        public ConfigurationDataManager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
            regHelper.Initialize();
            galdeviaDefaultThemeEnabled = regHelper.GetDefaultTheme();
            LastNumberDialed = Tel.EMPTY;
        }

        /// <summary>
        /// Only logs; all of the setup has already been done by the constructor.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
        }

        /// <summary>
        /// Passes on RegistryHelper's result unchanged, and Disable does the same.
        /// </summary>
        public bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");
            return regHelper.Enable();
        }

        public bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");
            return regHelper.Disable();
        }

        public RegistryHelper RegHelper
        {
            get { return regHelper; }
        }

        /// <summary>
        /// The SupportedProviders value lists the provider names separated by commas (or
        /// semicolons), e.g. "rest, cm323".
        /// </summary>
        public IList<ProviderType> GetProviderTypes()
        {
            // For example, "rest, cm323" splits into "rest" and " cm323", and each piece is
            // trimmed before lookup. A piece of only spaces, such as in "rest, ,cm323", survives
            // RemoveEmptyEntries but is dropped by the length check. A null registry value gives
            // an empty list.
            IList<ProviderType> types = new List<ProviderType>();
            foreach (string name in (regHelper.SupportedProviders ?? string.Empty).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ProviderType type = ProviderType.GetProviderType(name.Trim());
                // A name whose type is already in the list is skipped, so "rest;rest" yields one
                // entry.
                if (name.Trim().Length > 0 && !types.Contains(type))
                {
                    types.Add(type);
                }
            }
            return types;
        }

        public ProviderType ActiveProviderType
        {
            // The setter stores the type's ToString text, and the getter parses that text back
            // through GetProviderType. A null value passed to the setter throws.
            get { return ProviderType.GetProviderType(regHelper.ActiveProviderType); }
            set { regHelper.ActiveProviderType = value.ToString(); }
        }

        //Rest settings
        public string GetRestProviderIPAddress()
        {
            // Each of the REST values is returned as the raw registry string, with no parsing
            // here.
            return regHelper.RestServerIP;
        }

        public string GetRestProviderPort()
        {
            return regHelper.RestServerPort;
        }

        public string GetRestProviderHttpsPort()
        {
            return regHelper.RestServerHttpsPort;
        }

        public string GetRestProviderHttpsEnable()
        {
            return regHelper.RestHttpsEnabled;
        }

        public string GetRestProviderEnable()
        {
            return regHelper.RestEnabled;
        }

        public string GetRestForceNoCache()
        {
            return regHelper.RestForceNoCache;
        }

        //1X settings
        public string OneXProviderIPAddress
        {
            get { return regHelper.OneXServerIP; }
        }

        public string OneXProviderPort
        {
            get { return regHelper.OneXServerPort; }
        }

        public string OneXProviderEnabled
        {
            get { return regHelper.OneXEnabled; }
        }

        public string OneXEnginePath
        {
            get { return regHelper.OneXEnginePath; }
        }

        public string OneXEngineVersion
        {
            get { return regHelper.OneXEngineVersion; }
        }

        public string OneXEngineDirectory
        {
            get { return regHelper.OneXEngineDirectory; }
        }

        /// <summary>
        /// The engine keeps its data and logs under the user's application data folder, in the
        /// subfolders its settings name.
        /// </summary>
        public string OneXDataPath
        {
            // Leading backslashes are trimmed because Path.Combine returns a rooted second
            // argument alone and drops the folder. For example, "\Vendor\Data" is appended as
            // "Vendor\Data". A null extension yields the application data folder itself.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), (regHelper.OneXDataPathExtension ?? string.Empty).TrimStart('\\')); }
        }

        public string OneXLogPath
        {
            // Uses the same trimming and null rule as OneXDataPath.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), (regHelper.OneXLogPathExtension ?? string.Empty).TrimStart('\\')); }
        }

        public string OneXLogGetSettings
        {
            get { return regHelper.OneXLogGetSettings; }
        }

        public string GetPbxStationNumberMaxLength()
        {
            return regHelper.PbxStationNumberMaxLength;
        }

        public int OneXSetCallFwdWaitingTimer
        {
            get { return regHelper.OneXSetCallFwdWaitingTimer; }
        }

        public int OneXEnableTimeout
        {
            get { return regHelper.OneXEnableTimeout; }
            set { regHelper.OneXEnableTimeout = value; }
        }

        public bool OneXConfigured
        {
            get { return regHelper.OneXConfigured; }
            set { regHelper.OneXConfigured = value; }
        }

        /// <summary>
        /// Held in memory only, unlike isInDebugMode, which reads IsDebugEnabled through the
        /// registry helper.
        /// </summary>
        public bool IsOneXInDebugMode { get; set; }

        public string WaveFileDirectory
        {
            get { return regHelper.WaveFileDirectory; }
        }

        /// <summary>
        /// Telecommuter numbers are kept for the session, as the settings page last saved them.
        /// </summary>
        public ObservableCollection<StringTel> PrepopulatedNumbers { get; set; }

        /// <summary>
        /// Held in memory only, and null until something assigns it.
        /// </summary>
        public ObservableCollection<StringTel> AvailableTelecommuterNumbers { get; set; }

        //GaldeviaApplicationSettings section
        public string MOCVersion
        {
            get { return regHelper.GetMOCVersion(); }
        }

        public string LyncVersion
        {
            get { return regHelper.GetLyncVersion(); }
        }

        public string SwitchModeTimer
        {
            get { return regHelper.SwitchModeTimer; }
        }

        public string SupportEmailAddress
        {
            get { return regHelper.SupportEmailAddress; }
        }

        public string SystemType
        {
            get { return regHelper.SystemType; }
        }

        public bool IsForMoc
        {
            get { return regHelper.IsForMoc; }
        }

        public IList<string> PBXPrefixes
        {
            get { return regHelper.PBXPrefixes; }
        }

        /// <summary>
        /// The hash is stored through the registry helper and read back by GetIPHash.
        /// </summary>
        public void SetIPHash(string hash)
        {
            regHelper.IPhash = hash;
        }

        public string GetIPHash()
        {
            return regHelper.IPhash;
        }

        public string ProductName { get; set; }

        public string ProjectName
        {
            get { return regHelper.ProjectName; }
        }

        public string ProjectPath
        {
            // Not a registry value: this is the folder the application domain loads its assemblies
            // from.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public string MessageBoxTitle
        {
            // The title is chosen between two constants by the same IsForMoc flag that picks the
            // support folder.
            get { return regHelper.IsForMoc ? Constants.MOC_MESSAGE_BOX_TITLE : Constants.LYNC_MESSAGE_BOX_TITLE; }
        }

        /// <summary>
        /// Held in memory only; the constructor sets it to Tel.EMPTY.
        /// </summary>
        public Tel LastNumberDialed { get; set; }

        public string MyClientName { get; set; }

        public bool PublishPresenceEnabled()
        {
            return regHelper.PublishPresenceEnabled;
        }

        //EC500
        public bool AdminEnableEC500Feature
        {
            get { return regHelper.AdminEnableEC500; }
            set { regHelper.AdminEnableEC500 = value; }
        }

        public bool AdminEnableExtendCall
        {
            get { return regHelper.AdminEnableExtendCall; }
        }

        //Modes Config
        public void SetCallsInACallAtShutdown(string status)
        {
            // This is paired with GetOngoingCallsAtLastShutdown, which reads back through the
            // helper the session IDs saved here.
            regHelper.SetActiveSessionIDAtShutdown(status);
        }

        public string[] GetOngoingCallsAtLastShutdown()
        {
            return regHelper.GetSessionIDsFromLastShutdown();
        }

        public Tel GetVoiceMailDN()
        {
            return regHelper.VoiceMailDN;
        }

        public void SetVoiceMailDN(Tel number)
        {
            regHelper.VoiceMailDN = number;
        }

        /// <summary>
        /// The device type (computer, phone, telecommuter) of the active provider.
        /// </summary>
        public string CurrentDeviceType
        {
            // The provider is asked on every read; nothing is cached.
            get { return myBootstrapper.PreferredDeviceManager.GetDeviceTypeByActiveProvider(); }
        }

        //video
        public bool VideoAnswerWith
        {
            get { return regHelper.VideoAnswerWith; }
            set { regHelper.VideoAnswerWith = value; }
        }

        public int PIPRatio
        {
            get { return regHelper.PIPRatio; }
            set { regHelper.PIPRatio = value; }
        }

        public int PIPLocation
        {
            get { return regHelper.PIPLocation; }
            set { regHelper.PIPLocation = value; }
        }

        public bool DisableScreenSaver
        {
            get { return regHelper.DisableScreenSaver; }
            set { regHelper.DisableScreenSaver = value; }
        }

        public int IncomingVideoWaitTimer
        {
            get { return regHelper.IncomingVideoWaitTimer; }
            set { regHelper.IncomingVideoWaitTimer = value; }
        }

        public int OutgoingVideoWaitTimer
        {
            get { return regHelper.OutgoingVideoWaitTimer; }
            set { regHelper.OutgoingVideoWaitTimer = value; }
        }

        public bool AdminEnableVideo
        {
            get { return regHelper.AdminEnableVideo; }
            set { regHelper.AdminEnableVideo = value; }
        }

        /// <summary>
        /// The client's contact menu shows the video call entry while its name is not empty.
        /// </summary>
        public void UpdateVideoPersonaMenu(bool videoEnabledinPersona)
        {
            Logger.Debug(LOGTAG + "UpdateVideoPersonaMenu " + videoEnabledinPersona);
            // Disabling passes an empty name, which hides the entry. Enabling passes the localized
            // text for "String_PersonaMenuVideoCall", so the language manager must be available.
            regHelper.ValidateMvidLocale(videoEnabledinPersona ? myBootstrapper.LanguageManager.GetDisplayText("String_PersonaMenuVideoCall") : string.Empty);
        }

        public bool VideoRegistryCurrentState()
        {
            return regHelper.IsPersonaMakeVideoCallOptionVisible();
        }

        public bool VideoRegistryPersonaExists()
        {
            return regHelper.ValidateMvidRegistryKeyExists();
        }

        public bool isInDebugMode()
        {
            return regHelper.IsDebugEnabled;
        }

        public void ChangeDebugMode(bool debugMode)
        {
            regHelper.IsDebugEnabled = debugMode;
        }

        public bool IsBrandingEnabled()
        {
            return regHelper.IsBrandingEnabled;
        }

        public string AddinVersionNumber
        {
            get { return regHelper.AddinVersionNumber; }
        }

        public string AddinBuildNumber
        {
            get { return regHelper.AddinBuildNumber; }
        }

        public string EnableRedirect
        {
            get { return regHelper.EnableRedirect; }
        }

        public string EnableDTMF
        {
            get { return regHelper.EnableDTMF; }
        }

        public bool URLHandlerSendHash
        {
            // The comparison ignores case, so "TRUE" also counts. A null value or any other text
            // yields false.
            get { return "true".Equals(regHelper.URLHandlerSendHash, StringComparison.OrdinalIgnoreCase); }
        }

        public bool EnableCFW
        {
            // EnableCFW follows the same case-insensitive rule as URLHandlerSendHash.
            get { return "true".Equals(regHelper.EnableCFW, StringComparison.OrdinalIgnoreCase); }
        }

        public bool HasValidMailClient
        {
            get { return regHelper.IsMailClientAvailable; }
        }

        public uint GetGlassColor()
        {
            return regHelper.GetGlassColor();
        }

        public uint GetGlassColorBalance()
        {
            return regHelper.GetGlassColorBalance();
        }

        public uint GetGlassColorGlowBalance()
        {
            return regHelper.GetGlassColorGlowBalance();
        }

        public EmailMessage EmailHandler
        {
            // Fetched from EmailMessage.GetInstance on each read; no reference is kept here.
            get { return EmailMessage.GetInstance(); }
        }

        /// <summary>
        /// The support packages are kept beside the add-in's log folder.
        /// </summary>
        public string GetAddinSupportDirectory
        {
            // Builds AppData\GaldeviaName\add-in folder\support, choosing the add-in folder by
            // IsForMoc. The folder is not created here.
            get { return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.GaldeviaName), regHelper.IsForMoc ? Constants.GaldeviaMocAddinName : Constants.GaldeviaLyncAddinName), "support"); }
        }

        public bool IsGaldeviaDefaultThemeEnabled
        {
            get { return galdeviaDefaultThemeEnabled; }
        }

        public bool ThemeInRegistry
        {
            // Reads the registry on every access, so after a change it can differ from
            // IsGaldeviaDefaultThemeEnabled until the next start.
            get { return regHelper.GetDefaultTheme(); }
            set { regHelper.SetDefaultTheme(value); }
        }

        public bool IsScreensaverSet
        {
            // The "as string" cast means a value that is not a string counts as not set, the same
            // as null or empty.
            get { return !string.IsNullOrEmpty(regHelper.ScreensaverKey as string); }
        }

        public bool IsScreensaverGPOEnabled
        {
            get { return regHelper.IsScreensaverGPOEnabled; }
            set { regHelper.IsScreensaverGPOEnabled = value; }
        }

        public int TelephonyMode
        {
            get { return regHelper.TelephonyMode; }
        }

        public bool EnableSmallPhoneIcon
        {
            get { return regHelper.SmallPhoneIcon; }
        }
    }
}
