/*
 * Routes audio commands to the preferred device provider and folds audio events back into the
 * current AudioSetting. Each device command is forwarded only when the active provider's device
 * type is "computer". HandleAudioEvent refreshes the mute icon for mute responses during a
 * connected active call. It also raises a zero preferred playback volume to 75 on the next
 * device-list response after AudioVolumCheck is set. UpdateAudioSettings allows device changes
 * only when no call is running, and unmutes speaker and microphone unless some conversation is in
 * an active call state. Initialize must run first, because it pulls every collaborator from the
 * bootstrapper.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Framework
{
    /// <summary>
    /// Mutable holder for a mode string and a wait flag; it only stores the two values.
    /// </summary>
    public class EC500EventArgs
    {
        private string mode;
        private bool waitToSet;

        public EC500EventArgs(string mode, bool waitToSet)
        {
            this.mode = mode;
            this.waitToSet = waitToSet;
        }

        public string Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        public bool WaitToSet
        {
            get
            {
                return waitToSet;
            }
            set
            {
                waitToSet = value;
            }
        }
    }


    public class AudioManager : IAudioManager, IManageable
    {
        #region Private Fields 
        private const string LOGTAG = "AudioEventHandler: ";
        private IConversationManager myConversationManager;
        private SettingsManager mySettingsManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IBootstrapper myBootstrapper;
        private bool audioMuted;
        private bool audioVolumCheck;
        private IPopupManager myPopupManager; 
        private ILanguageManager myLanguageManager;
        #endregion
        #region Public Methods 
        /// <summary>
        /// Only stores the bootstrapper; the collaborator fields stay null until Initialize runs.
        /// </summary>
        public AudioManager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
        }

        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            mySettingsManager = myBootstrapper.SettingsManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myPopupManager = myBootstrapper.PopupManager;
            myLanguageManager = myBootstrapper.LanguageManager ;
        }

        /// <summary>
        /// Enable and Disable keep no state and always report success.
        /// </summary>
        public bool Enable()
        {
            return true;
        }

        public bool Disable()
        {
            return true; 
        }

        public void HandleAudioEvent(AudioSettingEventArgs e)
        {
            try
            {
               // The explicit cast throws if the current settings are not an AudioSetting; the
               // general catch below then only logs the event.
               AudioSetting  audioSetting   = (AudioSetting)mySettingsManager.GetCurrentAudioSettings();
               if (audioSetting != null && mySettingsManager.SettingItems.Contains(audioSetting))
               {
                   IConversation conv = myConversationManager.ActiveConversation;
                   if (conv != null )
                   {
                       // Mute and unmute responses only refresh the UI, and only when the active
                       // conversation is connected and has a call control bar; they return without
                       // touching the stored settings. When there is no active conversation, they
                       // fall through to the final else and reach updateAudioSettings like any
                       // other event.
                       if(e.EventType.Equals("MuteMediaResponse") || e.EventType.Equals("UnmuteMediaResponse")) 
                       {
                           if(conv != null && conv.CallControlBar != null && conv.State.Equals("connected"))
                           {
                               // The refresh is queued on the UI dispatcher at Send, its highest
                               // priority; BeginInvoke does not wait, so this handler returns
                               // before the icon changes.
                               System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action)( () =>
                               {
                                   conv.CallControlBar.UpdateMuteIcon();
                               }), System.Windows.Threading.DispatcherPriority.Send);
                           }
                           return;
                       }
                   }

                   // The volume check is one-shot: the flag is cleared at the end of this branch,
                   // so only one device-list response is inspected.
                   if (e.EventType.Equals("GetAudioDevicesResponse") && AudioVolumCheck)
                   {
                       if (e.PreferredPlaybackVolume == 0)
                       {
                           System.Collections.Generic.Dictionary<string, AudioDeviceInfo> deviceLists = e.PlaybackDeviceDictionary;
                           if (!String.IsNullOrEmpty(e.PreferredPlaybackDevice))
                           {
                               // The dictionary indexer throws KeyNotFoundException if the
                               // preferred device is not listed. The general catch then logs it,
                               // which skips the update and leaves AudioVolumCheck set.
                               AudioDeviceInfo audioDeviceInfo = deviceLists[e.PreferredPlaybackDevice];
                               // The 75 is written into the event before updateAudioSettings, so
                               // the stored setting records it. The device itself is changed only
                               // while the speaker is unmuted. Example: device at volume 0 with
                               // speaker unmuted leads to a stored 75 and
                               // SetAudioDeviceVolume("playback", device, 75, its Guid).
                               e.PreferredPlaybackVolume = 75;
                               audioSetting.updateAudioSettings(e);
                               if (!audioSetting.SpeakerMuted)
                               {
                                   SetAudioDeviceVolume("playback", e.PreferredPlaybackDevice, 75, audioDeviceInfo.Guid);
                               }
                           }
                           else
                           {
                               audioSetting.updateAudioSettings(e);
                           }   
                       }
                       else
                       {
                           audioSetting.updateAudioSettings(e);
                       }

                       AudioVolumCheck = false;
                   }
                   else
                   {
                       audioSetting.updateAudioSettings(e);
                   }
               }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "DataManager-HandleAudioEvent Exception: ", ex);
            }
        }

        /// <summary>
        /// Device-change permission is recalculated before the unmute checks run.
        /// </summary>
        public void UpdateAudioSettings() 
        {
            AllowOrDisallowAudioDevicesUpdate();
            UnmuteIfMuted();
        }
        #endregion 
        #region Private Methods 
        private void AllowOrDisallowAudioDevicesUpdate()
        {
            AudioSetting  audioSetting   = (AudioSetting)mySettingsManager.GetCurrentAudioSettings();
            if (mySettingsManager.SettingItems.Contains(audioSetting))
            {
                // Devices may be changed only when no conversation is in a call and there is no
                // active conversation at all.
                if (!myConversationManager.IsAnyConversationInaCall() && myConversationManager.ActiveConversation == null)
                {
                    audioSetting.ChangeAudioDeviceAllowed = true;
                }
                else
                {
                    audioSetting.ChangeAudioDeviceAllowed = false;
                }
            }
        }
        private void UnmuteIfMuted()
        {
            AudioSetting  audioSetting   = (AudioSetting)mySettingsManager.GetCurrentAudioSettings();
            if (mySettingsManager.SettingItems.Contains(audioSetting))
            {
                if (audioSetting.SpeakerMuted)
                {
                    if (!myConversationManager.IsAnyConversationInaCall())
                    {
                        // UnMuteSpeaker runs asynchronously through the delegate's BeginInvoke,
                        // and UnmuteSpeakerCallBack completes it.
                        UnmuteSpeaker unmute = new UnmuteSpeaker(audioSetting.UnMuteSpeaker);
                        unmute.BeginInvoke(new AsyncCallback(UnmuteSpeakerCallBack), null);
                    }
                    else
                    {
                        // Even with conversations in a call, unmuting still happens when none of
                        // them is in an active call state.
                        if (!myConversationManager.IsAnyConversationInActiveCallState())
                        {
                            UnmuteSpeaker unmute = new UnmuteSpeaker(audioSetting.UnMuteSpeaker);
                            unmute.BeginInvoke(new AsyncCallback(UnmuteSpeakerCallBack), null);
                        }
                    } 

                    }

                // The microphone flag is only read here; it is not cleared after UnmuteMicrophone.
                if (audioMuted)
                {

                    if(!myConversationManager.IsAnyConversationInaCall())
                    {
                        UnmuteMicrophone();
                    }
                    else
                    {
                        if (!myConversationManager.IsAnyConversationInActiveCallState())
                        {
                            UnmuteMicrophone();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matches the signature of AudioSetting.UnMuteSpeaker so that it can be invoked
        /// asynchronously.
        /// </summary>
        private delegate bool UnmuteSpeaker();
        private void UnmuteSpeakerCallBack(IAsyncResult ar)
        {
            Logger.Debug(LOGTAG + "UnmuteSpeakerCallBack start");
            try
            {
                AudioSetting  audioSetting   = (AudioSetting)mySettingsManager.GetCurrentAudioSettings();
                // SpeakerMuted is cleared before EndInvoke, so it becomes false whatever
                // UnMuteSpeaker returned. EndInvoke rethrows any exception from that call, and the
                // catch below logs it.
                audioSetting.SpeakerMuted = false;
                AsyncResult result = (AsyncResult)ar;
                UnmuteSpeaker d = (UnmuteSpeaker)result.AsyncDelegate;
                d.EndInvoke(ar);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "UnmuteSpeakerCallBack Exception ", e);
            }
        }

        #endregion





        #region IAudioManager Members

        /// <summary>
        /// Set by callers to request the one-shot zero-volume check, which HandleAudioEvent resets.
        /// </summary>
        public bool AudioVolumCheck
        {
            get
            {
                return audioVolumCheck;
            }
            set
            {
                audioVolumCheck = value;
            }
        }

        /// <summary>
        /// UnmuteIfMuted reads this to decide whether to unmute the microphone; this class never
        /// changes it.
        /// </summary>
        public bool AudioMuted
        {
            get
            {
                return audioMuted;
            }
            set
            {
                audioMuted = value;
            }
        }

        /// <summary>
        /// Like each device command below, this is forwarded only when the active provider's device
        /// type is exactly "computer"; otherwise the call returns without effect.
        /// </summary>
        public void MuteMicrophone()
        {
            Logger.UpdateLogFile("PreferredDeviceManager - MuteMicrophone");
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().MuteMicrophone();
            }
        }

        public void UnmuteMicrophone()
        {
            Logger.UpdateLogFile("PreferredDeviceManager - UnmuteMicrophone");
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().UnmuteMicrophone();
            }
        }


        public void GetAudioDevicesStatus()
        {
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().GetAudioDevices();
            }
        }

        public void SetAudioDevices(System.Collections.Generic.Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices, bool alertEnabled, bool alertSecondaryDeviceEnabled)
        {
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().SetAudioDevices(audioDevices, alertEnabled, alertSecondaryDeviceEnabled);
            }
        }
        
        public void SetAudioDeviceVolume(String deviceType, String deviceName, int volume, String deviceGUID)
        {
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().SetAudioDeviceVolume(deviceType, deviceName, volume, deviceGUID);
            }
        }

        public void GetAudioDeviceVolume(String deviceType, String deviceName)
        {
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().GetAudioDeviceVolume(deviceType, deviceName);
            }
        }

        public void MuteUnmuteSpeaker(String deviceType, String deviceName, int volume, bool isMuteRequest)
        {
            if (myPreferredDeviceManager.GetDeviceTypeByActiveProvider().Equals("computer"))
            {
                myPreferredDeviceManager.GetPreferredProvider().MuteUnmuteSpeaker(deviceType, deviceName, volume, isMuteRequest);
            }
        }

        public void CheckPlayBackDeviceVolume()
        {
            AudioSetting audioSetting = (AudioSetting)mySettingsManager.GetCurrentAudioSettings();
            if (audioSetting != null && mySettingsManager.SettingItems.Contains(audioSetting))
            {
                // If no playback device is known yet, the method waits 100 ms once on the calling
                // thread and checks again; if it is still empty, no notice is shown.
                if (String.IsNullOrEmpty(audioSetting.DesiredPlaybackDevice))
                {
                    Thread.Sleep(100);
                }

                if (!String.IsNullOrEmpty(audioSetting.DesiredPlaybackDevice) && audioSetting.DesiredPlaybackVolume == 0)
                {
                    // The notice is queued onto the UI dispatcher, so the check itself can run on
                    // a non-UI thread.
                    Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
                        {
                            myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_PlaybackVolumeTooLowNotice"));
                        }), DispatcherPriority.Send);              
                }
            }   
        }

        #endregion
    }
}
