/*
 * Holds the video side of one conversation as properties for the video window and the call control
 * bar. Video manager events enter through HandleVideoEvent, which moves a string state among
 * values such as unknown, available, active, onhold, localStop, remoteStop, localRestart and
 * ended, then asks the bar to redraw. User clicks send start, stop, mute and resume requests, or
 * start the camera on a background delegate whose callback settles the state. One-shot timers,
 * each with its own lock, fire on pool threads and marshal UI work to the dispatcher. The
 * picture-in-picture layout derives local size and corner from the remote size, ratio and aspect
 * ratios.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Threading;

namespace Framework
{
    public class VideoControlModel : INotifyPropertyChanged
   {
        /// <summary>
        /// Signature matching IVideoManager.CheckStartCamera, so the camera can be started through
        /// the delegate's BeginInvoke on a pool thread and finished with EndInvoke in the callback.
        /// </summary>
        private delegate bool StartCameraDelegate();
        /// <summary>
        /// Prefix for the lines this class writes through Logger.UpdateLogFile.
        /// </summary>
        private const string LOGTAG = "VideoControlModel: ";

        private const double SMALL_PIP = 5d;
        private const double MEDIUM_PIP = 3d;
        private const double LARGE_PIP = 2d;

        /// <summary>
        /// Corner of the remote video where the local picture-in-picture sits. Values start at 1
        /// because ResetPIPVideoDefaultPositionSize casts an integer default into this enum; a
        /// value outside 1 to 4 matches no case in CalculatePIPLocation, which then leaves the
        /// position unchanged.
        /// </summary>
        public enum PIPPosition
        {
            BottomRight = 1,
            BottomLeft = 2,
            TopLeft = 3,
            TopRight = 4
        }

        /// <summary>
        /// Picture-in-picture width choice, also cast from an integer default. UpdatePIPSizing maps
        /// Large to half, Medium to a third and Small to a fifth of the remote width, and any value
        /// outside 1 to 3 falls to the Small case.
        /// </summary>
        public enum PIPSize
        {
            Small = 1,
            Medium = 2,
            Large = 3
        }

        /// <summary>
        /// Current ratio, read by UpdatePIPSizing; written through PIPRatio, whose setter applies
        /// it at once unless BigPreview is on.
        /// </summary>
        private PIPSize pipRatio;
        private PIPPosition pipLocation;

        /// <summary>
        /// Remote sizes come from SetVideoControlSize; the local sizes are derived from the remote
        /// width, the chosen ratio and the local aspect ratio.
        /// </summary>
        private double remoteWindowHeight;
        private double remoteWindowWidth;
        private double localWindowWidth;
        private double localWindowHeight;
        private double localPauseViewHeight;
        private Visibility localWindowVisibility;
        private Visibility remoteVideoVisibility;
        private Visibility localVideoVisibility;

        private IVideoManager myVideoManager;
        private ILanguageManager myLanguageManager;
        private IConfigurationDataManager myConfigurationDataManager;

        public event PropertyChangedEventHandler PropertyChanged;
        private VideoUserControl videoControl = null;
        private IConversation associatedConversation;
        private IConversationManager myConversationManager;

        /// <summary>
        /// Top-left of the local window relative to the remote window, set by SetPIPLocation from
        /// the chosen corner and read by UpdatePIPLocation to find the nearest corner after a drag.
        /// </summary>
        private double localVideoWindowTop;
        private double localVideoWindowLeft;
        /// <summary>
        /// While true, UpdatePIPLocation returns early so a drag in progress does not snap to a
        /// corner.
        /// </summary>
        private bool movingLocalVideoWindowStarted;

        /// <summary>
        /// Mirror the ratio choices; UpdatePIPSizing keeps exactly one of the three true and
        /// forwards each value to videoControl.
        /// </summary>
        private bool smallPIPRatioChecked;
        private bool mediumPIPRatioChecked;
        private bool largePIPRatioChecked;

        /// <summary>
        /// Local and remote pause flags, set from activity and mute events; they decide whether a
        /// start/stop click resumes first and whether the remote-mute timer treats video as
        /// unmuted.
        /// </summary>
        private bool localVideoMuted;
        private bool remoteVideoMuted;

        /// <summary>
        /// Set when video comes back active from localStop; while true, HandleRemoteVideoMuteEvent
        /// shows the accept bar instead of starting the camera automatically.
        /// </summary>
        private bool promptUserToAcceptVideo;

        /// <summary>
        /// Set when the video wait timer expires during localRestart; it keeps the tooltip from
        /// offering a retry after a restart attempt has already run out of time.
        /// </summary>
        private bool videoPreviouslyAvailable;
        /// <summary>
        /// Set before a camera start is queued and cleared by the callback, by an inactive activity
        /// event or by InitialiseVideoControlModel; the callback only moves to active if it is
        /// still set, otherwise it stops the camera.
        /// </summary>
        private bool waitingForCameraResponse;
        /// <summary>
        /// Retransmit handshake for mute/resume failures: allowRetransmitOfEvent says the last
        /// request may be retried once, performedEventRetransmit says a recovery request is in
        /// flight.
        /// </summary>
        private bool performedEventRetransmit;
        private bool allowRetransmitOfEvent;

        /// <summary>
        /// String state value. It is compared only against literals, so a new state name needs
        /// matching handling in every switch and Equals check in this class.
        /// </summary>
        private string currentState = "unknown";
        /// <summary>
        /// Width divided by height, starting at roughly 4/3 until a resolution event supplies the
        /// real value; LocalWindowWidth divides by the local one to get the height.
        /// </summary>
        private double remoteAspectRatio = 1.33333333;
        private double localAspectRatio = 1.33333333;
        private Thickness localPauseViewMargin = new Thickness(0);
        private Visibility videoControlVisibility = Visibility.Collapsed;
        private Visibility remoteWindowVisibility = Visibility.Collapsed;
        private Visibility remoteVideoPauseImageVisibility = Visibility.Collapsed;
        private Visibility localVideoPauseImageVisibility = Visibility.Collapsed;

        /// <summary>
        /// Kind of media request last sent, and the request to resend once a recovery round trip
        /// succeeds; unknown means none.
        /// </summary>
        private enum VideoRequestedEvent { mute, resume, stop, start, unknown };
        private VideoRequestedEvent lastRequestSent = VideoRequestedEvent.unknown;
        private VideoRequestedEvent nextRequestToSend = VideoRequestedEvent.unknown;

        /// <summary>
        /// One lock per timer, plus one for the camera wait flag, because timer callbacks and the
        /// camera callback run on pool threads while other calls come from the caller's thread.
        /// </summary>
        private object waitingForCameraResponseLock = new Object();
        private object videoActiveWaitTimerLock = new Object();
        private object videoMessageTimerLock = new Object();
        private object remoteMuteEventTimerLock = new Object();
        private object renegotiateButtonWaitTimerLock = new Object();
        
        /// <summary>
        /// When true, the camera callback applies its start adjustments regardless of the camera
        /// check result. It is copied from VideoCallFromPersona on each activity event, set during
        /// localRestart and cleared by InitialiseVideoControlModel.
        /// </summary>
        private bool forceVideo;
        /// <summary>
        /// Local preview fills the remote area instead of being a picture-in-picture; while set,
        /// PIPRatio changes are stored but not applied and SetVideoControlSize copies the remote
        /// size to the local window.
        /// </summary>
        private bool bigPreview;
        /// <summary>
        /// Set when an automatic camera start happens on an incoming call while the state is still
        /// ended or unknown; cleared by the camera callback when it goes active.
        /// </summary>
        private bool needUpdateVideoControl;
        /// <summary>
        /// True between an active and an inactive activity event; resolution events other than zero
        /// sizes are reported as not handled while false.
        /// </summary>
        private bool ownsVideoStream;

        /// <summary>
        /// Marks video as unavailable if no active event arrives in time; its interval is read from
        /// configuration and used as milliseconds, chosen by call direction.
        /// </summary>
        private System.Timers.Timer videoActiveWaitTimer;
        private bool videoActiveTimerExpired;
        
        /// <summary>
        /// Fifteen-second timer that clears the video message from the bar if video is still not
        /// available.
        /// </summary>
        private System.Timers.Timer videoMessageTimer;
        /// <summary>
        /// Four-second wait for a remote mute report after video turns active with the peer
        /// unmuted.
        /// </summary>
        private System.Timers.Timer remoteMuteEventTimer;
        /// <summary>
        /// Ten-second timer after which the call control bar may offer a renegotiate button.
        /// </summary>
        private System.Timers.Timer renegotiateButtonWaitTimer;
        private bool renegotiateButtonWaitTimerExpired;

        /// <summary>
        /// Stores the collaborators and at once obtains the video control and registers its panel
        /// handles with the video manager, so the managers must be usable when the model is built.
        /// </summary>
        public VideoControlModel(IVideoManager videoManager, IConversation associatedConversation, ILanguageManager languageManager, IConfigurationDataManager configurationDataManager, IConversationManager conversationManager)
        {
            myVideoManager = videoManager;
            myLanguageManager = languageManager;
            myConfigurationDataManager = configurationDataManager;
            myConversationManager = conversationManager;
            this.associatedConversation = associatedConversation;
            RetrieveVideoControl();
        }


        public VideoUserControl VideoControl
        {
            get { return videoControl; }
            set { videoControl = value; }
        }


        /// <summary>
        /// Read-only; the state only changes through the event handlers and user actions in this
        /// class.
        /// </summary>
        public string State
        {
            get { return currentState; }
        }

       
        public bool LocalVideoMuted
        {
            get { return localVideoMuted; }
            set { localVideoMuted = value; }
        }

        
        public bool RemoteVideoMuted
        {
            get { return remoteVideoMuted; }
            set { remoteVideoMuted = value; }
        }

        /// <summary>
        /// Raises change notifications only; SetVideoControlSize is where the remote size changes
        /// together with the dependent local layout.
        /// </summary>
        public double RemoteWindowHeight
        {
            get { return remoteWindowHeight; }
            set { remoteWindowHeight = value; OnPropertyChanged("RemoteWindowHeight"); }
        }

        public double RemoteWindowWidth
        {
            get { return remoteWindowWidth; }
            set { remoteWindowWidth = value; OnPropertyChanged("RemoteWindowWidth"); }
        }

        /// <summary>
        /// Also places the pause strip over the bottom fifth of the local window: for a height of
        /// 120 the strip is 24 high with a top margin of 96. Each assignment raises three change
        /// notifications.
        /// </summary>
        public double LocalWindowHeight
        {
            get { return localWindowHeight; }
            set
            {
                localWindowHeight = value;
                OnPropertyChanged("LocalWindowHeight");
                LocalPauseViewHeight = localWindowHeight * 0.2;
                LocalPauseViewMargin = new Thickness(1, localWindowHeight * 0.8, 1, 1);
            }
        }


        public double LocalPauseViewHeight
        {
            get { return localPauseViewHeight; }
            set
            {
                localPauseViewHeight = value;
                OnPropertyChanged("LocalPauseViewHeight");
            }
        }

        public Thickness LocalPauseViewMargin
        {
            get { return localPauseViewMargin; }
            set { localPauseViewMargin = value; OnPropertyChanged("LocalPauseViewMargin"); }
        }

        /// <summary>
        /// Height follows the width through the local aspect ratio: width 200 with ratio 1.33333333
        /// gives height 150. Height is raised before width, so a listener on width already sees the
        /// matching height.
        /// </summary>
        public double LocalWindowWidth
        {
            get { return localWindowWidth; }
            set 
            { 
                localWindowWidth = value;
                LocalWindowHeight = localWindowWidth / LocalAspectRatio;
                OnPropertyChanged("LocalWindowWidth"); 
            }
        }

        
        public Visibility VideoControlVisibility
        {
            get { return videoControlVisibility; }
            set { videoControlVisibility = value; OnPropertyChanged("VideoControlVisibility"); }
        }

        
        /// <summary>
        /// Also refreshes the show/hide text on the video control so it matches the new visibility.
        /// </summary>
        public Visibility LocalWindowVisibility
        {
            get { return localWindowVisibility; }
            set 
            { 
                localWindowVisibility = value; 
                OnPropertyChanged("LocalWindowVisibility");
                SyncPipPopupText();
            }
        }

        
        public Visibility RemoteWindowVisibility
        {
            get { return remoteWindowVisibility; }
            set { remoteWindowVisibility = value; OnPropertyChanged("RemoteWindowVisibility"); }
        }

        public IConversation AssociatedConversation
        {
            get { return associatedConversation; }
            set { associatedConversation = value; }
        }

        /// <summary>
        /// Pause overlays shown over the remote or local video while the peer or the user has
        /// paused.
        /// </summary>
        public Visibility RemoteVideoPauseImageVisibility
        {
            get { return remoteVideoPauseImageVisibility; }
            set { remoteVideoPauseImageVisibility = value; OnPropertyChanged("RemoteVideoPauseImageVisibility"); }
        }


        public Visibility LocalVideoPauseImageVisibility
        {
            get { return localVideoPauseImageVisibility; }
            set { localVideoPauseImageVisibility = value; OnPropertyChanged("LocalVideoPauseImageVisibility"); }
        }

        public Visibility RemoteVideoVisibility
        {
            get { return remoteVideoVisibility; }
            set { remoteVideoVisibility = value; OnPropertyChanged("RemoteVideoVisibility"); }
        }


        public Visibility LocalVideoVisibility
        {
            get { return localVideoVisibility; }
            set { localVideoVisibility = value; OnPropertyChanged("LocalVideoVisibility"); }
        }

        public double LocalVideoWindowTop
        {
            get { return localVideoWindowTop; }
            set { localVideoWindowTop = value; OnPropertyChanged("LocalVideoWindowTop"); }
        }


        public double LocalVideoWindowLeft
        {
            get { return localVideoWindowLeft; }
            set { localVideoWindowLeft = value; OnPropertyChanged("LocalVideoWindowLeft"); }
        }


        public bool MovingLocalVideoWindowStarted
        {
            get { return movingLocalVideoWindowStarted; }
            set { movingLocalVideoWindowStarted = value; }
        }



        /// <summary>
        /// Applies the new size and re-pins the window to its corner right away unless BigPreview
        /// is on; in that case the ratio only takes effect when UpdatePIPSizing runs later.
        /// </summary>
        public PIPSize PIPRatio
        {
            get { return pipRatio; }
            set 
            { 
                pipRatio = value;
                if (!BigPreview)
                {
                    UpdatePIPSizing();
                    SetPIPLocation();    
                }
            }
        }



        /// <summary>
        /// Setting the corner does not move the window; SetPIPLocation must be called afterwards.
        /// </summary>
        public PIPPosition PIPLocation
        {
            get { return pipLocation; }
            set { pipLocation = value; }
        }

        /// <summary>
        /// Forwards to videoControl, which therefore must be non-null before UpdatePIPSizing runs.
        /// </summary>
        public bool SmallPIPRatioChecked
        {
            get { return smallPIPRatioChecked; }
            set { smallPIPRatioChecked = value ; videoControl.SmallPIPRatioChecked = value;}
        }

        public bool MediumPIPRatioChecked
        {
            get { return mediumPIPRatioChecked; }
            set { mediumPIPRatioChecked = value; videoControl.MediumPIPRatioChecked = value; }
        }

        public bool LargePIPRatioChecked
        {
            get { return largePIPRatioChecked; }
            set { largePIPRatioChecked = value; videoControl.LargePIPRatioChecked = value; }
        }

        /// <summary>
        /// Plain setters with no notification; the resolution handler compares before writing and
        /// triggers window resizing itself.
        /// </summary>
        public double RemoteAspectRatio
        {
            get { return remoteAspectRatio; }
            set { remoteAspectRatio = value; }
        }

        public double LocalAspectRatio
        {
            get { return localAspectRatio; }
            set { localAspectRatio = value; }
        }

        public bool BigPreview
        {
            get { return bigPreview; }
            set { bigPreview = value; }
        }

        public bool NeedUpdateVideoControl
        {
            get { return needUpdateVideoControl; }
            set { needUpdateVideoControl = value; }
        }

        public bool OwnsVideoStream
        {
            get { return ownsVideoStream; }
            set { ownsVideoStream = value; }
        }

        public bool PromptUserToAcceptVideo
        {
            get { return promptUserToAcceptVideo; }
            set { promptUserToAcceptVideo = value; }
        }

        public bool WaitingForCameraResponse
        {
            get { return waitingForCameraResponse; }
            set { waitingForCameraResponse = value; }
        }

        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread with the given property name;
        /// a no-op when nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Asks the factory for the P2P control, which it writes into videoControl through the ref
        /// argument. Only when the factory reports success are the local and remote panels' native
        /// handles sent, as decimal strings, so the video manager can render into them.
        /// </summary>
        public void RetrieveVideoControl()
        {
            if (VideoUserControlFactory.GetVideoUserControl(VideoUserControlFactory.VideoUserControType.P2P, ref videoControl, myLanguageManager, myConfigurationDataManager))
            {
                myVideoManager.SendSetVideoWindowRequest(VideoControl.LocalPanel.Handle.ToInt32().ToString(), VideoControl.RemotePanel.Handle.ToInt32().ToString());
            }
        }

        /// <summary>
        /// Starts the one-shot unavailable timer, choosing the incoming interval during
        /// localRestart and otherwise by call direction, with any other direction using the
        /// incoming value. An existing timer is left running, and since the field is only cleared
        /// by ResetVideoActiveWaitTimer, a timer that has already fired also blocks a new one until
        /// then. The renegotiate timer is started afterwards, outside the lock.
        /// </summary>
        public void StartVideoActiveWaitTimer()
        {
            lock (videoActiveWaitTimerLock)
            {
                if (videoActiveWaitTimer == null)
                {
                    // Cleared under the same lock that the expiry callback and the tooltip use, so
                    // the tooltip never sees an expiry left over from an earlier run.
                    videoActiveTimerExpired = false;

                    if (this.State.Equals("localRestart"))
                    {
                        // Incoming call timer will be used
                        videoActiveWaitTimer = new System.Timers.Timer(myConfigurationDataManager.IncomingVideoWaitTimer);
                    }
                    else
                    {
                        switch (associatedConversation.CallDirection)
                        {
                            case AddinConversation.CallingDirection.IncomingCall:
                                videoActiveWaitTimer = new System.Timers.Timer(myConfigurationDataManager.IncomingVideoWaitTimer);
                                break;
                            case AddinConversation.CallingDirection.OutgoingCall:
                                videoActiveWaitTimer = new System.Timers.Timer(myConfigurationDataManager.OutgoingVideoWaitTimer);
                                break;
                            default:
                                videoActiveWaitTimer = new System.Timers.Timer(myConfigurationDataManager.IncomingVideoWaitTimer);
                                break;
                        }
                    }                    
                    
                    if (videoActiveWaitTimer != null)
                    {
                        // AutoReset false makes the timer fire once; Elapsed runs on a thread-pool
                        // thread, which is why the handler locks and goes through the dispatcher.
                        videoActiveWaitTimer.AutoReset = false;
                        videoActiveWaitTimer.Elapsed += new System.Timers.ElapsedEventHandler(VideoActiveWaitTimerEvent);
                        videoActiveWaitTimer.Start();
                    }
                }
            }

            StartRenegotiateButtonWaitTimer();
        }

        /// <summary>
        /// Same one-shot pattern with a fixed 10000 ms interval; an existing timer is kept as is,
        /// so repeated calls do not push the deadline back.
        /// </summary>
        public void StartRenegotiateButtonWaitTimer()
        {
            lock (renegotiateButtonWaitTimerLock)
            {
                if (renegotiateButtonWaitTimer == null)
                {
                    renegotiateButtonWaitTimerExpired = false;
                    renegotiateButtonWaitTimer = new System.Timers.Timer(10000); // 10 seconds

                    if (renegotiateButtonWaitTimer != null)
                    {
                        renegotiateButtonWaitTimer.AutoReset = false;
                        renegotiateButtonWaitTimer.Elapsed += new System.Timers.ElapsedEventHandler(RenegotiateButtonWaitTimerEvent);
                        renegotiateButtonWaitTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Picks the localized tooltip for the video button from the state. The lock keeps
        /// videoActiveTimerExpired consistent with the timer callback. The default branch also
        /// covers states such as ended and localRestart, so the inner checks on currentState
        /// restrict the retry and renegotiate texts to unknown.
        /// </summary>
        public string CCBarInactiveVideoButtonToolTip(Boolean isEnabled)
        {
            string tip;
            lock (videoActiveWaitTimerLock)
            {
            switch (this.State)
            {
                case "active":
                    tip = myLanguageManager.GetDisplayText("String_VideoActive");
                    break;
                case "onhold":
                    tip = myLanguageManager.GetDisplayText("String_VideoActive");
                    break;
                case "localStop":
                    tip = myLanguageManager.GetDisplayText("String_VideoActive");
                    break;
                case "remoteStop":
                    tip = myLanguageManager.GetDisplayText("String_VideoRemoteStop");
                    break;
                case "available":
                    tip = myLanguageManager.GetDisplayText("String_VideoActive");
                    break;
                case "unknown":
                default:
                     // Wait timer expired: offer a retry only when enabled, no renegotiation has
                     // been tried and video was not marked previously available; otherwise report
                     // unavailable. Before expiry, the renegotiate text replaces the initiating
                     // text once the ten-second timer has fired.
                     if ( videoActiveTimerExpired)
                     {
                        if (isEnabled && associatedConversation != null && associatedConversation.CallControlBar.VideoRenegotiationAttemptPerformed == false && this.currentState.Equals("unknown") && videoPreviouslyAvailable == false)
                        {
                            tip = myLanguageManager.GetDisplayText("String_VideoUnavailableRetry");
                        }
                        else
                        {
                            tip = myLanguageManager.GetDisplayText("String_VideoUnavailable");
                        }
                     }
                     else if (renegotiateButtonWaitTimerExpired)
                     {
                         if (isEnabled && associatedConversation != null && associatedConversation.CallControlBar.VideoRenegotiationAttemptPerformed == false && this.currentState.Equals("unknown"))
                         {
                             tip = myLanguageManager.GetDisplayText("String_VideoRenegotiate");
                         }
                         else
                         {
                             tip = myLanguageManager.GetDisplayText("String_VideoInitiating");
                         }
                     }
                     else
                     {
                        tip = myLanguageManager.GetDisplayText("String_VideoInitiating");
                     }
                    break;
            }
            }
            return tip;
        }

        /// <summary>
        /// Called first by HandleVideoActivityEvent, before the state is updated, so currentState
        /// here is still the previous state. An inactive report counts as expiry right away and the
        /// wait timer is cancelled either way; active video also cancels the message timer and
        /// collapses the bar's video portion when IsVideoAvailable is false for the previous state.
        /// </summary>
        private void UpdateVideoMessageBar(bool videoActive)
        {
            videoActiveTimerExpired = !videoActive;
            ResetVideoActiveWaitTimer();
            
            if (videoActive)
            {
                ResetVideoMessageTimer();

                if (!VideoControlModelState.IsVideoAvailable(this.currentState) && (associatedConversation != null) && (associatedConversation.CallControlBar != null))
                {
                    associatedConversation.CallControlBar.CollapseVideoPortion(true);
                }
            }
            else if ( "unknown".Equals(this.currentState))
            {
                // The initial video call has failed. Show the unavailable message.
                UpdateVideoBarToNoVideoState(false);
            }
        }

        /// <summary>
        /// Acts only for calls marked VideoCallFromPersona with a loaded control bar: shows the
        /// no-video bar and starts the 15-second message timer. The parameter decides whether the
        /// mark is cleared; UpdateVideoMessageBar passes false and keeps it, while the wait-timer
        /// expiry uses the default and clears it.
        /// </summary>
        private void UpdateVideoBarToNoVideoState(bool resetVideoCallFromPersona = true)
        {
            if (associatedConversation != null && associatedConversation.VideoCallFromPersona)
            {
                if (associatedConversation.CallControlBar != null)
                {
                    associatedConversation.CallControlBar.UpdateVideoBarToNoVideoState();
                    associatedConversation.VideoCallFromPersona = !resetVideoCallFromPersona;
                    StartVideoMessageTimer();
                }         
            }
        }

        /// <summary>
        /// Runs on a pool thread when no active event arrived in time. During localRestart it
        /// records that video had been available and drops back to unknown, which stops the tooltip
        /// from offering a retry. The field is not cleared here, so StartVideoActiveWaitTimer stays
        /// a no-op until a reset.
        /// </summary>
        private void VideoActiveWaitTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            lock (videoActiveWaitTimerLock)
            {
                videoActiveTimerExpired = true;

                if (this.State.Equals("localRestart"))
                {
                    videoPreviouslyAvailable = true;
                    currentState = "unknown";
                }
                
                // this call is required to update the text on the video message bar to indicate that the video is unavailable
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                {
                    UpdateVideoBarToNoVideoState();
                }));

            }
        }

        /// <summary>
        /// Marks the ten-second wait as over and asks the control bar, on the UI thread, to refresh
        /// its renegotiate icon; the tooltip then switches to the renegotiate text while the state
        /// is still unknown.
        /// </summary>
        private void RenegotiateButtonWaitTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            lock (renegotiateButtonWaitTimerLock)
            {
                renegotiateButtonWaitTimerExpired = true;

                if (associatedConversation != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        associatedConversation.CallControlBar.UpdateCCBarRenegotiateVideoButtonIcon();
                    }));
                }
            }
        }

        /// <summary>
        /// One-shot 15000 ms timer; an existing timer is left untouched, so callers that need a
        /// fresh 15 seconds reset it first, as HandleVideoIdleEvent does.
        /// </summary>
        private void StartVideoMessageTimer()
        {
            lock (videoMessageTimerLock)
            {
                if (videoMessageTimer == null)
                {
                    videoMessageTimer = new System.Timers.Timer(15000); // 15 seconds

                    videoMessageTimer.AutoReset = false;
                    videoMessageTimer.Elapsed += new System.Timers.ElapsedEventHandler(VideoMessageTimerEvent);
                    videoMessageTimer.Start();
                }
            }
        }

        /// <summary>
        /// Checks the state at expiry, not at start, so video that became available in the meantime
        /// keeps the bar as it is.
        /// </summary>
        private void VideoMessageTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            lock (videoMessageTimerLock)
            {
                if (!VideoControlModelState.IsVideoAvailable(this.currentState))
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        RemoveVideoMessage();
                    }));
                }
            }
        }

        /// <summary>
        /// Collapses the video part of the call control bar and refreshes the video button; does
        /// nothing without a conversation or bar.
        /// </summary>
        private void RemoveVideoMessage()
        {
            if (associatedConversation != null && associatedConversation.CallControlBar != null)
            {
                associatedConversation.CallControlBar.CollapseVideoPortion(true);
                associatedConversation.CallControlBar.UpdateCCBarVideoButtonIcon();           
            }
        }

        /// <summary>
        /// Started when video turns active with the remote side unmuted. A SessionRemoteMuteEvent
        /// reaching HandleRemoteVideoMuteEvent within 4000 ms cancels it; if none arrives, the
        /// expiry acts as if the remote side had reported unmuted.
        /// </summary>
        private void StartSessionRemoteMuteEventTimer()
        {
            lock (remoteMuteEventTimerLock)
            {
                if (remoteMuteEventTimer == null)
                {
                    remoteMuteEventTimer = new System.Timers.Timer(4000); // 4 seconds

                    remoteMuteEventTimer.AutoReset = false;
                    remoteMuteEventTimer.Elapsed += new System.Timers.ElapsedEventHandler(RemoteMuteEventTimerEvent);
                    remoteMuteEventTimer.Start();
                }
            }
        }

        /// <summary>
        /// Fires the synthetic unmute only when IsVideoAvailable holds for the state and the peer
        /// is not flagged muted; the handler it calls resets this timer first.
        /// </summary>
        private void RemoteMuteEventTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {

            lock (remoteMuteEventTimerLock)
            {
                if (VideoControlModelState.IsVideoAvailable(this.currentState) && !RemoteVideoMuted)
                {
                    Logger.Debug("VideoControlModel: RemoteMuteEventTimerEvent calling HandleRemoteVideoMuteEvent");
                    // This property is set on a timer thread, and could cause intermittant problems.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        HandleRemoteVideoMuteEvent(false);
                    }));

                    // We'll display remote video here, but we don't want to auto-resume their local video.
                    // This means that the user will have to click continue to get local video flowing.
                }
            }
        }

        /// <summary>
        /// Enabled turns false once a one-shot timer has fired, so this is true only during the
        /// 4-second wait; the camera callback polls it.
        /// </summary>
        private bool IsSessionRemoteMuteEventTimerRunning()
        {
            bool status;
            lock (remoteMuteEventTimerLock)
            {
                if (remoteMuteEventTimer != null && remoteMuteEventTimer.Enabled)
                {
                    status = true;
                }
                else
                {
                    status = false;
                }
            }

            return status;
        }

        /// <summary>
        /// Stops and detaches the timer and clears the field so the next Start call builds a new
        /// one. Removing a freshly created handler works because delegates compare equal by target
        /// and method.
        /// </summary>
        private void ResetVideoActiveWaitTimer()
        {
            lock (videoActiveWaitTimerLock)
            {
                if (videoActiveWaitTimer != null)
                {
                    videoActiveWaitTimer.Stop();
                    videoActiveWaitTimer.Elapsed -= new System.Timers.ElapsedEventHandler(VideoActiveWaitTimerEvent);
                    videoActiveWaitTimer = null;
                }
            }
        }

        /// <summary>
        /// Same stop, detach and clear pattern for the message timer.
        /// </summary>
        private void ResetVideoMessageTimer()
        {
            lock (videoMessageTimerLock)
            {
                if (videoMessageTimer != null)
                {
                    videoMessageTimer.Stop();
                    videoMessageTimer.Elapsed -= new System.Timers.ElapsedEventHandler(VideoMessageTimerEvent);
                    videoMessageTimer = null;
                }
            }
        }

        /// <summary>
        /// Same pattern for the remote-mute wait.
        /// </summary>
        private void ResetRemoteMuteEventTimer()
        {
            lock (remoteMuteEventTimerLock)
            {
                if (remoteMuteEventTimer != null)
                {
                    remoteMuteEventTimer.Stop();
                    remoteMuteEventTimer.Elapsed -= new System.Timers.ElapsedEventHandler(RemoteMuteEventTimerEvent);
                    remoteMuteEventTimer = null;
                }
            }
        }

        /// <summary>
        /// Same pattern for the renegotiate timer, so its ten seconds start over on the next
        /// StartRenegotiateButtonWaitTimer.
        /// </summary>
        private void ResetRenegotiateButtonWaitTimer()
        {
            lock (renegotiateButtonWaitTimerLock)
            {
                if (renegotiateButtonWaitTimer != null)
                {
                    renegotiateButtonWaitTimer.Stop();
                    renegotiateButtonWaitTimer.Elapsed -= new System.Timers.ElapsedEventHandler(RenegotiateButtonWaitTimerEvent);
                    renegotiateButtonWaitTimer = null;
                }
            }
        }

        /// <summary>
        /// Moves to ended before resetting, so anything reading State during the reset sees the
        /// finished call, then calls CheckStopCamera on the video manager.
        /// </summary>
        public void ConversationEnded()
        {
            currentState = "ended";
            InitialiseVideoControlModel();
            myVideoManager.CheckStopCamera();
            Logger.UpdateLogFile(LOGTAG + "ConversationEnded currentState " + currentState);
        }

        /// <summary>
        /// Returns most visibility, mute, force and preview flags to their starting values and
        /// cancels the wait, message and renegotiate timers. Clearing WaitingForCameraResponse
        /// makes a pending camera callback stop the camera instead of going active. State, aspect
        /// ratios and PIP settings are left as they were.
        /// </summary>
        public void InitialiseVideoControlModel()
        {
            VideoControlVisibility = Visibility.Collapsed;
            LocalWindowVisibility = Visibility.Visible;
            RemoteWindowVisibility = Visibility.Collapsed;

            RemoteVideoPauseImageVisibility = Visibility.Collapsed;
            RemoteVideoVisibility = Visibility.Visible;
            LocalVideoVisibility = Visibility.Visible;
            MovingLocalVideoWindowStarted = false;

            LocalVideoMuted = false;
            RemoteVideoMuted = false;
            this.forceVideo = false;

            BigPreview = false;

            this.WaitingForCameraResponse = false;

            ResetVideoActiveWaitTimer();
            ResetVideoMessageTimer();
            ResetRenegotiateButtonWaitTimer();
        }

        /// <summary>
        /// Tells the video control whether the local window is shown so its show/hide text matches;
        /// skipped while no control exists.
        /// </summary>
        public void SyncPipPopupText()
        {
            if (videoControl != null)
            {
                if (LocalWindowVisibility == Visibility.Visible)
                {
                    videoControl.UpdateShowHideText(true);
                }
                else
                {
                    videoControl.UpdateShowHideText(false);
                }
            }
        }

        /// <summary>
        /// Puts video on hold when IsVideoAvailable holds for the state, otherwise drops to unknown
        /// unless IsVideoAvailableStopped holds, in which case the state is kept; then refreshes
        /// the bar.
        /// </summary>
        public void DisableActiveVideo()
        {
            if (VideoControlModelState.IsVideoAvailable(this.currentState))
            {
                currentState = "onhold";
            }
            else if (!VideoControlModelState.IsVideoAvailableStopped(currentState))
            {
                currentState = "unknown";
            }

            Logger.UpdateLogFile(LOGTAG + "DisableActiveVideo currentState " + currentState);
            UpdateVideoDisplay();
        }

        /// <summary>
        /// videoActive is the button's current state: when active the click stops video, otherwise
        /// it starts it. In both cases a locally paused stream is resumed first without retransmit,
        /// so the following request goes out after a resume.
        /// </summary>
        public void UserClickVideoStartStop(bool videoActive, bool forceVideo)
        {
            if (videoActive)
            {
                if (this.LocalVideoMuted)
                {
                    ResumeVideoSession(false);
                }

                StopVideoSession();
            }
            else
            {
                if (this.LocalVideoMuted)
                {
                    ResumeVideoSession(false);
                }

                this.StartVideoSession(forceVideo);
            }
        }
        
        /// <summary>
        /// Starts video without forcing, then, if local video is paused, shows the local picture
        /// with its pause overlay at once and updates the bar's pause icon and the control's pause
        /// text when the bar is loaded.
        /// </summary>
        public void UserClickVideoAcceptMuted()
        {
            this.StartVideoSession(false);
            if (this.LocalVideoMuted)
            {
                this.LocalVideoVisibility = Visibility.Visible;
                this.LocalVideoPauseImageVisibility = Visibility.Visible;

                if (associatedConversation != null && associatedConversation.CallControlBar.IsCallControlBarLoaded)
                {
                    associatedConversation.CallControlBar.UpdateVideoPauseResumeIcon();

                    if (videoControl != null)
                    {
                        videoControl.UpdatePauseText(LocalVideoMuted);
                    }
                }
            }
        }

        /// <summary>
        /// With the camera running the click toggles pause and resume, allowing one recovery
        /// retransmit if the request is rejected; without a camera it starts the camera instead.
        /// </summary>
        public void UserClickVideoControl()
        {
            if (myVideoManager.CameraStarted)
            {
                if (this.LocalVideoMuted)
                {
                    this.ResumeVideoSession(true);
                }
                else
                {
                    this.PauseVideoSession(true);
                }
            }
            else
            {
                this.ActiveVideoStateStartCamera();
            }
        }

        /// <summary>
        /// Sends mute for the conversation's session and records it so
        /// HandleSessionMediaActionResponse knows what to undo; false is passed for recovery and
        /// internal requests, which are then not retried.
        /// </summary>
        public void PauseVideoSession(bool allowRetransmit)
        {
            if (associatedConversation != null)
            {
                myVideoManager.MuteVideoSession(associatedConversation.SessionID);
                lastRequestSent = VideoRequestedEvent.mute;
                allowRetransmitOfEvent = allowRetransmit;
            }
        }

        public void ResumeVideoSession(bool allowRetransmit)
        {
            if (associatedConversation != null)
            {
                myVideoManager.ResumeVideoSession(associatedConversation.SessionID);
                lastRequestSent = VideoRequestedEvent.resume;
                allowRetransmitOfEvent = allowRetransmit;
            }
        }

        /// <summary>
        /// Sends stop and records it; a failure response to a stop is not retransmitted, because
        /// the recovery path only handles mute and resume.
        /// </summary>
        public void StopVideoSession()
        {
            if (associatedConversation != null)
            {
                myVideoManager.StopVideoSession(associatedConversation.SessionID);
                lastRequestSent = VideoRequestedEvent.stop;
            }
        }

        /// <summary>
        /// Chooses by state: available starts the camera with the caller's force flag; active with
        /// the camera off starts it unforced; localRestart does nothing, so a restart under way is
        /// not repeated. From localStop or remoteStop the state becomes localRestart, and from
        /// remoteStop the wait timers are restarted so the incoming interval applies. Any other
        /// state just sends start.
        /// </summary>
        private void StartVideoSession(bool forceVideo)
        {
            if (associatedConversation != null)
            {
                if (currentState.Equals("available"))
                {
                    this.forceVideo = forceVideo;
                    ActiveVideoStateStartCamera();
                }
                else if (currentState.Equals("active") && !myVideoManager.CameraStarted)
                {
                    // Video can be flowing with the camera off.
                    // Forcing a user back to Active state.
                    this.forceVideo = false;
                    this.ActiveVideoStateStartCamera();
                }
                else if (!currentState.Equals("localRestart"))
                {
                    if (currentState.Equals("localStop"))
                    {
                        currentState = "localRestart";
                    }
                    else if (currentState.Equals("remoteStop"))
                    {
                        currentState = "localRestart";
                        // Reset before start, since Start keeps an existing timer; the restart
                        // then runs with a full interval.
                        ResetVideoActiveWaitTimer();
                        ResetRenegotiateButtonWaitTimer();
                        StartVideoActiveWaitTimer();
                        associatedConversation.CallControlBar.UpdateVideoDisplay();                        
                    }

                    myVideoManager.StartVideoSession(associatedConversation.SessionID);
                    lastRequestSent = VideoRequestedEvent.start;
                }
            }
            Logger.UpdateLogFile(LOGTAG + "StartVideoSession currentState " + currentState);
        }

        /// <summary>
        /// Marks the manager as in a video call, raises the wait flag under its lock before
        /// queuing, then runs CheckStartCamera on a pool thread. The async state is the
        /// CameraProblem value read now, before the camera start begins; the callback reads it back
        /// as a bool.
        /// </summary>
        private void ActiveVideoStateStartCamera()
        {
            myVideoManager.InAVideoCall = true;
            StartCameraDelegate psd = new StartCameraDelegate(myVideoManager.CheckStartCamera);

            lock (waitingForCameraResponseLock)
            {
                this.WaitingForCameraResponse = true;
            }
            psd.BeginInvoke(new AsyncCallback(ActiveVideoStateStartCameraCallBack), myVideoManager.CameraProblem);
        }

        /// <summary>
        /// Runs on a pool thread after CheckStartCamera returns. It first waits up to 3 seconds, in
        /// 100 ms steps, while the 4-second remote-mute timer is still pending, so a remote mute
        /// reported in that window is reflected in RemoteVideoMuted before resume or pause requests
        /// are sent.
        /// </summary>
        private void ActiveVideoStateStartCameraCallBack(IAsyncResult ar)
        {
            Logger.Debug("VideoControlModel: ActiveVideoStateStartCameraCallBack start. Current state " + currentState);

            try
            {
                // wait for the remote stop event to come in before checking to start the camera/send the resume session
                DateTime timeBefore = DateTime.Now;
                while ((DateTime.Now - timeBefore).TotalSeconds < 3 && IsSessionRemoteMuteEventTimerRunning())
                {
                    Thread.Sleep(100);
                }
            
                lock (waitingForCameraResponseLock)
                {
                    // Only a start still awaited goes active; if the wait was cancelled meanwhile
                    // by an inactive event or a reset, the camera is stopped instead.
                    if (this.WaitingForCameraResponse)
                    {
                        this.WaitingForCameraResponse = false;
                        this.currentState = "active";
                        this.NeedUpdateVideoControl = false;

                        // Adjustments run when the camera check result and a running camera agree,
                        // or when the call is persona-initiated or forced. A forced or persona
                        // call whose peer is muted opens the local preview large; a paused stream
                        // is resumed; a stream without a running camera is then paused; and the
                        // persona mark is consumed.
                        if ((((bool)ar.AsyncState && myVideoManager.CameraStarted) || (associatedConversation.VideoCallFromPersona || forceVideo)))
                        {
                            if (associatedConversation.VideoCallFromPersona || forceVideo)
                            {
                                if (RemoteVideoMuted)
                                {
                                    BigPreview = true;
                                }
                            }

                            if (LocalVideoMuted)
                            {
                                this.ResumeVideoSession(false);
                            }

                            if (!myVideoManager.CameraStarted)
                            {
                                this.PauseVideoSession(false);
                            }

                            if (associatedConversation.VideoCallFromPersona)
                            {
                                associatedConversation.VideoCallFromPersona = false;
                            }
                        }

                        // The bar update is marshalled to the UI thread because this callback runs
                        // on a pool thread.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                        {
                            associatedConversation.CallControlBar.UpdateVideoDisplay();
                        }));
                    }
                    else
                    {
                        myVideoManager.CheckStopCamera();
                    }
                }

                // EndInvoke completes the BeginInvoke call and rethrows any exception raised by
                // CheckStartCamera, which the catch below logs.
                System.Runtime.Remoting.Messaging.AsyncResult aresult = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
                StartCameraDelegate sd = (StartCameraDelegate)aresult.AsyncDelegate;
                sd.EndInvoke(ar);
                Logger.UpdateLogFile(LOGTAG + "ActiveVideoStateStartCameraCallBack currentState " + currentState);

            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is passed on; every other exception is logged and swallowed,
                // leaving the state as far as it was set above.
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("AudioManager-UnmuteSpeakerCallBack Exception ", e);
            }
        }

        /// <summary>
        /// Entry point for video manager events. In a conference conversation every event except
        /// media action responses and idle events stops video and returns. Others are dispatched by
        /// EventType string; unrecognised types are ignored, and only the resolution event reports
        /// IsEventHandled.
        /// </summary>
        public void HandleVideoEvent(VideoEventArgs e)
        {
            IConference myActiveConference = myConversationManager.ActiveConference;
            if (myActiveConference != null && myActiveConference.IsConferenceConversation(associatedConversation.SessionID)
                 && e.EventType != "SessionMediaActionResponse" && e.EventType != "VideoSignalingIdleEvent")
            {
                // then the associated chat window is a Conference window   &&  this is not a return from our SessionMediaActionResponse (we're in a conf, but have not joined it yet)
                StopVideoSession();
                return;    // do not process any other video events within a conference
            }

            if (e.EventType == "SessionMediaVideoActivityEvent")
            {
                HandleVideoActivityEvent(e.VideoActive, e.VideoLocalMuted, e.VideoRemoteMuted);
            }
            else if (e.EventType == "SessionRemoteMuteEvent")
            {
                HandleRemoteVideoMuteEvent(e.VideoRemoteMuted);
            }
            else if (e.EventType == "VideoMuteEvent")
            {
                HandleLocalVideoMuteEvent(e.VideoMuted);
            }
            else if (e.EventType == "SessionMediaActionResponse")
            {
                HandleSessionMediaActionResponse(e.Reason);
            }
            else if (e.EventType == "VideoSignalingIdleEvent")
            {
                HandleVideoIdleEvent(e.VideoIdleReason);
            }
            else if (e.EventType == "VideoResolutionChangeEvent")
            {
                e.IsEventHandled = HandleVideoResolutionEvent(e.Height, e.Width, e.IsRemote);
            }
        }

        /// <summary>
        /// Recovery for rejected mute/resume requests. Trace: a user pause sends mute with
        /// retransmit allowed; a failed response sends resume to get back in step and remembers
        /// mute; a success then clears the flags and sends mute again without retransmit. If the
        /// recovery itself fails, video is stopped. Any other response, including success of a
        /// normal request, clears all retransmit state.
        /// </summary>
        private void HandleSessionMediaActionResponse(string responseReason)
        {
            // We can't retransmit the last attempted request until IsEventHandled completes!!  Do not remove the "!performedEventRetransmit" condition!!!!

            if (responseReason.Equals("failed") && performedEventRetransmit == false && allowRetransmitOfEvent )
            {
                // Only mute and resume can be undone; a failed start or stop matches neither
                // branch, and its flags stay as they are.
                if (lastRequestSent.Equals(VideoRequestedEvent.resume))
                {
                    Logger.Debug("VideoControlModel:  SessionMediaActionResponse. An attempt to " + lastRequestSent + " the video stream failed, attempting to get back in sync.");
                    PauseVideoSession(false);
                    nextRequestToSend = VideoRequestedEvent.resume;
                    performedEventRetransmit = true;
                }
                else if (lastRequestSent.Equals(VideoRequestedEvent.mute))
                {
                    Logger.Debug("VideoControlModel:  SessionMediaActionResponse. An attempt to " + lastRequestSent + " the video stream failed, attempting to get back in sync.");
                    ResumeVideoSession(false);
                    nextRequestToSend = VideoRequestedEvent.mute;
                    performedEventRetransmit = true;
                }
            }
            else if (responseReason.Equals("failed") && performedEventRetransmit == true)
            {
                Logger.Debug("VideoControlModel:  SessionMediaActionResponse retransmit attempt failed for " + lastRequestSent);
                CleanUpRetransmitAttempt();
                StopVideoSession();
                Logger.Debug("VideoControlModel:  The one-x is not accepting either a mute or unmute request, so we are going to have stop video on this call.");
            }
            else if (responseReason.Equals("success") && performedEventRetransmit == true && nextRequestToSend.Equals(VideoRequestedEvent.unknown) == false )
            {
                // Flags are cleared before resending so the resent request's response lands in the
                // final branch and is cleaned up rather than retried.
                lastRequestSent = VideoRequestedEvent.unknown;
                performedEventRetransmit = false;
                if (nextRequestToSend.Equals(VideoRequestedEvent.resume))
                {
                    Logger.Debug("VideoControlModel:  SessionMediaActionResponse. The UI is back in sync.  Resending original " + nextRequestToSend + " request.");
                    nextRequestToSend = VideoRequestedEvent.unknown;
                    ResumeVideoSession(false);
                }
                else if (nextRequestToSend.Equals(VideoRequestedEvent.mute))
                {
                    Logger.Debug("VideoControlModel:  SessionMediaActionResponse. The UI is back in sync.  Resending original " + nextRequestToSend + " request.");
                    nextRequestToSend = VideoRequestedEvent.unknown;
                    PauseVideoSession(false);
                }
            }
            else
            {
                CleanUpRetransmitAttempt();
            }
        }

        /// <summary>
        /// Returns the handshake to its idle state; nothing is sent.
        /// </summary>
        private void CleanUpRetransmitAttempt()
        {
            allowRetransmitOfEvent = false;
            performedEventRetransmit = false;
            lastRequestSent = VideoRequestedEvent.unknown;
            nextRequestToSend = VideoRequestedEvent.unknown;
        }

        /// <summary>
        /// Applies an activity event's flags directly to visibilities: inactive video hides the
        /// control rather than collapsing it, local video stays visible with the pause image
        /// toggled, and a muted peer collapses the remote window.
        /// </summary>
        private void UpdateUIComponents(bool videoActive, bool videoLocalMuted, bool videoRemoteMuted)
        {
            if (videoActive)
            {
                this.VideoControlVisibility = Visibility.Visible;
            }
            else
            {
                this.VideoControlVisibility = Visibility.Hidden;
            }

            // Set the local video information no matter whether or not the video session is active
            if (videoLocalMuted)
            {
                this.LocalVideoMuted = true;
                this.LocalVideoVisibility = Visibility.Visible;
                this.LocalVideoPauseImageVisibility = Visibility.Visible;
            }
            else
            {
                this.LocalVideoMuted = false;
                this.LocalVideoVisibility = Visibility.Visible;
                this.LocalVideoPauseImageVisibility = Visibility.Hidden;
            }

            // Set the remote video information no matter whether or not the video session is active
            if (videoRemoteMuted)
            {
                this.RemoteVideoMuted = true;
                this.RemoteWindowVisibility = Visibility.Collapsed;
            }
            else
            {
                this.RemoteVideoMuted = false;
                this.RemoteWindowVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Main handler for activity events. It settles the message bar and renegotiate timer,
        /// applies the UI flags, then moves the state. Active video: localStop becomes available
        /// and asks the user to accept; localRestart or a forced call starts the camera; active
        /// stays active; anything else becomes available. Inactive video: states passing
        /// IsVideoAvailable become available, non-stopped states become unknown, a pending camera
        /// start is cancelled and the camera is stopped.
        /// </summary>
        public void HandleVideoActivityEvent(bool videoActive, bool videoLocalMuted, bool videoRemoteMuted)
        {         
            UpdateVideoMessageBar(videoActive);
            ResetRenegotiateButtonWaitTimer();

            // Update the UI before checking proper case
            UpdateUIComponents(videoActive, videoLocalMuted, videoRemoteMuted);

            // Local video window becomes BigPreview if initial outgoing request is remotely accepted with mute on
            if (associatedConversation != null)
            {
                // Overwrites forceVideo on every activity event, so a force set by
                // StartVideoSession lasts only until the next event.
                forceVideo = associatedConversation.VideoCallFromPersona;
            }

            if (videoActive)
            {
                ownsVideoStream = true;

                if (!videoRemoteMuted)
                {
                    // Arms the 4-second wait for a remote mute report; see
                    // RemoteMuteEventTimerEvent.
                    StartSessionRemoteMuteEventTimer();
                }

                if (currentState.Equals("localStop"))
                {
                    currentState = "available";
                    this.PromptUserToAcceptVideo = true;
                }
                else if (currentState.Equals("localRestart") || this.forceVideo)
                {
                    // Makes sure that we ignore the PromptUserToAcceptVideo check.
                    if (currentState.Equals("localRestart"))
                    {
                        this.forceVideo = true;
                    }
                
                    // Only queues the camera start; the callback sets active later on a pool
                    // thread, so the state check below reads the state as it is at this moment.
                    ActiveVideoStateStartCamera();

                    // Auto-send on incoming calls flags the control for an update while the state
                    // is still ended or unknown.
                    if (myVideoManager.SendVideoAutomatically && associatedConversation.CallDirection == AddinConversation.CallingDirection.IncomingCall)
                    {
                        if (currentState.Equals("ended") || currentState.Equals("unknown"))
                        {
                            Logger.Debug("VideoControlModel:  set NeedUpdateVideoControl to true ");
                            this.NeedUpdateVideoControl = true;
                        }
                    }
                }
                else if (currentState.Equals("active"))
                {
                    // Keeps the active state; this branch stops active from being downgraded to
                    // available by the final else.
                    currentState = "active";
                }
                else
                {
                    currentState = "available";
                }
            }
            else
            {
                ownsVideoStream = false;

                if (VideoControlModelState.IsVideoAvailable(this.currentState))
                {
                    currentState = "available";
                }
                else if (!VideoControlModelState.IsVideoAvailableStopped(currentState))
                {
                    currentState = "unknown";
                }

                // Cancelling the wait makes a pending camera callback stop the camera instead of
                // going active.
                lock (waitingForCameraResponseLock)
                {
                    if (this.WaitingForCameraResponse)
                    {
                        this.WaitingForCameraResponse = false;
                    }
                }

                myVideoManager.CheckStopCamera();
            }

            Logger.UpdateLogFile(LOGTAG + "HandleVideoActivityEvent currentState " + currentState);
            UpdateVideoDisplay();
        }

        /// <summary>
        /// Cancels the synthetic-unmute timer first, since a real report has arrived. In the
        /// available state an unmute either starts the camera automatically (auto-send, incoming
        /// call, no accept prompt pending) or shows the accept bar, and a mute refreshes the button
        /// icon. Remote pause visuals change only while the remote window is visible; an unmute
        /// also leaves BigPreview and restores the picture-in-picture size and corner.
        /// </summary>
        public void HandleRemoteVideoMuteEvent( bool videoMuted)
        {
            Logger.Debug(LOGTAG + "HandleRemoteVideoMuteEvent currentState " + currentState);

            ResetRemoteMuteEventTimer();

            // for active video states, don't display callcontrolbar video message
            // send remote mute event to update CC BAR Video button in VideoControlModel
            if (!videoMuted && currentState.Equals("available"))
            {
                if (associatedConversation != null)
                {
                    if (myVideoManager.SendVideoAutomatically && associatedConversation.CallDirection == AddinConversation.CallingDirection.IncomingCall && this.PromptUserToAcceptVideo == false)
                    {
                        ActiveVideoStateStartCamera();

                        if (currentState.Equals("ended") || currentState.Equals("unknown"))
                        {
                            Logger.Debug("VideoControlModel:  set NeedUpdateVideoControl to true ");
                            this.NeedUpdateVideoControl = true;
                        }

                        UpdateVideoDisplay();
                    }
                    else
                    {
                        associatedConversation.CallControlBar.UpdateVideoBarToAcceptState();
                    }
                }
            }
            else if ( videoMuted && currentState.Equals("available"))
            {
                if (associatedConversation != null)
                {
                    associatedConversation.CallControlBar.UpdateCCBarVideoButtonIcon();       
                }
            }

            if (videoMuted && this.RemoteWindowVisibility == Visibility.Visible)
            {
                this.RemoteVideoMuted = true;

                this.RemoteVideoVisibility = Visibility.Collapsed;
                this.RemoteVideoPauseImageVisibility = Visibility.Visible;
            }
            else if (!videoMuted && this.RemoteWindowVisibility == Visibility.Visible)
            {
                this.RemoteVideoMuted = false;

                this.RemoteVideoVisibility = Visibility.Visible;
                this.RemoteVideoPauseImageVisibility = Visibility.Collapsed;

                // Leaving BigPreview must be followed by UpdatePIPSizing and SetPIPLocation,
                // because ratio changes made while large were stored without being applied.
                if (BigPreview)
                {
                    BigPreview = false;
                    UpdatePIPSizing();
                    SetPIPLocation();
                }
            }
        }

        /// <summary>
        /// A mute report is applied only when IsVideoActive holds for the state, and an unmute only
        /// when local video is flagged muted; either way the bar's pause icon and the control's
        /// pause text are refreshed when the bar is loaded, using the resulting flag.
        /// </summary>
        public void HandleLocalVideoMuteEvent( bool videoMuted)
        {
            Logger.Debug(LOGTAG + "HandleLocalVideoMuteEvent currentState " + currentState);
            if (videoMuted && VideoControlModelState.IsVideoActive(currentState))
            {
                this.LocalVideoVisibility = Visibility.Visible;
                this.LocalVideoPauseImageVisibility = Visibility.Visible;

                this.LocalVideoMuted = true;
            }
            else if (!videoMuted && this.LocalVideoMuted)
            {
                this.LocalVideoVisibility = Visibility.Visible;
                this.LocalVideoPauseImageVisibility = Visibility.Hidden;

                this.LocalVideoMuted = false;
            }

            if (associatedConversation != null && associatedConversation.CallControlBar.IsCallControlBarLoaded)
            {
                associatedConversation.CallControlBar.UpdateVideoPauseResumeIcon();

                if (videoControl != null)
                {
                    videoControl.UpdatePauseText(LocalVideoMuted);
                }
            }
        }

        /// <summary>
        /// Maps an idle reason onto the state. From states passing IsVideoAvailable or
        /// IsVideoAvailableStopped, LocalStop gives localStop and RemoteStop gives remoteStop,
        /// while other reasons leave the state alone; any other state becomes unknown. A remote
        /// stop restarts the 15-second message timer from its full length.
        /// </summary>
        public void HandleVideoIdleEvent( string videoIdleReason)
        {
            if (VideoControlModelState.IsVideoAvailable(currentState))
            {
                if (videoIdleReason.Equals("LocalStop"))
                {
                    currentState = "localStop";
                }
                else if (videoIdleReason.Equals("RemoteStop"))
                {
                    currentState = "remoteStop";
                    ResetVideoMessageTimer();
                    StartVideoMessageTimer();
                }
            }
            else if (VideoControlModelState.IsVideoAvailableStopped(currentState))
            {
                if (videoIdleReason.Equals("LocalStop"))
                {
                    currentState = "localStop";
                }
                else if (videoIdleReason.Equals("RemoteStop"))
                {
                    currentState = "remoteStop";
                    ResetVideoMessageTimer();
                    StartVideoMessageTimer();
                }
            }
            else
            {
                currentState = "unknown";
            }
            Logger.UpdateLogFile(LOGTAG + "HandleVideoIdleEvent currentState " + currentState);
            UpdateVideoDisplay();
        }

        /// <summary>
        /// Redraws the bar through the conversation and always resyncs the show/hide text, even
        /// without a conversation.
        /// </summary>
        private void UpdateVideoDisplay()
        {
            if (associatedConversation != null)
            {
                // Even if the windows aren't loaded, the models are updated so the call control bar
                // makes the button changes
                associatedConversation.CallControlBar.UpdateVideoDisplay();
            }

            SyncPipPopupText();
        }

        /// <summary>
        /// Returns whether the event was consumed. Zero sizes are accepted and ignored. Otherwise
        /// the event is used only while this model owns the stream and a bar exists: width 640 and
        /// height 480 give a ratio of about 1.3333. A remote change resizes windows only when
        /// IsVideoActive holds; a local change resizes through the bar in BigPreview, or recomputes
        /// the PIP height from the current width and re-pins it. Every other case returns false.
        /// </summary>
        public bool HandleVideoResolutionEvent(double height, double width, bool isRemote)
        {
            Logger.Debug(LOGTAG + "HandleVideoResolutionEvent currentState " + currentState);

            bool status = false;

            if ((height == 0) || (width == 0))
            {
                // Zero resolutions are treated as handled.
                status = true;
            }
            else if (associatedConversation != null && associatedConversation.CallControlBar != null && ownsVideoStream)
            {
                // Height is non-zero here, so the division is defined.
                double aspectRatio = width / height;

                if (isRemote)
                {
                    // do not bother updating aspect ratios if no changes in values
                    if (this.RemoteAspectRatio != aspectRatio)
                    {
                        this.RemoteAspectRatio = aspectRatio;
                        if (VideoControlModelState.IsVideoActive(currentState))
                        {
                            associatedConversation.CallControlBar.UpdateVideoWindowSize();
                        }
                    }
                }
                else
                {
                    // the local aspect ratio changes when the local window expands due to continue from accept mute
                    // only update the resolution if the local window is in normal mode
                    this.LocalAspectRatio = aspectRatio;

                    if (BigPreview)
                    {
                        associatedConversation.CallControlBar.UpdateVideoWindowSize();
                    }
                    else
                    {
                        LocalWindowHeight = LocalWindowWidth / LocalAspectRatio;
                        SetPIPLocation();
                    }
                }

                status = true;
            }

            return status;
        }

        /// <summary>
        /// Snaps a dragged window to the corner whose quarter holds its centre, by comparing the
        /// centre with half the remote size; remote 640×480 and local 128×96 at left 450, top 300
        /// give centre (514, 348), past both halves, so BottomRight. A centre exactly on a half
        /// line counts as bottom or right. Only the corner is chosen; SetPIPLocation moves the
        /// window.
        /// </summary>
        public void UpdatePIPLocation()
        {
            if (MovingLocalVideoWindowStarted)
            {
                return;
            }

            double midPointTop = LocalVideoWindowTop + LocalWindowHeight / 2;
            double midPointLeft = LocalVideoWindowLeft + LocalWindowWidth / 2;
            double videoRemoteMidPointHeight = RemoteWindowHeight / 2;
            double videoRemoteMidPointWidth = RemoteWindowWidth / 2;

            if (midPointTop < videoRemoteMidPointHeight)
            {
                if (midPointLeft < videoRemoteMidPointWidth)
                {
                    PIPLocation = PIPPosition.TopLeft;
                }
                else
                {
                    PIPLocation = PIPPosition.TopRight;
                }
            }
            else
            {
                if (midPointLeft < videoRemoteMidPointWidth)
                {
                    PIPLocation = PIPPosition.BottomLeft;
                }
                else
                {
                    PIPLocation = PIPPosition.BottomRight;
                }
            }
        }

        /// <summary>
        /// Computes the corner coordinates and publishes them; they start at 0, so a corner value
        /// with no case leaves the window at the origin.
        /// </summary>
        public void SetPIPLocation()
        {
            double l = 0, t = 0;

            CalculatePIPLocation(ref l, ref t);

            // update pip position
            LocalVideoWindowLeft = l;
            LocalVideoWindowTop = t;
        }

        /// <summary>
        /// Places the window 2 units inside the chosen corner of the remote area. Example: remote
        /// 640×480 and local 128×96 at BottomRight give left 640−128−2 = 510 and top 480−96−2 =
        /// 382. Unknown positions leave the ref values untouched.
        /// </summary>
        public void CalculatePIPLocation(ref double left, ref double top)
        {
            switch (PIPLocation)
            {
                case PIPPosition.BottomLeft:
                    {
                        left = 2;
                        top = RemoteWindowHeight - LocalWindowHeight - 2;
                        break;
                    }

                case PIPPosition.BottomRight:
                    {
                        left = RemoteWindowWidth - LocalWindowWidth - 2;
                        top = RemoteWindowHeight - LocalWindowHeight - 2;
                        break;
                    }

                case PIPPosition.TopLeft:
                    {
                        left = 2;
                        top = 2;
                        break;
                    }

                case PIPPosition.TopRight:
                    {
                        left = RemoteWindowWidth - LocalWindowWidth - 2;
                        top = 2;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Location is set before the ratio because the PIPRatio setter re-pins the window using
        /// PIPLocation, unless BigPreview is on.
        /// </summary>
        public void ResetPIPVideoDefaultPositionSize()
        {
            PIPLocation = (PIPPosition)myVideoManager.DefaultPIPLocation;
            PIPRatio = (PIPSize)myVideoManager.DefaultPIPRatio;
        }

        /// <summary>
        /// Derives the local width from the remote width and the ratio, updates the three checked
        /// flags so exactly one is true, then sets LocalWindowWidth, which also sets the height.
        /// Example: remote width 640 gives 320 for Large, about 213.3 for Medium and 128 for Small,
        /// and 128 at ratio 1.33333333 gives height 96. Position is not updated here; callers
        /// follow with SetPIPLocation.
        /// </summary>
        public void UpdatePIPSizing()
        {
            double width = localWindowWidth;

            switch (pipRatio)
            {
                case PIPSize.Large:
                    {
                        width = RemoteWindowWidth / 2;
                        SmallPIPRatioChecked = false;
                        MediumPIPRatioChecked = false;
                        LargePIPRatioChecked = true;
                        break;
                    }

                case PIPSize.Medium:
                    {
                        width = RemoteWindowWidth / 3;
                        SmallPIPRatioChecked = false;
                        MediumPIPRatioChecked = true;
                        LargePIPRatioChecked = false;
                        break;
                    }

                case PIPSize.Small:
                default:
                    {
                        width = RemoteWindowWidth / 5;
                        SmallPIPRatioChecked = true;
                        MediumPIPRatioChecked = false;
                        LargePIPRatioChecked = false;
                        break;
                    }
            }

            LocalWindowWidth = width;
        }

        /// <summary>
        /// Called with the new remote panel size. A real change updates the remote size and then
        /// either fills the local window with it in BigPreview or recomputes the PIP size and
        /// corner. With an unchanged size only BigPreview is checked, copying the remote size again
        /// if the local window differs from it.
        /// </summary>
        public void SetVideoControlSize(double height, double width)
        {
            if ((height != RemoteWindowHeight) || (width != RemoteWindowWidth))
            {
                RemoteWindowHeight = height;
                RemoteWindowWidth = width;

                if (BigPreview)
                {
                    // Order matters: the width setter derives a height from the aspect ratio, and
                    // the next line overwrites it with the full remote height.
                    LocalWindowWidth = width;
                    LocalWindowHeight = height;
                }
                else
                {
                    UpdatePIPSizing();
                    SetPIPLocation();
                }
            }
            else
            {
                if (BigPreview)
                {
                    if ( (RemoteWindowWidth != LocalWindowWidth) || (RemoteWindowHeight != LocalWindowHeight))
                    {
                        LocalWindowWidth = RemoteWindowWidth;
                        LocalWindowHeight = RemoteWindowHeight;
                    }
                }
            }
        }
    }
}
