using System.Collections.Generic;

namespace Framework {
  /// <summary>
  /// Audio devices, volume and mute, set through the preferred provider; the provider reports its
  /// audio events back through HandleAudioEvent.
  /// </summary>
  public interface IAudioManager : IManageable {
    void HandleAudioEvent(AudioSettingEventArgs e);

    void UpdateAudioSettings();

    bool AudioVolumCheck { get; set; }

    bool AudioMuted { get; set; }

    void MuteMicrophone();

    void UnmuteMicrophone();

    void GetAudioDevicesStatus();

    void SetAudioDevices(Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices, bool alertEnabled, bool alertSecondaryDeviceEnabled);

    void SetAudioDeviceVolume(string deviceType, string deviceName, int volume, string deviceGUID);

    void GetAudioDeviceVolume(string deviceType, string deviceName);

    void MuteUnmuteSpeaker(string deviceType, string deviceName, int volume, bool isMuteRequest);

    void CheckPlayBackDeviceVolume();
  }
}
