/*
 * Drives a local OneX engine process over a socket-based XML protocol and presents it to the rest
 * of the add-in as a call provider. Enable starts the engine, then calls
 * ConnectAndRegisterToOneXEngine over and over; each call advances one registration step.
 * Meanwhile OnMsgReceivedEvent passes engine replies to SparkXMLEventHandler and copies the client
 * id into the proxy. Enable and SwitchLoginModeOnSpark poll that handler's flags with sleeps and
 * deadlines, and CleanStatusCheck resets the proxy and handler flags so a later Enable starts
 * over. oneXServerInService gates most requests, and a failed send drops it and reports the
 * provider out of service to the conversation manager.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Windows;
using Framework;
using Application=System.Windows.Application;
using MessageBox=System.Windows.MessageBox;
using Timer=System.Timers.Timer;
using MessageBoxResult = System.Windows.MessageBoxResult;

#endregion

namespace OneXSparkXMLProvider
{
    public class OneXSparkXMLProvider : IProvider, IManageable
    {
        #region Private Properties

        private const string LOGTAG = "OneXSparkXMLProvider: ";
        /// <summary>
        /// Lower bound, in seconds, on the login wait in SwitchLoginModeOnSpark. That wait uses the
        /// larger of this value and OneXEnableTimeout, so a configured 60 s timeout becomes 100 s.
        /// </summary>
        private const int LoginTimeoutSeconds = 100;
        /// <summary>
        /// Number of internal-error replies tolerated during a mode-switch login. The first clears
        /// the error and resends the login; the second ends the wait loop.
        /// </summary>
        private const int NumLoginRetries = 2;
        /// <summary>
        /// Held only while Enable calls ConnectAndRegisterToOneXEngine, so registration passes
        /// taken under this lock run one at a time.
        /// </summary>
        private readonly object EnableLock = new object();
        /// <summary>
        /// Set when a login-mode settings request was sent successfully.
        /// ConnectAndRegisterToOneXEngine waits on it before expecting the mode response, and
        /// CleanStatusCheck clears it.
        /// </summary>
        private bool IsSetLoginModeRequestSent = false;
        /// <summary>
        /// Set once the add-in-disable settings request is sent. CleanStatusCheck does not clear
        /// it, so after the first success that registration step is skipped on later Enable runs of
        /// the same instance.
        /// </summary>
        private bool IsDisableOneXCAddinSent = false;
        /// <summary>
        /// True after a device-unavailable login switched to another mode. Enable then skips
        /// HandleActiveCallsOnRestart, and CompleteSparcLoginModeSwitch uses it to choose a
        /// fallback active type. IsValidLogin clears it at the start of each check.
        /// </summary>
        private bool resetProviderType;
        /// <summary>
        /// Local copy of the engine-assigned client id; -1 means not registered, and MakeCall
        /// treats that as out of service. OnMsgReceivedEvent sets it once per registration and
        /// CleanStatusCheck resets it.
        /// </summary>
        private int clientId = -1;
        /// <summary>
        /// Result of the last ConnectAndRegisterToOneXEngine pass; once true it ends Enable's
        /// registration loop.
        /// </summary>
        private bool isEngineRegistered;
        private Tel called;
        private SparkXMLEventHandler sparkEventHandler;

        private IPAddress serverIP;
        private IPAddress[] userIPAddresses;
        private int serverPort;

        private IConfigurationDataManager myConfigurationDataManager;
        private ILanguageManager myLanguageManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IConversationManager myConversationManager;
        private IUserOptionsPaneManager myUserOptionsPaneManager;
        private CommunicationsManager commManager = new CommunicationsManager();
        private SparkXMLProxy xmlProxy;
        private XMLHelper xmlHelper;
        private DiallingRules diallingRules;
        private CodecRules codecRules;
        private SecurityRules securityRules;
        private StringIntDictionary loginModeSettings = new StringIntDictionary();
        private StringStringDictionary teleCommuterNumberSettings = new StringStringDictionary();
        private List<string> supportedFunctions = new List<string>();
        /// <summary>
        /// False whenever the engine connection, registration or a request send has failed. Most
        /// feature methods send only while it is true, and ProviderInService returns it.
        /// </summary>
        private bool oneXServerInService;
        /// <summary>
        /// Start time shared by Enable, SwitchLoginModeOnSpark and RequestAudioDevices for their
        /// deadline loops. Each of them overwrites it when it starts its own wait.
        /// </summary>
        private DateTime retryTimer;
        private OneXProcessManager myOneXProcessManager;
        private IPopupManager myPopupManager;
        private IBootstrapper myBootstrapper;
        /// <summary>
        /// Length limit read from configuration and passed to the proxy with each dial request.
        /// </summary>
        private string pbxStationNumberMaxLength;
        /// <summary>
        /// Makes UserAccountMatchesWorkExtension run once per registration. It is set before the
        /// check and cleared by CleanStatusCheck.
        /// </summary>
        private bool checkedExtension = false;
        private string forwardedNumber = string.Empty;
        /// <summary>
        /// Set by EndCall while it un-holds a session before ending it. RetrieveCall waits on it
        /// for about 500 ms at most.
        /// </summary>
        private bool retrieveForEndCallInProgress;
        /// <summary>
        /// True when the next extension-in-use prompt should be shown. SwitchLoginModeOnSpark sets
        /// it, and SwitchOnExtensionInUse clears it after asking.
        /// </summary>
        private bool askExtensionInUse;
        /// <summary>
        /// The user's answer to the extension-in-use prompt, reused for the rest of one mode
        /// switch.
        /// </summary>
        private bool switchOnExtensionInUse;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads the engine address and port from configuration with IPAddress.Parse and
        /// Int32.Parse, which throw on malformed values, so construction fails before any engine
        /// work. The dialling, codec and security rule objects created here are passed to
        /// SparkXMLEventHandler; they are the same fields the settings methods later merge into.
        /// The message subscription is made once here, while the connection and login events are
        /// wired in Enable.
        /// </summary>
        public OneXSparkXMLProvider(ILanguageManager langMgr, PreferredDeviceManager prefDevMgr,
            IConfigurationDataManager configDataMgr, IConversationManager conversationMgr,
            IUserOptionsPaneManager userOptionsPaneMgr, OneXProcessManager oneXProcessManager,
            IPopupManager popupManager, IBootstrapper bootstrapper)
        {
            Logger.Debug(LOGTAG + "OneXSparkXMLProvider new instance.");
            myConfigurationDataManager = configDataMgr;

            serverIP = IPAddress.Parse(myConfigurationDataManager.OneXProviderIPAddress);
            serverPort = Int32.Parse(myConfigurationDataManager.OneXProviderPort);

            myConversationManager = conversationMgr;
            myOneXProcessManager = oneXProcessManager;
            myBootstrapper = bootstrapper;
            myLanguageManager = langMgr;
            myPreferredDeviceManager = prefDevMgr;
            myUserOptionsPaneManager = userOptionsPaneMgr;
            myPopupManager = popupManager;

            pbxStationNumberMaxLength = myConfigurationDataManager.GetPbxStationNumberMaxLength();

            xmlProxy = new SparkXMLProxy(commManager, myConfigurationDataManager);
            diallingRules = new DiallingRules(myConfigurationDataManager);
            // Tel.MyDiallingRules is a static member, so this assignment is seen by all code that
            // reads Tel's dialling rules.
            Tel.MyDiallingRules = diallingRules;
            codecRules = new CodecRules();
            securityRules = new SecurityRules();

            sparkEventHandler = new SparkXMLEventHandler(diallingRules, codecRules, securityRules, prefDevMgr,
                xmlProxy, myLanguageManager, myConfigurationDataManager, myUserOptionsPaneManager, myOneXProcessManager, myBootstrapper,
                myPopupManager);
            // Seeds the supported-function list from the configured active type before any login.
            // Enable replaces it with the preferred type once login succeeds.
            AddSupportedFunctions(GetProviderType());

            // Engine replies arrive through this handler for the life of the object; Disable does
            // not remove it.
            commManager.MsgReceivedEvent += OnMsgReceivedEvent;
            
            xmlHelper = XMLHelper.Instance(myConfigurationDataManager);
        }

        #endregion

        public void Initialize()
        {
        }

        #region IProvider implementation
        
        
        /// <summary>
        /// Maps the configured active type onto one of the three types this provider recognises.
        /// Any other value falls back to cm323.
        /// </summary>
        public ProviderType GetProviderType()
        {
            if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323sc"))
                return ProviderType.GetProviderType("cm323sc");
            if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323"))
                return ProviderType.GetProviderType("cm323");
            if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("telecommuter"))
                return ProviderType.GetProviderType("telecommuter");
            return ProviderType.GetProviderType("cm323");
        }

        /// <summary>
        /// Rebuilds the list from scratch on each call. Every type gets five call-control
        /// functions, and only cm323 adds Mute and speakervolumecontrol. For example, cm323sc or
        /// telecommuter yields five entries and cm323 yields seven.
        /// </summary>
        private void AddSupportedFunctions(ProviderType type)
        {
            Logger.Debug("OneXSparkXMLProvider: AddSupportedFunctions() with type : " + type.ToString());
            supportedFunctions.Clear();
            supportedFunctions.Add("answer");
            supportedFunctions.Add("disconnect");
            supportedFunctions.Add("hold");
            supportedFunctions.Add("retrieve");
            supportedFunctions.Add("generate_dtmf");

            if (type == ProviderType.GetProviderType("cm323"))
            {
                supportedFunctions.Add("Mute");
                supportedFunctions.Add("speakervolumecontrol");
            }
        }

        /// <summary>
        /// True only between a successful login and the next failure or Disable. A successful login
        /// here means Enable, CompleteSparcLoginModeSwitch or a re-registration event.
        /// </summary>
        public bool ProviderInService
        {
            get { return oneXServerInService; }
        }

        private bool isDifferentExtension = false;

        /// <summary>
        /// Always returns null; callers get no function map from this provider.
        /// </summary>
        public IDictionary<string, IList<string>> ExtractSupportedFunctionsFromResponse()
        {
            return null;
        }

        /// <summary>
        /// Captures the host's current address list as the baseline for IsIPAddressChanged. A
        /// lookup failure is logged and leaves the previous baseline in place; OutOfMemoryException
        /// is rethrown.
        /// </summary>
        public void SaveCurrentIPAddress()
        {
            try
            {
                String hostName = Dns.GetHostName();
                IPHostEntry myHost = Dns.GetHostEntry(hostName);
                userIPAddresses = myHost.AddressList;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(
                    LOGTAG + "Add-In application failed to save user IP address. Exception = ", ex);
            }
        }

        /// <summary>
        /// Compares the current host address list with the saved baseline element by element and in
        /// order, so the same addresses in a different order count as a change. A missing baseline
        /// or a lookup failure also reports a change, which sends Disable towards its network-wait
        /// path.
        /// </summary>
        public bool IsIPAddressChanged()
        {
            try
            {
                String hostName = Dns.GetHostName();
                IPHostEntry myHost = Dns.GetHostEntry(hostName);

                var addressList = myHost.AddressList;
                if (userIPAddresses != null && userIPAddresses.SequenceEqual(addressList))
                {
                    return false;
                }

                return true;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(
                    LOGTAG + "Add-In application failed to get user IP address. Exception = ", ex);
                return true;
            }
        }

        /// <summary>
        /// Polls commManager.IsConnected continuously, without sleeping, for up to 30 seconds. It
        /// returns true as soon as the socket is connected and false at the deadline.
        /// </summary>
        public bool NetworkInitialised()
        {
            var networkInitialisedStart = DateTime.Now;
            while ((DateTime.Now - networkInitialisedStart).TotalSeconds < 30)
            {
                if (commManager.IsConnected)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts the engine and blocks until it is registered and logged in, or until a failure,
        /// sign-out or timeout. It returns true only after service is restored. The stages are:
        /// start checks, an optional server list push, a registration loop bounded by
        /// OneXEnableTimeout minus 5 seconds, an optional extension-in-use prompt, an event wait
        /// bounded by the full timeout, then IsValidLogin. With a 60 s timeout, registration may
        /// run until 55 s and the event wait until 60 s after retryTimer.
        /// </summary>
        public bool Enable()
        {
            Logger.UpdateLogFile(LOGTAG + "Enable OneXSparkXMLProvider.");

            // These subscriptions are added on every call. Disable removes them, and
            // OnConnectionForciblyCloseEvent removes its own before it re-enters Enable.
            commManager.ConnectionClosedEvent += OnConnectionClosedEvent;
            commManager.ConnectionForciblyClosedEvent += OnConnectionForciblyCloseEvent;

            myOneXProcessManager.OneXForcedOutEvent += OnOneXForcedOutEvent;

            sparkEventHandler.LoginStatusUpdate += OnLoginStatusUpdate;
            sparkEventHandler.LogoffStatusUpdate += OnLogoffStatusUpdate;

            // Clears state left by an earlier run, so the waits below react only to replies from
            // this attempt.
            sparkEventHandler.IsShutDownSucceeded = false;
            sparkEventHandler.IsSparkProviderEnabled = false;
            enableError = ProviderEnableError.None;
            // Baseline for the IsIPAddressChanged checks in Disable.
            SaveCurrentIPAddress();


            // Signed-out checks recur before each long step and inside each wait loop, so a
            // sign-out ends Enable promptly with false.
            if (myPreferredDeviceManager.IsCommunicatorSignedOut)
            {
                Logger.Debug(
                    LOGTAG +
                    "The add-in is SignedOut at the beginning of the Enable.");
                return false;
            }

            // When the engine should not be started, the add-in is marked to stop and a modal
            // error is shown. Dispatcher.Invoke runs the dialog on the UI thread and blocks this
            // thread until the delegate returns.
            if (!myOneXProcessManager.ShouldStartOneXEngine())
            {
                {
                    myBootstrapper.ApplicationNeedStop = true;
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow,
                            myLanguageManager.GetDisplayText("String_OneXAlreadyRunning"),
                            MessageBoxButton.OK);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                    Logger.UpdateLogFile(LOGTAG + "OneXEngine already running");
                    return false;
                }
            }

            xmlHelper.OneXConfigured();

            diallingRules.HasPatternMatch(myConfigurationDataManager);

            // Failure_OneXProcess selects a different message from plain Failure; other return
            // codes continue. The error path is skipped if the user signed out in the meantime,
            // and the next check then returns false.
            var start = myOneXProcessManager.StartOneXEngine();
            if (start == OneXProcessManager.ReturnCode.Failure ||
                start == OneXProcessManager.ReturnCode.Failure_OneXProcess)
            {
                if (!myPreferredDeviceManager.IsCommunicatorSignedOut)
                {
                    {
                        myBootstrapper.ApplicationNeedStop = true;

                        string errorMessageString;
                        if (start == OneXProcessManager.ReturnCode.Failure_OneXProcess)
                        {
                            errorMessageString = "String_OneXRunningForOtherUsers";
                        }
                        else
                        {
                            errorMessageString = "String_ModeIsNotAvailable";
                        }
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow,
                                myLanguageManager.GetDisplayText(errorMessageString),
                                MessageBoxButton.OK);
                        }, System.Windows.Threading.DispatcherPriority.Send);
                        Logger.UpdateLogFile(LOGTAG + "Enable cannot start oneXEngine. ");
                        return false;
                    }
                }
            }

            if (myPreferredDeviceManager.IsCommunicatorSignedOut)
            {
                Logger.Debug(
                    LOGTAG +
                    "The add-in is SignedOut before setting retryTimer of the Enable.");
                return false;
            }

            // Start of the Enable deadline; both wait loops below measure against it.
            retryTimer = DateTime.Now;

            // The server list is pushed only when the engine is not yet configured and the user
            // has not edited the list. CS1000 systems also set the SIP domain and use the
            // controller list; other systems use the proxy server list.
            // ConnectAndRegisterToOneXEngine sends these pending updates in its UpdateServer step.
            if (!xmlHelper.OneXConfigured() && !AccountManager.Instance.UserUpdatedServerList)
            {
                string serverList = String.Empty;
                if (myConfigurationDataManager.SystemType == "CS1000")
                {
                    string domain = xmlHelper.SipDomain;
                    AccountManager.Instance.SetDomain(domain, true);
                    serverList = xmlHelper.SipControllerList;
                }
                else
                {
                    serverList = xmlHelper.SipProxyServerList;
                }
                
                AccountManager.Instance.SetServerList(serverList, true);
            }

            // Each pass runs one registration step, then sleeps 500 ms. The loop also stops early
            // on engine-reported conditions that more passes cannot change: bad credentials, out
            // of service, extension mismatch, extension in use, or zero audio devices.
            // NumAvailableAudioDevices is -1 after CleanStatusCheck, so only an explicit 0 stops
            // the loop.
            while (!isEngineRegistered &&
                   (DateTime.Now - retryTimer).TotalSeconds <= myConfigurationDataManager.OneXEnableTimeout - 5 &&
                   !sparkEventHandler.IsInvalidLoginCredentials && !sparkEventHandler.IsOutOfService &&
                   !IsDifferentExtension() && !sparkEventHandler.IsExtensionInUse &&
                   sparkEventHandler.NumAvailableAudioDevices != 0)
            {
                if (myPreferredDeviceManager.IsCommunicatorSignedOut)
                {
                    Logger.Debug(
                        LOGTAG +
                        "The add-in is SignedOut during engine registering of the Enable.");
                    return false;
                }
                lock (EnableLock)
                {
                    isEngineRegistered = ConnectAndRegisterToOneXEngine();
                }
                System.Threading.Thread.Sleep(500);
            }

            // A connection that never came up is reported to the user here, and Enable ends before
            // any login evaluation.
            if (!commManager.IsConnected)
            {
                Logger.UpdateLogFile(
                    "OneXSparkXMLProvider: Fail to reconnect to OneX Engine. Need to restart Add-in.");
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_OneXConnectionLost"));
                return false;
            }

            // If the engine refused the login because the extension is in use, the user chooses
            // whether to force it. Yes clears the flag and resends the login with force set. If at
            // most one second of the timeout remains, a 1 s sleep follows before the wait loop
            // below, whose deadline may then already have passed.
            if (sparkEventHandler.IsExtensionInUse)
            {
                var mbResult = myPopupManager.ShowErrorMsgDialog(null,
                    myLanguageManager.GetDisplayText("String_ExtensionInUseSwitch"), MessageBoxButton.YesNo);
                if (mbResult == MessageBoxResult.Yes)
                {
                    sparkEventHandler.IsExtensionInUse = false;
                    RequestLogin(true);

                    TimeSpan timeSinceEnableStarted = DateTime.Now - retryTimer;

                    if (timeSinceEnableStarted.TotalSeconds >= myConfigurationDataManager.OneXEnableTimeout - 1)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }

            // Waits in 200 ms steps for the endpoint registration event, up to the full timeout.
            // It ends early on the same failure conditions as the registration loop.
            while ((DateTime.Now - retryTimer).TotalSeconds <= myConfigurationDataManager.OneXEnableTimeout &&
                   !sparkEventHandler.IsInvalidLoginCredentials &&
                   !sparkEventHandler.IsOutOfService &&
                   !IsDifferentExtension() &&
                   !sparkEventHandler.IsExtensionInUse &&
                   sparkEventHandler.NumAvailableAudioDevices != 0 &&
                   !sparkEventHandler.IsEndpointRegistered)
            {
                if (myPreferredDeviceManager.IsCommunicatorSignedOut)
                {
                    Logger.Debug(
                        LOGTAG +
                        "The add-in is SignedOut during OneX event waiting of the Enable.");
                    return false;
                }
                System.Threading.Thread.Sleep(200);
            }

            // IsValidLogin may switch login modes itself through HandleDeviceUnavailableOnLogin
            // and still return true. In that case resetProviderType is set and the active-call
            // handling below is skipped.
            if (IsValidLogin() && !myPreferredDeviceManager.IsCommunicatorSignedOut)
            {
                oneXServerInService = true;

                sparkEventHandler.IsSparkProviderEnabled = true;

                Logger.Debug(LOGTAG + "Adding supported functions: " + myPreferredDeviceManager.PreferredProviderType);
                // The supported functions and the active type now follow the preferred type,
                // replacing the values the constructor took from configuration.
                AddSupportedFunctions(myPreferredDeviceManager.PreferredProviderType);
                myConfigurationDataManager.ActiveProviderType = myPreferredDeviceManager.PreferredProviderType;

                // May set CheckVideoRestart. The loop below then waits on that flag with no
                // deadline, polling every 200 ms and stopping early only on sign-out.
                SendOneXConfiguration();

                Boolean sentWhileLoop = true;

                while (sparkEventHandler.CheckVideoRestart)
                {
                    if (myPreferredDeviceManager.IsCommunicatorSignedOut)
                    {
                        Logger.Debug(
                            LOGTAG +
                            "The add-in is SignedOut during CheckVideoRestart.");
                        return false;
                    }
                    if (sentWhileLoop)
                    {
                        sentWhileLoop = false;
                        Logger.Debug(LOGTAG + "Waiting for One-X Engine response for restart check");
                    }
                    System.Threading.Thread.Sleep(200);
                }

                // Enable does not restart anything itself; it returns false after a 5 s pause.
                if (sparkEventHandler.IsRestartRequired)
                {
                    Logger.UpdateLogFile(
                        LOGTAG + "Configuration changes pushed to One-X Engine require a restart - Pausing prior to restart");
                    System.Threading.Thread.Sleep(5000);
                    Logger.UpdateLogFile(
                        LOGTAG + "Configuration changes pushed to One-X Engine require a restart - Restarting Now!");
                    return false;
                }
                
                if (myPreferredDeviceManager.IsCommunicatorSignedOut)
                {
                    Logger.Debug(
                        LOGTAG +
                        "The add-in is SignedOut after handling service provider restore of the Enable.");
                    return false;
                }
                myConversationManager.HandleServiceProviderRestore();

                if (!resetProviderType)
                {
                    myConversationManager.HandleActiveCallsOnRestart();
                }
                return true;
            }

            // Reached on every failed login; only an engine internal error adds a dialog here.
            if (sparkEventHandler.IsInternalError)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow,
                        myLanguageManager.GetDisplayText("String_InternalError"),
                        MessageBoxButton.OK);
                }, System.Windows.Threading.DispatcherPriority.Send);
            }

            return false;
        }

        /// <summary>
        /// Unhooks the events, then shuts the engine down in three phases timed from one start:
        /// pending server updates until 30 s, sending the shutdown request until 50 s, and waiting
        /// for its confirmation until 70 s. Early exits cover an engine that is already disabled, a
        /// lost connection on an unchanged network, and a changed address whose network does not
        /// come back within 30 s. Every path runs CleanStatusCheck, except a rethrown
        /// OutOfMemoryException. False means the engine was killed or an exception occurred.
        /// </summary>
        public bool Disable()
        {
            var timeSinceDisableStarted = DateTime.Now;
            bool returnStatus = true;

            if (commManager != null)
            {
                commManager.ConnectionClosedEvent -= OnConnectionClosedEvent;
                commManager.ConnectionForciblyClosedEvent -= OnConnectionForciblyCloseEvent;
            }

            if (myOneXProcessManager != null)
            {
                myOneXProcessManager.OneXForcedOutEvent -= OnOneXForcedOutEvent;
            }

            if (sparkEventHandler != null)
            {
                sparkEventHandler.LoginStatusUpdate -= OnLoginStatusUpdate;
                sparkEventHandler.LogoffStatusUpdate -= OnLogoffStatusUpdate;
            }

            // Cleared first, so a failed SetAccountSettings during the update loop below returns
            // false without raising the out-of-service notification.
            oneXServerInService = false;

            try
            {
                if (myOneXProcessManager.Disabled())
                {
                    Logger.Debug(LOGTAG + " Disable called but not OneX disabled");
                    commManager.Close();
                    CleanStatusCheck();
                    return returnStatus;
                }

                // IsIPAddressChanged does a fresh DNS lookup on each call, so the checks here may
                // each see a different result.
                if (!commManager.IsConnected && !IsIPAddressChanged())
                {
                    Logger.Debug(LOGTAG + " Disable called but not connected");
                    commManager.Close();
                    CleanStatusCheck();
                    return returnStatus;
                }

                if (IsIPAddressChanged() && !NetworkInitialised())
                {
                    Logger.Debug(
                        LOGTAG + " Disable add-in. Reason: network not initialised after changing IP address");
                    commManager.Close();
                    CleanStatusCheck();
                    return returnStatus;
                }

                // Reset so the loop below can tell when this Disable's own settings request has
                // been sent and answered.
                xmlProxy.IsSetSettingRequestSent = false;
                sparkEventHandler.RcvSetSettingsRsp = false;

                // This loop does not sleep. Each pass sends the pending server updates once and
                // clears them once the settings response has arrived. The loop ends when
                // UpdateServer returns false or at 30 s.
                while ((DateTime.Now - timeSinceDisableStarted).TotalSeconds <= 30)
                {
                    if (!AccountManager.Instance.UpdateServer())
                    {
                        break;
                    }

                    if (!xmlProxy.IsSetSettingRequestSent)
                    {
                        SetAccountSettings(AccountManager.Instance.GetServerUpdates());
                    }
                    else if (sparkEventHandler.RcvSetSettingsRsp)
                    {
                        AccountManager.Instance.ClearServerUpdates();
                    }
                }

                // Resends until the proxy marks the shutdown request as sent or 50 s have passed.
                // On CS1000, a changed address adds a 5 s delay before each attempt.
                while ((DateTime.Now - timeSinceDisableStarted).TotalSeconds <= 50 &&
                       !xmlProxy.IsShutdownRequestSent)
                {
                    if (myConfigurationDataManager.SystemType == "CS1000" && IsIPAddressChanged())
                    {
                        System.Threading.Thread.Sleep((Int32)5000);
                    }
                    ShutdownEngine();
                    System.Threading.Thread.Sleep(50);
                }

                // Polls every 10 ms until 70 s for one of three outcomes: the shutdown
                // confirmation, a closed socket, or the engine process exiting. An exited engine
                // counts as success.
                while ((DateTime.Now - timeSinceDisableStarted).TotalSeconds <= 70)
                {
                    if (sparkEventHandler.IsShutDownSucceeded)
                    {
                        Logger.Debug(
                            LOGTAG + "sparkEventHandler shut down successfully.");
                        commManager.Close();
                        break;
                    }
                    if (!commManager.IsConnected)
                    {
                        Logger.Debug(
                            LOGTAG + "Socket closed before shutdown response received");
                        break;
                    }
                    if (myOneXProcessManager.Disabled())
                    {
                        Logger.Debug(
                            LOGTAG + "OneXEngine exited before shutdown response received");
                        // Let's pretend we got our shutdown response to avoid logging an error
                        sparkEventHandler.IsShutDownSucceeded = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(10);
                }

                // Without a confirmation, the socket is closed, the engine process is killed and
                // Disable reports false.
                if (!sparkEventHandler.IsShutDownSucceeded)
                {
                    returnStatus = false;
                    commManager.Close();
                    myOneXProcessManager.KillStaledEngineProcess();
                }
                else
                {
                    commManager.Close();
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(
                    LOGTAG + "Add-In application failed to deregister from OneX Engine. Error = ", ex);
                myOneXProcessManager.KillStaledEngineProcess();
                CleanStatusCheck();
                return false;
            }

            Logger.UpdateLogFile(LOGTAG + "Add-In application deregistered from OneX Engine.");
            CleanStatusCheck();

            Logger.Debug(LOGTAG + " Disable status = " + returnStatus);
            return returnStatus;
        }

        /// <summary>
        /// Judges the outcome of the last login attempt from handler flags and records the reason
        /// in this provider's state. When the engine did not report login success, the first
        /// matching cause wins, in this order: extension in use, extension mismatch, bad
        /// credentials, out of service, internal error, no audio devices. The out-of-service case
        /// may switch modes and succeed. The method then checks the link recovery codes and
        /// endpoint registration. Apart from the out-of-service path, true requires
        /// IsEndpointRegistered.
        /// </summary>
        private bool IsValidLogin()
        {

            // Cleared on each check; only HandleDeviceUnavailableOnLogin, called below, sets it
            // again.
            resetProviderType = false;

            if (!sparkEventHandler.IsSparkEngineLoginSuccess)
            {
                if (sparkEventHandler.IsExtensionInUse)
                {
                    Logger.UpdateLogFile(LOGTAG + "OneX Engine Login failure: Extension in use");
                    oneXServerInService = false;
                    enableError = ProviderEnableError.ExtensionInUse;
                    return false;
                }

                if (IsDifferentExtension())
                {
                    Logger.UpdateLogFile(LOGTAG + "OneX Engine Login failure: Extension/Work phone mismatch");
                    oneXServerInService = false;

                    return false;
                }

                if (sparkEventHandler.IsInvalidLoginCredentials)
                {
                    Logger.UpdateLogFile(LOGTAG + "OneX Engine Login failure: Invalid Login Credentials");
                    oneXServerInService = false;
                    // Exposed to callers through the public IsInvalidLoginCredentials property;
                    // IsValidLogin never clears it.
                    IsInvalidLoginCredentials = true;

                    return false;
                }

                if (sparkEventHandler.IsOutOfService)
                {
                    Logger.UpdateLogFile(LOGTAG + "OneX Engine Login failure: Out of Service");
                    // The switch attempted here runs SwitchLoginModeOnSpark, which calls
                    // IsValidLogin again for the new login.
                    return HandleDeviceUnavailableOnLogin();
                }

                if (sparkEventHandler.IsInternalError)
                {
                    Logger.UpdateLogFile(LOGTAG + "OneX Engine Login failure: OneX internal Error");
                    myBootstrapper.ApplicationNeedStop = true;
                    myBootstrapper.OneXEnginNeedStop = true;
                    return false;
                }

                if (sparkEventHandler.NumAvailableAudioDevices == 0)
                {
                    Logger.UpdateLogFile(LOGTAG + "OneX Engine Login failure: No Available Audio Devices");
                    oneXServerInService = false;
                    enableError = ProviderEnableError.NoAudioDevices;
                    myBootstrapper.ApplicationNeedStop = true;
                    myBootstrapper.OneXEnginNeedStop = true;
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow,
                            myLanguageManager.GetDisplayText("String_NoAudioDevice"),
                            MessageBoxButton.OK);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                    return false;
                }
            }


            // Applies only while a login request is outstanding, with no registration and no
            // response yet. Either of the two engine link-recovery codes checked here marks the
            // server unreachable and fails the login without the generic registration error below.
            if (xmlProxy.IsLoginRequestSent && !sparkEventHandler.IsEndpointRegistered
                && !sparkEventHandler.IsLoginResponseReceived)
            {
                if (sparkEventHandler.LastLinkRecoveryProgressStatusCode == 25 ||
                    sparkEventHandler.LastLinkRecoveryProgressStatusCode == 22)
                {
                    oneXServerInService = false;
                    ServerUnreachable = true;
                    return false;
                }
            }

            // The diagnostics go to the log file. On systems other than CS1000, the add-in and
            // engine are also flagged to stop and the user sees a modal error.
            if (!sparkEventHandler.IsEndpointRegistered)
            {
                var loginFailStr = new StringBuilder("Failed to register with OneX Engine. " +
                                                     "Status: commManager.IsConnected = " + commManager.IsConnected);
                loginFailStr.Append("\n\tisEngineRegistered = " + isEngineRegistered);
                loginFailStr.Append("\n\tClientId = " + sparkEventHandler.ClientId);
                loginFailStr.Append("\n\tMyExtension = " + AccountManager.Instance.GetUserAccount());
                loginFailStr.Append("\n\tIsEndpointRegistered = " + sparkEventHandler.IsEndpointRegistered);
                loginFailStr.Append("\n\tRcvGetSettingsRsp= " + sparkEventHandler.RcvGetSettingsRsp);

                Logger.UpdateLogFile(loginFailStr.ToString());

                oneXServerInService = false;
                if (myConfigurationDataManager.SystemType != "CS1000")
                {
                    myBootstrapper.ApplicationNeedStop = true;
                    myBootstrapper.OneXEnginNeedStop = true;
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow,
                            myLanguageManager.GetDisplayText("String_ModeIsNotAvailable"),
                            MessageBoxButton.OK);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses a fallback when the engine reports the device out of service. If both cm323 and
        /// cm323sc are configured, it switches to cm323. Otherwise, if telecommuter is configured
        /// and a number is selected, it switches to telecommuter. Otherwise it only reports the
        /// problem. It returns true only when a switch succeeded, and then sets resetProviderType.
        /// </summary>
        private bool HandleDeviceUnavailableOnLogin()
        {
            if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323")) &&
                myConfigurationDataManager.GetProviderTypes().Contains((ProviderType.GetProviderType("cm323sc"))))
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_DeviceOutOfService"));

                // With null, an empty number and isDeviceOutofService true, SwitchLoginModeOnSpark
                // selects cm323 login mode and checks for audio devices first.
                if (SwitchLoginModeOnSpark(true, null, Tel.EMPTY))
                {
                    //When switching from SIP to CM323, ensure the active conversations action stays backwards compatible
                    //with CM323/SIP mode so that once switched back to SIP, the correct state is retained.
                    resetProviderType = true;
                    return true;
                }
                else
                {
                    Logger.UpdateLogFile("Failed to switch to CM323 mode OR additional Login errors");
                    return false;
                }
            }

            if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("telecommuter")))
            {
                if (!AddinURI.IsNullOrEmpty(myPreferredDeviceManager.SelectedTelecommuterNumber))
                {
                    myPopupManager.ShowErrorMsg(
                        "Device is not available. It will switch back to Telecommuter mode.");
                    if (SwitchLoginModeOnSpark(true, ProviderType.GetProviderType("telecommuter"),
                        myPreferredDeviceManager.SelectedTelecommuterNumber))
                    {
                        resetProviderType = true;
                        return true;
                    }
                    else
                    {
                        Logger.UpdateLogFile(
                            "Failed to switch to Telecommuter mode OR additional Login errors");
                        return false;
                    }
                }
                else
                {
                    myPopupManager.ShowErrorMsg(
                        "Device is not available. Please configure your telecommuter number and sign into your telecommuter mode.");
                    return false;
                }
            }

            if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323sc")))
            {
                myPopupManager.ShowErrorMsg(
                    myLanguageManager.GetDisplayText("String_DeviceOutOfServiceForSharedModeOnly"));
                return false;
            }

            return false;
        }

        /// <summary>
        /// Checks the SIP account against the configured work number in two steps: a substring test
        /// after dropping the account's first character, then a full Tel comparison. For example,
        /// account "+4001" gives "4001", and a work number whose dialable form contains 4001 passes
        /// at once. Only a failed Tel comparison sets isDifferentExtension, which stops Enable's
        /// loops. An empty account returns false without setting it.
        /// </summary>
        private bool UserAccountMatchesWorkExtension()
        {
            string myAccount = AccountManager.Instance.GetUserAccount();
            if (!string.IsNullOrEmpty(myAccount))
            {
                string userExtension = myAccount.Substring(1, myAccount.Length - 1);
                if (!Tel.MyNumber.DiallableNumber.Contains(userExtension))
                {
                    Logger.UpdateLogFile(LOGTAG +
                                         "Extension is different from user's phone number. Phone number = " +
                                         Tel.MyNumber.Debug + " User account = " + myAccount);
                    Tel sipAccount = new TelString(myAccount);

                    Logger.UpdateLogFile(LOGTAG + "Normalized extension = " + sipAccount.Debug +
                                         " Normalized work number = " + Tel.MyNumber.Debug);
                    if (!sipAccount.Equals(Tel.MyNumber))
                    {
                        isDifferentExtension = true;
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the proxy and event handler to the pre-registration state: the proxy's
        /// sent-request flags, both client ids, the login and registration results, and the cached
        /// call data. NumAvailableAudioDevices goes to -1, which ConnectAndRegisterToOneXEngine
        /// reads as not yet known. It does not touch IsDisableOneXCAddinSent or
        /// isDifferentExtension.
        /// </summary>
        private void CleanStatusCheck()
        {
            xmlProxy.IsGetAudioDeviceSent = false;
            xmlProxy.IsGetEndpointInfoSent = false;
            xmlProxy.IsRegAppRequestSent = false;
            xmlProxy.IsShutdownRequestSent = false;
            xmlProxy.IsLogoffRequestSent = false;
            xmlProxy.IsLoginRequestSent = false;
            xmlProxy.IsGetSettingRequestSent = false;
            xmlProxy.IsSetSettingRequestSent = false;
            xmlProxy.IsSetCS1KSpecificSettingsSent = false;
            IsSetLoginModeRequestSent = false;
            isEngineRegistered = false;
            checkedExtension = false;
            // Both ids go to -1 together, so OnMsgReceivedEvent copies the next id the engine
            // assigns.
            xmlProxy.ClientId = -1;
            clientId = -1;
            sparkEventHandler.IsEndpointRegistered = false;
            sparkEventHandler.IsEndpointUnRegisteredUnexpected = false;
            sparkEventHandler.IsInternalError = false;
            sparkEventHandler.IsSparkEngineLoginSuccess = false;
            sparkEventHandler.SetloginModeRsp = false;
            sparkEventHandler.IsInvalidLoginCredentials = false;
            sparkEventHandler.LastLinkRecoveryProgressStatusCode = -1;
            sparkEventHandler.IsLogoffSucceeded = false;
            sparkEventHandler.RcvSetSettingsRsp = false;
            sparkEventHandler.RcvGetSettingsRsp = false;
            sparkEventHandler.SetloginModeRsp = false;
            sparkEventHandler.IsOutOfService = false;
            sparkEventHandler.IsExtensionInUse = false;
            sparkEventHandler.IsLoginResponseReceived = false;
            sparkEventHandler.IsSparkProviderEnabled = false;
            sparkEventHandler.NumAvailableAudioDevices = -1;
            sparkEventHandler.CleanupCachedCallData();
        }

        /// <summary>
        /// Logs each engine message, then lets SparkXMLEventHandler update its state from it.
        /// GetSettingsResponse bodies are logged only when OneXLogGetSettings is exactly "true".
        /// Failed LoginResponse messages go only to the debug log, which keeps those bodies out of
        /// the main log file.
        /// </summary>
        public void OnMsgReceivedEvent(object sender, CommunicationsManager.MsgReceivedEventArgs e)
        {
            if (!e.ReceivedMsg.Contains("GetSettingsResponse"))
            {
                if (e.ReceivedMsg.Contains("LoginResponse") && e.ReceivedMsg.Contains("failed"))
                {
                    Logger.Debug(LOGTAG + "RECEIVED: " + e.ReceivedMsg);
                }
                else
                {
                    Logger.UpdateLogFile(LOGTAG + "RECEIVED: " + e.ReceivedMsg);
                }
            }
            else if (myConfigurationDataManager.OneXLogGetSettings.Equals("true"))
            {
                Logger.Debug(LOGTAG + "RECEIVED: " + e.ReceivedMsg);
            }

            sparkEventHandler.HandleSparkXMLEvent(e);

            // The first client id other than -1 from the handler is copied into this class and the
            // proxy once per registration. Later ids are ignored until CleanStatusCheck resets
            // clientId.
            if (sparkEventHandler.ClientId != -1 && clientId == -1)
            {
                clientId = sparkEventHandler.ClientId;
                xmlProxy.ClientId = sparkEventHandler.ClientId;
            }
        }

        public void SetCallEventHandler(ICallEventHandler handler)
        {
            sparkEventHandler.CallEventHandler = handler;
        }

        public void SetAudioEventHandler(IAudioManager handler)
        {
            sparkEventHandler.AudioEventHandler = handler;
        }

        public void SetVideoEventHandler(IVideoManager handler)
        {
            sparkEventHandler.VideoEventHandler = handler;
        }

        public void SetSettingsEventHandler(SettingsManager handler)
        {
            sparkEventHandler.SettingEventHandler = handler;
        }

        /// <summary>
        /// Also resets the forwarded number on the new manager to empty.
        /// </summary>
        public void SetCallForwardingEventHandler(ICallForwardingManager handler)
        {
            sparkEventHandler.CallForwardingManager = handler;
            sparkEventHandler.CallForwardingManager.SparkForwardedNumber = Tel.EMPTY;
        }

        public IList<string> GetSupportedFunctions()
        {
            return supportedFunctions;
        }

        /// <summary>
        /// Acts only when the provider was in service, so a close during Disable or before login is
        /// only logged.
        /// </summary>
        private void OnConnectionClosedEvent(object sender, EventArgs args)
        {
            Logger.UpdateLogFile(LOGTAG + "--- Connection Closed ---");
            if (oneXServerInService)
            {
                oneXServerInService = false;
                CleanStatusCheck();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_OneXEngineNotAvailable"));
            }
        }

        /// <summary>
        /// Recovers a dropped connection on the calling thread. It clears state, reports out of
        /// service, shows a reconnecting message, ends engines started by others, waits with no
        /// time limit for the engine GUI process to exit, then runs Enable again. The handler
        /// unsubscribes itself first because Enable subscribes it again; without that, a second
        /// forced close would run this handler twice.
        /// </summary>
        private void OnConnectionForciblyCloseEvent(object sender, EventArgs args)
        {
            Logger.UpdateLogFile(LOGTAG + "--- Connection forcibly closed by the remote host ---");
            if (oneXServerInService)
            {
                oneXServerInService = false;
                CleanStatusCheck();
                myConversationManager.HandleServiceProviderOutofService();
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                {
                    myUserOptionsPaneManager.UpdateOptionPaneToInProgress(
                        myLanguageManager.GetDisplayText("String_ReconnectingToServiceProvider"), true);
                }));
                commManager.ConnectionForciblyClosedEvent -= OnConnectionForciblyCloseEvent;
                myOneXProcessManager.KillEngineStartedByOthers();

                while (myOneXProcessManager.IsOneXGUIProcessExisting())
                {
                    System.Threading.Thread.Sleep(50);
                }

                Enable();

                // The option pane is set to computer for cm323 and to phone for any other active
                // type.
                if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323"))
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate { myUserOptionsPaneManager.updateOptionPane("computer"); }));
                else
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate { myUserOptionsPaneManager.updateOptionPane("phone"); }));
            }
        }

        /// <summary>
        /// Pairs with OnLoginStatusUpdate through IsEndpointUnRegisteredUnexpected. An unexpected
        /// unregistration while in service, with no mode switch or shutdown in progress, sets the
        /// flag and drops service. Out-of-service handling is posted to the UI thread.
        /// </summary>
        public void OnLogoffStatusUpdate(object sender, EventArgs args)
        {
            if (oneXServerInService && !myPreferredDeviceManager.SwitchModeInProgress &&
                !xmlProxy.IsShutdownRequestSent)
            {
                Logger.UpdateLogFile(LOGTAG + "--- Onex engine is unregistered unexpectedly ---");
                sparkEventHandler.IsEndpointUnRegisteredUnexpected = true;
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        myConversationManager.HandleServiceProviderOutofService();
                    }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Restores service only when OnLogoffStatusUpdate has recorded an unexpected
        /// unregistration. The flag is cleared here, so one re-registration restores service once.
        /// </summary>
        public void OnLoginStatusUpdate(object sender, EventArgs args)
        {
            if (!oneXServerInService && !myPreferredDeviceManager.SwitchModeInProgress &&
                !xmlProxy.IsShutdownRequestSent && sparkEventHandler.IsEndpointUnRegisteredUnexpected)
            {
                Logger.UpdateLogFile(LOGTAG +
                                     "--- Onex engine is re-registered after unregistered unexpectedly ---");
                oneXServerInService = true;
                sparkEventHandler.IsEndpointUnRegisteredUnexpected = false;
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                {
                    myConversationManager.HandleServiceProviderRestore();
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Unlike the connection handlers, this clears cached call data and posts out-of-service
        /// handling whether or not the provider was in service.
        /// </summary>
        private void OnOneXForcedOutEvent(object sender, EventArgs args)
        {
            Logger.UpdateLogFile(LOGTAG + "--- One-X Engine was forced logged out. ---");

            if (oneXServerInService)
            {
                oneXServerInService = false;
            }
            sparkEventHandler.CleanupCachedCallData();
            
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                {
                    myConversationManager.HandleServiceProviderOutofService();
                }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion

        #region Provider functions

        /// <summary>
        /// A client id of -1 means the engine never registered this client, so the provider drops
        /// to out of service instead of sending. A request id of -1 from the proxy means the
        /// request was not sent, and the call is reported as failed. Otherwise the request id and
        /// the called number are handed to the event handler.
        /// </summary>
        public void MakeCall(Tel calling, Tel called)
        {
            this.called = called;
            if (clientId == -1)
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SparkMakeCallFailure"));
                return;
            }

            int requestId = xmlProxy.BuildSendMakeCallRequest(this.called.DiallableNumber, pbxStationNumberMaxLength);
            if (requestId == -1)
            {
                sparkEventHandler.HandleCleanUpCallEvent(calling, called, String.Empty, "failed",
                    ConversationStateReasonText.GetReasonText("String_MakeCallFailed"));
                sparkEventHandler.CleanupCachedCallData();
                return;
            }
            sparkEventHandler.AddActiveMakeCallRequest(requestId, this.called);
        }

        /// <summary>
        /// On non-CS1000 systems in cm323 or cm323sc mode, the handler first receives a deferred
        /// accept request carrying the connection id, with client and request ids of -1. The accept
        /// is then sent on every system. An empty or -1 session id, or a failed send, marks the
        /// session failed and shows an error.
        /// </summary>
        public void AnswerCall(String sessionid)
        {
            if (myConfigurationDataManager.SystemType != "CS1000")
            {
                if (myPreferredDeviceManager.ActiveProvider.GetProviderType() ==
                    ProviderType.GetProviderType("cm323") ||
                    myPreferredDeviceManager.ActiveProvider.GetProviderType() ==
                    ProviderType.GetProviderType("cm323sc"))
                {
                    AcceptSessionRequest ipphoneAcceptSessionRequest = new AcceptSessionRequest();
                    Int32 connId = Int32.Parse(sessionid);
                    ipphoneAcceptSessionRequest.clientId = -1;
                    ipphoneAcceptSessionRequest.requestId = -1;
                    ipphoneAcceptSessionRequest.connectionId = connId;
                    sparkEventHandler.HandleDeferredAnswerCall(ipphoneAcceptSessionRequest);
                }
            }
            // IsNullOrEmpty is checked first, so Int32.Parse sees only a non-empty id, and the
            // send is attempted only for ids other than -1.
            if (String.IsNullOrEmpty(sessionid) || Int32.Parse(sessionid) == -1 ||
                !xmlProxy.BuildSendAcceptSessionRequest(sessionid))
            {
                sparkEventHandler.HandleCleanUpCallEvent(null, null, sessionid, "failed", null);
                sparkEventHandler.CleanupCachedCallData();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_AnswerCallFailure"));
            }
        }

        public void SetEC500EventHandler(IEC500Manager handler)
        {
            sparkEventHandler.EC500Manager = handler;
        }

        public void JoinCall(String sessionid)
        {
            if (String.IsNullOrEmpty(sessionid) || Int32.Parse(sessionid) == -1 ||
                !xmlProxy.BuildSendJoinSessionRequest(sessionid))
            {
                sparkEventHandler.HandleCleanUpCallEvent(null, null, sessionid, "failed", null);
                sparkEventHandler.CleanupCachedCallData();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_JoinCallFailed"));
            }
        }

        /// <summary>
        /// A failure is only logged; no state changes.
        /// </summary>
        public void SetConferenceHeldStates(String confId, String state)
        {
            Boolean success = sparkEventHandler.SetMyConferenceToThisState(confId, state);
            if (success == false)
            {
                Logger.Debug("OneXSparkXMLProvider: Setting of Conference Held State failed.  Conference Id=" + confId +
                             ", State=" + state);
            }
        }

        /// <summary>
        /// On non-CS1000 systems, a held session is un-held before it is ended. RetrieveCall sends
        /// the unhold, then retrieveForEndCallInProgress is set so RetrieveCall calls for other
        /// sessions wait. The state is then polled 20 times at 100 ms, about 2 s at most. The flag
        /// is set after this method's own RetrieveCall, so that call is not delayed by it, and it
        /// is cleared at the end of each normal return.
        /// </summary>
        public void EndCall(String sessionid)
        {
            if (myConfigurationDataManager.SystemType != "CS1000")
            {
                if (sparkEventHandler.IsMyConnectionInThisState(sessionid, "held") == true)
                {
                    RetrieveCall(sessionid);
                    retrieveForEndCallInProgress = true;
                    sparkEventHandler.WaitForUnHoldSessionResponse(sessionid);
                    int count = 0;
                    while ((sparkEventHandler.IsMyConnectionInThisState(sessionid, "held") == true) &&
                           (count < 20))
                    {
                        count++;
                        Logger.Debug(
                            "OneXSparkXMLProvider: EndCall - Waiting for conversation to be unheld before sending End Call request");
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            // There is no empty check here, so sessionid must be numeric for Int32.Parse. An id of
            // -1 or a failed send marks the session failed.
            if (Int32.Parse(sessionid) == -1 || !xmlProxy.BuildSendEndCallRequest(sessionid))
            {
                sparkEventHandler.HandleCleanUpCallEvent(null, null, sessionid, "failed",
                    ConversationStateReasonText.GetReasonText("String_EndCallFailed"));

                sparkEventHandler.CleanupCachedCallData();
            }
            retrieveForEndCallInProgress = false;
        }

        /// <summary>
        /// On failure the source session is reported with state connected, and an error is shown.
        /// </summary>
        public void TransferCall(String fromSessionid, String toSessionid)
        {
            if (String.IsNullOrEmpty(fromSessionid) || Int32.Parse(fromSessionid) == -1 ||
                !xmlProxy.BuildSendTransferRequest(fromSessionid, toSessionid))
            {
                sparkEventHandler.HandleCleanUpCallEvent(null, null, fromSessionid, "connected", null);

                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_TransferCallFailed"));
            }
        }

        public void CreateConference()
        {
            if (!xmlProxy.BuildSendCreateConferenceRequest())
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_CreateConferenceCallFailed"));
            }
        }

        /// <summary>
        /// The session id is stored in the handler before the list request is sent; a failed send
        /// is only logged.
        /// </summary>
        public void GetCallSessionInformationList(String sessionid)
        {
            sparkEventHandler.storeConnectIDForCallSessionInfoQuery(sessionid);
            if (!xmlProxy.BuildSendCallSessionInfoListRequest())
            {
                Logger.Debug("OneXSparkXMLProvider: BuildSendCallSessionInfoListRequest failed. ");
            }
        }

        /// <summary>
        /// If the conference is held, a resume is sent first. The method then waits 50 ms plus up
        /// to 20 polls of 100 ms on the conference state before sending the end request. A failure
        /// shows an error without changing provider state.
        /// </summary>
        public void EndConference(String conferenceid, String sessionid)
        {
            if ((sparkEventHandler.IsMyConnectionInThisState(conferenceid, "conferenceHeld") == true) ||
                (sparkEventHandler.IsMyConnectionInThisState(conferenceid, "held") == true))
            {
                UnholdConference(conferenceid);
                sparkEventHandler.WaitForUnHoldSessionResponse(sessionid);
                System.Threading.Thread.Sleep(50);
                int count = 0;
                while ((sparkEventHandler.IsMyConnectionInThisState(conferenceid, "conferenceUnheld") ==
                        true) && (count < 20))
                {
                    count++;
                    Logger.Debug(
                        "OneXSparkXMLProvider: Waiting for conference to be unheld before sending End Conference request");
                    System.Threading.Thread.Sleep(100);
                }
            }
            if (!xmlProxy.BuildSendEndConferenceRequest(conferenceid))
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_EndConferenceFailed"));
            }
        }

        /// <summary>
        /// Same guard as the other session methods; a failure only shows an error and changes no
        /// state.
        /// </summary>
        public void JoinToConference(String sessionid, String conferenceid)
        {
            if (String.IsNullOrEmpty(sessionid) || Int32.Parse(sessionid) == -1 ||
                !xmlProxy.BuildSendMoveSessionToConferenceRequest(sessionid, conferenceid))
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_JoinConferenceFailed"));
            }
        }

        public void RemoveFromConference(String sessionid, String conferenceid)
        {
            if (String.IsNullOrEmpty(sessionid) || Int32.Parse(sessionid) == -1 ||
                !xmlProxy.BuildSendDropParticipantRequest(sessionid, conferenceid))
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_JoinConferenceFailed"));
            }
        }

        public void HoldConference(String conferenceid)
        {
            if (!xmlProxy.BuildSendConferenceHoldRequest(conferenceid))
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_HoldConferenceFailed"));
            }
        }

        public void UnholdConference(String conferenceid)
        {
            if (!xmlProxy.BuildSendConferenceResumeRequest(conferenceid))
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_UnholdConferenceFailed"));
            }
        }

        /// <summary>
        /// A failed hold reports the session as connected again and shows an error.
        /// </summary>
        public void HoldCall(String sessionid)
        {
            if (String.IsNullOrEmpty(sessionid) || Int32.Parse(sessionid) == -1 ||
                !xmlProxy.BuildSendHoldRequest(sessionid))
            {
                sparkEventHandler.HandleCleanUpCallEvent(null, null, sessionid, "connected", null);

                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_HoldCallFailure"));
            }
        }

        /// <summary>
        /// Waits while an EndCall elsewhere is un-holding its own session, sleeping 100 ms and
        /// counting down from 5. After five sleeps, about 500 ms, it clears the flag itself and
        /// goes on. A failed unhold reports the session as still held.
        /// </summary>
        public void RetrieveCall(String sessionid)
        {
            int retries = 5;
            
            while ( retrieveForEndCallInProgress)
            {
                //Wait for this to complete to prevent 1X Engine Error
                Logger.Debug(
                    "OneXSparkXMLProvider: RetrieveCall - Waiting for completion of EndCall request on other connection");
                System.Threading.Thread.Sleep(100);
                retries--;
                if (retries < 1)
                {
                    //Max 500mS, continue unhold to avoid stuck in held by other
                    retrieveForEndCallInProgress = false;
                }
            }
            if (String.IsNullOrEmpty(sessionid) || Int32.Parse(sessionid) == -1 ||
                !xmlProxy.BuildSendUnHoldRequest(sessionid))
            {
                sparkEventHandler.HandleCleanUpCallEvent(null, null, sessionid, "held", null);

                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_RetrieveCallFailure"));
            }
        }

        /// <summary>
        /// Uses TryParse, so a non-numeric id is logged as a failure instead of throwing.
        /// </summary>
        public void IngoreCall(String sessionid, int denialCode)
        {
            int sessionID;
            if (!Int32.TryParse(sessionid, out sessionID) || sessionID == -1 ||
                !xmlProxy.BuildSendDenyRequest(sessionid, denialCode))
            {
                Logger.UpdateLogFile("OneXSparkXMLProvider: .IngoreCall Failed ");
            }
        }

        /// <summary>
        /// Sends at most one shutdown request until CleanStatusCheck clears the proxy flag; Disable
        /// calls this repeatedly.
        /// </summary>
        public void ShutdownEngine()
        {
            if (!xmlProxy.IsShutdownRequestSent)
            {
                xmlProxy.BuildSendShutdownRequest();
            }
        }

        /// <summary>
        /// Returns true without sending when not in service. It returns false only when an
        /// in-service send fails, which also drops service and posts an error to the UI thread.
        /// </summary>
        public bool GetAudioDevices()
        {
            if (oneXServerInService)
            {
                if (!xmlProxy.BuildGetAudioDevicesRequest())
                {
                    oneXServerInService = false;
                    myConversationManager.HandleServiceProviderOutofService();
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_GetAudioDeviceFailure"));
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Nothing is sent when out of service. Only a failure while in service changes state.
        /// </summary>
        public void SetAudioDevices(Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices,
            bool ringerEnabled, bool ringerSecondarySpecified)
        {
            if (oneXServerInService &&
                !xmlProxy.BuildSetAudioDevicesRequest(audioDevices, ringerEnabled, ringerSecondarySpecified))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetAudioDeviceFailure"));
            }
        }

        public void SetAudioDeviceVolume(String deviceType, String deviceName, int volume, String deviceGUID)
        {
            if (oneXServerInService && !xmlProxy.BuildSetDeviceVolumeRequest(deviceType, deviceName, volume, deviceGUID))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                {
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetAudioDeviceVolumeFailure"));
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Sent regardless of service state; the result is ignored.
        /// </summary>
        public void GetAudioDeviceVolume(String deviceType, String deviceName)
        {
            xmlProxy.BuildGetDeviceVolumeRequest(deviceType, deviceName);
        }

        /// <summary>
        /// Does not check service state and never drops service on failure. Only the error message,
        /// chosen by isMuteRequest, is posted to the UI thread.
        /// </summary>
        public void MuteUnmuteSpeaker(String deviceType, String deviceName, int volume, bool isMuteRequest)
        {
            if (
                !xmlProxy.BuildMuteUnmuteSpeakerRequest(deviceType, deviceName,
                    volume, isMuteRequest))
            {
                if (isMuteRequest)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        myPopupManager.ShowErrorMsg(
                            myLanguageManager.GetDisplayText("String_MuteSpeakerFailure"));
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        myPopupManager.ShowErrorMsg(
                            myLanguageManager.GetDisplayText("String_UnMuteSpeakerFailure"));
                    }), System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
        }

        public void MuteMicrophone()
        {
            if (!xmlProxy.BuildSendMuteMicrophoneRquest())
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_MuteMicrophoneFailure"));
            }
        }

        public void UnmuteMicrophone()
        {
            if (!xmlProxy.BuildSendUnmuteMicrophoneRequest())
            {
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_UnmuteMicrophoneFailure"));
            }
        }

        public DiallingRules GetDiallingRules()
        {
            return diallingRules;
        }

        /// <summary>
        /// Sends the settings first. The local dialling rules are merged only after a successful
        /// send and only when they differ, and are then republished to Tel.
        /// </summary>
        public bool SetDialPlanSettings(DialPlanSettings dialPlanSettings)
        {
            StringStringDictionary dialPlanDictionary =
                dialPlanSettings.ToDictionary(new SparkXMLSettingsNameMap());
            bool success = SetAccountSettings(dialPlanDictionary);
            if (success && !diallingRules.Equals(dialPlanSettings.Rules))
            {
                diallingRules.Merge(dialPlanSettings.Rules);
                Tel.MyDiallingRules = diallingRules;
            }

            return success;
        }

        /// <summary>
        /// Both requests are sent even if the first fails, and each rule set is merged only when
        /// its own send succeeded. For example, a codec success with a security failure merges the
        /// codecs but returns false.
        /// </summary>
        public bool SetAdvancedSettings(AdvancedSetting advancedSettings)
        {
            StringStringDictionary codecDictionary =
                advancedSettings.CodecsToDictionary(new SparkXMLSettingsNameMap());
            StringStringDictionary securityRulesDictionary =
                advancedSettings.SecurityRulesToDictionary(new SparkXMLSettingsNameMap());
            bool codecSuccess = SetAccountSettings(codecDictionary);
            bool securitySuccess = SetAccountSettings(securityRulesDictionary);

            if (codecSuccess)
            {
                codecRules.Merge(advancedSettings.CodecRules);
            }

            if (securitySuccess)
            {
                securityRules.Merge(advancedSettings.SecurityRules);
            }

            if (!codecSuccess || !securitySuccess) return false;
            return true;
        }

        public CodecRules GetCodecRules()
        {
            return codecRules;
        }

        public SecurityRules GetSecurityRules()
        {
            return securityRules;
        }

        /// <summary>
        /// Logs the dictionary with the value replaced for any key that contains "Password" (a
        /// case-sensitive match). It then sends every pair as a string-valued parameter in one
        /// request. A send failure drops service and notifies only if the provider was in service;
        /// the result is false either way.
        /// </summary>
        public bool SetAccountSettings(StringStringDictionary dictionary)
        {
            Logger.UpdateLogFile("OneXSparkXMLProvider: SetAccountSettings:" +
                                  String.Join(",", dictionary.Select(
                                      pair => String.Format("{0}={1}",
                                          pair.Key.ToString(),
                                          pair.Key.ToString().Contains("Password")
                                              ? "(not displayed)"
                                              : pair.Value.ToString())).ToArray()));

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (var pair in dictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.stringValue = pair.Value;
                parameters.Add(parameter);
            }

            if (!xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray()))
            {
                if (oneXServerInService)
                {
                    oneXServerInService = false;
                    sparkEventHandler.CleanupCachedCallData();
                    myConversationManager.HandleServiceProviderOutofService();
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetSettingsFailure"));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only stores both number lists in configuration; nothing is sent to the engine. It
        /// returns true when at least one list is non-empty, so two empty lists give false.
        /// </summary>
        public bool SetTeleCommuterPhoneNumber(TeleCommuterSetting teleCommuterSetting)
        {
            myConfigurationDataManager.AvailableTelecommuterNumbers = teleCommuterSetting.AvailablePhoneNumbers;
            myConfigurationDataManager.PrepopulatedNumbers = teleCommuterSetting.PrepopulatedNumbers;

            return teleCommuterSetting.AvailablePhoneNumbers.Count > 0 ||
                   teleCommuterSetting.PrepopulatedNumbers.Count > 0;
        }

        /// <summary>
        /// The send result is recorded in IsSetLoginModeRequestSent, which
        /// ConnectAndRegisterToOneXEngine and SwitchLoginModeOnSpark depend on. A failure also
        /// drops service if the provider was in service.
        /// </summary>
        public bool SetLoginSettings(StringIntDictionary dictionary)
        {
            Logger.UpdateLogFile("SetLoginSettings - Dictionary = " + dictionary);

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (KeyValuePair<string, int> pair in dictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.intValueSpecified = true;
                parameter.value.intValue = pair.Value;
                parameters.Add(parameter);
            }

            if (!xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray()))
            {
                IsSetLoginModeRequestSent = false;
                if (oneXServerInService)
                {
                    oneXServerInService = false;
                    sparkEventHandler.CleanupCachedCallData();
                    myConversationManager.HandleServiceProviderOutofService();
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetSettingsFailure"));
                }
                return false;
            }

            IsSetLoginModeRequestSent = true;
            return true;
        }

        /// <summary>
        /// Same shape as SetLoginSettings, but records the result in IsDisableOneXCAddinSent, which
        /// ConnectAndRegisterToOneXEngine checks before its CS1000 and get-settings steps.
        /// </summary>
        public bool DisableOneXCAddinSettings(StringIntDictionary dictionary)
        {
            Logger.UpdateLogFile("DisableOneXCAddinSettings - Dictionary = " + dictionary);

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (KeyValuePair<string, int> pair in dictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.intValueSpecified = true;
                parameter.value.intValue = pair.Value;
                parameters.Add(parameter);
            }
            if (!xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray()))
            {
                IsDisableOneXCAddinSent = false;
                if (oneXServerInService)
                {
                    oneXServerInService = false;
                    sparkEventHandler.CleanupCachedCallData();
                    myConversationManager.HandleServiceProviderOutofService();
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetSettingsFailure"));
                }
                return false;
            }

            IsDisableOneXCAddinSent = true;
            return true;
        }

        /// <summary>
        /// Uses the proxy's CS1000-specific request instead of the general settings request. A
        /// failure drops service when the provider is in service.
        /// </summary>
        public bool SetCS1KSpecificSettings(StringStringDictionary dictionary)
        {


            Logger.UpdateLogFile("DisableOneXCAddinSettings - Dictionary = " + dictionary);

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.stringValue = pair.Value;
                parameters.Add(parameter);
            }


            if (!xmlProxy.BuildSendSetCS1KSpecificSettingsRequest(parameters.ToArray()))
            {
                if (oneXServerInService)
                {
                    oneXServerInService = false;
                    sparkEventHandler.CleanupCachedCallData();
                    myConversationManager.HandleServiceProviderOutofService();
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetSettingsFailure"));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the integer login-mode values and the string telecommuter number into one
        /// settings request, so the mode and the number reach the engine together. Like
        /// SetLoginSettings, the result sets IsSetLoginModeRequestSent.
        /// </summary>
        public bool SetLoginSettingsForTeleCommuterMode(StringIntDictionary loginModeDictionary,
            StringStringDictionary teleCommuterNumberDictionary)
        {
            Logger.UpdateLogFile("SetLoginSettingsForTeleCommuterMode - Dictionary = " + loginModeDictionary);

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (KeyValuePair<string, int> pair in loginModeDictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.intValueSpecified = true;
                parameter.value.intValue = pair.Value;
                parameters.Add(parameter);
            }
            Parameter parameter2;
            foreach (KeyValuePair<string, string> pair in teleCommuterNumberDictionary)
            {
                parameter2 = new Parameter();
                parameter2.name = pair.Key;
                parameter2.value = new Value();
                parameter2.value.stringValue = pair.Value;
                parameters.Add(parameter2);
            }

            if (!xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray()))
            {
                IsSetLoginModeRequestSent = false;
                if (oneXServerInService)
                {
                    oneXServerInService = false;
                    sparkEventHandler.CleanupCachedCallData();
                    myConversationManager.HandleServiceProviderOutofService();
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetSettingsFailure"));
                }
                return false;
            }

            IsSetLoginModeRequestSent = true;
            return true;
        }

        /// <summary>
        /// Like DisableOneXCAddinSettings, but leaves IsDisableOneXCAddinSent unchanged.
        /// </summary>
        public bool DisableOneXCAddin(StringIntDictionary OneXCAddinDictionary)
        {

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (KeyValuePair<string, int> pair in OneXCAddinDictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.intValueSpecified = true;
                parameter.value.intValue = pair.Value;
                parameters.Add(parameter);
            }
            if (!xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray()))
            {
                if (oneXServerInService)
                {
                    oneXServerInService = false;
                    sparkEventHandler.CleanupCachedCallData();
                    myConversationManager.HandleServiceProviderOutofService();
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetSettingsFailure"));
                }
                return false;
            }

            return true;
        }

        public void RedirectCall(String redirectUri, Tel redirectedTel)
        {
        }

        public String SetCallForwarding(String forwardHref, Tel forwardedUri)
        {
            return String.Empty;
        }

        /// <summary>
        /// The session id only gates the send; the press-button request carries just the keys.
        /// </summary>
        public void SendDialpadRequest(String sessionid, String dialpadKeys)
        {
            Logger.Debug("OneXSparkXMLProvider: Sending digit to OneX Engine" + dialpadKeys);
            if (!String.IsNullOrEmpty(sessionid) && Int32.Parse(sessionid) != -1)
            {
                xmlProxy.BuildSendPressButtonRequest(dialpadKeys);
            }
        }

        /// <summary>
        /// The forwarded number is stored before sending and reset to empty if the send fails.
        /// HandleCallForwardingEvent runs and the wait timer starts on both outcomes;
        /// StopCallForwardingWaitTimer is the counterpart.
        /// </summary>
        public void SetSparkCallForwarding(Tel forwardedUri)
        {
            sparkEventHandler.CallForwardingManager.SparkForwardedNumber = forwardedUri;
            if (
                !xmlProxy.BuildSendASTFeatureInvocationRequest(forwardedUri.ForwardNumber,
                    sparkEventHandler.AstCallFwdFeature, sparkEventHandler.ForwardingOn, true))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                sparkEventHandler.CallForwardingManager.SparkForwardedNumber = Tel.EMPTY;
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetCallForwardingFailure"));
            }

            sparkEventHandler.HandleCallForwardingEvent(true);
            sparkEventHandler.StartSetCallForwardingWaitingTimer();
        }

        public String SetEC500(String ec500Href)
        {
            return String.Empty;
        }

        /// <summary>
        /// HandleEC500Event runs even after a failed send, whereas CancelEC500 calls it only on
        /// success.
        /// </summary>
        public void SetSparkEC500()
        {
            if (
                !xmlProxy.BuildSendASTFeatureEC500Request(sparkEventHandler.AstEC500Feature,
                    sparkEventHandler.EC500On, true))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetEC500Failure"));
            }
            sparkEventHandler.HandleEC500Event();
        }

        /// <summary>
        /// HandleExtendCallEvent runs whether or not the request was sent.
        /// </summary>
        public void ExtendCall()
        {
            Logger.UpdateLogFile(LOGTAG + "Extend call invoked ");
            if (
                !xmlProxy.BuildSendASTFeatureExtendCallRequest(
                    sparkEventHandler.AstExtendCallFeature, true))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_ActivateExtendCallFailure"));
                Logger.UpdateLogFile(LOGTAG + "Extend Call failed ");
            }
            sparkEventHandler.HandleExtendCallEvent();
        }

        /// <summary>
        /// Sends an empty number with the enable flag false. Only a successful send clears
        /// forwarding in the manager.
        /// </summary>
        public void CancelCallForwarding(String forwardHref)
        {
            if (
                !xmlProxy.BuildSendASTFeatureInvocationRequest(String.Empty, sparkEventHandler.AstCallFwdFeature,
                    sparkEventHandler.ForwardingOn, false))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_CancelCallForwardingFailure"));
            }
            else
            {
                sparkEventHandler.CallForwardingManager.CallForwardingEnabled = false;
                sparkEventHandler.CallForwardingManager.SparkForwardedNumber = Tel.EMPTY;
            }
        }

        public void StopCallForwardingWaitTimer(Boolean wait)
        {
            sparkEventHandler.HandleCallForwardingEvent(wait);
            sparkEventHandler.StopSetCallForwardingWaitingTimer();
        }

        public void CancelEC500(String EC500Href)
        {
            if (
                !xmlProxy.BuildSendASTFeatureEC500Request(sparkEventHandler.AstEC500Feature,
                    sparkEventHandler.EC500On, false))
            {
                oneXServerInService = false;
                sparkEventHandler.CleanupCachedCallData();
                myConversationManager.HandleServiceProviderOutofService();
                myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_CancelEC500Failure"));
            }
            else
            {
                sparkEventHandler.HandleEC500Event();
            }
        }

        public String GetForwardsHref(String line)
        {
            Logger.UpdateLogFile("OneXSparkXMLProvider: ForwardsHref = " + line);
            return line;
        }

        public String GetEC500sHref(String line)
        {
            Logger.UpdateLogFile("OneXSparkXMLProvider: EC500sHref = " + line);
            return line;
        }

        public StringStringDictionary GetCallForwardingStatus(String forwardsHref)
        {
            return null;
        }

        public StringStringDictionary GetEC500Status(String EC500sHref)
        {
            return null;
        }

        /// <summary>
        /// Returns the engine feature's state, or "unavailable" when the handler has no forwarding
        /// feature.
        /// </summary>
        public String GetSparkCallForwardingStatus()
        {
            ASTFeature callFwdFeature = sparkEventHandler.AstCallFwdFeature;
            if (callFwdFeature != null)
            {
                return callFwdFeature.state;
            }
            return "unavailable";
        }
        bool isEC500FeatureEnabled;
        /// <summary>
        /// Also updates IsEC500FeatureEnabled: true when the handler has an EC500 feature,
        /// otherwise false, in which case the state reads "off".
        /// </summary>
        public String SparkEC500State()
        {
            ASTFeature ec500Feature = sparkEventHandler.AstEC500Feature;
            if (ec500Feature != null)
            {
                isEC500FeatureEnabled = true;
                return ec500Feature.state;
            }
            isEC500FeatureEnabled = false;
            return "off";
        }

        public Boolean IsEC500FeatureEnabled
        {
            get { return isEC500FeatureEnabled; }
            set { isEC500FeatureEnabled = value; }
        }

        public Boolean IsSparkExtendCallButtonEnabled
        {
            get { return sparkEventHandler.IsExtendCallButtonEnabled; }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Advances registration by at most one step per call and returns false until all steps are
        /// done, so Enable calls it repeatedly. The steps, in order: open the socket, register the
        /// application, wait for a client id, push pending server updates and wait for the reply,
        /// set the login mode and wait, send the add-in-disable settings, send the CS1000 settings,
        /// request all settings and wait, check credentials and extension, get audio devices in
        /// cm323 mode, then log in and wait for endpoint registration. Socket errors and other
        /// exceptions return false, so the next pass retries.
        /// </summary>
        private bool ConnectAndRegisterToOneXEngine()
        {
            try
            {
                if (!commManager.IsConnected)
                {
                    // Connecting does not complete the step. The next pass moves on to application
                    // registration once IsConnected reports true.
                    commManager.Connect(new IPEndPoint(serverIP, serverPort));
                    Logger.UpdateLogFile(LOGTAG + "Open Socket to connect to OneX Engine");
                    return false;
                }

                if (!xmlProxy.IsRegAppRequestSent)
                {
                    xmlProxy.BuildSendRegisterApplciationRequest();
                    return false;
                }

                // OnMsgReceivedEvent fills in the client id when the engine answers the
                // registration.
                if (xmlProxy.ClientId == -1)
                {
                    return false;
                }

                // Pending server list updates, such as those queued by Enable, are sent and
                // confirmed before the login mode is set; each of the two waits takes at least one
                // pass.
                if (AccountManager.Instance.UpdateServer())
                {
                    if (!xmlProxy.IsSetSettingRequestSent)
                    {
                        SetAccountSettings(AccountManager.Instance.GetServerUpdates());
                        return false;
                    }
                    else if
                        (!sparkEventHandler.RcvSetSettingsRsp)
                    {
                        return false;
                    }

                    // Both flags are reset so later updates, such as those in Disable, start
                    // fresh.
                    xmlProxy.IsSetSettingRequestSent = false;
                    sparkEventHandler.RcvSetSettingsRsp = false;
                    AccountManager.Instance.ClearServerUpdates();
                }

                // The login mode comes from the preferred type; the next pass waits for the
                // engine's response.
                if (!IsSetLoginModeRequestSent)
                {
                    StringIntDictionary dictionary;
                    dictionary = sparkEventHandler.SetLoginMode(myPreferredDeviceManager.PreferredProviderType);
                    SetLoginSettings(dictionary);
                    return false;
                }

                if (!sparkEventHandler.SetloginModeRsp)
                {
                    return false;
                }

                // IsDisableOneXCAddinSent survives CleanStatusCheck, so this step is skipped on
                // later registrations in the same instance.
                if (!IsDisableOneXCAddinSent)
                {
                    StringIntDictionary dictionary = new StringIntDictionary();
                    dictionary = sparkEventHandler.DisableOneXCAddin(dictionary);
                    DisableOneXCAddinSettings(dictionary);
                    return false;
                }

                // Only CS1000 systems take this step.
                if (myConfigurationDataManager.SystemType == "CS1000" && !xmlProxy.IsSetCS1KSpecificSettingsSent)
                {
                    StringStringDictionary dictionary = new StringStringDictionary();
                    dictionary = sparkEventHandler.EnableDialingRules(dictionary);
                    SetCS1KSpecificSettings(dictionary);
                    return false;
                }

                if (!xmlProxy.IsGetSettingRequestSent)
                {
                    xmlProxy.BuildSendGetSettingRequest();
                    return false;
                }

                if (!sparkEventHandler.RcvGetSettingsRsp)
                {
                    return false;
                }

                // Invalid credentials stop progress here, and Enable's loop also ends on the same
                // flag.
                if (sparkEventHandler.IsInvalidLoginCredentials)
                {
                    return false;
                }
                
                // Runs once per registration because the flag is set before the check. A mismatch
                // therefore returns false only on this pass, and later passes continue. A real
                // mismatch also sets isDifferentExtension, which ends Enable's loop.
                if (!checkedExtension)
                {
                    checkedExtension = true;
                    if (!UserAccountMatchesWorkExtension())
                    {
                        return false;
                    }
                }


                // Only cm323 mode asks the engine for audio devices. Other modes set the count to
                // 1 so the check below passes.
                if (xmlProxy.ClientId != -1)
                {
                    if (myPreferredDeviceManager.PreferredProviderType == ProviderType.GetProviderType("cm323"))
                    {
                        if (!xmlProxy.IsGetAudioDeviceSent)
                        {
                            xmlProxy.BuildGetAudioDevicesRequest();
                            return false;
                        }
                    }
                    else
                    {
                        sparkEventHandler.NumAvailableAudioDevices = 1;
                    }
                }

                // A count of -1 means the audio device reply has not arrived yet.
                if (sparkEventHandler.NumAvailableAudioDevices < 0)
                {
                    return false;
                }

                if (!sparkEventHandler.IsEndpointRegistered)
                {
                    String nodename = AccountManager.Instance.GetUserAccount();
                    String password = AccountManager.Instance.GetUserPassword();
                    // The login is sent only once, guarded by the proxy's sent flag. With missing
                    // credentials no login is sent, and each pass keeps returning false until
                    // Enable's deadline.
                    if (!xmlProxy.IsLoginRequestSent && !string.IsNullOrEmpty(nodename) && !string.IsNullOrEmpty(password))
                    {
                        Logger.UpdateLogFile("Sending Login Request with credentials: " + AccountManager.Instance);
                        sparkEventHandler.IsLoginResponseReceived = false;
                        xmlProxy.BuildSendLoginRequest(nodename, password, false);
                    }
                    return false;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (Exception ex)
            {
                if (Logger.SetToDebug)
                {
                    Logger.Debug(
                        LOGTAG + "Add-In application failed to register to OneX Engine -- Reason = ", ex);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the number under the TelecommuteNumber setting name.
        /// </summary>
        private StringStringDictionary SetTeleCommuterNumber(String teleCommuterNumber)
        {
            StringStringDictionary dictionary = new StringStringDictionary();
            dictionary.Add("TelecommuteNumber", teleCommuterNumber);
            return dictionary;
        }

        // Switch loginMode on Spark Engine Modes
        public bool SwitchLoginModeOnSpark(bool isDeviceOutofService, ProviderType providerType,
            Tel myTelecommuterNumber)
        {
            Logger.Debug("OneXSparkXMLProvider: SwitchLoginModeOnSpark");
            // Re-arms the extension-in-use prompt, so the user is asked at most once per public
            // switch; the private overload is entered with retrySwitch false.
            askExtensionInUse = true;
            return SwitchLoginModeOnSpark(isDeviceOutofService, providerType, myTelecommuterNumber, false);
        }

        /// <summary>
        /// Changes the engine login mode and logs in again, blocking until done. After clearing the
        /// login flags it sends the mode (with the number for telecommuter), waits for the mode
        /// response, logs off and logs in. It retries within max(OneXEnableTimeout, 100 s): up to
        /// two internal errors, out of service with 5 s pauses, and extension in use according to
        /// the user's answer. IsValidLogin then judges the result. When retrySwitch is false, one
        /// internal error may trigger a full Disable and Enable restart.
        /// </summary>
        private bool SwitchLoginModeOnSpark(bool isDeviceOutofService, ProviderType providerType,
            Tel myTelecommuterNumber, bool retrySwitch)
        {
            // Cleared so the waits below react only to the engine's replies to this switch.
            sparkEventHandler.SetloginModeRsp = false;
            sparkEventHandler.IsSparkEngineLoginSuccess = false;
            sparkEventHandler.IsEndpointRegistered = false;
            sparkEventHandler.IsOutOfService = false;
            sparkEventHandler.IsExtensionInUse = false;
            sparkEventHandler.IsInternalError = false;
            bool setLoginModePositive = false;
            if (providerType != null && providerType.Equals(ProviderType.GetProviderType("telecommuter")))
            {
                if (AddinURI.IsNullOrEmpty(myTelecommuterNumber))
                {
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_NoTelecommuterNumberDefined"));
                    return false;
                }

                loginModeSettings =
                    sparkEventHandler.SetLoginMode(ProviderType.GetProviderType("telecommuter"));
                teleCommuterNumberSettings =
                    SetTeleCommuterNumber(myTelecommuterNumber.DiallableNumber);
                setLoginModePositive = SetLoginSettingsForTeleCommuterMode(loginModeSettings, teleCommuterNumberSettings);
            }
            else
            {
                // When the device has hit a FORCED_LOGIN_MODE and we need to FORCE BACK into cm323
                if (isDeviceOutofService)
                {
                    // An out-of-service device forces cm323 mode even when another
                    // non-telecommuter type was given. Otherwise the given type is used, or the
                    // preferred type when none is given.
                    loginModeSettings =
                        sparkEventHandler.SetLoginMode(ProviderType.GetProviderType("cm323"));
                }
                else
                {
                    if (providerType != null)
                    {
                        loginModeSettings = sparkEventHandler.SetLoginMode(providerType);
                    }
                    else
                    {
                        loginModeSettings =
                            sparkEventHandler.SetLoginMode(myPreferredDeviceManager.PreferredProviderType);
                    }
                }

                // A cm323 login, or a switch with no type, first requires at least one audio
                // device from the engine. RequestAudioDevices waits up to OneXEnableTimeout minus
                // 5 seconds for it.
                if (providerType == null || providerType == ProviderType.GetProviderType("cm323"))
                {
                    if (!RequestAudioDevices())
                    {
                        myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_NoAudioDevice"));
                        return false;
                    }
                }

                setLoginModePositive = SetLoginSettings(loginModeSettings);
            }

            if (setLoginModePositive)
            {
                // This wait for the mode response has no deadline.
                while (!sparkEventHandler.SetloginModeRsp)
                {
                    System.Threading.Thread.Sleep(50);
                }

                // RequestLogoff fails only when a logoff is already marked as sent, and the switch
                // then stops.
                if (RequestLogoff())
                {
                    retryTimer = DateTime.Now;
                    RequestLogin(false);

                    // With NumLoginRetries = 2 and a configured timeout of 60 s, the loop allows
                    // up to 100 s and one resend after an internal error.
                    var timeout = Math.Max(myConfigurationDataManager.OneXEnableTimeout, LoginTimeoutSeconds);
                    var numRetries = 0;

                    while (!sparkEventHandler.IsEndpointRegistered && !sparkEventHandler.IsInvalidLoginCredentials
                           && numRetries < NumLoginRetries
                           && (DateTime.Now - retryTimer).TotalSeconds <= timeout)
                    {
                        if (sparkEventHandler.IsInternalError)
                        {
                            numRetries++;
                            if (numRetries >= NumLoginRetries)
                            {
                                break;
                            }
                            sparkEventHandler.IsInternalError = false;
                            RequestLogin(false);
                            continue;
                        }
                        else if (sparkEventHandler.IsOutOfService)
                        {
                            System.Threading.Thread.Sleep(5000);
                            sparkEventHandler.IsOutOfService = false;
                            RequestLogin(false);
                            continue;
                        }
                        else if (sparkEventHandler.IsExtensionInUse)
                        {
                            // Yes resends a forced login. No ends the loop when a rest provider is
                            // configured. Otherwise the preferred type becomes cm323sc, its login
                            // mode is sent, and a normal login is retried after 5 s.
                            if (SwitchOnExtensionInUse())
                            {
                                sparkEventHandler.IsExtensionInUse = false;
                                RequestLogin(true);
                                continue;
                            }
                            else
                            {
                                if(myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("rest")))
                                {
                                    break;
                                }
                                else
                                {
                                    //Try resending login request with cm323sc
                                    myPreferredDeviceManager.PreferredProviderType = ProviderType.GetProviderType("cm323sc");
                                    loginModeSettings = sparkEventHandler.SetLoginMode(myPreferredDeviceManager.PreferredProviderType);
                                    providerType = myPreferredDeviceManager.PreferredProviderType;
                                    setLoginModePositive = SetLoginSettings(loginModeSettings);

                                    if (setLoginModePositive)
                                    {
                                        System.Threading.Thread.Sleep(5000);
                                        sparkEventHandler.IsExtensionInUse = false;
                                        RequestLogin(false);
                                        continue;
                                    }
                                }
                            }
                        }
                        System.Threading.Thread.Sleep(50);
                    }

                    // A further 5 s pause comes before IsValidLogin when the loop ended without
                    // registration or a credential error, for example at the deadline or on the
                    // second internal error.
                    if (!sparkEventHandler.IsEndpointRegistered && !sparkEventHandler.IsInvalidLoginCredentials)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }

                    bool validLogin = IsValidLogin();
                    if (!validLogin)
                    {
                        // A failed check is handled in this order. A registered endpoint on a
                        // normal switch returns false. An internal error on the first attempt
                        // restarts the engine. An internal error on a retry shows a dialog and
                        // returns false. Other failures still go through
                        // CompleteSparcLoginModeSwitch, which returns false.
                        if (!isDeviceOutofService && sparkEventHandler.IsEndpointRegistered)
                        {
                            return false;
                        }
                        if (!isDeviceOutofService && sparkEventHandler.IsInternalError && !retrySwitch)
                        {
                            Logger.Debug(LOGTAG + "Unable to switch spark mode - attempting restart");
                            return HandleSparkEngineInternalError(isDeviceOutofService, providerType, myTelecommuterNumber, validLogin);
                        }
                        if (sparkEventHandler.IsInternalError)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow,
                                    myLanguageManager.GetDisplayText("String_InternalError"),
                                    MessageBoxButton.OK);
                            }, System.Windows.Threading.DispatcherPriority.Send);

                            return false;
                        }
                    }
                    else if (providerType != null) //Switch login modes
                    {
                        // The preferred type changes only after a valid login to an explicitly
                        // given type.
                        myPreferredDeviceManager.PreferredProviderType = providerType;
                    }
                    return CompleteSparcLoginModeSwitch(isDeviceOutofService, providerType, validLogin);
                }
                else
                {
                    Logger.Debug("OneXSparkXMLProvider: Request logoff failed. ");
                    return false;
                }
            }
            else
            {
                Logger.Debug("OneXSparkXMLProvider: Failed Sending SetLoginModeRequest to OneX Engine. ");
                return false;
            }
        }

        /// <summary>
        /// Restarts the engine with Disable then Enable, then retries the switch once with
        /// retrySwitch true, so a second internal error cannot restart it again. The &amp;&amp;
        /// operators bind before ||, so the retry runs when an explicit type differs from the
        /// preferred one, or when no type was given and myPreferredDeviceManager is set. Otherwise
        /// the switch is completed as it stands.
        /// </summary>
        private bool HandleSparkEngineInternalError(bool isDeviceOutofService, ProviderType providerType,
            Tel myTelecommuterNumber, bool validLogin)
        {
            if (Disable())
            {
                if (!Enable())
                {
                    Logger.UpdateLogFile(LOGTAG +
                                         "Unable to enable spark engine. Cannot perform restart");
                    return false;
                }
            }
            else
            {
                Logger.UpdateLogFile(LOGTAG +
                                     "Unable to disable spark engine. Cannot perform restart");
                return false;
            }

            if (providerType != null && 
                !providerType.Equals(myPreferredDeviceManager.PreferredProviderType) ||
                providerType == null && myPreferredDeviceManager != null)
            {
                return SwitchLoginModeOnSpark(isDeviceOutofService, providerType, myTelecommuterNumber, true);
            }
            return CompleteSparcLoginModeSwitch(isDeviceOutofService, providerType, validLogin);
        }

        /// <summary>
        /// Sets the active and preferred types for the new mode, then restores service and returns
        /// the login result passed in. For an out-of-service switch, cm323 wins over telecommuter
        /// when both are configured. For a normal switch the active type becomes providerType; if
        /// resetProviderType is set, cm323 or telecommuter is chosen instead and active calls are
        /// handled again.
        /// </summary>
        private bool CompleteSparcLoginModeSwitch(bool isDeviceOutofService, ProviderType providerType,
                                                  bool validLogin)
        {
            if (isDeviceOutofService)
            {
                if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323")))
                {
                    AddSupportedFunctions(ProviderType.GetProviderType("cm323"));
                    myConfigurationDataManager.ActiveProviderType = ProviderType.GetProviderType("cm323");
                    myPreferredDeviceManager.PreferredProviderType = ProviderType.GetProviderType("cm323");
                }
                else if (myConfigurationDataManager.GetProviderTypes().Contains(
                    ProviderType.GetProviderType("telecommuter")))
                {
                    myConfigurationDataManager.ActiveProviderType = ProviderType.GetProviderType("telecommuter");
                    myPreferredDeviceManager.PreferredProviderType = ProviderType.GetProviderType("telecommuter");
                }
            }
            else
            {
                AddSupportedFunctions(myPreferredDeviceManager.PreferredProviderType);
                myConfigurationDataManager.ActiveProviderType = providerType;
                if (resetProviderType)
                {
                    if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323")))
                    {
                        myConfigurationDataManager.ActiveProviderType = ProviderType.GetProviderType("cm323");
                        AddSupportedFunctions(ProviderType.GetProviderType("cm323"));
                    }
                    else if (myConfigurationDataManager.GetProviderTypes().Contains(
                        ProviderType.GetProviderType("telecommuter")))
                    {
                        myConfigurationDataManager.ActiveProviderType = ProviderType.GetProviderType("telecommuter");
                        AddSupportedFunctions(ProviderType.GetProviderType("telecommuter"));
                    }
                    myConversationManager.HandleActiveCallsOnRestart();
                }
            }
            // Service is marked restored here on every path, including when validLogin is false.
            sparkEventHandler.CleanupCachedCallData();
            oneXServerInService = true;
            myConversationManager.HandleServiceProviderRestore();
            return validLogin;
        }

        /// <summary>
        /// Shows the yes/no prompt only while askExtensionInUse is true; later calls in the same
        /// switch reuse the stored answer.
        /// </summary>
        private bool SwitchOnExtensionInUse()
        {
            if (askExtensionInUse)
            {
                var mbResult = myPopupManager.ShowErrorMsgDialog(null,
                    myLanguageManager.GetDisplayText("String_ExtensionInUseSwitch"), MessageBoxButton.YesNo);
                if (mbResult == MessageBoxResult.Yes)
                {
                    switchOnExtensionInUse = true;
                }
                else
                {
                    switchOnExtensionInUse = false;
                }
                askExtensionInUse = false;
            }

            return switchOnExtensionInUse;
        }

        /// <summary>
        /// Sends a logoff and waits in 50 ms steps, with no deadline, for the handler to report
        /// success. It then resets both flags so a later logoff can be sent. It returns false
        /// without waiting when a logoff is already marked as sent.
        /// </summary>
        private bool RequestLogoff()
        {
            if (!xmlProxy.IsLogoffRequestSent)
            {
                xmlProxy.BuildSendLogoffRequest();
                while (!sparkEventHandler.IsLogoffSucceeded)
                {
                    System.Threading.Thread.Sleep(50);
                }
                xmlProxy.IsLogoffRequestSent = false;
                sparkEventHandler.IsLogoffSucceeded = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends nothing when either credential is empty. IsLoginResponseReceived is cleared first,
        /// so the outstanding-login check in IsValidLogin refers to this request.
        /// </summary>
        private void RequestLogin(bool forceLogin)
        {
            String nodename = AccountManager.Instance.GetUserAccount();
            String password = AccountManager.Instance.GetUserPassword();

            if (!String.IsNullOrEmpty(nodename) && !String.IsNullOrEmpty(password))
            {
                Logger.Debug("OneXSparkXMLProvider: Sending Login Request with credentials: " + AccountManager.Instance);
                sparkEventHandler.IsLoginResponseReceived = false;
                xmlProxy.BuildSendLoginRequest(nodename, password, forceLogin);
            }
        }

        /// <summary>
        /// Uses -1 as the not-yet-answered marker, then waits in 50 ms steps for up to
        /// OneXEnableTimeout minus 5 seconds from a reset retryTimer. True needs at least one
        /// device: 0 means none, and a count still at -1 means no reply arrived in time.
        /// </summary>
        private bool RequestAudioDevices()
        {
            sparkEventHandler.NumAvailableAudioDevices = -1;
            if (!xmlProxy.BuildGetAudioDevicesRequest())
            {
                return false;
            }

            retryTimer = DateTime.Now;

            while ((DateTime.Now - retryTimer).TotalSeconds <= myConfigurationDataManager.OneXEnableTimeout - 5 &&
                   sparkEventHandler.NumAvailableAudioDevices < 0)
            {
                System.Threading.Thread.Sleep(50);
            }

            if (sparkEventHandler.NumAvailableAudioDevices <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only until the engine is marked configured. It gathers the dialling, codec and
        /// security rules, plus video settings on non-CS1000 systems, into one settings request. On
        /// success it merges the rules into this provider's objects and sets CheckVideoRestart,
        /// which Enable then waits on. Success, failure and an exception all mark the engine
        /// configured, so the push is not retried; only the paths without an exception follow with
        /// a full settings request.
        /// </summary>
        private void SendOneXConfiguration()
        {
            if (!xmlHelper.OneXConfigured())
            {
                Logger.UpdateLogFile("OneXSparkXMLProvider: Configuring one-X Communicator engine with data from configurator.xml...");
                try
                {
                    DiallingRules d = xmlHelper.GetDiallingRules();
                    CodecRules c = xmlHelper.GetCodecRules();
                    SecurityRules s = xmlHelper.GetSecurityRules();

                    StringStringDictionary dialPlanDictionary =
                        d.ToDictionary(new SparkXMLSettingsNameMap());
                    StringStringDictionary codecRulesDictionary =
                        c.ToDictionary(new SparkXMLSettingsNameMap());
                    StringStringDictionary securityRulesDictionary =
                        s.ToDictionary(new SparkXMLSettingsNameMap());

                    List<Parameter> parameters = new List<Parameter>();
                    Parameter parameter;
                    foreach (var pair in dialPlanDictionary)
                    {
                        parameter = new Parameter();
                        parameter.name = pair.Key;
                        parameter.value = new Value();
                        parameter.value.stringValue = pair.Value;
                        parameters.Add(parameter);
                    }

                    Parameter parameter2;
                    foreach (var pair in codecRulesDictionary)
                    {
                        parameter2 = new Parameter();
                        parameter2.name = pair.Key;
                        parameter2.value = new Value();
                        parameter2.value.stringValue = pair.Value;
                        parameters.Add(parameter2);
                    }

                    Parameter parameter3;
                    foreach (var pair in securityRulesDictionary)
                    {
                        parameter3 = new Parameter();
                        parameter3.name = pair.Key;
                        parameter3.value = new Value();
                        parameter3.value.stringValue = pair.Value;
                        parameters.Add(parameter3);
                    }
                    if (myConfigurationDataManager.SystemType != "CS1000")
                    {
                        Parameter parameterP4;
                        parameterP4 = new Parameter();
                        parameterP4.name = "UserEnableVideo";
                        parameterP4.value = new Value();
                        // When the admin has disabled video, UserEnableVideo is forced to "0"
                        // whatever the user's value is.
                        if (!myConfigurationDataManager.AdminEnableVideo)
                        {
                            parameterP4.value.stringValue = "0";
                        }
                        else
                        {
                            parameterP4.value.stringValue = xmlHelper.UserEnableVideo;
                        }
                        parameters.Add(parameterP4);
                        Parameter parameterh264;
                        parameterh264 = new Parameter();
                        parameterh264.name = "EnableH264";
                        parameterh264.value = new Value();
                        parameterh264.value.stringValue = xmlHelper.EnableH264;
                        parameters.Add(parameterh264);
                        Parameter parameterh2631998;
                        parameterh2631998 = new Parameter();
                        parameterh2631998.name = "EnableH2631998";
                        parameterh2631998.value = new Value();
                        parameterh2631998.value.stringValue = xmlHelper.EnableH2631998;
                        parameters.Add(parameterh2631998);
                        Parameter parameterh263;
                        parameterh263 = new Parameter();
                        parameterh263.name = "EnableH263";
                        parameterh263.value = new Value();
                        parameterh263.value.stringValue = xmlHelper.EnableH263;
                        parameters.Add(parameterh263);
                        Parameter parameterVideoAutoStart;
                        parameterVideoAutoStart = new Parameter();
                        parameterVideoAutoStart.name = "VideoAutoStart";
                        parameterVideoAutoStart.value = new Value();
                        parameterVideoAutoStart.value.stringValue = xmlHelper.VideoAutoStart;
                        parameters.Add(parameterVideoAutoStart);

                        // The bit rate is sent only when a non-empty value is configured.
                        if (xmlHelper.UserSessionMaxBitRate != null && xmlHelper.UserSessionMaxBitRate.Length > 0)
                        {
                            Parameter parameterSessionMaxBitRate;
                            parameterSessionMaxBitRate = new Parameter();
                            parameterSessionMaxBitRate.name = "UserSessionMaxBitRate";
                            parameterSessionMaxBitRate.value = new Value();
                            parameterSessionMaxBitRate.value.stringValue = xmlHelper.UserSessionMaxBitRate;
                            parameters.Add(parameterSessionMaxBitRate);
                        }
                    }

                    if (xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray()))
                    {
                            Logger.UpdateLogFile(
                                "OneXSparkXMLProvider: one-X Communicator engine autoconfiguration succeeded");
                            if (!diallingRules.Equals(d))
                            {
                            diallingRules.Merge(d);
                            Tel.MyDiallingRules = diallingRules;
                        }

                        codecRules.Merge(c);
                        securityRules.Merge(s);

                        sparkEventHandler.CheckVideoRestart = true;
                    }
                    else
                    {
                        myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_OneXConfigurationFailed"));
                        Logger.UpdateLogFile(
                            "OneXSparkXMLProvider: SendOneXConfiguration failed");
                    }
                    xmlHelper.SetOneXConfigured(true);
                    xmlProxy.BuildSendGetSettingRequest();
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_OneXConfigurationFailed"));
                    Logger.Debug(
                        LOGTAG + "SendOneXConfiguration failed -- Reason = ", ex);
                    xmlHelper.SetOneXConfigured(true);
                }
            }
        }

        /// <summary>
        /// Set for extension in use and for no audio devices, and reset to None at the start of
        /// each Enable.
        /// </summary>
        private ProviderEnableError enableError;

        public ProviderEnableError GetProviderEnableError()
        {
            return enableError;
        }

        #endregion

        #region BMA functions

        /// <summary>
        /// Set by UserAccountMatchesWorkExtension on a mismatch and by SetIsDifferentExtension;
        /// CleanStatusCheck does not reset it.
        /// </summary>
        public bool IsDifferentExtension()
        {
            return isDifferentExtension;
        }

        public void SetIsDifferentExtension(bool isDiffExt)
        {
            isDifferentExtension = isDiffExt;
        }

        public bool IsInvalidLoginCredentials { get; set; }
        public bool ServerUnreachable { get; set; }

        #region for handling reconfiguration by Admin

        /// <summary>
        /// Reads and writes the handler's flag, the same one Enable checks after configuration.
        /// </summary>
        public bool IsRestartRequired
        {
            get { return sparkEventHandler.IsRestartRequired; }
            set { sparkEventHandler.IsRestartRequired = value; }
        }

        public bool IsGetSettingsRequestVideoInProgress
        {
            get { return sparkEventHandler.SentGetSettingsReqVideo; }
        }

        #endregion

        public void SendVideoWindowRequest(string localPanel, string remotePanel)
        {
            xmlProxy.BuildSendSetVideoWindowRequest(localPanel, remotePanel);
        }

        public void RequestSetCameraAcquireMode(bool acquireCamera)
        {
            xmlProxy.BuildSendSetCameraAcquireModeRequest(acquireCamera);
        }

        public void SendSessionMediaActionRequest(string action, string mediaType, string connectionId)
        {
            xmlProxy.BuildSendSessionMediaActionRequest(action, mediaType, connectionId);
        }

        public bool GetVideoCameraInfo()
        {
            return xmlProxy.BuildSendGetVideoCameraInfoRequest();
        }

        #endregion

        public void GetSelectSettingsRequest(string[] settings)
        {
            xmlProxy.BuildSendGetSelectedSettingsRequest(settings);
        }

        public void GetSettingsRequest()
        {
            xmlProxy.BuildSendGetSettingRequest();
        }

        /// <summary>
        /// Requests only LocalLogLevel and stores the proxy's LastRequestId, read immediately after
        /// the send, in the handler.
        /// </summary>
        public void GetSettingsRequestDebug()
        {
            String[] settings = new String[1];
            settings[0] = "LocalLogLevel";
            xmlProxy.BuildSendGetSelectedSettingsRequest(settings);
            sparkEventHandler.SentGetSettingsReqIdOneXDebug = xmlProxy.LastRequestId;
        }

        /// <summary>
        /// A null or empty list requests all settings instead of a selection. Both the send result
        /// and the request id are stored in the handler, and the result is returned.
        /// </summary>
        public bool GetSettingsRequestVideo(IList<string> settings)
        {
            if (settings != null && settings.Count > 0)
                sparkEventHandler.SentGetSettingsReqVideo =
                    xmlProxy.BuildSendGetSelectedSettingsRequest(settings.ToArray());
            else
                sparkEventHandler.SentGetSettingsReqVideo = xmlProxy.BuildSendGetSettingRequest();
            sparkEventHandler.SentGetSettingsReqIdVideo = xmlProxy.LastRequestId;
            return sparkEventHandler.SentGetSettingsReqVideo;
        }

        /// <summary>
        /// Logs with passwords masked as SetAccountSettings does, but only records the send result
        /// and request id in the handler; a failure does not drop service.
        /// </summary>
        public bool SetSettingsRequestVideo(StringStringDictionary dictionary)
        {
            Logger.UpdateLogFile("OneXSparkXMLProvider: SetSettingsSettings:" +
                                  String.Join(",", dictionary.Select(
                                      pair => String.Format("{0}={1}",
                                          pair.Key.ToString(),
                                          pair.Key.ToString().Contains("Password")
                                              ? "(not displayed)"
                                              : pair.Value.ToString())).ToArray()));

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (var pair in dictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.stringValue = pair.Value;
                parameters.Add(parameter);
            }

            sparkEventHandler.SentSetSettingsReqVideo =
                xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray());
            sparkEventHandler.SentSetSettingsReqIdVideo = xmlProxy.LastRequestId;
            return sparkEventHandler.SentSetSettingsReqVideo;
        }

        /// <summary>
        /// Same as SetSettingsRequestVideo, but the result and the id go to the handler's debug
        /// fields.
        /// </summary>
        public bool SetSettingsRequestDebug(StringStringDictionary dictionary)
        {
            Logger.UpdateLogFile("OneXSparkXMLProvider: SetSettingsRequestDebug:" +
                                  String.Join(",", dictionary.Select(
                                      pair => String.Format("{0}={1}",
                                          pair.Key.ToString(),
                                          pair.Key.ToString().Contains("Password")
                                              ? "(not displayed)"
                                              : pair.Value.ToString())).ToArray()));

            List<Parameter> parameters = new List<Parameter>();
            Parameter parameter;
            foreach (var pair in dictionary)
            {
                parameter = new Parameter();
                parameter.name = pair.Key;
                parameter.value = new Value();
                parameter.value.stringValue = pair.Value;
                parameters.Add(parameter);
            }

            sparkEventHandler.SentSetOneXDebugSettingsReq =
                xmlProxy.BuildSendSetSelectedSettingsRequest(parameters.ToArray());
            sparkEventHandler.SentSetSettingsReqIdOneXDebug = xmlProxy.LastRequestId;
            return sparkEventHandler.SentSetOneXDebugSettingsReq;
        }
    }
}
