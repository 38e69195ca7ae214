/*
 * A settings-tab view model that lets the user choose playback and recording devices, a playback
 * volume and an optional secondary alerting device, and applies those choices through
 * IAudioManager. Each choice is kept twice: a Desired value bound to the UI, and a selected or
 * confirmed value that changes only when a response reports success. The setters compare the two
 * to raise the change flags. Requests go out through myAudioManager, and responses come back
 * through updateAudioSettings, which commits, rolls back or clears those flags. SaveChanges,
 * MuteSpeaker and UnMuteSpeaker send a request and then sleep in 100 ms steps until the flags
 * change or a timeout passes, so the responses must be delivered on another thread while they
 * wait.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

namespace Framework
{
    /// <summary>
    /// Serves as an ISetting page, so the settings window drives it through UndoChanges,
    /// ValidateChanges and SaveChanges, and data binding follows it through INotifyPropertyChanged.
    /// </summary>
    public class AudioSetting : ISetting, INotifyPropertyChanged
    {
        private const string LOGTAG = "AudioSetting: ";
        
        private ILanguageManager myLanguageManager;
        /// <summary>
        /// Used only by UnMuteSpeaker, to skip the device call when the preferred provider is not
        /// in service.
        /// </summary>
        private PreferredDeviceManager myPreferredDeviceManager;
        /// <summary>
        /// Receives every device, volume and mute request; its replies are expected to arrive
        /// through updateAudioSettings.
        /// </summary>
        private IAudioManager myAudioManager;

        private string settingName;

        //List for all the audio devices with particular audio device type
        private ObservableCollection<String> playbackDevices = new ObservableCollection<string>();
        /// <summary>
        /// Hold only the names of devices whose entry is marked Available; they are rebuilt on the
        /// UI dispatcher for every GetAudioDevicesResponse.
        /// </summary>
        private ObservableCollection<String> recordDevices = new ObservableCollection<string>();

        //Dictionary for all the audio devices with particular audio device type
        private Dictionary<string, AudioDeviceInfo> playbackDeviceDictionary = new Dictionary<string, AudioDeviceInfo>();
        /// <summary>
        /// Replaced wholesale by each GetAudioDevicesResponse and keyed by the same names shown in
        /// the lists; setAudioDevices and the volume calls look devices up here by name.
        /// </summary>
        private Dictionary<string, AudioDeviceInfo> recordDeviceDictionary = new Dictionary<string, AudioDeviceInfo>();

        // list selection
        private string selectedPlaybackDevice;
        /// <summary>
        /// selectedPlaybackDevice is the last device confirmed by a response, and
        /// desiredPlaybackDevice is what the UI currently shows; a difference between them is what
        /// marks a pending device change.
        /// </summary>
        private string desiredPlaybackDevice;
        
        private int playbackVolume;
        /// <summary>
        /// playbackVolume is the confirmed level and desiredPlaybackVolume the level bound to the
        /// UI; SetVolumeResponse and UnMuteSpeakerResponse copy the desired value into the
        /// confirmed one on success.
        /// </summary>
        private int desiredPlaybackVolume;

        public event PropertyChangedEventHandler PropertyChanged;

        // These Fields are for secondary audio device for alerting 
        private AudioInterface secondaryAlert = new AudioInterface(false);
                
        private string selectedRecordDevice;
        private string desiredRecordDevice;

        /// <summary>
        /// Set by the Desired setters and by EnableAlert, and cleared by the response handlers;
        /// setAudioDevicesStatus polls them as its signal that a request has completed.
        /// </summary>
        private bool playbackDeviceChanged;
        private bool recordDeviceChanged;
        private bool playbackVolumeChanged;

        /// <summary>
        /// Set only from the mute and unmute responses and from GetVolumeResponse. While it is
        /// true, volume changes are not sent and reported volumes do not overwrite the desired
        /// volume.
        /// </summary>
        private bool speakerMuted;
        /// <summary>
        /// Reported by DeviceMuteStatusEvent and used only to show or hide the muted-on-PC note.
        /// </summary>
        private bool speakerMutedOnPC;

        private bool changeAudioDeviceAllowed;

        /// <summary>
        /// Set just before the status request in setAudioDevicesStatus and cleared when
        /// GetAudioDevicesResponse arrives, so that method can wait for the device lists to
        /// refresh.
        /// </summary>
        private bool getDeviceStatusInProgress;

        private Visibility speakerMutedOnPCLabelVisibility;
        
        private bool alertEnabled;
        /// <summary>
        /// Hidden rather than Collapsed, so the secondary device controls keep their layout space
        /// until the secondary device is enabled.
        /// </summary>
        private Visibility secondaryAudioDeviceVisibility = Visibility.Hidden;

        private System.Windows.Visibility alertingDeviceGroupBoxVisibility;

        public AudioSetting(ILanguageManager langMgr, PreferredDeviceManager prefDevMgr, bool changeAudioDeviceAllowed, IAudioManager audioManager)
        {
            myLanguageManager = langMgr;
            myPreferredDeviceManager = prefDevMgr;
            myAudioManager = audioManager;

            settingName = myLanguageManager.GetDisplayText("String_AudioSetting");
            playbackDeviceChanged = false;
            recordDeviceChanged = false;
            playbackVolumeChanged = false;
            speakerMuted = false;
            // Assigned through the property rather than the field so the label visibility is set
            // as well; no handler can be attached yet, so the notifications reach nobody.
            SpeakerMutedOnPC = false;
            speakerMutedOnPCLabelVisibility = Visibility.Collapsed;
            getDeviceStatusInProgress = false;

            ChangeAudioDeviceAllowed = changeAudioDeviceAllowed;
        }

        #region properties to be displayed


        public bool ChangeAudioDeviceAllowed
        {
            get { return changeAudioDeviceAllowed; }
            set
            {
                changeAudioDeviceAllowed = value;
                OnPropertyChanged("ChangeAudioDeviceAllowed");
            }
        }

        public string SettingName
        {
            get { return settingName; }
        }

            
        public string DesiredPlaybackDevice
        {
            get { return desiredPlaybackDevice; }
            set {                
                desiredPlaybackDevice = value;
                // The flag is recomputed on every assignment, so choosing a device and then going
                // back clears it again; with selected "A", setting "B" gives true and setting "A"
                // gives false.
                playbackDeviceChanged = desiredPlaybackDevice != selectedPlaybackDevice;
                OnPropertyChanged("DesiredPlaybackDevice");
            }
        }

        public ObservableCollection<String> PlayBackDevices
        {
            get { return playbackDevices; }
        }

        public string DesiredRecordDevice
        {
            get { return desiredRecordDevice; }
            set {                
                desiredRecordDevice = value;
                recordDeviceChanged = desiredRecordDevice != selectedRecordDevice;
                OnPropertyChanged("DesiredRecordDevice");
            }
        }

        public ObservableCollection<String> RecordDevices
        {
            get { return recordDevices; }
        }

        public int DesiredPlaybackVolume
        {
            get { return desiredPlaybackVolume; }
            set {                
                desiredPlaybackVolume = value;
                // The same comparison as for devices: with playbackVolume 50, setting 70 marks a
                // change and setting 50 again clears it.
                playbackVolumeChanged = !(desiredPlaybackVolume == playbackVolume);
                OnPropertyChanged("DesiredPlaybackVolume");
            }
        }

        /// <summary>
        /// Raises no change notification, so bindings read it only when something else causes a
        /// re-read.
        /// </summary>
        public int PlayBackVolume
        {
            get { return playbackVolume; }
        }
        
        public bool SpeakerMuted
        {
            get { return speakerMuted; }
            // Changes only the local flag; it sends nothing to the device and notifies no binding.
            set { speakerMuted = value; }
        }

        public bool SpeakerMutedOnPC
        {
            get { return speakerMutedOnPC; }
            set
            {
                speakerMutedOnPC = value;
                // The property itself raises no notification; the binding sees the change through
                // SpeakerMutedOnPCLabelVisibility, which does.
                if (speakerMutedOnPC)
                {
                    SpeakerMutedOnPCLabelVisibility = Visibility.Visible;
                }
                else
                {
                    SpeakerMutedOnPCLabelVisibility = Visibility.Collapsed;
                }
            }
        }

        public Visibility SpeakerMutedOnPCLabelVisibility
        {
            get
            {
                return speakerMutedOnPCLabelVisibility;
            }
            set
            {
                speakerMutedOnPCLabelVisibility = value;
                OnPropertyChanged("SpeakerMutedOnPCLabelVisibility");
            }
        }

        /// <summary>
        /// Property: Enable the configured alert device
        /// </summary>
        public bool EnableAlert
        {
            get { return alertEnabled; }
            // Any assignment, even of the same value, sets playbackDeviceChanged, because the
            // alert flags travel only inside the SetAudioDevices call and the next save must
            // resend it. Turning alerting off also turns the secondary device off.
            set
            {
                alertEnabled = value;
                OnPropertyChanged("EnableAlert");
                playbackDeviceChanged = true;

                if (!alertEnabled)
                {
                    EnableSecondaryAlertDevice = false;
                }
            }
        }

        /// <summary>
        /// Property: Enable the  secondary alert device
        /// </summary>
        public bool EnableSecondaryAlertDevice
        {
            get { return secondaryAlert.IsEnabled; }
            set
            {
                secondaryAlert.IsEnabled = value;
                OnPropertyChanged("EnableSecondaryAlertDevice");
                // Enabled maps to Visible and disabled maps to Hidden, matching the initial value
                // of the field.
                SecondaryAudioDeviceVisibility = (secondaryAlert.IsEnabled)? Visibility.Visible : Visibility.Hidden;;
            }
        }

        /// <summary>
        /// Property: Visibility of the secondary audio device on the tab
        /// </summary>
        public Visibility SecondaryAudioDeviceVisibility
        {
            get { return secondaryAudioDeviceVisibility; }
            set
            {
                secondaryAudioDeviceVisibility = value;
                OnPropertyChanged("SecondaryAudioDeviceVisibility");
            }
        }

        /// <summary>
        /// Property: Visibility of the alerting audio device group box
        /// </summary>
        public Visibility AlertingDeviceGroupBoxVisibility
        {
            get { return alertingDeviceGroupBoxVisibility; }
            set
            {
                alertingDeviceGroupBoxVisibility = value;
                OnPropertyChanged("AlertingDeviceGroupBoxVisibility");
            }
        }

        /// <summary>
        /// Property: returns the available alert devices
        /// </summary>
        public ObservableCollection<string> AlertDevices
        {
            // Returns whatever collection secondaryAlert exposes, so its contents change when
            // UpdateDevices is called on secondaryAlert.
            get { return secondaryAlert.AvailableDevices; }
        }

        /// <summary>
        /// Property: Returns selected alert device
        /// </summary>
        public string SelectedAlertDevice
        {
            get { return secondaryAlert.SelectedDeviceKey; }
            set
            {

                // The selection is held by secondaryAlert; whether it counts as a pending device
                // change is decided there and read through secondaryAlert.DeviceChanged.
                secondaryAlert.SelectedDeviceKey = value;
                OnPropertyChanged("SelectedAlertDevice");

            }
        }


        /// <summary>
        /// Property: returns the volume of selected alert device
        /// </summary>
        public int SelectedAlertVolume
        {
            get { return secondaryAlert.SelectedVolume; }
            set
            {
                // Stored in secondaryAlert; it is sent to the device only by setAudioDeviceVolume,
                // during a save.
                secondaryAlert.SelectedVolume = value;
                OnPropertyChanged("SelectedAlertVolume");
            }
        }

        #endregion

        #region Label Texts

        public string AudioDevicesLabel
        {
            // Each label is looked up in myLanguageManager on every read, and none of them raises
            // a change notification.
            get { return myLanguageManager.GetDisplayText("String_AudioDevices"); }
        }

        public string SelectPlaybackDeviceLabel
        {
            get { return myLanguageManager.GetDisplayText("String_SelectPlaybackDevice"); }
        }

        public string SelectRecordingDeviceLabel
        {
            get { return myLanguageManager.GetDisplayText("String_SelectRecordingDevice"); }
        }

        public string AudioVolumeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_Volume"); }
        }

        public string PlaybackVolumeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_PlaybackVolume"); }
        }

        public string PlaybckDeviceMutedOnPCNote
        {
            get { return myLanguageManager.GetDisplayText("String_SelectedPlayBackDeviceMuteOnPC"); }
        }

        public string RecordingDeviceGroupBoxLabel
        {
            get { return myLanguageManager.GetDisplayText("String_RecordingDevice"); }
        }

        public string PlaybackDeviceGroupBoxLabel
        {
            get { return myLanguageManager.GetDisplayText("String_PlaybackDevice"); }
        }

        public string EnableAlertLabel
        {
            get { return myLanguageManager.GetDisplayText("String_RingOnIncomingCalls"); }
        }

        public string EnableSecondaryAlertLabel
        {
            get { return myLanguageManager.GetDisplayText("String_RingAdditionalDevice"); }
        }

        public string AlertingDeviceLabel
        {
            get { return myLanguageManager.GetDisplayText("String_AlertingDevice"); }
        }

        public string AlertingVolumeLabel
        {
            get { return myLanguageManager.GetDisplayText("String_AlertingVolume"); }
        }

        /// <summary>
        /// Method: on a property of this class is changed, notify the event hooker
        /// </summary>
        /// <param name="name">Property Name</param>
        protected void OnPropertyChanged(string name)
        {
            // Handlers run synchronously on the caller's thread, which for setAudioDevicesStatus
            // is the thread that performs the save.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        #endregion

        #region Interface methods

        public void UndoChanges()
        {
            // The restore goes through the setters, so the device flags are recomputed to false
            // and the UI is notified.
            DesiredPlaybackDevice = selectedPlaybackDevice;
            DesiredRecordDevice = selectedRecordDevice;

            if (!speakerMuted)
            {
                // The field is written directly, so this step neither raises a notification nor
                // resets playbackVolumeChanged; while the speaker is muted, the desired volume is
                // kept as it is.
                desiredPlaybackVolume = playbackVolume;
            }

            // Also returns the alerting device choice to its last applied state.
            secondaryAlert.ResetSelectedDevice();
        }

        public bool ValidateChanges(SettingsWindow window)
        {
            // Only a chosen playback device with a desired volume of exactly 0 asks the user, and
            // only when device changes are allowed. If the dialog returns false, validation fails
            // and the save is stopped.
            if (!string.IsNullOrEmpty(desiredPlaybackDevice) && (desiredPlaybackVolume == 0) && changeAudioDeviceAllowed )
            {
                bool disableSpeaker = window.ShowErrorMsgDialog("String_PlaybackVolumeTooLow", MessageBoxButton.YesNo, MessageBoxResult.No);
                if (!disableSpeaker)
                {
                    return false;
                }
            }
            return true;
        }

        public bool SaveChanges()
        {
            // Without permission to change devices, nothing is sent, yet the method still reports
            // success.
            if (changeAudioDeviceAllowed)
            {
                setAudioDevicesStatus();
            }

            return true;
        }

        public void PerformPostDisplayOperations()
        {
            // Do nothing
        }

        #endregion Interface methods

        #region AudioSetting methods
        public void updateAudioSettings(AudioSettingEventArgs e)
        {
            try
            {
                // Responses are told apart by their EventType string; an unrecognised type changes
                // nothing.
                if (e.EventType == "GetAudioDevicesResponse")
                {
                    Logger.Debug(LOGTAG + "start updating audioDevices");
                    // Clearing this ends the wait that follows GetAudioDevicesStatus in
                    // setAudioDevicesStatus.
                    getDeviceStatusInProgress = false;

                    // Stored before the dispatcher call because the lambda reads the fields and
                    // not the event arguments.
                    playbackDeviceDictionary = e.PlaybackDeviceDictionary;
                    recordDeviceDictionary = e.RecordDeviceDictionary;

                    // The bound collections must be changed on the UI thread. Send priority
                    // together with oper.Wait makes the rebuild finish before playbackDevices[0]
                    // and recordDevices[0] are read below.
                    DispatcherOperation oper = Application.Current.Dispatcher.BeginInvoke(
                                 DispatcherPriority.Send,
                                 (Action)(() =>
                                 {
                                     playbackDevices.Clear();
                                     recordDevices.Clear();

                                
                                    foreach (string key in playbackDeviceDictionary.Keys)
                                    {
                                        if (playbackDeviceDictionary[key].Available)
                                        {
                                            playbackDevices.Add(key);
                                        }
                                    }

                                    foreach (string key in recordDeviceDictionary.Keys)
                                    {
                                        if (recordDeviceDictionary[key].Available)
                                        {
                                            recordDevices.Add(key);
                                        }
                                    }

                                    // Setting EnableAlert also sets playbackDeviceChanged; the
                                    // else branch below clears it again, because its chained
                                    // assignment makes the desired and selected devices equal.
                                    EnableAlert = e.EnableAlerting;
                                    // Update alietrnate alert device list
                                    secondaryAlert.UpdateDevices(e.AlertDevices);

                                    // This can only switch the secondary device on; when the flag
                                    // is false, the current state is left as it is. The field is
                                    // set on secondaryAlert directly, so no
                                    // EnableSecondaryAlertDevice notification is raised.
                                    if (e.AlertDevices.IsSecondaryRingingDeviceEnabled)
                                    {
                                        secondaryAlert.IsEnabled = true;                                        
                                        SecondaryAudioDeviceVisibility = Visibility.Visible;
                                    }

                                    OnPropertyChanged("SelectedAlertDevice");
                                }));
                    oper.Wait();

                    // When no preferred device is reported but devices exist, the first listed
                    // device is adopted and flagged as changed so the next save sends it. Example:
                    // lists ["A","B"] and no preference give selected and desired "A", with A's
                    // dictionary volume marked for sending.
                    if (string.IsNullOrEmpty(e.PreferredPlaybackDevice) && playbackDevices.Count > 0)
                    {
                        DesiredPlaybackDevice = selectedPlaybackDevice = playbackDevices[0];
                        playbackDeviceChanged = true;
                        DesiredPlaybackVolume = playbackVolume = playbackDeviceDictionary[desiredPlaybackDevice].Volume;
                        playbackVolumeChanged = true;
                    }
                    else
                    {
                        // The right-hand assignment runs first, so the setter sees equal values
                        // and leaves playbackDeviceChanged false. This branch also runs when the
                        // preference is empty and the list is empty.
                        DesiredPlaybackDevice = selectedPlaybackDevice = e.PreferredPlaybackDevice;
                        playbackVolume = e.PreferredPlaybackVolume;
                        //only update desired volume when it is not muted on pc
                        if (!speakerMuted)
                        {
                            DesiredPlaybackVolume = playbackVolume;
                        }
                        else if (e.PreferredPlaybackVolume > 0)
                        {
                            DesiredPlaybackVolume = playbackVolume;
                            MuteSpeaker();
                        }
                    }

                    // Same choice as for playback, but no volume is involved.
                    if (string.IsNullOrEmpty(e.PreferredRecordDevice) && recordDevices.Count > 0)
                    {
                        DesiredRecordDevice = selectedRecordDevice = recordDevices[0];
                        recordDeviceChanged = true;
                    }
                    else
                    {
                        DesiredRecordDevice = selectedRecordDevice = e.PreferredRecordDevice;
                    }                    
                }
                else if (e.EventType == "SetAudioDevicesResponse")
                {
                    // Success commits the desired devices. Failure puts the desired values back
                    // through the setters, which recompute both flags to false. Either way the
                    // device wait in setAudioDevicesStatus ends.
                    if (e.StatusCode == 0)
                    {
                        selectedPlaybackDevice = desiredPlaybackDevice;
                        selectedRecordDevice = desiredRecordDevice;
                        playbackDeviceChanged = false;
                        recordDeviceChanged = false;

                        // Update alternate alert device list
                        secondaryAlert.UpdateDevices(e.AlertDevices);
                    }
                    else
                    {
                        DesiredPlaybackDevice = selectedPlaybackDevice;
                        DesiredRecordDevice = selectedRecordDevice;
                    }
                }
                else if (e.EventType == "SetVolumeResponse")
                {
                    // While muted, a successful reply leaves the confirmed volume and its flag
                    // alone. On failure the setter restores the confirmed level: with confirmed 40
                    // and desired 70, the desired value returns to 40 and the flag becomes false.
                    if (e.StatusCode == 0)
                    {
                        if (playbackVolumeChanged && !speakerMuted)
                        {
                            playbackVolume = desiredPlaybackVolume;
                            playbackVolumeChanged = false;
                        }

                        if (secondaryAlert.VolumeChanged)
                        {
                            secondaryAlert.ActivateSelectedVolume();
                        }
                    }
                    else
                    {
                        if (playbackVolumeChanged && !speakerMuted)
                        {
                            DesiredPlaybackVolume = playbackVolume;
                        }

                        if (secondaryAlert.VolumeChanged)
                        {
                            secondaryAlert.ResetSelectedVolume();
                        }
                    }
                }
                else if (e.EventType == "MuteSpeakerResponse")
                {
                    // Any nonzero status counts as not muted, which also ends the MuteSpeaker wait
                    // only on success.
                    speakerMuted = (e.StatusCode == 0) ? true : false;
                }
                else if (e.EventType == "UnMuteSpeakerResponse")
                {
                    // UnMuteSpeaker sends desiredPlaybackVolume, so on success that value becomes
                    // the confirmed level.
                    if (e.StatusCode == 0)
                    {
                        speakerMuted = false;
                        playbackVolume = desiredPlaybackVolume;
                        playbackVolumeChanged = false;
                    }
                    else
                    {
                        speakerMuted = true;
                    }
                }
                else if (e.EventType == "GetVolumeResponse")
                {
                    // Only handled when PreferredRecordVolume is negative; any other value makes
                    // this event change nothing.
                    if (e.PreferredRecordVolume < 0)
                    {
                        // set playback volumn
                        playbackVolume = e.PreferredPlaybackVolume;
                        // Unlike GetAudioDevicesResponse, a positive volume seen while muted is
                        // accepted as an unmute here, and the speaker is not muted again.
                        if (!speakerMuted)
                        {
                            desiredPlaybackVolume = playbackVolume;
                        }
                        else if (e.PreferredPlaybackVolume > 0)
                        {
                            speakerMuted = false; //speaker is unmuted outside
                            desiredPlaybackVolume = playbackVolume;
                        }
                    }
                }
                else if (e.EventType == "DeviceMuteStatusEvent")
                {
                    // Assigned through the property so the note's visibility follows.
                    this.SpeakerMutedOnPC = e.DeviceMutedOnPC;
                }
            }
            catch (OutOfMemoryException)
            {
                // OutOfMemoryException is rethrown; every other exception is only logged, so a
                // failing response leaves the flags as they were and any waiting loop runs until
                // its timeout.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "updateAudioSettings Exceptions: ", ex);
            }
        }



        /// <summary>
        /// Blocks the caller while it applies the changes in order: devices, then volume, then a
        /// status refresh. Each step is sent and then polled every 100 ms.
        /// </summary>
        private void setAudioDevicesStatus()
        {
            DateTime start = DateTime.Now;
            // Devices go first and get up to 2 seconds, ending when SetAudioDevicesResponse clears
            // the flags.
            setAudioDevices();
            //Add timeout after 2 seconds, just in case
            while ((playbackDeviceChanged || recordDeviceChanged || secondaryAlert.DeviceChanged) &&
                (DateTime.Now - start).TotalSeconds < 2)
            {
                System.Threading.Thread.Sleep(100);
            }
            
            // Set volume only if audio device is not changed - volume actually set the devices
            if (!playbackDeviceChanged && !recordDeviceChanged && !secondaryAlert.DeviceChanged)
            {
                // The volume step runs only after the device change has completed; start is reset
                // here, so the refresh wait below measures from this point.
                start = DateTime.Now;
                setAudioDeviceVolume();
                while (playbackVolumeChanged && ((DateTime.Now - start).TotalSeconds < 2))
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            else
            {
                // The device change is still pending after its timeout, so the volume edit is
                // dropped, although desiredPlaybackVolume keeps the user's value.
                playbackVolumeChanged = false;
            }
            while (playbackVolumeChanged && (DateTime.Now - start).Seconds < 2)
            {
                System.Threading.Thread.Sleep(100);
            }
            //trigger a getAudioDeviceStatus first to update right after change
            getDeviceStatusInProgress = true;
            myAudioManager.GetAudioDevicesStatus();
            // The refresh waits until 4 seconds after start. If the volume step ran, that is up to
            // about 2 seconds after it; if not, it is 4 seconds from the beginning of the save,
            // which leaves about 2 seconds after the device wait. In the worst case the whole save
            // blocks for about 6 seconds.
            while (getDeviceStatusInProgress && (DateTime.Now - start).TotalSeconds < 4)
            {
                System.Threading.Thread.Sleep(100);
            }
            // Raised after the refresh so bindings re-read values that the responses may have
            // changed.
            OnPropertyChanged("DesiredPlaybackVolume");
            OnPropertyChanged("DesiredRecordVolume");
            OnPropertyChanged("SelectedAlertVolume");
            // Cleared here as well, so a refresh that timed out does not leave the flag set.
            getDeviceStatusInProgress = false;
        }

        private void setAudioDevices()
        {
            // A single call carries all three interfaces and both alert flags. A desired name that
            // is not a key of its dictionary sends no device for that interface.
            if (playbackDeviceChanged || recordDeviceChanged || secondaryAlert.DeviceChanged)
            {
                // A new playback device also needs the volume sent to it, so the volume step that
                // follows a completed device change resends the desired level.
                if (playbackDeviceChanged)
                {
                    playbackVolumeChanged = true;
                }
                Dictionary<AudioInterface.Type, AudioDeviceInfo> interfaceSettingDictionary = new Dictionary<AudioInterface.Type, AudioDeviceInfo>()                
                {
                    { AudioInterface.Type.play, lookupDevice(playbackDeviceDictionary, desiredPlaybackDevice) },
                    { AudioInterface.Type.record, lookupDevice(recordDeviceDictionary, desiredRecordDevice) },
                    { AudioInterface.Type.alert, secondaryAlert.SelectedDevice },
                };

                myAudioManager.SetAudioDevices(interfaceSettingDictionary, alertEnabled, secondaryAlert.IsEnabled);
            }
        }

        /// <summary>
        /// Returns null when the key or the dictionary is null or the key is absent; TryGetValue
        /// leaves info null in that last case.
        /// </summary>
        private static AudioDeviceInfo lookupDevice(Dictionary<string, AudioDeviceInfo> dictionary, string key)
        {
            AudioDeviceInfo info = null;
            if (key != null && dictionary != null)
            {
                dictionary.TryGetValue(key, out info);
            }
            return info;
        }

        private void setAudioDeviceVolume()
        {
            if (playbackVolumeChanged && !speakerMuted)
            {
                // Uses the selected device, which after a successful device response equals the
                // desired one.
                myAudioManager.SetAudioDeviceVolume("playback", selectedPlaybackDevice, desiredPlaybackVolume, playbackDeviceDictionary[selectedPlaybackDevice].Guid);
            }

            // The alert volume is sent only when an alert device is actually selected.
            if (secondaryAlert.VolumeChanged && secondaryAlert.SelectedDevice != null)
            {
                myAudioManager.SetAudioDeviceVolume("ringer", secondaryAlert.SelectedDeviceKey, secondaryAlert.SelectedVolume, secondaryAlert.SelectedDevice.Guid);
            }
        }

        /// <summary>
        /// Sends immediately and does not wait; playbackVolumeChanged stays set until
        /// SetVolumeResponse arrives, and nothing is sent while muted or when the value is
        /// unchanged.
        /// </summary>
        public void SetPlayBackVolume(int volume)
        {
            this.DesiredPlaybackVolume = volume;
            if (playbackVolumeChanged && !speakerMuted)
            {
                myAudioManager.SetAudioDeviceVolume("playback", selectedPlaybackDevice, desiredPlaybackVolume, playbackDeviceDictionary[selectedPlaybackDevice].Guid);
            }
        }

        public void GetSelectedPlayBackDeviceVolume()
        {
            // The answer arrives later as GetVolumeResponse through updateAudioSettings.
            myAudioManager.GetAudioDeviceVolume("playback", selectedPlaybackDevice);
        }
        
        /// <summary>
        /// mute the selected playback device on the PC
        /// </summary>
        /// <returns>return whether speaker is muted after mute</returns>
        public bool MuteSpeaker()
        {
            Logger.Debug(LOGTAG + "MuteSpeaker start");
            try
            {
                DateTime start = DateTime.Now;  //start for timeout
                // Mutes by sending volume 0 with the mute flag. The loop waits up to 5 seconds for
                // MuteSpeakerResponse to set speakerMuted, and whatever state exists at the end is
                // returned.
                myAudioManager.MuteUnmuteSpeaker("playback", selectedPlaybackDevice, 0, true);
                while ((DateTime.Now - start).TotalSeconds < 5 && !speakerMuted)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "MuteSpeaker Exception ", ex);
            }

            return speakerMuted;
        }

        /// <summary>
        /// Method to unMute Speaker on PC for audio device on PC using playback volume
        /// </summary>
        /// <returns>returns true if speaker state is unMuted</returns>
        public bool UnMuteSpeaker()
        {
            Logger.Debug(LOGTAG + "UnMuteSpeaker start");
            try
            {
                DateTime start = DateTime.Now;  //start for timeout

                //If the preffered provider unavaible, don't need to unmute the PC.
                if (!myPreferredDeviceManager.GetPreferredProvider().ProviderInService)
                {
                    speakerMuted = false;
                    return !speakerMuted;
                }

                // Restores the desired volume as part of the unmute; the loop waits up to 5
                // seconds for UnMuteSpeakerResponse to clear speakerMuted.
                myAudioManager.MuteUnmuteSpeaker("playback", selectedPlaybackDevice, desiredPlaybackVolume, false);
                while ((DateTime.Now - start).TotalSeconds < 5 && speakerMuted)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "UnMuteSpeaker Exception ", ex);
            }

            return !speakerMuted;
        }

        #endregion AudioSetting methods
        #region IAdvancedSetting Members

        /// <summary>
        /// Has an empty body, so the advanced-settings switch changes nothing for this page.
        /// </summary>
        public void EnableAdvancedSettings(bool advancedSettingsEnabled)
        {
            //audio advanced setting not supported
        }

        #endregion
    }
}
