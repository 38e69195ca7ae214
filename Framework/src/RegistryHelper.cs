/*
 * Loads the add-in's settings from the Windows registry into fields, exposes them as properties,
 * and writes some of them back. Initialize must run first: it finds the machine-wide application
 * key by checking an installed-component ComponentID, then picks 32- or 64-bit paths for the other
 * keys. Every later read and write builds on appRegPath and these paths. Enable calls
 * ReadRegistryData, which fills the fields from HKLM and HKCU keys in a fixed order, and Disable
 * writes several in-memory settings back. Some setters write to HKLM at once, others only change
 * the field, and a few getters re-read the registry on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Microsoft.Win32;

namespace Framework {
    /// <summary>
    /// One instance holds all the state below; until Initialize and then Enable have run, most
    /// fields are still null or at their initial values.
    /// </summary>
    public class RegistryHelper : IManageable {

        //Constants
        private const string CUIAUTOMATION_CLSID = "{ff48dba4-60ef-4201-aa87-54103eef594e}";
        private const string LOGTAG = "RegistryHelper: ";

        // Values from Registy - OneXReg
        private string oneXServerIp;
        /// <summary>
        /// These REST and machine-wide fields are only set when their HKLM key exists; if the key
        /// is missing they stay null rather than taking the defaults passed to GetValue.
        /// </summary>
        private string oneXServerPort;
        /// <summary>
        /// Fields marked Boolean hold the raw registry text, such as "true" or "false"; nothing in
        /// this class parses them, so callers must compare the string themselves.
        /// </summary>
        private string oneXEnabled; // Boolean
        private string restServerIp;
        private string restServerPort;
        private string restServerHttpsPort;
        private string restHttpsEnabled; // Boolean
        private string restEnabled; // Boolean
        private string restForceNoCache; // Boolean

        /// <summary>
        /// The IPO fields are read per user from HKCU by ReadIPOCurrentUserRegistryData, unlike the
        /// REST fields above, which come from HKLM.
        /// </summary>
        private string ipoRestServerIp;
        private string ipoRestServerPort;
        private string ipoRestServerHttpsPort;
        private string ipoRestHttpsEnabled; // Boolean
        private string ipoRestEnabled; // Boolean
        private string ipoRestForceNoCache; // Boolean
        private string ipoRestUserAccount;
        /// <summary>
        /// Kept as the plain string read from HKCU; updateIPOUserRegistryData masks only this key
        /// name when it logs a write.
        /// </summary>
        private string ipoRestUserPassword;
        private string ipoDialPlanOutsideLineAccessCode;
        private string ipoDialPlanCountryCode;
        private string ipoDialPlanAreaCode;
        private string ipoDialPlanPBXPrefix;
        private string ipoDialPlanLongDistanceAccessCode;
        private string ipoDialPlanInternationalAccessCode;
        private string ipoDialPlanExtensionLengthList;
        private string ipoDialPlanNationalPhoneNumbLengthList;
        private string ipoUserEnableDialingRules; // Boolean
        private string ipoDialPlanIncludeAreaCodeValue; // Boolean

        /// <summary>
        /// Falls back to "rest" when DefaultProvider is absent, and activeProviderType in turn
        /// falls back to this value.
        /// </summary>
        private string defaultProviderType;
        private string activeProviderType;
        /// <summary>
        /// Copied into Logger.SetToDebug whenever it is read from the registry or set through
        /// IsDebugEnabled.
        /// </summary>
        private bool debug;
        private bool publishPresEnabled;
        /// <summary>
        /// Becomes true only when the per-user OneXConfigured value equals oneXConfiguredTimestamp
        /// from HKLM; see ReadOneXHKCUApplicationRegistryData.
        /// </summary>
        private bool oneXConfigured;

        /// <summary>
        /// Built from the same OneXEnginePath value as oneXEngineDirectory and waveFileDirectory,
        /// with a name appended and no separator added.
        /// </summary>
        private string oneXEnginePath;
        private string oneXEngineDirectory;
        private string oneXDataPathExtension;
        private string oneXLogPathExtension;
        private string waveFileDirectory;

        private bool videoAnswerWith;
        private bool disableScreenSaver; //Disable ScreenSaver
        /// <summary>
        /// The registry read uses defaults of 15000 for the incoming timer and 60000 for the
        /// outgoing one; both fields hold 0 until Enable runs.
        /// </summary>
        private int incomingVideoWaitTimer;
        private int outgoingVideoWaitTimer;

        /// <summary>
        /// Snapshot taken once by ReadApplicationRegistryData; SetActiveSessionIDAtShutdown writes
        /// the registry but does not update this field.
        /// </summary>
        private string ongoingCallsAtLastShutdown;
        /// <summary>
        /// HKLM-relative path chosen by GetApplicationPath during Initialize; it is empty when
        /// neither ComponentID check matches, and most reads and writes build their key names from
        /// it.
        /// </summary>
        private string appRegPath;
        private string oneXCRegPath;
        /// <summary>
        /// Set only by ReadOneXHKCUApplicationRegistryData, so SetOneXConfigured depends on Enable
        /// having run first.
        /// </summary>
        private string oneXHKCUAppRegPath;
        private string mocVersionRegPath;
        private string mvcLocaleRegistryPath;
        private string mvidLocaleRegistryPath;
        private string mocVersion;
        private string lyncVersionRegPath;
        private string lyncVersion;
        private string oneXEngineVersion;
        private string pbxStationNumberMaxLength;
        private string supportedProviders; //rest, xml
        private string supportEmailAddress;

        /// <summary>
        /// Parsed from the string "90" by default; unlike swithModeTimer it is stored as an int.
        /// </summary>
        private int oneXEnableTimeout;
        /// <summary>
        /// Stays a string (default "10000") and is never parsed here.
        /// </summary>
        private string swithModeTimer;
        private string projectName;
        private string enableRedirect;
        private string enableDTMF;
        private string enableCFW;
        private string urlHandlerSendHash;
        /// <summary>
        /// Serves only as a cache; the AdminEnableEC500 getter re-reads the registry on each call
        /// and overwrites it.
        /// </summary>
        private bool adminEnableEC500;
        private int telephonyMode;
        private bool adminEnableExtendCall;
        /// <summary>
        /// Starts true, and ReadOneXApplicationRegistryData also uses "true" as its default, so
        /// video stays allowed unless the registry says otherwise.
        /// </summary>
        private bool adminEnableVideo = true;

        /// <summary>
        /// Filled by GetPBXPrefixes and returned directly by PBXPrefixes, so callers share this
        /// same list and can change it.
        /// </summary>
        IList<string> pbxPrefixes = new List<string>(0);

        // User Registry values
        private bool defaultTheme;
        private string addinVersionNumber = string.Empty;
        private string addinBuildNumber = string.Empty;

        /// <summary>
        /// Raw value as read or set; it is trimmed only when read through IPhash and when SetIPHash
        /// writes it.
        /// </summary>
        private string iphash = string.Empty;
        /// <summary>
        /// Cleared when IPHash_Enabled reads "false"; nothing in this class sets it back, and while
        /// it is false SetIPHash writes nothing.
        /// </summary>
        private bool ipHashEnabled = true;
        private bool branding = true;

        /// <summary>
        /// PIPRatio and PIPLocation change these only in memory; Disable persists them through
        /// SetPIPRatio and SetPIPLocation.
        /// </summary>
        private int pipRatio = 1;
        private int pipLocation = 1;

        /// <summary>
        /// Replaced during ReadApplicationRegistryData; the VoiceMailDN setter also writes through
        /// to HKLM.
        /// </summary>
        private Tel voiceMailDN = Tel.EMPTY;

        /// <summary>
        /// Read in Initialize; the value "CS1000" makes the architecture-specific initializers
        /// choose a different oneXCRegPath.
        /// </summary>
        private string systemType = string.Empty;

        private bool smallPhoneIcon = false;
        /// <summary>
        /// Set to true only by GetApplicationPath, when the IsMocInstalled check matches.
        /// </summary>
        private bool isForMoc = false;

        private string oneXLogGetSettings = "false";
        /// <summary>
        /// Replaced by the parsed OneXSetCallFwdWaitingTimer value when the OneXSparkXMLProvider
        /// key exists.
        /// </summary>
        private int oneXSetCallFwdWaitingTimer = 60000; //defa 60 seconds
        private string oneXConfiguredTimestamp = string.Empty;

        /// <summary>
        /// Starts true and is lowered only by the mail-client reads, so callers see true if
        /// ReadRegistryData stops before ReadMailClientRegistryData.
        /// </summary>
        private bool isMailClientAvailable = true;

        /// <summary>
        /// Does no work; Initialize and then Enable must be called before the fields hold registry
        /// data.
        /// </summary>
        public RegistryHelper() {
        }

        /// <summary>
        /// The order matters. appRegPath must be resolved before SystemType can be read from it,
        /// and SystemType must be known before the architecture-specific initializer picks
        /// oneXCRegPath.
        /// </summary>
        public void Initialize() {
            Logger.UpdateLogFile(LOGTAG + "Initializing RegistryHelper.");

            Logger.UpdateLogFile("Operating System: " + Environment.OSVersion.VersionString);

            // Besides returning the path, this sets projectName and may set isForMoc.
            appRegPath = GetApplicationPath();

            // If the application key is missing, systemType stays empty and the branches below
            // take their non-CS1000 path.
            using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath)) {
                if (localMachineRegKey != null) {
                    systemType = (string)localMachineRegKey.GetValue("SystemType", string.Empty);
                    Logger.UpdateLogFile("SystemType = " + systemType);
                    localMachineRegKey.Close();
                }
            }

            // The architecture chooses between Wow6432Node and plain SOFTWARE paths for the
            // one-time path fields.
            if (PlatformHelper.Is64BitOperatingSystem()) {
                InitializeRegistryHelperX64();
            } else {
                InitializeRegistryHelperX86();
            }

            Logger.UpdateLogFile(LOGTAG + "Application Registry Path: " + appRegPath + ", OneX Registry Path: " + oneXCRegPath + ", MOC Registry Path: " + mocVersionRegPath);
        }

        /// <summary>
        /// Always returns true, because ReadRegistryData logs read failures instead of throwing,
        /// except for OutOfMemoryException.
        /// </summary>
        public bool Enable() {
            ReadRegistryData();
            return true;
        }

        /// <summary>
        /// Each Set method has its own try/catch, so a failure in one still lets the later ones
        /// run; the result is true unless OutOfMemoryException escapes.
        /// </summary>
        public bool Disable() {
            // Writes back activeProviderType, which the ActiveProviderType setter has already
            // stored; the telecommuter case is skipped inside SetActiveProviderType.
            SetActiveProviderType(activeProviderType);
            SetIPHash(iphash);
            SetDebugMode();
            SetPIPRatio();
            SetPIPLocation();

            return true;
        }

        /// <summary>
        /// Uses the Wow6432Node view of HKLM, where HKLM\SOFTWARE keys of 32-bit programs appear on
        /// 64-bit Windows. mocVersionRegPath and lyncVersionRegPath are the same key, so both
        /// version reads get the same Version value.
        /// </summary>
        private void InitializeRegistryHelperX64() {
            Logger.UpdateLogFile(LOGTAG + "Detected 64-bit Operating System.");

            if (systemType == "CS1000") {
                oneXCRegPath = "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia CS 1000 one-X Communicator for Lync\\Settings";
            } else {
                oneXCRegPath = "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia one-X Communicator for MSI\\Settings";
            }

            mocVersionRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
            mvcLocaleRegistryPath = "Software\\Wow6432Node\\Microsoft\\Communicator\\SessionManager\\Apps\\{856A7FDB-05E8-4fE8-B3FB-8A51F0A4A393}";
            mvidLocaleRegistryPath = "Software\\Wow6432Node\\Microsoft\\Communicator\\SessionManager\\Apps\\{97CB4263-96B1-4CBE-81AE-D3955FF182B9}";
            lyncVersionRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
        }

        /// <summary>
        /// Makes the same assignments as the 64-bit variant, without the Wow6432Node segment.
        /// </summary>
        private void InitializeRegistryHelperX86() {
            Logger.UpdateLogFile(LOGTAG + "Detected 32-bit Operating System");

            if (systemType == "CS1000") {
                oneXCRegPath = "SOFTWARE\\Galdevia\\Galdevia CS 1000 one-X Communicator for Lync\\Settings";
            } else {
                oneXCRegPath = "SOFTWARE\\Galdevia\\Galdevia one-X Communicator for MSI\\Settings";
            }

            mocVersionRegPath = "SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
            mvcLocaleRegistryPath = "SOFTWARE\\Microsoft\\Communicator\\SessionManager\\Apps\\{856A7FDB-05E8-4fE8-B3FB-8A51F0A4A393}";
            mvidLocaleRegistryPath = "SOFTWARE\\Microsoft\\Communicator\\SessionManager\\Apps\\{97CB4263-96B1-4CBE-81AE-D3955FF182B9}";
            lyncVersionRegPath = "SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}";
        }

        /// <summary>
        /// Searches depth-first. Each child name is tested before its own subtree, and the first
        /// hit returns true at once. Matching uses String.Contains on the single subkey name, not
        /// on the full path. A security, disposed or argument exception on any child ends the whole
        /// search with false, even when later siblings might match.
        /// </summary>
        public static Boolean SearchSubKeys(RegistryKey root, string searchKey) {
            foreach (string subKey in root.GetSubKeyNames()) {
                if (subKey.Contains(searchKey)) {
                    return true;
                }
                // OpenSubKey returns null for a key it cannot open or find; the null check skips
                // such a key and moves on.
                try {
                    using (RegistryKey key = root.OpenSubKey(subKey)) {
                        if (key != null && SearchSubKeys(key, searchKey)) {
                            return true;
                        }
                    }
                } catch (System.Security.SecurityException) {
                    return false;
                } catch (System.ObjectDisposedException) {
                    return false;
                } catch (ArgumentException) {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A miss visits every readable key under HKCR, so the cost grows with the size of that
        /// hive. Contains is case-sensitive, so only names spelled in the constant's lowercase form
        /// match.
        /// </summary>
        public Boolean detectCUIAutomationCLSID() {
            using (RegistryKey HKCRKey = Registry.ClassesRoot) {
                return RegistryHelper.SearchSubKeys(HKCRKey, RegistryHelper.CUIAUTOMATION_CLSID);
            }
        }

        public string OneXServerIP {
            get { return oneXServerIp; }
        }

        public string OneXServerPort {
            get { return oneXServerPort; }
        }

        public bool IsMailClientAvailable {
            get { return isMailClientAvailable; }
            set { isMailClientAvailable = value; }
        }

        public string PbxStationNumberMaxLength {
            get { return pbxStationNumberMaxLength; }
        }

        public int OneXSetCallFwdWaitingTimer {
            get { return oneXSetCallFwdWaitingTimer; }
        }

        /// <summary>
        /// The setter writes OriginalUri to HKLM at once. It opens the key but does not create it,
        /// so nothing is stored when appRegPath is missing. It has no try/catch, so registry errors
        /// reach the caller after the field has already changed.
        /// </summary>
        public Tel VoiceMailDN {
            get { return voiceMailDN; }
            set {
                voiceMailDN = value;
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath, true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("VoiceMailDN", voiceMailDN.OriginalUri);
                        localMachineRegKey.Close();
                    }
                }
            }
        }

        public string SwitchModeTimer {
            get { return swithModeTimer; }
        }

        public string SystemType {
            get { return systemType; }
        }

        /// <summary>
        /// The setter only updates memory and the logger; the Debug registry value is written
        /// later, by Disable through SetDebugMode.
        /// </summary>
        public bool IsDebugEnabled {
            get {
                return debug;
            }
            set {
                debug = value;
                Logger.SetToDebug = debug;
            }
        }

        public bool IsBrandingEnabled {
            get { return branding; }
        }

        public string OneXEnabled {
            get { return oneXEnabled; }
        }

        public string OneXLogGetSettings {
            get { return oneXLogGetSettings; }
        }

        public string RestServerIP {
            get { return restServerIp; }
        }

        public string RestServerPort {
            get { return restServerPort; }
        }
        public string RestServerHttpsPort {
            get { return restServerHttpsPort; }
        }

        public string RestHttpsEnabled {
            get { return restHttpsEnabled; }
        }

        public string RestEnabled {
            get { return restEnabled; }
        }

        public string RestForceNoCache {
            get { return restForceNoCache; }
        }

        public string IPORestServerIP {
            get { return ipoRestServerIp; }
        }

        public string IPORestServerPort {
            get { return ipoRestServerPort; }
        }
        public string IPORestServerHttpsPort {
            get { return ipoRestServerHttpsPort; }
        }

        public string IPORestHttpsEnabled {
            get { return ipoRestHttpsEnabled; }
        }

        public string IPORestEnabled {
            get { return ipoRestEnabled; }
        }

        public string IPORestForceNoCache {
            get { return ipoRestForceNoCache; }
        }

        public string IPORestUserAccount {
            get { return ipoRestUserAccount; }
        }

        public string IPORestUserPassword {
            get { return ipoRestUserPassword; }
        }

        public string IPODialPlanOutsideLineAccessCode {
            get { return ipoDialPlanOutsideLineAccessCode; }
        }

        public string IPODialPlanCountryCode {
            get { return ipoDialPlanCountryCode; }
        }

        public string IPODialPlanAreaCode {
            get { return ipoDialPlanAreaCode; }
        }

        public string IPODialPlanPBXPrefix {
            get { return ipoDialPlanPBXPrefix; }
        }

        public string IPODialPlanLongDistanceAccessCode {
            get { return ipoDialPlanLongDistanceAccessCode; }
        }

        public string IPODialPlanInternationalAccessCode {
            get { return ipoDialPlanInternationalAccessCode; }
        }

        public string IPODialPlanExtensionLengthList {
            get { return ipoDialPlanExtensionLengthList; }
        }

        public string IPODialPlanNationalPhoneNumbLengthList {
            get { return ipoDialPlanNationalPhoneNumbLengthList; }
        }

        public string IPOUserEnableDialingRules {
            get { return ipoUserEnableDialingRules; }
        }

        public string IPODialPlanIncludeAreaCodeValue {
            get { return ipoDialPlanIncludeAreaCodeValue; }
        }

        public string DefaultProviderType {
            get { return defaultProviderType; }
        }

        public string SupportEmailAddress {
            get { return supportEmailAddress; }
        }

        /// <summary>
        /// The setter persists immediately through SetActiveProviderType, and Disable writes the
        /// same value again.
        /// </summary>
        public string ActiveProviderType {

            get { return activeProviderType; }
            set {
                activeProviderType = value;
                SetActiveProviderType(activeProviderType);
            }
        }

        public string OneXEnginePath {
            get { return oneXEnginePath; }
        }

        public string OneXEngineVersion {
            get { return oneXEngineVersion; }
        }

        public bool PublishPresenceEnabled {
            get { return publishPresEnabled; }
        }

        /// <summary>
        /// The setter stores the flag under HKCU through SetOneXConfigured, which needs
        /// oneXHKCUAppRegPath; before Enable has run that path is still null and the write only
        /// ends in a logged error.
        /// </summary>
        public bool OneXConfigured {
            get { return oneXConfigured; }
            set {
                oneXConfigured = value;
                SetOneXConfigured(oneXConfigured);
            }
        }

        /// <summary>
        /// The getter reads the registry on every call and overwrites the field, so a value given
        /// to the setter lasts only until the next get. bool.Parse accepts "true" or "false" in any
        /// case and throws FormatException otherwise. That exception, or an InvalidCastException
        /// for a non-string value, reaches the caller.
        /// </summary>
        public bool AdminEnableEC500 {
            get {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider")) {
                    if (localMachineRegKey != null) {
                        adminEnableEC500 = bool.Parse((string)localMachineRegKey.GetValue("AdminEnableEC500", "false"));
                        localMachineRegKey.Close();
                    } else {
                        adminEnableEC500 = false;
                    }
                    return adminEnableEC500;
                }
            }
            set {
                adminEnableEC500 = value;
            }
        }

        /// <summary>
        /// The getter trims on the way out; the setter stores the value as given, and Disable later
        /// persists it through SetIPHash.
        /// </summary>
        public string IPhash {
            get {
                return iphash.Trim();
            }

            set {
                iphash = value;
            }
        }

        /// <summary>
        /// bool.ToString writes "True" or "False", which Boolean.Parse in
        /// ReadOneXApplicationRegistryData reads back without regard to case.
        /// </summary>
        public bool VideoAnswerWith {
            get {
                return videoAnswerWith;
            }

            set {
                videoAnswerWith = value;
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("VideoAnswerWith", videoAnswerWith.ToString());
                        localMachineRegKey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Stored as a string (15000 becomes "15000") because ReadOneXApplicationRegistryData casts
        /// each value to string before int.Parse; a DWORD here would make that read throw.
        /// </summary>
        public int IncomingVideoWaitTimer {
            get {
                return incomingVideoWaitTimer;
            }

            set {
                incomingVideoWaitTimer = value;
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("IncomingVideoWaitTimer", incomingVideoWaitTimer.ToString());
                        localMachineRegKey.Close();
                    }
                }
            }
        }

        public int OutgoingVideoWaitTimer {
            get {
                return outgoingVideoWaitTimer;
            }

            set {
                outgoingVideoWaitTimer = value;
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("OutgoingVideoWaitTimer", outgoingVideoWaitTimer.ToString());
                        localMachineRegKey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Memory only; the value reaches the registry when Disable calls SetPIPRatio.
        /// </summary>
        public int PIPRatio {
            get { return pipRatio; }
            set { pipRatio = value; }
        }

        /// <summary>
        /// Never persisted; GetApplicationPath sets it during Initialize and this setter only
        /// changes the field.
        /// </summary>
        public bool IsForMoc {
            get { return isForMoc; }
            set { isForMoc = value; }
        }

        public int PIPLocation {
            get { return pipLocation; }
            set { pipLocation = value; }
        }

        /// <summary>
        /// Written to HKLM at once as "True" or "False", to the same subkey that
        /// ReadOneXApplicationRegistryData parses at startup.
        /// </summary>
        public bool DisableScreenSaver {
            get {
                return disableScreenSaver;
            }

            set {
                disableScreenSaver = value;
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("DisableScreenSaver", disableScreenSaver.ToString());
                        localMachineRegKey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Written like DisableScreenSaver, to the OneXSparkXMLProvider subkey; if that key is
        /// missing, only the field changes.
        /// </summary>
        public bool AdminEnableVideo {
            get {
                return adminEnableVideo;
            }
            set {
                adminEnableVideo = value;
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("AdminEnableVideo", adminEnableVideo.ToString());
                        localMachineRegKey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Both branches read ComponentID from the same installed-components key. IsLyncInstalled
        /// runs first, so a value matching both substrings gives the first path. Only this method
        /// sets projectName and isForMoc. When neither check matches it returns an empty string and
        /// leaves projectName null.
        /// </summary>
        private string GetApplicationPath() {
            if (PlatformHelper.Is64BitOperatingSystem()) {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsLyncInstalled(regKey)) {
                        projectName = "LyncAddin";
                        regKey.Close();
                        return "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia Microsoft Lync Integration";
                    }
                }
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsMocInstalled(regKey)) {
                        isForMoc = true;
                        projectName = "MocAddin";
                        regKey.Close();
                        return "SOFTWARE\\Wow6432Node\\Galdevia\\Galdevia MC Add-in";
                    }
                }
            } else {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsLyncInstalled(regKey)) {
                        projectName = "LyncAddin";
                        regKey.Close();
                        return "SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration";
                    }
                }

                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsMocInstalled(regKey)) {
                        isForMoc = true;
                        projectName = "MocAddin";
                        regKey.Close();
                        return "SOFTWARE\\Galdevia\\Galdevia MC Add-in";
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same detection as GetApplicationPath but has no side effects. Its 64-bit branch
        /// returns the path without Wow6432Node, because the result is used under HKCU rather than
        /// HKLM.
        /// </summary>
        private string GetHKCUApplicationPath() {
            if (PlatformHelper.Is64BitOperatingSystem()) {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsLyncInstalled(regKey)) {
                        regKey.Close();
                        return "SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration";
                    }
                }
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsMocInstalled(regKey)) {
                        regKey.Close();
                        return "SOFTWARE\\Galdevia\\Galdevia MC Add-in";
                    }
                }
            } else {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsLyncInstalled(regKey)) {
                        regKey.Close();
                        return "SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration";
                    }
                }

                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}")) {
                    if (IsMocInstalled(regKey)) {
                        regKey.Close();
                        return "SOFTWARE\\Galdevia\\Galdevia MC Add-in";
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A null key (a missing component entry) gives false. The comparison lowercases
        /// ComponentID first, so the substring matches whatever its case in the registry.
        /// </summary>
        private Boolean IsLyncInstalled(RegistryKey regKey) {
            if (regKey != null) {
                string s = (string)regKey.GetValue("ComponentID", string.Empty);

                if (!string.IsNullOrEmpty(s) && s.ToLower().Contains("lync")) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works the same way as IsLyncInstalled, with its own substring.
        /// </summary>
        private Boolean IsMocInstalled(RegistryKey regKey) {
            if (regKey != null) {
                string s = (string)regKey.GetValue("ComponentID", string.Empty);

                if (!string.IsNullOrEmpty(s) && s.ToLower().Contains("office")) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The order is required: ReadOneXHKCUApplicationRegistryData compares against the
        /// oneXConfiguredTimestamp that ReadOneXApplicationRegistryData reads just before it. Any
        /// exception other than OutOfMemoryException stops the remaining reads and is only logged.
        /// For example, a malformed PIPRatio leaves the REST, IPO, version, policy and mail-client
        /// fields unread.
        /// </summary>
        public void ReadRegistryData() {
            Logger.UpdateLogFile(LOGTAG + "Start reading appReg Data");
            try {
                ReadApplicationRegistryData();
                ReadOneXApplicationRegistryData();
                ReadOneXCRegPathdata();
                ReadOneXHKCUApplicationRegistryData();
                ReadRESTApplicationRegistryData();
                ReadIPOCurrentUserRegistryData();
                ReadMocVersionRegPathData();
                ReadCommunicatorPolicy();
                ReadMailClientRegistryData();
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Failed to read data from Registry Key" + e.Message);
            }
        }

        /// <summary>
        /// Reads the engine's version and its data and log path extensions from oneXCRegPath; if
        /// that key is missing, these fields stay null.
        /// </summary>
        private void ReadOneXCRegPathdata() {
            using (RegistryKey oneXCRegKey = Registry.LocalMachine.OpenSubKey(oneXCRegPath)) {
                if (oneXCRegKey != null) {
                    oneXEngineVersion = ((string)oneXCRegKey.GetValue("ProductVersion", string.Empty));
                    oneXDataPathExtension = (string)oneXCRegKey.GetValue("DataPathExtension", string.Empty);
                    oneXLogPathExtension = (string)oneXCRegKey.GetValue("LogPathExtension", string.Empty);
                    oneXCRegKey.Close();
                }
            }
        }

        /// <summary>
        /// Initialize points both paths at the same key, so mocVersion and lyncVersion end up
        /// holding the same Version value.
        /// </summary>
        private void ReadMocVersionRegPathData() {
            using (RegistryKey mocVersionRegKey = Registry.LocalMachine.OpenSubKey(mocVersionRegPath)) {
                if (mocVersionRegKey != null) {
                    mocVersion = ((string)mocVersionRegKey.GetValue("Version", string.Empty));
                    mocVersionRegKey.Close();
                }
            }

            using (RegistryKey lyncVersionRegKey = Registry.LocalMachine.OpenSubKey(lyncVersionRegPath)) {
                if (lyncVersionRegKey != null) {
                    lyncVersion = ((string)lyncVersionRegKey.GetValue("Version", string.Empty));
                    lyncVersionRegKey.Close();
                }
            }
        }

        /// <summary>
        /// The HKLM policy takes precedence; HKCU is only consulted when HKLM has no key or no
        /// TelephonyMode value. The (int) cast expects a DWORD, so a string value throws
        /// InvalidCastException, which ReadRegistryData catches after skipping its remaining steps.
        /// </summary>
        private void ReadCommunicatorPolicy() {
            // Resetting to -1 keeps an earlier mode from surviving a re-read when neither hive has
            // the policy.
            telephonyMode = -1;

            using (RegistryKey communicatorPolicyRegKey = Registry.LocalMachine.OpenSubKey("Software\\Policies\\Microsoft\\Communicator")) {
                if (communicatorPolicyRegKey != null) {
                    telephonyMode = (int)communicatorPolicyRegKey.GetValue("TelephonyMode", -1);
                    communicatorPolicyRegKey.Close();
                }
            }

            if (telephonyMode == -1) {
                using (RegistryKey communicatorPolicyRegKey = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\Communicator")) {
                    if (communicatorPolicyRegKey != null) {
                        telephonyMode = (int)communicatorPolicyRegKey.GetValue("TelephonyMode", -1);
                        communicatorPolicyRegKey.Close();
                    }
                }
            }

            // A value of 2 logs "2", while -1 logs "Not Configured".
            string telephonyModeSetting = telephonyMode == -1 ? "Not Configured" : telephonyMode.ToString();
            Logger.UpdateLogFile(LOGTAG + "TelephonyMode setting on PC is " + telephonyModeSetting);
        }

        /// <summary>
        /// The per-user value counts as configured only when it equals the machine-wide
        /// OneXConfigured timestamp. If that HKLM value changes, users read as not configured until
        /// SetOneXConfigured(true) stores the new one. This method only ever sets the flag to true.
        /// </summary>
        private void ReadOneXHKCUApplicationRegistryData() {
            // Kept in a field because SetOneXConfigured writes to this same per-user key.
            oneXHKCUAppRegPath = GetHKCUApplicationPath() + "\\OneXSparkXMLProvider";

            using (RegistryKey userRegKey = Registry.CurrentUser.OpenSubKey(oneXHKCUAppRegPath)) {
                if (userRegKey != null) {
                    if (((string)userRegKey.GetValue("OneXConfigured", string.Empty)).Equals(oneXConfiguredTimestamp)) {
                        oneXConfigured = true;
                    }
                    Logger.UpdateLogFile(LOGTAG + "oneXConfigured = " + oneXConfigured);
                    userRegKey.Close();
                }
            }
        }

        /// <summary>
        /// The default value of Clients\Mail names the default client's subkey, and the client
        /// counts as installed when that subkey has an InstallInfo child. On 64-bit Windows a miss
        /// falls back to the Wow6432Node copy, which decides the result.
        /// </summary>
        private void ReadMailClientRegistryData() {
            using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Clients\\Mail")) {
                if (localMachineRegKey != null) {
                    // GetValue with an empty name reads the key's unnamed default value.
                    string mailClientPath = (string)localMachineRegKey.GetValue(string.Empty, string.Empty);
                    
                    if (mailClientPath.Equals(string.Empty)) {
                        IsMailClientAvailable = false;
                        Logger.Debug(LOGTAG + "The default mail client is not set.");
                    } else {
                        string mailClientInstallInfoPath = mailClientPath + "\\InstallInfo";
                        // determine whether the default mail client is installed by checking the InstallInfo subkey under it
                        using (RegistryKey mailClientInstalledPath = localMachineRegKey.OpenSubKey(mailClientInstallInfoPath)) {
                            if (mailClientInstalledPath != null) {
                                IsMailClientAvailable = true;
                            } else if (PlatformHelper.Is64BitOperatingSystem()) {
                                ReadMailClientRegistry64Data();
                            } else {
                                IsMailClientAvailable = false;
                                Logger.Debug(LOGTAG + "The default mail client is set but not installed.");
                            }
                        }
                    }
                    localMachineRegKey.Close();
                } else {
                    IsMailClientAvailable = false;
                    Logger.Debug(LOGTAG + "Mail/Clients key is not found.");
                }
            }
        }

        /// <summary>
        /// Repeats the check against the 32-bit registry view; it reads that view's own default
        /// value, which can name a different client than the 64-bit key.
        /// </summary>
        private void ReadMailClientRegistry64Data() {
            using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Clients\\Mail")) {
                if (localMachineRegKey != null) {
                    string mailClientPath = (string)localMachineRegKey.GetValue(string.Empty, string.Empty);
                    
                    if (mailClientPath.Equals(string.Empty)) {
                        IsMailClientAvailable = false;
                        Logger.Debug(LOGTAG + "The default mail client is not set.");
                    } else {
                        string mailClientInstallInfoPath = mailClientPath + "\\InstallInfo";
                        using (RegistryKey mailClientInstalledPath = localMachineRegKey.OpenSubKey(mailClientInstallInfoPath)) {
                            if (mailClientInstalledPath != null) {
                                IsMailClientAvailable = true;
                                mailClientInstalledPath.Close();
                            } else {
                                IsMailClientAvailable = false;
                                Logger.Debug(LOGTAG + "The default mail client is set but not installed.");
                            } 
                        }
                    }
                    localMachineRegKey.Close();
                } else {
                    IsMailClientAvailable = false;
                    Logger.Debug(LOGTAG + "Mail/Clients key is not found.");
                }
            }
        }
        /// <summary>
        /// Each default applies only when the key exists. A present key with no ServerPort gives
        /// "8080", while a missing key leaves every REST field null.
        /// </summary>
        private void ReadRESTApplicationRegistryData() {
            string restRegPath = appRegPath + "\\RestProvider";
            using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(restRegPath)) {
                if (localMachineRegKey != null) {
                    restServerIp = (string)localMachineRegKey.GetValue("ServerIP", string.Empty);
                    restServerPort = (string)localMachineRegKey.GetValue("ServerPort", "8080");
                    restServerHttpsPort = (string)localMachineRegKey.GetValue("ServerHttpsPort", "8443");
                    restHttpsEnabled = (string)localMachineRegKey.GetValue("HttpsEnabled", "false");
                    // Enabled defaults to "true", whereas HttpsEnabled and ForceNoCache default to
                    // "false".
                    restEnabled = (string)localMachineRegKey.GetValue("Enabled", "true");
                    restForceNoCache = (string)localMachineRegKey.GetValue("ForceNoCache", "false");
                    Logger.UpdateLogFile(LOGTAG + "restServerIp = " + restServerIp + ", restServerPort = " + restServerPort + ", restServerHttpsPort = " + restServerHttpsPort + ", restHttpsEnabled = " + restHttpsEnabled + ", restEnabled = " + restEnabled);
                    localMachineRegKey.Close();
                }
            }
        }

        /// <summary>
        /// Public, so callers can refresh the fields after updateIPOUserRegistryData, which changes
        /// only the registry. Every value is cast to string, so each must be stored as a string
        /// value.
        /// </summary>
        public void ReadIPOCurrentUserRegistryData() {
            string ipoRestRegPath = GetHKCUApplicationPath() + "\\IPORestProvider";
            using (RegistryKey currentUserRegKey = Registry.CurrentUser.OpenSubKey(ipoRestRegPath)) {
                if (currentUserRegKey != null) {
                    ipoRestServerIp                            = (string)currentUserRegKey.GetValue("ServerIP", string.Empty);
                    ipoRestServerPort                          = (string)currentUserRegKey.GetValue("ServerPort", "8080");
                    ipoRestServerHttpsPort                     = (string)currentUserRegKey.GetValue("ServerHttpsPort", "8443");
                    ipoRestHttpsEnabled                        = (string)currentUserRegKey.GetValue("HttpsEnabled", "false");
                    ipoRestEnabled                             = (string)currentUserRegKey.GetValue("Enabled", "true");
                    ipoRestForceNoCache                        = (string)currentUserRegKey.GetValue("ForceNoCache", "false");
                    ipoRestUserAccount                         = (string)currentUserRegKey.GetValue("UserAccount", string.Empty);
                    ipoRestUserPassword                        = (string)currentUserRegKey.GetValue("UserPassword", string.Empty);
                    ipoDialPlanOutsideLineAccessCode           = (string)currentUserRegKey.GetValue("DialPlanOutsideLineAccessCode", string.Empty);
                    ipoDialPlanCountryCode                     = (string)currentUserRegKey.GetValue("DialPlanCountryCode", string.Empty);
                    ipoDialPlanAreaCode                        = (string)currentUserRegKey.GetValue("DialPlanAreaCode", string.Empty);
                    ipoDialPlanPBXPrefix                       = (string)currentUserRegKey.GetValue("DialPlanPBXPrefix", string.Empty);
                    ipoDialPlanLongDistanceAccessCode          = (string)currentUserRegKey.GetValue("DialPlanLongDistanceAccessCode", string.Empty);
                    ipoDialPlanInternationalAccessCode         = (string)currentUserRegKey.GetValue("DialPlanInternationalAccessCode", string.Empty);
                    ipoDialPlanExtensionLengthList             = (string)currentUserRegKey.GetValue("DialPlanExtensionLengthList", string.Empty);
                    ipoDialPlanNationalPhoneNumbLengthList     = (string)currentUserRegKey.GetValue("DialPlanNationalPhoneNumbLengthList", string.Empty);
                    ipoUserEnableDialingRules                  = (string)currentUserRegKey.GetValue("UserEnableDialingRules", string.Empty);
                    ipoDialPlanIncludeAreaCodeValue            = (string)currentUserRegKey.GetValue("DialPlanIncludeAreaCode", string.Empty);
                    // The account and password are left out of this log line.
                    Logger.UpdateLogFile(LOGTAG + "ipoRestServerIp = " + ipoRestServerIp + ", ipoRestServerPort = " + ipoRestServerPort + ", ipoRestServerHttpsPort = "+ ipoRestServerHttpsPort +", ipoRestHttpsEnabled = " + ipoRestHttpsEnabled + ", ipoRestEnabled = " + ipoRestEnabled);
                    currentUserRegKey.Close();
                }
            }
        }

        /// <summary>
        /// Checks only that the per-user key exists, not that any of its values are present.
        /// </summary>
        public bool IPOUserRegistryDataExists() {
            string ipoRestRegPath = GetHKCUApplicationPath() + "\\IPORestProvider";
            using (RegistryKey currentUserRegKey = Registry.CurrentUser.OpenSubKey(ipoRestRegPath)) {
                if (currentUserRegKey != null) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// CreateSubKey creates the per-user key if it is missing, so this also works on a first
        /// write. SetValue infers the registry type from the object (an int becomes a DWORD).
        /// Values meant for ReadIPOCurrentUserRegistryData must be strings, because it casts each
        /// one to string. The in-memory ipo fields are not changed here.
        /// </summary>
        public void updateIPOUserRegistryData(string keyName, Object value) {
            try {
                string ipoRestRegPath = GetHKCUApplicationPath() + "\\IPORestProvider";
                using (RegistryKey currentUserRegKey = Registry.CurrentUser.CreateSubKey(ipoRestRegPath)) {
                    if (currentUserRegKey != null) {
                        currentUserRegKey.SetValue(keyName, value);
                        currentUserRegKey.Close();
                        // Only the password is replaced by asterisks in the log; every other value
                        // is logged as written.
                        Logger.UpdateLogFile(LOGTAG + keyName + "=" + (keyName == "UserPassword" ? "****" : value));
                    }
                }
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Failed to updateIPORESTApplicationRegistryData keyName = " + keyName + " " + e);
            }
        }

        /// <summary>
        /// Each GetValue result is cast to string before parsing, so the stored values must be
        /// strings. The first failed cast or parse stops this method partway through, with earlier
        /// fields updated and later ones unchanged.
        /// </summary>
        private void ReadOneXApplicationRegistryData() {
            string oneXRegPath = appRegPath + "\\OneXSparkXMLProvider";
            using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(oneXRegPath)) {
                if (localMachineRegKey != null) {
                    oneXServerIp = (string)localMachineRegKey.GetValue("ServerIP", "127.0.0.1");
                    oneXServerPort = (string)localMachineRegKey.GetValue("ServerPort", "6225");
                    oneXEnabled = (string)localMachineRegKey.GetValue("Enabled", "false");
                    // The stored path is used as a prefix with no separator added, so it must end
                    // in a backslash: "C:\Eng\" gives "C:\Eng\onexcengine.exe" and
                    // "C:\Eng\waveFiles".
                    oneXEnginePath = ((string)localMachineRegKey.GetValue("OneXEnginePath", string.Empty)) + "onexcengine.exe";
                    oneXEngineDirectory = (string)localMachineRegKey.GetValue("OneXEnginePath", string.Empty);
                    waveFileDirectory = ((string)localMachineRegKey.GetValue("OneXEnginePath", string.Empty)) + "waveFiles";
                    pbxStationNumberMaxLength = (string)localMachineRegKey.GetValue("PBXStationNumberMaxLength", "6");
                    oneXEnableTimeout = int.Parse((string)localMachineRegKey.GetValue("OneXEnableTimeout", "90"));
                    oneXLogGetSettings = (string)localMachineRegKey.GetValue("OneXLogGetSettingsResponse", "false");
                    oneXSetCallFwdWaitingTimer = int.Parse((string)localMachineRegKey.GetValue("OneXSetCallFwdWaitingTimer", "60000"));
                    // Copied for ReadOneXHKCUApplicationRegistryData to compare against and for
                    // SetOneXConfigured to store per user.
                    oneXConfiguredTimestamp = (string)localMachineRegKey.GetValue("OneXConfigured", string.Empty);
                    videoAnswerWith = Boolean.Parse((string)localMachineRegKey.GetValue("VideoAnswerWith", "false"));
                    adminEnableVideo = Boolean.Parse((string)localMachineRegKey.GetValue("AdminEnableVideo", "true"));
                    pipRatio = int.Parse((string)localMachineRegKey.GetValue("PIPRatio", "1"));
                    pipLocation = int.Parse((string)localMachineRegKey.GetValue("PIPLocation", "1"));
                    disableScreenSaver = Boolean.Parse((string)localMachineRegKey.GetValue("DisableScreenSaver", "false"));
                    incomingVideoWaitTimer = int.Parse((string)localMachineRegKey.GetValue("IncomingVideoWaitTimer", "15000"));
                    outgoingVideoWaitTimer = int.Parse((string)localMachineRegKey.GetValue("OutgoingVideoWaitTimer", "60000"));
                    Logger.UpdateLogFile(LOGTAG + "oneXServerIP = " + OneXServerIP + ", oneXServerPort = " + oneXServerPort + ", oneXEnabled = " + oneXEnabled + ", PBXStationNumberMaxLength = " + pbxStationNumberMaxLength + ", oneXSetCallFwdWaitingTimer = " + oneXSetCallFwdWaitingTimer + ", oneXConfiguredTimestamp = " + oneXConfiguredTimestamp + ", videoAnswerWith = "+ videoAnswerWith + ", adminEnableVideo = "+ adminEnableVideo + ", incomingVideoWaitTimer = " + incomingVideoWaitTimer + ", outgoingVideoWaitTimer = "+ outgoingVideoWaitTimer);
                    localMachineRegKey.Close();
                }
            }
        }

        /// <summary>
        /// The key is opened read-only, since this method only reads.
        /// </summary>
        private void ReadApplicationRegistryData() {
            // If the key is missing, every field read below keeps its previous value.
            using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath)) {
                if (localMachineRegKey != null) {
                    defaultProviderType = (string)localMachineRegKey.GetValue("DefaultProvider", "rest");
                    // With neither value present, both provider fields become "rest"; with only
                    // DefaultProvider present, the active provider copies it.
                    activeProviderType = (string)localMachineRegKey.GetValue("ActiveProvider", defaultProviderType);
                    supportedProviders = (string)localMachineRegKey.GetValue("SupportedProviders", string.Empty);
                    supportEmailAddress = (string)localMachineRegKey.GetValue("SupportEmailAddress", string.Empty);
                    ongoingCallsAtLastShutdown = (string)localMachineRegKey.GetValue("ActiveCallAtLastShutdown", string.Empty);
                    Logger.UpdateLogFile(LOGTAG + "Active Provider Type = " + activeProviderType);

                    ReadDebugValueFromRegistry(localMachineRegKey);
                    ReadBrandingValueFromRegistry(localMachineRegKey);                    
                    // GetPBXPrefixes appends to the existing list, so each call to
                    // ReadRegistryData adds the prefixes again.
                    GetPBXPrefixes((string)localMachineRegKey.GetValue("PBXPrefixes", string.Empty));

                    enableRedirect = (string)localMachineRegKey.GetValue("EnableRedirect", string.Empty);
                    enableDTMF = (string)localMachineRegKey.GetValue("EnableDTMF", string.Empty);
                    enableCFW = (string)localMachineRegKey.GetValue("EnableCFWD", string.Empty);
                    urlHandlerSendHash = (string)localMachineRegKey.GetValue("URLHandlerSendHash", string.Empty);
                    // When VoiceMailDN is absent, the initial Tel.EMPTY is replaced by a TelURI
                    // built from empty text.
                    voiceMailDN = new TelURI((string)localMachineRegKey.GetValue("VoiceMailDN", string.Empty));

                    // Only "true", in any case, raises the flag. Nothing here lowers it, so a true
                    // read earlier stays true across later reads.
                    if (((string)localMachineRegKey.GetValue("PublishPresenceEnabled", "true")).ToLower().Equals("true")) {
                        publishPresEnabled = true;
                    }
                    ReadIPHashValueFromRegistry(localMachineRegKey);

                    addinVersionNumber = (string)localMachineRegKey.GetValue("VersionNum", string.Empty);
                    Logger.UpdateLogFile("VersionNumber = " + addinVersionNumber);
                    addinBuildNumber = (string)localMachineRegKey.GetValue("BuildNum", string.Empty);
                    Logger.UpdateLogFile("BuildNumber = " + addinBuildNumber);

                    // Kept as text, with "10000" used when the value is absent.
                    swithModeTimer = (string)localMachineRegKey.GetValue("SwitchModeTimer", "10000");
                    
                    ReadSmallPhoneIconValueFromRegistry(localMachineRegKey);                    
                    localMachineRegKey.Close();
                }
            }
        }

        /// <summary>
        /// Only "true", in any case, enables small icons; any other text leaves them off.
        /// </summary>
        private void ReadSmallPhoneIconValueFromRegistry(RegistryKey applicationRegKey) {
            string smallIcons = (string)applicationRegKey.GetValue("SmallPhoneIcon", "false");
            smallPhoneIcon = smallIcons.ToLower().Equals("true");
            Logger.UpdateLogFile(LOGTAG + "smallPhoneIcon enabled = " + smallPhoneIcon);
        }

        /// <summary>
        /// The default is the reverse of Debug and SmallPhoneIcon: only "false", in any case, turns
        /// branding off, so an unexpected value such as "no" leaves it on.
        /// </summary>
        private void ReadBrandingValueFromRegistry(RegistryKey applicationRegKey) {
            string brand = (string)applicationRegKey.GetValue("Branding", "true");
            branding = brand.ToLower().Equals("false")? false : true;
            if (branding == false) {
                Logger.UpdateLogFile("Branding = " + branding);
            }
        }

        /// <summary>
        /// Only "true", in any case, enables debug. SetDebugMode writes "True" or "False", and the
        /// lowercase comparison here reads either back.
        /// </summary>
        private void ReadDebugValueFromRegistry(RegistryKey applicationRegKey) {
            string deb = (string)applicationRegKey.GetValue("Debug", "false");
            debug = deb.ToLower().Equals("true");
            Logger.UpdateLogFile("RegistryHelper: debug = " + debug);
            Logger.SetToDebug = debug;
        }

        /// <summary>
        /// When hashing is disabled, the stored IPHash is not read at all, so iphash keeps its
        /// previous value.
        /// </summary>
        private void ReadIPHashValueFromRegistry(RegistryKey applicationRegKey) {
            string ipHashEnabledStr = (string)applicationRegKey.GetValue("IPHash_Enabled", "true");
            if (ipHashEnabledStr.ToLower().Equals("false")) {
                Logger.UpdateLogFile("ipHashEnabled = false");
                ipHashEnabled = false;
            } else {
                Logger.UpdateLogFile("ipHashEnabled = true");
                iphash = (string)applicationRegKey.GetValue("IPHash", string.Empty);
            }
        }

        /// <summary>
        /// A type equal to "telecommuter", in any case, is never written. The registry then keeps
        /// the previous provider while memory holds the new one, so the next Enable restores the
        /// stored provider.
        /// </summary>
        private void SetActiveProviderType(string type) {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath, true)) {
                    if (localMachineRegKey != null) {
                        if (!type.ToLower().Equals("telecommuter")) {
                            localMachineRegKey.SetValue("ActiveProvider", type);
                            Logger.UpdateLogFile(LOGTAG + "ActiveProvider Set to " + type);
                        }
                        localMachineRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error setting Active Provider to " + type + ": " + e.Message);
            }
        }

        /// <summary>
        /// CreateSubKey with ReadWriteSubTree creates the per-user key if needed. Storing the HKLM
        /// timestamp instead of a flag ties "configured" to that machine value, as checked in
        /// ReadOneXHKCUApplicationRegistryData.
        /// </summary>
        private void SetOneXConfigured(bool configured) {
            try {
                using (RegistryKey currentUserRegKey = Registry.CurrentUser.CreateSubKey(oneXHKCUAppRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
                    if (currentUserRegKey != null) {
                        if (configured) {
                            currentUserRegKey.SetValue("OneXConfigured", oneXConfiguredTimestamp);
                        } else {
                            currentUserRegKey.SetValue("OneXConfigured", string.Empty);
                        }
                        Logger.UpdateLogFile(LOGTAG + "OneXConfigured Set to " + configured + " oneXConfiguredTimestamp " + oneXConfiguredTimestamp);
                        oneXConfigured = configured;
                        currentUserRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error setting OneXConfigured to " + configured + " oneXConfiguredTimestamp " + oneXConfiguredTimestamp + ": " + e.Message);
            }
        }

        /// <summary>
        /// The hash is trimmed before it is written, but the log line shows it untrimmed.
        /// </summary>
        private void SetIPHash(string hash) {
            if (ipHashEnabled) {
                try {
                    using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath, true)) {
                        if (localMachineRegKey != null) {
                            localMachineRegKey.SetValue("IPHash", hash.Trim());
                            Logger.UpdateLogFile(LOGTAG + "IPHash Set to " + hash);
                            localMachineRegKey.Close();
                        }
                    }
                } catch(OutOfMemoryException) {
                    throw;
                } catch (Exception e) {
                    Logger.UpdateLogFile(LOGTAG + "Error setting IP to " + hash + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// Stores "True" or "False" from bool.ToString; an unwritable or missing key is only
        /// logged.
        /// </summary>
        private void SetDebugMode() {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath, true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("Debug", debug.ToString());
                        Logger.UpdateLogFile(LOGTAG + "Debug Set to " + debug);
                        localMachineRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error setting Debug Mode to " + debug + ": " + e.Message);
            }
        }

        /// <summary>
        /// Stored as a string so that the string cast and int.Parse in
        /// ReadOneXApplicationRegistryData can read it back.
        /// </summary>
        private void SetPIPRatio() {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("PIPRatio", pipRatio.ToString());
                        Logger.UpdateLogFile(LOGTAG + " PIPRatio Set to " + pipRatio);
                        localMachineRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error setting PIPRatio to " + pipRatio + ": " + e.Message);
            }
        }        

        /// <summary>
        /// Written the same way as PIPRatio, to the same OneXSparkXMLProvider subkey.
        /// </summary>
        private void SetPIPLocation() {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider", true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("PIPLocation", pipLocation.ToString());
                        Logger.UpdateLogFile(LOGTAG + " PIPLocation Set to " + pipLocation);
                        localMachineRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error setting PIP Location to " + pipLocation + ": " + e.Message);
            }
        }

        /// <summary>
        /// Splits on ';' and appends each piece as it is, without trimming or skipping empty
        /// pieces: "81;82;" adds "81", "82" and "". An empty or null string adds nothing and only
        /// logs.
        /// </summary>
        private void GetPBXPrefixes(string prefixString) {
            if (string.IsNullOrEmpty(prefixString)) {
                Logger.UpdateLogFile("RegistryHelper.GetPBXPrefixes PBXPrefixes not provisioned");
                return;
            }

            StringBuilder log = new StringBuilder();
            log.Append("RegistryHelper.GetPBXPrefixes includes ");

            string[] prefixList = prefixString.Split(';');
            foreach (string s in prefixList) {
                pbxPrefixes.Add(s);
                log.Append(" ").Append(s);
            }

            Logger.UpdateLogFile("RegistryHelper.GetPBXPrefixes PBXPrefixes " + log.ToString());
        }

        /// <summary>
        /// Lowercases the IDs before storing them. The snapshot read at startup is not updated, so
        /// GetSessionIDsFromLastShutdown returns the older value until ReadRegistryData runs again.
        /// </summary>
        public void SetActiveSessionIDAtShutdown(string sessionIDs) {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath, true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("ActiveCallAtLastShutdown", sessionIDs.ToLower());
                        localMachineRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error writing registry value: " + sessionIDs + ": " + e.Message);
            }
        }

        /// <summary>
        /// Splits the startup snapshot on ';': "a;b" gives two entries, and an empty stored value
        /// gives a single empty entry.
        /// </summary>
        public string[] GetSessionIDsFromLastShutdown() {
            return ongoingCallsAtLastShutdown.Split(';');
        }

        /// <summary>
        /// Returns true when the stored Name already equals mvc under String.Compare, which is
        /// case-sensitive. Otherwise it overwrites Name with mvc and returns false. A false result
        /// can also come from an error that was caught and logged.
        /// </summary>
        public bool ValidateMvcLocale(string mvc) {
            try {
                using (RegistryKey xmlProviderReg = Registry.LocalMachine.OpenSubKey(mvcLocaleRegistryPath, true)) {
                    if (String.Compare(xmlProviderReg.GetValue("Name").ToString(), mvc) != 0) {
                        xmlProviderReg.SetValue("Name", mvc);
                        return false;
                    } else {
                        return true;
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error writing registry value: " + mvc + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Behaves like ValidateMvcLocale, except that a missing key counts as valid and returns
        /// true.
        /// </summary>
        public bool ValidateMvidLocale(string mvid) {
            try{
                using (RegistryKey xmlProviderReg = Registry.LocalMachine.OpenSubKey(mvidLocaleRegistryPath, true)) {
                    if (xmlProviderReg != null) {
                        if (String.Compare(xmlProviderReg.GetValue("Name").ToString(), mvid) != 0) {
                            xmlProviderReg.SetValue("Name", mvid);
                            return false;
                        } else {
                            return true;
                        }
                    } else {
                        Logger.UpdateLogFile(LOGTAG + "Registry key for the video call menu option is not present, ignoring.");
                        return true;
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error writing registry value: " + mvid + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the key read-only, so it needs no write access; any exception other than
        /// OutOfMemoryException is logged and gives false.
        /// </summary>
        public bool ValidateMvidRegistryKeyExists() {
            try{
                using (RegistryKey xmlProviderReg = Registry.LocalMachine.OpenSubKey(mvidLocaleRegistryPath)) {
                    if (xmlProviderReg != null) {
                        return true;
                    } else {
                        return false;
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Persona Video option does not exist " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// An empty Name means the option is hidden and any other text means it is visible; a
        /// missing key or a caught exception gives false.
        /// </summary>
        public bool IsPersonaMakeVideoCallOptionVisible() {
            try {
                using (RegistryKey xmlProviderReg = Registry.LocalMachine.OpenSubKey(mvidLocaleRegistryPath)) {
                    if (xmlProviderReg != null) {
                        if (String.Compare(xmlProviderReg.GetValue("Name").ToString(), string.Empty) == 0) {
                            return false;
                        } else {
                            return true;
                        }
                    } else {
                        Logger.UpdateLogFile(LOGTAG + "Registry key for the video call menu option is not present, ignoring.");
                        return false;
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Couldnt compare persona menu strings " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the Version value cached by ReadMocVersionRegPathData, which is null before Enable
        /// runs.
        /// </summary>
        public string GetMOCVersion() {
            return mocVersion;
        }

        public string GetLyncVersion() {
            return lyncVersion;
        }

        public string SupportedProviders {
            get { return supportedProviders; }
        }

        public int OneXEnableTimeout {
            get { return oneXEnableTimeout; }
            set { oneXEnableTimeout = value; }
        }

        public IList<string> PBXPrefixes {
            get { return pbxPrefixes; }
        }

        public string OneXEngineDirectory {
            get { return oneXEngineDirectory; }
        }

        public string OneXDataPathExtension {
            get { return oneXDataPathExtension; }
        }

        public string OneXLogPathExtension {
            get { return oneXLogPathExtension; }
        }

        public string WaveFileDirectory {
            get { return waveFileDirectory; }
        }

        public string ProjectName {
            get {return projectName; }
        }

        public string AddinVersionNumber {
            get {return addinVersionNumber; }
        }

        public string AddinBuildNumber {
            get { return addinBuildNumber; }
        }

        public string EnableRedirect {
            get { return enableRedirect; }
        }

        public string EnableDTMF {
            get { return enableDTMF; }
        }

        public string EnableCFW {
            get { return enableCFW; }
        }

        public string URLHandlerSendHash {
            get { return urlHandlerSendHash; }
        }

        /// <summary>
        /// Like AdminEnableEC500, it re-reads the registry on every get and replaces whatever the
        /// setter stored.
        /// </summary>
        public bool AdminEnableExtendCall {
            get {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath + "\\OneXSparkXMLProvider")) {
                    if (localMachineRegKey != null) {
                        adminEnableExtendCall = bool.Parse((string)localMachineRegKey.GetValue("AdminEnableExtendCall", "false"));
                        localMachineRegKey.Close();
                    } else {
                        adminEnableExtendCall = false;
                    }
                    return adminEnableExtendCall;
                }
            }
            set {
                adminEnableExtendCall = value;
            }
        }

        /// <summary>
        /// ColorizationColor is a DWORD, which GetValue returns as an int, so colors with the top
        /// bit set come back negative (0xFF000000 reads as -16777216). Convert.ToUInt32 throws
        /// OverflowException on a negative int, so negative values go through Utilities.IntToLong
        /// first. A missing key gives 0.
        /// </summary>
        public uint GetGlassColor() {
            uint color = 0;
            using (RegistryKey userWindowsRegKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\DWM")) {
                if (userWindowsRegKey != null) {
                    RegistryValueKind valueKind = userWindowsRegKey.GetValueKind("ColorizationColor");
                    int registryValue = (int)userWindowsRegKey.GetValue("ColorizationColor", 0);
                    if (registryValue < 0) {
                        color = Convert.ToUInt32(Utilities.IntToLong(registryValue));
                    } else {
                        color = Convert.ToUInt32(registryValue);
                    }
                    userWindowsRegKey.Close();
                }
            }
            return color;
        }

        /// <summary>
        /// A missing DWM key gives 0, and so does a missing value, through the default passed to
        /// GetValue.
        /// </summary>
        public uint GetGlassColorBalance() {
            uint balance = 0;
            using (RegistryKey userWindowsRegKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\DWM")) {
                if (userWindowsRegKey != null) {
                    balance = Convert.ToUInt32((int)userWindowsRegKey.GetValue("ColorizationColorBalance", 0));
                    userWindowsRegKey.Close();
                }
            }
            return balance;
        }

        /// <summary>
        /// Reads the afterglow balance the same way, with the same 0 default.
        /// </summary>
        public uint GetGlassColorGlowBalance() {
            uint balance = 0;
            using (RegistryKey userWindowsRegKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\DWM")) {
                if (userWindowsRegKey != null) {
                    balance = Convert.ToUInt32((int)userWindowsRegKey.GetValue("ColorizationAfterglowBalance", 0));
                    userWindowsRegKey.Close();
                }
            }
            return balance;
        }

        /// <summary>
        /// Reads the registry on each call. A missing key or value gives false, and text other than
        /// "true" or "false" fails in bool.Parse, which is caught and also gives false.
        /// </summary>
        public bool GetDefaultTheme() {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath)) {
                    if (localMachineRegKey != null) {
                        defaultTheme = bool.Parse((string)localMachineRegKey.GetValue("DefaultTheme", "false"));
                        localMachineRegKey.Close();
                    } else {
                        defaultTheme = false;
                    }
                    return defaultTheme;
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error getting registry value for the theme to use : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes lowercase "true" or "false"; bool.Parse in GetDefaultTheme would accept either
        /// case.
        /// </summary>
        public void SetDefaultTheme(bool defaultTheme) {
            try {
                using (RegistryKey localMachineRegKey = Registry.LocalMachine.OpenSubKey(appRegPath, true)) {
                    if (localMachineRegKey != null) {
                        localMachineRegKey.SetValue("DefaultTheme", defaultTheme.ToString().ToLower());
                        localMachineRegKey.Close();
                    }
                }
            } catch(OutOfMemoryException) {
                throw;
            } catch (Exception e) {
                Logger.UpdateLogFile(LOGTAG + "Error writing registry value for default theme to " + defaultTheme + ": " + e.Message);
            }
        }

        /// <summary>
        /// Returns the raw SCRNSAVE.EXE value from the user's desktop settings as an object, or
        /// null when the key or the value is absent.
        /// </summary>
        public Object ScreensaverKey {
            get {
                Object screenSaverPath = null;
                using (RegistryKey currenttUserRegKey = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", false)) {
                    if (currenttUserRegKey != null) {
                        screenSaverPath = currenttUserRegKey.GetValue("SCRNSAVE.EXE");
                        currenttUserRegKey.Close();
                    }
                }
                return screenSaverPath;
            }
        }

        /// <summary>
        /// The getter is true only when the per-user policy value ScreenSaveActive is the string
        /// "1"; a missing key, a missing value or any other text gives false.
        /// </summary>
        public bool IsScreensaverGPOEnabled {
            get {
                bool isGPOSet = false;
                try {
                    using (RegistryKey currentUserRegKey = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\Windows\\Control Panel\\Desktop", false)) {
                        if (currentUserRegKey != null) {
                            Object gpoValue = currentUserRegKey.GetValue("ScreenSaveActive");
                            if (gpoValue != null) {
                                isGPOSet = ((String)gpoValue == "1") ? true : false;
                            }
                            currentUserRegKey.Close();
                            Logger.Debug(LOGTAG + "ScreenSaveActive is " + gpoValue);
                        }
                    }
                } catch(OutOfMemoryException) {
                    throw;
                } catch (System.Security.SecurityException) {
                    Logger.Debug(LOGTAG + " cannot access ScreenSaveActive key due to security exception");
                } catch (UnauthorizedAccessException) {
                    Logger.Debug(LOGTAG + " cannot access ScreenSaveActive key due to unauthorizedAccess exception");
                }
                return isGPOSet;
            }
            // The setter only changes a value that already exists, so it never creates the policy
            // entry. Access errors on the per-user Policies key are logged and ignored.
            set {
                try {
                    using (RegistryKey currentUserRegKey = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\Windows\\Control Panel\\Desktop", true)) {
                        if (currentUserRegKey != null) {
                            Object gpoValue = currentUserRegKey.GetValue("ScreenSaveActive");
                            if (gpoValue != null) {
                                string s = value ? "1" : "0";
                                currentUserRegKey.SetValue("ScreenSaveActive", s);
                                Logger.Debug(LOGTAG + "set ScreenSaveActive to " + s);
                            }
                            currentUserRegKey.Close();
                        }
                    }
                } catch(OutOfMemoryException) {
                    throw;
                } catch (System.Security.SecurityException) {
                    Logger.Debug(LOGTAG + " cannot access screen saver registry key due to security exception");
                } catch (UnauthorizedAccessException) {
                    Logger.Debug(LOGTAG + " cannot access screen saver registry key due to unauthorizedAccess exception");
                }
            }
        }

        /// <summary>
        /// -1 means neither hive had the TelephonyMode policy when ReadCommunicatorPolicy last ran.
        /// </summary>
        public int TelephonyMode {
            get {
                return telephonyMode;
            }
        }

        public bool SmallPhoneIcon {
            get {
                return smallPhoneIcon;
            }
        }
    }
}
