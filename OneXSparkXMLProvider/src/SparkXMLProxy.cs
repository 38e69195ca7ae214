/*
 * Builds each SparkXML request from plain arguments and hands it, as UTF-8 text, to the
 * CommunicationsManager through one private Send. Send stamps every request with the current
 * client id and a request id from a shared counter, then writes it under a lock and records it as
 * the last request. Callers get back true or false, or, for a new call, the request id to match
 * against the response. Handshake and login methods also store their send result in a public flag,
 * so a failed retry clears a flag that an earlier send had set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Framework;

namespace OneXSparkXMLProvider
{
    /// <summary>
    /// Builds the SparkXML requests and sends them to the engine through the CommunicationsManager.
    /// Every request carries the client id from RegisterApplicationResponse and a new request id,
    /// which the engine echoes in its response. The Is*Sent flags record the handshake steps that
    /// have been sent; the provider clears them between enables.
    /// </summary>
    public class SparkXMLProxy
    {
        private const string LOGTAG = "SparkXMLProxy: ";

        /// <summary>
        /// Receives the bytes of every request; when its SendMessage returns false, Send reports
        /// the request as not connected.
        /// </summary>
        private CommunicationsManager commManager;
        /// <summary>
        /// Held while a request is logged, recorded as last and written, so sends from different
        /// threads go out one at a time.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// -1 until ClientId is set; Send copies the value current at send time, so requests sent
        /// before that carry -1.
        /// </summary>
        private int clientId = -1;
        /// <summary>
        /// Starts at 0, so Interlocked.Increment hands out 1, 2, 3 and so on, which leaves 0 to
        /// mean "no id yet" in Send.
        /// </summary>
        private int nextRequestId = 0;
        /// <summary>
        /// Set inside the lock before the write, so it changes even when that send then fails.
        /// </summary>
        private int lastRequestId = -1;
        private int muteSpeakerRequestId = -1;
        private int unMuteSpeakerRequestId = -1;

        public SparkXMLProxy(CommunicationsManager commManager, IConfigurationDataManager configDataMgr)
        {
            this.commManager = commManager;
        }

        /// <summary>
        /// Changing it affects only requests sent afterwards; requests already sent keep the id
        /// they carried.
        /// </summary>
        public int ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// The request id of the last request sent.
        /// </summary>
        public int LastRequestId
        {
            get { return lastRequestId; }
        }

        /// <summary>
        /// A SetVolumeResponse whose requestId equals one of these two ids answers a speaker mute
        /// or unmute rather than an ordinary volume change. Both stay -1 until their first request,
        /// and a later request overwrites the earlier id.
        /// </summary>
        public int MuteSpeakerRequestId
        {
            get { return muteSpeakerRequestId; }
        }

        public int UnMuteSpeakerRequestId
        {
            get { return unMuteSpeakerRequestId; }
        }

        /// <summary>
        /// Each flag holds the result of the latest send of its request, true or false, and nothing
        /// in this class resets one.
        /// </summary>
        public bool IsRegAppRequestSent { get; set; }
        public bool IsGetSettingRequestSent { get; set; }
        public bool IsSetSettingRequestSent { get; set; }
        public bool IsSetCS1KSpecificSettingsSent { get; set; }
        public bool IsGetAudioDeviceSent { get; set; }
        public bool IsLoginRequestSent { get; set; }
        public bool IsLogoffRequestSent { get; set; }
        public bool IsShutdownRequestSent { get; set; }
        public bool IsGetEndpointInfoSent { get; set; }

        #region Engine and settings

        public bool BuildSendRegisterApplciationRequest()
        {
            RegisterApplicationRequest request = new RegisterApplicationRequest();
            request.applicationName = "LyncAddin";
            // The request goes out with whatever ClientId holds at that moment, which is -1 before
            // any registration.
            IsRegAppRequestSent = Send(request);
            return IsRegAppRequestSent;
        }

        public bool BuildSendGetSettingRequest()
        {
            // Passes a null name list, which GetSettingsRequest treats as a request for every
            // setting.
            return BuildSendGetSelectedSettingsRequest(null);
        }

        public bool BuildSendGetSelectedSettingsRequest(string[] settings)
        {
            GetSettingsRequest request = new GetSettingsRequest();
            request.name = settings;
            IsGetSettingRequestSent = Send(request);
            return IsGetSettingRequestSent;
        }

        public bool BuildSendSetSelectedSettingsRequest(Parameter[] parameters)
        {
            IsSetSettingRequestSent = SendSettings(parameters);
            return IsSetSettingRequestSent;
        }

        /// <summary>
        /// Sends the same SetSettingsRequest as the selected-settings builder; the two differ only
        /// in which flag records the result.
        /// </summary>
        public bool BuildSendSetCS1KSpecificSettingsRequest(Parameter[] parameters)
        {
            IsSetCS1KSpecificSettingsSent = SendSettings(parameters);
            return IsSetCS1KSpecificSettingsSent;
        }

        public bool BuildSendLoginRequest(string userAccount, string password, bool forceLogin)
        {
            LoginRequest request = new LoginRequest();
            request.userAccount = userAccount;
            request.password = password;
            request.forceLogin = forceLogin;
            // The password travels in the request body, but Send logs only the type name and the
            // request id.
            IsLoginRequestSent = Send(request);
            return IsLoginRequestSent;
        }

        public bool BuildSendLogoffRequest()
        {
            IsLogoffRequestSent = Send(new LogoffRequest());
            return IsLogoffRequestSent;
        }

        public bool BuildSendShutdownRequest()
        {
            IsShutdownRequestSent = Send(new ShutdownRequest());
            return IsShutdownRequestSent;
        }

        public bool BuildSendGetEndpointInfoRequest()
        {
            IsGetEndpointInfoSent = Send(new GetEndpointInfoRequest());
            return IsGetEndpointInfoSent;
        }

        #endregion

        #region Calls

        /// <summary>
        /// Returns the request id of the CreateSessionRequest, which the CreateSessionResponse
        /// echoes, or -1 when nothing could be sent.
        /// </summary>
        public int BuildSendMakeCallRequest(string number, string pbxStationNumberMaxLength)
        {
            // A null or empty number sends nothing and returns -1, the same value a failed send
            // gives.
            if (String.IsNullOrEmpty(number))
            {
                return -1;
            }
            Logger.UpdateLogFile(LOGTAG + "Make call to " + number + " (PBX station numbers up to " + pbxStationNumberMaxLength + " digits)");
            CreateSessionRequest request = new CreateSessionRequest();
            request.remoteAddress = number;
            // requestId is read after Send has filled it in: for example, the fifth numbered
            // request returns 5.
            return Send(request) ? request.requestId : -1;
        }

        public bool BuildSendAcceptSessionRequest(string sessionId)
        {
            AcceptSessionRequest request = new AcceptSessionRequest();
            // Int32.Parse throws on a non-numeric or out-of-range id, for example "abc" or
            // "3000000000". This happens before Send, so the exception reaches the caller instead
            // of becoming false, and the same holds for every builder here that parses an id.
            request.connectionId = Int32.Parse(sessionId);
            return Send(request);
        }

        public bool BuildSendJoinSessionRequest(string sessionId)
        {
            JoinSessionRequest request = new JoinSessionRequest();
            request.connectionId = Int32.Parse(sessionId);
            return Send(request);
        }

        public bool BuildSendEndCallRequest(string sessionId)
        {
            EndSessionRequest request = new EndSessionRequest();
            request.connectionId = Int32.Parse(sessionId);
            return Send(request);
        }

        public bool BuildSendHoldRequest(string sessionId)
        {
            HoldSessionRequest request = new HoldSessionRequest();
            request.connectionId = Int32.Parse(sessionId);
            return Send(request);
        }

        public bool BuildSendUnHoldRequest(string sessionId)
        {
            UnholdSessionRequest request = new UnholdSessionRequest();
            request.connectionId = Int32.Parse(sessionId);
            return Send(request);
        }

        public bool BuildSendTransferRequest(string fromSessionId, string toSessionId)
        {
            TransferSessionRequest request = new TransferSessionRequest();
            request.connectionId = Int32.Parse(fromSessionId);
            // Both ids must parse; a bad second id throws after the first one parsed, and nothing
            // is sent.
            request.targetConnectionId = Int32.Parse(toSessionId);
            return Send(request);
        }

        public bool BuildSendDenyRequest(string sessionId, int denialCode)
        {
            DenySessionRequest request = new DenySessionRequest();
            request.connectionId = Int32.Parse(sessionId);
            request.denialCode = denialCode;
            return Send(request);
        }

        public bool BuildSendPressButtonRequest(string digits)
        {
            PressButtonRequest request = new PressButtonRequest();
            request.digits = digits;
            return Send(request);
        }

        public bool BuildSendCallSessionInfoListRequest()
        {
            return Send(new CallSessionInfoListRequest());
        }

        #endregion

        #region Conferences

        public bool BuildSendCreateConferenceRequest()
        {
            // Carries no conference id; the new id arrives in CreateConferenceResponse.
            return Send(new CreateConferenceRequest());
        }

        public bool BuildSendEndConferenceRequest(string conferenceId)
        {
            EndConferenceRequest request = new EndConferenceRequest();
            request.conferenceId = Int32.Parse(conferenceId);
            return Send(request);
        }

        public bool BuildSendMoveSessionToConferenceRequest(string sessionId, string conferenceId)
        {
            MoveSessionToConferenceRequest request = new MoveSessionToConferenceRequest();
            request.connectionId = Int32.Parse(sessionId);
            request.conferenceId = Int32.Parse(conferenceId);
            return Send(request);
        }

        public bool BuildSendDropParticipantRequest(string sessionId, string conferenceId)
        {
            DropParticipantRequest request = new DropParticipantRequest();
            request.connectionId = Int32.Parse(sessionId);
            request.conferenceId = Int32.Parse(conferenceId);
            return Send(request);
        }

        public bool BuildSendConferenceHoldRequest(string conferenceId)
        {
            ConferenceHoldRequest request = new ConferenceHoldRequest();
            request.conferenceId = Int32.Parse(conferenceId);
            return Send(request);
        }

        public bool BuildSendConferenceResumeRequest(string conferenceId)
        {
            ConferenceResumeRequest request = new ConferenceResumeRequest();
            request.conferenceId = Int32.Parse(conferenceId);
            return Send(request);
        }

        #endregion

        #region Audio

        public bool BuildGetAudioDevicesRequest()
        {
            // The only audio request whose send result is kept in a flag.
            IsGetAudioDeviceSent = Send(new GetAudioDevicesRequest());
            return IsGetAudioDeviceSent;
        }

        public bool BuildSetAudioDevicesRequest(Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices, bool ringerEnabled, bool ringerSecondarySpecified)
        {
            SetAudioDevicesRequest request = new SetAudioDevicesRequest();
            AudioDeviceInfo device;
            // A role missing from the dictionary, or mapped to null, leaves that device field null
            // in the request.
            if (audioDevices.TryGetValue(AudioInterface.Type.play, out device))
                request.playbackDevice = ToDeviceStatus(device);
            if (audioDevices.TryGetValue(AudioInterface.Type.record, out device))
                request.microphoneDevice = ToDeviceStatus(device);
            if (audioDevices.TryGetValue(AudioInterface.Type.alert, out device))
                request.ringerDevice = ToDeviceStatus(device);
            // The two ringer flags are always set, even when no ringer device was given.
            request.enableRingerDevice = ringerEnabled;
            request.enableRingViaSecondDevice = ringerSecondarySpecified;
            return Send(request);
        }

        public bool BuildSetDeviceVolumeRequest(string deviceType, string deviceName, int volume, string deviceGUID)
        {
            SetVolumeRequest request = new SetVolumeRequest();
            // An unknown name maps to UNDEFINED and is still sent. A null name throws
            // NullReferenceException before Send, because GetTypeFromName calls CompareTo on it.
            request.deviceType = AudioDeviceType.GetTypeFromName(deviceType);
            request.deviceName = deviceName;
            request.deviceGuid = deviceGUID;
            request.volume = volume;
            // mute stays false and the id is not recorded, so this request never counts as a
            // speaker mute or unmute.
            return Send(request);
        }

        public bool BuildGetDeviceVolumeRequest(string deviceType, string deviceName)
        {
            GetVolumeRequest request = new GetVolumeRequest();
            request.deviceType = AudioDeviceType.GetTypeFromName(deviceType);
            request.deviceName = deviceName;
            return Send(request);
        }

        /// <summary>
        /// The request id is kept so that the SetVolumeResponse can be told apart as the answer to
        /// a speaker mute or unmute. It is kept before sending, as the response can arrive before
        /// the send returns.
        /// </summary>
        public bool BuildMuteUnmuteSpeakerRequest(string deviceType, string deviceName, int volume, bool isMuteRequest)
        {
            SetVolumeRequest request = new SetVolumeRequest();
            request.deviceType = AudioDeviceType.GetTypeFromName(deviceType);
            request.deviceName = deviceName;
            request.volume = volume;
            request.mute = isMuteRequest;
            // Because the id is assigned here, Send keeps it, since Send numbers only requests
            // whose id is still 0.
            request.requestId = Interlocked.Increment(ref nextRequestId);
            // The id is recorded even when Send then fails, so MuteSpeakerRequestId can name a
            // request that never went out.
            if (isMuteRequest)
                muteSpeakerRequestId = request.requestId;
            else
                unMuteSpeakerRequestId = request.requestId;
            return Send(request);
        }

        public bool BuildSendMuteMicrophoneRquest()
        {
            return Send(new MuteMediaRequest());
        }

        public bool BuildSendUnmuteMicrophoneRequest()
        {
            return Send(new UnMuteMediaRequest());
        }

        #endregion

        #region Features

        /// <summary>
        /// Call forwarding: on with the destination, or off. forwardingOn is the state the engine
        /// last reported.
        /// </summary>
        public bool BuildSendASTFeatureInvocationRequest(string forwardNumber, ASTFeature feature, string forwardingOn, bool activate)
        {
            // forwardingOn is only logged; the new state comes from activate alone.
            Logger.UpdateLogFile(LOGTAG + "Call forwarding is " + forwardingOn + ", turning it " + (activate ? "on to " + forwardNumber : "off"));
            // The destination is sent only when turning forwarding on; turning it off sends a null
            // destination.
            return SendFeature(feature, activate, activate ? forwardNumber : null);
        }

        public bool BuildSendASTFeatureEC500Request(ASTFeature feature, string ec500On, bool activate)
        {
            Logger.UpdateLogFile(LOGTAG + "EC500 is " + ec500On + ", turning it " + (activate ? "on" : "off"));
            // EC500 and extend-call differ from forwarding only in never sending a destination.
            return SendFeature(feature, activate, null);
        }

        public bool BuildSendASTFeatureExtendCallRequest(ASTFeature feature, bool activate)
        {
            return SendFeature(feature, activate, null);
        }

        #endregion

        #region Video

        public bool BuildSendSetVideoWindowRequest(string localPanel, string remotePanel)
        {
            SetVideoWindowRequest request = new SetVideoWindowRequest();
            request.localWindow = localPanel;
            request.remoteWindow = remotePanel;
            // The panel strings are passed as given; nothing here checks or parses them.
            return Send(request);
        }

        public bool BuildSendSetCameraAcquireModeRequest(bool acquireCamera)
        {
            SetCameraAcquireModeRequest request = new SetCameraAcquireModeRequest();
            request.acquireCameraMode = acquireCamera;
            return Send(request);
        }

        public bool BuildSendSessionMediaActionRequest(string action, string mediaType, string connectionId)
        {
            SessionMediaActionRequest request = new SessionMediaActionRequest();
            request.action = MediaAction.GetTypeFromName(action);
            // Unknown media names become MediaType.UNDEFINED and are still sent; connectionId is
            // parsed next and can throw before Send.
            request.mediaType = MediaType.GetTypeFromName(mediaType);
            request.connectionId = Int32.Parse(connectionId);
            return Send(request);
        }

        public bool BuildSendGetVideoCameraInfoRequest()
        {
            return Send(new GetVideoCameraInfoRequest());
        }

        #endregion

        /// <summary>
        /// Shared by both settings builders; the parameter array is passed on as is, null included.
        /// </summary>
        private bool SendSettings(Parameter[] parameters)
        {
            SetSettingsRequest request = new SetSettingsRequest();
            request.data = parameters;
            return Send(request);
        }

        /// <summary>
        /// A feature the engine never listed cannot be invoked.
        /// </summary>
        private bool SendFeature(ASTFeature feature, bool activate, string destination)
        {
            if (feature == null)
            {
                // A null feature is logged and returns false without drawing a request id.
                Logger.UpdateLogFile(LOGTAG + "Feature not offered by the engine");
                return false;
            }
            ASTFeatureInvocationRequest request = new ASTFeatureInvocationRequest();
            // Only fnu is copied from the reported feature; its label, state and type are not
            // sent.
            request.fnu = feature.fnu;
            // The state goes out as "on" or "off", the same words ASTFeature.state carries.
            request.state = activate ? "on" : "off";
            request.destination = destination;
            return Send(request);
        }

        private static DeviceStatus ToDeviceStatus(AudioDeviceInfo device)
        {
            // A null device yields a null DeviceStatus, so BuildSetAudioDevicesRequest can pass
            // dictionary values straight through.
            if (device == null)
                return null;
            DeviceStatus status = new DeviceStatus();
            status.type = device.Type;
            status.guid = device.Guid;
            status.name = device.Name;
            status.state = device.State;
            status.preferred = device.Preferred;
            status.volume = device.Volume;
            status.volumeSpecified = device.VolumeSpecified;
            status.available = device.Available;
            return status;
        }

        /// <summary>
        /// Gives the request the client id and, unless it has one, a new request id and sends it;
        /// false when the socket is not open or the send fails.
        /// </summary>
        private bool Send(BaseRequest request)
        {
            // The client id is overwritten every time, so a request cannot keep a client id of its
            // own.
            request.clientId = clientId;
            // A request built with an id, as in BuildMuteUnmuteSpeakerRequest, keeps it; every
            // other request gets the next counter value, taken outside the lock.
            if (request.requestId == 0)
                request.requestId = Interlocked.Increment(ref nextRequestId);
            try
            {
                lock (sendLock)
                {
                    // Ids are drawn before the lock, so two threads can send 8 before 7;
                    // lastRequestId follows the order of sending, not of numbering.
                    lastRequestId = request.requestId;
                    Logger.UpdateLogFile(LOGTAG + "SENDING: " + request.GetType().Name + " requestId=" + request.requestId);
                    // The whole message text, as BaseMessage.ToString writes it, is encoded as
                    // UTF-8 and handed over in one call.
                    if (!commManager.SendMessage(Encoding.UTF8.GetBytes(request.ToString())))
                    {
                        Logger.UpdateLogFile(LOGTAG + "Not connected, " + request.GetType().Name + " not sent");
                        // Returning here leaves the lock block, which releases the lock before the
                        // caller sees false.
                        return false;
                    }
                }
                return true;
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is rethrown. Any other exception from serializing or sending is
                // logged with its details and reported as false.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "Sending " + request.GetType().Name + " failed: " + ex.Message, ex);
                return false;
            }
        }
    }
}
