using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Timers;
using Framework;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Messages are handled on whichever thread calls HandleSparkXMLEvent. Some dialogs are shown
    /// directly with MessageBox.Show and others are posted to the WPF dispatcher. The
    /// call-forwarding timer raises Elapsed on a thread-pool thread, so the unhold fields are
    /// guarded by unholdSessionResponseLock, and starting or stopping the timer locks the timer
    /// object itself.
    /// </summary>
    public class SparkXMLEventHandler
    {
        // constants
        private const string LOGTAG = "SparkXMLEventHandler: ";

        /// <summary>
        /// Set to true whenever a SetSettingsResponse reports status 0. Outside the property setter
        /// this class never sets it back to false, so a caller that waits for the next response
        /// resets it through RcvSetSettingsRsp first.
        /// </summary>
        private bool rcvSetSettingsRsp;
        /// <summary>
        /// Set to true only after a successful GetSettingsResponse has been applied, meaning the
        /// rules are merged and the credentials checked. A caller that polls it therefore finds the
        /// settings already in place when it sees true.
        /// </summary>
        private bool rcvGetSettingsRsp;
        /// <summary>
        /// Latch for CS1000 systems. The first successful GetSettingsResponse merges codec and
        /// security values into codecRules and securityRules and sets this flag, so later responses
        /// leave those two rule objects untouched for the life of the handler.
        /// </summary>
        private bool advancedSettingsReaded;
        /// <summary>
        /// Raised together with rcvSetSettingsRsp on any successful SetSettingsResponse, and
        /// exposed separately through SetloginModeRsp.
        /// </summary>
        private bool setloginModeRsp;
        /// <summary>
        /// Each sent flag is paired with a request id further down. A response counts as the answer
        /// to the video request only when the flag is set and the ids match, and the flag is
        /// cleared at that moment.
        /// </summary>
        private bool sentSetSettingsReqVideo;
        private bool sentGetSettingsReqVideo;
        /// <summary>
        /// The debug set request needs both this flag and SentSetSettingsReqIdOneXDebug to match a
        /// SetSettingsResponse. The debug get request is matched by id alone.
        /// </summary>
        private bool sentSetSettingsReqOneXDebug;
 
        /// <summary>
        /// Per-call string state: "sessionid", "callingName", "calledName", "State" and, for
        /// pending make-call entries, "requestid". Keys are connection ids as text, "requestId"
        /// plus a number for calls not yet created, or conference ids, which all share this one
        /// map.
        /// </summary>
        private Dictionary <string, StringStringDictionary> myResults = new Dictionary <string, StringStringDictionary>();
        /// <summary>
        /// Holds the "calling" and "called" Tel values for the same call keys as myResults. Call
        /// entries are added to and removed from both maps together. Conference entries exist only
        /// in myResults.
        /// </summary>
        private Dictionary<string, StringTelDictionary> myTelResults = new Dictionary<string,StringTelDictionary>();
        private DiallingRules diallingRules;
        private CodecRules codecRules;
        private SecurityRules securityRules;
        /// <summary>
        /// Holds the single "LoginMode" value written by SetLoginMode. The 401 branch of
        /// LoginResponse reads it directly, so SetLoginMode has to run before a login can receive
        /// that status.
        /// </summary>
        private StringIntDictionary loginModeSettings = new StringIntDictionary();
        private SparkXMLProxy xmlProxy = null;
        private ICallEventHandler callEventHandler;
        private IPresenceEventHandler presenceEventHandler;
        private IAudioManager audioEventHandler;
        private IVideoManager videoEventHandler;
        private ICallForwardingManager callForwardingManager;
        private IEC500Manager ec500Manager;
        private PreferredDeviceManager preferredDeviceMgr;
        private ILanguageManager myLanguageManager;
        private IContactManager myContactManager;
        private IConfigurationDataManager myConfigurationDataManager;
        private IUserOptionsPaneManager myUserOptionsPaneManager;
        private OneXProcessManager myOneXProcessManager;
        private SettingsManager settingEventHandler;

        /// <summary>
        /// Stays -1 until a RegisterApplicationResponse with status 0 stores the engine's client
        /// id.
        /// </summary>
        private int clientId = -1;
        private bool isShutDownSucceeded;
        private bool isLogoffSucceeded;
        private bool isEndpointRegistered;
        private bool isUserAddressAdded;

        /// <summary>
        /// A value of -1 means no request of that kind has been recorded. A response's requestId is
        /// compared with these values, so the id must be stored before its response can be
        /// recognised.
        /// </summary>
        private int sentSetSettingsReqIdVideo = -1;
        private int sentGetSettingsReqIdVideo = -1;
        private int sentSetSettingsReqIdOneXDebug = -1;
        private int sentGetSettingsReqIdOneXDebug = -1;
        private bool isSparkProviderEnabled;
        /// <summary>
        /// Set from outside this class. While it is true, a LoginStatusEvent that reports the
        /// endpoint registered with status 0 triggers a GetEndpointInfo request.
        /// </summary>
        private bool isEndpointUnRegisteredUnexpected = false;
        private bool isExtendedCallButtonEnabled;
        /// <summary>
        /// Read and written only under unholdSessionResponseLock, always together with
        /// waitingForUnholdSessionId.
        /// </summary>
        private bool waitingForUnholdSessionResponse;
        /// <summary>
        /// Set on every LoginResponse and cleared again on the two paths that resend the login, so
        /// a caller waiting on it keeps waiting for the resent request's answer.
        /// </summary>
        private bool isLoginResponseReceived;
        /// <summary>
        /// Gates session handling. SessionCreated, SessionUpdated, Established and IncomingSession
        /// events are dropped when this is false and the preferred provider is also not in service.
        /// </summary>
        private bool isSparkEngineLoginSuccess = false;
        /// <summary>
        /// These error flags are only ever set to true by the message handling; clearing them is
        /// left to their property setters.
        /// </summary>
        private bool isInvalidLoginCredentials;
        private bool isOutOfService;
        private bool isInternalError;
        private bool isExtensionInUse;

        /// <summary>
        /// Raw state text of the latest "call-fwd" feature. It is compared case-insensitively with
        /// "on" and "off", and any other text triggers no report.
        /// </summary>
        private string forwardingOn = string.Empty;
        /// <summary>
        /// Latest feature entry whose fnu is "call-fwd", replaced on every feature list that
        /// contains one.
        /// </summary>
        private ASTFeature astCallFwdFeature = null;

        private ASTFeature astExtendCallFeature = null;

        /// <summary>
        /// The public event stores its handlers in the private delegate field, which the
        /// LoginStatusEvent branch invokes synchronously on the message-handling thread.
        /// </summary>
        public event OnexEndpointUnRegisteredHandler LogoffStatusUpdate
        {
            add { LogoffStatusUpdateReceived += value; }
            remove { LogoffStatusUpdateReceived -= value; }
        }

        public event OnexEndpointRegisteredHandler LoginStatusUpdate
        {
            add { LoginStatusUpdateReceived += value; }
            remove { LoginStatusUpdateReceived -= value; }
        }

        /// <summary>
        /// Both delegates have the EventArgs shape, and the handler raises each with a new, empty
        /// EventArgs.
        /// </summary>
        public delegate void OnexEndpointUnRegisteredHandler(object sender, EventArgs args);
        public delegate void OnexEndpointRegisteredHandler(object sender, EventArgs args);

        /// <summary>
        /// Backing delegates for the two events. They stay null until a handler subscribes, and
        /// each raise is guarded by a null check.
        /// </summary>
        private OnexEndpointUnRegisteredHandler LogoffStatusUpdateReceived;
        private OnexEndpointRegisteredHandler LoginStatusUpdateReceived;

        /// <summary>
        /// Starts at -1. Each GetAudioDevicesResponse adds the available counts of the playback and
        /// microphone lists to it.
        /// </summary>
        private int numAvailableAudioDevices = -1;

        private int totalPlaybackDevices = 0;
        private ASTFeature astEC500Feature = null;
        private int totalRecordDevices = 0;

        private enum PlayBackDevicesNumType
        {
            NONE,
            INCREMENT,
            DECREMENT
        }

        private enum RecordDevicesNumType
        {
            NONE,
            INCREMENT,
            DECREMENT
        }

        private PlayBackDevicesNumType isPlaybackDevicesIncrement = PlayBackDevicesNumType.NONE;
        private RecordDevicesNumType isRecordDevicesIncrement = RecordDevicesNumType.NONE;

        //part of fix for no usb audio devices available
        private USBDeviceChange.TYPE deviceTypeOfChange;

        /// <summary>
        /// Raw state of the latest "ec500" feature. It is stored only when the admin setting
        /// enables EC500 and is read back through EC500On.
        /// </summary>
        private string ec500On = string.Empty;

        /// <summary>
        /// Maps a root element name to a fresh BaseMessage instance, and returns null for names it
        /// does not know.
        /// </summary>
        private XMLMessageFactory messageFactory = new XMLMessageFactory();

        /// <summary>
        /// Configured wait for forwarding in milliseconds. SetCallForwardingTimer raises it to at
        /// least 40000 when it builds the timer.
        /// </summary>
        private int oneXSetCallFwdWaitingTimer;
        /// <summary>
        /// Runs once after a "call-fwd" feature reports "on", and is stopped in its own Elapsed
        /// handler.
        /// </summary>
        private System.Timers.Timer setCallForwardingWaitingTimer;

        /// <summary>
        /// Guards the unhold wait flag and id. These are written by WaitForUnHoldSessionResponse
        /// and read by the EstablishedEvent and UnheldEvent branches.
        /// </summary>
        private object unholdSessionResponseLock = new object();
        /// <summary>
        /// -999 is the "nothing awaited" value. It is compared with integer connection ids, which
        /// the EstablishedEvent branch expects never to equal it.
        /// </summary>
        private int waitingForUnholdSessionId = -999;
        private System.Timers.Timer waitSessionUpdateTimer = new System.Timers.Timer();
        /// <summary>
        /// Tracks connections whose events are being held back. Every call branch asks
        /// IsDelayingEventsForThisConnectionId before reporting, and if the answer is yes it hands
        /// the event over with HandleEvent.
        /// </summary>
        private DelayedEventManager delayedEventManager;
        /// <summary>
        /// Receives connection ids through storeConnectIDForCallSessionInfoQuery and gets matching
        /// entries from CallSessionInfoListResponse.
        /// </summary>
        private CallSessionInformationListManger callSessionInformationListManger;

        private Framework.IConversationManager myConversationManager;
        private Framework.IPopupManager myPopupManager;

        /// <summary>
        /// Scratch references reused by several branches. The SessionUpdated, Established,
        /// conference, SessionDenied and deferred-answer handling each overwrite them with the
        /// entry they work on.
        /// </summary>
        private StringStringDictionary myResult = new StringStringDictionary();
        private StringTelDictionary myTelResult = new StringTelDictionary();

        /// <summary>
        /// Replaced as a whole on each GetAudioDevicesResponse, and read by the USB-change reaction
        /// and by the automatic device selection.
        /// </summary>
        private AudioDeviceList playback;
        private AudioDeviceList recording;
        private AudioDeviceList alerting;

        /// <summary>
        /// Stays -1 until a LinkRecoveryProgressEvent for a configured server arrives.
        /// </summary>
        private int lastLinkRecoveryProgressStatusCode = -1;
        /// <summary>
        /// Taken from the bootstrapper. While it is true, GetAudioDevicesResponse never sends the
        /// automatic SetAudioDevicesRequest.
        /// </summary>
        private bool isAddinRestart;

        /// <summary>
        /// Effective video enable state from the last qualifying GetSettingsResponse, combining
        /// EnableVideo and UserEnableVideo.
        /// </summary>
        private bool cachedEnableVideoState;
        /// <summary>
        /// One-shot switch. When it is set, the next qualifying GetSettingsResponse compares the
        /// video state with cachedEnableVideoState and then clears the switch.
        /// </summary>
        private bool checkVideoRestart;
        /// <summary>
        /// Set by a changed video enable state or by a CreateSessionResponse with status 5. Only
        /// IsRestartRequired's setter clears it.
        /// </summary>
        private bool isRestartRequried = false;


        /// <summary>
        /// Stores the collaborators and builds the helper objects. The call, audio, video,
        /// settings, call-forwarding and EC500 handlers are not passed in here and stay null until
        /// their properties are assigned.
        /// </summary>
        public SparkXMLEventHandler(
            DiallingRules diallingRules, 
            CodecRules codecRules,
            SecurityRules securityRules,
            PreferredDeviceManager preferredDeviceManager,
            SparkXMLProxy xmlProxy, 
            ILanguageManager langMgr,
            IConfigurationDataManager configDataMgr,
            IUserOptionsPaneManager userOptionsPaneMgr,
            OneXProcessManager oneXProcessManager,
            IBootstrapper bootstrapper,
            IPopupManager popupMgr)
        {
            this.diallingRules = diallingRules;
            this.codecRules = codecRules;
            this.securityRules = securityRules;
            this.preferredDeviceMgr = preferredDeviceManager;
            this.xmlProxy = xmlProxy;
            this.myLanguageManager = langMgr;
            this.myConfigurationDataManager = configDataMgr;
            this.myUserOptionsPaneManager = userOptionsPaneMgr;
            this.myOneXProcessManager = oneXProcessManager;
            // Read before SetCallForwardingTimer because the timer interval is derived from this
            // configured value.
            this.oneXSetCallFwdWaitingTimer = this.myConfigurationDataManager.OneXSetCallFwdWaitingTimer;
            myConversationManager = bootstrapper.ConversationManager;
            myPopupManager = popupMgr;

            // DelayedEventManager and CallSessionInformationListManger are both built with a
            // reference to this handler instance. The dispatch code later asks them about
            // individual connection ids.
            delayedEventManager = new DelayedEventManager(this, configDataMgr);
            presenceEventHandler = bootstrapper.PresenceEventHandler;
            myContactManager = bootstrapper.ContactManager;
            callSessionInformationListManger = new CallSessionInformationListManger(this);

            // The timer is built, its Elapsed handler attached once, and the timer left disabled.
            // StartSetCallForwardingWaitingTimer enables it when a call-fwd feature reports "on".
            SetCallForwardingTimer(oneXSetCallFwdWaitingTimer);
            setCallForwardingWaitingTimer.Elapsed+=new ElapsedEventHandler(SetCallForwardingWaitingTimer_Tick);
            setCallForwardingWaitingTimer.Enabled = false;

            // Copied once at construction. It decides whether device lists received while the
            // provider is disabled are pushed back to the engine.
            isAddinRestart = bootstrapper.IsReStart;
        }

        /// <summary>
        /// Builds the forwarding wait timer with a floor of 40000 milliseconds. A configured 30000
        /// gives an interval of 40000, while 60000 is used as it is. The value goes straight to
        /// System.Timers.Timer, whose interval is in milliseconds.
        /// </summary>
        private void SetCallForwardingTimer(int oneXSetCallFwdWaitingTimer)
        {
            if (oneXSetCallFwdWaitingTimer <= 40000)
            {
                this.setCallForwardingWaitingTimer = new System.Timers.Timer(40000);
            }
            else
            {
                this.setCallForwardingWaitingTimer = new System.Timers.Timer(oneXSetCallFwdWaitingTimer);
            }
        }

        /// <summary>
        /// Returns the cached string map for a connection or conference id, or null when the id is
        /// not in myResults. Each caller below checks for null before it touches "State".
        /// </summary>
        private StringStringDictionary GetMyResult(String sessionId)
        {
            if (myResults.ContainsKey(sessionId))           
                return myResults[sessionId];
            return null;
        }

        /// <summary>
        /// Compares the stored "State" with an exact, case-sensitive string match. An id that is
        /// not cached gives false instead of an exception.
        /// </summary>
        public bool IsMyConnectionInThisState(String sessionId, String state)
        {
            StringStringDictionary result = GetMyResult(sessionId);
            if ((result != null) && result["State"] == state)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites "State" on an entry that CreateConferenceResponse or a conference event
        /// stored under the conference id. It returns false when the id was never recorded and
        /// changes nothing else.
        /// </summary>
        public bool SetMyConferenceToThisState(String confId, String state)
        {
            StringStringDictionary result = GetMyResult(confId);
            if (result != null)
            {
                result["State"] = state;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Performs the same lookup and overwrite as the conference variant, but for a connection
        /// id. Only the cached state changes, and nothing is reported to the call event handler.
        /// </summary>
        public bool SetMyConversationToThisState(String sessId, String state)
        {
            StringStringDictionary result = GetMyResult(sessId);
            if (result != null)
            {
                result["State"] = state;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers a connection id with CallSessionInformationListManger, passing 1000 and the
        /// current EC500 manager. A later CallSessionInfoListResponse entry for this id with
        /// connectionState -1 is then handed to that manager.
        /// </summary>
        public void storeConnectIDForCallSessionInfoQuery(string sessionId)
        {
            callSessionInformationListManger.CallInfoResponseEvent(sessionId, 1000, ec500Manager);
        }

        /// <summary>
        /// Marks one connection as awaiting an unhold response. While this is set, UnheldEvent
        /// reports nothing, and the next EstablishedEvent for this id only ends the wait. The id is
        /// parsed with Int32.Parse, so it must be decimal text such as "42".
        /// </summary>
        public void WaitForUnHoldSessionResponse(string sessionId)
        {
            lock (unholdSessionResponseLock)
            {
                waitingForUnholdSessionResponse = true;
                waitingForUnholdSessionId = Int32.Parse(sessionId);
            }
        }
        
        // Functions and public varaibles for solely XML process spesific
        public int ClientId
        {
            get{ return this.clientId; }
            set { clientId = value; }
        }

        public ICallEventHandler CallEventHandler
        {
            get { return callEventHandler; }
            set { callEventHandler = value; }
        }

        public IPresenceEventHandler PresenceEventHandler
        {
            get{return presenceEventHandler;}
            set{presenceEventHandler = value;}
        }

        public IAudioManager AudioEventHandler
        {
            get { return audioEventHandler; }
            set { audioEventHandler = value; }
        }

        public IVideoManager VideoEventHandler
        {
            get { return videoEventHandler; }
            set { videoEventHandler = value; }
        }

        //INTERNAL SETTINGS
        public SettingsManager SettingEventHandler
        {
            get { return settingEventHandler; }
            set { settingEventHandler = value; }
        }

        public ICallForwardingManager CallForwardingManager
        {
            get { return callForwardingManager; }
            set { this.callForwardingManager = value; }
        }

        public IEC500Manager EC500Manager
        {
            get { return ec500Manager; }
            set { this.ec500Manager = value; }
        }

        /// <summary>
        /// Set to true by a ShutdownResponse with status 0, and cleared only through this setter.
        /// </summary>
        public bool IsShutDownSucceeded
        {
            get { return isShutDownSucceeded; }
            set { isShutDownSucceeded = value; }
        }

        /// <summary>
        /// Set to true by a LogoffResponse with status 0, and cleared only through this setter.
        /// </summary>
        public bool IsLogoffSucceeded
        {
            get { return isLogoffSucceeded; }
            set { isLogoffSucceeded = value; }
        }

        /// <summary>
        /// Overwritten by each LoginStatusEvent that arrives after a successful engine login. That
        /// branch reads it right after writing it to choose its follow-up.
        /// </summary>
        public bool IsEndpointRegistered
        {
            get { return isEndpointRegistered; }
            set { isEndpointRegistered = value; }
        }

        /// <summary>
        /// Set to true by an AddUserAddressResponse with status 0. A failed response leaves the
        /// previous value.
        /// </summary>
        public bool IsUserAddressAdded
        {
            get { return isUserAddressAdded; }
            set { isUserAddressAdded = value; }
        }

        /// <summary>
        /// When true, a registered LoginStatusEvent with status 0 sends a GetEndpointInfo request.
        /// A successful, registered answer to that request raises LoginStatusUpdate.
        /// </summary>
        public bool IsEndpointUnRegisteredUnexpected
        {
            get { return isEndpointUnRegisteredUnexpected; }
            set { isEndpointUnRegisteredUnexpected = value; }
        }
        // toll login workflow spesific
        public bool IsLoginResponseReceived
        {
            get { return isLoginResponseReceived; }
            set { isLoginResponseReceived = value; }
        }

        //toll login workflow spesific; changes so that we can sent out notification later if needed.
        public bool IsSparkEngineLoginSuccess
        {
            get { return isSparkEngineLoginSuccess; }
            set { isSparkEngineLoginSuccess = value; }
        }

        public bool IsInternalError
        {
            get { return isInternalError; }
            set { isInternalError = value; }
        }
        // toll login workflow spesific
        public bool IsSparkProviderEnabled
        {
            // Decides how a GetAudioDevicesResponse is used. When true, the lists go to the audio
            // manager. When false, the handler may send a SetAudioDevicesRequest with the active
            // devices itself.
            get { return isSparkProviderEnabled; }
            set { isSparkProviderEnabled = value; }
        }

        /// <summary>
        /// Running total of available playback and microphone devices, starting from -1 and
        /// increased by each device-list response.
        /// </summary>
        public int NumAvailableAudioDevices
        {
            get { return numAvailableAudioDevices; }
            set { numAvailableAudioDevices = value; }
        }

        /// <summary>
        /// Raised by login status 39, or by an empty credential field in a successful
        /// GetSettingsResponse.
        /// </summary>
        public bool IsInvalidLoginCredentials
        {
            get { return isInvalidLoginCredentials; }
            set { isInvalidLoginCredentials = value; }
        }

        public bool IsOutOfService
        {
            get { return isOutOfService; }
            set { isOutOfService = value; }
        }

        public bool IsExtensionInUse
        {
            get { return isExtensionInUse; }
            set { isExtensionInUse = value; }
        }

        /// <summary>
        /// Set to true whenever an "extnd-call" feature is listed, whether or not the admin setting
        /// allows extend call.
        /// </summary>
        public bool IsExtendCallButtonEnabled
        {
            get { return isExtendedCallButtonEnabled; }
            set { isExtendedCallButtonEnabled = value; }
        }

        /// <summary>
        /// The raw forwarding state text. It is written by the feature list handling and by callers
        /// through this setter.
        /// </summary>
        public string ForwardingOn
        {
            get
            {
                return forwardingOn;
            }
            set
            {
                forwardingOn = value;
            }
        }

        /// <summary>
        /// Latest "call-fwd" feature entry. It stays null until a feature list containing one
        /// arrives.
        /// </summary>
        public ASTFeature AstCallFwdFeature
        {
            get
            {
                return astCallFwdFeature;
            }
            set
            {
                astCallFwdFeature = value;
            }
        }

        public ASTFeature AstExtendCallFeature
        {
            get
            {
                return astExtendCallFeature;
            }
            set
            {
                astExtendCallFeature = value;
            }
        }

        /// <summary>
        /// Raw "ec500" state text, stored only when AdminEnableEC500Feature is on.
        /// </summary>
        public string EC500On
        {
            get
            {
                return ec500On;
            }
            set
            {
                ec500On = value;
            }
        }

        public ASTFeature AstEC500Feature
        {
            get
            {
                return astEC500Feature;
            }
            set
            {
                astEC500Feature = value;
            }
        }

        public bool RcvSetSettingsRsp
        {
            get
            {
                return rcvSetSettingsRsp;
            }
            set
            {
                rcvSetSettingsRsp = value;
            }
        }

        public bool RcvGetSettingsRsp
        {
            get
            {
                return rcvGetSettingsRsp;
            }
            set
            {
                rcvGetSettingsRsp = value;
            }
        }

        /// <summary>
        /// Set together with SentSetSettingsReqIdVideo before a video set request goes out. The
        /// SetSettingsResponse handling clears it once the matching response arrives.
        /// </summary>
        public bool SentSetSettingsReqVideo
        {
            get
            {
                return sentSetSettingsReqVideo;
            }
            set
            {
                sentSetSettingsReqVideo = value;
            }
        }

        /// <summary>
        /// Paired with SentGetSettingsReqIdVideo for the video get request, and cleared by the
        /// GetSettingsResponse handling on a match.
        /// </summary>
        public bool SentGetSettingsReqVideo
        {
            get
            {
                return sentGetSettingsReqVideo;
            }
            set
            {
                sentGetSettingsReqVideo = value;
            }
        }

        public int SentSetSettingsReqIdVideo
        {
            get
            {
                return sentSetSettingsReqIdVideo;
            }
            set
            {
                sentSetSettingsReqIdVideo = value;
            }
        }

        public int SentGetSettingsReqIdVideo
        {
            get
            {
                return sentGetSettingsReqIdVideo;
            }
            set
            {
                sentGetSettingsReqIdVideo = value;
            }
        }

        /// <summary>
        /// The only marker for the debug get request. A GetSettingsResponse carrying this requestId
        /// is routed to the settings handler with the derived debug log flag.
        /// </summary>
        public int SentGetSettingsReqIdOneXDebug
        {
            get
            {
                return sentGetSettingsReqIdOneXDebug;
            }
            set
            {
                sentGetSettingsReqIdOneXDebug = value;
            }
        }

        /// <summary>
        /// Paired with SentSetSettingsReqIdOneXDebug, and cleared when the matching
        /// SetSettingsResponse arrives.
        /// </summary>
        public bool SentSetOneXDebugSettingsReq
        {
            get
            {
                return sentSetSettingsReqOneXDebug;
            }
            set
            {
                sentSetSettingsReqOneXDebug = value;
            }
        }

        public int SentSetSettingsReqIdOneXDebug
        {
            get
            {
                return sentSetSettingsReqIdOneXDebug;
            }
            set
            {
                sentSetSettingsReqIdOneXDebug = value;
            }
        }

        public bool SetloginModeRsp
        {
            get
            {
                return setloginModeRsp;
            }
            set
            {
                setloginModeRsp = value;
            }
        }

        /// <summary>
        /// Holds the statusCode of the last LinkRecoveryProgressEvent whose server address appears
        /// in the configured server list. Events for other servers leave it unchanged.
        /// </summary>
        public int LastLinkRecoveryProgressStatusCode
        {
            get { return lastLinkRecoveryProgressStatusCode; }
            set { lastLinkRecoveryProgressStatusCode = value; }
        }

        /// <summary>
        /// Entry point for raw received text. It parses the text and always passes the result on,
        /// so text that cannot be parsed reaches the object overload as null and is ignored there.
        /// </summary>
        public void HandleSparkXMLEvent(CommunicationsManager.MsgReceivedEventArgs e)
        {
            Object parsedMessage = null;
            try
            {
                parsedMessage = GetObjectFromXML(e.ReceivedMsg);
            }
            catch (OutOfMemoryException)
            {
                // OutOfMemoryException is rethrown here and in the other general catches instead
                // of being logged. Only ordinary failures are swallowed.
                throw;
            }
            catch (Exception ex)
            {
                Logger.UpdateLogFile(LOGTAG + "Error parsing XML message: " + (parsedMessage != null ? parsedMessage.GetType().Name: "null") + " " + ex); 
            }
            HandleSparkXMLEvent(parsedMessage);
        }

        // responsible for parsing the received xml messages and firing appropriate event based on the contents
        public void HandleSparkXMLEvent(Object parsedMessage)
        {
            // Each supported message type has its own block. Most are separate if statements, but
            // a return inside any block ends processing of the whole message. The body sits in one
            // try, so a failure in one branch is logged with the message type name instead of
            // reaching the caller.
            try
            {
                if (parsedMessage != null)
                {

                    // A non-zero status leaves clientId unchanged, so it stays -1 if no
                    // registration has succeeded.
                    if (parsedMessage is RegisterApplicationResponse)
                    {
                        RegisterApplicationResponse resp = (RegisterApplicationResponse)parsedMessage;
                        if (resp.statusCode == 0)
                        {
                            this.clientId = resp.clientId;
                            Logger.UpdateLogFile(LOGTAG + "ClientId = " + clientId);
                        }
                    }
                    
                    // One GetSettingsResponse can carry dialling rules, credentials, CS1000 codec
                    // and security values, video settings and the log level. All of them are
                    // collected into temporary objects in one pass over resp.data and applied
                    // after that pass.
                    if (parsedMessage is GetSettingsResponse)
                    {
                        GetSettingsResponse resp = (GetSettingsResponse)parsedMessage;
                        AccountManager accountManager = AccountManager.Instance;
                        bool sentVideoSettings = false;
                        bool sentOneXDebugSettings = false;
                        bool pureSipSettings = false;
                        bool isDebugLogLevel = false;
                        
                        // The video request is recognised only while its flag is set and the ids
                        // match. Clearing the flag here means a second response with the same id
                        // is not taken as a video answer.
                        if (sentGetSettingsReqVideo && sentGetSettingsReqIdVideo == resp.requestId)
                        {
                            sentVideoSettings = true;
                            sentGetSettingsReqVideo = false;
                        }

                        // The debug request is matched by request id alone, with no sent flag.
                        if(sentGetSettingsReqIdOneXDebug == resp.requestId)
                        {
                            sentOneXDebugSettings = true;
                        }

                        // On a non-zero status none of the parameters are read.
                        if (resp.statusCode == 0)
                        {
                            // Fresh temporary objects collect only what this response contains.
                            // The DiallingRules built with null reaches the shared rules only
                            // through Merge after the loop.
                            SparkXMLSettingsNameMap settingsNameMap = new SparkXMLSettingsNameMap();

                            DiallingRules tmpDiallingRules = new DiallingRules(null);
                            CodecRules tmpCodecRules = new CodecRules();
                            SecurityRules tmpSecurityRules = new SecurityRules();

                            String enableH263 = String.Empty;
                            String enableH2631998 = String.Empty;
                            String enableH264 = String.Empty;
                            String enableVideo = String.Empty;
                            String userEnableVideo = String.Empty;
                            String userSessionMaxBitRate = String.Empty;
                            String videoLicensed = String.Empty;
                            String videoPreferredCamera = String.Empty;

                            // Every parameter is tested against all the names below, and a name
                            // that matches none of them is ignored. The dialling-rule names also
                            // set pureSipSettings, so the merge after the loop runs only when at
                            // least one of them arrived.
                            foreach (Parameter data in resp.data)
                            {
                                if (data.name.Equals(settingsNameMap.OutsideLinePrefix))
                                {
                                    tmpDiallingRules.OutsideLinePrefix = data.value.stringValue;

                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.CountryCode))
                                {
                                    tmpDiallingRules.CountryCode = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.AreaCode))
                                {
                                    tmpDiallingRules.AreaCode = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.ExchangeCode))
                                {
                                    tmpDiallingRules.ExchangeCode = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.InternationalPrefix))
                                {
                                    tmpDiallingRules.InternationalPrefix = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.LongDistancePrefix))
                                {
                                    tmpDiallingRules.LongDistancePrefix = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.ExtensionLengths))
                                {
                                    tmpDiallingRules.ExtensionLengths = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.NationalLengths))
                                {
                                    tmpDiallingRules.NationalLengths = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                if (data.name.Equals(settingsNameMap.LocalCallPrefix))
                                {
                                    tmpDiallingRules.LocalCallPrefix = data.value.stringValue;
                                    pureSipSettings = true;
                                }
                                // Account, password and proxy server list go straight into the
                                // AccountManager singleton. Every such call in this method passes
                                // false as the second argument.
                                if (data.name.Equals("SipUserAccount"))
                                {
                                    accountManager.SetUserAccount(data.value.stringValue, false);
                                }
                                if (data.name.Equals("SipUserPassword"))
                                {
                                    accountManager.SetUserPassword(data.value.stringValue, false);
                                }
                                if (data.name.Equals("SipProxyServerList"))
                                {
                                    accountManager.SetServerList(data.value.stringValue, false);
                                }

                                // Typed values are flattened to text in a fixed precedence: bool
                                // first, then int, then string. A parameter with
                                // boolValueSpecified set becomes the bool's text even if it also
                                // carries an intValue.
                                String stringValue;
                                if (data.value.boolValueSpecified)
                                    stringValue = data.value.boolValue.ToString();
                                else if (data.value.intValueSpecified)
                                    stringValue = data.value.intValue.ToString();
                                else
                                    stringValue = data.value.stringValue;

                                // Only the eight video setting names are captured here. Their text
                                // is passed to the video manager after the loop without being
                                // interpreted.
                                if (data.name.Equals("EnableH263"))
                                    enableH263 = stringValue;
                                else if (data.name.Equals("EnableH2631998"))
                                    enableH2631998 = stringValue;
                                else if (data.name.Equals("EnableH264"))
                                    enableH264 = stringValue;
                                else if (data.name.Equals("EnableVideo"))
                                    enableVideo = stringValue;
                                else if (data.name.Equals("UserEnableVideo"))
                                    userEnableVideo = stringValue;
                                else if (data.name.Equals("UserSessionMaxBitRate"))
                                    userSessionMaxBitRate = stringValue;
                                else if (data.name.Equals("VideoLicensed"))
                                    videoLicensed = stringValue;
                                else if (data.name.Equals("VideoPreferredCamera"))
                                    videoPreferredCamera = stringValue;

                                // A log level of 6 or above means debug logging is enabled in the engine.
                                if (data.name.Equals("LocalLogLevel"))
                                {
                                    // intValue is read directly, without checking
                                    // intValueSpecified.
                                    if (data.value.intValue >= 6)
                                    {
                                        isDebugLogLevel = true;
                                    }
                                }

                                // CS1000 specific
                                if (this.myConfigurationDataManager.SystemType == "CS1000")
                                {
                                    // On CS1000, SipControllerList also writes the server list. If
                                    // both it and SipProxyServerList are present, the one that
                                    // comes later in resp.data wins.
                                    if (data.name.Equals("SipControllerList"))
                                    {
                                        accountManager.SetServerList(data.value.stringValue, false);
                                    }
                                    if (data.name.Equals("SipDomain"))
                                    {
                                        accountManager.SetDomain(data.value.stringValue, false);
                                    }
                                    if (data.name.Equals(settingsNameMap.MediaEncryptionParameters))
                                    {
                                        tmpSecurityRules.SetConfig(data.value.stringValue);
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkEnableISAC))
                                    {
                                        // Each codec checkbox is true only when the engine's
                                        // string equals that codec's default constant in
                                        // CodecRules. Any other value gives false.
                                        tmpCodecRules.ChkEnableISAC = data.value.stringValue == CodecRules.codecISACDefault ? true : false;
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkISACSWBSupport))
                                    {
                                        tmpCodecRules.ChkISACSWBSupport = data.value.stringValue == CodecRules.codecISACSWDefault ? true : false;
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkEnableG722))
                                    {
                                        tmpCodecRules.ChkEnableG722 = data.value.stringValue == CodecRules.codecG722Default ? true : false;
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkEnableG711Alaw))
                                    {
                                        tmpCodecRules.ChkEnableG711Alaw = data.value.stringValue == CodecRules.codecG711Default ? true : false;
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkEnableG711mulaw))
                                    {
                                        tmpCodecRules.ChkEnableG711mulaw = data.value.stringValue == CodecRules.codecG711Default ? true : false;
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkEnableG729))
                                    {
                                        // G729 has three outcomes: the partly-enabled default, the
                                        // fully-enabled default, and any other value, which maps
                                        // to G729Disabled.
                                        if (data.value.stringValue == CodecRules.codecG729PartlyDefault)
                                        {
                                            tmpCodecRules.ChkEnableG729 = CodecRules.G729TYPE.G729PartlyEnabled;
                                        }
                                        else if (data.value.stringValue == CodecRules.codecG729FullyDefault)
                                        {
                                            tmpCodecRules.ChkEnableG729 = CodecRules.G729TYPE.G729FullyEnabled;
                                        }
                                        else
                                        {
                                            tmpCodecRules.ChkEnableG729 = CodecRules.G729TYPE.G729Disabled;
                                        }
                                    }
                                    if (data.name.Equals(settingsNameMap.ChkEnableCN))
                                    {
                                        tmpCodecRules.ChkEnableCN = data.value.stringValue == CodecRules.enableComforNoiseDefault ? true : false;
                                    }
                                }
                            }

                            // The Active Provider is the only provider to handle the settings change event
                            // and set the value.
                            if (pureSipSettings && !(this.diallingRules.Equals(tmpDiallingRules)))
                            {
                                // Merge runs on the shared diallingRules instance, and the static
                                // Tel.MyDiallingRules is set to that same instance. Nothing is
                                // merged when no dialling field arrived or the collected rules
                                // equal the current ones.
                                this.diallingRules.Merge(tmpDiallingRules);
                                Tel.MyDiallingRules = this.diallingRules;
                            }

                            //Some advanced settings will be readed only after get setting response from 1XP, or it might return default settings
                            if (this.myConfigurationDataManager.SystemType == "CS1000")
                            {
                                // Codec and security values are merged only on the first
                                // successful CS1000 response. Later responses still parse them,
                                // but the result is dropped.
                                if (!advancedSettingsReaded)
                                {
                                    codecRules.Merge(tmpCodecRules);
                                    securityRules.Merge(tmpSecurityRules);
                                    advancedSettingsReaded = true;
                                }

                                Logger.UpdateLogFile(LOGTAG + diallingRules.ToString());
                                // CS1000 also needs the domain besides password, account and
                                // server list. An empty value in any of the four sets
                                // isInvalidLoginCredentials.
                                if (String.IsNullOrEmpty(accountManager.GetUserPassword())
                                    || String.IsNullOrEmpty(accountManager.GetUserAccount())
                                    || String.IsNullOrEmpty(accountManager.GetServerList())
                                    || String.IsNullOrEmpty(accountManager.GetDomain()))
                                {
                                    this.isInvalidLoginCredentials = true;
                                }
                            }
                            else
                            {
                                Logger.UpdateLogFile(LOGTAG + diallingRules.ToString());
                                // Other system types check only password, account and server list.
                                if (String.IsNullOrEmpty(accountManager.GetUserPassword())
                                    || String.IsNullOrEmpty(accountManager.GetUserAccount())
                                    || String.IsNullOrEmpty(accountManager.GetServerList()))
                                {
                                    this.isInvalidLoginCredentials = true;
                                }
                            }

                            // Set only after the rules and credential checks above, so a caller
                            // that sees true can already read the merged values.
                            rcvGetSettingsRsp = true;
                            
                            Logger.UpdateLogFile("SparkXMLEventHandler: GetSettingsResponse success : " + accountManager.ToString());

                            // Video settings go to the video manager in two cases: when this
                            // response answers the tracked video request, or when it carries all
                            // seven core video values unasked. videoPreferredCamera is optional in
                            // both cases.
                            if (sentVideoSettings || 
                               (!String.IsNullOrEmpty(enableVideo) &&
                                !String.IsNullOrEmpty(userEnableVideo) &&
                                !String.IsNullOrEmpty(enableH263) &&
                                !String.IsNullOrEmpty(enableH2631998) &&
                                !String.IsNullOrEmpty(enableH264) &&
                                !String.IsNullOrEmpty(videoLicensed) &&
                                !String.IsNullOrEmpty(userSessionMaxBitRate)))
                            {
                                // One-shot check armed through CheckVideoRestart. The first
                                // qualifying response compares the combined enable state with the
                                // value cached from the previous response, flags a restart on any
                                // difference, then disarms the check.
                                if (this.checkVideoRestart)
                                {
                                    if ((VideoEventArgs.ConvertBool(enableVideo, true) && VideoEventArgs.ConvertBool(userEnableVideo, true)) != cachedEnableVideoState)
                                    {
                                        Logger.Debug(LOGTAG + "Current video enable state does not match initial video enable state - provider must restart");
                                        this.isRestartRequried = true;
                                    }
                                    this.checkVideoRestart = false;
                                }
                                // The effective state needs both EnableVideo and UserEnableVideo,
                                // each run through VideoEventArgs.ConvertBool with true as its
                                // second argument, to be true. It is cached after the comparison
                                // so the next armed check compares against this response.
                                cachedEnableVideoState = VideoEventArgs.ConvertBool(enableVideo, true) && VideoEventArgs.ConvertBool(userEnableVideo, true);
                                if (this.videoEventHandler != null)
                                {
                                    videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.VideoGetSettingsResponseArgs(resp.statusCode,
                                                                                                                        resp.reason,
                                                                                                                        enableVideo,
                                                                                                                        userEnableVideo,
                                                                                                                        enableH263,
                                                                                                                        enableH2631998,
                                                                                                                        enableH264,
                                                                                                                        videoLicensed,
                                                                                                                        userSessionMaxBitRate,
                                                                                                                        videoPreferredCamera,
                                                                                                                        sentVideoSettings));
                                }
                            }

                            // The settings handler is called only for the debug request, so it has
                            // to be set whenever such a request is outstanding.
                            if (sentOneXDebugSettings)
                            {
                                settingEventHandler.HandleSparkSettingEvent(new SettingEventArgs("GetSettingsResponse", resp.statusCode, resp.reason, isDebugLogLevel));
                            }

                        }
                        else
                        {
                            // On failure the dialling rules and credentials are left untouched and
                            // rcvGetSettingsRsp is not set.
                            Logger.UpdateLogFile("SparkXMLEventHandler: GetSettingsResponse failure=" + resp.failureInfo + " status code=" + resp.statusCode);

                            if (videoEventHandler != null)
                            {
                                // The video manager still gets an answer, with "0" for each video
                                // value, "NONE" as the camera, and the flag saying whether the
                                // response answered the tracked video request.
                                videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.VideoGetSettingsResponseArgs(resp.statusCode,
                                                                                                                       resp.reason,
                                                                                                                       "0", "0", "0", "0",
                                                                                                                       "0", "0", "0", "NONE",
                                                                                                                       sentVideoSettings));
                            }
                        }
                    }
                    
                    // Routes a set response to the video or debug settings handler only when it
                    // matches one of their tracked request ids. The general success flags are
                    // raised for any successful response.
                    if (parsedMessage is SetSettingsResponse)
                    {
                        SetSettingsResponse resp = (SetSettingsResponse)parsedMessage;
                        bool setVideoSettings = false;
                        bool setOneXDebugSettings = false;
                        
                        if (sentSetSettingsReqVideo && sentSetSettingsReqIdVideo == resp.requestId)
                        {
                            setVideoSettings = true;
                            sentSetSettingsReqVideo = false;
                        }

                        if (SentSetOneXDebugSettingsReq && SentSetSettingsReqIdOneXDebug == resp.requestId)
                        {
                            setOneXDebugSettings = true;
                            SentSetOneXDebugSettingsReq = false;
                        }
                        
                        // Any successful set response raises both flags, not just the one for a
                        // tracked request.
                        if (resp.statusCode == 0)
                        {
                            rcvSetSettingsRsp = true;
                            setloginModeRsp = true;
                        }
                        else
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Set Settings Response failure: " + resp.failureInfo);
                        }

                        // Called without a null check, so videoEventHandler has to be set whenever
                        // a video set request is sent.
                        if (setVideoSettings)
                        {
                            videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.VideoSetSettingsResponseArgs(resp.statusCode, resp.reason));
                        }

                        if (setOneXDebugSettings)
                        {
                            settingEventHandler.HandleSparkSettingEvent(new SettingEventArgs("SetSettingsResponse", resp.statusCode, resp.reason));
                        }
                    }
                    
                     //PURESIP spesific
                    if (parsedMessage is AddUserAddressResponse)
                    {
                        AddUserAddressResponse resp = (AddUserAddressResponse)parsedMessage;
                        // Only status 0 sets isUserAddressAdded. A failure is logged, and the flag
                        // keeps its previous value.
                        if (resp.statusCode == 0)
                        {
                            isUserAddressAdded = true;
                        }
                        else
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Add user address Response failure: " + resp.reason);
                        }
                    }

                    // if a call is acquired remotely the local endpoints get this event
                    if (parsedMessage is SessionCreatedEvent)
                    {
                        // external call/conversation
                        if (!isSparkEngineLoginSuccess && !(this.preferredDeviceMgr.GetPreferredProvider().ProviderInService))
                        {
                            return;
                        }
                        
                        // This point is reached only if the engine login succeeded or the
                        // preferred provider is in service. Otherwise the return above drops the
                        // event and ends handling of the message.
                        SessionCreatedEvent sesCrEvt = (SessionCreatedEvent)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();

                        // A connection seen for the first time becomes an outgoing entry. The
                        // local number and client name are the caller. The remote address and name
                        // are the called party, or the localized unknown number when the event has
                        // no address. The state is "connecting".
                        if (!myResults.ContainsKey(sesCrEvt.connectionId.ToString()))
                        {
                            tmpResult["sessionid"] = sesCrEvt.connectionId.ToString();
                            tmpTelResult["calling"] = Tel.MyNumber;
                            tmpResult["callingName"] = myConfigurationDataManager.MyClientName;
                            if (!String.IsNullOrEmpty(sesCrEvt.remoteAddress))
                            {
                                tmpTelResult["called"] = new TelURI(sesCrEvt.remoteAddress);
                                tmpResult["calledName"] = sesCrEvt.remoteUserName;
                            }
                            else
                            {
                                SetRemotePartyUnknown(ref tmpResult, ref tmpTelResult, "called");
                            }
                            tmpResult["State"] = "connecting";
                            myResults.Add(sesCrEvt.connectionId.ToString(), tmpResult);
                            myTelResults.Add(sesCrEvt.connectionId.ToString(), tmpTelResult);
                        }
                        else
                        {
                            // A repeated SessionCreatedEvent for a known id reuses the stored
                            // entry, so it reports that entry's current state again.
                            tmpResult = myResults[sesCrEvt.connectionId.ToString()];
                            tmpTelResult = myTelResults[sesCrEvt.connectionId.ToString()];
                        }
						
						// While the called party is unknown and no delay is running for this id,
						// the event goes to DelayEvent with 1000 and the call event handler
						// receives the state "delayed" instead of "connecting". When a delay is
						// already running, the stored state is reported as usual.
						if (Tel.UNKNOWNNUMBERTEL.Equals(tmpTelResult["called"]) && !delayedEventManager.IsDelayingEventsForThisConnectionId(sesCrEvt.connectionId.ToString()))
						{
							delayedEventManager.DelayEvent(sesCrEvt.connectionId.ToString(), sesCrEvt, 1000);
							callEventHandler.HandleCallEvent(
								CreateCallEventArgs(
								tmpTelResult["calling"],
								tmpResult["callingName"],
								tmpTelResult["called"],
								tmpResult["calledName"],
								tmpResult["sessionid"],
								"delayed"));
						}
						else
						{
							callEventHandler.HandleCallEvent(
								CreateCallEventArgs(
								tmpTelResult["calling"],
								tmpResult["callingName"],
								tmpTelResult["called"],
								tmpResult["calledName"],
								tmpResult["sessionid"],
								tmpResult["State"]));
						}
                    }

                    // incoming existing call or consult
                    if (parsedMessage is SessionUpdatedEvent)
                    {
                        if (!isSparkEngineLoginSuccess && !(this.preferredDeviceMgr.GetPreferredProvider().ProviderInService))
                        {
                            return;
                        }
                        
                        SessionUpdatedEvent sesUpdtEvt = (SessionUpdatedEvent)parsedMessage;
                        // An update without a remote address carries nothing to apply and is
                        // dropped.
                        if (string.IsNullOrEmpty(sesUpdtEvt.remoteAddress))
                        {
                            return;
                        }

                        // An update outside a conference applies only to a cached connection. Its
                        // maps are loaded into the myResult and myTelResult fields, which
                        // ProcessSessionUpdateEvent then changes in place.
                        if (!sesUpdtEvt.conferenceIdSpecified)
                        {
                            if (myResults.ContainsKey(sesUpdtEvt.connectionId.ToString()))
                            {
                                myResult = myResults[sesUpdtEvt.connectionId.ToString()];
                                myTelResult = myTelResults[sesUpdtEvt.connectionId.ToString()];
                                ProcessSessionUpdateEvent(sesUpdtEvt.remoteAddress, myResult, myTelResult, sesUpdtEvt);
                            }
                        }
                        else
                        {
                            // Inside a conference the update is only reported as "sessionUpdate"
                            // for the conference and connection, and the per-call cache is not
                            // touched.
                            callEventHandler.HandleCallEvent(
                                CreateConferenceEventArgs(
                                sesUpdtEvt.conferenceId.ToString(),
                                sesUpdtEvt.connectionId.ToString(),
                                "sessionUpdate"));
                        }
                    }

					if (parsedMessage is EstablishedEvent)
					{
						if (!isSparkEngineLoginSuccess && !(this.preferredDeviceMgr.GetPreferredProvider().ProviderInService))
						{
							return;
						}
						
						EstablishedEvent establishedEvent = (EstablishedEvent)parsedMessage;

						// A conference connection is reported as "establishedEvent" on the
						// conference, leaving the per-call cache alone.
						if (establishedEvent.conferenceIdSpecified) 
						{
							callEventHandler.HandleCallEvent(CreateConferenceEventArgs(establishedEvent.conferenceId.ToString(),
																							establishedEvent.connectionId.ToString(),
																							"establishedEvent"));
						} 
						else 
						{
							StringStringDictionary tmpResult = new StringStringDictionary();

							// This is required because remote calls that are put on hold, and then muted / unmuted
							// result in an EstablishedEvent getting sent from 1XP. We don't want addin to interpret 
							// this as a connected call if in hold.
							if (myResults.ContainsKey(establishedEvent.connectionId.ToString()))
							{
								tmpResult = myResults[establishedEvent.connectionId.ToString()];

								myTelResult = myTelResults[establishedEvent.connectionId.ToString()];
								// The cached state becomes "connected" before any of the three
								// outcomes below. An event that ends up swallowed or delayed
								// therefore still leaves the entry connected.
								tmpResult["State"] = "connected";

                                lock (unholdSessionResponseLock)
                                {
                                    // If this connection is the one awaiting an unhold response,
                                    // the event only ends that wait. Otherwise it is reported when
                                    // the called party is known and no delay is running, and in
                                    // every remaining case it is handed to DelayedEventManager.
                                    if (waitingForUnholdSessionResponse && waitingForUnholdSessionId == establishedEvent.connectionId)
                                    {
                                        waitingForUnholdSessionResponse = false;
                                        waitingForUnholdSessionId = -999;
                                    }
                                    else if (!Tel.IsNullOrEmpty(myTelResult["called"])
                                        && !delayedEventManager.IsDelayingEventsForThisConnectionId(establishedEvent.connectionId.ToString()))
                                    {
                                        callEventHandler.HandleCallEvent(
                                            CreateCallEventArgs(
                                            myTelResult["calling"],
                                            tmpResult["callingName"],
                                            myTelResult["called"],
                                            tmpResult["calledName"],
                                            tmpResult["sessionid"],
                                            tmpResult["State"]));
                                    }
                                    else
                                    {
                                        delayedEventManager.HandleEvent(establishedEvent.connectionId.ToString(), establishedEvent);
                                    }
                                }
							}
						}
					}
                    
                    // 1XPAA command response
                    if (parsedMessage is CreateSessionResponse)
                    {
                        CreateSessionResponse creSesResp = (CreateSessionResponse)parsedMessage;
                        if (creSesResp.statusCode != 0)
                        {
                            // createCallSession command failed, the error indication should
                            // be send back to 1XC user. This could happen if the License count
                            // exceeded or not set properly or SETS is down
                            Logger.UpdateLogFile("SparkXMLEventHandler: Make call failed due to reason = " + creSesResp.reason + " [" + creSesResp.statusCode + "]");

                            // A failed make-call response is matched to the placeholder that
                            // AddActiveMakeCallRequest stored, since the call has no usable
                            // connection id yet. For example, request 17 is looked up as
                            // "requestId17" in both maps.
                            if (myResults.ContainsKey(ActiveCallRequestId(creSesResp.requestId)))
                            {
                                StringStringDictionary tmpResult = myResults[ActiveCallRequestId(creSesResp.requestId)];
                                StringTelDictionary tmpTelResult = myTelResults[ActiveCallRequestId(creSesResp.requestId)];
                                // The called party shown with the failure comes from the
                                // response's remote address, or is the unknown-number Tel when the
                                // response has none.
                                if (!tmpResult.ContainsKey("called") || Tel.IsNullOrEmpty(tmpTelResult["called"]))
                                {
                                    // Called number is not sent in response message, check if remote address is available in response
                                    if (string.IsNullOrEmpty(creSesResp.remoteAddress))
                                        tmpTelResult["called"] = new TelURI(Tel.UNKNOWNNUMBERTEL);
                                    else
                                        tmpTelResult["called"] = new TelURI(creSesResp.remoteAddress);
                                }
                                
                                // Status 5 marks a restart as required, calls RestartOneXEngine on
                                // the preferred device manager, and stops handling this message
                                // without reporting a failed call.
                                if (creSesResp.statusCode == 5) {
                                    this.isRestartRequried = true;
                                    preferredDeviceMgr.RestartOneXEngine();
                                    return;
                                }
                                
                                // The generic make-call failure reason is used for every status
                                // except 529.
                                ConversationStateReasonText reason = ConversationStateReasonText.GetReasonText("String_MakeCallFailed");
					
                                //Check whether response is because of no ecs license
                                if (creSesResp.statusCode == 529) {
                                    reason = ConversationStateReasonText.GetReasonText("String_MakeCallFailedNoLine");
                                }
                                
                                // Reports the failure under the response's connection id with
                                // state "failed" and the chosen reason. HandleCleanUpCallEvent
                                // turns both numbers into their diallable forms for the display
                                // names.
                                HandleCleanUpCallEvent(tmpTelResult["calling"], tmpTelResult["called"],
                                                       creSesResp.connectionId.ToString(), "failed", reason);
                            }
                            else
                            {
                                Logger.UpdateLogFile("SparkXMLEventHandler: CreateSessionResponse missing Active Make Call Request details for requestId " + creSesResp.requestId.ToString());
                            }
                        }
                        // The placeholder is removed for successful responses as well as for
                        // reported failures, so an entry lives only until its response has been
                        // handled.
                        RemoveActiveMakeCallRequest(creSesResp.requestId);
                    }
                    
                    if (parsedMessage is SessionEndedEvent)
                    {
                        SessionEndedEvent sesEndEvt = (SessionEndedEvent)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();

                        if (myResults.ContainsKey(sesEndEvt.connectionId.ToString()))
                        {
                            tmpResult = myResults[sesEndEvt.connectionId.ToString()];
                            tmpTelResult = myTelResults[sesEndEvt.connectionId.ToString()];
                           
                            // The entry is marked "disconnected" first. It is removed from both
                            // maps and reported only when the called party is known and no delay
                            // is running. Otherwise the event is handed to the running delay, and
                            // the entry stays cached.
                            tmpResult["State"] = "disconnected";

                           	//The line below checks if a delay is not in progress i.e we dont remove the 
							//contact id until the delayed event is handled by following if and else.
							if (!Tel.IsNullOrEmpty(tmpTelResult["called"]) && !delayedEventManager.IsDelayingEventsForThisConnectionId(sesEndEvt.connectionId.ToString()))
							{
								myResults.Remove(sesEndEvt.connectionId.ToString());
								myTelResults.Remove(sesEndEvt.connectionId.ToString());
								callEventHandler.HandleCallEvent(
									CreateCallEventArgs(
									tmpTelResult["calling"],
									tmpResult["callingName"],
									tmpTelResult["called"],
									tmpResult["calledName"],
									tmpResult["sessionid"],
									tmpResult["State"]));
							}
							else
							{
                                delayedEventManager.HandleEvent(sesEndEvt.connectionId.ToString(), sesEndEvt);
                            }
                        }

                        // After every SessionEndedEvent, each remaining entry whose state is
                        // "ignored" is passed to the preferred provider's IngoreCall with 0, but
                        // only while that provider is enabled and in service. SessionDeniedEvent
                        // is what sets "ignored".
                        foreach (string ctd in myResults.Keys)
                        {
                            tmpResult = myResults[ctd];
                            if (preferredDeviceMgr.ProviderEnabled
                                && preferredDeviceMgr.GetPreferredProvider().ProviderInService)
                            {
                                if (tmpResult["State"] == "ignored")
                                {
                                    preferredDeviceMgr.GetPreferredProvider().IngoreCall(ctd, 0);
                                }
                            }
                        }
                    }
                    
                    if (parsedMessage is EndSessionResponse)
                    {
                        EndSessionResponse endSessionResponse = (EndSessionResponse)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();
                        // Only failures are acted on. A cached connection is marked "failed", and
                        // the call event handler is then called whether or not the id was cached.
                        if (endSessionResponse.statusCode != 0)
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: End call failed due to reason = " + endSessionResponse.reason);
                            if (myResults.ContainsKey(endSessionResponse.connectionId.ToString()))
                            {
                                tmpResult = myResults[endSessionResponse.connectionId.ToString()];
                                tmpTelResult = myTelResults[endSessionResponse.connectionId.ToString()];
                                tmpResult["State"] = "failed";
                            }
                            callEventHandler.HandleCallEvent(
                                CreateCallEventArgs(
                                tmpTelResult["calling"],
                                tmpResult["callingName"],
                                tmpTelResult["called"],
                                tmpResult["calledName"],
                                tmpResult["sessionid"],
                                tmpResult["State"]));
                        }
                    }
                    
                    if (parsedMessage is IncomingSessionEvent)
                    {
                        if (!isSparkEngineLoginSuccess && !(this.preferredDeviceMgr.GetPreferredProvider().ProviderInService))
                        {
                            return;
                        }
                        
                        IncomingSessionEvent incSesEvt = (IncomingSessionEvent)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();
                        // A cached connection just moves to "alerting". A new one becomes an
                        // incoming entry, with the remote party as caller and the local number and
                        // client name as called party.
                        if (myResults.ContainsKey(incSesEvt.connectionId.ToString()))
                        {
                            tmpResult = myResults[incSesEvt.connectionId.ToString()];
                            tmpTelResult = myTelResults[incSesEvt.connectionId.ToString()];
                            tmpResult["State"] = "alerting";
                        }
                        else
                        {
                            tmpResult["sessionid"] = incSesEvt.connectionId.ToString();
                            if (!String.IsNullOrEmpty(incSesEvt.remoteAddress))
                            {
                                tmpTelResult["calling"] = new TelURI(incSesEvt.remoteAddress);
                                // remote user name might be dial string which is only digits (extn dial feature)
                                // see if remote user name has from contact manager associate names
                                int fromNum;
                                // A purely numeric remote name is treated as a dial string and
                                // replaced by a contact's name when the contact manager knows that
                                // number. Int32.TryParse decides this, so "5000" or "+5000"
                                // qualifies, while "12125551234" is above 2147483647 and is shown
                                // as received.
                                if( Int32.TryParse(incSesEvt.remoteUserName, out fromNum) )
                                {
                                    // remote user name is number, see if associate entry
                                    IContact currentContact = null;
                                    Tel fromTel = new TelURI(incSesEvt.remoteUserName);
                                    currentContact = myContactManager.GetContact(fromTel);

                                    // corresponding entry found display specific name
                                    if (null != currentContact)
                                    {
                                        tmpResult["callingName"] = currentContact.Name;
                                    }
                                    else
                                    {
                                        tmpResult["callingName"] = incSesEvt.remoteUserName;
                                    }
                                }
                                else
                                {
                                    tmpResult["callingName"] = incSesEvt.remoteUserName;
                                }
                            }
                            else
                            {
                                SetRemotePartyUnknown(ref tmpResult, ref tmpTelResult, "calling");
                            }
                            tmpTelResult["called"] = Tel.MyNumber;
                            tmpResult["calledName"] = myConfigurationDataManager.MyClientName;
                            tmpResult["State"] = "alerting";
                            // The entry is keyed by the connection id text stored in "sessionid",
                            // the same key the other session events look up.
                            myResults.Add(tmpResult["sessionid"], tmpResult);
                            myTelResults.Add(tmpResult["sessionid"], tmpTelResult);
                        }
						
						// An unknown caller with no delay running goes to DelayEvent with 1000 and
						// is not reported yet. SessionCreatedEvent, by contrast, also reports a
						// "delayed" state.
						if (Tel.UNKNOWNNUMBERTEL.Equals(tmpTelResult["calling"]) && !delayedEventManager.IsDelayingEventsForThisConnectionId(incSesEvt.connectionId.ToString()))
						{
							delayedEventManager.DelayEvent(incSesEvt.connectionId.ToString(), incSesEvt, 1000);
						}
						else
						{
							callEventHandler.HandleCallEvent(
								CreateCallEventArgs(
								tmpTelResult["calling"],
								tmpResult["callingName"],
								tmpTelResult["called"],
								tmpResult["calledName"],
								tmpResult["sessionid"],
								tmpResult["State"]));
						}
                    }
                    
                    if (parsedMessage is HeldEvent)
                    {
                        HeldEvent heldEvtEvt = (HeldEvent)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();
                        // Only a cached connection gets the state "held". The event is reported
                        // unless a delay is running for this id, in which case it is handed to
                        // DelayedEventManager.
                        if (myResults.ContainsKey(heldEvtEvt.connectionId.ToString()))
                        {
                            tmpResult = myResults[heldEvtEvt.connectionId.ToString()];
                            tmpTelResult = myTelResults[heldEvtEvt.connectionId.ToString()];
                            tmpResult["State"] = "held";
                            Logger.UpdateLogFile(LOGTAG + "Receive Held Call Event for connectionId - " + heldEvtEvt.connectionId);
                        }
                         

						if (!delayedEventManager.IsDelayingEventsForThisConnectionId(heldEvtEvt.connectionId.ToString()))
						{
							callEventHandler.HandleCallEvent(
								CreateCallEventArgs(
								tmpTelResult["calling"],
								tmpResult["callingName"],
								tmpTelResult["called"],
								tmpResult["calledName"],
								tmpResult["sessionid"],
								tmpResult["State"]));
						}
						else
						{
							delayedEventManager.HandleEvent(heldEvtEvt.connectionId.ToString(), heldEvtEvt);
						}
                    }
                    
                    if (parsedMessage is HoldSessionResponse)
                    {
                        HoldSessionResponse holdResp = (HoldSessionResponse)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        // Success needs no action. On failure CS1000 systems only log, and other
                        // systems show a modal dialog on the current thread.
                        if (holdResp.statusCode != 0)
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Hold Call failed due to reason = " + holdResp.reason);
                            // toll mode login won't open cs1000 provider at the very beginning, if it can't usb hid dongle is not plugged in,
                            // cs1000 provider won't be enabled and there should not be any further operations
                            if (this.myConfigurationDataManager.SystemType == "CS1000")
                            {
                                return;
                            }
                            ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_HoldCallFailure"), MessageBoxButton.OK);
                        }
                    }

                    if (parsedMessage is UnheldEvent)
                    {
                        UnheldEvent UnheldEvt = (UnheldEvent)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();

                        // A cached connection is marked "connected". The call event is withheld
                        // while any unhold response is awaited, whatever connection that is for,
                        // and only the matching EstablishedEvent clears the wait.
                        if (myResults.ContainsKey(UnheldEvt.connectionId.ToString()))
                        {
                            tmpResult = myResults[UnheldEvt.connectionId.ToString()];
                            tmpTelResult = myTelResults[UnheldEvt.connectionId.ToString()];
                            tmpResult["State"] = "connected";
                        }

                        lock (unholdSessionResponseLock)
                        {
                            if (!waitingForUnholdSessionResponse)
                            {
                                callEventHandler.HandleCallEvent(
                                    CreateCallEventArgs(
                                    tmpTelResult["calling"],
                                    tmpResult["callingName"],
                                    tmpTelResult["called"],
                                    tmpResult["calledName"],
                                    tmpResult["sessionid"],
                                    tmpResult["State"]));
                            }
                        }
                    }

                    if (parsedMessage is UnholdSessionResponse)
                    {
                        UnholdSessionResponse unholdResp = (UnholdSessionResponse)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        int sessionId = unholdResp.connectionId;
                        // On failure CS1000 systems only log. Elsewhere, the reason "call not
                        // found" (any letter case) sends an end-call request for the response's
                        // connection id, and any other reason shows a dialog.
                        if (unholdResp.statusCode != 0)
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Retrieve Call failed due to reason = " + unholdResp.reason);
                            // toll mode login won't open cs1000 provider at the very beginning, if it can't usb hid dongle is not plugged in,
                            // cs1000 provider won't be enabled and there should not be any further operations
                            if (this.myConfigurationDataManager.SystemType == "CS1000")
                            {
                                return;
                            }
                            else
                            {
                                // the call no longer exists, so end it
                                if (unholdResp.reason.ToLower().Equals("call not found"))
                                {
                                    xmlProxy.BuildSendEndCallRequest(sessionId.ToString());
                                }
                                else
                                {
                                    ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_RetrieveCallFailure"), MessageBoxButton.OK);
                                }
                            }
                        }
                    }

                    if (parsedMessage is AcceptSessionResponse)
                    {
                        AcceptSessionResponse AcceptSessionResposeEvt = (AcceptSessionResponse)parsedMessage;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();
                        // A failed answer on a cached connection is marked "failed" and cleaned up
                        // with the answer-failure reason, and the placeholder for the response's
                        // request id is removed. Failures for unknown ids are only logged.
                        if (AcceptSessionResposeEvt.statusCode != 0)
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Answer call failed due to reason = " + AcceptSessionResposeEvt.reason);
                            if (myResults.ContainsKey(AcceptSessionResposeEvt.connectionId.ToString()))
                            {
                                tmpResult = myResults[AcceptSessionResposeEvt.connectionId.ToString()];
                                tmpTelResult = myTelResults[AcceptSessionResposeEvt.connectionId.ToString()];
                                tmpResult["State"] = "failed";
                                HandleCleanUpCallEvent(tmpTelResult["calling"], tmpTelResult["called"],
                                                       AcceptSessionResposeEvt.connectionId.ToString(), tmpResult["State"],
                                                       ConversationStateReasonText.GetReasonText("String_CallAnswerFail"));
                                RemoveActiveMakeCallRequest(AcceptSessionResposeEvt.requestId);
                            }
                        }
                    }

                    if (parsedMessage is ASTFeaturesListEvent)
                    {
                        ASTFeaturesListEvent ASTListEvt = (ASTFeaturesListEvent)parsedMessage;
                        ASTFeatureList _list = ASTListEvt.list;
                        // A missing list, a missing feature array or an empty array is ignored.
                        // Otherwise each feature is tested against all four cases, so one entry
                        // can match more than one of them.
                        ASTFeature[] _ASTFeatures = (_list != null) ? _list.feature : null;
                        if (_list != null && _ASTFeatures != null && _ASTFeatures.Length > 0)
                        {
                            for (int i = 0; i < _ASTFeatures.Length; i++)
                            {
                                if (_ASTFeatures[i].fnu.Equals("call-fwd"))
                                {
                                    // The call-fwd entry and its state are stored whether or not
                                    // the engine is logged in. The feature is marked available on
                                    // the forwarding manager in every case.
                                    astCallFwdFeature = _ASTFeatures[i];
                                    forwardingOn = astCallFwdFeature.state;
                                    if (IsSparkEngineLoginSuccess && this.preferredDeviceMgr.GetPreferredProvider().ProviderInService)
                                    {
                                        // State "off" is reported at once. State "on" starts the
                                        // wait timer, whose expiry reports through
                                        // HandleCallForwardingEvent(false). Any other state, or
                                        // any state while not logged in or not in service, reports
                                        // nothing.
                                        if (forwardingOn.ToLower().Equals("off"))
                                        {
                                            HandleCallForwardingEvent(false);
                                        }
                                        else if (forwardingOn.ToLower().Equals("on"))
                                        {
                                            StartSetCallForwardingWaitingTimer();
                                        }
                                    }
                                    callForwardingManager.CallForwardingAvailable = true;
                                }
                                // The voice-mail number is whatever follows the first ten
                                // characters of the label: "voice-mail5000" gives "5000", which is
                                // then reduced to its diallable form. It is stored only when no
                                // voice-mail number is configured yet and the parsed number is not
                                // empty.
                                if (_ASTFeatures[i].label.Contains("voice-mail"))
                                {
                                    string voicemaildn = _ASTFeatures[i].label;
                                    Tel tmpTel = new TelString(new TelString(voicemaildn.Remove(0, "voice-mail".Length)).DiallableNumber);
                                    if (Tel.IsNullOrEmpty(myConfigurationDataManager.GetVoiceMailDN()) && !Tel.IsNullOrEmpty(tmpTel))
                                    {
                                        myConfigurationDataManager.SetVoiceMailDN(tmpTel);
                                    }
                                }
                                // EC500 entries are used only when the admin setting enables the
                                // feature. The stored state is then reported through
                                // HandleEC500Event.
                                if (myConfigurationDataManager.AdminEnableEC500Feature && _ASTFeatures[i].fnu.Equals("ec500"))
                                {
                                    astEC500Feature = _ASTFeatures[i];
                                    ec500On = astEC500Feature.state;
                                    HandleEC500Event();
                                }
                                // Each extend-call entry is handed over one at a time, so the last
                                // one in the list is the one kept.
                                if (_ASTFeatures[i].fnu.Equals("extnd-call"))
                                {
                                    HandleExtendCallASTFeature(_ASTFeatures[i]);
                                }
                            }
                        }
                    }

                    if (parsedMessage is GetAudioDevicesResponse)
                    {
                        GetAudioDevicesResponse audioDeviceResp = (GetAudioDevicesResponse)parsedMessage;
                        // A failed device query is ignored, so the previous lists stay in place.
                        if (audioDeviceResp.statusCode == 0)
                        {
                            BuildGetAudioDevicesResponse(audioDeviceResp);
                        }
                    }

                    if (parsedMessage is SetAudioDevicesResponse)
                    {
                        SetAudioDevicesResponse setAudioDeviceResp = (SetAudioDevicesResponse)parsedMessage;
                        BuildSetAudioDevicesResponse(setAudioDeviceResp);
                    }

                    // The volume set and get responses form one if/else pair, so a message that
                    // matches the first is not tested against the second.
                    if (parsedMessage is SetVolumeResponse)
                    {
                        SetVolumeResponse setVolResp = (SetVolumeResponse)parsedMessage;
                        BuildSetVolumeResponse(setVolResp);
                    }
                    else if (parsedMessage is GetVolumeResponse)
                    {
                        GetVolumeResponse getVolResp = (GetVolumeResponse)parsedMessage;
                        BuildGetVolumeResponse(getVolResp);
                    }

                    if (parsedMessage is MuteStateEvent)
                    {
                        MuteStateEvent muteStateEventInfo = (MuteStateEvent)parsedMessage;
                        // Audio mute follows the engine only when the event specifies it. Video
                        // mute is forwarded only for a non-negative connection id with the video
                        // flag specified.
                        if (audioEventHandler != null && muteStateEventInfo.audioMutedSpecified)
                        {
                            audioEventHandler.AudioMuted = muteStateEventInfo.audioMuted;
                        }

                        if (videoEventHandler != null && muteStateEventInfo.connectionId >= 0 && muteStateEventInfo.videoMutedSpecified)
                        {
                            videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.VideoMuteEventArgs(muteStateEventInfo.connectionId, 
                                                                    muteStateEventInfo.sessionId, muteStateEventInfo.videoMuted));
                        }
                    }

                    // USB device has been either pulled out or plus into the port, notify app.
                    if (parsedMessage is USBDeviceChangeEvent)
                    {
                        USBDeviceChangeEvent usbDeviceChangeEventInfo = (USBDeviceChangeEvent)parsedMessage;
                        MediaType.TYPE[] mediaTypesChanged = usbDeviceChangeEventInfo.mediaTypesChanged;
                        // Only an added or removed audio device triggers a new device query. The
                        // change type is kept in deviceTypeOfChange because
                        // BuildGetAudioDevicesResponse reads it when the query's answer arrives.
                        // The loop stops after the first request.
                        if (mediaTypesChanged != null)
                        {
                            foreach (MediaType.TYPE mediaTypeChanged in mediaTypesChanged)
                            {
                                if (mediaTypeChanged.Equals(MediaType.TYPE.AUDIO))   // only get device list when audio device has changed
                                {
                                    if (usbDeviceChangeEventInfo.typeOfChange.Equals(USBDeviceChange.TYPE.REMOVE) || usbDeviceChangeEventInfo.typeOfChange.Equals(USBDeviceChange.TYPE.ADDED))
                                    {
                                        // Part of fix for no available usb audio devices
                                        deviceTypeOfChange = usbDeviceChangeEventInfo.typeOfChange;
                                        xmlProxy.BuildGetAudioDevicesRequest();
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (parsedMessage is DeviceMuteStatusEvent)
                    {
                        DeviceMuteStatusEvent muteEvent = parsedMessage as DeviceMuteStatusEvent;

                        // Forwarded only while a call event handler is attached. The playback mute
                        // flag goes to the audio manager.
                        if (callEventHandler != null)
                        {
                            audioEventHandler.HandleAudioEvent(new AudioSettingEventArgs("DeviceMuteStatusEvent", "playback", muteEvent.isPlaybackMuted));
                        }
                    }

                    if (parsedMessage is AudioDeviceSelectionEvent)
                    {
                        AudioDeviceSelectionEvent audioDeviceSelectionChanged = (AudioDeviceSelectionEvent)parsedMessage;
                        // The popup is built first. AudioVolumCheck is then set on the audio
                        // manager for every selection event, even when no popup was shown.
                        HandleAudioDeviceSelectionChangedEvent(audioDeviceSelectionChanged);
                        audioEventHandler.AudioVolumCheck = true;
                    }

                    if (parsedMessage is MuteMediaResponse)
                    {
                        MuteMediaResponse muteResp = (MuteMediaResponse)parsedMessage;
                        // The response counts as success only when its status is 0 and the audio
                        // manager already shows muted. In every other case the mute flag is rolled
                        // back to false and an error dialog is shown.
                        if (muteResp.statusCode == 0 && audioEventHandler.AudioMuted)
                        {
                            if (callEventHandler != null)
                            {
                                audioEventHandler.HandleAudioEvent(new AudioSettingEventArgs("MuteMediaResponse", true));
                            }
                        }
                        else
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Mute media failed due to reason = " + muteResp.reason);
                            audioEventHandler.AudioMuted = false;
                            ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_MuteMicrophoneFailure"), MessageBoxButton.OK);
                        }

                    }

                    if (parsedMessage is UnMuteMediaResponse)
                    {
                        UnMuteMediaResponse unMuteResp = (UnMuteMediaResponse)parsedMessage;
                        // This mirrors the mute case. Success needs status 0 and an unmuted audio
                        // manager, and any other outcome sets the flag back to muted and shows a
                        // dialog.
                        if (unMuteResp.statusCode == 0 && !audioEventHandler.AudioMuted)
                        {
                            if (callEventHandler != null)
                            {
                                audioEventHandler.HandleAudioEvent(new AudioSettingEventArgs("UnmuteMediaResponse", false));
                            }
                        }
                        else
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Mute media failed due to reason = " + unMuteResp.reason);
                            audioEventHandler.AudioMuted = true;
                            ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_UnmuteMicrophoneFailure"), MessageBoxButton.OK);
                        }
                    }

                    if (parsedMessage is SetLocalUserPresenceEvent)
                    {
                        SetLocalUserPresenceEvent presEvt = (SetLocalUserPresenceEvent)parsedMessage;
                        // Presence changes from the engine are ignored while a conversation is
                        // active. Otherwise busy or on-the-phone publishes a busy presence, and
                        // any other value restores the presence from before the call.
                        if (this.myConversationManager.ActiveConversation != null)
                        {
                            return;
                        }

                        if (presEvt.presence == PresenceState.TYPE.BUSY || presEvt.presence == PresenceState.TYPE.ONPHONECALL)
                        {
                            this.PresenceEventHandler.PublishPresenceBusyOnThePhone();
                        }
                        else
                        {
                            this.PresenceEventHandler.RestorePresenceToPreCallState();
                        }
                    }
                                        
                    if (parsedMessage is FailedEvent)
                    {
                        FailedEvent failedEvent;
                        StringStringDictionary tmpResult = new StringStringDictionary();
                        StringTelDictionary tmpTelResult = new StringTelDictionary();
                                         
                        failedEvent = (FailedEvent)parsedMessage;

                        //Failed event is going to be sent from 1XP for outgoing calls if in case it has UetcMap value  
                        //in statusCodeString attribute. The reason per the the below logic is that 1XC addin doesn't have a
                        //condition check and hence during normal call flow, StatusCode is 0 which would imply Failure
                        //for 1XC addin too which was not intended.
                        if (myResults.ContainsKey(failedEvent.connectionId.ToString()))
                        {
                            // A known connection is only marked "failed". An unknown one gets a
                            // new outgoing entry with an empty called party. No call event is
                            // raised in either case.
                            tmpResult = myResults[failedEvent.connectionId.ToString()];
                            tmpResult["State"] = "failed";
                        }
                        else
                        {
                            tmpResult["sessionid"] = failedEvent.connectionId.ToString();
                            tmpTelResult["calling"] = Tel.MyNumber;
                            tmpResult["callingName"] = myConfigurationDataManager.MyClientName;
                            tmpTelResult["called"] = Tel.EMPTY;
                            tmpResult["calledName"] = string.Empty;
                            tmpResult["State"] = "failed"; 
                            myResults.Add(tmpResult["sessionid"], tmpResult);
                            myTelResults.Add(tmpResult["sessionid"], tmpTelResult);
                        }
                    }

                    if (parsedMessage is LoginResponse)
                    {
                        // The received flag is set first and cleared only on the two resend paths
                        // below.
                        isLoginResponseReceived = true;
                        LoginResponse loginResponse = (LoginResponse)parsedMessage;
                        // Status 400 resends the login with the stored account and password and
                        // true as the third argument. Status 0 marks the engine login successful.
                        // Statuses 39, 403 and 21 each raise their own error flag, 401 is handled
                        // below, and any other code leaves all flags as they were.
                        if (loginResponse.statusCode == 400)
                        {
                            isLoginResponseReceived = false;
                            xmlProxy.BuildSendLoginRequest(AccountManager.Instance.GetUserAccount(), AccountManager.Instance.GetUserPassword(), true); 
                        }
                        else if (loginResponse.statusCode == 0)
                        {
                            isSparkEngineLoginSuccess = true;
                        }
                        else if(loginResponse.statusCode == 39)
                        {
                            isInvalidLoginCredentials = true;
                        }
                        else if( loginResponse.statusCode == 403)
                        {
                            isOutOfService = true;
                        }
                        else if(loginResponse.statusCode == 21)
                        {
                            isInternalError = true;
                        }
                        // this could only happen if the server is CS1000 SIP server
                        // need to fall back to Telecommuter mode
                        else if(loginResponse.statusCode == 401)
                        {
                            // in CS CM mode, the extension is already taken
                            if (loginModeSettings["LoginMode"] == 2)
                            {
                                // With LoginMode 2, which SetLoginMode gives for cm323sc and for
                                // unrecognised provider types, a 401 resends the login like a 400
                                // does. Any other mode sets isExtensionInUse.
                                isLoginResponseReceived = false;
                                xmlProxy.BuildSendLoginRequest(AccountManager.Instance.GetUserAccount(), AccountManager.Instance.GetUserPassword(), true);
                            }
                            else
                                isExtensionInUse = true;
                        }
                    }

                    if (parsedMessage is LogoffResponse)
                    {
                        LogoffResponse logoffResponse = (LogoffResponse)parsedMessage;
                        // A failed logoff leaves isLogoffSucceeded unchanged.
                        if (logoffResponse.statusCode == 0)
                        {
                            isLogoffSucceeded = true;
                        }
                    }

                    if (parsedMessage is ShutdownResponse)
                    {
                        ShutdownResponse shutdownResponse = (ShutdownResponse)parsedMessage;
                        // A successful shutdown also clears isSparkEngineLoginSuccess. From then
                        // on, session events pass the login gate only while the preferred provider
                        // is in service.
                        if (shutdownResponse.statusCode == 0)
                        {
                            isSparkEngineLoginSuccess = false;
                            isShutDownSucceeded = true;
                        }
                    }

                    if (parsedMessage is CreateConferenceResponse)
                    {
                        CreateConferenceResponse createConferenceResponse = (CreateConferenceResponse)parsedMessage;
                        // Conference responses treat any status above 0 as failure. A failed
                        // creation is reported with the conference id. A successful one records a
                        // "conferenceCreated" entry in myResults only, with no Tel map.
                        if (createConferenceResponse.statusCode > 0)
                        {
                            callEventHandler.HandleCallEvent(
                                        CreateConferenceEventArgs(
                                                                  createConferenceResponse.conferenceId.ToString(),
                                                                  null,
                                                                  "createConferenceFailed"));
                        } else {
                            if (!myResults.ContainsKey(createConferenceResponse.conferenceId.ToString()))
                            {
                                StringStringDictionary confResult = new StringStringDictionary();
                                confResult["State"] = "conferenceCreated";
                                myResults.Add(createConferenceResponse.conferenceId.ToString(), confResult);
                            }
                        }
                    }

                    if (parsedMessage is EndConferenceResponse)
                    {
                        EndConferenceResponse endConferenceResponse = (EndConferenceResponse)parsedMessage;
                        // A failed end is reported with neither a conference id nor a connection
                        // id.
                        if (endConferenceResponse.statusCode > 0)
                        {
                            callEventHandler.HandleCallEvent(
                                        CreateConferenceEventArgs(
                                                                  null,
                                                                  null,
                                                                  "endConferenceFailed"));
                        }
                    }

                    if (parsedMessage is ConferenceHoldResponse)
                    {
                        ConferenceHoldResponse conferenceHoldResponse = (ConferenceHoldResponse)parsedMessage;
                        if (conferenceHoldResponse.statusCode > 0)
                        {
                            // A failed hold, and the failed resume below, are reported with the
                            // conference id and their own state text. Successful responses are not
                            // reported here.
                            callEventHandler.HandleCallEvent(
                                        CreateConferenceEventArgs(
                                                                  conferenceHoldResponse.conferenceId.ToString(),
                                                                  null,
                                                                  "conferenceHoldFailed"));
                        }
                    }

                    if (parsedMessage is ConferenceResumeResponse)
                    {
                        ConferenceResumeResponse conferenceResumeResponse = (ConferenceResumeResponse)parsedMessage;
                        if (conferenceResumeResponse.statusCode > 0)
                        {
                            callEventHandler.HandleCallEvent(
                                        CreateConferenceEventArgs(
                                                                  conferenceResumeResponse.conferenceId.ToString(),
                                                                  null,
                                                                  "conferenceUnoldFailed"));
                        }
                    }

                    if (parsedMessage is ConferenceCreatedEvent)
                    {
                        ConferenceCreatedEvent conferenceCreatedEvent = (ConferenceCreatedEvent)parsedMessage;
                        // The created event adds an entry only if the create response has not
                        // already added one, and the event is reported in both cases.
                        if (!myResults.ContainsKey(conferenceCreatedEvent.conferenceId.ToString()))
                        {
                            StringStringDictionary confResult = new StringStringDictionary();
                            confResult["State"] = "conferenceCreated";
                            myResults.Add(conferenceCreatedEvent.conferenceId.ToString(), confResult);
                        }
                        callEventHandler.HandleCallEvent(
                                    CreateConferenceEventArgs(
                                                              conferenceCreatedEvent.conferenceId.ToString(),
                                                              null,
                                                              "conferenceCreated"));
                    }
                    if (parsedMessage is ConferenceEndedEvent)
                    {
                        ConferenceEndedEvent conferenceEndedEvent = (ConferenceEndedEvent)parsedMessage;
                        // An entry with "conferenceEnded" is added only when the id is unknown, so
                        // a known entry keeps its current state. The ended event is reported
                        // either way.
                        if (!myResults.ContainsKey(conferenceEndedEvent.conferenceId.ToString()))
                        {
                            StringStringDictionary confResult = new StringStringDictionary();
                            confResult["State"] = "conferenceEnded";
                            myResults.Add(conferenceEndedEvent.conferenceId.ToString(), confResult);
                        }
                        callEventHandler.HandleCallEvent(
                                    CreateConferenceEventArgs(
                                                              conferenceEndedEvent.conferenceId.ToString(),
                                                              null,
                                                              "conferenceEnded"));
                    }

                    if (parsedMessage is ConferenceHeldEvent)
                    {
                        ConferenceHeldEvent conferenceHeldEvent = (ConferenceHeldEvent)parsedMessage;
                        // Held and resumed conference events update the cached state through the
                        // shared myResult field when the id is known, and are reported in every
                        // case.
                        if (myResults.ContainsKey(conferenceHeldEvent.conferenceId.ToString()))
                        {
                            myResult = myResults[conferenceHeldEvent.conferenceId.ToString()];
                            myResult["State"] = "conferenceHeld";
                        }
                        callEventHandler.HandleCallEvent(
                                    CreateConferenceEventArgs(
                                                              conferenceHeldEvent.conferenceId.ToString(),
                                                              null,
                                                              "conferenceHeld"));
                    }

                    if (parsedMessage is ConferenceResumedEvent)
                    {
                        ConferenceResumedEvent conferenceResumedEvent = (ConferenceResumedEvent)parsedMessage;
                        if (myResults.ContainsKey(conferenceResumedEvent.conferenceId.ToString()))
                        {
                            myResult = myResults[conferenceResumedEvent.conferenceId.ToString()];
                            myResult["State"] = "conferenceUnheld";
                        }
                        callEventHandler.HandleCallEvent(
                                    CreateConferenceEventArgs(
                                                              conferenceResumedEvent.conferenceId.ToString(),
                                                              null,
                                                              "conferenceUnheld"));
                    }

                    if (parsedMessage is MoveSessionToConferenceResponse)
                    {
                        MoveSessionToConferenceResponse msession = (MoveSessionToConferenceResponse)parsedMessage;
                        // Here a status of 0 or below counts as success and is reported as
                        // "conferenceJoined". Failures are not reported.
                        if (msession.statusCode <= 0)
                        {
                            callEventHandler.HandleCallEvent(
                                        CreateConferenceEventArgs(
                                                                  msession.conferenceId.ToString(),
                                                                  msession.connectionId.ToString(),
                                                                  "conferenceJoined"));
                        }                        
                    }

					if (parsedMessage is GetEndpointInfoResponse)
					{
						GetEndpointInfoResponse resp = (GetEndpointInfoResponse)parsedMessage;
						// Only a successful response for a registered endpoint raises
						// LoginStatusUpdate. The delegate runs synchronously on the current
						// thread.
						if (resp.statusCode == 0)
						{
							if (resp.data.registered)
							{
								if (LoginStatusUpdateReceived != null)
								{
									LoginStatusUpdateReceived(this, new EventArgs());
								}
							}
						}
					}
                    if (parsedMessage is LoginStatusEvent)
                    {
                        LoginStatusEvent _event = (LoginStatusEvent)parsedMessage;
                        // Registration changes are acted on only after a successful engine login.
                        // Status 407 while unregistered hands over to the process manager and
                        // clears the login flag. Another non-zero status while unregistered raises
                        // LogoffStatusUpdate. A registered status 0 after an unexpected unregister
                        // asks for endpoint info.
                        if (isSparkEngineLoginSuccess)
                        {
                            this.IsEndpointRegistered = _event.registered;
                            if (!isEndpointRegistered && _event.statusCode == 407)
                            {
                                this.myOneXProcessManager.HandleOneXEngineForcedOut();
                                this.isSparkEngineLoginSuccess = false;
                            }
                            else if (!IsEndpointRegistered && _event.statusCode != 0)
                            {
                                if (LogoffStatusUpdateReceived != null)
                                {
                                    LogoffStatusUpdateReceived(this, new EventArgs());
                                }
                            }
                            else if (IsEndpointRegistered && _event.statusCode == 0 && isEndpointUnRegisteredUnexpected)
                            {
                                xmlProxy.BuildSendGetEndpointInfoRequest();
                            }
                        }
                    }
                    else if (parsedMessage is PressButtonResponse)
                    {
                        PressButtonResponse resp = (PressButtonResponse)parsedMessage;
                        // there is not notification to addin that DTMF is successfully
                        // sent via 1XP. When DTMF fails then a reason is set
                        if (resp.statusCode != 0)
                        {
                            Logger.UpdateLogFile("Sending DTMF failed due to reason" + resp.reason);
                        }
                    }

                    if (parsedMessage is LinkRecoveryProgressEvent)
					{
						LinkRecoveryProgressEvent linkRecoveryProgressEvent = (LinkRecoveryProgressEvent)parsedMessage;
                        // Recovery progress counts only for servers in the configured list. The
                        // test is a substring search over the whole server-list string, so the
                        // address must appear in it exactly as sent.
                        if(!AccountManager.Instance.GetServerList().Contains(linkRecoveryProgressEvent.serverAddr))
                        {
                            return;
                        }
						this.lastLinkRecoveryProgressStatusCode = linkRecoveryProgressEvent.statusCode;
					}

                    if (parsedMessage is DenySessionResponse)
                    {
                        DenySessionResponse denySesResp = (DenySessionResponse)parsedMessage;
                        if (denySesResp.statusCode != 0)
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Ingore incoming call failed. Reason " + denySesResp.reason + " Status " + denySesResp.statusCode);
                        }
                    }

                    if (parsedMessage is CallSessionInfoListResponse)
                    {
                        CallSessionInfoListResponse callSessionInfoListResponse = (CallSessionInfoListResponse)parsedMessage;
                        // Each call whose connectionState is -1 and whose id was registered
                        // through storeConnectIDForCallSessionInfoQuery is handed to
                        // CallSessionInformationListManger with that state. Other entries are
                        // ignored.
                        if (callSessionInfoListResponse.callList != null)
                        {
                            if (callSessionInfoListResponse.callList.Count<CallSessionInformation>() >= 1)
                            {
                                for (int i = 0; i < callSessionInfoListResponse.callList.Count<CallSessionInformation>(); i++)
                                {
                                    if (callSessionInfoListResponse.callList.ElementAt<CallSessionInformation>(i).connectionState == -1 &&
                                        callSessionInformationListManger.IsLookingForStateChangesOnThisConnectionId(callSessionInfoListResponse.callList.ElementAt<CallSessionInformation>(i).connectionId.ToString()))
                                    {
                                        callSessionInformationListManger.HandleEvent(callSessionInfoListResponse.callList.ElementAt<CallSessionInformation>(i).connectionId.ToString(), callSessionInfoListResponse.callList.ElementAt<CallSessionInformation>(i).connectionState);
                                    }
                                }
                            }
                        }
                    }
                    
                    if (parsedMessage is SessionDeniedEvent)
                    {
                        SessionDeniedEvent sessionDeniedEvent = (SessionDeniedEvent)parsedMessage;
                        // A denial with code 0 on a cached connection marks it "ignored" and
                        // reports it, and SessionEndedEvent later passes every "ignored" entry to
                        // IngoreCall. Other codes and unknown ids are ignored.
                        if (myResults.ContainsKey(sessionDeniedEvent.connectionId.ToString()))
                        {
                            if (sessionDeniedEvent.denialCode == 0)
                            {
                                myResult = myResults[sessionDeniedEvent.connectionId.ToString()];
                                myTelResult = myTelResults[sessionDeniedEvent.connectionId.ToString()];
                                myResult["State"] = "ignored";

                                callEventHandler.HandleCallEvent(
                                CreateCallEventArgs(
                                myTelResult["calling"],
                                myResult["callingName"],
                                myTelResult["called"],
                                myResult["calledName"],
                                myResult["sessionid"],
                                myResult["State"]));
                            }
                        }
                    }
                    else if (parsedMessage is SessionMediaActionResponse)
                    {
                        // The video messages in this else-if chain go to the video manager without
                        // a null check, so it has to be attached before any of them can arrive.
                        SessionMediaActionResponse smaResp = (SessionMediaActionResponse)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.SessionMediaActionResponse(smaResp.statusCode, smaResp.reason));
                    }
                    else if (parsedMessage is SessionMediaVideoActivityEvent)
                    {
                        SessionMediaVideoActivityEvent smEvt = (SessionMediaVideoActivityEvent)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.SessionMediaVideoActivityEventArgs(smEvt.connectionId, smEvt.sessionId,
                                                                                                smEvt.videoActive, smEvt.videoLocalMuted, smEvt.videoRemoteMuted));
                    }
                    else if (parsedMessage is SessionRemoteMuteEvent)
                    {
                        SessionRemoteMuteEvent srmEvt = (SessionRemoteMuteEvent)parsedMessage;
                        if (srmEvt.videoMutedSpecified)
                        {
                            videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.SessionRemoteMuteEventArgs(srmEvt.connectionId, srmEvt.sessionId, srmEvt.videoMuted));
                        }
                    }
                    else if (parsedMessage is VideoSignalingIdleEvent)
                    {
                        VideoSignalingIdleEvent vsiEvt = (VideoSignalingIdleEvent)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.VideoSignalingIdleEventArgs(vsiEvt.connectionId,
                                                                                            VideoIdleReason.GetNameFromType(vsiEvt.videoidleReason)));
                    }
                    else if (parsedMessage is VideoResolutionChangeEvent)
                    {
                        VideoResolutionChangeEvent vrc = (VideoResolutionChangeEvent)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.VideoResolutionChangeEventArgs(vrc.width, vrc.height, vrc.isRemote));
                    }
                    else if (parsedMessage is SetVideoWindowResponse)
                    {
                        SetVideoWindowResponse response = (SetVideoWindowResponse)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.SetVideoWindowResponse(response.statusCode, response.reason));
                    }
                    else if (parsedMessage is SetCameraAcquireModeResponse)
                    {
                        SetCameraAcquireModeResponse response = (SetCameraAcquireModeResponse)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.SetCameraAcquireModeResponse(response.statusCode, response.reason));
                    }
                    else if (parsedMessage is CameraSelectionChangeEvent)
                    {
                        CameraSelectionChangeEvent response = (CameraSelectionChangeEvent)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.CameraSelectEventArgs(response.acquireCameraMode, response.selectedCamera));
                    }
                    else if (parsedMessage is GetVideoCameraInfoResponse)
                    {
                        GetVideoCameraInfoResponse response = (GetVideoCameraInfoResponse)parsedMessage;
                        videoEventHandler.HandleSparkVideoEvent(VideoEventArgs.GetVideoCameraInfoResponseArgs(response.statusCode,
                                                                                      response.reason, response.selectedCamera, response.cameraList));
                    }
                    else if (parsedMessage is TransferSessionResponse)
                    {
                        TransferSessionResponse response = (TransferSessionResponse)parsedMessage;
                        if (response.statusCode != 0)
                        {
                            Logger.UpdateLogFile("SparkXMLEventHandler: Transfer Call failed due to reason = " + response.reason + " error code " + response.statusCode);
                            // The failure dialog is posted to the WPF dispatcher, so it runs on
                            // the UI thread with the main window as owner.
                            Dispatcher d = Application.Current.Dispatcher;
                            d.BeginInvoke(new Action(() =>
                            {
                                ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_TransferCallFailed"));
                            }), DispatcherPriority.Normal);
                        }
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // An exception inside a branch ends handling of this message. Changes already made
                // before it, such as an updated "State", stay in place.
                Logger.UpdateLogFile(LOGTAG + "Error parsing XML message: " + (parsedMessage != null ? parsedMessage.GetType().Name : "null") + " " + ex);
            }
        }

        /// <summary>
        /// Decides how an update for a cached, non-conference connection changes the stored party
        /// and state. The steps run in order: hand the event to a running delay, delay a
        /// one-character address, delay an address that grew by one character, report a connected
        /// call at once, or check the address against the account length and pass it to
        /// processCallEvent.
        /// </summary>
        private void ProcessSessionUpdateEvent(string myRemoteAddress, 
                                               StringStringDictionary myResult,
                                               StringTelDictionary myTelResult, 
                                               SessionUpdatedEvent sessionUpdatedEvent)
        {
            // The remote party is the called side unless IamCalledParty finds the local number
            // stored as called. In that case the caller fields are the ones updated.
            string toBeUpdated = "called";
            string toBeUpdatedDisplayName = "calledName";
            if (IamCalledParty(myResult["sessionid"]))
            {
                toBeUpdated = "calling";
                toBeUpdatedDisplayName = "callingName";
            }

            string userAccount = AccountManager.Instance.GetUserAccount();

            Tel remotePartyAddress = new TelString(sessionUpdatedEvent.remoteAddress);

            if (delayedEventManager.IsDelayingEventsForThisConnectionId(sessionUpdatedEvent.connectionId.ToString()))
            {
                delayedEventManager.HandleEvent(sessionUpdatedEvent.connectionId.ToString(), sessionUpdatedEvent);
                return;
            }

            // A remote address of a single character goes to DelayEvent with 1000 instead of being
            // shown.
            if (sessionUpdatedEvent.remoteAddress.Length == 1)
            {
                delayedEventManager.DelayEvent(sessionUpdatedEvent.connectionId.ToString(), sessionUpdatedEvent, 1000);
                return;
            }

            // If the new address equals the stored one but its original text is exactly one
            // character longer, for example a stored length of 4 and a new length of 5, the longer
            // form is stored and the event delayed. A stored unknown number skips this test.
            if (!Tel.UNKNOWNNUMBERTEL.Equals(myTelResult[toBeUpdated])
                && remotePartyAddress.Equals(myTelResult[toBeUpdated])
                && (remotePartyAddress.OriginalLength - myTelResult[toBeUpdated].OriginalLength == 1))
            {
                myTelResult[toBeUpdated] = remotePartyAddress;
                delayedEventManager.DelayEvent(sessionUpdatedEvent.connectionId.ToString(), sessionUpdatedEvent, 1000);
                return;
            }

            if (myResult["State"] == "connected")
            {
                // For a connected outgoing call, an address shorter than the extension length is
                // shown as the unknown number. Incoming calls and longer addresses store the new
                // address, and the update is reported at once.
                if (!IamCalledParty(myResult["sessionid"]) && remotePartyAddress.LengthLessThanExtentionLength)
                {
                    myTelResult[toBeUpdated] = Tel.UNKNOWNNUMBERTEL;
                }
                else
                {
                    myTelResult[toBeUpdated] = remotePartyAddress;
                }
                callEventHandler.HandleCallEvent(CreateCallEventArgs(myTelResult["calling"], myResult["callingName"], myTelResult["called"],
                    myResult["calledName"], myResult["sessionid"], myResult["State"]));
            }
            else
            {
                // For a call not yet connected, nothing happens unless both the remote address and
                // the user account are present.
                if (!Tel.IsNullOrEmpty(remotePartyAddress) && !String.IsNullOrEmpty(userAccount))
                {
                    // An address without a leading "+" that is at least as long as the account
                    // goes straight to processCallEvent.
                    if (!myRemoteAddress.StartsWith("+") &&
                        (myRemoteAddress.Length >= userAccount.Length))
                    {
                        processCallEvent(myResult, myTelResult, sessionUpdatedEvent, remotePartyAddress);
                        return;
                    }

                    // An address with "+" whose remaining characters are fewer than the account's
                    // is an invalid called party. With account "12345", "+123" leaves 3
                    // characters, fewer than 5, so it is stored, named, set to "makingcall" and
                    // reported with the invalid-called-party reason.
                    if (myRemoteAddress.StartsWith("+") &&
                       (myRemoteAddress.Remove(0, 1).Length < userAccount.Length))
                    {
                        myTelResult[toBeUpdated] = remotePartyAddress;
                        if (string.IsNullOrEmpty(sessionUpdatedEvent.remoteUserName))
                        {
                            myResult[toBeUpdatedDisplayName] = myTelResult[toBeUpdated].FriendlyName;
                        }
                        else
                        {
                            myResult[toBeUpdatedDisplayName] = sessionUpdatedEvent.remoteUserName;
                        }
                        myResult["State"] = "makingcall";
                        callEventHandler.HandleCallEvent(new CallEventArgs(myTelResult["calling"], myResult["callingName"], myTelResult["called"], myResult["calledName"],
            myResult["sessionid"], myResult["State"], ConversationStateReasonText.GetReasonText("String_InvalidCalledParty")));
                        return;
                    }
                    // Every other case also goes to processCallEvent, for example an address
                    // without "+" that is shorter than the account, or a "+" address at least as
                    // long as the account.
                    processCallEvent(myResult, myTelResult, sessionUpdatedEvent, remotePartyAddress);
                }
            }
        }

        //TOLL MODE LOGIN - SETTING THE LOGIN MODE
        // only for support 1XP migration from old 1XP with single settings to new dual settings
        public StringIntDictionary SetLoginMode(ProviderType providerType)
        {
            // The shared loginModeSettings is reused. Any previous "LoginMode" is removed before
            // the new value is added, and the same dictionary instance is returned every time.
            if (loginModeSettings.ContainsKey("LoginMode"))
            {
                loginModeSettings.Remove("LoginMode");
            }

            // The provider type text is matched case-insensitively: cm323 gives 1, cm323sc gives
            // 2, telecommuter gives 3, and any other type falls back to 2.
            switch (providerType.ToString().ToLower())
            {
                case "cm323":
                    loginModeSettings.Add("LoginMode", int.Parse("1"));
                    return loginModeSettings;

                case "cm323sc":
                    loginModeSettings.Add("LoginMode", int.Parse("2"));
                    return loginModeSettings;

                case "telecommuter":
                    loginModeSettings.Add("LoginMode", int.Parse("3"));
                    return loginModeSettings;

                default:
                    loginModeSettings.Add("LoginMode", int.Parse("2"));
                    return loginModeSettings;
            }
        }

        //StringIntDictionary with all values for disabling the embeded plugins ( Web Dial IE/FE and Outlook Integration)
        public StringIntDictionary DisableOneXCAddin(StringIntDictionary oneXCAddinSettings)
        {
            // Adds three keys with the value 0 to the caller's dictionary and returns that same
            // object.
            oneXCAddinSettings.Add("UserEnableWebDialIE", int.Parse("0"));
            oneXCAddinSettings.Add("UserEnableWebDialFirefox", int.Parse("0"));
            oneXCAddinSettings.Add("UserEnableOutlookIntegrator", int.Parse("0"));
            return oneXCAddinSettings;
        }

        //StringStringDictionary with all values for enable dialing rules
        public StringStringDictionary EnableDialingRules(StringStringDictionary oneXCCS1KSettings)
        {
            // Adds the name-mapped dialling-rules setting with "1" to the caller's dictionary and
            // returns it.
            SparkXMLSettingsNameMap settingsNameMap = new SparkXMLSettingsNameMap();
            oneXCCS1KSettings.Add(settingsNameMap.EnableDialingRules, "1");
            return oneXCCS1KSettings;
        }

        public void HandleCallForwardingEvent(bool isWait)
        {
            // Nothing is reported while no call event handler is attached, even though the event
            // goes to callForwardingManager. isWait only sets the flag passed with the "computer"
            // source.
            if (this.callEventHandler != null)
            {
                if (isWait)
                {
                    callForwardingManager.HandleCallForwardingEvent(new CallForwardingEventArgs("computer", true));
                }
                else
                {
                    callForwardingManager.HandleCallForwardingEvent(new CallForwardingEventArgs("computer", false));
                }
            }
        }

        public void HandleEC500Event()
        {
            // Always reports false for the "computer" source. The EC500 state itself stays in
            // ec500On and astEC500Feature.
            if (this.callEventHandler != null)
            {
                ec500Manager.HandleEC500Event(new EC500EventArgs("computer", false));
            }
        }

        public void HandleExtendCallEvent()
        {
            // Only writes the stored extend-call feature to the log, and does nothing without both
            // a call event handler and a stored feature.
            if (this.callEventHandler != null && ( AstExtendCallFeature != null ) )
            {
                Logger.UpdateLogFile(LOGTAG + "HandleExtendCallEvent : astExtendCallFeature.fnu: " + astExtendCallFeature.fnu + " astExtendCallFeature.state: " + astExtendCallFeature.state + " astExtendCallFeature.type: " + astExtendCallFeature.type);
            }
        }

        /// <summary>
        /// Maps each DeviceStatus to an AudioDeviceInfo, keeping the engine's order. A null list
        /// yields an empty AudioDeviceList and a log line naming resourceType.
        /// </summary>
        private AudioDeviceList BuildAudioDeviceList(string resourceType, DeviceStatus[] statusList)
        {
            AudioDeviceList list = new AudioDeviceList();

            if (statusList == null)
            {
                Logger.UpdateLogFile("SparkXMLEventHandler: BuildGetAudioDevicesResponse - no " + resourceType + " list");
            }
            else
            {
                List<AudioDeviceInfo> devices = new List<AudioDeviceInfo>();
                foreach (DeviceStatus status in statusList)
                {
                    devices.Add(new AudioDeviceInfo(status.type, status.guid, status.name,
                    status.state, status.preferred, status.volume, status.volumeSpecified, status.available));
                }
                list.SetDevices(devices);
            }
            return list;
        }
        
        
        /// <summary>
        /// Rebuilds all three device lists, reacts to the USB change stored in deviceTypeOfChange,
        /// and forwards the lists. When the provider is disabled it may also push the active
        /// devices back to the engine.
        /// </summary>
        private void BuildGetAudioDevicesResponse(GetAudioDevicesResponse response)
        {
            CreateRecordingDeviceListFromAudioResponse(response);
            CreatePlaybackDeviceListFromAudioResponse(response);
            CreateAlertingDeviceListFromAudioResponse(response);

            // A reaction needs at least one playback and one recording device in the new lists,
            // and both device counts must have moved in the same direction as the recorded USB
            // change.
            if (playback.DeviceCount > 0 && recording.DeviceCount > 0)
            {
                // the configured device was removed, end any active calls and notify the user
                if (deviceTypeOfChange.Equals(USBDeviceChange.TYPE.REMOVE) && playback.DeviceCountChange.Equals(AudioDeviceList.DeviceCountChangeType.DECREMENTED) && recording.DeviceCountChange.Equals(AudioDeviceList.DeviceCountChangeType.DECREMENTED))
                {
                    // A removal during a call ends every conversation that is in a call and posts
                    // a notice to the UI thread. Without a call, only a notice dialog is posted.
                    if (IsCallExist())
                    {
                        foreach (string id in GetConversationsInACall())
                        {
                            xmlProxy.BuildSendEndCallRequest(id);
                        }
                        Dispatcher d = Application.Current.Dispatcher;
                        d.BeginInvoke(new Action(() =>
                        {
                            ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_ConfiguredDeviceInACallNotAvailable"));
                        }), DispatcherPriority.Normal);
                    }
                    else
                    {
                        Dispatcher d = Application.Current.Dispatcher;
                        d.BeginInvoke(new Action(() =>
                        {
                            ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_ConfiguredDeviceNotAvailable"), MessageBoxButton.OK);
                        }), DispatcherPriority.Normal);
                    }
                }
                else if (deviceTypeOfChange.Equals(USBDeviceChange.TYPE.ADDED) && !IsCallExist() && playback.DeviceCountChange.Equals(AudioDeviceList.DeviceCountChangeType.INCREMENTED) && recording.DeviceCountChange.Equals(AudioDeviceList.DeviceCountChangeType.INCREMENTED))
                {
                    // An added device while no call exists, with both counts incremented, posts an
                    // availability notice.
                    Dispatcher d = Application.Current.Dispatcher;
                    d.BeginInvoke(new Action(() =>
                    {
                        ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_ConfiguredDeviceAvailable"), MessageBoxButton.OK);
                    }), DispatcherPriority.Normal);
                }
            }


            //part of fix for no available usb audio devices
            Logger.Debug(LOGTAG + "Number of available audio devices = " + this.NumAvailableAudioDevices);

            // The lists reach the audio manager only when the provider is enabled and a call event
            // handler is attached.
            if (this.callEventHandler != null && this.IsSparkProviderEnabled)
            {
                audioEventHandler.HandleAudioEvent(new AudioSettingEventArgs("GetAudioDevicesResponse", playback, recording, alerting, response.enableRingerDevice));
            }

			// With the provider disabled and any device present, the active playback and recording
			// devices are sent to the engine when the ringer device is off or ringing through a
			// second device is on. Nothing is sent during an add-in restart.
			if (!this.IsSparkProviderEnabled && (playback.DeviceCount + recording.DeviceCount) > 0)
			{
				if (!response.enableRingerDevice || response.enableRingViaSecondDevice)
				{
					Dictionary<AudioInterface.Type, AudioDeviceInfo> devices
						= new Dictionary<AudioInterface.Type, AudioDeviceInfo>();
					devices.Add(AudioInterface.Type.play, playback.ActiveDevice);
					devices.Add(AudioInterface.Type.record, recording.ActiveDevice);
					
					if (!isAddinRestart)
					{
						xmlProxy.BuildSetAudioDevicesRequest(devices, true, response.enableRingViaSecondDevice);
					}
				}
			}
        }

        /// <summary>
        /// The field is reset to an empty list first, so a missing playbackList never leaves the
        /// previous devices in place. Available devices are added to numAvailableAudioDevices.
        /// </summary>
        private void CreatePlaybackDeviceListFromAudioResponse(GetAudioDevicesResponse response)
        {
            playback = new AudioDeviceList();
            if (response.playbackList != null)
            {
                playback = this.BuildAudioDeviceList("playback", response.playbackList);
                this.numAvailableAudioDevices += playback.AvailableCount;
            }
            else
            {

                Logger.Debug(LOGTAG + "CreatePlaybackDeviceListFromAudioResponse : Playback device list is empty");
            }
        }

        /// <summary>
        /// Handles the microphone list the same way as the playback list. This list is built first
        /// in BuildGetAudioDevicesResponse.
        /// </summary>
        private void CreateRecordingDeviceListFromAudioResponse(GetAudioDevicesResponse response)
        {
            recording = new AudioDeviceList();
            if (response.microphoneList != null)
            {
                recording = this.BuildAudioDeviceList("microphone", response.microphoneList);
                this.numAvailableAudioDevices += recording.AvailableCount;
            }
            else
            {
                Logger.Debug(LOGTAG + "CreateRecordingDeviceListFromAudioResponse : Microphone device list is empty");
            }
        }

        /// <summary>
        /// The ringer list is not counted in numAvailableAudioDevices. The secondary-ringing flag
        /// is copied even when the ringer list is missing.
        /// </summary>
        private void CreateAlertingDeviceListFromAudioResponse(GetAudioDevicesResponse response)
        {
            alerting = new AudioDeviceList();
            if (response.ringerList != null)
            {
                alerting = this.BuildAudioDeviceList("ringer", response.ringerList);
            }
            else
            {
                Logger.Debug(LOGTAG + "CreateAlertingDeviceListFromAudioResponse : Ringer device list is empty");
            }
            alerting.IsSecondaryRingingDeviceEnabled = response.enableRingViaSecondDevice;
        }

        private void BuildSetAudioDevicesResponse(SetAudioDevicesResponse response)
        {
            // The status and reason go to the audio manager unchanged, whatever their values.
            audioEventHandler.HandleAudioEvent(new Framework.AudioSettingEventArgs("SetAudioDevicesResponse", response.statusCode, response.reason));
        }

        private void BuildSetVolumeResponse(SetVolumeResponse response)
        {
            // The proxy's stored mute and unmute request ids show which speaker action a
            // SetVolumeResponse answers. Any other id is treated as a plain volume change.
            if (response.requestId == xmlProxy.MuteSpeakerRequestId)
            {
                audioEventHandler.HandleAudioEvent(new Framework.AudioSettingEventArgs("MuteSpeakerResponse", response.statusCode, response.reason));
            }
            else if (response.requestId == xmlProxy.UnMuteSpeakerRequestId)
            {
                audioEventHandler.HandleAudioEvent(new Framework.AudioSettingEventArgs("UnMuteSpeakerResponse", response.statusCode, response.reason));
            }
            else
            {
                audioEventHandler.HandleAudioEvent(new Framework.AudioSettingEventArgs("SetVolumeResponse", response.statusCode, response.reason));
            }
        }

        private void BuildGetVolumeResponse(GetVolumeResponse response)
        {
            // A failed volume query, or any query while no call event handler is attached, is
            // dropped. The device type is sent by name.
            if (callEventHandler != null && response.statusCode == 0)
            {
                audioEventHandler.HandleAudioEvent(new Framework.AudioSettingEventArgs("GetVolumeResponse", AudioDeviceType.GetNameFromType(response.deviceType), response.volume));
            }
        }

        private void HandleAudioDeviceSelectionChangedEvent(AudioDeviceSelectionEvent eventInfo)
        {
            StringBuilder strBuilder = new StringBuilder();
            // The popup is shown only for an enabled, in-service active provider whose type is the
            // very ProviderType object returned for "cm323". The check uses reference equality.
            if (!(this.preferredDeviceMgr.ProviderEnabled && this.preferredDeviceMgr.ActiveProvider.ProviderInService && ReferenceEquals(this.preferredDeviceMgr.ActiveProvider.GetProviderType(), ProviderType.GetProviderType("cm323"))))
            {
                Logger.Debug(LOGTAG + "Provider not enabled/in service or not in CM323 mode, not presenting popup for AudioDeviceSelectionChanged event");
                return;
            }

            // Builds one message. The playback part names the new device or says none is active.
            if (eventInfo.activePlaybackChanged)
            {
                if (!string.IsNullOrEmpty(eventInfo.selectedPlaybackDevice))
                {
                    strBuilder.Append(myLanguageManager.GetDisplayText("String_PlayBackDeviceSwitched"));
                    strBuilder.AppendLine();
                    strBuilder.Append(eventInfo.selectedPlaybackDevice);
                }
                else
                {
                    strBuilder.Append(myLanguageManager.GetDisplayText("String_NoActivePlayBackDevice"));
                }
            }

            // The microphone part always starts with two line breaks, so when only the microphone
            // changed the text begins with empty lines.
            if (eventInfo.activeMicrophoneChanged)
            {
                strBuilder.AppendLine();
                strBuilder.AppendLine();

                if (!string.IsNullOrEmpty(eventInfo.selectedMicrophoneDevice))
                {
                    strBuilder.Append(myLanguageManager.GetDisplayText("String_MicrophoneDeviceSwitched"));
                    strBuilder.AppendLine();
                    strBuilder.Append(eventInfo.selectedMicrophoneDevice);
                }
                else
                {
                    strBuilder.Append(myLanguageManager.GetDisplayText("String_NoActiveMicrophoneDevice"));
                }
            }
            // Empty text means neither flag was set, and no dialog is shown. Otherwise the dialog
            // is posted to the UI thread.
            string inforText = strBuilder.ToString();
            if (!string.IsNullOrEmpty(inforText))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowErrorMsgDialog(inforText, MessageBoxButton.OK);
                }), DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Reports a cleanup state using each party's diallable number as its display name. A null
        /// reason selects the variant without a reason.
        /// </summary>
        public void HandleCleanUpCallEvent(Tel calling, Tel called, string sessionid, string state, ConversationStateReasonText reason)
        {
            if (reason == null)
            {
                callEventHandler.HandleCallEvent(
                CreateCallEventArgs(calling,
                   calling.DiallableNumber,
                   called,
                    called.DiallableNumber,
                    sessionid,
                    state));
            }
            else
            {
                callEventHandler.HandleCallEvent(
                CreateCallEventArgsWithReason(calling,
                    calling.DiallableNumber,
                    called,
                    called.DiallableNumber,
                    sessionid,
                    state,
                    reason));
            }
        }

        /// <summary>
        /// Finds the root element name, asks XMLMessageFactory for the matching message and
        /// deserializes the whole text into it. It returns null when the text has no '&lt;', when
        /// the name cannot be delimited, when the factory does not know the name, or when any step
        /// throws an exception other than OutOfMemoryException.
        /// </summary>
        public object GetObjectFromXML(string xmlStr)
        {
            try
            {
                int index = xmlStr.IndexOf('<');
                if (index == -1)
                {
                    return null;
                }

                // Skips processing instructions. In "<?xml version='1.0'?><LoginResponse
                // statusCode='0'>", the first '<' is followed by '?', so the search moves on to
                // the '<' of LoginResponse.
                while (xmlStr[index+1] == '?')
                {
                    index = xmlStr.IndexOf('<', index+1);
                }

                // The name ends at whichever of the first space or '>' comes first.
                // "<LoginResponse statusCode=..." stops at the space, while "<LogoffResponse>"
                // followed by spaced child content stops at the '>'.
                var endIndex = xmlStr.IndexOf(' ', index);
                if (endIndex == -1)
                {
                    endIndex = xmlStr.IndexOf('>', index);
                    if (endIndex == -1)
                    {
                        return null;
                    }
                }
                else
                {
                    // If ' ' which end the message name is subsequent to '>', it means that the
                    // xmlstr does not contain any child node. Then the endIndex becomes the index
                    // of '>'
                    int rightAngleIndex = xmlStr.IndexOf('>', index);
                    if (endIndex > rightAngleIndex)
                    {
                        endIndex = rightAngleIndex;
                    }
                }

                // The slice still starts with '<', which Replace removes, leaving for example
                // "LoginResponse" for the factory lookup.
                String messasgeName = xmlStr.Substring(index, endIndex - index);
                messasgeName = messasgeName.Replace("<", string.Empty);

                // A null from the factory falls through to the final return null.
                BaseMessage newMessage = messageFactory.CreateMessage(messasgeName);

                if (newMessage != null)
                {
                    newMessage.Deserialize(xmlStr);

                    return newMessage;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The failing text is logged in full, or as "null" when none was given.
                Logger.UpdateLogFile(LOGTAG+ "Error loading XML msg: " + ex + "\nxmlStr=" + ( xmlStr == null ? "null" : xmlStr ) ); 
            }
            return null;
        }

        private CallEventArgs CreateCallEventArgs(Tel calling, string callingName, Tel called, string calledName, string sessionID, String state)
        {
            CallEventArgs cea = new CallEventArgs(calling, callingName, called, calledName, sessionID, state);
            return cea;
        }

        private ConferenceEventArgs CreateConferenceEventArgs(string conferenceID, string sessionID, String state)
        {
            ConferenceEventArgs cea = new ConferenceEventArgs(conferenceID, sessionID, state);
            return cea;
        }

        private CallEventArgs CreateCallEventArgsWithReason(Tel calling, string callingName, Tel called, string calledName, string sessionID, String state, ConversationStateReasonText reason)
        {
            CallEventArgs cea = new CallEventArgs(calling, callingName, called, calledName, sessionID, state, reason);
            return cea;
        }

        // part of fix for reset after toll login.
        public void CleanupCachedCallData()
        {
            // Empties both caches, dropping call entries, pending make-call placeholders and
            // conference entries alike.
            myResults.Clear();
            myTelResults.Clear();
        }

		public void CleanupCachedCurrentCallData(string curSessionId)
		{
            // Removes one id from both maps. An id that is not cached changes nothing.
            myResults.Remove(curSessionId);
            myTelResults.Remove(curSessionId);
		}

        public void HoldActiveSessionsForAnswerFailed()
        {
            // Puts every cached entry whose state is "connected" on hold through the preferred
            // provider, using its "sessionid".
            if (myResults == null || myResults.Count < 1)
            {
                return;
            }

            foreach (StringStringDictionary result in myResults.Values)
            {
                if ("connected" == result["State"])
                {
                    preferredDeviceMgr.GetPreferredProvider().HoldCall(result["sessionid"]);
                }
            }
        }

        /// <summary>
        /// Fills in whichever party is still empty or unknown, checking the called side first. A
        /// missing called party becomes the remote address with "connecting". A missing caller
        /// becomes the remote address, or the unknown number when too short, with "alerting".
        /// </summary>
        private void processCallEvent(StringStringDictionary myResult, StringTelDictionary myTelResult, SessionUpdatedEvent sessionUpdatedEvent, Tel remotePartyAddress)
        {
            if (Tel.IsNullOrEmpty(myTelResult["called"]) || Tel.UNKNOWNNUMBERTEL.Equals(myTelResult["called"]))
                {
                    myTelResult["called"] = remotePartyAddress;
                    myResult["calledName"] = sessionUpdatedEvent.remoteUserName;
                    myResult["State"] = "connecting";
                    callEventHandler.HandleCallEvent(
                        CreateCallEventArgs(
                        myTelResult["calling"],
                        myResult["callingName"],
                        myTelResult["called"],
                        myResult["calledName"],
                        myResult["sessionid"],
                        myResult["State"]));
                }
                else if (Tel.IsNullOrEmpty(myTelResult["calling"]) || Tel.UNKNOWNNUMBERTEL.Equals(myTelResult["calling"]))
                {
                    if (remotePartyAddress.LengthLessThanExtentionLength)
                    {
                        myTelResult["calling"] = Tel.UNKNOWNNUMBERTEL;
                    }
                    else
                    {
                        myTelResult["calling"] = remotePartyAddress;
                    }
                    myResult["callingName"] = sessionUpdatedEvent.remoteUserName;
                    myResult["State"] = "alerting";
					callEventHandler.HandleCallEvent(
                                CreateCallEventArgs(
                                myTelResult["calling"],
                                myResult["callingName"],
                                myTelResult["called"],
                                myResult["calledName"],
                                myResult["sessionid"],
                                myResult["State"]));
                }
                else
                {
                    // make sure we have the correct address for the other party before all call events
                    CallEventArgs args = CreateCallEventArgs(myTelResult["calling"],
                        myResult["callingName"],
                        myTelResult["called"],
                        myResult["calledName"],
                        myResult["sessionid"],
                        myResult["State"]);
					args.IsRemoteSessionEstablished = sessionUpdatedEvent.remoteSession;
                    // With both parties known, the current state is reported again only for a
                    // remote session or a connected call. Any other update is dropped after its
                    // flag is copied into the unused args.
                    if (sessionUpdatedEvent.remoteSession || myResult["State"] == "connected")
                    {
                        callEventHandler.HandleCallEvent(args);
                    }
                }
            }
        
        /// <summary>
        /// Returns true as soon as any cached entry's "State" counts as in a call by
        /// AddinConversationState.isInACall. An empty cache gives false.
        /// </summary>
        private bool IsCallExist()
        {
            if (myResults == null || myResults.Count < 1)
            {
                return false;
            }

            foreach (StringStringDictionary result in myResults.Values)
            {
                if (AddinConversationState.isInACall(result["State"]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the non-empty "sessionid" of every entry that counts as in a call, so the
        /// caller can end each one. Entries without a session id are skipped.
        /// </summary>
        private IList<string> GetConversationsInACall()
        {
            IList<string> listOfIDs = new List<string>();
            if (IsCallExist())
            {
                foreach (StringStringDictionary result in myResults.Values)
                {
                    if (AddinConversationState.isInACall(result["State"]))
                    {
                        if (!string.IsNullOrEmpty(result["sessionid"]))
                        {
                            listOfIDs.Add(result["sessionid"]);
                        }
                    }
                }
            }
            return listOfIDs;
        }

        /// <summary>
        /// When the wait after an "on" forwarding state runs out, the state is reported with false
        /// and the timer stopped. System.Timers.Timer repeats by default, so without the Stop it
        /// would report again at every interval.
        /// </summary>
        void SetCallForwardingWaitingTimer_Tick(object sender, ElapsedEventArgs e)
        {
            HandleCallForwardingEvent(false);
            StopSetCallForwardingWaitingTimer();
        }

        /// <summary>
        /// Starting is skipped while the timer is already running, so repeated "on" states do not
        /// restart the countdown. Locking the timer object orders this with the stop.
        /// </summary>
        public void StartSetCallForwardingWaitingTimer()
        {
            lock (setCallForwardingWaitingTimer)
            {
                if (setCallForwardingWaitingTimer.Enabled == false)
                {
                    Logger.UpdateLogFile("Start set call forwarding waiting timer.");
                    setCallForwardingWaitingTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops only a running timer, under the same lock the start uses.
        /// </summary>
        public void StopSetCallForwardingWaitingTimer()
        {
            lock (setCallForwardingWaitingTimer)
            {
                if (setCallForwardingWaitingTimer.Enabled == true)
                {
                    Logger.UpdateLogFile("Stop call forwarding waiting timer.");
                    setCallForwardingWaitingTimer.Stop();
                }
            }
        }
		
        /// <summary>
        /// Shows a modal exclamation box with the configured title and blocks the calling thread
        /// until it is closed. The message is logged before it is shown, and again afterwards with
        /// the button that was pressed.
        /// </summary>
        private MessageBoxResult ShowErrorMsgDialog(string msg, MessageBoxButton buttonType)
        {
            string messageBoxText = msg;
            string caption = myConfigurationDataManager.MessageBoxTitle;
            MessageBoxButton button = buttonType;
            MessageBoxImage icon = MessageBoxImage.Exclamation;

            Logger.UpdateLogFile("SparkXMLEventHandler.ShowErrorMsgDialog. " + msg);
            MessageBoxResult result = MessageBox.Show(messageBoxText, caption, button, icon);
            Logger.UpdateLogFile("SparkXMLEventHandler.ShowErrorMsgDialog. " + result.ToString() + " " + msg);

            return result;
        }

        /// <summary>
        /// Variant with an owner window, used from dispatcher callbacks. It always offers OK and
        /// logs nothing.
        /// </summary>
        private void ShowErrorMsg(Window owner, string msg)
        {
            string messageBoxText = msg;
            string caption = myConfigurationDataManager.MessageBoxTitle;
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }

        //Make sure you will not end-open a call connection
        private bool IamCalledParty(string connectionId)
        {
            // True only when the cached Tel map has the local number as "called". A missing Tel
            // entry or key ends in false through the KeyNotFoundException catch.
            if (myResults.ContainsKey(connectionId))
            {
                try
                {
                    if (myTelResults[connectionId]["called"].Equals(Tel.MyNumber))
                    {
                        return true;
                    }
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }
            return false;
        }

        private void SetRemotePartyUnknown(ref StringStringDictionary myLocalResult, ref StringTelDictionary myLocalTelResult, string direction)
        {
            // Writes the unknown-number Tel under the given key, and the localized "Unknown" and
            // "Number" texts joined by a space under the key plus "Name"; for example "called"
            // fills "calledName".
            myLocalTelResult[direction] = Tel.UNKNOWNNUMBERTEL;
            myLocalResult[direction + "Name"] = myLanguageManager.GetDisplayText("String_Unknown") + " " + myLanguageManager.GetDisplayText("String_Number");
        }

        public void HandleDeferredAnswerCall(AcceptSessionRequest request)
        {
            // Only cached connections are deferred. If a delay is already running for the id, the
            // request is handed to it; otherwise a new delay starts with 7500.
            if (myResults.ContainsKey(request.connectionId.ToString()))
            {
                myResult = myResults[request.connectionId.ToString()];
				if (delayedEventManager.IsDelayingEventsForThisConnectionId(request.connectionId.ToString()))
				{
					Logger.Debug(LOGTAG + "Unexpected request to Defer AnswerCall. Session " + request.connectionId + " is already handling a deferred event");
					delayedEventManager.HandleEvent(request.connectionId.ToString(), request);
					return;
				}
                delayedEventManager.DelayEvent(request.connectionId.ToString(), request, 7500);
            }
        }

        public void DisplayErrorMsg(string msg)
        {
            // The argument is a text key, which the language manager translates before the popup
            // manager shows it.
            myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText(msg));
        }

        /// <summary>
        /// Setting this to true arms the one-shot video comparison in the GetSettingsResponse
        /// handling. It turns itself off after the next qualifying response.
        /// </summary>
        public bool CheckVideoRestart
        {
            get
            {
                return this.checkVideoRestart;
            }
            set
            {
                this.checkVideoRestart = value;
            }
        }

        /// <summary>
        /// Set by that comparison and by a CreateSessionResponse with status 5, and cleared only
        /// through this setter.
        /// </summary>
        public bool IsRestartRequired
        {
            get
            {
                return this.isRestartRequried;
            }
            set
            {
                this.isRestartRequried = value;
            }
        }

        /// <summary>
        /// Records an outgoing call before its CreateSessionResponse arrives: the local party as
        /// caller, the dialled Tel as called, and the state "makingcall", stored in both maps under
        /// "requestId" plus the number. Adding the same request id twice throws, because
        /// Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void AddActiveMakeCallRequest(int requestId, Tel called)
        {
            StringStringDictionary tmpResult = new StringStringDictionary();
            StringTelDictionary tmpTelResult = new StringTelDictionary();
            tmpResult["requestid"] = requestId.ToString();
            tmpTelResult["calling"] = Tel.MyNumber;
            tmpResult["callingName"] = myConfigurationDataManager.MyClientName;
            tmpTelResult["called"] = called;
            tmpResult["State"] = "makingcall";
            myResults.Add(ActiveCallRequestId(requestId), tmpResult);
            myTelResults.Add(ActiveCallRequestId(requestId), tmpTelResult);
        }

        private void RemoveActiveMakeCallRequest(int requestId)
        {
            myResults.Remove(ActiveCallRequestId(requestId));
            myTelResults.Remove(ActiveCallRequestId(requestId));
        }

        /// <summary>
        /// The "requestId" prefix keeps these keys apart from the plain numeric connection ids used
        /// for live sessions; for example 17 gives "requestId17".
        /// </summary>
        private static string ActiveCallRequestId(int requestId)
        {
            return "requestId" + requestId;
        }

        /// <summary>
        /// Enables the extend-call button for any extnd-call feature, but stores and logs the
        /// feature only when the admin setting allows extend call.
        /// </summary>
        private void HandleExtendCallASTFeature(ASTFeature ecFeature)
        {
            isExtendedCallButtonEnabled = true;

            if (myConfigurationDataManager.AdminEnableExtendCall)
            {
                Logger.UpdateLogFile("SparkXMLEventHandler: Storing Extend Call AST Feature packet" + ecFeature);
                astExtendCallFeature = ecFeature;
                HandleExtendCallEvent();
            }
        }
    }
}
