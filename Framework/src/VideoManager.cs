using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;


namespace Framework
{
    ///<summary> VideoManager <para />
    /// VideoManager manages the camera, the video settings and the requests for video sessions
    ///</summary>
    public class VideoManager : IVideoManager, IManageable
    {
        private const string LOGTAG = "VideoManager: ";

        IConversationManager myConversationManager;
        
        // gets the settings from the settings manager.
        SettingsManager mySettingsManager;
        
        // sends the video requests to the active preferred provider
        PreferredDeviceManager myPreferredDeviceManager;
        
        IBootstrapper myBootstrapper;
        IPopupManager myPopupManager;
        ILanguageManager myLanguageManager;
        WindowsTimersUtil myWindowsTimerUtil;

        private enum CameraState { Off, On, Problem };
        private CameraState cameraState = CameraState.Off;

        // due to the latency for GUI=> NwkMgr => SSP=> NwkMgr=> GUI for detecting whether video is licensed
        // a member is needed to cache the value returned from GUI => NwkMgr and causes initial
        // conversations to be resolved and cached and initial page1s to be put out before the 
        // latency is complete.
        private bool initialEnableVideo = false;
        /// <summary>
        /// Set only once per provider session; HandleServiceProviderOutofService clears it so the
        /// next settings response can set the initial video state again.
        /// </summary>
        private bool obtainedInitialEnableVideo = false;
        /// <summary>
        /// True while a camera missing, removed or changed warning stands, so the same warning is
        /// not shown again until a check clears the flag.
        /// </summary>
        private bool warnCameraChangeDetected = false;
        private bool personaVideoEnabled = false;
        private bool obtainedInitialVideoPersonaState = false;
        /// <summary>
        /// Persona menu state recorded at the first settings response. CheckWarnRestartRequired
        /// compares against it so the menu is only rewritten when the user's choice differs from
        /// startup.
        /// </summary>
        private bool personaStateOnStartup = false;
        /// <summary>
        /// Set on the worker thread in HandleSparkVideoEvent before the event is dispatched, so it
        /// is already true when the dispatched handler reads it.
        /// </summary>
        private bool receivedVideoGetSettingsResponse = false;

        /// <summary>
        /// The camera reported by the last acquire event. Null or empty means none has been seen
        /// since startup or since the provider went out of service.
        /// </summary>
        private string previousSelectedCamera = null;
        
        public bool SendVideoAutomatically
        {
            get
            {
                return mySettingsManager.VideoSetting.VideoAnswerWith;
            }
        }

        public bool CameraStarted
        {
            get
            {
                return this.cameraState == CameraState.On;
            }
        }
        public bool CameraProblem
        {
            get
            {
                return this.cameraState == CameraState.Problem;
            }
            
        }
        
        public int DefaultPIPLocation
        {
            get
            {
                return mySettingsManager.VideoSetting.PIPLocation;
            }
            set
            {
                mySettingsManager.VideoSetting.PIPLocation = value;
            }
        }

        public int DefaultPIPRatio
        {
            get
            {
                return mySettingsManager.VideoSetting.PIPRatio;
            }
            set
            {
                mySettingsManager.VideoSetting.PIPRatio = value;
            }
        }

        /// <summary>
        /// Video is on only when the initial state has been received, settings exist, the license
        /// allows it and the initial user and provider state was on. Before the first settings
        /// response this is always false.
        /// </summary>
        public bool VideoEnabled
        {
            get
            {
                bool videoEnabled = false;
                if (obtainedInitialEnableVideo && mySettingsManager.VideoSetting != null)
                {
                    // initialEnableVideo must be true also.
                    videoEnabled = mySettingsManager.VideoSetting.VideoLicensed && initialEnableVideo;
                }
                return videoEnabled;
            }
            // Only the first assignment takes effect. Later writes are ignored until the provider
            // goes out of service, because changing video state needs a restart (see
            // CheckWarnRestartRequired).
            set
            {
                bool oldState = this.VideoEnabled;
                if (!obtainedInitialEnableVideo)
                {
                    initialEnableVideo = value;
                    obtainedInitialEnableVideo = true;
                    // Read back through the getter because the license check can still make the
                    // result false even when value is true.
                    bool newState = this.VideoEnabled;
                    if (oldState != newState)
                    {
                        HandleVideoStateChange(newState);
                   }
                }
            }
        }

