/*
 * Loads telephony, dial plan, codec, video and media encryption settings from an XML file in the
 * engine directory and exposes them as strings. Anything the file lacks falls back to the field
 * defaults. A single shared instance wraps a configuration data manager, which supplies the
 * configured flag and directory paths and receives updates. OneXConfigured is the call that
 * triggers loading and also copies a dialing rules file into the data folder. The accessors and
 * the rule builders only return what that call left in the fields, so calling them earlier yields
 * the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace Framework
{
    public sealed class XMLHelper
    {
        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees a fully constructed object
        /// published by another thread.
        /// </summary>
        private static volatile XMLHelper instance;
        private static object syncRoot = new Object();

        private const string LOGTAG = "XMLHelper: ";

        /// <summary>
        /// Stays true until configurator.xml has been read to the end without an exception. Once it
        /// is false, OneXConfigured skips all file and registry work and just returns the cached
        /// flag.
        /// </summary>
        private bool readOneXRegistry = true;
        /// <summary>
        /// Cached configured flag. Once it is true, OneXConfigured no longer rereads the manager or
        /// the file.
        /// </summary>
        private bool oneXConfigured = false;

        /// <summary>
        /// Supplies the configured flag and the engine and data directories. It is fixed by
        /// whichever caller created the instance first.
        /// </summary>
        private IConfigurationDataManager myConfigurationDataManager;

        /// <summary>
        /// Codec defaults come from CodecRules constants. A value the file never overrides
        /// therefore compares equal to those constants in GetCodecRules and counts as enabled.
        /// </summary>
        private String codecISAC = CodecRules.codecISACDefault;
        private String codecISACSW = CodecRules.codecISACSWDefault;
        private String codecG722 = CodecRules.codecG722Default;
        private String codecG729 = CodecRules.codecG729FullyDefault;
        private String enableComfortNoise = CodecRules.enableComforNoiseDefault;
        private String mediaEncryptionParameters = "9";

        /// <summary>
        /// Each field below holds its default until OneXConfigured finds the matching element. An
        /// empty element replaces the default with an empty string.
        /// </summary>
        private String signalProtocol = "2";
        private String sipProxyServerList = String.Empty;
        private String sipControllerList = String.Empty;
        private String sipDomain = String.Empty;
        private String dialPlanOutsideLineAccessCode = "9";
        private String dialPlanCountryCode = "1";
        private String dialPlanAreaCode = String.Empty;
        private String dialPlanPBXPrefix = String.Empty;
        private String dialPlanLongDistanceAccessCode = "1";
        private String dialPlanInternationalAccessCode = "011";
        private String dialPlanExtensionLengthList = "5";
        private String dialPlanNationalPhoneNumbLengthList = "10";
        private String userEnableDialingRules = "1";
        private String dialPlanLocalCallPrefix = String.Empty;
        private String userOverridePorts = "0";
        private String userOverridePortLow = "1024";
        private String userOverridePortRange = "64511";
        private String dscpForAudio = "46";
        private String layer2PriorityForAudio = "6";
        private String userEnableVideo = "1";
        private String enableH264 = "1";
        private String enableH2631998 = "1";
        private String enableH263 = "1";
        private String userSessionMaxBitRate = String.Empty;
        private String videoAutoStart = "0";

        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private XMLHelper(IConfigurationDataManager configDataMgr)
        {
            myConfigurationDataManager = configDataMgr;
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the inner
        /// check stops two threads that both passed the outer check from creating two objects. The
        /// argument is used only by the call that creates the instance; later calls get the
        /// existing object whatever manager they pass.
        /// </summary>
        public static XMLHelper Instance(IConfigurationDataManager configDataMgr)
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new XMLHelper(configDataMgr);
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Writes the flag through to the configuration manager and updates the cache. A true value
        /// makes later OneXConfigured calls return true without reading the file.
        /// </summary>
        public void SetOneXConfigured(bool configured)
        {
            Logger.UpdateLogFile(LOGTAG + "Setting OneXConfigured registry key to " + configured);
            myConfigurationDataManager.OneXConfigured = configured;
            this.oneXConfigured = configured;
        }

        /// <summary>
        /// Returns whether the manager reports the product as configured. On a call that finds it
        /// unconfigured before any successful read, it loads configurator.xml into the fields and
        /// copies dialingRules.xml. Each of the three try blocks logs and swallows its own
        /// failures, so the method does not throw and falls back to false and the defaults.
        /// </summary>
        public bool OneXConfigured()
        {
            // Work happens only while the file has not yet been read successfully and the cached
            // flag is false. For example, after a clean read readOneXRegistry is false, and every
            // later call goes straight to the return.
            if ((readOneXRegistry == true) && (oneXConfigured == false))
            {
                Logger.UpdateLogFile(LOGTAG + "Initializing XMLHelper.");

                try
                {
                    // If this read throws, the outer catch leaves the flag false and
                    // readOneXRegistry true, so the next call tries again.
                    oneXConfigured = myConfigurationDataManager.OneXConfigured;

                    if (oneXConfigured == false)
                    {
                        // Read settings from XML configuration file.
                        try
                        {
                            Logger.UpdateLogFile(LOGTAG + "Reading configuration from configurator.xml");
                            // The path is the engine directory plus a backslash and the file name.
                            // A missing or unreadable file throws and is logged by the inner catch
                            // below.
                            using (XmlTextReader oneXReader = new XmlTextReader(myConfigurationDataManager.OneXEngineDirectory + "\\configurator.xml"))
                            {
                                // With no resolver set, the reader does not fetch external DTDs or
                                // entities that the file refers to.
                                oneXReader.XmlResolver = null;

                                // Read Signal Protocol
                                if (oneXReader.ReadToFollowing("SignalProtocol"))
                                {
                                    // The reader only moves forward, so elements must appear in
                                    // the file in the order searched here. If one is missing,
                                    // ReadToFollowing runs to the end of the document and every
                                    // later search fails too, leaving those fields at their
                                    // defaults. ReadElementContentAsString leaves the reader past
                                    // the element, and Trim strips surrounding whitespace, so " 2
                                    // " becomes "2".
                                    signalProtocol = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read SIP Proxy Server List
                                if (oneXReader.ReadToFollowing("SipProxyServerList"))
                                {
                                    sipProxyServerList = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read SIP Controller List
                                if (oneXReader.ReadToFollowing("SipControllerList"))
                                {
                                    sipControllerList = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read SIP Domain
                                if (oneXReader.ReadToFollowing("SipDomain"))
                                {
                                    sipDomain = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanOutsideLineAccessCode
                                if (oneXReader.ReadToFollowing("DialPlanOutsideLineAccessCode"))
                                {
                                    dialPlanOutsideLineAccessCode = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanCountryCode
                                if (oneXReader.ReadToFollowing("DialPlanCountryCode"))
                                {
                                    dialPlanCountryCode = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanAreaCode
                                if (oneXReader.ReadToFollowing("DialPlanAreaCode"))
                                {
                                    dialPlanAreaCode = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanPBXPrefix
                                if (oneXReader.ReadToFollowing("DialPlanPBXPrefix"))
                                {
                                    dialPlanPBXPrefix = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanLongDistanceAccessCode
                                if (oneXReader.ReadToFollowing("DialPlanLongDistanceAccessCode"))
                                {
                                    dialPlanLongDistanceAccessCode = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanInternationalAccessCode
                                if (oneXReader.ReadToFollowing("DialPlanInternationalAccessCode"))
                                {
                                    dialPlanInternationalAccessCode = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanExtensionLengthList
                                if (oneXReader.ReadToFollowing("DialPlanExtensionLengthList"))
                                {
                                    dialPlanExtensionLengthList = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanNationalPhoneNumbLengthList
                                if (oneXReader.ReadToFollowing("DialPlanNationalPhoneNumbLengthList"))
                                {
                                    dialPlanNationalPhoneNumbLengthList = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read UserEnableDialingRules
                                if (oneXReader.ReadToFollowing("UserEnableDialingRules"))
                                {
                                    userEnableDialingRules = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DialPlanLocalCallPrefix
                                if (oneXReader.ReadToFollowing("DialPlanLocalCallPrefix"))
                                {
                                    dialPlanLocalCallPrefix = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read UserOverridePorts
                                if (oneXReader.ReadToFollowing("UserOverridePorts"))
                                {
                                    userOverridePorts = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read UserOverridePortLow
                                if (oneXReader.ReadToFollowing("UserOverridePortLow"))
                                {
                                    userOverridePortLow = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read UserOverridePortRange
                                if (oneXReader.ReadToFollowing("UserOverridePortRange"))
                                {
                                    userOverridePortRange = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read DscpForAudio
                                if (oneXReader.ReadToFollowing("DscpForAudio"))
                                {
                                    dscpForAudio = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read Layer2PriorityForAudio
                                if (oneXReader.ReadToFollowing("Layer2PriorityForAudio"))
                                {
                                    layer2PriorityForAudio = oneXReader.ReadElementContentAsString().Trim();
                                }

                                /**** Codec Rules ******/

                                // Read CodecISAC
                                if (oneXReader.ReadToFollowing("CodecISAC"))
                                {
                                    // Codec values are stored raw. GetCodecRules later turns them
                                    // into flags by comparing them with the CodecRules constants.
                                    codecISAC = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read CodecISACSW
                                if (oneXReader.ReadToFollowing("CodecISACSW"))
                                {
                                    codecISACSW = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read CodecG722
                                if (oneXReader.ReadToFollowing("CodecG722"))
                                {
                                    codecG722 = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read CodecG729
                                if (oneXReader.ReadToFollowing("CodecG729"))
                                {
                                    codecG729 = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read EnableComfortNoise
                                if (oneXReader.ReadToFollowing("EnableComfortNoise"))
                                {
                                    enableComfortNoise = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read MediaEncryptionParameters
                                if (oneXReader.ReadToFollowing("MediaEncryptionParameters"))
                                {
                                    // Kept as a string and handed unparsed to
                                    // SecurityRules.SetConfig by GetSecurityRules.
                                    mediaEncryptionParameters = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read UserEnableVideo
                                if (oneXReader.ReadToFollowing("UserEnableVideo"))
                                {
                                    userEnableVideo = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read VideoAutoStart
                                if (oneXReader.ReadToFollowing("VideoAutoStart"))
                                {
                                    videoAutoStart = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read EnableH264
                                if (oneXReader.ReadToFollowing("EnableH264"))
                                {
                                    enableH264 = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read EnableH2631998
                                if (oneXReader.ReadToFollowing("EnableH2631998"))
                                {
                                    enableH2631998 = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read EnableH263
                                if (oneXReader.ReadToFollowing("EnableH263"))
                                {
                                    enableH263 = oneXReader.ReadElementContentAsString().Trim();
                                }

                                // Read UserSessionMaxBitRate
                                if (oneXReader.ReadToFollowing("UserSessionMaxBitRate"))
                                {
                                    // This is the last element searched; anything placed after it
                                    // in the file is ignored.
                                    userSessionMaxBitRate = oneXReader.ReadElementContentAsString().Trim();
                                }                                

                                // No need to read the same configurator.xml file every time,
                                // only read it once at program startup
                                readOneXRegistry = false;

                                // close the reader
                                oneXReader.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            // Because readOneXRegistry was not cleared, a failed or partial read
                            // is retried on the next call. Fields set before the failure keep
                            // their new values.
                            Logger.UpdateLogFile(LOGTAG + "Failed to read configurator.xml: " + e.Message);
                        }

                        // Copy the current version of the Real-Time Engine's dialingRules.xml file
                        // to the Communicator's AppData directory to avoid a 1x Engine bug where the
                        // country code is not properly read from the XML defaults.
                        try
                        {
                            // Determine where the Communicator's AppData folder is located and
                            // construct the destination for the dialingRules.xml file.
                            string oneXDataPath = myConfigurationDataManager.OneXDataPath;
                            // The copy runs on every call that reaches this point, so it repeats
                            // until the XML read succeeds or the flag turns true.
                            string strDestination = oneXDataPath + "\\dialingRules.xml";

                            string strSource = myConfigurationDataManager.OneXEngineDirectory + "\\dialingRules.xml";

                            // A missing source file is skipped without creating the folder and
                            // without logging.
                            if (File.Exists(strSource))
                            {
                                // Make sure the target directory exists before copying the file.
                                if (!Directory.Exists(oneXDataPath))
                                {
                                    // CreateDirectory also builds any missing parent folders of
                                    // the data path.
                                    Directory.CreateDirectory(oneXDataPath);
                                }

                                // Overwrite the file if it already exists.
                                File.Copy(strSource, strDestination, true);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.UpdateLogFile(LOGTAG + "Failed to setup dialingRules.xml: "
                                + e.Message);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Catches a failure to read the flag itself, in which case neither file step
                    // was attempted.
                    Logger.UpdateLogFile(LOGTAG + "Failed to read OneXConfigured from registry: " + e.Message);
                }
            }
            // Returns the cached flag, which is false whenever the manager could not be read or
            // reported the product as unconfigured.
            return oneXConfigured;
        }

        #region Accessors
        /// <summary>
        /// Read-only views of the loaded strings, returned either as trimmed from the file or as
        /// the field defaults. None of them triggers loading, so their values depend on
        /// OneXConfigured having run first.
        /// </summary>
        public String SignalProtocol
        {
            get { return signalProtocol; }
        }

        public String SipProxyServerList
        {
            get { return sipProxyServerList; }
        }

        public String SipControllerList
        {
            get { return sipControllerList; }
        }

        public String SipDomain
        {
            get { return sipDomain; }
        }

        public String DialPlanOutsideLineAccessCode
        {
            get { return dialPlanOutsideLineAccessCode; }
        }

        public String DialPlanCountryCode
        {
            get { return dialPlanCountryCode; }
        }

        public String DialPlanAreaCode
        {
            get { return dialPlanAreaCode; }
        }

        public String DialPlanPBXPrefix
        {
            get { return dialPlanPBXPrefix; }
        }

        public String DialPlanLongDistanceAccessCode
        {
            get { return dialPlanLongDistanceAccessCode; }
        }

        public String DialPlanInternationalAccessCode
        {
            get { return dialPlanInternationalAccessCode; }
        }

        public String DialPlanExtensionLengthList
        {
            get { return dialPlanExtensionLengthList; }
        }

        public String DialPlanNationalPhoneNumbLengthList
        {
            get { return dialPlanNationalPhoneNumbLengthList; }
        }

        public String UserEnableDialingRules
        {
            get { return userEnableDialingRules; }
        }

        public String DialPlanLocalCallPrefix
        {
            get { return dialPlanLocalCallPrefix; }
        }

        public String UserOverridePorts
        {
            get { return userOverridePorts; }
        }

        public String UserOverridePortLow
        {
            get { return userOverridePortLow; }
        }

        public String UserOverridePortRange
        {
            get { return userOverridePortRange; }
        }

        public String DscpForAudio
        {
            get { return dscpForAudio; }
        }

        public String Layer2PriorityForAudio
        {
            get { return layer2PriorityForAudio; }
        }

        public String CodecISAC
        {
            get { return codecISAC; }
        }

        public String UserEnableVideo
        {
            get { return userEnableVideo; }
        }

        public String EnableH264
        {
            get { return enableH264; }
        }

        public String UserSessionMaxBitRate
        {
            get { return userSessionMaxBitRate; }
        }

        public String EnableH2631998
        {
            get { return enableH2631998; }
        }

        public String EnableH263
        {
            get { return enableH263; }
        }

        public String VideoAutoStart
        {
            get { return videoAutoStart; }
        }

        public String CodecISACSW
        {
            get { return codecISACSW; }
        }

        public String CodecG722
        {
            get { return codecG722; }
        }

        public String CodecG729
        {
            get { return codecG729; }
        }

        public String EnableComfortNoise
        {
            get { return enableComfortNoise; }
        }

        public String MediaEncryptionParameters
        {
            get { return mediaEncryptionParameters; }
        }

        #endregion

        /// <summary>
        /// Builds a new DiallingRules object on every call by copying the dial plan fields, so
        /// setting properties on the result does not write back to this helper.
        /// </summary>
        public DiallingRules GetDiallingRules()
        {
            // The constructor receives null here; every value the caller needs is assigned
            // explicitly below.
            DiallingRules diallingRules = new DiallingRules(null);

            diallingRules.OutsideLinePrefix = dialPlanOutsideLineAccessCode;
            diallingRules.AreaCode = dialPlanAreaCode;
            diallingRules.CountryCode = dialPlanCountryCode;
            // The PBX prefix read from the file becomes the exchange code.
            diallingRules.ExchangeCode = dialPlanPBXPrefix;
            diallingRules.InternationalPrefix = dialPlanInternationalAccessCode;
            diallingRules.LongDistancePrefix = dialPlanLongDistanceAccessCode;
            diallingRules.ExtensionLengths = dialPlanExtensionLengthList;
            diallingRules.NationalLengths = dialPlanNationalPhoneNumbLengthList;
            diallingRules.LocalCallPrefix = dialPlanLocalCallPrefix;

            // The enable flag passes through as the raw string, for example the default "1", not
            // as a bool.
            diallingRules.UserEnableDialingRules = userEnableDialingRules;

            return diallingRules;
        }

        /// <summary>
        /// Converts the stored codec strings into a fresh CodecRules object. A value counts as
        /// enabled only when it equals the matching CodecRules default constant; any other string,
        /// including an empty one, counts as disabled.
        /// </summary>
        public CodecRules GetCodecRules()
        {
            CodecRules codecRules = new CodecRules();

            // Comfort noise is on only when the stored value still matches its default constant.
            codecRules.ChkEnableCN = (enableComfortNoise == CodecRules.enableComforNoiseDefault);

            // Always tell the 1x Engine that G.711 codecs are enabled
            codecRules.ChkEnableG711Alaw = true;
            codecRules.ChkEnableG711mulaw = true;

            codecRules.ChkEnableG722 = (codecG722 == CodecRules.codecG722Default);

            // Determine if G.729 is Disable, Partially Enabled or Fully Enabled
            if (codecG729 == CodecRules.codecG729FullyDefault)
            {
                codecRules.ChkEnableG729 = CodecRules.G729TYPE.G729FullyEnabled;
            }
            else if (codecG729 == CodecRules.codecG729PartlyDefault)
            {
                codecRules.ChkEnableG729 = CodecRules.G729TYPE.G729PartlyEnabled;
            }
            else
            {
                // G.729 has three outcomes: the fully enabled constant, the partly enabled
                // constant, or anything else, which maps to disabled. With no element in the file,
                // the field keeps the fully enabled default.
                codecRules.ChkEnableG729 = CodecRules.G729TYPE.G729Disabled;
            }

            // Check if ISAC is enabled
            codecRules.ChkEnableISAC = (codecISAC == CodecRules.codecISACDefault);

            // Check if ISACSW is enabled.
            codecRules.ChkISACSWBSupport = (codecISACSW == CodecRules.codecISACSWDefault);

            // ISAC and the ISAC SW setting above use the same equality test against their defaults
            // as G.722.
            return codecRules;
        }

        #region Media Encryption Setting
        /// <summary>
        /// Returns a new SecurityRules configured from the raw encryption string; how that string
        /// is interpreted is left to SetConfig.
        /// </summary>
        public SecurityRules GetSecurityRules()
        {
            SecurityRules securityRules = new SecurityRules();
            securityRules.SetConfig(mediaEncryptionParameters);

            return securityRules;
        }
        #endregion
    }
}
