namespace Framework
{
    /// <summary>
    /// Event Arg class for Video Events
    /// </summary>
    public class VideoEventArgs
    {
        /// <summary>
        /// The type tag and all data are fixed at creation through the static factories; only
        /// IsEventHandled changes later. Members a factory does not set keep their defaults of 0,
        /// false or null, so readers must check EventType before trusting a member. LOGTAG prefixes
        /// log lines from ConvertBool.
        /// </summary>
        private const string LOGTAG = "VideoEventArgs: ";

        // general members
        private string eventType;
        private int sessionId;
        private int mediaSessionId;

        // response variables
        private int statusCode;
        private string reason;

        // events
        private bool videoActive;
        private bool videoLocalMuted;
        private bool videoRemoteMuted;
        private bool videoMuted;
        private int width;
        private int height;
        private bool isRemote;

        // members for the get video cameras event
        private string selectedCamera;
        private string[] cameraList;
        private bool acquireCameraMode;
        private string videoIdleReason;

        // event handled flag
        private bool isEventHandled;

        // get settings
        private bool enableVideo;
        private bool userEnableVideo;
        private bool enableH263;
        private bool enableH2631998;
        private bool enableH264;
        private bool videoLicensed;
        private string userSessionMaxBitrate;
        private string videoPreferredCamera;
        private bool responseFromVideoRequest;

        /// <summary>
        /// Gets the type of event.
        /// </summary>
        /// <value>The type of event.</value>
        public string EventType => eventType;

        /// <summary>
        /// Gets the connection id.
        /// </summary>
        /// <value>The session id.</value>
        public int SessionID => sessionId;

        /// <summary>
        /// Gets the media session id.
        /// </summary>
        /// <value>The media session id.</value>
        public int MediaSessionID => mediaSessionId;

        /// <summary>
        /// Gets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public int StatusCode => statusCode;

        /// <summary>
        /// Gets a value indicating whether [video active].
        /// </summary>
        /// <value><c>true</c> if [video active]; otherwise, <c>false</c>.</value>
        public bool VideoActive => videoActive;

        /// <summary>
        /// Gets a value indicating whether [video local muted].
        /// </summary>
        /// <value><c>true</c> if [video local muted]; otherwise, <c>false</c>.</value>
        public bool VideoLocalMuted => videoLocalMuted;

        /// <summary>
        /// Gets a value indicating whether [video remote muted].
        /// </summary>
        /// <value><c>true</c> if [video remote muted]; otherwise, <c>false</c>.</value>
        public bool VideoRemoteMuted => videoRemoteMuted;

        /// <summary> 
        /// Gets a value indicating whether [video muted].
        /// </summary> 
        /// <value><c>true</c> if [video muted]; otherwise, <c>false</c>.</value>
        public bool VideoMuted => videoMuted;

        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>The reason.</value>
        public string Reason => reason;

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width => width;

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height => height;

        /// <summary>
        /// Gets a value indicating whether this instance is remote.
        /// </summary>
        /// <value><c>true</c> if this instance is remote; otherwise, <c>false</c>.</value>
        public bool IsRemote => isRemote;

        /// <summary>
        /// Gets the selected camera.
        /// </summary>
        /// <value>The selected camera.</value>
        public string SelectedCamera => selectedCamera;

        /// <summary>
        /// Gets the camera list.
        /// </summary>
        /// <value>The camera list.</value>
        public string[] CameraList => cameraList;

        /// <summary>
        /// Gets a value indicating whether [get camera acquire mode].
        /// </summary>
        /// <value><c>true</c> if [get camera acquire mode]; otherwise, <c>false</c>.</value>
        public bool AcquireCameraMode => acquireCameraMode;

