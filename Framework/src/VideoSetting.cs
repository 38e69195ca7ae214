/*
 * Acts as the data-bound model for the video part of a settings dialog. For each setting it keeps
 * a committed "selected" value and a working value that the UI edits, and change flags record
 * where the two differ. Video manager events arrive through UpdateVideoSetting, which rebuilds the
 * camera list, loads committed settings, or finishes a save. A save runs ValidateChanges and then
 * SaveChanges, which sends only the changed provider values. Configuration-backed values are
 * written at once when nothing is sent; otherwise they wait for the set-settings response.
 * Visibility and permission flags are recomputed together from provider type, response status and
 * call state, and many getters hide values while the section is not visible.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;


namespace Framework
{
    /// <summary>
    /// IDataErrorInfo lets bindings show errors for the two timer text fields, and
    /// INotifyPropertyChanged lets the dialog refresh the properties whose getters depend on
    /// visibility.
    /// </summary>
    public class VideoSetting : IDataErrorInfo, ISetting, INotifyPropertyChanged
    {
        private const string LOGTAG = "VideoSettings: ";

        //Manager references
        private ILanguageManager myLanguageManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IConfigurationDataManager myConfigurationDataManager;
        private IVideoManager myVideoManager;

        // Name
        private string settingName;

        //Data-bound properties and fields
        private ObservableCollection<string> cameraDevices = new ObservableCollection<string>();
        /// <summary>
        /// selectedCameraDevice is the committed camera's display name and desiredCameraDevice is
        /// the UI choice. desiredCameraDeviceKeep is the last non-empty choice, used to restore the
        /// selection after video is switched back on.
        /// </summary>
        private string selectedCameraDevice;
        private string desiredCameraDevice;
        private string desiredCameraDeviceKeep;

        /// <summary>
        /// Choices for the session maximum bit rate. The chosen string is sent unchanged as
        /// UserSessionMaxBitRate.
        /// </summary>
        private ObservableCollection<string> videoBitRates= new ObservableCollection<string>()
        {
            "128",
            "256",
            "384",
            "512",
            "640",
            "768",
            "1024",
            "1536",
            "1920",
            "1984",
            "2560",
            "3072",
            "3968",
            "9984",
            "13952"
        };

        /// <summary>
        /// Same committed, working and last-non-empty pattern as the camera fields.
        /// </summary>
        private string selectedVideoBitRate;
        private string desiredVideoBitRate;
        private string desiredVideoBitRateKeep;

        /// <summary>
        /// Timer text is in seconds, while the configuration manager stores milliseconds; for
        /// example 2500 is shown as "2.5". The selected copies let the setters tell whether the
        /// user edited the text.
        /// </summary>
        private string timerIncoming;
        private string selectedTimerIncoming;

        private string timerOutgoing;
        private string selectedTimerOutgoing;

        // Used to track last received preferred camera and the complete
        // list of raw cameras supported by the one-X Engine and CM

        private StringStringDictionary rawCameraDevices = new StringStringDictionary();

        //Dirty bit flags
        private bool cameraDeviceChanged;
        /// <summary>
        /// Working flags that the UI edits. automaticVideo and disableScreenSaver have no committed
        /// copy here, so they are compared against the configuration manager instead.
        /// </summary>
        private bool userVideoEnabled;
        private bool automaticVideo;
        private bool disableScreenSaver;

        private bool h263Codec;
        private bool h2631998Codec;
        private bool h264Codec;

        /// <summary>
        /// Committed values from the last get-settings response or from the last successful save.
        /// SaveChanges sends a key only when the working value differs from these.
        /// </summary>
        private bool selectedUserVideoEnabled;
        private bool selectedH263Codec;
        private bool selectedH2631998Codec;
        private bool selectedH264Codec;

        private bool advancedVideoSettingsEnabled;

        private bool videoBitRateChanged;

        /// <summary>
        /// masterVideoEnabled combines the provider's EnableVideo with the admin setting.
        /// videoEnabled further requires both the settings and camera responses to have succeeded.
        /// cmVideoEnabled keeps the provider's raw flag for mismatch logging.
        /// </summary>
        private bool masterVideoEnabled;
        private bool videoEnabled;
        private bool cmVideoEnabled;

        /// <summary>
        /// The two OK flags hold whether the last response of each kind succeeded. The warn flags
        /// remember a failure that was already reported, so the retrieval warning is shown once per
        /// failure episode.
        /// </summary>
        private bool getCameraOK;
        private bool getSettingsOK;
        private bool warnGetCameraFail;
        private bool warnGetSettingsFail;
        /// <summary>
        /// Set once the no-licence warning is shown; cleared when a licence is granted.
        /// </summary>
        private bool warnNoLicense;

        /// <summary>
        /// Derived permission flags, recomputed together in UpdateUIPermissions.
        /// </summary>
        private bool changeVideoSettingsAllowed;
        private bool videoSettingsVisible;
        private bool changeUserVideoEnabledAllowed;
        /// <summary>
        /// Only changed through ChangeH263CodecAllowed; nothing else in this class reads it.
        /// </summary>
        private bool changeH263CodecAllowed;

        private bool videoLicensed;

        private bool inAVideoCall;

        /// <summary>
        /// Set from cameraDeviceChanged on a successful save and cleared on the first read of
        /// SelectedCameraChanged.
        /// </summary>
        private bool selectedCameraChanged;

        /// <summary>
        /// True while the timer text differs from its committed copy. Only changed timers are
        /// validated and written.
        /// </summary>
        private bool timerIncomingChanged;
        private bool timerOutgoingChanged;

        /// <summary>
        /// Set from the video manager after a save toggles user video, and consulted by the
        /// mismatch logging and the licence warning.
        /// </summary>
        private bool providerRestartRequired;

        //Registry values
        private int incomingVideoWaitTimer;
        /// <summary>
        /// Committed timer values in milliseconds, refreshed after each save.
        /// </summary>
        private int outgoingVideoWaitTimer;

        /// <summary>
        /// Used by ValidTimeout as a quick check before numeric conversion. The validators still
        /// catch conversion failures.
        /// </summary>
        Regex timeoutFormat = new Regex(@"^(\+)?(\d+\.?\d*)|(\.\d+)$");
        /// <summary>
        /// Comes from the configuration manager's debug mode or from EnableAdvancedSettings. It
        /// gates the codec and bit rate edits.
        /// </summary>
        private bool advancedSettingsEnabled;

        /// <summary>
        /// Picture-in-picture values are written straight through to configuration by their
        /// setters, outside the save flow.
        /// </summary>
        private int pipRatio;
        private int pipLocation;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor reads only configuration. All video state flags start false, so the
        /// section starts hidden and not editable until the video manager responses arrive.
        /// </summary>
        public VideoSetting(ILanguageManager langMgr, IConfigurationDataManager configurationDataManager, PreferredDeviceManager prefDevMgr,
            IVideoManager videoManager)
        {
            myLanguageManager = langMgr;
            myConfigurationDataManager = configurationDataManager;
            myPreferredDeviceManager = prefDevMgr;
            myVideoManager = videoManager;

            //Populate setting name
            settingName = myLanguageManager.GetDisplayText("String_VideoSetting");

            // Initialize dirty bits
            inAVideoCall = false;

            //Intialize timer values
            timerIncoming = Convert.ToString(Convert.ToDouble(myConfigurationDataManager.IncomingVideoWaitTimer) / 1000d);
            // Converts milliseconds to seconds as text, e.g. 5000 becomes "5".
            timerOutgoing = Convert.ToString(Convert.ToDouble(myConfigurationDataManager.OutgoingVideoWaitTimer) / 1000d);
            incomingVideoWaitTimer = myConfigurationDataManager.IncomingVideoWaitTimer;
            outgoingVideoWaitTimer = myConfigurationDataManager.OutgoingVideoWaitTimer;
            // Equal copies mean both timer changed flags start false.
            selectedTimerIncoming = timerIncoming;
            selectedTimerOutgoing = timerOutgoing;

            //Initialize calculated fields
            VideoSettingsVisible = SystemSupportsVideo && videoEnabled && userVideoEnabled;
            // Order matters: each line reads the field set by the line before it.
            ChangeVideoSettingsAllowed = videoSettingsVisible && !inAVideoCall;
            ChangeUserVideoEnabledAllowed = SystemSupportsVideo && videoEnabled && !inAVideoCall;

            automaticVideo = myConfigurationDataManager.VideoAnswerWith;

            pipRatio = myConfigurationDataManager.PIPRatio;
            pipLocation = myConfigurationDataManager.PIPLocation;

            disableScreenSaver = myConfigurationDataManager.DisableScreenSaver;

            // Advanced editing needs both debug mode and the general edit permission.
            advancedSettingsEnabled = myConfigurationDataManager.isInDebugMode();
            ChangeAdvancedVideoSettingsAllowed = changeVideoSettingsAllowed && advancedSettingsEnabled;
        }

        /// <summary>
        /// The setter acts only on a real change. It recomputes visibility and edit permission,
        /// then raises notifications for every property whose getter is masked by
        /// videoSettingsVisible, so the UI shows or blanks them. ChangeUserVideoEnabledAllowed is
        /// left alone because it does not depend on this flag.
        /// </summary>
        public bool UserVideoEnabled
        {
            get { return userVideoEnabled; }
            set
            {
                bool dirty = userVideoEnabled != value;
                userVideoEnabled = value;
                if (dirty)
                {
                    //Update calculated, interlocking fields
                    VideoSettingsVisible = SystemSupportsVideo && videoEnabled && userVideoEnabled;
                    ChangeVideoSettingsAllowed = videoSettingsVisible && !inAVideoCall;
                    ChangeAdvancedVideoSettingsAllowed = changeVideoSettingsAllowed && advancedSettingsEnabled;

                    //Notify UI to update
                    OnPropertyChanged("AutomaticVideo");
                    OnPropertyChanged("DisableScreenSaver");

                    OnPropertyChanged("TimerIncoming");
                    OnPropertyChanged("TimerOutgoing");

                    OnPropertyChanged("CameraDevices");
                    // ... maintain preferred camera

                    // reset the desired selection to the previous selection as
                    // being disabled clears the selection
                    if (userVideoEnabled && !string.IsNullOrEmpty(desiredCameraDeviceKeep))
                    {
                        // While hidden, CameraDevices returns null, which can clear the bound
                        // selection. Re-enabling reapplies the last non-empty choice, e.g. a
                        // camera name picked before the box was unticked.
                        DesiredCameraDevice = desiredCameraDeviceKeep;
                    }

                    OnPropertyChanged("H263Codec");
                    OnPropertyChanged("H2631998Codec");
                    OnPropertyChanged("H264Codec");

                    OnPropertyChanged("VideoBitRates");
                    // ... maintain bit rate

                    // reset the desired selection to the previous selection as
                    // being disabled clears the selection
                    if (userVideoEnabled && !string.IsNullOrEmpty(desiredVideoBitRateKeep))
                    {
                        // Same restore for the bit rate selection.
                        DesiredVideoBitRate = desiredVideoBitRateKeep;
                    }

                }
            }
        }

        /// <summary>
        /// The getter hides the answer mode while the section is hidden. The setter raises no
        /// notification; callers rely on UserVideoEnabled's notifications.
        /// </summary>
        public bool AutomaticVideo
        {
            get { return automaticVideo && videoSettingsVisible; }
            set { automaticVideo = value; }
        }

        /// <summary>
        /// The stored configuration value, unlike AutomaticVideo, which is the working copy.
        /// </summary>
        public bool VideoAnswerWith
        {
            get { return myConfigurationDataManager.VideoAnswerWith; }
        }

        /// <summary>
        /// Committed millisecond values, not the possibly unsaved timer text.
        /// </summary>
        public int IncomingVideoWaitTimer
        {
            get { return incomingVideoWaitTimer; }
        }

        public int OutgoingVideoWaitTimer
        {
            get { return outgoingVideoWaitTimer; }
        }

        /// <summary>
        /// Recomputed on every read: true only when the active provider matches one of three
        /// provider types looked up by name, and the system type is not the excluded one.
        /// </summary>
        public bool SystemSupportsVideo
        {
            get
            {
                return (ProviderType.GetProviderType("telecommuter") ==
                        myConfigurationDataManager.ActiveProviderType ||
                        ProviderType.GetProviderType("cm323sc") == 
                        myConfigurationDataManager.ActiveProviderType ||
                        ProviderType.GetProviderType("cm323") ==
                        myConfigurationDataManager.ActiveProviderType) &&
                        myConfigurationDataManager.SystemType != "CS1000";
            }
        }        

        /// <summary>
        /// The video manager's VideoEnabled is sampled before and after the licence changes.
        /// HandleVideoStateChange is called only when that sampled value actually differs.
        /// </summary>
        public bool VideoLicensed
        {
            get { return videoLicensed; }
            set
            {
                bool oldVideoEnabled = myVideoManager.VideoEnabled;

                videoLicensed = value;
                if (videoLicensed)
                {
                    // reset flag so that the msg can be displayed again
                    warnNoLicense = false;
                }

                bool newVideoEnabled = myVideoManager.VideoEnabled;
                if (oldVideoEnabled != newVideoEnabled)
                {
                    myVideoManager.HandleVideoStateChange(newVideoEnabled);
                }
            }
        }

        public string SettingName
        {
            get { return settingName; }
        }

        public bool ProviderRestartRequired
        {
            get { return providerRestartRequired; }
            set { providerRestartRequired = value; }
        }

        /// <summary>
        /// Recomputes videoEnabled and the permissions, then may show the retrieval warning.
        /// </summary>
        public bool GetSettingsOK
        {
            set
            {
                // one-X Engine, and therefore CM, is providing Video Get Settings response
                getSettingsOK = value;
                videoEnabled = masterVideoEnabled && getSettingsOK && getCameraOK;
                UpdateUIPermissions();
                CheckAndWarnGetSettings();
            }

            get { return getSettingsOK; }
        }

        /// <summary>
        /// Same recomputation as GetSettingsOK, but checks the camera warning.
        /// </summary>
        public bool GetCameraOK
        {
            get { return getCameraOK; }
            set
            {
                getCameraOK = value;
                videoEnabled = masterVideoEnabled && getSettingsOK && getCameraOK;
                UpdateUIPermissions();
                CheckAndWarnGetCamera();
            }
        }

        /// <summary>
        /// While in a call, both change permissions become false, and ValidateChanges rejects any
        /// edited value.
        /// </summary>
        public bool InAVideoCall
        {
            get { return inAVideoCall; }
            set
            {
                inAVideoCall = value;

                //Update calculated, interlocking fields
                videoEnabled = masterVideoEnabled && getSettingsOK && getCameraOK;
                UpdateUIPermissions();

            }

        }

        /// <summary>
        /// Read-once flag: a second read returns false until the next successful save.
        /// </summary>
        public bool SelectedCameraChanged
        {
            get
            {
                bool changed = selectedCameraChanged;

                // reset changed flag after reading value
                selectedCameraChanged = false;

                return changed;
            }
        }

        /// <summary>
        /// Has three outcomes. When editing is allowed, only changed timers are validated and the
        /// first error stops validation. When in a call, every working value is compared with its
        /// committed value. Otherwise nothing is checked; for example, after unticking video the
        /// hidden timers are not validated.
        /// </summary>
        public bool ValidateChanges(SettingsWindow window)
        {
            bool valid = false;
            if (changeVideoSettingsAllowed)
            {
                string errorText;
                if (timerIncomingChanged)
                {
                    errorText = ValidateTimerIncoming();
                    if (errorText != null)
                    {
                        window.ShowErrorMsgDialog(errorText);
                        // Returns false, so the caller does not go on to save.
                        return valid;
                    }
                }

                if (timerOutgoingChanged)
                {
                    errorText = ValidateTimerOutgoing();
                    if (errorText != null)
                    {
                        window.ShowErrorMsgDialog(errorText);
                        return valid;
                    }
                }
                valid = true;
            }
            else if (inAVideoCall)
            {
                // Uses the raw fields, not the masked getters, so hidden values are still
                // compared.
                if (  (selectedUserVideoEnabled != userVideoEnabled)
                    || cameraDeviceChanged
                    || (selectedH263Codec != h263Codec)
                    || (selectedH2631998Codec != h2631998Codec)
                    || (selectedH264Codec != h264Codec)
                    || videoBitRateChanged
                    || (myConfigurationDataManager.VideoAnswerWith != automaticVideo)
                    || (myConfigurationDataManager.DisableScreenSaver != disableScreenSaver)
                    || timerIncomingChanged
                    || timerOutgoingChanged)
                {
                    window.ShowErrorMsgDialog("String_RejectVideoSettingChangeInCall");
                }
                else
                {
                    valid = true;
                }
            }
            else
            {
                valid = true;
            }

            return valid;
        }

        /// <summary>
        /// Builds a dictionary holding only changed provider keys, with flags as "1" or "0". For
        /// example, ticking only H.264 yields EnableH264 = "1". Camera, codec and bit rate keys are
        /// added only while user video is on.
        /// </summary>
        public bool SaveChanges()
        {
            StringStringDictionary providerSettings = new StringStringDictionary();

            if (ChangeUserVideoEnabledAllowed)
            {
                if (selectedUserVideoEnabled != userVideoEnabled)
                {
                    providerSettings.Add("UserEnableVideo", convertBool(userVideoEnabled));
                }

                if (userVideoEnabled)
                {
                    if (cameraDeviceChanged)
                    {
                        string rawCamera = null;
                        // The UI holds display names, so this maps back to the provider's raw
                        // name, e.g. the localized Auto text becomes "AUTO". A name not in the
                        // current list is not sent.
                        if (rawCameraDevices.TryGetValue(desiredCameraDevice, out rawCamera))
                        {
                            providerSettings.Add("VideoPreferredCamera", rawCamera);
                        }
                    }

                    if (selectedH263Codec != h263Codec)
                    {
                        providerSettings.Add("EnableH263", convertBool(h263Codec));
                    }

                    if (selectedH2631998Codec != h2631998Codec)
                    {
                        providerSettings.Add("EnableH2631998", convertBool(h2631998Codec));
                    }

                    if (selectedH264Codec != h264Codec)
                    {
                        providerSettings.Add("EnableH264", convertBool(h264Codec));
                    }

                    if (videoBitRateChanged)
                    {
                        providerSettings.Add("UserSessionMaxBitRate", desiredVideoBitRate);
                    }
                }
            }

            return SendAndRefreshSettings(providerSettings);
        }

        /// <summary>
        /// When there is something to send, config writes and display reset wait for
        /// UpdateVideoSetSettingsResponse; a false reply shows the save warning. When nothing is
        /// sent, both happen here at once and the result is true.
        /// </summary>
        private bool SendAndRefreshSettings(StringStringDictionary providerSettings)
        {
            bool reply = true;
            if (providerSettings.Count > 0)
            {
                Logger.Debug(LOGTAG + "Sending updated provider Video settings to video manager [" +
                    providerSettings.ToString() + "]");

                reply = myVideoManager.RequestSetVideoSettings(providerSettings);
                if (!reply)
                {
                    myVideoManager.WarnCannotSaveSettings();
                }
            }
            else
            {
                SaveRegistrySettings();
                ResetDisplayOnSave();
            }

            return reply;
        }

        /// <summary>
        /// Writes only when user video is on and may be changed. Timers are written only if edited,
        /// converting seconds to milliseconds, e.g. "2.5" becomes 2500.
        /// </summary>
        private void SaveRegistrySettings()
        {
            if (userVideoEnabled && ChangeUserVideoEnabledAllowed)
            {
                myConfigurationDataManager.VideoAnswerWith = automaticVideo;
                myConfigurationDataManager.DisableScreenSaver = disableScreenSaver;

                if (timerIncomingChanged)
                {
                    myConfigurationDataManager.IncomingVideoWaitTimer = Convert.ToInt32(Convert.ToDouble(timerIncoming) * 1000d);
                }

                if (timerOutgoingChanged)
                {
                    myConfigurationDataManager.OutgoingVideoWaitTimer = Convert.ToInt32(Convert.ToDouble(timerOutgoing) * 1000d);
                }
            }
        }

        // Changes are not saved
        // Reset settings to their current value
        private void ResetDisplayOnSave()
        {
            // Working values that could not be saved are reverted first, so the copy below commits
            // only what was allowed.
            if (!ChangeUserVideoEnabledAllowed)
            {
                // this wasn't to be saved; revert to current
                userVideoEnabled = selectedUserVideoEnabled;
            }

            // camera is only used when in autmatic mode
            // reset if user is not able to save settings or
            // user has disabled video
            if (!userVideoEnabled || !ChangeUserVideoEnabledAllowed)
            {
                // The camera is reverted when video is off or when the user flag may not be
                // changed.
                desiredCameraDevice = selectedCameraDevice;
            }

            // Codec and bit rate edits survive only when advanced settings are enabled and the
            // user flag may be changed.
            if (!advancedSettingsEnabled || !ChangeUserVideoEnabledAllowed)
            {
                // this bit wasn't to be saved; revert to current
                h263Codec = selectedH263Codec;
                h2631998Codec = selectedH2631998Codec;
                h264Codec = selectedH264Codec;
                desiredVideoBitRate = selectedVideoBitRate;
            }

            // all changes are committed, update selected to desired values
            selectedCameraDevice = desiredCameraDevice;            

            // Make a copy
            selectedUserVideoEnabled = userVideoEnabled;
            // After this copy every committed field equals its working value.
            selectedH263Codec = h263Codec;
            selectedH2631998Codec = h2631998Codec;
            selectedH264Codec = h264Codec;
            selectedVideoBitRate = desiredVideoBitRate;

            // Then trigger events to force UI to update.

            UserVideoEnabled = selectedUserVideoEnabled;            
            AutomaticVideo = myConfigurationDataManager.VideoAnswerWith;
            DisableScreenSaver = myConfigurationDataManager.DisableScreenSaver;
            // Timers are re-read from configuration so the display matches what was stored. The
            // selected copies are set before TimerIncoming and TimerOutgoing so both changed flags
            // come out false.
            selectedTimerIncoming = Convert.ToString(Convert.ToDouble(myConfigurationDataManager.IncomingVideoWaitTimer) / 1000d);
            selectedTimerOutgoing = Convert.ToString(Convert.ToDouble(myConfigurationDataManager.OutgoingVideoWaitTimer) / 1000d);
            TimerIncoming = selectedTimerIncoming;
            TimerOutgoing = selectedTimerOutgoing;
            // Keeps the read-only millisecond properties in step with configuration.
            incomingVideoWaitTimer = myConfigurationDataManager.IncomingVideoWaitTimer;
            outgoingVideoWaitTimer = myConfigurationDataManager.OutgoingVideoWaitTimer;

            // Going through the setters raises notifications and recomputes cameraDeviceChanged
            // and videoBitRateChanged, both false here.
            DesiredCameraDevice = selectedCameraDevice;
            H263Codec = selectedH263Codec;
            H2631998Codec = selectedH2631998Codec;
            H264Codec = selectedH264Codec;
            DesiredVideoBitRate = selectedVideoBitRate;
        }

        /// <summary>
        /// Provider settings take flags as "1" or "0".
        /// </summary>
        private string convertBool(bool boolVal)
        {
            string boolEnabled = "0";  // Default to disabled
            if (boolVal)
            {
                boolEnabled = "1";
            }
            return boolEnabled;
        }

        /// <summary>
        /// Restores working values through their setters so the UI refreshes. Answer mode and
        /// screen saver come from configuration, as they have no committed copy.
        /// </summary>
        public void UndoChanges()
        {
            UserVideoEnabled = selectedUserVideoEnabled;
            AutomaticVideo = myConfigurationDataManager.VideoAnswerWith;
            DisableScreenSaver = myConfigurationDataManager.DisableScreenSaver;
            TimerIncoming = selectedTimerIncoming;
            TimerOutgoing = selectedTimerOutgoing;
            DesiredCameraDevice = selectedCameraDevice;
            H263Codec = selectedH263Codec;
            H2631998Codec = selectedH2631998Codec;
            H264Codec = selectedH264Codec;
            DesiredVideoBitRate = selectedVideoBitRate;
        }

        /// <summary>
        /// Dispatches on the event type string and logs unknown types. Any exception except
        /// OutOfMemoryException is logged and swallowed, so a malformed event does not reach the
        /// caller.
        /// </summary>
        public void UpdateVideoSetting(VideoEventArgs e)
        {
            try
            {
                if ("GetVideoCameraInfoResponse".Equals(e.EventType))
                {
                    UpdateVideoGetVideoCameraInfoResponse(e);
                }
                else if ("VideoGetSettingsResponse".Equals(e.EventType))
                {
                    UpdateVideoGetSettingsResponse(e);
                }
                else if ("VideoSetSettingsResponse".Equals(e.EventType))
                {
                    UpdateVideoSetSettingsResponse(e);
                }
                else
                {
                    Logger.Debug(LOGTAG + "UpdateVideoSetting called: VideoEventArg received: [" + e.EventType + "]");
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.UpdateLogFile(LOGTAG + "Caught exception whilst processing VideoEventArgs " + exception);
            }
        }

        /// <summary>
        /// The bound selection may be cleared while the list is rebuilt, so the current choice is
        /// saved first and reapplied afterwards.
        /// </summary>
        private void UpdateVideoGetVideoCameraInfoResponse(VideoEventArgs e)
        {
            string userAction = desiredCameraDevice;

            // clear existing camera devices
            cameraDevices.Clear();
            rawCameraDevices.Clear();

            // store each device in an ObservableCollection and
            // make sure this gets pushed to the UI
            if (e.StatusCode == 0)
            {
                // Sets the field directly; PostCameraUpdate does the recomputation that the
                // GetCameraOK setter would do.
                getCameraOK = true;

                if (e.CameraList != null)
                {
                    foreach (string camera in e.CameraList)
                    {
                        // AUTO and NONE are shown as localized text. The dictionary key is the
                        // display text and the value is the raw name, so SaveChanges can map back.
                        if (camera.Equals("AUTO"))
                        {
                            cameraDevices.Add(myLanguageManager.GetDisplayText("String_Auto"));
                            rawCameraDevices.Add(myLanguageManager.GetDisplayText("String_Auto"), camera);
                        }
                        else if (camera.Equals("NONE"))
                        {
                            cameraDevices.Add(myLanguageManager.GetDisplayText("String_None"));
                            rawCameraDevices.Add(myLanguageManager.GetDisplayText("String_None"), camera);
                        }
                        else
                        {
                            cameraDevices.Add(camera);
                            rawCameraDevices.Add(camera, camera);
                        }
                    }
                }
            }
            else
            {
                // On failure both collections stay empty and the status is logged.
                getCameraOK = false;
                Logger.UpdateLogFile(LOGTAG + "Error whilst retrieving camera list [statusCode= " + e.StatusCode + "][reason= " + e.Reason + "]");
            }

            if (userAction != null)
            {
                // restore user's desired action now that camera list change is complete
                DesiredCameraDevice = userAction;
            }

	        //Notify UI to update
            OnPropertyChanged("CameraDevices");

            PostCameraUpdate();
        }

        /// <summary>
        /// Same work as the GetCameraOK setter, plus the missing-camera check against the new list.
        /// </summary>
        private void PostCameraUpdate()
        {
            //Update calculated, interlocking fields
            videoEnabled = masterVideoEnabled && getSettingsOK && getCameraOK;
            UpdateUIPermissions();

            CheckAndWarnGetCamera();
            CheckVideoCameraMismatch();
        }

        /// <summary>
        /// The order matters: ChangeVideoSettingsAllowed reads the new videoSettingsVisible, and
        /// the advanced permission reads the new ChangeVideoSettingsAllowed.
        /// </summary>
        private void UpdateUIPermissions()
        {
            VideoSettingsVisible = SystemSupportsVideo && videoEnabled && userVideoEnabled;
            ChangeVideoSettingsAllowed = videoSettingsVisible && !inAVideoCall;
            ChangeUserVideoEnabledAllowed = SystemSupportsVideo && videoEnabled && !inAVideoCall;
            ChangeAdvancedVideoSettingsAllowed = changeVideoSettingsAllowed && advancedSettingsEnabled;
        }

        /// <summary>
        /// Loads the committed settings from a get-settings response. Video is enabled only when
        /// the provider and the admin allow it and both responses succeeded. The committed copies
        /// are set before the working values so the change flags come out false.
        /// </summary>
        private void UpdateVideoGetSettingsResponse(VideoEventArgs e)
        {
            if (e.StatusCode == 0)
            {
                getSettingsOK = true;
            }
            else
            {
                getSettingsOK = false;
            }

    	    cmVideoEnabled = e.EnableVideo;
            // Set through the property so the video manager hears of licence-driven state changes.
            VideoLicensed = e.VideoLicensed;
            masterVideoEnabled = e.EnableVideo && myConfigurationDataManager.AdminEnableVideo;
            videoEnabled = masterVideoEnabled && getSettingsOK && getCameraOK;

            // Make copies.
            selectedUserVideoEnabled = e.UserEnableVideo;
            // Committed values are set first; the setters below then bring the working values
            // level with them.
            selectedH263Codec = e.EnableH263;
            selectedH2631998Codec = e.EnableH2631998;
            selectedH264Codec = e.EnableH264;

            // Then trigger events to force UI to update.

            UserVideoEnabled = e.UserEnableVideo;
            H263Codec = e.EnableH263;
            H2631998Codec = e.EnableH2631998;
            H264Codec = e.EnableH264;

            //Update calculated, interlocking fields
            UpdateUIPermissions();

            // Setting the committed value before the working one leaves videoBitRateChanged false.
            selectedVideoBitRate = e.UserSessionMaxBitrate;
            DesiredVideoBitRate = selectedVideoBitRate;

            UpdatePreferredCamera(e);

            PerformVideoSettingChecks(e);

            Logger.Debug(LOGTAG + "Video settings" + "[enableVideo=" + e.EnableVideo + "]" +
                          "[userEnableVideo=" + e.UserEnableVideo + "]" +
                          "[enableH263=" + e.EnableH263 + "]" +
                          "[enableH2631998=" + e.EnableH2631998 + "]" +
                          "[enableH264=" + e.EnableH264 + "]" +
                          "[userSessionMaxBitRate=" + e.UserSessionMaxBitrate + "]" +
                          "[preferedCamera=" + e.VideoPreferredCamera + "]" +
                          "[videoLicensed=" + e.VideoLicensed + "]" +
                          "[VideoGetResponse=" + e.ResponseFromVideoGetRequest + "]");
        }

        /// <summary>
        /// Warnings and mismatch checks run only when the event answers a get request; the mismatch
        /// checks also need a success status.
        /// </summary>
        private void PerformVideoSettingChecks(VideoEventArgs e)
        {
            if (e.ResponseFromVideoGetRequest)
            {
                CheckAndWarnGetSettings();

                if (e.StatusCode == 0)
                {
                    CheckVideoPermissionsMismatch();
                    CheckVideoCameraMismatch();
                }
            }
        }

        /// <summary>
        /// Only logs. Nothing is checked unless the admin setting enables video. A pending restart
        /// is reported first; otherwise user video being on while the provider disables video or
        /// lacks a licence is logged.
        /// </summary>
        private void CheckVideoPermissionsMismatch()
        {
            if (myConfigurationDataManager.AdminEnableVideo)
            {
                if (providerRestartRequired)
                {
                    // we're in a state where we should have requested a restart, without the restart
                    // we have a video permission mismatch.  If A.E. is disabled, make sure the value of
                    // userVideoEnabled is still set to true when logging the mismatch.
                    if (userVideoEnabled)
                    {
                        Logger.UpdateLogFile(LOGTAG + "Video Setting Mismatch: CLient requires a restart to enable video");
                    }
                    else
                    {
                        Logger.UpdateLogFile(LOGTAG + "Video Setting Mismatch: Client requires a restart to disable video");
                    }
                }
                else
                {
                    if (userVideoEnabled)
                    {
                        if (!cmVideoEnabled || !videoLicensed)
                        {
                            Logger.UpdateLogFile(LOGTAG + "Video Setting Mismatch: CM EnableVideo = " + cmVideoEnabled +
                                                 " CM VideoLicensed = " + videoLicensed +
                                                 ". Both EnableVideo and VideoLicensed must be set to true to enable video");

                            Logger.UpdateLogFile(LOGTAG + "Video support is disabled until the CM configuration mismatch is corrected.");
                        }
                    }
                    else
                    {
                        // User has disabled video
                        if (!cmVideoEnabled)
                        {
                            Logger.Debug(LOGTAG + "Video Setting Mismatch: CM EnableVideo = " + cmVideoEnabled +
                                ". Video is not enabled at the CM and may not be enabled by setting Enable Video in Video Settings");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when both responses succeeded. It tells the video manager whether the
        /// committed camera is in the current list, e.g. false after the preferred camera is
        /// unplugged.
        /// </summary>
        private void CheckVideoCameraMismatch()
        {
            if (getCameraOK && getSettingsOK)
            {
                myVideoManager.SetAndWarnCameraMissing(rawCameraDevices.ContainsKey(selectedCameraDevice));
            }
        }

        /// <summary>
        /// The two failure flags together allow one warning while either failure persists. For
        /// example, camera fails and warns; settings then fail and stay silent. The flag tracks the
        /// current state, so recovery allows a new warning.
        /// </summary>
        private void CheckAndWarnGetCamera()
        {
            if (!warnGetCameraFail && !warnGetSettingsFail && !getCameraOK)
            {
                myVideoManager.WarnCannotRetrieveSettings();
            }

            warnGetCameraFail = !getCameraOK;
        }

        private void CheckAndWarnGetSettings()
        {
            if (!warnGetCameraFail && !warnGetSettingsFail && !getSettingsOK)
            {
                myVideoManager.WarnCannotRetrieveSettings();
            }

            warnGetSettingsFail = !getSettingsOK;
        }

        /// <summary>
        /// Maps the raw preferred camera to the same display text used in the camera list, so
        /// lookups in rawCameraDevices match.
        /// </summary>
        private void UpdatePreferredCamera(VideoEventArgs e)
        {
            if (e.VideoPreferredCamera.Equals("AUTO"))
            {                
                selectedCameraDevice = myLanguageManager.GetDisplayText("String_Auto");
            }
            else if (e.VideoPreferredCamera.Equals("NONE"))
            {
                selectedCameraDevice = myLanguageManager.GetDisplayText("String_None");
            }
            else
            {
                // This will be a true camera device - presuming the one-X Engine reports errors
                // on the preferred camera.
                selectedCameraDevice = e.VideoPreferredCamera;
            }

            // Set after the committed value so cameraDeviceChanged comes out false.
            DesiredCameraDevice = selectedCameraDevice;
        }

        /// <summary>
        /// On success it commits config and display, then asks for fresh camera info and settings.
        /// On failure only the save warning is shown, and working values stay as edited.
        /// </summary>
        private void UpdateVideoSetSettingsResponse(VideoEventArgs e)
        {
            if (e.StatusCode == 0)
            {
                // Captured before ResetDisplayOnSave, which sets cameraDeviceChanged back to
                // false.
                selectedCameraChanged = cameraDeviceChanged;

                // Must run before ResetDisplayOnSave, which makes the two values equal.
                if (selectedUserVideoEnabled != userVideoEnabled)
                {
                    Logger.Debug(LOGTAG + "UserEnableVideo state change - restart required to enable / disable at One-X Engine");

                    // Determine if a provider restart is required
                    providerRestartRequired = myVideoManager.CheckWarnRestartRequired(userVideoEnabled);
                }

                SaveRegistrySettings();
                ResetDisplayOnSave();
                Logger.Debug(LOGTAG + "Response from SetSettings recieved - settings updated");

                // getCamera first ....
                myVideoManager.RequestGetVideoCameraInfo();

                // .... then getSettings.
                myVideoManager.RequestGetVideoSettings(selectedUserVideoEnabled != userVideoEnabled || providerRestartRequired);
            }
            else
            {
                Logger.UpdateLogFile(LOGTAG + "Failure on SetSettings [statusCode= " + e.StatusCode + "][reason = " + e.Reason + "]");
                myVideoManager.WarnCannotSaveSettings();
            }
        }

        public string UserEnableVideoLabel
        {
            get { return myLanguageManager.GetDisplayText("String_UserEnableVideoLabel"); }
        }

        public string SendPictureAutomaticallyLabel
        {
            get { return myLanguageManager.GetDisplayText("String_SendPictureAutomaticallyLabel"); }
        }

        /// <summary>
        /// Written straight to configuration; no save or undo applies.
        /// </summary>
        public int PIPRatio
        {
            get
            {
                return pipRatio;
            }
            set
            {
                pipRatio = value;
                myConfigurationDataManager.PIPRatio = pipRatio;
            }
        }

        public int PIPLocation
        {
            get { return pipLocation; }
            set
            {
                pipLocation = value;
                myConfigurationDataManager.PIPLocation = pipLocation;
            }
        }

        public string CameraDeviceGroupBoxLabel
        {
            get { return myLanguageManager.GetDisplayText("String_CameraDevice"); }
        }

        /// <summary>
        /// Raises a notification so bound controls enable or disable.
        /// </summary>
        public bool ChangeVideoSettingsAllowed
        {
            get { return changeVideoSettingsAllowed; }
            set
            {
                changeVideoSettingsAllowed = value;
                OnPropertyChanged("ChangeVideoSettingsAllowed");
            }
        }

        /// <summary>
        /// Raises no notification of its own; the dependent properties are notified by
        /// UserVideoEnabled.
        /// </summary>
        public bool VideoSettingsVisible
        {
            get { return videoSettingsVisible; }
            set { videoSettingsVisible = value; }
        }

        public bool ChangeUserVideoEnabledAllowed
        {
            get { return changeUserVideoEnabledAllowed; }
            set
            {
                changeUserVideoEnabledAllowed = value;
                OnPropertyChanged("ChangeUserVideoEnabledAllowed");
            }
        }

        /// <summary>
        /// Returns null while hidden, which clears the bound list.
        /// </summary>
        public ObservableCollection<string> CameraDevices
        {
            get
            {
                // This should never be null, but if we're called when video settings are hidden return null
                if (!videoSettingsVisible)
                {
                    return null;
                }

                return cameraDevices;
            }
        }

        /// <summary>
        /// cameraDeviceChanged compares with the committed value. For example, picking another
        /// camera and then the committed one again ends with no change.
        /// </summary>
        public string DesiredCameraDevice
        {
            get { return desiredCameraDevice; }
            set
            {
                desiredCameraDevice = value;
                
                // store off current value .... but if it's set to empty string we can't
                // use it to restore as not being set is a valid selection 
                if (!string.IsNullOrEmpty(desiredCameraDevice))
                {
                    desiredCameraDeviceKeep = desiredCameraDevice;
                }
                cameraDeviceChanged = desiredCameraDevice != selectedCameraDevice;
                OnPropertyChanged("DesiredCameraDevice");
            }
        }

        /// <summary>
        /// Blank while hidden. The change flag compares text, so "5.0" against a committed "5"
        /// counts as a change.
        /// </summary>
        public string TimerIncoming
        {
            get
            {
                if (!videoSettingsVisible)
                {
                    return string.Empty;
                }

                return timerIncoming;

            }
            set
            {
                timerIncoming = value;
                timerIncomingChanged = !timerIncoming.Equals(selectedTimerIncoming);
                OnPropertyChanged("TimerIncoming");
            }
        }

        public string TimerIncomingLabel
        {
            get { return myLanguageManager.GetDisplayText("String_TimerIncoming"); }
        }

        public string TimerOutgoing
        {
            get
            {
                if (!videoSettingsVisible)
                {
                    return string.Empty;
                }

                return timerOutgoing;
            }
            set
            {
                timerOutgoing = value;
                timerOutgoingChanged = !timerOutgoing.Equals(selectedTimerOutgoing);
                OnPropertyChanged("TimerOutgoing");
            }
        }

        public string TimerOutgoingLabel
        {
            get { return myLanguageManager.GetDisplayText("String_TimerOutgoing"); }
        }

        public string TimeMeasure
        {
            get { return myLanguageManager.GetDisplayText("String_TimeMeasure"); }
        }

        /// <summary>
        /// Sets only the field: no change flag or notification.
        /// </summary>
        public string SelectedCameraDevice
        {
            get{ return selectedCameraDevice;}
            set { selectedCameraDevice = value; }
        }

	    #region INotifyPropertyChanged Members
        /// <summary>
        /// Copying the handler is not done here; the null check guards against no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    
        /**Checkboxes for Advanced Settings* */
        public string DisableScreenSaverLabel
        {
            get { return myLanguageManager.GetDisplayText("String_DisableScreenSaver"); }
        }

        public bool DisableScreenSaver
        {
            // Reads false while hidden, though the stored field is kept.
            get { return disableScreenSaver && videoSettingsVisible; }
            set { disableScreenSaver = value; }
        }

        public string H263CodecLabel
        {
            get { return myLanguageManager.GetDisplayText("String_H263CodecLabel"); }
        }

        public string H2631998CodecLabel
        {
            get { return myLanguageManager.GetDisplayText("String_H2631998CodecLabel"); }
        }

        public string H264CodecLabel
        {
            get { return myLanguageManager.GetDisplayText("String_H264CodecLabel"); }
        }

        public bool H263Codec
        {
            // Each codec getter reads false while hidden; the setters change only the working
            // field.
            get { return h263Codec && videoSettingsVisible; }
            set { h263Codec = value; }
        }

        public bool H2631998Codec
        {
            get { return h2631998Codec && videoSettingsVisible; }
            set { h2631998Codec = value; }
        }

        public bool H264Codec
        {
            get { return h264Codec && videoSettingsVisible; }
            set { h264Codec = value; }
        }

        public string SupportedVideoCodecsLabel
        {
            get { return myLanguageManager.GetDisplayText("String_SupportedVideoCodecsLabel"); }
        }

        public string SelectCameraDeviceLabel
        {
            get { return myLanguageManager.GetDisplayText("String_SelectCameraDeviceLabel"); }
        }

        public string VideoMaxBitRateGroupBoxLabel
        {
            get { return myLanguageManager.GetDisplayText("String_VideoMaxBitRate"); }
        }

        public string SelectVideoMaxBitRateLabel
        {
            get { return myLanguageManager.GetDisplayText("String_SelectVideoMaxBitRate"); }
        }

        /// <summary>
        /// Its backing field, advancedVideoSettingsEnabled, is the derived permission. It is
        /// distinct from advancedSettingsEnabled, the debug-mode input.
        /// </summary>
        public bool ChangeAdvancedVideoSettingsAllowed
        {
            get { return advancedVideoSettingsEnabled; }
            set
            {
                advancedVideoSettingsEnabled = value;
                OnPropertyChanged("ChangeAdvancedVideoSettingsAllowed");
            }
        }

        public bool ChangeH263CodecAllowed
        {
            get { return changeH263CodecAllowed; }
            set
            {
                changeH263CodecAllowed = value;
                OnPropertyChanged("ChangeH263CodecAllowed");
            }
        }

        public ObservableCollection<string> VideoBitRates
        {
            get
            {
                // This should never be null, but if we're called when video settings are hidden return null
                if (!videoSettingsVisible)
                {
                    return null;
                }

                return videoBitRates;
            }
        }

        /// <summary>
        /// Same keep and change-flag rules as DesiredCameraDevice.
        /// </summary>
        public string DesiredVideoBitRate
        {
            get { return desiredVideoBitRate; }
            set
            {
                desiredVideoBitRate = value;
                
                // store off current value .... but if it's set to empty string we can't
                // use it to restore as not being set is a valid selection 
                if (!string.IsNullOrEmpty(desiredVideoBitRate))
                {
                    desiredVideoBitRateKeep = desiredVideoBitRate;
                }
                videoBitRateChanged = desiredVideoBitRate != selectedVideoBitRate;
                OnPropertyChanged("DesiredVideoBitRate");
            }
        }
        /**Checkboxes for Advanced Settings* */

        public void EnableAdvancedSettings(bool enabled)
        {
            // Recomputes the advanced permission at once from the current edit permission.
            advancedSettingsEnabled = enabled;
            ChangeAdvancedVideoSettingsAllowed = changeVideoSettingsAllowed && advancedSettingsEnabled;
        }

        /// <summary>
        /// Uses the committed user flag, so unsaved ticks do not count; the licence is included
        /// only when asked.
        /// </summary>
        public bool IsVideoEnabled(bool checkLicense)
        {
            bool result = masterVideoEnabled && selectedUserVideoEnabled;
            if (checkLicense)
                result = result && videoLicensed;
            return result;
        }

        public void PerformPostDisplayOperations()
        {
            // Warns at most once until a licence is granted again, and not while a restart is
            // pending.
            if (userVideoEnabled && !providerRestartRequired && !videoLicensed 
                && !warnNoLicense)
            {
                myVideoManager.WarnNoVideoLicense();
                warnNoLicense = true;
            }
        }

        private bool ValidTimeout(string value)
        {
            Match match = timeoutFormat.Match(value);
            return match.Success;
        }

        /// <summary>
        /// Returns a text key on failure or null when valid. The accepted range is 3000 to 200000
        /// ms, i.e. 3 to 200 seconds. For example "2.5" becomes 2500 and is out of bounds, while
        /// "99999999999" overflows Int32 and gives the validation-failure key.
        /// </summary>
        private string ValidateTimerIncoming()
        {
            try
            {
                if (string.IsNullOrEmpty(timerIncoming) || !ValidTimeout(timerIncoming.Trim()))
                { 
                    return "String_TimerDigitsOnly";
                }

                int timerIncomingAsInt = Convert.ToInt32(Convert.ToDouble(timerIncoming) * 1000d);

                if (timerIncomingAsInt < 3000
                    || timerIncomingAsInt > 200000)
                {
                    return "String_TimerIncomingOOB";
                }
                else
                {
                    return null;
                }
            }
            catch (FormatException)
            {
                return "String_TimerValidationFailure";
            }
            catch (OverflowException)
            {
                return "String_TimerValidationFailure";
            }
        }

        /// <summary>
        /// Same rules as ValidateTimerIncoming, with the outgoing out-of-bounds key.
        /// </summary>
        private string ValidateTimerOutgoing()
        {
            try
            {
                if (string.IsNullOrEmpty(timerOutgoing) || !ValidTimeout(timerOutgoing.Trim()))
                {
                    return "String_TimerDigitsOnly";
                }

                int timerOutgoingAsInt = Convert.ToInt32(Convert.ToDouble(timerOutgoing) * 1000d);

                if (timerOutgoingAsInt < 3000
                    || timerOutgoingAsInt > 200000)
                {
                    return "String_TimerOutgoingOOB";
                }
                else
                {
                    return null;
                }
            }
            catch (FormatException)
            {
                return "String_TimerValidationFailure";
            }
            catch (OverflowException)
            {
                return "String_TimerValidationFailure";
            }
        }

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        /// <summary>
        /// While hidden, no field reports an error, so hidden timers never show validation marks.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                if (!videoSettingsVisible)
                {
                    return null;
                }

                if (columnName == "TimerIncoming")
                {
                    return ValidateTimerIncoming();
                }
                else if (columnName == "TimerOutgoing")
                {
                    return ValidateTimerOutgoing();
                }

                return null;
            }
        }

        #endregion
    }
}
