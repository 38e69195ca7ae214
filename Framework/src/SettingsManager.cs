/*
 * Builds and manages the client's list of settings pages, and separately watches Windows
 * accessibility events from the client's process. SettingsManager takes its collaborators from the
 * bootstrapper in Initialize. Enable then trims the support directory, fills settingItems
 * according to the active provider type and subscribes to dialling-rule changes; Disable removes
 * the subscription and clears the list. When the settings window initializes, the items are copied
 * into the observable settingList and device status is refreshed, while save, cancel and
 * advanced-mode calls loop over settingItems. ClientEventListener installs a WinEvent hook on the
 * process that owns the client window and turns move/size and menu-popup events into public flags.
 * Both classes need Initialize before Enable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Framework
{
    /// <summary>
    /// Holds one field per kind of settings page so the typed getters can hand out the instance
    /// from the latest load, while settingItems records which pages are actually listed; a field
    /// keeps its old instance after the list is cleared until a later load replaces it.
    /// </summary>
    public class SettingsManager: IManageable
    {
        private const string LOGTAG = "SettingsManager: ";
        /// <summary>
        /// Limit in bytes, compared in Enable against the total that Utilities.GetDirectorySize
        /// reports for the add-in support directory.
        /// </summary>
        private const long maxSupportDirSize = 20000000;    // 20MB is the max directory size

        ILanguageManager myLanguageManager = null;
        IConfigurationDataManager myConfigurationDataManager = null;
        PreferredDeviceManager myPreferredDeviceManager = null;
        IConversationManager myConversationManager = null;
        IAudioManager myAudioManager = null;
        IPhoneManager myPhoneManager = null;
        IPopupManager myPopupManager = null;
        IBootstrapper myBootstrapper = null;

        IImageStore myImageStore = null;
        IVideoManager myvideoManager = null;
        IEC500Manager myEC500Manager = null;

        /// <summary>
        /// Working list that the Load methods fill in display order and that save, cancel and
        /// advanced-mode calls walk; settingList is refreshed from it only when the window's
        /// SourceInitialized handler runs.
        /// </summary>
        private List<ISetting> settingItems = new List<ISetting>();
        private ObservableCollection<ISetting> settingList = new ObservableCollection<ISetting>();

        AudioSetting audioSetting = null;
        DialPlanSettings dialPlanSettings = null;
        AdvancedSetting advancedSettings = null;
        GeneralSetting generalSetting = null;
        PhoneSetting phoneSetting = null;
        AboutSetting aboutSetting = null;
        TeleCommuterSetting teleCommuterSetting = null;
        SupportSetting supportSetting = null;
        VideoSetting videoSetting = null;
        EC500Settings ec500Settings = null;

       
        /// <summary>
        /// Set by LoadConfigurationSettingOptions; while true, SourceInitialized skips the audio
        /// and video device refresh.
        /// </summary>
        bool configuration = false;

        public SettingsManager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
        }


        /// <summary>
        /// Only copies references out of the bootstrapper, so it must run before Enable or any Load
        /// method, which dereference these fields directly.
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            myLanguageManager = myBootstrapper.LanguageManager;
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myAudioManager = myBootstrapper.AudioManager;
            myPhoneManager = myBootstrapper.PhoneManager;
            myPopupManager = myBootstrapper.PopupManager;
            myImageStore = myBootstrapper.ImageStore;
            myvideoManager = myBootstrapper.VideoManager;
            myEC500Manager = myBootstrapper.EC500Manager;

        }

        public bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling ...");
            long deletedFileSize = 0;
            // Creating the directory first means the size read and any pruning that follow act on
            // a directory that exists.
            Utilities.CreateDirectoryIfNeeded(myConfigurationDataManager.GetAddinSupportDirectory);
            long currentDirSize = Utilities.GetDirectorySize(myConfigurationDataManager.GetAddinSupportDirectory, string.Empty);
            string fileExtension = ".zip";
            if (maxSupportDirSize < currentDirSize)
            {
                Logger.UpdateLogFile("Support directory pruning required. Size: " + currentDirSize);
                // Each pass subtracts the size of the oldest .zip file removed, until the running
                // total is at or under 20,000,000 bytes or a pass removes nothing. For example, 23 MB with 2 MB archives
                // takes two deletions: 23 to 21 to 19 MB. The loop relies on DeleteOldestFile
                // returning the number of bytes it removed.
                while (maxSupportDirSize < currentDirSize)
                {
                    deletedFileSize = Utilities.DeleteOldestFile(myConfigurationDataManager.GetAddinSupportDirectory, 
                                                                 fileExtension, 
                                                                 LOGTAG);
                    // A zero or negative return is taken as nothing removed, which ends pruning
                    // even while the running total is still over the limit.
                    if (deletedFileSize <= 0)
                    {
                        break;
                    }
                    // The total is tracked by subtraction rather than measured again, so files
                    // that are not .zip archives count toward the size but are not removed here.
                    currentDirSize = currentDirSize - deletedFileSize;
                }
            }
            else
            {
                Logger.UpdateLogFile("Support directory pruning not required. Size: " + currentDirSize);
            }

            // Passing true rebuilds the list from scratch, including a new TeleCommuterSetting
            // instead of one carried over from an earlier load.
            LoadAvailableSettingOptions(true);
            // Subscribed after the list is built so OnDiallingRulesChanged sees this load's
            // telecommuter page; Disable removes it with a new delegate instance, which works
            // because delegate removal matches on target and method.
            Tel.DiallingRulesChanged += new Tel.DiallingRulesChangedHandler(OnDiallingRulesChanged);

            return true;
        }

        public bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");
            Tel.DiallingRulesChanged -= new Tel.DiallingRulesChangedHandler(OnDiallingRulesChanged);
            ClearSettingOptions();

            return true;
        }


        /// <summary>
        /// Property on whether we are showing configuration only (i.e. no account tab)
        /// </summary>
        public bool Configuration
        {
            set { configuration = value; }
            get { return this.configuration; }
        }

        public bool IsRESTActiveProvider
        {
            // Same comparison LoadAvailableSettingOptions uses to decide whether the phone,
            // dial-plan and device pages are left out.
            get { return myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("rest")); }
        }

        public bool IsForMOC
        {
            get { return myConfigurationDataManager.IsForMoc; }
        }

        /// <summary>
        /// Owner window handle of the SettingsWindow
        /// </summary>
        public IntPtr BarHandle { get; set; }

        /// <summary>
        /// For rest the list becomes General, Support, About. For iporest it is Phone, Dial Plan,
        /// an optional Advanced page, Support, About. Any other provider gets General, Phone, Dial
        /// Plan, then Telecommuter, Audio, Video and EC500 where their own checks pass, then
        /// Advanced, Support and About. Advanced is added only in debug mode on a CS1000 system.
        /// </summary>
        public void LoadAvailableSettingOptions(bool isFromEnable)
        {
            ISetting myTelecommuterSetting = null;
       
            Logger.Debug(LOGTAG + " loadAvailableSettingOptions");

            // With isFromEnable false the existing telecommuter page object is kept, together with
            // whatever state it holds. It is found by comparing SettingName with the localized
            // display text, so a page whose name differs from that text is not carried over.
            if (isFromEnable)
            {
                ClearSettingOptions();        
            }
            else
            {
                //Preserve the TeleCommuterSettings
                foreach (ISetting item in settingItems)
                {
                    // If more than one item matches, the last one found is the one kept.
                    if (item.SettingName.Equals(myLanguageManager.GetDisplayText("String_TeleCommuterSetting")))
                    {
                        myTelecommuterSetting = item;
                    }
                }
                // The clear comes after the search because the search reads the old list.
                ClearSettingOptions();
            }
      
            //IPOS is not supported for the following setting options

            if (!myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("iporest")))
            {
                generalSetting = new GeneralSetting(myLanguageManager,
                                                    myConfigurationDataManager,
                                                    myImageStore,
                                                    myPopupManager);
                settingItems.Add(generalSetting);
            }

            if (!myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("rest")))
            {
                LoadPhoneSettingOptions();

                LoadDialPlanSettingOptions();

                //IPOS is not supported for the following setting options
                if (!myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("iporest")))
                {
                    // On a reload the preserved item is passed in, so the same instance is
                    // re-added rather than a new one built.
                    LoadTelecommuterSettingOptions(isFromEnable, myTelecommuterSetting);

                    LoadAudioSettingOptions();

                    LoadVideoSettingOptions();

                    LoadEC500SettingOptions();
                }
                
                if (myConfigurationDataManager.isInDebugMode() && myConfigurationDataManager.SystemType == "CS1000")
                {
                    advancedSettings = new AdvancedSetting(myLanguageManager, myPreferredDeviceManager);
                    settingItems.Add(AdvancedSettings);
                }
            }

            // The GetSettingsResponse branch of HandleSparkSettingEvent writes DebugOneXMode into
            // supportSetting, so the page is assigned before the debug settings request is sent.
            supportSetting = new SupportSetting(myLanguageManager, myConfigurationDataManager, this);
            myPreferredDeviceManager.ActiveProvider.GetSettingsRequestDebug();

            settingItems.Add(supportSetting);

            aboutSetting = new AboutSetting(myLanguageManager, myConfigurationDataManager);
            settingItems.Add(aboutSetting);
    
        }

        /// <summary>
        /// The second constructor argument is whether no conversation is in a call, read once when
        /// the page is built.
        /// </summary>
        private void LoadPhoneSettingOptions()
        {
            phoneSetting = new PhoneSetting(myLanguageManager, 
                                            !myConversationManager.IsAnyConversationInaCall(), 
                                            myPopupManager,
                                            myConfigurationDataManager);
            phoneSetting.LoadFromAccountManager();
            
            // For iporest the extension and the password are made editable after
            // LoadFromAccountManager has run, setting aside whatever values it left in these
            // flags.
            if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("iporest")))
            {
                phoneSetting.ExtensionEditable = true;
                phoneSetting.PasswordEditable = true;
            }

            settingItems.Add(phoneSetting);
        }

        private void LoadTelecommuterSettingOptions(bool isFromEnable, ISetting myTelecommuterSetting)
        {
            // The check covers all configured provider types, not only the active one, so a
            // telecommuter page can appear while another provider is active.
            if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("telecommuter")))
            {
                if (isFromEnable)
                {
                    teleCommuterSetting = new TeleCommuterSetting(myLanguageManager, 
                                                                  myPopupManager, 
                                                                  myPreferredDeviceManager, 
                                                                  myBootstrapper, 
                                                                  myConfigurationDataManager);
                    settingItems.Add(teleCommuterSetting);
                }
                else
                {
                    // On a reload with no telecommuter page in the old list, none is added and the
                    // teleCommuterSetting field keeps its earlier instance.
                    if (myTelecommuterSetting != null)
                    {
                        settingItems.Add(myTelecommuterSetting);
                    }
                }
            }
        }

        private void LoadAudioSettingOptions()
        {
            //The Audio settings is only supported for CM323.
            if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("cm323")))
            {
                // As with the phone page, the in-call state is sampled once at load time.
                audioSetting = new AudioSetting(myLanguageManager,
                                                myPreferredDeviceManager,
                                                !myConversationManager.IsAnyConversationInaCall(),
                                                myAudioManager);
                if (myConfigurationDataManager.SystemType.Equals("CS1000"))
                {
                    // Visibility.Hidden hides the alerting-device group but keeps its layout
                    // space, unlike Collapsed.
                    audioSetting.AlertingDeviceGroupBoxVisibility = Visibility.Hidden;
                }
                settingItems.Add(audioSetting);

                // The page is already in the list before these device status and playback-volume
                // queries run.
                myAudioManager.GetAudioDevicesStatus();
                myAudioManager.CheckPlayBackDeviceVolume();
            }
        }
		
		private void LoadDialPlanSettingOptions()
		{
			dialPlanSettings = new DialPlanSettings(myLanguageManager, myPreferredDeviceManager, myConversationManager);
            settingItems.Add(dialPlanSettings);
		}

        private void LoadVideoSettingOptions()
        {
            if (myConfigurationDataManager.AdminEnableVideo)
            {
                // The video page is created once and kept across reloads, so its
                // ProviderRestartRequired flag carries over to later loads and to
                // HandleOutstandingRestart.
                if(videoSetting ==null)
	            {
		             videoSetting = new VideoSetting(myLanguageManager,
                                                myConfigurationDataManager,
                                                myPreferredDeviceManager,
                                                myvideoManager);
	            }
                // The camera-info request must succeed first. Then a video settings request is
                // sent only when a provider exists, no such request is in progress and no response
                // has been received; if it is skipped, the camera-info result alone decides.
                // Example: camera info returns true and a response was already received, so no new
                // request goes out and the page is added.
                bool bContinue = myvideoManager.RequestGetVideoCameraInfo();

                if (bContinue
                    && myPreferredDeviceManager.ActiveProvider != null
                    && !myPreferredDeviceManager.ActiveProvider.IsGetSettingsRequestVideoInProgress
                    && !myvideoManager.ReceivedVideoGetSettingsResponse)
                {
                    bContinue = myvideoManager.RequestGetVideoSettings(videoSetting.ProviderRestartRequired);
                }

                if (bContinue)
                {
                    settingItems.Add(videoSetting);
                }
                else
                {
                    Logger.UpdateLogFile("SettingsManager: LoadVideoSettingOptions: Cannot populate video settings - VideoSettings dialog not loaded");
                }
            }
        }

        private void LoadEC500SettingOptions()
        {
            if (myConfigurationDataManager.AdminEnableEC500Feature)
            {
                // Either cm323 or cm323sc among the configured provider types qualifies; the
                // status request is sent before EC500FeatureIsEnabled is read, and the page is
                // added only when that returns true.
                if (myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323")) ||
                    myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323sc")))
                {
                    myEC500Manager.SparkEC500Status();
                    if (myEC500Manager.EC500FeatureIsEnabled())
                    {
                        ec500Settings = new EC500Settings(myLanguageManager,
                                                          myConfigurationDataManager,
                                                          myEC500Manager);
                        settingItems.Add(ec500Settings);
                    }
                }
            }
        }
   

        /// <summary>
        /// Builds the reduced list used when only configuration is shown: a Phone page and an About
        /// page. The Configuration flag set here stays true until a caller sets it through the
        /// property, and it makes SourceInitialized skip the device refresh.
        /// </summary>
        public void LoadConfigurationSettingOptions()
        {
            Logger.Debug(LOGTAG + "LoadConfigurationSettingOptions");
            Configuration = true;
            ClearSettingOptions();

            phoneSetting = new PhoneSetting(myLanguageManager,
                                            !myConversationManager.IsAnyConversationInaCall(),
                                            myPopupManager,
                                            myConfigurationDataManager);

            phoneSetting.LoadFromAccountManager();
            settingItems.Add(phoneSetting);

            aboutSetting = new AboutSetting(myLanguageManager, myConfigurationDataManager);
            settingItems.Add(aboutSetting);
        }

        /// <summary>
        /// Runs once the settings window has a handle. It hands the owner handle to the pages that
        /// use it, then rebuilds settingList from settingItems so the observable list matches the
        /// current items. Any exception except OutOfMemoryException is logged and swallowed, which
        /// can leave later steps undone.
        /// </summary>
        public void SettingsManager_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                if (phoneSetting != null)
                {
                    // BarHandle has to be set before this handler runs, or the pages receive
                    // IntPtr.Zero, the default of an unset IntPtr property.
                    phoneSetting.WinHandle = BarHandle;
                }
                if (teleCommuterSetting != null)
                {
                    teleCommuterSetting.WinHandle = BarHandle;
                }

                settingList.Clear();
                foreach(ISetting setting in settingItems)
                {
                    settingList.Add(setting);
                }
               
                if (! Configuration)
                {
                    // Update the audio settings, in case audio devices were changed outside of the lync client
                    myAudioManager.GetAudioDevicesStatus();                  

                    // Update also the video device settings, in case video devices were changed outside of the lync client
                    if (myvideoManager != null )
                    {
                        myvideoManager.RequestGetVideoCameraInfo();
                    }
                }
                // Runs last and reads the restart flag of the kept videoSetting.
                HandleOutstandingRestart();
            } // try
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.Debug("SettingsManager:  SettingWindow_SourceInitialized Exception ", exception);
            }
        }

        /// <summary>
        /// This method calls each of the setttings to see if there are any changes needing to be saved.
        /// Returns true if all setting changes are saved successfully, if not returns false.
        /// </summary>
        public bool SaveSettingChanges()
        {
            Logger.Debug(LOGTAG + " SaveSettingChanges");
            // okResult starts true and is only ever cleared, so one failing page makes the call
            // return false while every other page still gets its SaveChanges call.
            bool okResult = true;
            foreach (ISetting setting in settingItems)
            {
                try
                {
                    if (!setting.SaveChanges())
                    {
                        Logger.UpdateLogFile(LOGTAG + "Save changes to " + setting.SettingName + " failed.");
                        okResult = false;
                    }
                } // try
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    // A page that throws is logged and sets okResult to false, like a page whose
                    // SaveChanges returned false.
                    Logger.UpdateLogFile(LOGTAG + "Save changes to " + setting.SettingName + " failed." + exception.ToString());
                    okResult = false;
                }
            }

            // For iporest the account settings are pushed to the preferred provider after the loop
            // whatever okResult is, using what AccountManager.GetServerUpdates returns.
            if (myConfigurationDataManager.ActiveProviderType.Equals(ProviderType.GetProviderType("iporest")))
            {
                myPreferredDeviceManager.GetPreferredProvider().SetAccountSettings(AccountManager.Instance.GetServerUpdates());
            }

            return okResult;
        }

        /// <summary>
        /// This method calls each of the settiings to tell them return their settings back to original values.
        /// </summary>
        public void CancelSettingChanges()
        {
            Logger.Debug(LOGTAG + " CancelSettingChanges");
            // Every page gets UndoChanges even if an earlier one throws; failures are only logged
            // and are not reported to the caller.
            foreach (ISetting setting in settingItems)
            {
                try
                {
                    setting.UndoChanges();
                } // try
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Logger.UpdateLogFile(LOGTAG + "Cancel changes to " + setting.SettingName + " failed." + exception.ToString());
                }
            }
        }

        /// <summary>
        /// This method removes the setting options from the available settings list.
        /// </summary>
        public void ClearSettingOptions()
        {
           Logger.Debug(LOGTAG + " ClearSettingOptions");

            // before clearing the list, unload the support setting
           if (supportSetting != null)
           {
               supportSetting.UnloadSupportSetting();
           }
            // supportSetting is not reset, so after a clear the field still refers to the page
            // just unloaded until the next load assigns a new one.
            settingItems.Clear();
        }

        public ISetting GetCurrentAudioSettings()
        {
            // The audioSetting field can hold a page from an earlier load that is no longer
            // listed, for example after the provider changed; the Contains check returns null
            // then, and also when audioSetting is null and the list holds no null entry.
            if (settingItems.Contains(audioSetting))
            {
                return audioSetting;
            } // if

            return null;
        }

        /// <summary>
        /// Unlike GetCurrentAudioSettings, this getter and those below return the field as last
        /// assigned, whether or not that page is in the current list, or null if it was never
        /// built.
        /// </summary>
        public PhoneSetting PhoneSetting
        {
            get
            {
                return phoneSetting;
            }
        }

        /// <summary>
        /// Getter to get the video settings object.
        /// </summary>
        public VideoSetting VideoSetting
        {
            get
            {
                return videoSetting;
            }
        }

        /// <summary>
        /// Getter to get the dial plan settings object.
        /// </summary>
        public DialPlanSettings DialPlanSettings
        {
            get
            {
                return dialPlanSettings;
            }
        }
        /// <summary>
        /// Getter to get the advanced settings object.
        /// </summary>
        public AdvancedSetting AdvancedSettings
        {
            get
            {
                return advancedSettings;
            }
        }

        public EC500Settings EC500Settings
        {
            get
            {
                return ec500Settings;
            }
        }

        // for unit test only
        public List<ISetting> SettingItems
        {
            get { return settingItems; }
            set { settingItems = value; }
        }

        // for unit test only
        public ObservableCollection<ISetting> SettingList
        {
            get { return settingList; }
            set { settingList = value; }
        }

        /// <summary>
        /// Enable or Disable the advanced settings of each setting based on the value of advancedSettingsEnabled
        /// </summary>
        /// <param name="advancedSettingsEnabled"></param>
        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {
            // Null entries are skipped, and a page that throws is logged without stopping the
            // loop.
            foreach (ISetting setting in settingItems)
            {
                try
                {
                    if (setting != null)
                    {
                        setting.EnableAdvancedSettings(advancedSettingsEnabled);
                    }
                } // try
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Logger.UpdateLogFile(LOGTAG + "EnableAdancedSettings changes to " + setting.SettingName + " failed." + exception.ToString());
                }
            }
        }

        /// <summary>
        /// EventType is matched as a plain string and other event types are ignored. A
        /// GetSettingsResponse with a non-zero StatusCode changes nothing and is not logged beyond
        /// the entry line.
        /// </summary>
        public void HandleSparkSettingEvent(SettingEventArgs e)
        {
            Logger.Debug(LOGTAG + "HandleSparkSettingEvent " + e.EventType);
            if (e.EventType == "GetSettingsResponse")
            {
                // On success the debug flag is written both to the support page and to the
                // configuration manager so the two agree.
                if (e.StatusCode == 0)
                {
                    // get status:SUCCESS
                    supportSetting.DebugOneXMode = e.EnableOneXDebug;
                    myConfigurationDataManager.IsOneXInDebugMode = e.EnableOneXDebug;
                    if (e.EnableOneXDebug == true)
                    {
                        Logger.Debug(LOGTAG + "HandleSparkSettingEvent : the oneX debug mode is ON");                    
                    }else
                    {
                        Logger.Debug(LOGTAG + "HandleSparkSettingEvent : the oneX debug mode is OFF");   
                    }
                }
            }
            else if (e.EventType == "SetSettingsResponse")
            {
                //SetSettingResponse
                if (e.StatusCode == 0)
                {
                    // After a successful set, the settings are requested again so a later
                    // GetSettingsResponse can refresh the support page.
                    myPreferredDeviceManager.ActiveProvider.GetSettingsRequestDebug();
                    Logger.Debug(LOGTAG + "HandleSparkSettingEvent : send Set Setting message successed.");
                }
                else
                {
                    Logger.Debug(LOGTAG + "HandleSparkSettingEvent : send Set Setting message failed.");   
                }
            }
        }

        /// <summary>
        /// Call preferred provider to send set settings message;
        /// </summary>
        /// <param name="settingsOnexDebug"></param>
        public Boolean SetOneXDebugSettings(StringStringDictionary settingsOnexDebug)
        {
            // Returns the active provider's result for sending the request; the debug settings are
            // read back only after a successful SetSettingsResponse reaches
            // HandleSparkSettingEvent.
            return myPreferredDeviceManager.ActiveProvider.SetSettingsRequestDebug(settingsOnexDebug);
        }
        
        private static Regex validIP = new Regex(@"(?=^\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b$)");
        private static Regex validFqdn = new Regex(@"(?=^.{1,254}$)(^(?:(?!\d+\.|-)[a-zA-Z0-9_\-]{1,63}(?<!-)\.?)+(?:[a-zA-Z]{2,})$)");

        // Used for SIP Remote Address property in Telecommuting Setting
        public static bool IsValidIP(string value)
        {
            // A null value makes Regex.Match throw ArgumentNullException.
            Match matchResult = validIP.Match(value);

            // Special Case: IP Address is 0.0.0.0 (Default Editbox value)
            if (matchResult.Success && value.Equals("0.0.0.0"))
            {
                return false;
            } // if
            else
            {// Not default integer value, Check for regular match
                return matchResult.Success;
            } // else
        } // Is Valid IP

        // Used for SIP Name property in Telecommuting Setting
        public static bool IsValidFqdn(string value)
        {
            Match matchResult = validFqdn.Match(value);
            return matchResult.Success;
        } // Is Valid Fqdn


        /// <summary>
        /// When the flag is set, the warning is queued on the application dispatcher at Send, the
        /// highest priority, and BeginInvoke returns without waiting for the popup.
        /// </summary>
        void HandleOutstandingRestart()
        {
            bool providerRestartRequired = false;
                
            if (videoSetting != null)
            {
                providerRestartRequired = videoSetting.ProviderRestartRequired;
            }

            if(providerRestartRequired)
            {            
                Application.Current.Dispatcher.BeginInvoke(new Action(() => myPopupManager.ShowWarningMsg(null, myLanguageManager.GetDisplayText("String_WarnOutstandingRestart"))),
                                               System.Windows.Threading.DispatcherPriority.Send, null);
            }
        }//HandleOutstandingRestart

        /// <summary>
        /// The signature matches Tel.DiallingRulesChangedHandler, subscribed in Enable. The lambda
        /// reads teleCommuterSetting when the queued action runs, so it uses the instance current
        /// at that moment.
        /// </summary>
        public void OnDiallingRulesChanged(EventArgs args)
        {
            if (teleCommuterSetting != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => teleCommuterSetting.HandleDiallingRulesChange()),
                                                           System.Windows.Threading.DispatcherPriority.Normal, null);
            }
        }
    }

    #region TaskBase class
    /// <summary>
    /// This is a task object that receives events generated by Windows (see http://msdn.microsoft.com/en-us/library/ms957307.aspx)
    /// </summary>
    public class ClientEventListener : IManageable
    {
        private const string LOGTAG = "ClientEventListener: ";

        #region Interop-Fu

        /// <summary>
        /// InternalCallback is passed to native code as a managed delegate, which the marshaller
        /// turns into a function pointer; that pointer stays valid only while the delegate is
        /// reachable, hence the stored field and the GCHandle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = false)]

        private static extern IntPtr SetWinEventHook(AccessibleEventType eventMin,
                                                     AccessibleEventType eventMax,
                                                     IntPtr hmodWinEventProc,
                                                     WinEventDelegate lpfnWinEventProc,
                                                     uint idProcess,
                                                     uint idThread,
                                                     uint dwFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = false)]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        /// <summary>
        /// Parameter order and types mirror the native WINEVENTPROC callback.
        /// </summary>
        private delegate void WinEventDelegate(IntPtr hWinEventHook,
                                                            AccessibleEventType eventType,
                                                            IntPtr hwnd,
                                                            uint idObject,
                                                            uint idChild,
                                                            uint dwEventThread,
                                                            uint dwmsEventTime);

        /// <summary>
        /// Only the out parameter is used: the ID of the process that owns the client window, which
        /// scopes the hook.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        private const uint SWP_ASYNCWINDOWPOS = 0x4000;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;

        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOREDRAW = 0x0008;
        private const uint SWP_NOACTIVATE = 0x0010;

        private const uint SWP_FRAMECHANGED = 0x0020; /* The frame changed: send WM_NCCALCSIZE */
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint SWP_HIDEWINDOW = 0x0080;
        private const uint SWP_NOCOPYBITS = 0x0100;
        private const uint SWP_NOOWNERZORDER = 0x0200; /* Don't do owner Z ordering */
        private const uint SWP_NOSENDCHANGING = 0x0400; /* Don't send WM_WINDOWPOSCHANGING */

        #endregion


        #region members

        private bool enabled = false;                               // whether the thread is enabled
        private WinEventDelegate internalDelegate;                  // internal delegate for callbacks
        private IntPtr handle = IntPtr.Zero;                        // win hook handle
        private AccessibleEventType min = AccessibleEventType.EVENT_SYSTEM_SOUND;      // minimal event type to capture. default is 0x1=min possible
        private AccessibleEventType max = AccessibleEventType.EVENT_MAX; // maximal event type to capture. default is 0x7fffffff=max possible
        /// <summary>
        /// Keeps internalDelegate reachable while native code holds its pointer; allocated in
        /// Initialize and freed in Disable.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle gch;        // for leak prevention

        /// <summary>
        /// Public flags written by InternalCallback: rightClicked is true between a menu-popup
        /// start and end in the hooked process, and mocMoving between a move/size start and end on
        /// the client window. Initialize resets all four.
        /// </summary>
        public bool rightClicked;
        public bool systemMenuOpened;
        public bool mocBecomeActive;
        public bool mocMoving;

        IClientManager myCommunicator = null;
        IConversationManager myConversationManager = null;
        IUserOptionsPaneManager myUserOptionsPaneManager = null;
        IBootstrapper myBootstrapper = null;

        #endregion
        public ClientEventListener(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
        }


        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");

            // myCommunicator has to be set before Enable, because updateListener reads the client
            // window handle from it.
            myCommunicator = myBootstrapper.ClientManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myUserOptionsPaneManager = myBootstrapper.UserOptionsPaneManager;

            rightClicked = false;
            systemMenuOpened = false;
            mocBecomeActive = false;
            mocMoving = false;

            // Created once per Initialize; the same instance is passed on every rehook.
            internalDelegate = new WinEventDelegate(InternalCallback);
            gch = System.Runtime.InteropServices.GCHandle.Alloc(internalDelegate);

            // Each assignment goes through a property setter that calls updateListener, but
            // enabled is still false here, so no hook exists until Enable. The range is narrowed
            // to EVENT_SYSTEM_MENUPOPUPSTART through EVENT_SYSTEM_MOVESIZEEND.
            MinimalEventType = AccessibleEventType.EVENT_SYSTEM_MENUPOPUPSTART;
            MaximalEventType = AccessibleEventType.EVENT_SYSTEM_MOVESIZEEND;

        
        }

        public bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");

            // Setting the property installs the hook; if that throws, updateListener sets enabled
            // back to false, yet this method still returns true.
            Enabled = true;

            return true;
        }

        #region members
        public bool Enabled      // whether the thread is enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                updateListener();
            }
        }

        public AccessibleEventType MinimalEventType      // minimal event type to capture. default is 0x1=min possible
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
                updateListener();
            }
        }

        public AccessibleEventType MaximalEventType      // maximal event type to capture. default is 0x7fffffff=max possible
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
                updateListener();
            }
        }

        /// <summary>
        /// Every change of Enabled, MinimalEventType or MaximalEventType removes any existing hook
        /// and, when enabled, installs a new one for the current range, so handle names the latest
        /// hook or is zero.
        /// </summary>
        private void updateListener()
        {
            try
            {
                if (handle != IntPtr.Zero)
                {
                    UnhookWinEvent(handle);
                    handle = System.IntPtr.Zero;
                }
                if (enabled)
                {
                    uint processID;
                    // The hook is limited to the process owning the client window, and idThread 0
                    // covers all of its threads.
                    GetWindowThreadProcessId(new IntPtr(myCommunicator.ClientWindowHWND), out processID);

                    handle = SetWinEventHook(MinimalEventType, MaximalEventType, System.IntPtr.Zero, internalDelegate, processID, 0, SWP_NOMOVE);
                   
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "updateListener Exception: ", ex);
                // After a failure Enabled reads false.
                if (enabled)
                {
                    enabled = false;
                }
            }

            Logger.UpdateLogFile(LOGTAG + "updateListener Enabled " + enabled);
        }

        #endregion
        public bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");

            // claim listner not enable before free gch to prevent 
            // function InternalCallback get called in interop job
            if (enabled)
            {
                Enabled = false;
            }

            // clean leak
            try
            {
                // Freeing a handle that was never allocated or was already freed throws
                // InvalidOperationException, which is caught and logged below, for example when
                // Disable runs twice without Initialize in between.
                gch.Free();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Disable Exception: ", e);
            }

            Logger.UpdateLogFile(LOGTAG + "Disable finished");
            return true;
        }

        #region delegate callback
        private void InternalCallback(IntPtr hWinEventHook,
                                      AccessibleEventType eventType,
                                      IntPtr hwnd,
                                      uint idObject,
                                      uint idChild,
                                      uint dwEventThread,
                                      uint dwmsEventTime)
        {
            try
            {
                // Callbacks carrying any other hook handle, such as one already replaced by a
                // rehook, are dropped.
                if (hWinEventHook != handle)
                {
                    return;
                } // if

                // Move/size events count only for the client window itself, compared by its
                // integer handle; menu-popup events are taken from any window of the hooked
                // process.
                if (eventType == AccessibleEventType.EVENT_SYSTEM_MOVESIZESTART)
                {
                    if (hwnd.ToInt32() == myCommunicator.ClientWindowHWND)
                    {
                        mocMoving = true;
                    } // if
                } // if
                else if (eventType == AccessibleEventType.EVENT_SYSTEM_MOVESIZEEND)
                {
                    if (hwnd.ToInt32() == myCommunicator.ClientWindowHWND)
                    {
                        mocMoving = false;
                    } // if
                } // else if
                else if (eventType == AccessibleEventType.EVENT_SYSTEM_MENUPOPUPSTART)
                {
                    rightClicked = true;
                } // else if
                else if (eventType == AccessibleEventType.EVENT_SYSTEM_MENUPOPUPEND)
                {
                    rightClicked = false;
                } // else if
            } // try
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "InternalCallback: " + " hwnd=" + hwnd.ToInt32() +
                                      " event=" + eventType.ToString() + " idObject=" + idObject.ToString() +
                                      " idChild=" + idChild.ToString() + "\n", e);
            }
        } // InternalCallBack
        #endregion
    } // ClientEventListener
    #endregion
}
