/*
 * Builds every add-in manager around the Lync client, then drives start-up, enabling and shutdown
 * in a fixed order. The constructor creates the managers, each given this bootstrapper, which
 * hands them out through its properties, and then blocks until the client process runs. Initialize
 * waits for sign-in and initializes the managers, and Enable/EnableMe enable them one by one,
 * returning at the first failing check. Provider enablement, which can be slow, runs on a
 * BackgroundWorker whose completion handler either updates the options pane or shuts the add-in
 * down. Disable tears the managers down behind a re-entrancy flag, and both Disable and
 * ShutdownAddinAndExit finish in FinalCheckAndShutDown, which may kill the engine processes found
 * by oneXProcessManager.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using ExtRequestFramework;
using Framework;
using IPORestProvider;
using RestProvider;
using System.Windows.Threading;
using OneXSparkXMLProvider;

namespace LyncAddin
{
    /// <summary>
    /// Implements IBootstrapper. Other components reach each manager through the read-only
    /// properties below, so those properties are only meaningful on an instance built by the public
    /// constructor.
    /// </summary>
    public class LyncBootstrapper : IBootstrapper
    {
        /// <summary>
        /// Prefix for most log lines from this class; a few messages in Disable and
        /// BuildProviderFactories are logged without it.
        /// </summary>
        private const string LOGTAG = "LyncBootstrapper: ";

        /// <summary>
        /// The manager fields are assigned once in the public constructor and never replaced; the
        /// private test constructor leaves every one of them null.
        /// </summary>
        IConfigurationDataManager configurationDataManager = null;
        LyncAddinConversationManager conversationManager = null;
        LyncAddinContactManager contactManager = null;
        CallEventHandler callEventHandler = null;
        ICallForwardingManager callForwardingManager = null;
        IEC500Manager ec500Manager = null;
        ILanguageManager languageManager = null;
        IUserOptionsPaneManager userOptionsPaneManager = null;
        PreferredDeviceManager preferredDeviceManager = null;
        SettingsManager settingsManager = null;
        LyncClientManager communicatorManager = null;
        ExtRequestManager extRequestManager = null;
        IAudioManager audioManager = null;
        IPhoneManager phoneManager = null;
        IProviderFactory restProviderFactory = null;
        IProviderFactory oneXProviderFactory = null;
        IProviderFactory ipoRestProviderFactory = null;
        OneXProcessManager oneXProcessManager = null;
        ClientEventListener mocEventListener = null;
        PopupManager popupManager = null;
        /// <summary>
        /// Chosen in the constructor from a configuration flag: LyncAltImageStore when the flag is
        /// set, LyncImageStore otherwise.
        /// </summary>
        IImageStore myImageStore = null;

        /// <summary>
        /// Re-entrancy guard for Disable: it is set while teardown runs, so a second call made
        /// during teardown returns false instead of disabling twice.
        /// </summary>
        private bool disableInProgress;
        /// <summary>
        /// Read by Initialize to pick the "recovering" text over the "initializing" text for the
        /// options pane.
        /// </summary>
        private bool isReStart = false;
        private bool applicationNeedStop = false;
        /// <summary>
        /// When set, FinalCheckAndShutDown kills the engine processes even if no mode switch is in
        /// progress.
        /// </summary>
        private bool oneXEnginNeedStop = false;

        /// <summary>
        /// Runs preferredDeviceManager.Enable away from the calling thread; EnableMe starts it only
        /// when it is not already busy.
        /// </summary>
        BackgroundWorker enableProviderWorker;
        IVideoManager videoManager;
        string clientSigninName;

        public LyncBootstrapper()
        {
            // Logging is set up first, so every later step, including failures inside this
            // constructor, can be logged.
            Logger.Initialize("Lync Integration");
            Logger.UpdateLogFile(LOGTAG + "Creating Bootstrapper.");

            //Check if the PC has enough memory for addin to work properly
            Utilities.CheckPCMemory();

            // create the Bootstrapper Dispatchertimer , always call WindowsTimersUtil.Instance after having called ClearInstance() 
            WindowsTimersUtil.ClearInstance();
            
            // The language and popup managers are created before anything that may need to show an
            // error, such as the CUIAutomation check below.
            languageManager = new LanguageManager();
            AddinURI.Bootstrapper = this;
            popupManager = new PopupManager("Galdevia Microsoft Lync Integration");
            configurationDataManager = new ConfigurationDataManager(this);
            configurationDataManager.ProductName = "Galdevia Microsoft Lync Integration";

            // Each manager below receives this instance but is only constructed here; Initialize
            // and Enable bring them up later, in their own order.
            communicatorManager = new LyncClientManager(this);
            mocEventListener = new ClientEventListener(this);
            userOptionsPaneManager = new LyncUserOptionsPaneManager(this);
            settingsManager = new SettingsManager(this);
            contactManager = new LyncAddinContactManager(this);
            conversationManager = new LyncAddinConversationManager(this);
            callEventHandler = new CallEventHandler(this);
            callForwardingManager = new CallForwardingManager(this);
            ec500Manager = new EC500Manager(this);
            audioManager = new AudioManager(this);
            phoneManager = new PhoneManager(this);
            preferredDeviceManager = new PreferredDeviceManager(this);
            extRequestManager = new ExtRequestManager(this);

            oneXProcessManager = new OneXProcessManager(this);
            // The provider factory for computer mode shares oneXProcessManager, the same instance
            // KillOneXEngine later asks for engine processes.
            oneXProviderFactory = new OneXProviderFactory(this, oneXProcessManager);
            restProviderFactory = new RestProviderFactory(this);
            ipoRestProviderFactory = new IPORestProviderFactory(this);

            if (configurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                myImageStore = new LyncAltImageStore(this);
            }
            else
            {
                myImageStore = new LyncImageStore(this);
            }

            // If the check fails, ShutdownAddinAndExit ends the process, so the constructor never
            // reaches the worker setup below.
            if (!configurationDataManager.RegHelper.detectCUIAutomationCLSID())
            {
                // The installation of microsoft hotfix packages MS11-075 fail, uninstall and reinstall the add-in
                popupManager.ShowErrorMsg((Window)Application.Current.MainWindow, languageManager.GetDisplayText("String_InstallHotfixMS11-075"));

                // Exit without enabling the Add-In
                Logger.UpdateLogFile(LOGTAG + "CUIAutomation is not installed and application is exiting now.");
                ShutdownAddinAndExit();
            }

            // The worker is wired here but only started by EnableMe; DoWork reports a failed
            // enable by setting e.Cancel, which reaches the completion handler as e.Cancelled.
            enableProviderWorker = new BackgroundWorker();
            enableProviderWorker.DoWork += new DoWorkEventHandler(enableProviderWorker_DoWork);
            enableProviderWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(enableProviderWorker_RunWorkerCompleted);
            enableProviderWorker.WorkerSupportsCancellation = true;

            // Create video manager and pass it send/rcv call back hooks
            videoManager = new VideoManager(this);

            Logger.UpdateLogFile(LOGTAG + "waiting for lync client to start.");
            // Blocks the constructing thread until the client process runs, so the constructor
            // only returns once the client exists.
            WaitForClientRunningState();
        }

        /// <summary>
        /// this constructor used for creating a bootstrapper with empty initialization , 
        /// we need this for unit test , which test the controller and set its bootstrapper attrbite without all the initialization
        /// </summary>
        /// <param name="test"></param>
        private LyncBootstrapper(string test)
        {
            test = "test";
        }
        /// <summary>
        /// Returns an instance with every field at its default, with the managers and the worker
        /// null, so only members that touch no manager can be used on it.
        /// </summary>
        public static LyncBootstrapper TestLyncBootstrapper()
        {
            return new LyncBootstrapper("test");
        }

        /// <summary>
        /// this method is responsible for the provider enablement which may take a long time therefore its being separated from the rest of the start up procedure 
        /// </summary>
        private void enableProviderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. A false return is turned into e.Cancel so the completion
            // handler can tell failure from success; an exception thrown here reaches the handler
            // as e.Error instead.
            if (!preferredDeviceManager.Enable())
            {
                Logger.Debug(LOGTAG + "enableProviderWorker_DoWork : Preferred Device Manager Enable Failed.");
                e.Cancel = true;
            }
        }
        /// <summary>
        /// This methos is called after the provider enablement thread (DoWork) is finished 
        /// </summary>
        private void enableProviderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.Debug(LOGTAG + "enableProviderWorker RunWorker Completed.");

            // An exception from DoWork is only logged; execution still goes on to the
            // ProviderEnabledSuccessfully check below.
            if (e.Error != null)
            {
                Logger.Debug(LOGTAG + "RunWorkerComplete : Preferred Device Manager Enable failed !");
            }

            // A cancelled enable is fatal only while the client is still signed in: the user sees
            // an error, all managers are disabled and the process exits. After a sign-out the
            // failure is expected, and the handler just returns.
            if (e.Cancelled)
            {
                if (!communicatorManager.IsCommunicatorSignedOut)
                {
                    Logger.Debug(LOGTAG + "Provider Enable() failed with error !");
                    popupManager.ShowErrorMsg((Window)Application.Current.MainWindow, languageManager.GetDisplayText("String_ApplicationShutDown"));
                    /* disabling all managers and show the user a msg box with the failure*/
                    Disable();
                    // Shutdown Add-In and Exit without any further checks    
                    ShutdownAddinAndExit();
                }
                else
                {
                    Logger.UpdateLogFile(LOGTAG + "Provider Enable() Cancelled !");
                    return;
                }
            }

            // Switches the options pane to the "computer" or "phone" view by the active provider's
            // device type; any value other than "computer" selects phone.
            if (preferredDeviceManager.ProviderEnabledSuccessfully)
            {
                Logger.Debug(LOGTAG + "Provider Enabled Successfully");
                if (preferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
                {
                    // Posted to the UI dispatcher at Send priority because the pane is a UI
                    // element; BeginInvoke returns without waiting for the update.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        userOptionsPaneManager.updateOptionPane("computer");
                    }), DispatcherPriority.Send, null);
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        userOptionsPaneManager.updateOptionPane("phone");
                    }), DispatcherPriority.Send, null);
                }
            }
            Logger.UpdateLogFile(LOGTAG + "Enabled");
        }

        /// <summary>
        /// Waits a few seconds for the communicator process to start, process should point to a Lync process.
        /// </summary>
        private void WaitForClientRunningState()
        {
            // Polls once a second. Each pass also calls
            // SingleInstanceApplication.onShutdownCheckTimer with throwaway arguments, so that
            // check still runs while this thread is held here.
            while (!communicatorManager.ClientIsRunning())
            {
                //Sleep 1 second (Client is starting)
                Thread.Sleep(1000);

                object senderSingle = new object();
                EventArgs e = new EventArgs();
                SingleInstanceApplication.onShutdownCheckTimer(senderSingle, e);
            }
        }

        /// <summary>
        /// Waits until the client is signedIn and then proceed with the intializationprocess
        /// Also performs some pre sign-in code setup for our MOC implementation.
        /// </summary>
        private void WaitForClientSignedIn()
        {
            // Repeats the running check first, so the sign-in poll below only starts against a
            // running client.
            WaitForClientRunningState();
            Logger.UpdateLogFile(LOGTAG + "Lync client running. Waiting for user to sign in.");

            // Loop until client is signed in
            while (!communicatorManager.ClientIsSignedIn())
            {
                //sleeping for 500 ms
                Thread.Sleep(500);
                object senderSingle = new object();
                EventArgs e = new EventArgs();
                SingleInstanceApplication.onShutdownCheckTimer(senderSingle, e);
            }
            // Sign-in clears the signed-out flag, which EnableMe and the worker completion handler
            // use to tell an expected sign-out from a real failure.
            communicatorManager.IsCommunicatorSignedOut = false;
            // Register to lifecycle events early so we catch the sign-out event
            communicatorManager.SubscribeToLifeCycleEvents();
            Logger.Debug(LOGTAG + "Lync client is Signed in!");
        }

        /// <summary>
        /// Must run after construction and before Enable. Configuration is initialized first, then
        /// it waits for sign-in, then it initializes each manager; the image store's Initialize is
        /// called both early and again at the end.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing Bootstrapper.");

            configurationDataManager.Initialize();
            WaitForClientSignedIn();
            communicatorManager.Initialize();
            mocEventListener.Initialize();
            contactManager.Initialize();
            conversationManager.Initialize();
            settingsManager.Initialize();
            myImageStore.Initialize();
            userOptionsPaneManager.Initialize();

            // A failed pane enable is only logged, and initialization continues.
            if (!userOptionsPaneManager.Enable())
            {
                Logger.Debug(LOGTAG + "UserOptionsPane.Enable() Failed.");
            }
            // The in-progress text depends on IsReStart: "recovering" is shown with true as the
            // second argument, and "initializing" with false.
            if (IsReStart==true)
            {
                UserOptionsPaneManager.UpdateOptionPaneToInProgress(LanguageManager.GetDisplayText("String_AddinRecovering"),true);
            }
            else
            {
                userOptionsPaneManager.UpdateOptionPaneToInProgress(LanguageManager.GetDisplayText("String_AddinInitializing"),false);
            }
            preferredDeviceManager.Initialize();
            callEventHandler.Initialize();
            callForwardingManager.Initialize();
            audioManager.Initialize();
            phoneManager.Initialize();
            // Hands the shared AccountManager singleton the configuration manager before the
            // video, external-request and EC500 managers initialize.
            AccountManager.Instance.SetConfigurationDataManager(configurationDataManager);
            videoManager.Initialize();
            extRequestManager.Initialize();
            ec500Manager.Initialize();         
            myImageStore.Initialize();
        }

        /// <summary>
        /// Normal start-up path, the same as EnableMe(false), which also builds the provider
        /// factories.
        /// </summary>
        public bool Enable()
        {
            return EnableMe(false);
        }

        /// <summary>
        /// Enables the managers in order and returns false at the first failing step. The exception
        /// is a failure of communicatorManager or contactManager, which returns
        /// IsCommunicatorSignedOut, so a sign-out during enabling counts as success. Passing true
        /// skips BuildProviderFactories. The results of mocEventListener.Enable, DefinedProvider
        /// and settingsManager.Enable are not checked.
        /// </summary>
        public bool EnableMe(bool shutdownCancelled)
        {
            Logger.Debug(LOGTAG + "Enabling Bootstrapper.");
            try
            {
                // Each call adds a SessionEnding handler and Disable removes one. An out-of-memory
                // error is rethrown; any other registration error is logged, and enabling
                // continues.
                Application.Current.SessionEnding += new SessionEndingCancelEventHandler(Current_SessionEnding);
                Logger.UpdateLogFile(LOGTAG + "Register for Windows shut down event.");
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.UpdateLogFile(LOGTAG + "Register for Windows shut down event failed. " + e.Message);
            }


            if (!configurationDataManager.Enable())
            {
                Logger.Debug(LOGTAG + "ConfigurationDataManager.Enable() Failed");
                return false;
            }

            // Comes after configurationDataManager.Enable because it reads LyncVersion. On a
            // mismatch ValidateLyncVersion has already shown a dialog, so this only returns false.
            if (!ValidateLyncVersion())
            {
                return false;
            }

            if (!communicatorManager.Enable())
            {
                Logger.Debug(LOGTAG + "CommunicatorManager.Enable() Failed");
                return communicatorManager.IsCommunicatorSignedOut;
            }
            mocEventListener.Enable();

            if (!contactManager.Enable())
            {
                Logger.Debug(LOGTAG + "ContactManager.Enable() Failed");
                return communicatorManager.IsCommunicatorSignedOut;
            }

            if (!conversationManager.Enable())
            {
                Logger.Debug(LOGTAG + "ConversationManager.Enable() Failed");
                return false;
            }

            //We need to enable the bootstrapper on resume without building the factory providers
            if (!shutdownCancelled)
            {
                if (!BuildProviderFactories())
                {
                    return false;
                }
            }
            if (!callEventHandler.Enable())
            {
                Logger.Debug(LOGTAG + "CallEventHandler.Enable() Failed");
                return false;
            }

            if (!callForwardingManager.Enable())
            {
                Logger.Debug(LOGTAG + "CallForwardingEventHandler.Enable() Failed");
                return false;
            }

            if (!audioManager.Enable())
            {
                Logger.Debug(LOGTAG + "AudioEventHandler.Enable() Failed");
                return false;
            }

            if (!phoneManager.Enable())
            {
                Logger.Debug(LOGTAG + "PhoneManager.Enable() Failed");
                return false;
            }

            if (!extRequestManager.Enable())
            {
                Logger.Debug(LOGTAG + "extRequestManager.Enable() Failed");
                return false;
            }

            // we need to enable the preferredDeviceManager before the SwitchInProgress preference is checked in the settingsManager
            preferredDeviceManager.DefinedProvider();
            settingsManager.Enable();

            // If the client signed out during enabling, this returns true without starting
            // provider enablement or enabling video.
            if (communicatorManager.IsCommunicatorSignedOut)
            {
                return true;
            }

            // The IsBusy guard avoids the InvalidOperationException that RunWorkerAsync throws on
            // a busy worker; an enable that is still running is left to finish.
            if (!enableProviderWorker.IsBusy)
            {
                enableProviderWorker.RunWorkerAsync();
                // provider enable() code will work via worker dowork , the rest of the code in this function will keep running in parallel
            }

            // Video is enabled while the worker may still be running, so this false can be
            // returned before provider enablement has completed.
            if(!videoManager.Enable())
            {
                Logger.Debug(LOGTAG + "videoManager.Enable() Failed");
                
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// Kills the OneX engine when Windows is shutting down.
        /// </summary>
        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Calls KillOneXEngine directly, without the SwitchModeInProgress/OneXEnginNeedStop
            // gate that FinalCheckAndShutDown applies, and never sets e.Cancel.
            Logger.UpdateLogFile(LOGTAG + "Windows is shutting down.");

            KillOneXEngine();
        }

        /// <summary>
        /// Returns false and does nothing if a disable is already running; otherwise it tears down
        /// in the order below and returns true.
        /// </summary>
        public bool Disable()
        {
            if (!disableInProgress)
            {
                Logger.UpdateLogFile("start disable controller");
                disableInProgress = true;
                try
                {
                    popupManager.Clean("Galdevia Microsoft Lync Integration");
                    // Active calls are handled and the shutdown call status is set before
                    // conversationManager itself is disabled.
                    conversationManager.HandleActiveCallsOnDisable();
                    conversationManager.SetCallStatusAtShutdown();
                    conversationManager.Disable();
                    communicatorManager.Disable();
                    mocEventListener.Disable();
                    contactManager.Disable();
                    callEventHandler.Disable();
                    // The client instance is released only after the conversation, client,
                    // listener, contact and call-event managers have been disabled.
                    communicatorManager.ReleaseCommunicatorInstance();
                    extRequestManager.Disable();
                    preferredDeviceManager.Disable();
                    audioManager.Disable();
                    videoManager.Disable();
                    phoneManager.Disable();
                    callForwardingManager.Disable();
                    ec500Manager.Disable();
                    userOptionsPaneManager.Disable();
                    settingsManager.Disable();
                    configurationDataManager.Disable();
                    // Removes the handler added in EnableMe; this is skipped if any earlier step
                    // throws.
                    Application.Current.SessionEnding -= new SessionEndingCancelEventHandler(Current_SessionEnding);
                }
                catch (Exception e)
                {
                    Logger.UpdateLogFile("Controller.Disable: Issue on Shutdown.");
                    //Do not restart if restarting..
                    if (!communicatorManager.IsCommunicatorSignedOut)
                    {
                        Logger.Debug(LOGTAG + "Issue on Shutdown. Environment.Exit(). " + e.Message, e);
                        popupManager.ShowErrorMsg((Window)Application.Current.MainWindow, languageManager.GetDisplayText("String_RestartDueToError"));
                        Logger.UpdateLogFile("Controller.Disable: unnormal shutdown");
						Environment.Exit(0);
                    }
                    else
                    {
                        Logger.Debug(LOGTAG + e.StackTrace);
                    }
                }
                //Hide UserOptionPane
                userOptionsPaneManager.hide();

                // Runs even after a logged exception, so the engine kill check still happens;
                // disableInProgress is reset only after it.
                FinalCheckAndShutDown();

                disableInProgress = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each configured provider type, matched on its lowercased name, registers a factory
        /// with preferredDeviceManager. An empty list registers nothing and returns true.
        /// </summary>
        private bool BuildProviderFactories()
        {
            foreach (ProviderType providerType in configurationDataManager.GetProviderTypes())
            {
                if (providerType.ToString().ToLower().Equals("rest"))
                {
                    Logger.UpdateLogFile("PHONE Mode supported.");
                    restProviderFactory.Initialize();
                    preferredDeviceManager.AddProviderFactory(providerType, restProviderFactory);
                }
                if (providerType.ToString().ToLower().Equals("iporest"))
                {
                    Logger.UpdateLogFile("PHONE Mode supported.");
                    ipoRestProviderFactory.Initialize();
                    preferredDeviceManager.AddProviderFactory(providerType, ipoRestProviderFactory);
                }

                // The three computer-mode types share oneXProviderFactory. Each one listed
                // validates the engine version again and, if it is valid, initializes the process
                // manager and factory again before registering.
                if ((providerType.ToString().ToLower().Equals("cm323")) ||
                     (providerType.ToString().ToLower().Equals("cm323sc")) ||
                     (providerType.ToString().ToLower().Equals("telecommuter")))
                {

                    if (ValidateOneXVersion())
                    {
                        Logger.UpdateLogFile("COMPUTER Mode supported.");
                        oneXProcessManager.Initialize();
                        oneXProviderFactory.Initialize();
                        preferredDeviceManager.AddProviderFactory(providerType, oneXProviderFactory);
                    }
                    /* Ignore ComputerMode failure, switch to PhoneMode if possible() */
                    else if (configurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("rest")))
                    {
                        // Fallback when the engine version fails but "rest" is configured: warn
                        // the user, make rest the active provider and keep looping, so the method
                        // can still return true.
                        string messageText = this.LanguageManager.GetDisplayText("String_ComputerModeCallsFailedEnable") + " 6.0.1.08" + this.LanguageManager.GetDisplayText("String_OnlyPhoneMode");
                        Logger.UpdateLogFile(messageText);
                        popupManager.ShowErrorMsgDialog((Window)Application.Current.MainWindow, messageText, MessageBoxButton.OK);
                        this.configurationDataManager.ActiveProviderType = ProviderType.GetProviderType("rest");
                    }
                    // ok no Phone mode or... is possible
                    else
                    {
                        // No usable mode: the dialog is shown, and false makes EnableMe stop.
                        string messageText = this.LanguageManager.GetDisplayText("String_NoValidTelephonyMode");
                        Logger.UpdateLogFile(messageText);
                        popupManager.ShowErrorMsgDialog((Window)Application.Current.MainWindow, messageText, MessageBoxButton.OK);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns at once. The restart through Controller.Instance.DisableApplicationAndRestart is
        /// posted to the UI dispatcher at Send priority, so it runs on the UI thread rather than
        /// the caller's.
        /// </summary>
        public void HandleFatalMSClientError(Exception e)
        {
            Logger.UpdateLogFile(LOGTAG + "Fatal exception encountered while accessing Communicator " + e.ToString());

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
            
                //cleanup gets called on the different categories of manager instances
                Controller.Instance.DisableApplicationAndRestart();
            }), System.Windows.Threading.DispatcherPriority.Send, null);
            

        }

        /// <summary>
        /// Never returns. It closes the main window synchronously on the UI thread through Invoke,
        /// runs the engine kill check, then exits with code 0. Called from the constructor and from
        /// the worker completion handler.
        /// </summary>
        public void ShutdownAddinAndExit()
        {
            Logger.UpdateLogFile(LOGTAG + "ShutdownAddinAndExit");
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Application.Current.MainWindow.Close();
            }), System.Windows.Threading.DispatcherPriority.Send, null);

            FinalCheckAndShutDown();

            Environment.Exit(0);
        }

        /// <summary>
        /// Kills the engine processes when a mode switch is in progress or OneXEnginNeedStop is
        /// set. Any exception ends the process with Environment.Exit(0) instead of reaching the
        /// caller.
        /// </summary>
        private void FinalCheckAndShutDown()
        {
            //FinalCheckAndShutDown must never fail, otherwise the OneX process may not be killed

            Logger.UpdateLogFile(LOGTAG + "FinalCheckAndShutDown start");

            try
            {
                /* 
                 * only kill OneXEngine if preferredDevicemanager.SwitchModeInProgress==true 
                 * since the moc Onexengine is in prog we need to kill it here
                 * changed : target node (phone or computer) iwe need to kill onex engine also for COM_STANDALONE that is also initiated from the addin and the preferred device manager
                 */
                if (preferredDeviceManager.SwitchModeInProgress || OneXEnginNeedStop==true )
                {
                    KillOneXEngine();
                }


                Logger.UpdateLogFile(LOGTAG + "FinalCheckAndShutDown finished successfully.");
            }
            catch (Exception e1)
            {
                Logger.UpdateLogFile(LOGTAG + "FinalCheckAndShutDown encountered an error - the application is exiting" +e1);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Stops services without exiting. During a mode switch it kills the engine; otherwise it
        /// disables the preferred provider, but only when one exists and is in service.
        /// </summary>
        public void ShutDownServices()
        {
            Logger.UpdateLogFile(LOGTAG + "ShutDownServices");

            if (preferredDeviceManager.SwitchModeInProgress)
            {
                KillOneXEngine();
            }
            else
            {
                if ((preferredDeviceManager.GetPreferredProvider() != null)
                    && (preferredDeviceManager.GetPreferredProvider().ProviderInService))
                {
                    preferredDeviceManager.GetPreferredProvider().Disable();
                }
            }
        }

        public void HandleAppAlreadyRunning()
        {
            popupManager.ShowErrorMsg((Window)Application.Current.MainWindow, this.LanguageManager.GetDisplayText("String_LyncAddinAlreadyRunning"));
        }

        /// <summary>
        /// Kills only when oneXProcessManager reports no GUI process and the list holds exactly one
        /// engine process; with two or more engines, none is killed. Each Process the loop visits
        /// is disposed, killed or not, and the list is cleared at the end.
        /// </summary>
        private void KillOneXEngine()
        {
            Logger.UpdateLogFile("We are going to kill OneX engine.");

            // Get all instances of OneXEngine running in the system and kill them.
            System.Collections.ArrayList oneXEngineProcesses = oneXProcessManager.GetOneXCEngineProcess();
            if (!(oneXProcessManager.IsOneXGUIProcessExisting()))
            {
                foreach (Process p in oneXEngineProcesses)
                {
                    using (p)
                    {
                        if (oneXEngineProcesses.Count == 1 && !p.HasExited)
                        {
                            p.Kill();
                        }
                    }
                }
            }
            oneXEngineProcesses.Clear();
        }

        #region property accessors

        public string ClientSigninName
        {
            set { clientSigninName = value; }
            get { return clientSigninName; }
        }

        public IConfigurationDataManager ConfigurationDataManager
        {
            get { return configurationDataManager; }
        }

        public IConversationManager ConversationManager
        {
            get { return conversationManager; }
        }

        public IContactManager ContactManager
        {
            get { return contactManager; }
        }

        public ICallEventHandler CallEventHandler
        {
            get { return callEventHandler; }
        }

        public ICallForwardingManager CallForwardingManager
        {
            get { return callForwardingManager; }
        }

        public IEC500Manager EC500Manager
        {
            get { return ec500Manager; }
        }

        public ILanguageManager LanguageManager
        {
            get { return languageManager; }
        }

        public IPresenceEventHandler PresenceEventHandler
        {
            get { return communicatorManager.PresenceEventHandler; }
        }

        public IUserOptionsPaneManager UserOptionsPaneManager
        {
            get { return userOptionsPaneManager; }
        }

        public PreferredDeviceManager PreferredDeviceManager
        {
            get { return preferredDeviceManager; }
        }

        public SettingsManager SettingsManager
        {
            get { return settingsManager; }
        }

        public LyncClientManager CommunicatorManager
        {
            get { return communicatorManager; }
        }

        public ClientEventListener ClientEventListener
        {
            get { return mocEventListener; }
        }

        public IAudioManager AudioManager
        {
            get { return audioManager; }
        }

        public IPhoneManager PhoneManager
        {
            get { return phoneManager; }
        }

        public IPopupManager PopupManager
        {
            get { return popupManager; }
        }

        public IImageStore ImageStore
        {
            get { return myImageStore; }
        }

        public IClientManager ClientManager
        {
            get { return communicatorManager; }
        }

        public IVideoManager VideoManager
        {
            get { return videoManager; }
        }

        public IExtRequestManager ExtRequestManager
        {
            get { return extRequestManager; }
        }

        /// <summary>
        /// True while the provider enable worker started by EnableMe is busy.
        /// </summary>
        public bool IsProviderEnablementRunning
        {
            get
            {
                return (enableProviderWorker.IsBusy);
            }
        }

        public bool IsReStart
        {
            get { return isReStart; }
            set { isReStart = value; }
        }

        public bool ApplicationNeedStop
        {
            get { return applicationNeedStop; }
            set { applicationNeedStop = value; }
        }

        public bool OneXEnginNeedStop
        {
            get { return oneXEnginNeedStop; }
            set { oneXEnginNeedStop = value; }
        }
        #endregion

        /// <summary>
        /// Compares the configured Lync version against the minimum 4.0.7577.0 through
        /// ValidateVersionString. A version that is too old or can't be parsed shows an error
        /// dialog and returns false; an out-of-memory error is rethrown.
        /// </summary>
        private bool ValidateLyncVersion()
        {
            try
            {
                if (ValidateVersionString(configurationDataManager.LyncVersion, "4.0.7577.0"))
                {
                    Logger.UpdateLogFile("Successfully validated Lync Version " + configurationDataManager.LyncVersion + " is compatible with Lync Add-In.");
                }
                else
                {
                    string messageText = this.LanguageManager.GetDisplayText("String_ErrorInstallMocVersion") + " " + configurationDataManager.LyncVersion + " " + this.LanguageManager.GetDisplayText("String_InstallVerNotCompatible") + " 4.0.7577.0 " + this.LanguageManager.GetDisplayText("String_OrHigher");
                    Logger.UpdateLogFile(messageText);
                    popupManager.ShowErrorMsgDialog((Window)Application.Current.MainWindow, messageText, MessageBoxButton.OK);
                    return false;
                }

                return true;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exceptionDetail)
            {
                string messageText = this.LanguageManager.GetDisplayText("String_FailValidateMocVersion") + " " + configurationDataManager.LyncVersion +
                    " " + this.LanguageManager.GetDisplayText("String_InstallVerNotCompatible") + " 4.0.7577.0 " +
                    this.LanguageManager.GetDisplayText("String_OrHigher");

                Logger.UpdateLogFile(messageText + " " + exceptionDetail.Message);
                popupManager.ShowErrorMsgDialog((Window)Application.Current.MainWindow, messageText, MessageBoxButton.OK);
                return false;
            }
        }

        /// <summary>
        /// Compares dotted versions one numeric segment at a time: Split with count 2 takes off the
        /// first segment, and the method recurses on the rest. Example: "4.0.8000.0" vs
        /// "4.0.7577.0" goes 4=4, then 0=0, then 8000&gt;7577 and returns true. Equal versions end
        /// with both parts single and return true. "4" vs "4.0.7577.0" returns false because
        /// installed has fewer segments. Non-numeric segments throw FormatException, which the
        /// callers catch.
        /// </summary>
        private bool ValidateVersionString(string installedVersion, string requiredVersion)
        {
            char[] delimiter = ".".ToCharArray();

            string[] installed = installedVersion.Split(delimiter, 2);
            string[] required = requiredVersion.Split(delimiter, 2);

            if (Int32.Parse(installed[0]) < Int32.Parse(required[0])) {
                return false;
            }

            if (Int32.Parse(installed[0]) > Int32.Parse(required[0])) {
                return true;
            }

            if (installed.Length > 1)
            {
                if (required.Length == 1)
                {
                    return true;
                }
                else
                {
                    return ValidateVersionString(installed[1], required[1]);
                }
            }

            if (required.Length == 1) {
                return true;
            }

            return false;
        }

        private bool ValidateOneXVersion()
        {
            try
            {
                if (ValidateVersionString(ConfigurationDataManager.OneXEngineVersion, "6.0.1.08"))
                {
                    Logger.UpdateLogFile("Successfully validated OneXEngine Version " + ConfigurationDataManager.OneXEngineVersion + " is compatible with MC Add-In.");
                    return true;
                }
                else
                {
                    string messageText = this.LanguageManager.GetDisplayText("String_InstallFailureSparkVersion") + " " + ConfigurationDataManager.OneXEngineVersion + " " + this.LanguageManager.GetDisplayText("String_InstallVerNotCompatible") + "6.0.1.08 " + this.LanguageManager.GetDisplayText("String_OrHigher");
                    Logger.UpdateLogFile(messageText);
                    popupManager.ShowErrorMsgDialog((Window)Application.Current.MainWindow, messageText, MessageBoxButton.OK);
                    return false;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exceptionDetail)
            {
                string messageText = this.LanguageManager.GetDisplayText("String_FailValidateSparkVersion") + " " + ConfigurationDataManager.OneXEngineVersion + " " + this.LanguageManager.GetDisplayText("String_InstallVerNotCompatible") + " 6.0.1.08 " + this.LanguageManager.GetDisplayText("String_OrHigher");

                Logger.UpdateLogFile(messageText + " " + exceptionDetail.Message);
                popupManager.ShowErrorMsgDialog((Window)Application.Current.MainWindow, messageText, MessageBoxButton.OK);
                return false;
            }
        }

    }
}
