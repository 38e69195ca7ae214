using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The speaker controls of the call control bar: the mute button and the volume slider of the
    /// playback device. They work through the audio settings of the computer mode, which send
    /// the volume and the mute to the provider through the AudioManager; in any other mode there
    /// are no audio settings and the controls are disabled.
    /// </summary>
    public class AudioControlsHelper
    {
        private const string LOGTAG = "AudioControlsHelper: ";

        private SettingsManager mySettingsManager;
        private IImageStore myImageStore;

        /// <summary>
        /// Only while the volume popup is open are slider changes the user's; the volume put on
        /// the slider here to show the device's is not sent back.
        /// </summary>
        private bool volumePopupOpen;

        public AudioControlsHelper(IBootstrapper bootstrapper)
        {
            mySettingsManager = bootstrapper.SettingsManager;
            myImageStore = bootstrapper.ImageStore;
        }

        private AudioSetting CurrentAudioSetting
        {
            get { return (AudioSetting)mySettingsManager.GetCurrentAudioSettings(); }
        }

        public void volumeControlPopup(bool isOpen)
        {
            volumePopupOpen = isOpen;
        }

        /// <summary>
        /// Asks the provider for the device's volume and shows the volume known so far.
        /// </summary>
        public void volumeControlPopup_Opened(object sender, EventArgs e, Slider volumeSlider)
        {
            volumePopupOpen = false;
            AudioSetting audioSetting = CurrentAudioSetting;
            if (audioSetting != null)
            {
                audioSetting.GetSelectedPlayBackDeviceVolume();
                volumeSlider.Value = audioSetting.DesiredPlaybackVolume;
            }
        }

        public void PlayBackDeviceVolumeSlider_Loaded(object sender, RoutedEventArgs e, Slider volumeSlider)
        {
            AudioSetting audioSetting = CurrentAudioSetting;
            if (audioSetting != null)
            {
                bool popupOpen = volumePopupOpen;
                volumePopupOpen = false;
                volumeSlider.Value = audioSetting.DesiredPlaybackVolume;
                volumePopupOpen = popupOpen;
            }
        }

        /// <summary>
        /// The volume the user sets goes to the device at once (the audio settings hold it back
        /// while the speaker is muted).
        /// </summary>
        public void PlayBackDeviceVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AudioSetting audioSetting = CurrentAudioSetting;
            if (volumePopupOpen && audioSetting != null)
            {
                Logger.Debug(LOGTAG + "PlayBackDeviceVolume_ValueChanged " + e.NewValue);
                audioSetting.SetPlayBackVolume((int)Math.Round(e.NewValue));
            }
        }

        /// <summary>
        /// Mutes or unmutes the playback device. The audio settings wait up to five seconds for the
        /// provider's answer, so that runs off the UI thread and the button shows the outcome.
        /// </summary>
        public void speakerMuteButton_Click(object sender, RoutedEventArgs e)
        {
            AudioSetting audioSetting = CurrentAudioSetting;
            Button speakerMuteButton = (Button)sender;
            if (audioSetting == null)
            {
                return;
            }
            bool mute = !audioSetting.SpeakerMuted;
            Logger.Debug(LOGTAG + "speakerMuteButton_Click mute " + mute);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                if (mute)
                {
                    audioSetting.MuteSpeaker();
                }
                else
                {
                    audioSetting.UnMuteSpeaker();
                }
            };
            worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
            {
                ShowSpeakerState(speakerMuteButton);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The device can also be muted on the PC itself, which the provider reports as an event;
        /// the call bar's timer calls this to show it.
        /// </summary>
        public void CheckSpeakerMuteStatusOnPC(Button speakerMuteButton)
        {
            ShowSpeakerState(speakerMuteButton);
        }

        public void BuildSpeakerControlButton(Button speakerMuteButton, ToggleButton volumeControlButton)
        {
            AudioSetting audioSetting = CurrentAudioSetting;
            volumeControlButton.Content = new Image { Source = myImageStore.ArrowImage };
            volumeControlButton.IsEnabled = (audioSetting != null);
            speakerMuteButton.IsEnabled = (audioSetting != null);
            ShowSpeakerState(speakerMuteButton);
        }

        private void ShowSpeakerState(Button speakerMuteButton)
        {
            AudioSetting audioSetting = CurrentAudioSetting;
            Image speakerImage = speakerMuteButton.Content as Image;
            if (speakerImage == null)
            {
                speakerImage = new Image();
                speakerMuteButton.Content = speakerImage;
            }

            if (audioSetting == null)
            {
                speakerImage.Source = myImageStore.SpeakDisabledImage;
            }
            else if (audioSetting.SpeakerMutedOnPC)
            {
                speakerImage.Source = myImageStore.SpeakMutedImageON;
            }
            else if (audioSetting.SpeakerMuted)
            {
                speakerImage.Source = myImageStore.SpeakMutedImage;
            }
            else
            {
                speakerImage.Source = myImageStore.SpeakOnImage;
            }
        }
    }
}