        public bool ReceivedVideoGetSettingsResponse
        {
            get { return this.receivedVideoGetSettingsResponse; }
        }

        #region Constructor

        public VideoManager(IBootstrapper bootStrapper)
        {
            myBootstrapper = bootStrapper;
        }

        #endregion

        #region IManagable Methods

        /// <summary>
        /// Allows the Manager to create any resources , listen to Events, etc.<para />
        /// Used for Initializing the Manager 
        /// </summary>
        public void Initialize()
        {
            Logger.Debug(LOGTAG + "Initializing");
            
            mySettingsManager = myBootstrapper.SettingsManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myPopupManager = myBootstrapper.PopupManager;
            myLanguageManager = myBootstrapper.LanguageManager;
            myWindowsTimerUtil = WindowsTimersUtil.getInstance(myBootstrapper);
            // Resets all cached state so that re-initializing behaves like a fresh start. Camera
            // state is not reset here.
            this.initialEnableVideo = false;
            this.obtainedInitialEnableVideo = false;
            this.warnCameraChangeDetected = false;
            personaVideoEnabled = false;
            previousSelectedCamera = null;
            obtainedInitialVideoPersonaState = false;
            personaStateOnStartup = false;
            receivedVideoGetSettingsResponse = false;
        }

        /// <summary>
        /// Is used to enable the Manager's activity 
        /// </summary>
        /// <returns>indication of whether enabling the manager was successful</returns>
        public bool Enable()
        {
            Logger.Debug(LOGTAG + "Enabling");
            VideoUserControlFactory.Reset();

            return true;
        }

        /// <summary>
        /// Used for disabling a manager 
        /// </summary>
        /// <returns>indication of whether disabling the manager was successful</returns>
        public bool Disable()
        {
            Logger.Debug(LOGTAG + "Disabling");

            return true;
        }

        #endregion

        /// <summary>
        /// Ending active video calls comes before notifying the conversation manager, so calls that
        /// are being resolved never see video as off while sessions are still running.
        /// </summary>
        public void HandleVideoStateChange(bool videoEnabled)
        {
            // the change in video state is passed on to conversation manager which will
            // disconnect any sessions in a call due to end video state.
            // and also communicate this change to resolving calls.
            if (myConversationManager != null)
            {
              if (!videoEnabled)
                {
                    // disable any active video call sessions.
                    myConversationManager.DisableAnyActiveVideoCalls();
                }
                myConversationManager.HandleVideoStateChange(videoEnabled);
            }
        }

        /// <summary>
        /// Clears the cached initial state so the next settings response after restore sets
        /// VideoEnabled again. The restart flag is dropped because a provider restart has already
        /// happened.
        /// </summary>
        public void HandleServiceProviderOutofService()
        {
            obtainedInitialEnableVideo = false;
            warnCameraChangeDetected = false;
            receivedVideoGetSettingsResponse = false;
            previousSelectedCamera = null;
            cameraState = CameraState.Off;
            if (mySettingsManager.VideoSetting != null)
            {
                mySettingsManager.VideoSetting.ProviderRestartRequired = false;
            }
            VideoUserControlFactory.Reset();
        }

        public void HandleServiceProviderRestore()
        {
            // Only asks for the changed fields. A full query would send an empty list.
            if (mySettingsManager != null &&
                mySettingsManager.VideoSetting != null)
            {
                RequestGetVideoSettings(false);
            }
        }

        public void SendSetVideoWindowRequest(string localVideoHandle, string remoteVideoHandle)
        {
            myPreferredDeviceManager.ActiveProvider.SendVideoWindowRequest(localVideoHandle, remoteVideoHandle);
        }

