// Stand-in for the OneX engine (onexcengine.exe), the softphone engine that OneXSparkXMLProvider
// starts and drives over SparkXML, and for the call server behind it. It listens on 127.0.0.1,
// takes NUL-terminated XML requests (root element = message name, one child element per field)
// and answers them as the provider's SparkXMLEventHandler expects: the handshake (register,
// settings, audio devices, login against its user list), calls made and rung, hold, retrieve,
// end, deny, dial pad digits, transfer, conferences (created, joined, held, resumed, a participant
// dropped, ended), microphone mute, device choice, volume and speaker mute, and the extension's
// feature buttons (EC500, extend call); any other request is answered with a failure status. Video is reported as not licensed. It sends ASCII only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OneXEngine
{
    public class OneXEngineServer : IDisposable
    {
        private class Call
        {
            public string State; // ringing, talking, held
        }

        private class AudioDevice
        {
            public string Kind; // playback, microphone
            public string Name;
            public bool Preferred;
            public int Volume = 75;
            public bool Muted;
        }

        private const string VideoLicensed = "VideoLicensed";

        private readonly TcpListener listener;
        private readonly object sendLock = new object();
        private readonly Dictionary<string, XElement> settings = new Dictionary<string, XElement>();
        private readonly Dictionary<int, Call> calls = new Dictionary<int, Call>();
        private readonly StringBuilder receivedDigits = new StringBuilder();
        private readonly List<AudioDevice> devices = new List<AudioDevice>
        {
            new AudioDevice { Kind = "playback", Name = "Speakers", Preferred = true },
            new AudioDevice { Kind = "playback", Name = "Headset" },
            new AudioDevice { Kind = "microphone", Name = "Microphone", Preferred = true }
        };
        /// <summary>The conferences by id, each with the calls moved into it.</summary>
        private readonly Dictionary<int, List<int>> conferences = new Dictionary<int, List<int>>();
        private readonly List<int> extendedCalls = new List<int>();
        private bool enableRingerDevice;
        private bool enableRingViaSecondDevice;
        private Socket client;
        private int clientId;
        private int nextClientId;
        private int nextConnectionId = 100;
        private bool registered;
        private string loggedInUser;
        private volatile bool stopped;

        public OneXEngineServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            Users = new Dictionary<string, string>();
            Features = new Dictionary<string, string>();
            SetSetting("SipUserAccount", string.Empty);
            SetSetting("SipUserPassword", string.Empty);
            SetSetting("SipProxyServerList", string.Empty);
            // No video licence here: video stays off and VideoLicensed says so, whatever it is told.
            SetSetting(VideoLicensed, "0");
            SetSetting("EnableVideo", "0");
            SetSetting("UserEnableVideo", "0");
            SetSetting("EnableH263", "1");
            SetSetting("EnableH2631998", "1");
            SetSetting("EnableH264", "1");
            SetSetting("UserSessionMaxBitRate", "768");
        }

        /// <summary>The call server's users: extension to password.</summary>
        public Dictionary<string, string> Users { get; private set; }

        /// <summary>The extension's feature buttons (ec500, extnd-call, ...): name to state, on or off.</summary>
        public Dictionary<string, string> Features { get; private set; }

        /// <summary>The calls extended to the user's mobile phone (extend call), by connection id.</summary>
        public int[] ExtendedCalls
        {
            get { lock (extendedCalls) { return extendedCalls.ToArray(); } }
        }

        /// <summary>The dial pad digits received on calls, in order.</summary>
        public string ReceivedDigits
        {
            get { lock (receivedDigits) { return receivedDigits.ToString(); } }
        }

        /// <summary>Raised after a ShutdownRequest has been answered.</summary>
        public event EventHandler ShutdownRequested;

        /// <summary>Raised when a setting changes through SetSettingsRequest.</summary>
        public event EventHandler SettingsChanged;

        public void SetSetting(string name, string value)
        {
            lock (settings)
            {
                settings[name] = new XElement("value", new XElement("stringValue", name == VideoLicensed ? "0" : value));
            }
        }

        public IDictionary<string, string> GetSettings()
        {
            lock (settings)
            {
                return settings.Keys.ToDictionary(name => name, name => settings[name].Elements().Select(e => e.Value).FirstOrDefault());
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "OneXEngine accept" }.Start();
        }

        public void Stop()
        {
            stopped = true;
            listener.Stop();
            Socket current = client;
            if (current != null)
            {
                current.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Rings the user, who must be the one logged in, with a call from remoteAddress; returns
        /// its connection id.
        /// </summary>
        public int RingUser(string user, string remoteAddress, string remoteUserName)
        {
            if (!registered || user != loggedInUser)
            {
                throw new ArgumentException("not logged in: " + user);
            }
            int connectionId;
            lock (calls)
            {
                connectionId = nextConnectionId++;
                calls[connectionId] = new Call { State = "ringing" };
            }
            Send(new XElement("IncomingSessionEvent",
                new XElement("connectionId", connectionId),
                new XElement("remoteAddress", remoteAddress),
                new XElement("remoteUserName", remoteUserName)));
            return connectionId;
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                Socket accepted;
                try
                {
                    accepted = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                // One add-in at a time: a new connection replaces the old one.
                Socket old = client;
                client = accepted;
                clientId = 0;
                if (old != null)
                {
                    old.Close();
                }
                new Thread(() => ReadLoop(accepted)) { IsBackground = true, Name = "OneXEngine read" }.Start();
            }
        }

        private void ReadLoop(Socket socket)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            pending.Add(buffer[i]);
                            continue;
                        }
                        string xml = Encoding.UTF8.GetString(pending.ToArray()).Trim();
                        pending.Clear();
                        if (xml.Length > 0)
                        {
                            Handle(XElement.Parse(xml));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!stopped)
                {
                    Console.Error.WriteLine("OneXEngine: connection ended: " + ex.Message);
                }
            }
            if (client == socket)
            {
                registered = false;
            }
            socket.Close();
        }

        private void Handle(XElement request)
        {
            string name = request.Name.LocalName;
            string responseName = name.EndsWith("Request") ? name.Substring(0, name.Length - "Request".Length) + "Response" : null;
            if (responseName == null)
            {
                return;
            }
            int requestId = IntOf(request, "requestId");

            if (name == "RegisterApplicationRequest")
            {
                clientId = Interlocked.Increment(ref nextClientId);
                Send(Response(responseName, requestId, 0, null, new XElement("clientId", clientId)));
                return;
            }
            if (clientId == 0 || IntOf(request, "clientId") != clientId)
            {
                Send(Response(responseName, requestId, 1, "unknown client"));
                return;
            }

            switch (name)
            {
                case "GetSettingsRequest":
                    GetSettings(request, requestId);
                    break;
                case "SetSettingsRequest":
                    SetSettings(request, requestId);
                    break;
                case "GetAudioDevicesRequest":
                    GetAudioDevices(requestId);
                    break;
                case "LoginRequest":
                    Login(request, requestId);
                    break;
                case "LogoffRequest":
                    registered = false;
                    Send(Response(responseName, requestId, 0, null));
                    Send(new XElement("LoginStatusEvent", new XElement("registered", "false"), new XElement("statusCode", 0)));
                    break;
                case "ShutdownRequest":
                    registered = false;
                    Send(Response(responseName, requestId, 0, null));
                    if (ShutdownRequested != null)
                    {
                        ShutdownRequested(this, EventArgs.Empty);
                    }
                    break;
                case "GetEndpointInfoRequest":
                    Send(Response(responseName, requestId, 0, null,
                        new XElement("data", new XElement("registered", registered ? "true" : "false"))));
                    break;
                case "CreateSessionRequest":
                    MakeCall(request, requestId);
                    break;
                case "PressButtonRequest":
                    PressButton(request, requestId);
                    break;
                case "AcceptSessionRequest":
                case "HoldSessionRequest":
                case "UnholdSessionRequest":
                case "EndSessionRequest":
                case "DenySessionRequest":
                    CallAction(name, responseName, request, requestId);
                    break;
                case "SetAudioDevicesRequest":
                    SetAudioDevices(request, requestId);
                    break;
                case "SetVolumeRequest":
                case "GetVolumeRequest":
                    Volume(name, responseName, request, requestId);
                    break;
                case "MuteMediaRequest":
                case "UnMuteMediaRequest":
                    MuteMicrophone(responseName, requestId, name == "MuteMediaRequest");
                    break;
                case "TransferSessionRequest":
                    Transfer(request, requestId);
                    break;
                case "CreateConferenceRequest":
                    CreateConference(requestId);
                    break;
                case "MoveSessionToConferenceRequest":
                    MoveToConference(request, requestId);
                    break;
                case "ConferenceHoldRequest":
                case "ConferenceResumeRequest":
                case "EndConferenceRequest":
                    ConferenceAction(name, responseName, request, requestId);
                    break;
                case "DropParticipantRequest":
                    DropParticipant(request, requestId);
                    break;
                case "ASTFeatureInvocationRequest":
                    InvokeFeature(responseName, request, requestId);
                    break;
                default:
                    Send(Response(responseName, requestId, 1, "not served by the stand-in"));
                    break;
            }
        }

        private void GetSettings(XElement request, int requestId)
        {
            List<string> names = request.Elements("name").Select(e => e.Value).ToList();
            List<XElement> data = new List<XElement>();
            lock (settings)
            {
                foreach (KeyValuePair<string, XElement> setting in settings)
                {
                    if (names.Count == 0 || names.Contains(setting.Key))
                    {
                        data.Add(new XElement("data", new XElement("name", setting.Key), new XElement(setting.Value)));
                    }
                }
            }
            Send(Response("GetSettingsResponse", requestId, 0, null, data.ToArray()));
        }

        private void SetSettings(XElement request, int requestId)
        {
            lock (settings)
            {
                foreach (XElement data in request.Elements("data"))
                {
                    string name = (string)data.Element("name");
                    XElement value = data.Element("value") ?? new XElement("value");
                    if (name != VideoLicensed)
                    {
                        settings[name] = new XElement(value);
                    }
                }
            }
            Send(Response("SetSettingsResponse", requestId, 0, null));
            if (SettingsChanged != null)
            {
                SettingsChanged(this, EventArgs.Empty);
            }
        }

        private void GetAudioDevices(int requestId)
        {
            lock (devices)
            {
                Send(Response("GetAudioDevicesResponse", requestId, 0, null,
                    devices.Select(d => new XElement(d.Kind + "List",
                        new XElement("type", d.Kind),
                        new XElement("guid", "{" + d.Kind + "-" + d.Name + "}"),
                        new XElement("name", d.Name),
                        new XElement("state", "active"),
                        new XElement("preferred", d.Preferred ? "true" : "false"),
                        new XElement("volume", d.Volume),
                        new XElement("available", "true"))).ToArray()
                    .Concat(new[]
                    {
                        new XElement("enableRingerDevice", enableRingerDevice ? "true" : "false"),
                        new XElement("enableRingViaSecondDevice", enableRingViaSecondDevice ? "true" : "false")
                    }).ToArray()));
            }
        }

        /// <summary>
        /// The chosen devices must be ones GetAudioDevicesResponse offers (the ringer a playback
        /// device); each becomes the preferred one of its kind.
        /// </summary>
        private void SetAudioDevices(XElement request, int requestId)
        {
            lock (devices)
            {
                AudioDevice playback = null, microphone = null, ringer = null;
                bool known = FindDevice(request.Element("playbackDevice"), "playback", out playback)
                    && FindDevice(request.Element("microphoneDevice"), "microphone", out microphone)
                    && FindDevice(request.Element("ringerDevice"), "playback", out ringer);
                if (known)
                {
                    foreach (AudioDevice chosen in new[] { playback, microphone }.Where(d => d != null))
                    {
                        devices.Where(d => d.Kind == chosen.Kind).ToList().ForEach(d => d.Preferred = d == chosen);
                    }
                    enableRingerDevice = (string)request.Element("enableRingerDevice") == "true";
                    enableRingViaSecondDevice = (string)request.Element("enableRingViaSecondDevice") == "true";
                }
                Send(Response("SetAudioDevicesResponse", requestId, known ? 0 : 1, known ? null : "unknown audio device"));
            }
        }

        /// <summary>
        /// True when the element is absent (device null) or names a device of that kind.
        /// </summary>
        private bool FindDevice(XElement element, string kind, out AudioDevice device)
        {
            device = element == null ? null : devices.FirstOrDefault(d => d.Kind == kind && d.Name == (string)element.Element("name"));
            return element == null || device != null;
        }

        /// <summary>
        /// A device's volume: a ringer is a playback device. A mute keeps the volume for the
        /// unmute and reads as 0 meanwhile; an unmute sets the volume it carries.
        /// </summary>
        private void Volume(string name, string responseName, XElement request, int requestId)
        {
            string type = (string)request.Element("deviceType");
            lock (devices)
            {
                AudioDevice device = devices.FirstOrDefault(d => d.Name == (string)request.Element("deviceName")
                    && d.Kind == (type == "ringer" ? "playback" : type));
                if (device == null)
                {
                    Send(Response(responseName, requestId, 1, "unknown audio device"));
                }
                else if (name == "GetVolumeRequest")
                {
                    Send(Response(responseName, requestId, 0, null,
                        new XElement("deviceType", type), new XElement("volume", device.Muted ? 0 : device.Volume)));
                }
                else
                {
                    device.Muted = (string)request.Element("mute") == "true";
                    if (!device.Muted)
                    {
                        device.Volume = IntOf(request, "volume");
                    }
                    Send(Response(responseName, requestId, 0, null));
                }
            }
        }

        /// <summary>
        /// Mutes or unmutes the microphone of the call in progress: the mute state event comes
        /// before the response.
        /// </summary>
        private void MuteMicrophone(string responseName, int requestId, bool mute)
        {
            int talking = TalkingCall();
            if (talking == -1)
            {
                Send(Response(responseName, requestId, 1, "no active call"));
                return;
            }
            Send(new XElement("MuteStateEvent", new XElement("connectionId", talking), new XElement("audioMuted", mute ? "true" : "false")));
            Send(Response(responseName, requestId, 0, null));
        }

        /// <summary>
        /// Connects the far end of one call to the far end of the other: both leave the user.
        /// </summary>
        private void Transfer(XElement request, int requestId)
        {
            int from = IntOf(request, "connectionId");
            int to = IntOf(request, "targetConnectionId");
            bool connected;
            lock (calls)
            {
                connected = from != to && new[] { from, to }.All(id => calls.ContainsKey(id) && calls[id].State != "ringing");
            }
            Send(Response("TransferSessionResponse", requestId, connected ? 0 : 1, connected ? null : "call not found",
                new XElement("connectionId", from)));
            if (connected)
            {
                EndCall(from);
                EndCall(to);
            }
        }

        private void CreateConference(int requestId)
        {
            if (!registered)
            {
                Send(Response("CreateConferenceResponse", requestId, 1, "not logged in"));
                return;
            }
            int conferenceId;
            lock (calls)
            {
                conferenceId = nextConnectionId++;
                conferences[conferenceId] = new List<int>();
            }
            Send(Response("CreateConferenceResponse", requestId, 0, null, new XElement("conferenceId", conferenceId)));
            Send(new XElement("ConferenceCreatedEvent", new XElement("conferenceId", conferenceId)));
        }

        private void MoveToConference(XElement request, int requestId)
        {
            int connectionId = IntOf(request, "connectionId");
            int conferenceId = IntOf(request, "conferenceId");
            bool moved;
            lock (calls)
            {
                moved = conferences.ContainsKey(conferenceId) && calls.ContainsKey(connectionId) && calls[connectionId].State != "ringing";
                if (moved && !conferences[conferenceId].Contains(connectionId))
                {
                    conferences[conferenceId].Add(connectionId);
                }
            }
            Send(Response("MoveSessionToConferenceResponse", requestId, moved ? 0 : 1, moved ? null : "call or conference not found",
                new XElement("connectionId", connectionId), new XElement("conferenceId", conferenceId)));
        }

        /// <summary>
        /// Holds the calls of a conference (all talking), resumes them (all held), or ends the
        /// conference and its calls.
        /// </summary>
        private void ConferenceAction(string name, string responseName, XElement request, int requestId)
        {
            int conferenceId = IntOf(request, "conferenceId");
            string needed = name == "ConferenceHoldRequest" ? "talking" : name == "ConferenceResumeRequest" ? "held" : null;
            List<int> members;
            bool done;
            lock (calls)
            {
                done = conferences.TryGetValue(conferenceId, out members)
                    && (needed == null || (members.Count > 0 && members.All(id => calls[id].State == needed)));
                if (done && needed != null)
                {
                    members.ForEach(id => calls[id].State = needed == "talking" ? "held" : "talking");
                }
                else if (done)
                {
                    conferences.Remove(conferenceId);
                }
            }
            XElement id = new XElement("conferenceId", conferenceId);
            Send(Response(responseName, requestId, done ? 0 : 1, done ? null : "conference not found", id));
            if (!done)
            {
                return;
            }
            if (needed == null)
            {
                members.ForEach(EndCall);
            }
            Send(new XElement(needed == "talking" ? "ConferenceHeldEvent" : needed == "held" ? "ConferenceResumedEvent" : "ConferenceEndedEvent", id));
        }

        /// <summary>
        /// A participant dropped from a conference: that call ends.
        /// </summary>
        private void DropParticipant(XElement request, int requestId)
        {
            int connectionId = IntOf(request, "connectionId");
            int conferenceId = IntOf(request, "conferenceId");
            bool member;
            lock (calls)
            {
                member = conferences.ContainsKey(conferenceId) && conferences[conferenceId].Contains(connectionId);
            }
            Send(Response("DropParticipantResponse", requestId, member ? 0 : 1, member ? null : "not in the conference",
                new XElement("connectionId", connectionId), new XElement("conferenceId", conferenceId)));
            if (member)
            {
                EndCall(connectionId);
            }
        }

        /// <summary>
        /// Turns a feature button of the extension on or off and lists the buttons again; extend
        /// call instead sends the call in progress to the user's mobile phone.
        /// </summary>
        private void InvokeFeature(string responseName, XElement request, int requestId)
        {
            string feature = (string)request.Element("fnu") ?? string.Empty;
            string state = (string)request.Element("state");
            int talking = TalkingCall();
            bool extend = feature == "extnd-call";
            if (!registered || !Features.ContainsKey(feature) || (state != "on" && state != "off") || (extend && talking == -1))
            {
                Send(Response(responseName, requestId, 1, "feature not available"));
                return;
            }
            if (extend)
            {
                lock (extendedCalls)
                {
                    extendedCalls.Add(talking);
                }
            }
            else
            {
                Features[feature] = state;
            }
            Send(Response(responseName, requestId, 0, null));
            if (!extend)
            {
                SendFeatures();
            }
        }

        private void SendFeatures()
        {
            if (Features.Count > 0)
            {
                Send(new XElement("ASTFeaturesListEvent", new XElement("list",
                    Features.Select(f => new XElement("feature",
                        new XElement("fnu", f.Key), new XElement("label", f.Key), new XElement("state", f.Value))))));
            }
        }

        /// <summary>
        /// 0 when the extension is a user of the call server and the password is its own, else 39.
        /// </summary>
        private void Login(XElement request, int requestId)
        {
            string account = (string)request.Element("userAccount") ?? string.Empty;
            string password = (string)request.Element("password") ?? string.Empty;
            string expected;
            if (!Users.TryGetValue(account, out expected) || expected != password)
            {
                Send(Response("LoginResponse", requestId, 39, "invalid credentials"));
                return;
            }
            registered = true;
            loggedInUser = account;
            Send(Response("LoginResponse", requestId, 0, null));
            Send(new XElement("LoginStatusEvent", new XElement("registered", "true"), new XElement("statusCode", 0)));
            SendFeatures();
        }

        /// <summary>
        /// The far end answers at once: created, then established.
        /// </summary>
        private void MakeCall(XElement request, int requestId)
        {
            string remoteAddress = (string)request.Element("remoteAddress");
            if (!registered || string.IsNullOrEmpty(remoteAddress))
            {
                Send(Response("CreateSessionResponse", requestId, 1, registered ? "no number" : "not logged in"));
                return;
            }
            int connectionId;
            lock (calls)
            {
                connectionId = nextConnectionId++;
                calls[connectionId] = new Call { State = "talking" };
            }
            Send(Response("CreateSessionResponse", requestId, 0, null,
                new XElement("connectionId", connectionId), new XElement("remoteAddress", remoteAddress)));
            Send(new XElement("SessionCreatedEvent", new XElement("connectionId", connectionId), new XElement("remoteAddress", remoteAddress)));
            Send(new XElement("EstablishedEvent", new XElement("connectionId", connectionId)));
        }

        private void PressButton(XElement request, int requestId)
        {
            if (TalkingCall() == -1)
            {
                Send(Response("PressButtonResponse", requestId, 1, "no active call"));
                return;
            }
            lock (receivedDigits)
            {
                receivedDigits.Append((string)request.Element("digits"));
            }
            Send(Response("PressButtonResponse", requestId, 0, null));
        }

        private void CallAction(string name, string responseName, XElement request, int requestId)
        {
            int connectionId = IntOf(request, "connectionId");
            Call call;
            lock (calls)
            {
                calls.TryGetValue(connectionId, out call);
            }
            XElement id = new XElement("connectionId", connectionId);
            string needed = name == "AcceptSessionRequest" || name == "DenySessionRequest" ? "ringing"
                : name == "HoldSessionRequest" ? "talking"
                : name == "UnholdSessionRequest" ? "held" : null;
            if (call == null || (needed != null && call.State != needed))
            {
                Send(Response(responseName, requestId, 1, "call not found", id));
                return;
            }
            Send(Response(responseName, requestId, 0, null, id));
            switch (name)
            {
                case "AcceptSessionRequest":
                    call.State = "talking";
                    Send(new XElement("EstablishedEvent", new XElement(id)));
                    break;
                case "HoldSessionRequest":
                    call.State = "held";
                    Send(new XElement("HeldEvent", new XElement(id)));
                    break;
                case "UnholdSessionRequest":
                    call.State = "talking";
                    Send(new XElement("UnheldEvent", new XElement(id)));
                    Send(new XElement("EstablishedEvent", new XElement(id)));
                    break;
                case "DenySessionRequest":
                    int denialCode = IntOf(request, "denialCode");
                    Send(new XElement("SessionDeniedEvent", new XElement(id), new XElement("denialCode", denialCode)));
                    // Code 0 only ignores the call here: it goes on ringing elsewhere.
                    if (denialCode != 0)
                    {
                        EndCall(connectionId);
                    }
                    break;
                case "EndSessionRequest":
                    EndCall(connectionId);
                    break;
            }
        }

        /// <summary>The connection id of a call in progress, or -1.</summary>
        private int TalkingCall()
        {
            lock (calls)
            {
                return calls.Where(call => call.Value.State == "talking").Select(call => call.Key).DefaultIfEmpty(-1).First();
            }
        }

        private void EndCall(int connectionId)
        {
            lock (calls)
            {
                calls.Remove(connectionId);
                foreach (List<int> members in conferences.Values)
                {
                    members.Remove(connectionId);
                }
            }
            Send(new XElement("SessionEndedEvent", new XElement("connectionId", connectionId)));
        }

        private static XElement Response(string name, int requestId, int statusCode, string reason, params XElement[] fields)
        {
            XElement response = new XElement(name, new XElement("requestId", requestId), new XElement("statusCode", statusCode));
            if (reason != null)
            {
                response.Add(new XElement("reason", reason));
            }
            response.Add(fields);
            return response;
        }

        private static int IntOf(XElement message, string name)
        {
            int value;
            return Int32.TryParse((string)message.Element(name), out value) ? value : -1;
        }

        /// <summary>
        /// Sends one message and its NUL. Characters outside ASCII go as character references,
        /// since the add-in decodes each chunk it receives on its own.
        /// </summary>
        private void Send(XElement message)
        {
            StringBuilder text = new StringBuilder();
            string xml = message.ToString(SaveOptions.DisableFormatting);
            for (int i = 0; i < xml.Length; i++)
            {
                if (xml[i] < 128)
                {
                    text.Append(xml[i]);
                }
                else
                {
                    int codePoint = char.IsSurrogatePair(xml, i) ? char.ConvertToUtf32(xml[i], xml[++i]) : xml[i];
                    text.Append("&#").Append(codePoint).Append(';');
                }
            }
            text.Append('\0');
            byte[] bytes = Encoding.ASCII.GetBytes(text.ToString());
            lock (sendLock)
            {
                Socket current = client;
                if (current != null)
                {
                    try
                    {
                        current.Send(bytes);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("OneXEngine: send failed: " + ex.Message);
                    }
                }
            }
        }
    }
}
