/*
 * Declares the video manager's surface: state flags, camera control, settings requests,
 * per-conversation session control and the user warnings. Sessions are addressed by a conversation
 * id string, and the bool-returning requests and checks hand their outcome back to the caller
 * directly.
 */
namespace Framework {
  /// <summary>
  /// Video state, camera and video sessions; the provider reports its video events back through
  /// HandleSparkVideoEvent.
  /// </summary>
  public interface IVideoManager : IManageable {
    bool SendVideoAutomatically { get; }

    bool CameraStarted { get; }

    bool CameraProblem { get; }

    int DefaultPIPLocation { get; set; }

    int DefaultPIPRatio { get; set; }

    /// <summary>
    /// Never true without a video licence.
    /// </summary>
    bool VideoEnabled { get; set; }

    bool ReceivedVideoGetSettingsResponse { get; }

    /// <summary>
    /// Write-only here: callers tell the manager whether a video call is up but cannot read it back
    /// through this interface.
    /// </summary>
    bool InAVideoCall { set; }

    void HandleVideoStateChange(bool videoEnabled);

    void HandleServiceProviderOutofService();

    void HandleServiceProviderRestore();

    void SendSetVideoWindowRequest(string localVideoHandle, string remoteVideoHandle);

    bool RequestGetVideoCameraInfo();

    bool RequestGetVideoSettings(bool fullQuery);

    bool RequestSetVideoSettings(StringStringDictionary settings);

    bool CheckStartCamera();

    void CheckStopCamera();

    void MuteVideoSession(string conId);

    void ResumeVideoSession(string conId);

    void StopVideoSession(string conId);

    void StartVideoSession(string conId);

    void HandleSparkVideoEvent(VideoEventArgs e);

    void WarnCannotSaveSettings();

    void WarnCannotRetrieveSettings();

    /// <summary>
    /// Takes whether the user is turning video on and returns whether a restart is required.
    /// </summary>
    bool CheckWarnRestartRequired(bool userEnableVideo);

    void SetAndWarnCameraMissing(bool specifiedCameraPresent);

    void WarnNoVideoLicense();
  }
}
