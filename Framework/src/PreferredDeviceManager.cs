/*
 * Chooses, enables and switches the single provider that handles calls, picking from providers
 * built by registered factories. Factories are registered with AddProviderFactory, and Initialize
 * pulls the collaborating managers from the bootstrapper. Enable then builds every provider once,
 * picks the active one from the installed types and the stored active provider type, wires the
 * event handlers to it and tries to enable it, falling back to another installed provider when
 * that fails. SwitchPreferredDevice later moves between providers on request and restores the old
 * one when the new one cannot start. A failed enable can lead to one restart attempt or a modal
 * login settings dialog on the UI thread, and each successful change writes the new type back to
 * the configuration data manager and reloads the settings options.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.Linq;
using System.Text;

namespace Framework
{
    /// <summary>
    /// The Preferred Device manager manages the switching of 
    /// providers in the Unified Client from CM+RSW, C323 phone 
    /// and desktop modes.
    /// </summary>
    public class PreferredDeviceManager : IManageable
    {
        #region Compile Constants

        /// <summary>
        /// Const logging tag starter
        /// </summary>
        private const string LOGTAG = "PreferredDeviceManager: ";

        #endregion Compile Constants

        #region Private Member variables

        /// <summary>
        /// ProviderFactories holds the service providers.
        /// </summary>
        private IDictionary<ProviderType, IProviderFactory> providerFactories =
            new Dictionary<ProviderType, IProviderFactory>();

        /// <summary>
        /// Preferred Provider. It can be RemoteOne or CM.
        /// </summary>
        private IProvider activeProvider;

        /// <summary>
        /// The preferred provider type.
        /// </summary>
        private ProviderType preferredProviderType;

        /// <summary>
        /// Providers holds the type of providers
        /// </summary>
        private IDictionary<ProviderType, IProvider> providers = new Dictionary<ProviderType, IProvider>();

        /// <summary>
        /// The configuration data manager
        /// </summary>
        private IConfigurationDataManager myConfigurationDataManager;

        /// <summary>
        /// The language manager
        /// </summary>
        private ILanguageManager myLanguageManager;

        /// <summary>
        /// My audio event handler
        /// </summary>
        private IAudioManager myAudioEventHandler;

        /// <summary>
        /// My video manager
        /// </summary>
        private IVideoManager myVideoManager;

        /// <summary>
        /// My call forwarding event handler
        /// </summary>
        private ICallForwardingManager myCallForwardingEventHandler;

        /// <summary>
        /// My call event handler
        /// </summary>
        private ICallEventHandler myCallEventHandler;

        /// <summary>
        /// My client manager
        /// </summary>
        private IClientManager myClientManager;

        /// <summary>
        /// My settings manager
        /// </summary>
        private SettingsManager mySettingsManager;

        /// <summary>
        /// My popup manager
        /// </summary>
        private IPopupManager myPopupManager;

        /// <summary>
        /// My user options pane manager
        /// </summary>
        private IUserOptionsPaneManager myUserOptionsPaneManager;

        /// <summary>
        /// The supported functions.
        /// </summary>
        private IList<string> mySupportedFunctions = new List<string>();

        /// <summary>
        /// The provider types.
        /// </summary>
        private IList<ProviderType> providerTypes = new List<ProviderType>();

        /// <summary>
        /// A value indicating whether [switch mode in progress].
        /// </summary>
        private bool switchModeInProgress;

        /// <summary>
        /// The switch mode timer.
        /// </summary>
        private int switchModeTimer;

        /// <summary>
        /// The bootstrapper.
        /// </summary>
        private IBootstrapper myBootstrapper;

        /// <summary>
        /// The provider enabled state
        /// </summary>
        private bool providerEnabled;

        /// <summary>
        /// Provider enabled state- condition set when the provider eables successfully
        /// or enables successfully after switching the provider.
        /// Also set to false, if setting the provider fails.
        /// </summary>
        private bool providerEnableSuccessfully;
        /// <summary>
        /// return configuration dialog window object
        /// </summary>
        public SettingsWindow configurationWindow { get; private set; }

        /// <summary>
        /// TC number selected from configuration panel
        /// </summary>
        private Tel selectedTelecommuterNumber;

        /// <summary>
        /// Filled from the bootstrapper in Initialize and handed to whichever provider is active by
        /// SetEventHandlers.
        /// </summary>
        private IEC500Manager myEC500EventHandler;
        #endregion Private Member variables

        #region Public property

        /// <summary>
        /// Add the service provider factory object into the providerFactories container.
        /// </summary>
        /// <param name="type">The type of the provider factory.</param>
        /// <param name="pf">The provider factory object.</param>
        public void AddProviderFactory(ProviderType type, IProviderFactory pf)
        {
            // Only the first factory registered for a type is kept, and later registrations with
            // the same type are ignored, so providerTypes never gains a duplicate either.
            // Registration has to happen before Enable, because DefinedProvider creates providers
            // from these factories only once.
            if (!providerFactories.ContainsKey(type))
            {
                providerFactories.Add(type, pf);
                if (!providerTypes.Contains(type))
                {
                    // providerTypes keeps registration order. DefinedProvider and the fallback
                    // code test this list to decide which mode is installed.
                    providerTypes.Add(type);
                }
            }
        }

        #endregion Public property

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the PreferredDeviceManager class.
        /// </summary>
        public PreferredDeviceManager(IBootstrapper myBootstrapper)
        {
            // Only the bootstrapper is stored here. The other managers are read from it in
            // Initialize, which must run before Enable or before any property that uses them.
            this.myBootstrapper = myBootstrapper;
        }

        #endregion Constructor

        /// <summary>
        /// The start up method
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            // Each manager reference is read once and cached. A different instance handed out by
            // the bootstrapper later is not picked up.
            this.myLanguageManager = this.myBootstrapper.LanguageManager;
            this.myCallForwardingEventHandler = this.myBootstrapper.CallForwardingManager;
            this.myCallEventHandler = myBootstrapper.CallEventHandler;
            this.myConfigurationDataManager = this.myBootstrapper.ConfigurationDataManager;
            this.myAudioEventHandler = this.myBootstrapper.AudioManager;
            this.mySettingsManager = this.myBootstrapper.SettingsManager;
            this.myPopupManager = this.myBootstrapper.PopupManager;
            this.myUserOptionsPaneManager = this.myBootstrapper.UserOptionsPaneManager;
            this.myClientManager = this.myBootstrapper.ClientManager;
            this.myVideoManager = this.myBootstrapper.VideoManager;
            this.myEC500EventHandler = this.myBootstrapper.EC500Manager;
        }

        /// <summary>
        /// Gets a value indicating whether [switch mode in progress].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [switch mode in progress]; otherwise, <c>false</c>.
        /// </value>
        public bool SwitchModeInProgress
        {
            // Raised and cleared only inside the three-argument SwitchPreferredDevice.
            get { return this.switchModeInProgress; }
        }

        public bool IsCommunicatorSignedOut
        {
            // Requires Initialize to have run, since the client manager is only set there.
            get { return myClientManager.IsCommunicatorSignedOut; }
        }

        /// <summary>
        /// Enable the active provider and these providers of the installed modes and register the calleventhandler, audioeventhandler and callforwardingeventhandler for the activeprovider.
        /// </summary>
        /// <returns>Enable the active provider.</returns>
        public bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");
            // Cleared before each attempt, so only a real enable during this call can set it and
            // trigger the settings reload with true inside EnableMe.
            providerEnableSuccessfully = false;
            // providerEnabled holds EnableMe's overall result, which also counts a fallback
            // provider or a queued login dialog as success. Only Disable clears it again.
            providerEnabled = EnableMe();
            return providerEnabled;
        }

        public Tel SelectedTelecommuterNumber
        {
            get
            {
                return selectedTelecommuterNumber;
            }
            set
            {
                // SwitchPreferredDevice overwrites this with the number it is given on every call.
                selectedTelecommuterNumber = value;
            }
        }

        /// <summary>
        /// Defined Provider.
        /// </summary>
        public void DefinedProvider()
        {
            // Providers are built only while no provider is active. Once a provider has been
            // chosen, later Enable calls reuse the same instances and skip the mode selection.
            if (null == activeProvider)
            {
                IProvider p;

                foreach (KeyValuePair<ProviderType, IProviderFactory> kvp in providerFactories)
                {
                    // One provider is created per registered factory and keyed by its type. The
                    // mode checks below only decide which of these becomes active.
                    p = kvp.Value.CreateProvider();
                    providers.Add(kvp.Key, p);
                }

                // The checks run in priority order, and only the first match applies. With cm323,
                // rest and cm323sc installed, for example, the cm323 and rest pair wins and the
                // cm323sc pairing is never considered. An installed telecommuter type takes
                // precedence over all of them.
                if (providerTypes.Contains(ProviderType.GetProviderType("telecommuter")))
                {
                    DefineProviderForTCEnabledMode();
                }
                else if (providerTypes.Contains(ProviderType.GetProviderType("cm323")) &&
                    providerTypes.Contains(ProviderType.GetProviderType("rest")))
                {
                    DefineProviderForCM323AndRestMode();
                }
                else if (providerTypes.Contains(ProviderType.GetProviderType("cm323sc")) &&
                    providerTypes.Contains(ProviderType.GetProviderType("cm323")))
                {
                    DefineProviderForCM323SCAndCM323Mode();
                }
                else if (providerTypes.Contains(ProviderType.GetProviderType("rest")))
                {
                    DefineProviderForRESTOnlyMode();
                }
                else if (providerTypes.Contains(ProviderType.GetProviderType("cm323")))
                {
                    DefineProviderForCM323OnlyMode();
                }
                else if (providerTypes.Contains(ProviderType.GetProviderType("cm323sc")))
                {
                    DefineProviderForCM323SCOnlyMode();
                }
                else if (providerTypes.Contains(ProviderType.GetProviderType("iporest")))
                {
                    // This is the last mode tried. With none of the listed types installed, no
                    // provider becomes active, and EnableMe logs that and returns false.
                    DefineProviderForIPORESTOnlyMode();
                }
            }
        }

        /// <summary>
        /// Defines provider for cm323 and rest mode.
        /// </summary>
        private void DefineProviderForCM323AndRestMode()
        {
            // The stored active type decides the first choice, and any stored value other than
            // cm323 makes rest the first choice. TryGetValue sets activeProvider to null when the
            // key is missing, so the second lookup then fills it and the stored type is rewritten
            // to match the provider actually chosen.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323"))
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("rest"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("rest");
                }
            }
            else
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("rest"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("cm323");
                }
            }
        }

        /// <summary>
        /// Defines provider for CM323SC and CM323 mode.
        /// </summary>
        private void DefineProviderForCM323SCAndCM323Mode()
        {
            // Same pattern as the cm323 and rest pair. cm323sc is tried first only when it is the
            // stored type, otherwise cm323 is, and the configuration is corrected to whichever
            // type the fallback lookup used.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323sc"))
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("cm323sc"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("cm323");
                }
            }
            else
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("cm323sc"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("cm323sc");
                }
            }
        }

        /// <summary>
        /// Defines provider for REST only mode.
        /// </summary>
        private void DefineProviderForRESTOnlyMode()
        {
            // Only a stored type of rest selects a provider. Any other stored value leaves
            // activeProvider null and the stored type unchanged, so EnableMe returns false.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("rest"))
            {
                providers.TryGetValue(ProviderType.GetProviderType("rest"), out activeProvider);
            }
        }

        /// <summary>
        /// Defines provider for IPO REST only mode.
        /// </summary>
        private void DefineProviderForIPORESTOnlyMode()
        {
            // Same rule as the rest-only mode: a stored type other than iporest leaves
            // activeProvider null.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("iporest"))
            {
                providers.TryGetValue(ProviderType.GetProviderType("iporest"), out activeProvider);
            }
        }

        /// <summary>
        /// Defines provider for CM323 only mode.
        /// </summary>
        private void DefineProviderForCM323OnlyMode()
        {
            // Same rule as the rest-only mode: a stored type other than cm323 leaves
            // activeProvider null.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323"))
            {
                providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider);
            }
        }

        /// <summary>
        /// Defines provider for CM323SC only mode.
        /// </summary>
        private void DefineProviderForCM323SCOnlyMode()
        {
            // Same rule as the rest-only mode: a stored type other than cm323sc leaves
            // activeProvider null.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323sc"))
            {
                providers.TryGetValue(ProviderType.GetProviderType("cm323sc"), out activeProvider);
            }
        }

        /// <summary>
        /// Defines provider for telecommuter enabled mode.
        /// </summary>
        private void DefineProviderForTCEnabledMode()
        {
            // Reached whenever a telecommuter type is installed. The sub-mode depends on which
            // cm323 variants are installed, and with neither of them no provider is chosen here,
            // so activeProvider stays null.
            if (providerTypes.Contains(ProviderType.GetProviderType("cm323")) &&
                providerTypes.Contains(ProviderType.GetProviderType("cm323sc")))
            {
                DefineProviderForCM323AndCM323SCAndTCMode();
            }
            else if (providerTypes.Contains(ProviderType.GetProviderType("cm323")))
            {
                DefineProviderForCM323AndTCMode();
            }
            else if (providerTypes.Contains(ProviderType.GetProviderType("cm323sc")))
            {
                DefineProviderForCM323SCAndTCMode();
            }
        }

        /// <summary>
        /// Defines provider for cm323, cm323sc and TC mode.
        /// </summary>
        private void DefineProviderForCM323AndCM323SCAndTCMode()
        {
            // A stored cm323 tries cm323 and then cm323sc, and a stored cm323sc tries cm323sc and
            // then cm323. Any other stored type, telecommuter included, selects nothing. The
            // cm323sc lookup sits in the condition itself, so activeProvider is already set when
            // that lookup succeeds.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323"))
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("cm323sc"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("cm323sc");
                }
            }
            else if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323sc") && !providers.TryGetValue(
                ProviderType.GetProviderType("cm323sc"), out activeProvider))
            {
                providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider);
                myConfigurationDataManager.ActiveProviderType =
                    ProviderType.GetProviderType("cm323");
            }
        }

        /// <summary>
        /// Defines provider for cm323 and TC mode.
        /// </summary>
        private void DefineProviderForCM323AndTCMode()
        {
            // A stored cm323 tries cm323 first and falls back to telecommuter. Every other stored
            // value tries telecommuter first and falls back to cm323. The stored type is rewritten
            // whenever the fallback is used.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323"))
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("telecommuter"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("telecommuter");
                }
            }
            else
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("telecommuter"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("cm323"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("cm323");
                }
            }
        }

        /// <summary>
        /// Defines provider for CM323SC and TC mode.
        /// </summary>
        private void DefineProviderForCM323SCAndTCMode()
        {
            // Mirrors the cm323 and telecommuter case, with cm323sc in place of cm323.
            if (myConfigurationDataManager.ActiveProviderType ==
                ProviderType.GetProviderType("cm323sc"))
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("cm323sc"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("telecommuter"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("telecommuter");
                }
            }
            else
            {
                if (!providers.TryGetValue(ProviderType.GetProviderType("telecommuter"), out activeProvider))
                {
                    providers.TryGetValue(ProviderType.GetProviderType("cm323sc"), out activeProvider);
                    myConfigurationDataManager.ActiveProviderType =
                        ProviderType.GetProviderType("cm323sc");
                }
            }
        }

        /// <summary>
        /// Enables me.
        /// </summary>
        /// <returns>Is active provider set to preferred device.</returns>
	    private bool EnableMe()
	    {
            Logger.UpdateLogFile(LOGTAG + "EnableMe");
            // The configured value is parsed as an integer and later passed to Thread.Sleep, so it
            // counts milliseconds: "2000" makes a switch to rest block for two seconds. int.Parse
            // throws on text that is not a whole number, which ends Enable with that exception.
            switchModeTimer = int.Parse(myConfigurationDataManager.SwitchModeTimer);
            // On the first call this builds the providers and chooses activeProvider. Later calls
            // keep the existing choice.
            DefinedProvider();

            Logger.UpdateLogFile("PreferredDeviceManager.Enable activeProvider=" +
                (null != activeProvider ? activeProvider.GetProviderType().ToString() : "null"));
            if (null != activeProvider)
            {
                // The event handlers are bound to the chosen provider before SetPreferredDevice
                // enables it.
                SetEventHandlers();

                // Runs on every Enable, before the provider starts. It compares the machine's
                // current host addresses with the hash saved last time and then stores the new
                // hash.
                DiscoverHostAddress();
                
                // The stored type is passed in as the preferred type. SetPreferredDevice returns
                // true both for a fresh enable and for a provider already in service. Only a fresh
                // or restarted enable sets providerEnableSuccessfully; a queued login dialog does
                // not. The extra reload with true therefore follows only a real enable during this
                // call.
                if (SetPreferredDevice(myConfigurationDataManager.ActiveProviderType))
                {
                    if (providerEnableSuccessfully)
                    {
                        // Invoke with Send priority runs the reload synchronously on the UI
                        // thread, so Enable does not return until the settings options are loaded.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            this.mySettingsManager.LoadAvailableSettingOptions(true);
                        }, DispatcherPriority.Send);
                    }
                    return true;
                }

                // When signed out, no fallback is attempted and the failure is reported directly.
                if (IsCommunicatorSignedOut)
                {
                    return false;
                }

                //Provider does not enable. Fallback with the rest of the providers installed.
                return ChangeProviderTypeOnEnable();
            }
            else
            {
                // Reached when no installed mode produced a provider for the stored type.
                Logger.UpdateLogFile("ActiveProvider is NULL.");
                return false;
            }
        }

        /// <summary>
        /// Handles provider enable fallback when the current/active providers fail to enable.
        /// </summary>
        /// <returns>The status of the provider enable fallback.</returns>
        private bool ChangeProviderTypeOnEnable()
        {
            // Called only from EnableMe after activeProvider failed to enable, so activeProvider
            // is set here. Both fallbacks start from cm323: to rest when rest is installed,
            // otherwise to cm323sc for two specific enable errors. Every other case returns false.
            Logger.Debug(LOGTAG + "ChangeProviderTypeOnEnable - active provider = " + activeProvider.GetProviderType());
            
            if ((activeProvider.GetProviderType() == ProviderType.GetProviderType("cm323")) &&
                providerTypes.Contains(ProviderType.GetProviderType("rest")))
            {
                // activeProvider is replaced by the rest provider before its enable result is
                // known, so on failure the rest provider, not cm323, remains the active one.
                providers.TryGetValue(ProviderType.GetProviderType("rest"), out activeProvider);

                if (activeProvider == null)
                {
                    return false;
                }

                // On success, UpdateSettingsOnNewProviderEnabled binds the handlers to the rest
                // provider, records its supported functions and stores rest as the active type.
                if (activeProvider.Enable())
                {
                    providerEnableSuccessfully = true;
                    UpdateSettingsOnNewProviderEnabled();
                    return true;
                }
                else
                {
                    providerEnableSuccessfully = false;
                    return false;
                }
            }

            Logger.Debug(LOGTAG + "CM/C323");
            if ((activeProvider.GetProviderType() == ProviderType.GetProviderType("cm323")) &&
                (providerTypes.Contains(ProviderType.GetProviderType("cm323sc"))))
            {
                // Only an extension-in-use or no-audio-devices error moves to cm323sc, and both
                // lead to the same type. Any other error ends the fallback with false, with cm323
                // still active.
                if ((activeProvider.GetProviderEnableError() == ProviderEnableError.ExtensionInUse))
                {
                    this.preferredProviderType = ProviderType.GetProviderType("cm323sc");
                }
                else if (activeProvider.GetProviderEnableError() == ProviderEnableError.NoAudioDevices)
                {
                    this.preferredProviderType = ProviderType.GetProviderType("cm323sc");
                }
                else
                {
                    return false;
                }

                // preferredProviderType is cm323sc at this point, so this looks up that provider.
                // TryGetValue leaves activeProvider null when it is missing.
                providers.TryGetValue(this.preferredProviderType, out activeProvider);

                if (activeProvider == null)
                {
                    return false;
                }

                // The stored type is written before the enable, so it stays cm323sc even if the
                // enable below fails.
                myConfigurationDataManager.ActiveProviderType = preferredProviderType;

                // The handlers point at cm323sc before it starts. After a success,
                // UpdateSettingsOnNewProviderEnabled binds them again.
                SetEventHandlers();
                if (activeProvider.Enable())
                {
                    UpdateSettingsOnNewProviderEnabled();
                    providerEnableSuccessfully = true;
                    return true;
                }
                else
                {
                    // The failed cm323sc provider remains activeProvider, and the method falls
                    // through to false.
                    providerEnableSuccessfully = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the settings (configuration) based on the new enabled provider.
        /// </summary>
        private void UpdateSettingsOnNewProviderEnabled()
        {
            Logger.Debug(LOGTAG + "Set Support Functions.");
            // Each step reads activeProvider, so this must run after it is reassigned. Supported
            // functions come from the newly active provider, the handlers are rebound to it, and
            // its type is saved as the configured active type. The settings options are then
            // reloaded with false on the UI thread, and the call waits for that to finish.
            this.SetSupportedFunctions(this.GetPreferredProvider().GetSupportedFunctions());
            this.SetEventHandlers();
            myConfigurationDataManager.ActiveProviderType = activeProvider.GetProviderType();
            
            Application.Current.Dispatcher.Invoke(delegate
            {
                this.mySettingsManager.LoadAvailableSettingOptions(false);
            }, DispatcherPriority.Send);
        }
        
        /// <summary>
        /// Sets the registered event handlers for the current active provider.
        /// </summary>
        private void SetEventHandlers()
        {
            // Every call goes through GetPreferredProvider, which returns activeProvider, so
            // activeProvider must be non-null and already reassigned. The same six managers are
            // given to whichever provider is active, and nothing here detaches them from a
            // previous provider.
            GetPreferredProvider().SetCallEventHandler(myCallEventHandler);
            GetPreferredProvider().SetCallForwardingEventHandler(myCallForwardingEventHandler);
            GetPreferredProvider().SetAudioEventHandler(myAudioEventHandler);
            GetPreferredProvider().SetVideoEventHandler(myVideoManager);
            GetPreferredProvider().SetSettingsEventHandler(this.mySettingsManager);
            GetPreferredProvider().SetEC500EventHandler(this.myEC500EventHandler);
        }

        /// <summary>
        /// Gets or sets the active provider.
        /// </summary>
        /// <value>The active provider.</value>
        public IProvider ActiveProvider
        {
            get { return activeProvider; }
            // Assigning through this setter neither binds handlers nor updates the stored type.
            // Only the enable and switch paths do that.
            set { activeProvider = value; }
        }

        /// <summary>
        /// Discovers IPv4 or IPv6 Local Host Address and maintains state variable for IP change
        /// </summary>
        private void DiscoverHostAddress()
        {
            string localMachineIpAddress;

            IPHostEntry localIPHost;

            StringBuilder myIpCacheSB = new StringBuilder(128);

            int i = 0;

            StringBuilder dnsSB;

            string newCache;

            // Holds the host name. Its address list is then resolved through DNS, which can block
            // and throws if resolution fails.
            localMachineIpAddress = Dns.GetHostName();
            localIPHost = Dns.GetHostEntry(localMachineIpAddress);
            Logger.UpdateLogFile("Hostname: " + localMachineIpAddress + "/" + localIPHost.AddressList[0].ToString());
            // The cache string is the host name, two spaces, then each address numbered from 1
            // with a trailing comma. For host H with addresses A and B it is "H  1: A, 2: B, ". A
            // change in the name, the addresses or their order changes the string.
            myIpCacheSB.Append(localMachineIpAddress).Append("  ");
            foreach (IPAddress addr in localIPHost.AddressList)
            {
                myIpCacheSB.Append(++i).Append(": ");
                myIpCacheSB.Append(addr.ToString()).Append(", ");
            }

            dnsSB = new StringBuilder();
            // Only the string's hash code, written as decimal digits, is kept. The comparison
            // below therefore works on two numbers rendered as text, not on the full address list.
            dnsSB.Append(myIpCacheSB.ToString().GetHashCode());
            newCache = dnsSB.ToString();

            Logger.UpdateLogFile("IPCache: dm " + myConfigurationDataManager.GetIPHash() + " current: " + newCache);
            // An empty stored hash means there is no earlier value, so nothing is shown. Otherwise
            // a different hash counts as a network change and queues a notice worded for the
            // active device type.
            if (!myConfigurationDataManager.GetIPHash().Equals(string.Empty))
            {
                if (!newCache.Equals(myConfigurationDataManager.GetIPHash()))
                {
                    //show a change in popup box
                    if (this.GetDeviceTypeByActiveProvider().Equals("computer"))
                    {
                        // BeginInvoke queues the pane update on the UI thread and returns at once,
                        // so Enable continues without waiting for the notice.
                        Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                myBootstrapper.UserOptionsPaneManager.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_NetworkChanged_Computer"), false);
                            }));
                    }
                    else if (this.GetDeviceTypeByActiveProvider().Equals("phone"))
                    {
                        Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                myBootstrapper.UserOptionsPaneManager.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_NetworkChanged_Phone"), false);
                            }));
                    }
                    else if (this.GetDeviceTypeByActiveProvider().Equals("telecommuter"))
                    {
                        Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                myBootstrapper.UserOptionsPaneManager.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_NetworkChanged_Telecommuter"), false);
                            }));
                    }
                }
            }
            else
            {
                Logger.UpdateLogFile("IPCache empty.");
            }
            // The new hash is saved on every call, changed or not, so a given change produces the
            // notice only once.
            myConfigurationDataManager.SetIPHash(newCache);
        }

        /// <summary>
        /// Disable the active provider and these providers of the installed modes.
        /// </summary>
        /// <returns>Disable the active provider.</returns>
        public bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");
            // With no active provider there is nothing to stop, and the method reports success.
            bool disabled = true;

            if (null != activeProvider)
            {
                disabled = activeProvider.Disable();
                Logger.UpdateLogFile(LOGTAG + "ActiveProvider Disabled " + activeProvider.GetProviderType().ToString() + " " + disabled);
            }
            // providerEnabled is cleared even when the provider's own disable reports failure.
            // providerEnableSuccessfully is left as it was.
            providerEnabled = false;
            return disabled;
        }

        /// <summary>
        /// Sets the preferred device.
        /// </summary>
        /// <param name="providerType">Type of the provider.</param>
        /// <returns>Active Provider set to the preferred device.</returns>
        public bool SetPreferredDevice(ProviderType providerType)
        {
            Logger.UpdateLogFile(LOGTAG + "SetPreferredDevice: " + providerType.ToString());
            // Only the requested type is recorded here. The provider that gets enabled is the
            // current activeProvider, which must already be set.
            preferredProviderType = providerType;

            // A provider already in service counts as success without another enable, and neither
            // providerEnableSuccessfully nor the settings are touched.
            if (activeProvider.ProviderInService)
            {
                return true;
            }

            bool enabled = activeProvider.Enable();

            if (enabled)
            {
                UpdateSettingsOnNewProviderEnabled();
                providerEnableSuccessfully = true;
                return true;
            }
            else
            {
                providerEnableSuccessfully = false;
            }

            Logger.UpdateLogFile(LOGTAG + "SetPreferredDevice cannot enable provider.");

            //Client signed out not displaying any error
            if (IsCommunicatorSignedOut)
            {
                return false;
            }

            // Only cm323, cm323sc and iporest get recovery handling. A failed rest enable returns
            // false straight away.
            if (providerType == ProviderType.GetProviderType("cm323") ||
                providerType == ProviderType.GetProviderType("cm323sc") ||
                providerType == ProviderType.GetProviderType("iporest"))
            {
                // The half-started provider is disabled before the restart attempt. The restart
                // enables it again only if the provider flagged that a restart is required.
                activeProvider.Disable();

                if (HandleRestartRequired(activeProvider))
                {
                    // A restart that enabled the provider counts as full success and gets the same
                    // settings refresh as a first enable.
                    UpdateSettingsOnNewProviderEnabled();
                    providerEnableSuccessfully = true;
                    return true;
                }
                // The signed-out state is read again after the restart attempt. When signed out,
                // no login dialog is queued.
                if (!IsCommunicatorSignedOut)
                {
                    // A true result means a settings dialog was queued for the user, not that the
                    // provider started. The method still returns true, but
                    // providerEnableSuccessfully stays false.
                    if (HandleLoginErrors(activeProvider))
                    {
                        return true;
                    }
                }
                else
                {
                    Logger.Debug(LOGTAG + "Login Error, but the communicator is signed out !");
                }
            }
            return false;
        }

        /// <summary>
        /// Switch the exisiting active provider and active with the new provider.
        /// </summary>
        /// <param name="providerType">The type of the provider the new active provider.</param>
        /// <returns>True if Switched else flase</returns>
        public bool SwitchPreferredDevice(ProviderType providerType, Tel telecommuterNumber)
        {
            // Same as the three-argument form with allowSameProvider false, so asking for the type
            // that is already active returns true without doing anything.
            return SwitchPreferredDevice(providerType, telecommuterNumber, false);
        }

        public bool RestartOneXEngine()
        {
            // Shows the out-of-service text as an in-progress state, queued on the UI thread
            // without waiting.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.myUserOptionsPaneManager.UpdateOptionPaneToInProgress(myLanguageManager.GetDisplayText("String_ProviderOutofService"), true);
            }));
            // The provider is disabled first. It is enabled again only through
            // HandleRestartRequired, which retries only when the provider's restart-required flag
            // is set. Without that flag the method returns false and the provider stays disabled.
            activeProvider.Disable();
            if (HandleRestartRequired(activeProvider))
            {
                UpdateSettingsOnNewProviderEnabled();
                providerEnableSuccessfully = true;
                // In both outcomes the option pane is refreshed to the active device type, which
                // does not change here.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.myUserOptionsPaneManager.updateOptionPane(GetDeviceTypeByActiveProvider());
                }));
                return true;
            }
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.myUserOptionsPaneManager.updateOptionPane(GetDeviceTypeByActiveProvider());
            }));
            return false;
        }

        /// <summary>
        /// Switch the exisiting active provider and active with the new provider.
        /// </summary>
        /// <param name="providerType">The type of the provider the new active provider.</param>
        /// <returns>True if Switched else flase</returns>
        public bool SwitchPreferredDevice(ProviderType providerType, Tel telecommuterNumber, bool allowSameProvider)
        {             
            Logger.UpdateLogFile(LOGTAG + "SwitchPreferredDevice: " + providerType.ToString());
            // The requested type and number are stored before any check, so they stay recorded
            // even when the switch is skipped or fails.
            preferredProviderType = providerType;
            selectedTelecommuterNumber = telecommuterNumber;

            // Compares against the active provider's type, so activeProvider must be set.
            // allowSameProvider forces the switch logic to run even for the same type.
            if ((providerType == this.activeProvider.GetProviderType()) && !allowSameProvider)
            {
                return true;
            }

            // Raised for the whole switch and cleared on every return path below, so callers
            // reading SwitchModeInProgress see false once this method returns.
            switchModeInProgress = true;
            IProvider oldActiveProvider = activeProvider;
            // Without a rest provider installed, the active provider object is never replaced. The
            // whole switch goes to its SwitchLoginModeOnSpark with the target type and number, and
            // on success the settings are refreshed from that same provider.
            if (!GetProviderTypes().Contains(ProviderType.GetProviderType("rest")))
            {

                if (!activeProvider.SwitchLoginModeOnSpark(false, providerType, telecommuterNumber))
                {
                    switchModeInProgress = false;
                    return false;
                }

                UpdateSettingsOnNewProviderEnabled();
                switchModeInProgress = false;
                return true;
            }
            // With rest installed, only cm323 and rest are handled as targets. Any other requested
            // type reaches the end and returns true with no provider change.
            if (providerType == ProviderType.GetProviderType("cm323"))
            {
                IProvider newActiveProvider;
                providers.TryGetValue(providerType, out newActiveProvider);
                bool disabled = oldActiveProvider.Disable();

                // The new provider only becomes active once the old one has disabled. If the
                // disable fails, the old provider stays active, is enabled again and the switch is
                // reported as failed.
                if (disabled)
                {
                    activeProvider = newActiveProvider;
                    SetEventHandlers();
                }
                else
                {
                    oldActiveProvider.Enable();
                    switchModeInProgress = false;
                    return false;
                }

                // The new provider is already active and has the handlers before it is enabled. If
                // the enable fails, it is disabled and then gets one restart chance and then the
                // login error handling. Either can still end the switch as successful, the latter
                // by queueing a settings dialog with cm323 left active.
                if (disabled && !newActiveProvider.Enable())
                {
                    newActiveProvider.Disable();
                    if (HandleRestartRequired(newActiveProvider))
                    {
                        UpdateSettingsOnNewProviderEnabled();
                        switchModeInProgress = false;
                        return true;
                    }
                    if (HandleLoginErrors(newActiveProvider))
                    {
                        switchModeInProgress = false;
                        return true;
                    }

                    // Neither recovery applied, so the old provider becomes active again, is
                    // enabled, and the switch reports failure.
                    activeProvider = oldActiveProvider;
                    oldActiveProvider.Enable();
                    switchModeInProgress = false;
                    return false;
                }

                // Normal success path: supported functions, handlers, stored type and settings are
                // refreshed for cm323.
                UpdateSettingsOnNewProviderEnabled();
                switchModeInProgress = false;
                return true;
            }
            else if (providerType == ProviderType.GetProviderType("rest"))
            {
                // A failed disable of the current provider is only logged, and the switch to rest
                // continues regardless.
                if (!activeProvider.Disable())
                {
                    Logger.UpdateLogFile("Unable to stop OneXEngine, provider can be changed to Phone mode.");
                }
                IProvider restProvider;
                providers.TryGetValue(ProviderType.GetProviderType("rest"), out restProvider);

                // activeProvider is replaced only once rest has enabled. On failure the old
                // provider is still active and is enabled again.
                if (restProvider.Enable())
                {
                    activeProvider = restProvider;
                    UpdateSettingsOnNewProviderEnabled();
                }
                else
                {
                    Logger.UpdateLogFile("There is a problem setting preferred device.");
                    oldActiveProvider.Enable();
                    switchModeInProgress = false;
                    return false; ;
                }

                // Blocks the calling thread for the configured switch-mode time in milliseconds,
                // while switchModeInProgress is still true.
                System.Threading.Thread.Sleep(switchModeTimer);
                switchModeInProgress = false;
                return true;
            }
            switchModeInProgress = false;
            return true;
        }

        /// <summary>
        /// Gets the type of the preferred provider.
        /// </summary>
        /// <value>The type of the preferred provider.</value>
        public ProviderType PreferredProviderType
        {
            get { return preferredProviderType; }
            // Written by SetPreferredDevice, SwitchPreferredDevice and the cm323sc fallback. It
            // can differ from the active provider's type, for example after a failed switch.
            set { preferredProviderType = value; }
        }

        /// <summary>
        /// Gets the preferred device.
        /// </summary>
        /// <returns>The preferred device.</returns>
        public IProvider GetPreferredProvider()
        {
            return activeProvider;
        }

        /// <summary>
        /// Gets the type of the provider.
        /// </summary>
        /// <returns>The type of the provider.</returns>
        public IList<ProviderType> GetProviderTypes()
        {
            return providerTypes;
        }

        /// <summary>
        /// Gets the type of the device by active provider.
        /// </summary>
        /// <returns>The device type.</returns>
        public string GetDeviceTypeByActiveProvider()
        {
            // The type's text is lower-cased before matching, so "CM323" and "cm323" both give
            // "computer". Unknown types fall back to "phone", the same as rest, iporest and
            // cm323sc. activeProvider must not be null.
            switch (activeProvider.GetProviderType().ToString().ToLower())
            {
                case "rest":
                case "iporest":
                case "cm323sc":
                    {
                        return "phone";
                    }

                case "cm323":
                    {
                        return "computer";
                    }

                case "telecommuter":
                    {
                        return "telecommuter";
                    }
                default:
                    {
                        return "phone";
                    }
            }
        }

        /// <summary>
        /// Sets the supported functions.
        /// </summary>
        /// <param name="supportedFunctions">The supported functions.</param>
        public void SetSupportedFunctions(IList<string> supportedFunctions)
        {
            // The list reference is stored as given, so any later change to that list is visible
            // through GetSupportedFunctions.
            mySupportedFunctions = supportedFunctions;
        }
        
        /// <summary>
        /// Gets the supported functions.
        /// </summary>
        /// <returns>The supported functions.</returns>
        public IList<string> GetSupportedFunctions()
        {
            return mySupportedFunctions;
        }

        /// <summary>
        /// Configure the login settings.
        /// </summary>
        /// <param name="reason">the reason for the configuration.</param>
        /// <param name="ext"></param>
        private void ConfigureLoginSettings(string reason, string ext)
        {
            Logger.Debug(LOGTAG + "ConfigureLoginSettings for " + reason);

            IUserOptionsPane uop = (IUserOptionsPane)myUserOptionsPaneManager.GetUserOptionsPane();
            // Only one settings window exists at a time. If one is already loaded the call does
            // nothing, and the reason and extension of that second request are dropped.
            if (this.configurationWindow == null || !this.configurationWindow.IsLoaded)
            {
                // The configuration options are loaded before the window is built from them.
                mySettingsManager.LoadConfigurationSettingOptions();
                configurationWindow = new ConfigureSettingsWindow(mySettingsManager,
                    myLanguageManager, myPopupManager, myUserOptionsPaneManager,
                    myAudioEventHandler, myBootstrapper, this);
                // Writes into the settings manager's current phone setting, which the window
                // shows. An empty ext keeps the existing extension.
                PhoneSetting currentPS = this.mySettingsManager.PhoneSetting;
                if (!string.IsNullOrEmpty(ext))
                {
                    currentPS.Extension = ext;
                }
                currentPS.ExtensionEditable = true;
                currentPS.PasswordEditable = true;
                currentPS.SetWarningText(reason);
                // ShowDialog is modal and blocks this UI-thread callback until the user closes the
                // window.
                configurationWindow.ShowDialog();
            }
        }

        private bool HandleRestartRequired(IProvider oneXProvider)
        {
            bool fbOnStatus = false;
            // Only a provider that flagged a restart gets a retry. The flag is cleared first, so
            // each time the provider sets it, it earns exactly one retry. The conversation manager
            // is told the provider is out of service before Enable is called again. Returns false
            // when no retry was made.
            if (oneXProvider.IsRestartRequired)
            {
                oneXProvider.IsRestartRequired = false;
                //  Just try again.
                Logger.Debug(LOGTAG + "Attempting provider restart");
                myBootstrapper.ConversationManager.HandleServiceProviderOutofService();
                fbOnStatus = oneXProvider.Enable();
                Logger.Debug(LOGTAG + "Provider restart returned [" + fbOnStatus + "]");
            }
            return fbOnStatus;
        }

        private bool HandleLoginErrors(IProvider oneXProvider)
        {
            bool needFB = false;
            string defaultExt = string.Empty;
            // The conditions are checked in this order, and only the first that holds queues a
            // dialog: invalid credentials, a different extension, an unreachable server, then an
            // out-of-service provider on the specially named system type. When none holds, false
            // is returned and nothing is shown.
            if (oneXProvider.IsInvalidLoginCredentials)
            {
                Logger.Debug(LOGTAG + "Invalid Login credentials");
                string popupText = string.Empty;

                // The text for bad credentials depends on the account. No user account gives the
                // not-configured text and pre-fills the default extension. Otherwise, a missing
                // password or a non-empty server list gives the invalid-login text, the named
                // system type with no domain gives the domain text, and anything else gives the
                // empty-server-list text.
                if (string.IsNullOrEmpty(AccountManager.Instance.GetUserAccount()))
                {
                    popupText = myLanguageManager.GetDisplayText("String_PhoneSettingNotConfigured");
                    defaultExt = GetDefaultExtension(oneXProvider);
                }
                else
                {
                    if (string.IsNullOrEmpty(AccountManager.Instance.GetUserPassword()) || !string.IsNullOrEmpty(AccountManager.Instance.GetServerList()))
                    {
                        popupText = myLanguageManager.GetDisplayText("String_PhoneSettingInvalidLogin");
                    }
                    else if (myConfigurationDataManager.SystemType == "CS1000" && string.IsNullOrEmpty(AccountManager.Instance.GetDomain()))
                    {
                        popupText = myLanguageManager.GetDisplayText("String_DomainCannotBeEmpty");
                    }
                    else
                    {
                        popupText = myLanguageManager.GetDisplayText("String_ServerListCannotBeEmpty");
                    }
                }

                needFB = true;
                // The dialog is queued on the UI thread and this method returns immediately, using
                // the popupText and defaultExt captured at this point. Only this branch can carry
                // a non-empty extension.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.ConfigureLoginSettings(popupText, defaultExt);
                }), DispatcherPriority.Send);
            }
            else if (oneXProvider.IsDifferentExtension())
            {
                // A different extension, like an unreachable server below, queues the dialog with
                // its matching text and an empty extension, keeping whatever extension is already
                // configured.
                needFB = true;
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.ConfigureLoginSettings(myLanguageManager.GetDisplayText("String_PhoneSettingProvMismatch"), defaultExt);
                }), DispatcherPriority.Send);
            }
            else if (oneXProvider.ServerUnreachable)
            {
                needFB = true;
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.ConfigureLoginSettings(myLanguageManager.GetDisplayText("String_ServerUnreachable"), defaultExt);
                }), DispatcherPriority.Send);
            }
            //Invalid Special Setting in case of CS1000
            else if (!oneXProvider.ProviderInService && myConfigurationDataManager.SystemType == "CS1000")
            {
                // This check applies only when the configured system type matches the named value.
                // For other systems, an out-of-service provider with none of the flags above
                // yields false.
                needFB = true;
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.ConfigureLoginSettings(myLanguageManager.GetDisplayText("String_PhoneSettingInvalidServer"), defaultExt);
                }), DispatcherPriority.Send);
            }
            
            // All three flags are cleared whichever branch ran, so the next failed enable is
            // judged only on the flags it sets itself.
            oneXProvider.IsInvalidLoginCredentials = false;
            oneXProvider.SetIsDifferentExtension(false);
            oneXProvider.ServerUnreachable = false;

            return needFB;
        }

        private string GetDefaultExtension(IProvider oneXProvider)
        {
            // Either way the static Tel.MyDiallingRules is replaced, which affects every user of
            // those shared rules, and the extension is then read from Tel. When the XML helper
            // reports no configuration, the rules are built from the configuration data manager
            // and merged with the XML rules; otherwise the provider's own rules are used.
            XMLHelper xmlHelper = XMLHelper.Instance(this.myConfigurationDataManager);
            if (!xmlHelper.OneXConfigured())
            {
                Tel.MyDiallingRules = new DiallingRules(myConfigurationDataManager);
                Tel.MyDiallingRules.Merge(xmlHelper.GetDiallingRules());
            }
            else
            {
                Tel.MyDiallingRules = oneXProvider.GetDiallingRules();
            }

            return Tel.MyNumberExtension;
        }

        /// <summary>
        /// Provider enabled state
        /// </summary>
        public bool ProviderEnabled
        {
            // Holds the overall result of the last Enable until Disable clears it.
            get { return providerEnabled; }
        }

        /// <summary>
        /// Provider enabled state- condition set when the provider eables successfully
        /// or enables successfully after switching the provider.
        /// Also set to false, if setting the provider fails.
        /// </summary>
        public bool ProviderEnabledSuccessfully
        {
            // True only after a provider enable succeeded on a path that sets it. An
            // already-in-service provider or a queued login dialog leaves it unchanged, which
            // right after Enable's reset means false.
            get { return providerEnableSuccessfully; } 
        }
    }
}
