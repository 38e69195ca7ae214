using System.Collections.Generic;

namespace Framework
{
    /// <summary>
    /// An audio answer or event from the provider, by EventType: the device report
    /// (GetAudioDevicesResponse), the status of a set/mute/volume request, a volume read
    /// (GetVolumeResponse), the PC mute state of a device (DeviceMuteStatusEvent) and the
    /// microphone mute answers (MuteMediaResponse, UnmuteMediaResponse).
    /// </summary>
    public class AudioSettingEventArgs
    {
        private const string LOGTAG = "AudioSettingEventArgs: ";

        private AudioSettingEventArgs(string eventType)
        {
            EventType = eventType;
            PreferredPlaybackVolume = -1;
            PreferredRecordVolume = -1;
        }

        /// <summary> The device report: the playback, recording and ringing devices. </summary>
        public AudioSettingEventArgs(string eventType, AudioDeviceList playbackDevices, AudioDeviceList recordDevices, AudioDeviceList alertDevices, bool enableAlerting)
            : this(eventType)
        {
            PlaybackDeviceDictionary = (playbackDevices == null) ? new Dictionary<string, AudioDeviceInfo>() : playbackDevices.ToDictionary();
            RecordDeviceDictionary = (recordDevices == null) ? new Dictionary<string, AudioDeviceInfo>() : recordDevices.ToDictionary();
            AlertDevices = alertDevices ?? new AudioDeviceList();
            EnableAlerting = enableAlerting;

            AudioDeviceInfo preferredPlayback = (playbackDevices == null) ? null : playbackDevices.Devices.Find(device => device.Preferred);
            PreferredPlaybackDevice = (preferredPlayback == null) ? string.Empty : preferredPlayback.Name;
            PreferredPlaybackVolume = (preferredPlayback == null) ? 0 : preferredPlayback.Volume;

            AudioDeviceInfo preferredRecord = (recordDevices == null) ? null : recordDevices.Devices.Find(device => device.Preferred);
            PreferredRecordDevice = (preferredRecord == null) ? string.Empty : preferredRecord.Name;
            PreferredRecordVolume = (preferredRecord == null) ? 0 : preferredRecord.Volume;
        }

        /// <summary> The status of a request: 0 for success. </summary>
        public AudioSettingEventArgs(string eventType, int statusCode, string reason)
            : this(eventType)
        {
            StatusCode = statusCode;
            Reason = reason;
        }

        /// <summary>
        /// A volume read of one device kind: a playback volume goes to PreferredPlaybackVolume
        /// (PreferredRecordVolume stays -1), any other to PreferredRecordVolume.
        /// </summary>
        public AudioSettingEventArgs(string eventType, string deviceType, int volume)
            : this(eventType)
        {
            DeviceType = deviceType;
            if ("playback".Equals(deviceType))
            {
                PreferredPlaybackVolume = volume;
            }
            else
            {
                PreferredRecordVolume = volume;
            }
        }

        /// <summary> Whether a device of the kind is muted on the PC. </summary>
        public AudioSettingEventArgs(string eventType, string deviceType, bool mutedOnPC)
            : this(eventType)
        {
            DeviceType = deviceType;
            DeviceMutedOnPC = mutedOnPC;
        }

        /// <summary> A microphone mute or unmute answer: EventType tells which. </summary>
        public AudioSettingEventArgs(string eventType, bool mediaMuted)
            : this(eventType)
        {
        }

        public string EventType { get; private set; }

        public int StatusCode { get; private set; }

        public string Reason { get; private set; }

        public string DeviceType { get; private set; }

        public Dictionary<string, AudioDeviceInfo> PlaybackDeviceDictionary { get; private set; }

        public Dictionary<string, AudioDeviceInfo> RecordDeviceDictionary { get; private set; }

        public AudioDeviceList AlertDevices { get; private set; }

        public bool EnableAlerting { get; private set; }

        public string PreferredPlaybackDevice { get; private set; }

        public int PreferredPlaybackVolume { get; set; }

        public string PreferredRecordDevice { get; private set; }

        public int PreferredRecordVolume { get; private set; }

        public bool DeviceMutedOnPC { get; private set; }

        public override string ToString()
        {
            return LOGTAG + EventType + " status=" + StatusCode + " reason=" + Reason + " device=" + DeviceType;
        }
    }
}