        /// <summary>
        /// Gets the video idle reason.
        /// </summary>
        /// <value>The video idle Reason.</value>
        public string VideoIdleReason => videoIdleReason;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is event handled.
        /// </summary>
        /// <value><c>true</c> if this instance is event handled; otherwise, <c>false</c>.</value>
        public bool IsEventHandled
        {
            // The only settable member, so code after a handler can see that the event was
            // handled.
            get { return isEventHandled; }
            set { isEventHandled = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [enable video].
        /// </summary>
        /// <value><c>true</c> if [enable video]; otherwise, <c>false</c>.</value>
        public bool EnableVideo => enableVideo;

        /// <summary>
        /// Gets a value indicating whether [user enable video].
        /// </summary>
        /// <value><c>true</c> if [enable video]; otherwise, <c>false</c>.</value>
        public bool UserEnableVideo => userEnableVideo;

        /// <summary>
        /// Gets a value indicating whether [enable H263].
        /// </summary>
        /// <value><c>true</c> if [enable H263]; otherwise, <c>false</c>.</value>
        public bool EnableH263 => enableH263;

        /// <summary>
        /// Gets a value indicating whether [enable H263 1998].
        /// </summary>
        /// <value><c>true</c> if [enable H263 1998]; otherwise, <c>false</c>.</value>
        public bool EnableH2631998 => enableH2631998;

        /// <summary>
        /// Gets a value indicating whether [enable H264].
        /// </summary>
        /// <value><c>true</c> if [enable H264]; otherwise, <c>false</c>.</value>
        public bool EnableH264 => enableH264;

        /// <summary>
        /// Gets the User Session Max Bitrate.
        /// </summary>
        /// <value>The User Session Max Bitrate.</value>
        public string UserSessionMaxBitrate => userSessionMaxBitrate;

        /// <summary>
        /// Gets a value indicating whether [video licensed].
        /// </summary>
        /// <value><c>true</c> if [video licensed]; otherwise, <c>false</c>.</value>
        public bool VideoLicensed => videoLicensed;

        /// <summary>
        /// Gets the Video Preferred Camera
        /// </summary>
        /// <value>The Video Preferred Camera</value>
        public string VideoPreferredCamera => videoPreferredCamera;

        /// <summary>
        /// Gets a value indicating whether [Flag from the settings get]
        /// </summary>
        /// <value><c>true</c> if [Flag from the settings get]; otherwise, <c>false</c>.</value>
        public bool ResponseFromVideoGetRequest => responseFromVideoRequest;

        /// <summary>
        /// Constructor for VideoEventArgs
        /// </summary>
        /// <param name="eventType">The eventtype</param>
        private VideoEventArgs(string eventType)
        {
            // Private so every instance comes from a factory with a known type string.
            this.eventType = eventType;
        }

        /// <summary>
        /// Returns an event arg for a SessionMediaVideoActivity
        /// </summary>
        /// <param name="connectionId">The connection ID</param>
        /// <param name="mediaSessionId">The media session ID</param>
        /// <param name="isVideoActive">is the video active</param>
        /// <param name="isVideoLocalMuted">is the local video muted</param>
        /// <param name="isVideoRemoteMuted">is the remote video muted</param>
        /// <returns>Returns an event arg for SessionMediaVideoActivity</returns>
        public static VideoEventArgs SessionMediaVideoActivityEventArgs(int connectionId, int mediaSessionId, bool isVideoActive, bool isVideoLocalMuted, bool isVideoRemoteMuted)
        {
            // Activity events carry the local and remote mute flags; VideoMuted stays false here
            // and is set only by VideoMuteEventArgs.
            var videoEventArgs = SessionVideoEventArgs("SessionMediaVideoActivityEvent", connectionId, mediaSessionId);
            videoEventArgs.videoActive = isVideoActive;
            videoEventArgs.videoLocalMuted = isVideoLocalMuted;
            videoEventArgs.videoRemoteMuted = isVideoRemoteMuted;
            return videoEventArgs;
        }

        /// <summary>
        /// Gets an arg for SessionRemoteMute event
        /// </summary>
        /// <param name="connectionId">The connection id</param>
        /// <param name="mediaSessionId">The media session id</param>
        /// <param name="remoteVideoMuted">Is the remote video muted</param>
        /// <returns>Returns an args object for the SessionRemoteMute event</returns>
        public static VideoEventArgs SessionRemoteMuteEventArgs(int connectionId, int mediaSessionId, bool remoteVideoMuted)
        {
            var videoEventArgs = SessionVideoEventArgs("SessionRemoteMuteEvent", connectionId, mediaSessionId);
            videoEventArgs.videoRemoteMuted = remoteVideoMuted;
            return videoEventArgs;
        }

        /// <summary>
        /// Gets an arg for voideMuteEvent
        /// </summary>
        /// <param name="connectionId">The connection Id</param>
        /// <param name="mediaSessionId">The media session id</param>
        /// <param name="videoMuted">Is the video muted</param>
        /// <returns>Returns an args object for the SessionRemoteMute event</returns>
        public static VideoEventArgs VideoMuteEventArgs(int connectionId, int mediaSessionId, bool videoMuted)
        {
            // Sets VideoMuted only; the local and remote flags stay false.
            var videoEventArgs = SessionVideoEventArgs("VideoMuteEvent", connectionId, mediaSessionId);
            videoEventArgs.videoMuted = videoMuted;
            return videoEventArgs;
        }

        /// <summary>
        /// Gets an arg for VideoSignalingIdleEvent event
        /// </summary>
        /// <param name="connectionId">The connection id</param>
        /// <param name="videoIdleReason">Video Idle Reason</param>
        /// <returns>Returns an args object for the VideoSignalingIdle event</returns>
        public static VideoEventArgs VideoSignalingIdleEventArgs(int connectionId, string videoIdleReason)
        {
            // Only the connection id is set; MediaSessionID stays 0.
            return new VideoEventArgs("VideoSignalingIdleEvent")
            {
                sessionId = connectionId,
                videoIdleReason = videoIdleReason
            };
        }

        /// <summary>
        /// Gets an arg for VideoResolutionChange Event
        /// </summary>
        /// <param name="width">The width</param>
        /// <param name="height">The height</param>
        /// <param name="isRemote">Is the resolution change in regard to the remote</param>
        /// <returns>Returns an args object for the VideoResolutionChange event</returns>
        public static VideoEventArgs VideoResolutionChangeEventArgs(int width, int height, bool isRemote)
        {
            // Not tied to a session: SessionID and MediaSessionID stay 0.
            return new VideoEventArgs("VideoResolutionChangeEvent")
            {
                width = width,
                height = height,
                isRemote = isRemote
            };
        }

        /// <summary>
        /// Gets an event args for GetCamera Response.
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="reason">The response parameter</param>
        /// <param name="selectedCamera">The response parameter</param>
        /// <param name="cameraList">The response parameter</param>
        /// <returns>Returns an event args object for GetCameraResponse</returns>
        public static VideoEventArgs GetVideoCameraInfoResponseArgs(int statusCode, string reason, string selectedCamera, string[] cameraList)
        {
            var getVideoCameraEventArgs = VideoResponseEventArgs("GetVideoCameraInfoResponse", statusCode, reason);
            getVideoCameraEventArgs.selectedCamera = selectedCamera;
            // The array is stored and returned as given, so the caller and every reader share one
            // instance.
            getVideoCameraEventArgs.cameraList = cameraList;
            return getVideoCameraEventArgs;
        }

        /// <summary>
        /// Gets an event args for CameraSelectEvent
        /// </summary>
        /// <param name="acquireCameraMode">The Acquire Camera Mode</param>
        /// <param name="selectedCamera">The selected Camera</param>
        /// <returns>Returns an event args object for CameraSelectEvent</returns>
        public static VideoEventArgs CameraSelectEventArgs(bool acquireCameraMode, string selectedCamera)
        {
            // The type string is "CameraSelectionChangeEvent", not the factory's name; EventType
            // carries that string.
            return new VideoEventArgs("CameraSelectionChangeEvent")
            {
                acquireCameraMode = acquireCameraMode,
                selectedCamera = selectedCamera
            };
        }

        /// <summary>
        /// Gets an event args for SessionMediaActionResponse
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="reason">The response parameter</param>
        /// <returns>Returns an event args object for SessionMediaActionResponse</returns>
        public static VideoEventArgs SessionMediaActionResponse(int statusCode, string reason)
        {
            // These three response factories differ only in the type string.
            return VideoResponseEventArgs("SessionMediaActionResponse", statusCode, reason);
        }

        /// <summary>
        /// Gets an event args for SetCameraAcquireModeResponse
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="reason">The response parameter</param>
        /// <returns>Returns an event args object for SetCameraAcquireModeResponse</returns>
        public static VideoEventArgs SetCameraAcquireModeResponse(int statusCode, string reason)
        {
            return VideoResponseEventArgs("SetCameraAcquireModeResponse", statusCode, reason);
        }

        /// <summary>
        /// Gets an event args for SetVideoWindowResponse
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="reason">The response parameter</param>
        /// <returns>Returns an event args object for SetCameraAcquireModeResponse</returns>
        public static VideoEventArgs SetVideoWindowResponse(int statusCode, string reason)
        {
            return VideoResponseEventArgs("SetVideoWindowResponse", statusCode, reason);
        }

        /// <summary>
        /// Gets an Event Argument for video events containing session information
        /// </summary>
        /// <param name="eventType">The video event type</param>
        /// <param name="connectionId">The connection id</param>
        /// <param name="mediaSessionId">The MediaSession id</param>
        /// <returns>A video eventarg object</returns>
        private static VideoEventArgs SessionVideoEventArgs(string eventType, int connectionId, int mediaSessionId)
        {
            // The connection id is stored in sessionId and read back as SessionID.
            return new VideoEventArgs(eventType) { sessionId = connectionId, mediaSessionId = mediaSessionId };
        }

        /// <summary>
        /// Determines whether response indicates whether the requested action was successful.
        /// </summary>
        /// <param name="eventType">The event type</param>
        /// <param name="statusCode">The method invocation status code</param>
        /// <param name="reason">The message describing the result</param>
        /// <returns>Returns an event args object for responses</returns>
        private static VideoEventArgs VideoResponseEventArgs(string eventType, int statusCode, string reason)
        {
            // Response events carry only a status and reason; both session ids stay 0.
            return new VideoEventArgs(eventType) { statusCode = statusCode, reason = reason };
        }

        /// <summary>
        /// Gets an event args for getting video settings
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="reason">The reason for the result of the operation</param>
        /// <param name="enableVideo">The Enable Video appconfig param</param>
        /// <param name="userEnableVideo">The User Enable Video appconfig param</param>
        /// <param name="h263">The Enable H263 appconfig param</param>
        /// <param name="h2631998">The Enable H263 1998 appconfig param</param>
        /// <param name="h264">The Enable H264 appconfig param</param>
        /// <param name="videoLicensed">The Video Licensed appconfig param</param>
        /// <param name="userSessionMaxBitrate">The User Session Max Bitrate appconfig param</param>
        /// <param name="videoPreferredCamera">The Video Preferred Camera appconfig param</param>
        /// <param name="responseFromVideoRequest">Denotes if this is a response from a GetVideoSettings or not</param>
        /// <returns>Returns an event arts object for GetVideoSettings response</returns>
        public static VideoEventArgs VideoGetSettingsResponseArgs(int statusCode, string reason, string enableVideo, string userEnableVideo, string h263, string h2631998, string h264, string videoLicensed, string userSessionMaxBitrate, string videoPreferredCamera, bool responseFromVideoRequest)
        {
            var videoEventArgs = new VideoEventArgs("VideoGetSettingsResponse");
            videoEventArgs.statusCode = statusCode;
            videoEventArgs.reason = reason;
            // Missing or unreadable values enable video and every codec, while the license flag
            // defaults to false.
            videoEventArgs.enableVideo = ConvertBool(enableVideo, true);
            videoEventArgs.userEnableVideo = ConvertBool(userEnableVideo, true);
            videoEventArgs.enableH263 = ConvertBool(h263, true);
            videoEventArgs.enableH2631998 = ConvertBool(h2631998, true);
            videoEventArgs.enableH264 = ConvertBool(h264, true);
            videoEventArgs.videoLicensed = ConvertBool(videoLicensed, false);

            if (string.IsNullOrEmpty(userSessionMaxBitrate))
            {
                // Null or empty gives this default; any other text, including whitespace or
                // non-numbers, is passed through unchecked as a string.
                videoEventArgs.userSessionMaxBitrate = "13952"; // Default value
            }
            else
            {
                videoEventArgs.userSessionMaxBitrate = userSessionMaxBitrate;
            }

            if (videoPreferredCamera == null || videoPreferredCamera.Length == 0)
            {
                // Null or empty falls back to "AUTO", the same test as string.IsNullOrEmpty.
                videoEventArgs.videoPreferredCamera = "AUTO";
            }
            else
            {
                videoEventArgs.videoPreferredCamera = videoPreferredCamera;
            }

            // Copied unchanged and exposed as ResponseFromVideoGetRequest.
            videoEventArgs.responseFromVideoRequest = responseFromVideoRequest;

            return videoEventArgs;
        }

        /// <summary>
        /// Gets an event args for setting video settings
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="reason">The reason for the result of the operation</param>
        /// <returns>Returns an event arg object for SetVideoSetting response</returns>
        public static VideoEventArgs VideoSetSettingsResponseArgs(int statusCode, string reason)
        {
            // Built without ConvertBool, so every settings flag stays false here, unlike the get
            // response whose missing values default to true.
            return new VideoEventArgs("VideoSetSettingsResponse")
            {
                statusCode = statusCode,
                reason = reason
            };
        }

        /// <summary>
        /// Converts a string into a boolean
        /// </summary>
        /// <param name="val">The string</param>
        /// <param name="def">The default value in case of conversion issues</param>
        /// <returns>Returns a boolean</returns>
        public static bool ConvertBool(string val, bool def)
        {
            // Null or empty returns def. "true" or "false" in any case parse directly. Any other
            // text must be an integer: 0 and -1 give false, every other integer true, so "1" and
            // "2" are true. Text like "yes", or a value past the Int32 range such as "9999999999",
            // is logged and gives def.
            var ret = def;

            if (!string.IsNullOrEmpty(val))
            {
                // The lower-cased, trimmed copy is only used for this test; Convert.ToBoolean gets
                // the original string, which it accepts regardless of case and surrounding
                // whitespace.
                if (val.ToLower().Trim().Equals("true") || val.ToLower().Trim().Equals("false"))
                {
                    ret = System.Convert.ToBoolean(val);
                }
                else
                {
                    try
                    {
                        var check = System.Convert.ToInt32(val);
                        if (check == 0 || check == -1)
                        {
                            ret = false;
                        }
                        else
                        {
                            ret = true;
                        }
                    }
                    catch (System.FormatException fe)
                    {
                        // Conversion failures are logged with LOGTAG and never thrown to the
                        // caller.
                        Logger.UpdateLogFile(LOGTAG + "problem converting parameter string to boolean " + fe);
                        return def;
                    }
                    catch (System.OverflowException oe)
                    {
                        Logger.UpdateLogFile(LOGTAG + "problem converting parameter string to boolean " + oe);
                        return def;
                    }
                }
            }

            return ret;
        }
    }
}