        public bool RequestGetVideoCameraInfo()
        {
            bool sent = myPreferredDeviceManager.ActiveProvider.GetVideoCameraInfo();
            if (!sent)
            {
                Logger.Debug(LOGTAG + "RequestGetVideoCameraInfo - unable to send request to the active provider");
            }
            return sent;
        }

        public bool RequestGetVideoSettings(bool fullQuery)
        {
            IList<string> settingsList = new List<string>();
            // An empty list means a full query: every video setting is requested.
            if (!fullQuery)
            {
                // request only updated fields:
                settingsList.Add("EnableH263");
                settingsList.Add("EnableH264");
                settingsList.Add("EnableH2631998");
                settingsList.Add("EnableVideo");
                settingsList.Add("UserEnableVideo");
                settingsList.Add("UserSessionMaxBitRate");
                settingsList.Add("VideoLicensed");
                settingsList.Add("VideoPreferredCamera");
            }
            bool sent = myPreferredDeviceManager.ActiveProvider.GetSettingsRequestVideo(settingsList.ToArray());
            if (!sent)
            {
                Logger.Debug(LOGTAG + "RequestGetVideoSettings - unable to send request to the active provider");
            }
            return sent;
        }

        public bool RequestSetVideoSettings(StringStringDictionary settings)
        {
            return myPreferredDeviceManager.ActiveProvider.SetSettingsRequestVideo(settings);
        }

        public bool InAVideoCall
        {
            set
            {
                // define a wrapper around in a video call
                // set to false when all calls done.
                if (mySettingsManager.VideoSetting != null)
                {
                    mySettingsManager.VideoSetting.InAVideoCall = value;
                }
                // The idle timer stays off while in a video call, which stops the screen saver
                // during video.
                myWindowsTimerUtil.DisplayIdleTimer = !value; // if in a video call do not allow screen saver.
            }
        }

