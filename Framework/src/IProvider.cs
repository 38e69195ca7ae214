/*
 * Declares the surface the add-in drives a telephony provider through: status flags, the handlers
 * it reports events to, and requests for calls, conferences, forwarding and EC500, audio, video
 * and settings. Most requests return void and carry no result of their own; the provider reports
 * events through the handlers registered with the Set...Handler methods. The forwarding status
 * reads, the dialling, codec and security rules, and the bool-returning requests hand a value back
 * directly.
 */
using System.Collections.Generic;

namespace Framework {
  /// <summary>
  /// A telephony provider (computer mode, phone mode, ...) as the preferred device manager
  /// creates it through its IProviderFactory. Session ids and hrefs are the provider's own strings.
  /// </summary>
  public interface IProvider : IManageable {
    ProviderType GetProviderType();

    bool ProviderInService { get; }

    bool IsInvalidLoginCredentials { get; set; }

    bool ServerUnreachable { get; set; }

    bool IsRestartRequired { get; set; }

    bool IsEC500FeatureEnabled { get; set; }

    /// <summary>
    /// These two flags are read-only; most flags above can also be set from outside the provider.
    /// </summary>
    bool IsSparkExtendCallButtonEnabled { get; }

    bool IsGetSettingsRequestVideoInProgress { get; }

    ProviderEnableError GetProviderEnableError();

    /// <summary>
    /// Read through a method and written through SetIsDifferentExtension, rather than as one
    /// property like the other flags.
    /// </summary>
    bool IsDifferentExtension();

    void SetIsDifferentExtension(bool isDiffExt);

    //event handlers the provider reports to
    void SetCallEventHandler(ICallEventHandler handler);

    /// <summary>
    /// Apart from call events, which go to an ICallEventHandler, each handler taken here is the
    /// manager itself: forwarding, audio, video, EC500 and settings.
    /// </summary>
    void SetCallForwardingEventHandler(ICallForwardingManager handler);

    void SetAudioEventHandler(IAudioManager handler);

    void SetVideoEventHandler(IVideoManager handler);

    void SetEC500EventHandler(IEC500Manager handler);

    void SetSettingsEventHandler(SettingsManager handler);

    IList<string> GetSupportedFunctions();

    IDictionary<string, IList<string>> ExtractSupportedFunctionsFromResponse();

    //calls
    void MakeCall(Tel calling, Tel called);

    void AnswerCall(string sessionid);

    void EndCall(string sessionid);

    void IngoreCall(string sessionid, int denialCode);

    void HoldCall(string sessionid);

    void RetrieveCall(string sessionid);

    void JoinCall(string sessionid);

    void TransferCall(string fromSessionid, string toSessionid);

    void RedirectCall(string redirectUri, Tel redirectedTel);

    void ExtendCall();

    void SendDialpadRequest(string sessionid, string dialpadKeys);

    void GetCallSessionInformationList(string sessionid);

    //conferences
    void CreateConference();

    void JoinToConference(string sessionid, string conferenceid);

    void RemoveFromConference(string sessionid, string conferenceid);

    /// <summary>
    /// The argument order is conference id first, then session id, the reverse of JoinToConference
    /// and RemoveFromConference.
    /// </summary>
    void EndConference(string conferenceid, string sessionid);

    void HoldConference(string conferenceid);

    void UnholdConference(string conferenceid);

    void SetConferenceHeldStates(string confId, string state);

    //call forwarding and EC500
    string GetForwardsHref(string line);

    StringStringDictionary GetCallForwardingStatus(string forwardsHref);

    string SetCallForwarding(string forwardHref, Tel forwardedUri);

    void CancelCallForwarding(string forwardHref);

    void StopCallForwardingWaitTimer(bool wait);

    /// <summary>
    /// The Spark variants take no href: setting needs only the target number, and the status comes
    /// back as a single string rather than a dictionary.
    /// </summary>
    void SetSparkCallForwarding(Tel forwardedUri);

    string GetSparkCallForwardingStatus();

    StringStringDictionary GetEC500Status(string EC500sHref);

    void CancelEC500(string EC500Href);

    void SetSparkEC500();

    string SparkEC500State();

    bool SwitchLoginModeOnSpark(bool isDeviceOutofService, ProviderType providerType, Tel telecommuterNumber);

    //audio
    bool GetAudioDevices();

    /// <summary>
    /// One device per AudioInterface.Type key; the two flags arrive from
    /// IAudioManager.SetAudioDevices, where they are named as alert flags rather than ringer flags.
    /// </summary>
    void SetAudioDevices(Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices, bool ringerEnabled, bool ringerSecondarySpecified);

    void SetAudioDeviceVolume(string deviceType, string deviceName, int volume, string deviceGUID);

    void GetAudioDeviceVolume(string deviceType, string deviceName);

    void MuteUnmuteSpeaker(string deviceType, string deviceName, int volume, bool isMuteRequest);

    void MuteMicrophone();

    void UnmuteMicrophone();

    //video
    void SendVideoWindowRequest(string localPanel, string remotePanel);

    void RequestSetCameraAcquireMode(bool acquireCamera);

    void SendSessionMediaActionRequest(string action, string mediaType, string connectionId);

    bool GetVideoCameraInfo();

    /// <summary>
    /// Video settings are read by a list of setting names and written as a StringStringDictionary,
    /// the same shapes the debug settings use below.
    /// </summary>
    bool GetSettingsRequestVideo(IList<string> settings);

    bool SetSettingsRequestVideo(StringStringDictionary dictionary);

    //settings
    void GetSettingsRequestDebug();

    bool SetSettingsRequestDebug(StringStringDictionary dictionary);

    DiallingRules GetDiallingRules();

    CodecRules GetCodecRules();

    SecurityRules GetSecurityRules();

    bool SetDialPlanSettings(DialPlanSettings dialPlanSettings);

    bool SetAdvancedSettings(AdvancedSetting advancedSettings);

    bool SetTeleCommuterPhoneNumber(TeleCommuterSetting teleCommuterSetting);

    bool SetAccountSettings(StringStringDictionary dictionary);
  }
}