        /// <summary>
        /// Blocks the calling thread for up to 4 s (about 40 polls of 100 ms) until a
        /// CameraSelectionChangeEvent moves the state away from Off. That event is handled without
        /// the dispatcher, so the wait can end even if this runs on the GUI thread. Returns true
        /// whenever a start was requested, even if it timed out, and false if the camera was
        /// already on.
        /// </summary>
        public bool CheckStartCamera() // started camera - true signal not to permit PPM as camer will be launching
        {
            Logger.Debug(LOGTAG + "CheckStartCamera CameraStarted = " + this.cameraState);
            if (!this.CameraStarted)
            {
                // Resets Problem to Off so the wait loop below can detect the next state change.
                this.cameraState = CameraState.Off;
                myPreferredDeviceManager.ActiveProvider.RequestSetCameraAcquireMode(true);
                // give 4 secs...
                DateTime startTime = DateTime.Now;
                while (((DateTime.Now - startTime).TotalSeconds < 4.0) && this.cameraState == CameraState.Off)
                {
                    System.Threading.Thread.Sleep(100);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public void CheckStopCamera()
        {
            Logger.Debug(LOGTAG + "CheckStopCamera");
            // only stop camera if there are no other Video sessions active.
            IList<IConversation> conversations = myConversationManager.GetConversationsInACall();
            foreach (IConversation conversation in conversations)
            {
                if (conversation.VideoControlViewModel != null)
                {
                    // if so assume need camera for this new video session
                    if (VideoControlModelState.IsVideoActive(conversation.VideoControlViewModel.State))
                    {
                        return; 
                    }
                }
            }
            if (this.CameraStarted)
            {
                myPreferredDeviceManager.ActiveProvider.RequestSetCameraAcquireMode(false);
            }
            this.InAVideoCall = false;
        }

        #region Video Session Control

        /// <summary>
        ///  Used for Muting a video session 
        /// </summary>
        /// <param name="conId">The Id of the session to make the request to </param>
        public void MuteVideoSession(string conId)
        {
            Logger.Debug(LOGTAG + "MuteVideoSession for session " + conId);
            myPreferredDeviceManager.ActiveProvider.SendSessionMediaActionRequest("mute", "video", conId);
        }
        /// <summary>
        /// Used for un-muting a  video session 
        /// </summary>
        /// <param name="conId">The Id of the session to make the request to </param>
        public void ResumeVideoSession(string conId)
        {
            Logger.Debug(LOGTAG + "ResumeVideoSession for session " + conId);
            myPreferredDeviceManager.ActiveProvider.SendSessionMediaActionRequest("unmute", "video", conId);
        }
        /// <summary>
        /// Used for Stopping a video session 
        /// </summary>
        /// <param name="conId">The Id of the session to make the request to </param>
        public void StopVideoSession(string conId)
        {
            Logger.Debug(LOGTAG + "StopVideoSession for session " + conId);
            myPreferredDeviceManager.ActiveProvider.SendSessionMediaActionRequest("stop", "video", conId);
        }
     

        /// <summary>
        /// Used for Starting a video session 
        /// </summary>
        /// <param name="conId">The Id of the session to make the request to </param>
        public void StartVideoSession(string conId)
        {
            Logger.Debug(LOGTAG + "StartVideoSession for session " + conId);
            myPreferredDeviceManager.ActiveProvider.SendSessionMediaActionRequest("start", "video", conId);
        }


        #endregion

        #region Event Handlers

        /// <summary>
        /// Used to handle Events once they come from the Service Provider 
        /// </summary>
        /// <param name="e">The event args that contain the data that this event fired with .</param>
        public void HandleSparkVideoEvent(VideoEventArgs e)
        {
            Logger.Debug(LOGTAG + "HandleSparkVideoEvent " + e.EventType);
            if (e.EventType == "CameraSelectionChangeEvent")
            {
                // Handled on the provider thread and not dispatched, so that CheckStartCamera's
                // polling loop, which may block the GUI thread, can see the new state.
                HandleCameraSelectionChangeEvent(e); // no dispatcher
                return;
            }
            // Only responses to a Get request count. Unsolicited settings updates do not set the
            // flag.
            if (e.EventType == "VideoGetSettingsResponse" && e.ResponseFromVideoGetRequest)
            {
                receivedVideoGetSettingsResponse = true;
            }
            Dispatcher guiDispatcher = Application.Current.Dispatcher;

            // Events from the provider thread are queued onto the GUI thread. Events already on it
            // are handled right away, in order.
            if (!guiDispatcher.CheckAccess())
            {
                guiDispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    (Action)(() =>
                        this.HandleOnDispatcherSparkVideoEvent(e))
                );
            }
            else
            {
                this.HandleOnDispatcherSparkVideoEvent(e);
            }
        }

        private void HandleOnDispatcherSparkVideoEvent(VideoEventArgs e)
        {
            Logger.Debug(LOGTAG + "HandleOnDispatcherSparkVideoEvent " + e.EventType);

            if (e.EventType == "SetVideoWindowResponse")
            {
                if (e.StatusCode > 0)
                {
                    Logger.Debug(LOGTAG + "SetVideoWindow Failed: status Code " + e.StatusCode + " reason " + e.Reason);
                }
            }
            else if (e.EventType == "SetCameraAcquireModeResponse")
            {
                if (e.StatusCode > 0)
                {
                    Logger.Debug(LOGTAG + "SetCameraAcquireMode Failed status Code " + e.StatusCode + " reason " + e.Reason);
                }
            }
            else if (e.EventType == "GetVideoCameraInfoResponse")
            {
                if (mySettingsManager.VideoSetting != null)
                {
                    mySettingsManager.VideoSetting.UpdateVideoSetting(e);
                }
            }
            else if (e.EventType == "VideoGetSettingsResponse")
            {
                HandleVideoGetSettingsResponse(e);
            }
            else if (e.EventType == "VideoSetSettingsResponse")
            {
                // statusCode unimportant - if done by this GUI it would have done the settings anyhow.
                if (mySettingsManager.VideoSetting != null)
                {
                    mySettingsManager.VideoSetting.UpdateVideoSetting(e);
                }
            }
            else
            {
                // push it down to the video sessions.
                HandleVideoEvent(e);
            }
        }

        /// <summary>
        /// Handles Video Events that are relevant to  a call
        /// </summary>
        private void HandleVideoEvent(VideoEventArgs e)
        {

            // A session id of zero or less means the event is broadcast to every session in a
            // call.
            if (e.SessionID > 0)
            {
                VideoControlModel vcvm = FindVideoConversationbySessionID(e.SessionID);
                if (vcvm != null)
                {
                    // There is a video session found that the event should be forwarded to.
                    vcvm.HandleVideoEvent(e);
                }
                else
                {
                    // there is no session with the session id specified.
                    Logger.Debug(LOGTAG + "No Video Session for id " + e.SessionID + " event " + e.EventType + " : Video event ignored.");
                }
            }
            else
            {
                // there is no session id .. so this message should be sent to all open sessions  (this is for the logging messages)
                Logger.Debug(LOGTAG + "No session id present in Video Event " + e.EventType + " : sending Event to all available Video Sessions");
                SendVideoEventToAllVideoSessions(e);
            }

        }

        private void HandleVideoGetSettingsResponse(VideoEventArgs e)
        {
            // The initial video state comes only from the first successful response. Failed
            // responses still update the settings below.
            if (e.StatusCode == 0 && !obtainedInitialEnableVideo) 
            {
                Logger.Debug("VideoManager: Generating InitialeEnableVideoState");
                // Video needs both the provider setting and the user setting to be on.
                VideoEnabled = e.EnableVideo && e.UserEnableVideo;
                Logger.UpdateLogFile(LOGTAG + "Initial EnableVideo state [" + initialEnableVideo + "]");
            }
            if (mySettingsManager.VideoSetting != null)
            {
                mySettingsManager.VideoSetting.UpdateVideoSetting(e);
                // send the user available update to configuration data
                if (myBootstrapper.ConfigurationDataManager.VideoRegistryPersonaExists())
                {
                    personaVideoEnabled = myBootstrapper.ConfigurationDataManager.VideoRegistryCurrentState();
                    if (!obtainedInitialVideoPersonaState) {
                        personaStateOnStartup = personaVideoEnabled;
                        obtainedInitialVideoPersonaState = true;
                    }
                    // The persona menu is synced only when it disagrees with the actual video
                    // state.
                    if (personaVideoEnabled != this.VideoEnabled)
                    {
                        bool aboutToWarnRestartRequired = mySettingsManager.VideoSetting.ProviderRestartRequired;
                        // do not update the menu if a restart warning is about to be given
                        if (!aboutToWarnRestartRequired)
                        {
                            // Turning the menu off waits until a real Get response has arrived, so
                            // an early unsolicited update showing video off does not clear the
                            // menu.
                            if (!this.VideoEnabled)
                            {
                                if (this.ReceivedVideoGetSettingsResponse)
                                {
                                    myBootstrapper.ConfigurationDataManager.UpdateVideoPersonaMenu(this.VideoEnabled);
                                }
                            }
                            else
                            {
                                myBootstrapper.ConfigurationDataManager.UpdateVideoPersonaMenu(this.VideoEnabled);
                            }
                        }
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// Used for finding the video control of the conversation with the same session id 
        /// </summary>
        /// <param name="sessionId">The session id to look for</param>
        /// <returns>the video control model of the session, or null if no session was found</returns>
        private VideoControlModel FindVideoConversationbySessionID(int sessionId)
        {
            VideoControlModel vcmFound = null;
            // Session ids are passed as strings. Negative ids never match.
            if (sessionId >= 0)
            {
                IConversation c = myConversationManager.findAssociatedConversationbySessionID(sessionId.ToString());
                if (c != null)
                {
                    if (c.VideoControlViewModel != null)
                    {
                        vcmFound = c.VideoControlViewModel;
                    }
                }
            }
            return vcmFound;
        }

        private void SendVideoEventToAllVideoSessions(VideoEventArgs e)
        {
            IList<IConversation> conversations = myConversationManager.GetConversationsInACall();
            {
                foreach (IConversation conversation in conversations)
                {
                    // Stops forwarding as soon as one session marks the event handled.
                    if (conversation.VideoControlViewModel != null && !e.IsEventHandled)
                    {
                        conversation.VideoControlViewModel.HandleVideoEvent(e);
                    }
                }
            }
        }

        private void HandleCameraSelectionChangeEvent(VideoEventArgs e)
        {
            Logger.Debug(LOGTAG + "HandleCameraSelectionChangeEvent CameraStarted = " + this.cameraState);
            // sent only from Events instance on SSP thread
            if (e.AcquireCameraMode)
            {
                // Acquire mode with no selected camera means acquisition failed, which is recorded
                // as Problem rather than On.
                if (string.IsNullOrEmpty(e.SelectedCamera))
                {
                    this.cameraState = CameraState.Problem;
                }
                else
                {
                    this.cameraState = CameraState.On;
                }
                this.HandleCameraChanged(e);
            }
            else
            {
                this.cameraState = CameraState.Off;
            }
            Logger.Debug(LOGTAG + "HandleCameraSelectionChangeEvent CameraStarted = " + this.cameraState);
        }

        private void HandleCameraChanged(VideoEventArgs e)
        {
            if (mySettingsManager.VideoSetting == null) {
                Logger.UpdateLogFile(LOGTAG + "Warning: VideoSetting is not instantiated - aborting camera change check");
                return;
            }

            string preferredCamera = mySettingsManager.VideoSetting.SelectedCameraDevice;
            bool hasPreferredCameraChanged = mySettingsManager.VideoSetting.SelectedCameraChanged;
            Logger.Debug(LOGTAG + "[selectedCamera=" + e.SelectedCamera + "]" + "[preferredCamera=" + preferredCamera + "]"
                + "[previousSelectedCamera=" + previousSelectedCamera + "]" + "[hasPreferredCameraChanged=" + hasPreferredCameraChanged + "]");
            
            // Compared with localized display text, so the settings must store the same localized
            // strings for None and Auto.
            if (preferredCamera.Equals(myLanguageManager.GetDisplayText("String_None")))
            {
                warnCameraChangeDetected = false;
            }
            else if (preferredCamera.Equals(myLanguageManager.GetDisplayText("String_Auto")))
            {
                // With Auto and no earlier camera this is the first acquisition, so there is no
                // change to report.
                if (string.IsNullOrEmpty(previousSelectedCamera))
                {
                    warnCameraChangeDetected = false;
                }
                else if (string.IsNullOrEmpty(e.SelectedCamera))
                {
                    WarnCameraRemoved();
                }
                else if (!e.SelectedCamera.Equals(previousSelectedCamera) && !hasPreferredCameraChanged)
                {
                    WarnCameraChanged();
                }
                else // selected camera is same as previous
                {
                    warnCameraChangeDetected = false;
                }
            }
            else // preferred camera has been specified
            {
                if (string.IsNullOrEmpty(e.SelectedCamera))
                {
                    if (!string.IsNullOrEmpty(previousSelectedCamera))
                    {
                        WarnCameraRemoved();
                    }
                }
                else if (string.IsNullOrEmpty(previousSelectedCamera))
                {
                    // On the first acquisition, a warning is given only if the camera differs from
                    // the preferred one.
                    if (!e.SelectedCamera.Equals(preferredCamera))
                    {
                        WarnCameraChanged();
                    }
                }
                else if (!e.SelectedCamera.Equals(previousSelectedCamera))
                {
                    if (!e.SelectedCamera.Equals(preferredCamera))
                    {
                        WarnCameraChanged();
                    }
                    else if (!hasPreferredCameraChanged) // revert to preferred camera
                    {
                        WarnCameraCorrected();
                    }
                    else
                    {
                        warnCameraChangeDetected = false;
                    }
                }
            }
            // Recorded after the checks so each event is compared with the one before it. An empty
            // selection is stored too, which resets the comparison.
            previousSelectedCamera = e.SelectedCamera;
        }

		// public handler for when call to update Config Data has a problem and cannot save setting(s)
        public void WarnCannotSaveSettings()
        {
            // Send priority puts the popup ahead of other queued GUI work. BeginInvoke keeps it
            // from blocking the caller's thread.
            Application.Current.Dispatcher.BeginInvoke(
                new System.Action(() =>
                    {
                        myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_WarnCannotSaveSettings"));
                    }
                    ), DispatcherPriority.Send, null);
        }

        // public handler for when call to retrieve settings has a problem and cannot retrieve setting(s)
        public void WarnCannotRetrieveSettings()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    { myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_WarnCannotRetrieveSettings")); }
                    ), DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Returns true when the requested state differs from the state at startup, which means a
        /// restart is needed. A popup is queued that says which direction the change goes.
        /// </summary>
        public bool CheckWarnRestartRequired(bool userEnableVideo)
        {
            if (userEnableVideo != initialEnableVideo)
            {
                if (!initialEnableVideo)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    { myPopupManager.ShowWarningMsg(
                        null, myLanguageManager.GetDisplayText("String_WarnRestartRequiredOffToOn")); }
                    ), DispatcherPriority.Send, null);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    { myPopupManager.ShowWarningMsg(
                        null, myLanguageManager.GetDisplayText("String_WarnRestartRequiredOnToOff")); }
                    ), DispatcherPriority.Send, null);
                }
                // The persona menu is compared with the startup persona state, not the startup
                // video state, so it is only rewritten when it really changes.
                if (personaStateOnStartup != userEnableVideo)
                {
                    myBootstrapper.ConfigurationDataManager.UpdateVideoPersonaMenu(userEnableVideo);
                }
            }
            return (userEnableVideo != initialEnableVideo);
        }

        public void SetAndWarnCameraMissing(bool specifiedCameraPresent)
        {
            if (!this.VideoEnabled) // ie no license.. dont warn
            {
                return;
            }

            // Warns once per missing period. The flag set below holds back repeat warnings until
            // the camera is present again.
            if (!warnCameraChangeDetected && !specifiedCameraPresent) {
                if (string.IsNullOrEmpty(previousSelectedCamera))
                {
                    // Sets a non-empty previous camera so that the next acquisition counts as a
                    // change and can trigger the changed or corrected warning.
                    previousSelectedCamera = myLanguageManager.GetDisplayText("String_None");
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    { myPopupManager.ShowWarningMsg(null, myLanguageManager.GetDisplayText("String_WarnCameraMissing")); }
                    ), DispatcherPriority.Send, null);
            }
            warnCameraChangeDetected = !specifiedCameraPresent;
            if (!specifiedCameraPresent)
            {
                Logger.Debug(LOGTAG + "Desired Camera not currently available - default to Auto selection");
            }
        }

        private void WarnCameraRemoved()
        {
            // Removed and changed warnings share one flag, so after one of them is shown, neither
            // is shown again until the flag is cleared.
            if (!warnCameraChangeDetected)
            {
                myConversationManager.ShowVideoWarningMsg(myLanguageManager.GetDisplayText("String_WarnCameraRemoved"));
            }
            warnCameraChangeDetected = true;
        }
        private void WarnCameraChanged()
        {
            if (!warnCameraChangeDetected)
            {
                myConversationManager.ShowVideoWarningMsg(myLanguageManager.GetDisplayText("String_WarnCameraChanged"));
            }
            warnCameraChangeDetected = true;
        }
        private void WarnCameraCorrected()
        {
            myConversationManager.ShowVideoWarningMsg(myLanguageManager.GetDisplayText("String_WarnCameraCorrected"));
            warnCameraChangeDetected = false;
        }
        public void WarnNoVideoLicense()
        {
            myConversationManager.ShowVideoWarningMsg(myLanguageManager.GetDisplayText("String_WarnNoVideoLicense"));
        }
    }

}
