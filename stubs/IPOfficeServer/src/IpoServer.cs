// Stand-in for the IP Office server that DesktopIntegrationAdapter (TalriLix.cs,
// WebSocketService.cs) logs in to and drives: HTTP under /inyama/service with the ClientSessionId
// header and XML bodies, and the event channel, a WebSocket at the login's subscriptionUrl that
// carries one XML document per message. It serves what the adapter sends: login (user and
// password checked), heartbeat, logout, make call (originated, delivered, established), proxy make
// call (the user's extension is rung from the target), answer, hold, retrieve, alternate,
// consultation, clear, DTMF, single-step transfer, deflect, transfer, park and pickup, recording,
// conference (lock, drop a participant, clear), microphone mute, forwarding, do not disturb, device
// snapshot, voicemail (snapshot, play and its controls, delete), call log, directory (users and
// personal contacts and groups, Outlook upload, photos), presence, IMs, and the switch going out of
// service and back.
// Users and what each keeps (forwards, presence, DND, voicemail box, call log, personal entries,
// photo), calls and parked calls live in memory. A called number that is not a user here answers
// after AnswerDelayMs; RingUser rings a user from outside, LeaveVoiceMail leaves a message.
namespace IPOfficeServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using DesktopIntegration.Adapter;

    public class IpoServer : IDisposable
    {
        private const string ServicePath = "/inyama/service";
        private static readonly XNamespace Csta = "http://www.ecma-international.org/standards/ecma-323/csta/ed4";
        private static readonly XNamespace OpenApi = "http://openapi.common.galdevia.com/";
        // The presence messages use the namespace the adapter's presence classes declare.
        private static readonly XNamespace PresenceApi = ((XmlRootAttribute)Attribute.GetCustomAttribute(typeof(presenceStates), typeof(XmlRootAttribute))).Namespace;
        private static readonly string[] ForwardingTypes = { "forwardImmediate", "forwardBusy", "forwardNoAns" };

        private readonly object sync = new object();
        private readonly TcpListener listener;
        private readonly Dictionary<string, User> usersByName = new Dictionary<string, User>();
        private readonly Dictionary<string, Session> sessionsById = new Dictionary<string, Session>();
        private readonly Dictionary<string, Call> callsById = new Dictionary<string, Call>();
        private readonly Dictionary<string, string> parkedCallsBySlot = new Dictionary<string, string>();
        private readonly List<Timer> answerTimers = new List<Timer>();
        private volatile bool running;
        private int nextId = 1000;

        public IpoServer(int port)
        {
            Port = port;
            listener = new TcpListener(IPAddress.Loopback, port);
            AnswerDelayMs = 300;
        }

        public int Port { get; private set; }

        /// <summary>How long a called number that is not a user here alerts before it answers.</summary>
        public int AnswerDelayMs { get; set; }

        public void AddUser(string name, string password, string extension)
        {
            lock (sync)
            {
                usersByName[name] = new User { Name = name, Password = password, Extension = extension };
            }
        }

        public void Start()
        {
            listener.Start();
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "IpoServer" }.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
            lock (sync)
            {
                foreach (Timer timer in answerTimers)
                {
                    timer.Dispose();
                }
                answerTimers.Clear();
                foreach (Session session in sessionsById.Values)
                {
                    session.Channels.ForEach(c => c.Close());
                }
                sessionsById.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Rings the user's extension from an outside number; gives the call id.</summary>
        public string RingUser(string extension, string from)
        {
            lock (sync)
            {
                return Ring(extension, from);
            }
        }

        /// <summary>Leaves a message from the number in the voicemail box of the extension.</summary>
        public void LeaveVoiceMail(string extension, string from)
        {
            lock (sync)
            {
                User user = UserByExtension(extension);
                if (user == null)
                {
                    throw new ArgumentException("no such extension: " + extension);
                }
                VoiceMessage message = new VoiceMessage { Id = nextId++, From = from };
                user.VoiceMail.Add(message);
                SendToUser(user, CstaElement("AVMNewMessageEvent", MessageElement(message)));
            }
        }

        /// <summary>Gives the user the photo the directory serves for them; every session is told.</summary>
        public void SetPhoto(string name, string contentType, byte[] data)
        {
            lock (sync)
            {
                if (!usersByName.ContainsKey(name))
                {
                    throw new ArgumentException("no such user: " + name);
                }
                usersByName[name].Photo = data;
                usersByName[name].PhotoType = contentType;
                SendToAll(Prefixed(OpenApi, "ns2", "PhotoChangedEvent", new XElement("jid", name)));
            }
        }

        /// <summary>Where playing the message of the extension's box was last moved to (0: its start).</summary>
        public int PlayPosition(string extension, long messageId)
        {
            lock (sync)
            {
                return UserByExtension(extension).VoiceMail.First(m => m.Id == messageId).Position;
            }
        }

        /// <summary>The DTMF digits sent on the call so far.</summary>
        public string DigitsSent(string callId)
        {
            lock (sync)
            {
                Call call;
                return callsById.TryGetValue(callId, out call) ? call.Digits : null;
            }
        }

        /// <summary>The devices in the call now (empty once it has ended).</summary>
        public string[] Parties(string callId)
        {
            lock (sync)
            {
                Call call;
                return callsById.TryGetValue(callId, out call) ? call.Parties.Select(p => p.Device).ToArray() : new string[0];
            }
        }

        /// <summary>
        /// The IP Office switch behind this server goes out of service or comes back: every
        /// logged-in session is told on its event channel.
        /// </summary>
        public void SetSwitchInService(bool inService)
        {
            lock (sync)
            {
                SendToAll(CstaElement(inService ? "BackInServiceEvent" : "OutOfServiceEvent"));
            }
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                client.NoDelay = true;
                new Thread(() => Handle(new HttpConnection(client))) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpConnection connection)
        {
            try
            {
                if (!connection.ReadRequest())
                {
                    connection.Close();
                    return;
                }
                if (connection.IsWebSocketRequest)
                {
                    OpenChannel(connection);
                    return;
                }
                Reply reply;
                lock (sync)
                {
                    reply = Dispatch(connection);
                }
                if (reply.Data != null)
                {
                    connection.Respond(reply.Status, reply.Reason, reply.ContentType, reply.Data, true);
                    return;
                }
                connection.Respond(reply.Status, reply.Reason, reply.Body == null ? null : new XDeclaration("1.0", "UTF-8", "yes") + reply.Body);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("IpoServer: " + ex);
                connection.Respond(500, "Internal Server Error", ErrorDocument("SERVER_PROBLEM", ex.Message));
            }
        }

        private Reply Dispatch(HttpConnection request)
        {
            if (!request.Path.StartsWith(ServicePath, StringComparison.Ordinal))
            {
                return new Reply(404, "Not Found", null);
            }
            string route = request.Method + " " + request.Path.Substring(ServicePath.Length).ToLowerInvariant();
            XElement body = string.IsNullOrEmpty(request.Body) ? null : XElement.Parse(request.Body);
            if (route == "POST /session")
            {
                return Login(body);
            }
            Session session;
            if (!sessionsById.TryGetValue(request.Header("ClientSessionId"), out session))
            {
                return new Reply(401, "Unauthorized", ErrorDocument("SESSION_ERROR", "No such session"));
            }
            User user = session.User;
            switch (route)
            {
                case "POST /session/heartbeat":
                case "DELETE /subscription":
                    return Ok();
                case "DELETE /session":
                    sessionsById.Remove(session.Id);
                    session.Channels.ForEach(c => c.CloseWebSocket());
                    return Ok();
                case "POST /callcontrol/makecall":
                    return MakeCall(user, Value(body, "calledDirectoryNumber"));
                case "POST /callcontrol/proxymakecall":
                    Ring(Value(body, "calledDirectoryNumber"), Value(body, "callingDevice"));
                    return Ok();
                case "POST /callcontrol/answercall":
                    return ChangeOwnParty(user, CallId(body, "callToBeAnswered"), "alerting", "connected", "EstablishedEvent", "establishedConnection", true);
                case "POST /callcontrol/holdcall":
                    return ChangeOwnParty(user, CallId(body, "callToBeHeld"), "connected", "hold", "HeldEvent", "heldConnection", false);
                case "POST /callcontrol/retrievecall":
                    return ChangeOwnParty(user, CallId(body, "callToBeRetrieved"), "hold", "connected", "RetrievedEvent", "retrievedConnection", false);
                case "POST /callcontrol/alternatecall":
                    return Then(ChangeOwnParty(user, CallId(body, "activeCall"), "connected", "hold", "HeldEvent", "heldConnection", false),
                        () => ChangeOwnParty(user, CallId(body, "heldCall"), "hold", "connected", "RetrievedEvent", "retrievedConnection", false));
                case "POST /callcontrol/consultationcall":
                    return Then(ChangeOwnParty(user, CallId(body, "existingCall"), "connected", "hold", "HeldEvent", "heldConnection", false),
                        () => MakeCall(user, Value(body, "consultedDevice")));
                case "POST /callcontrol/clearconnection":
                    // Dropping a conference participant names its device, and the conference call in the correlator data.
                    return Value(body, "reason") == "conference"
                        ? DropParticipant(Hex(Value(body, "correlatorData")), CallId(body, "connectionToBeCleared"))
                        : ClearConnection(user, CallId(body, "connectionToBeCleared"));
                case "POST /callcontrol/clearcall":
                    return EndCall(CallId(body, "callToBeCleared"), "normalClearing");
                case "POST /callcontrol/generatedtmf":
                    return GenerateDigits(user, CallId(body, "connectionToSendDigits"), Value(body, "charactersToSend"));
                case "POST /callcontrol/singlesteptransfercall":
                    return Redirect(user, CallId(body, "activeCall"), "connected", Value(body, "transferredTo"), "singleStepTransfer");
                case "POST /callcontrol/deflectcall":
                    return Redirect(user, CallId(body, "callToBeDiverted"), "alerting", Value(body, "newDestination"), "redirected");
                case "POST /callcontrol/parkcall":
                    return Park(user, CallId(body, "parking"), Value(body, "parkTo"));
                case "POST /callcontrol/directedpickupcall":
                    return PickUp(user, CallId(body, "callToBePickedUp"));
                case "POST /callcontrol/lockconference":
                    return LockConference(FindCall(Value(body, "confUniqueId")), Value(body, "isConfLocked") == "true");
                case "POST /callcontrol/recordcall":
                    return Record(user, CallId(body, "connection"), true);
                case "POST /callcontrol/stoprecordcall":
                    return Record(user, CallId(body, "connection"), false);
                case "POST /callcontrol/transfercall":
                    return Transfer(user, CallId(body, "heldCall"), CallId(body, "activeCall"));
                case "POST /callcontrol/conferencecall":
                    return Conference(user, CallId(body, "heldCall"), CallId(body, "activeCall"));
                case "POST /physicaldevice/setmicrophonemute":
                    SendToUser(user, CstaElement("MicrophoneMuteEvent", new XElement(Csta + "microphoneMuteOn", Value(body, "microphoneMuteOn"))));
                    return Ok();
                case "POST /logicaldevice/getforwarding":
                    return new Reply(200, "OK", CstaElement("GetForwardingResponse", new XElement(Csta + "forwardingList",
                        ForwardingTypes.Where(t => user.Forwards.ContainsKey(t)).Select(t => new XElement(Csta + "forwardListItem",
                            new XElement(Csta + "forwardingType", t), new XElement(Csta + "forwardStatus", Bool(user.Forwards[t].Status)),
                            new XElement(Csta + "forwardDN", user.Forwards[t].To))))).ToString());
                case "POST /logicaldevice/setforwarding":
                    return SetForwarding(user, Value(body, "forwardingType") ?? ForwardingTypes[0], Value(body, "activateForward") == "true", Value(body, "forwardDN"));
                case "POST /logicaldevice/setdonotdisturb":
                    user.DoNotDisturb = Value(body, "doNotDisturbOn") == "true";
                    SendToUser(user, CstaElement("DoNotDisturbEvent", new XElement(Csta + "doNotDisturbOn", Bool(user.DoNotDisturb))));
                    return Ok();
                case "GET /snapshot":
                    SendToSession(session, CstaElement("SnapshotDeviceData", callsById.Values.SelectMany(c => c.Parties.Where(p => p.User == user).Select(p =>
                        new XElement(Csta + "snapshotDeviceResponseInfo", Connection("connectionIdentifier", c.Id), new XElement(Csta + "localConnectionState", p.State))))));
                    return Ok();
                case "POST /voicemail/getmessages":
                    SendToSession(session, CstaElement("AVMSnapshotEvent", user.VoiceMail.Select(MessageElement)));
                    return Ok();
                case "POST /voicemail/playmessage":
                    return PlayMessage(user, body, true, false);
                case "POST /voicemail/suspendmessage":
                case "POST /voicemail/resumemessage":
                case "POST /voicemail/repositionmessage":
                    return PlayMessage(user, body, false, false);
                case "POST /voicemail/stopmessage":
                    return PlayMessage(user, body, false, true);
                case "POST /voicemail/deletemessage":
                    return user.VoiceMail.RemoveAll(m => m.Id.ToString() == Value(body, "message")) > 0 ? Ok() : NotFound();
                case "GET /calllog":
                    return Xml(CstaElement("SendStoredCallLogResponse", user.CallLog.Select(id => new XElement("return", new XElement("id", id)))));
                case "DELETE /calllog":
                    List<string> deleted = body.Descendants().Where(e => e.Name.LocalName == "entryIdList").Select(e => e.Value).ToList();
                    user.CallLog.RemoveAll(id => deleted.Contains(id.ToString()));
                    return Ok();
                case "GET /directory":
                    return Xml(Prefixed(OpenApi, "ns2", "directorySearchResponse",
                        usersByName.Values.OrderBy(u => u.Name).Select(u => new XElement("list", new XElement("id", u.Name), new XElement("personalId", string.Empty))),
                        user.Contacts.Values.Concat(user.OutlookContacts).Select(c => new XElement("list", c.Elements()))));
                case "PUT /directory/personal":
                case "POST /directory/personal":
                case "DELETE /directory/personal":
                    return ChangePersonal(user, user.Contacts, "personalId", request.Method, body, request.QueryValue("personalID"));
                case "GET /directory/personalgroup":
                    return Xml(Prefixed(OpenApi, "ns2", "directoryGroupSearchResponse", user.Groups.Values.Select(g => new XElement("list", g.Elements()))));
                case "PUT /directory/personalgroup":
                case "POST /directory/personalgroup":
                case "DELETE /directory/personalgroup":
                    return ChangePersonal(user, user.Groups, "id", request.Method, body, null);
                case "POST /directory/outlook":
                    user.OutlookContacts = body.Elements("contact").ToList();
                    SendToUser(user, Prefixed(OpenApi, "ns2", "directoryEvent"));
                    return Ok();
                case "GET /directory/photo":
                    User owner;
                    return usersByName.TryGetValue(request.QueryValue("jid") ?? string.Empty, out owner) && owner.Photo != null
                        ? new Reply(200, "OK", null) { Data = owner.Photo, ContentType = owner.PhotoType } : NotFound();
                case "GET /presence":
                    string jids = request.QueryValue("jids");
                    return new Reply(202, "Accepted", PresenceDocument(jids == null ? new[] { user } : jids.Split(',').Where(usersByName.ContainsKey).Select(j => usersByName[j])).ToString());
                case "POST /presence":
                    user.PresenceMode = Value(body, "mode") ?? user.PresenceMode;
                    user.PresenceStatus = Value(body, "status") ?? string.Empty;
                    SendToAll(PresenceDocument(new[] { user }));
                    return new Reply(202, "Accepted", null);
                case "POST /im":
                    return SendInstantMessage(user, body);
                default:
                    return new Reply(404, "Not Found", null);
            }
        }

        private Reply Login(XElement body)
        {
            User user;
            if (!usersByName.TryGetValue(Value(body, "userName") ?? string.Empty, out user) || user.Password != Value(body, "userPassword"))
            {
                return new Reply(401, "Unauthorized", ErrorDocument("INVALID_CREDENTIALS", "Wrong user name or password"));
            }
            Session session = new Session { Id = Guid.NewGuid().ToString(), User = user };
            sessionsById[session.Id] = session;
            XElement response = new XElement(OpenApi + "userLoginResponse", new XAttribute(XNamespace.Xmlns + "ns2", OpenApi.NamespaceName),
                new XElement("clientSessionID", session.Id),
                new XElement("userName", user.Name),
                new XElement("userExtension", user.Extension),
                new XElement("userSwitchDevice", "127.0.0.1"),
                new XElement("userMonitorID", Guid.NewGuid().ToString()),
                new XElement("loginFailureCode", "NONE"),
                new XElement("xmppConnectionFailureCode", "NONE"),
                new XElement("subscriptionUrl", "ws://127.0.0.1:" + Port + ServicePath + "/websocket"));
            return new Reply(200, "OK", response.ToString());
        }

        private void OpenChannel(HttpConnection connection)
        {
            Session session;
            lock (sync)
            {
                if (!sessionsById.TryGetValue(connection.Header("ClientSessionId"), out session))
                {
                    connection.Respond(401, "Unauthorized", null);
                    return;
                }
                connection.AcceptWebSocket();
                session.Channels.Add(connection);
            }
            // The client only sends "heartbeat" here; read until it closes.
            while (connection.ReceiveText() != null)
            {
            }
            lock (sync)
            {
                session.Channels.Remove(connection);
            }
        }

        private string Ring(string extension, string from)
        {
            User user = UserByExtension(extension);
            Call call = NewCall(from, extension);
            call.Parties.Add(new Party { Device = from, User = UserByExtension(from), State = "connected" });
            call.Parties.Add(new Party { Device = extension, User = user, State = "alerting" });
            NotifyAll(call, p => CallEvent("DeliveredEvent", "connection", call, p, "newCall", true));
            return call.Id;
        }

        private Reply MakeCall(User user, string called)
        {
            if (string.IsNullOrEmpty(called))
            {
                return new Reply(400, "Bad Request", null);
            }
            Call call = NewCall(user.Extension, called);
            Party caller = new Party { Device = user.Extension, User = user, State = "connected" };
            Party callee = new Party { Device = called, User = UserByExtension(called), State = "alerting" };
            call.Parties.Add(caller);
            NotifyAll(call, p => CallEvent("OriginatedEvent", "originatedConnection", call, p, "makeCall", true));
            call.Parties.Add(callee);
            NotifyAll(call, p => CallEvent("DeliveredEvent", "connection", call, p, "newCall", true));
            if (callee.User == null)
            {
                AnswerLater(call, callee);
            }
            return Ok();
        }

        private void AnswerLater(Call call, Party party)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                lock (sync)
                {
                    answerTimers.Remove(timer);
                    if (callsById.ContainsKey(call.Id) && call.Parties.Contains(party) && party.State == "alerting")
                    {
                        party.State = "connected";
                        NotifyAll(call, p => CallEvent("EstablishedEvent", "establishedConnection", call, p, "newCall", true));
                    }
                }
            });
            answerTimers.Add(timer);
            timer.Change(AnswerDelayMs, Timeout.Infinite);
        }

        /// <summary>Moves the user's own party of the call from one state to the next and tells every party.</summary>
        private Reply ChangeOwnParty(User user, string callId, string from, string to, string eventName, string connectionElement, bool withDevices)
        {
            Call call;
            Party party = OwnParty(user, callId, out call);
            if (party == null || party.State != from)
            {
                return new Reply(404, "Not Found", null);
            }
            party.State = to;
            NotifyAll(call, p => CallEvent(eventName, connectionElement, call, p, null, withDevices));
            return Ok();
        }

        private Reply ClearConnection(User user, string callId)
        {
            Call call;
            Party party = OwnParty(user, callId, out call);
            if (party == null)
            {
                return new Reply(404, "Not Found", null);
            }
            if (call.Parties.Count <= 2)
            {
                return EndCall(callId, "normalClearing");
            }
            LeaveCall(call, party, "normalClearing");
            return Ok();
        }

        private Reply EndCall(string callId, string cause)
        {
            Call call = FindCall(callId);
            if (call == null)
            {
                return new Reply(404, "Not Found", null);
            }
            foreach (Party party in call.Parties.ToList())
            {
                LeaveCall(call, party, cause);
            }
            callsById.Remove(callId);
            return Ok();
        }

        /// <summary>Takes the party out of the call: it is told the call is cleared and gets a call log entry.</summary>
        private void LeaveCall(Call call, Party party, string cause)
        {
            call.Parties.Remove(party);
            party.State = "null";
            if (party.User != null)
            {
                SendToUser(party.User, CallEvent("ConnectionClearedEvent", "droppedConnection", call, party, cause, false));
                uint entryId = (uint)nextId++;
                party.User.CallLog.Add(entryId);
                SendToUser(party.User, CstaElement("CallLogEvent", new XElement("entry", new XElement("id", entryId))));
            }
        }

        /// <summary>Takes the device out of the conference call.</summary>
        private Reply DropParticipant(string callId, string device)
        {
            Call call = FindCall(callId);
            Party party = call == null ? null : call.Parties.FirstOrDefault(p => p.Device == device);
            if (party == null)
            {
                return NotFound();
            }
            LeaveCall(call, party, "conference");
            return Ok();
        }

        private Reply GenerateDigits(User user, string callId, string digits)
        {
            Call call;
            Party party = OwnParty(user, callId, out call);
            if (party == null || party.State != "connected")
            {
                return new Reply(404, "Not Found", null);
            }
            call.Digits += digits;
            return Ok();
        }

        /// <summary>Single-step transfer (from a connected party) and deflect (from an alerting one).</summary>
        private Reply Redirect(User user, string callId, string from, string destination, string cause)
        {
            Call call;
            Party party = OwnParty(user, callId, out call);
            if (party == null || party.State != from || string.IsNullOrEmpty(destination))
            {
                return new Reply(404, "Not Found", null);
            }
            LeaveCall(call, party, cause);
            Party next = new Party { Device = destination, User = UserByExtension(destination), State = "alerting" };
            call.Parties.Add(next);
            call.Called = destination;
            NotifyAll(call, p => CallEvent("DeliveredEvent", "connection", call, p, cause, true));
            if (next.User == null)
            {
                AnswerLater(call, next);
            }
            return Ok();
        }

        /// <summary>Takes the user out of the held and the active call and joins their other parties.</summary>
        private Reply Transfer(User user, string heldCallId, string activeCallId)
        {
            Call held, active;
            Party heldParty = OwnParty(user, heldCallId, out held);
            Party activeParty = OwnParty(user, activeCallId, out active);
            if (heldParty == null || activeParty == null || held == active || heldParty.State != "hold")
            {
                return new Reply(404, "Not Found", null);
            }
            LeaveCall(held, heldParty, "normalClearing");
            LeaveCall(active, activeParty, "normalClearing");
            active.Parties.AddRange(held.Parties);
            callsById.Remove(held.Id);
            return Ok();
        }

        /// <summary>Joins the other parties of the held call into the active call.</summary>
        private Reply Conference(User user, string heldCallId, string activeCallId)
        {
            Call held, active;
            Party heldParty = OwnParty(user, heldCallId, out held);
            Party activeParty = OwnParty(user, activeCallId, out active);
            if (heldParty == null || activeParty == null || held == active || heldParty.State != "hold" || active.Locked)
            {
                return new Reply(404, "Not Found", null);
            }
            held.Parties.Remove(heldParty);
            active.Parties.AddRange(held.Parties);
            callsById.Remove(held.Id);
            activeParty.State = "connected";
            NotifyAll(active, p => CstaElement("ConferencedEvent",
                Connection("primaryOldCall", held.Id),
                DeviceElement("conferencingDevice", user.Extension),
                new XElement(Csta + "conferenceConnections", active.Parties.Select(q => new XElement(Csta + "connectionListItem",
                    Connection("newConnection", active.Id), new XElement(Csta + "endpoint", q.Device))))));
            return Ok();
        }

        private Reply SetForwarding(User user, string type, bool activate, string destination)
        {
            if (!ForwardingTypes.Contains(type) || (activate && string.IsNullOrEmpty(destination)))
            {
                return new Reply(400, "Bad Request", null);
            }
            Forward forward = new Forward { Status = activate, To = activate ? destination : (user.Forwards.ContainsKey(type) ? user.Forwards[type].To : string.Empty) };
            user.Forwards[type] = forward;
            SendToUser(user, CstaElement("ForwardingEvent", new XElement(Csta + "forwardingType", type),
                new XElement(Csta + "forwardStatus", Bool(forward.Status)), new XElement(Csta + "forwardTo", forward.To)));
            return Ok();
        }

        /// <summary>Parks the user's connected call in the slot: their party waits there, queued, until it is picked up.</summary>
        private Reply Park(User user, string callId, string slot)
        {
            if (string.IsNullOrEmpty(slot) || parkedCallsBySlot.ContainsKey(slot))
            {
                return NotFound();
            }
            Reply reply = ChangeOwnParty(user, callId, "connected", "queued", "QueuedEvent", "queuedConnection", true);
            if (reply.Status == 200)
            {
                parkedCallsBySlot[slot] = callId;
            }
            return reply;
        }

        /// <summary>Picks the call parked in the slot up: the user is connected in place of the party that parked it.</summary>
        private Reply PickUp(User user, string slot)
        {
            string callId;
            Call call = slot != null && parkedCallsBySlot.TryGetValue(slot, out callId) ? FindCall(callId) : null;
            if (call == null)
            {
                return NotFound();
            }
            parkedCallsBySlot.Remove(slot);
            Party party = call.Parties.First(p => p.State == "queued");
            if (party.User != user)
            {
                LeaveCall(call, party, "normalClearing");
                party = new Party { Device = user.Extension, User = user };
                call.Parties.Add(party);
            }
            party.State = "connected";
            NotifyAll(call, p => CallEvent("EstablishedEvent", "establishedConnection", call, p, null, true));
            return Ok();
        }

        private Reply LockConference(Call call, bool locked)
        {
            if (call == null)
            {
                return NotFound();
            }
            call.Locked = locked;
            NotifyAll(call, p => Prefixed(OpenApi, "ns2", "ConferenceLockedEvent", new XElement("confUniqueId", call.Id), new XElement("isConfLocked", Bool(locked))));
            return Ok();
        }

        /// <summary>Starts or stops recording the user's call; every party is told.</summary>
        private Reply Record(User user, string callId, bool start)
        {
            Call call;
            if (OwnParty(user, callId, out call) == null || call.Recording == start)
            {
                return NotFound();
            }
            call.Recording = start;
            NotifyAll(call, p => CstaElement(start ? "ARSRecordCallStartedEvent" : "ARSRecordCallStoppedEvent", new XElement("connection", new XElement(Csta + "callID", call.Id))));
            return Ok();
        }

        /// <summary>Starts, steers or stops playing a message of the user's box on a connection; the user is told its state changed.</summary>
        private Reply PlayMessage(User user, XElement body, bool start, bool stop)
        {
            VoiceMessage message = user.VoiceMail.FirstOrDefault(m => m.Id.ToString() == Value(body, "message"));
            string connection = CallId(body, "connection");
            if (message == null || connection == null || (!start && message.PlayingOn != connection))
            {
                return NotFound();
            }
            message.PlayingOn = stop ? null : connection;
            message.Position = start ? 0 : int.Parse(Value(body, "index") ?? message.Position.ToString());
            SendToUser(user, CstaElement("AVMMessageStateChangedEvent", MessageElement(message)));
            return Ok();
        }

        /// <summary>Adds (PUT, given a new key), changes (POST) or deletes one of the user's personal contacts or groups.</summary>
        private Reply ChangePersonal(User user, Dictionary<string, XElement> entries, string keyName, string method, XElement body, string key)
        {
            key = method == "PUT" ? (nextId++).ToString() : key ?? Value(body, keyName);
            if (method != "PUT" && (key == null || !entries.ContainsKey(key)))
            {
                return NotFound();
            }
            if (method == "DELETE")
            {
                entries.Remove(key);
            }
            else
            {
                XElement entry = new XElement(body);
                entry.SetElementValue(keyName, key);
                entries[key] = entry;
            }
            SendToUser(user, Prefixed(OpenApi, "ns2", "directoryEvent"));
            return Ok();
        }

        /// <summary>Delivers the IM to its addressee's sessions, from the sender.</summary>
        private Reply SendInstantMessage(User user, XElement body)
        {
            User to;
            XElement im = body.Elements().FirstOrDefault(e => e.Name.LocalName == "im");
            if (im == null || !usersByName.TryGetValue(Value(im, "to") ?? string.Empty, out to))
            {
                return NotFound();
            }
            im = new XElement(im);
            im.SetElementValue("from", user.Name);
            SendToUser(to, Prefixed(OpenApi, "ns2", "IMToReceiveEvent", im));
            return Ok();
        }

        private Party OwnParty(User user, string callId, out Call call)
        {
            call = FindCall(callId);
            return call == null ? null : call.Parties.FirstOrDefault(p => p.User == user);
        }

        private Call FindCall(string callId)
        {
            Call call;
            return callId != null && callsById.TryGetValue(callId, out call) ? call : null;
        }

        private Call NewCall(string calling, string called)
        {
            Call call = new Call { Id = (nextId++).ToString(), Calling = calling, Called = called };
            callsById[call.Id] = call;
            return call;
        }

        private User UserByExtension(string extension)
        {
            return usersByName.Values.FirstOrDefault(u => u.Extension == extension);
        }

        /// <summary>Sends each user party of the call its own copy of the event.</summary>
        private void NotifyAll(Call call, Func<Party, XElement> eventFor)
        {
            foreach (Party party in call.Parties.Where(p => p.User != null).ToList())
            {
                SendToUser(party.User, eventFor(party));
            }
        }

        private void SendToUser(User user, XElement cstaEvent)
        {
            foreach (Session session in sessionsById.Values.Where(s => s.User == user).ToList())
            {
                SendToSession(session, cstaEvent);
            }
        }

        private void SendToAll(XElement cstaEvent)
        {
            foreach (Session session in sessionsById.Values.ToList())
            {
                SendToSession(session, cstaEvent);
            }
        }

        private void SendToSession(Session session, XElement cstaEvent)
        {
            XElement events = new XElement("events", new XAttribute("clientSessionId", session.Id), cstaEvent);
            string message = new XDeclaration("1.0", "UTF-8", "yes") + events.ToString(SaveOptions.DisableFormatting);
            foreach (HttpConnection channel in session.Channels.ToList())
            {
                channel.SendText(message);
            }
        }

        private XElement CallEvent(string name, string connectionElement, Call call, Party party, string cause, bool withDevices)
        {
            XElement cstaEvent = CstaElement(name, Connection(connectionElement, call.Id));
            if (withDevices)
            {
                cstaEvent.Add(DeviceElement("callingDevice", call.Calling), DeviceElement("calledDevice", call.Called));
            }
            cstaEvent.Add(new XElement(Csta + "localConnectionInfo", party.State));
            if (cause != null)
            {
                cstaEvent.Add(new XElement(Csta + "cause", cause));
            }
            return cstaEvent;
        }

        /// <summary>A CSTA element with its namespace declared on itself, as each event carries it.</summary>
        private static XElement CstaElement(string name, params object[] content)
        {
            return Prefixed(Csta, "csta", name, content);
        }

        /// <summary>An element with its namespace declared on itself under the prefix (the adapter reads event names after one).</summary>
        private static XElement Prefixed(XNamespace ns, string prefix, string name, params object[] content)
        {
            return new XElement(ns + name, new XAttribute(XNamespace.Xmlns + prefix, ns.NamespaceName), content);
        }

        private static XElement MessageElement(VoiceMessage message)
        {
            return new XElement("message", new XElement("id", message.Id), new XElement("from", message.From));
        }

        private static XElement PresenceDocument(IEnumerable<User> users)
        {
            return Prefixed(PresenceApi, "ns3", "presenceStates", users.Select(u => new XElement("presenceState", new XElement("jid", u.Name),
                new XElement("status", u.PresenceStatus), new XElement("type", "available"), new XElement("mode", u.PresenceMode))));
        }

        private static XElement Connection(string name, string callId)
        {
            return new XElement(Csta + name, new XElement(Csta + "callID", callId));
        }

        private static XElement DeviceElement(string name, string device)
        {
            return new XElement(Csta + name, new XElement(Csta + "deviceIdentifier", device));
        }

        private static string ErrorDocument(string code, string value)
        {
            return new XElement(OpenApi + "Error", new XAttribute(XNamespace.Xmlns + "ns2", OpenApi.NamespaceName),
                new XElement("errorCode", code), new XElement("errorValue", value)).ToString();
        }

        /// <summary>The text of the first element of that local name, in any namespace.</summary>
        private static string Value(XElement body, string localName)
        {
            XElement element = body == null ? null : body.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
            return element == null ? null : element.Value;
        }

        private static string CallId(XElement body, string connectionName)
        {
            XElement connection = body == null ? null : body.Descendants().FirstOrDefault(e => e.Name.LocalName == connectionName);
            XElement callId = connection == null ? null : connection.Descendants().FirstOrDefault(e => e.Name.LocalName == "callID");
            return callId == null ? null : callId.Value;
        }

        /// <summary>The UTF-8 text written in hexBinary (correlator data).</summary>
        private static string Hex(string hex)
        {
            return hex == null ? null : Encoding.UTF8.GetString(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
        }

        /// <summary>The first reply when it failed, else the next step's.</summary>
        private static Reply Then(Reply first, Func<Reply> next)
        {
            return first.Status == 200 ? next() : first;
        }

        private static string Bool(bool value)
        {
            return value ? "true" : "false";
        }

        private static Reply Ok()
        {
            return new Reply(200, "OK", null);
        }

        private static Reply NotFound()
        {
            return new Reply(404, "Not Found", null);
        }

        private static Reply Xml(XElement document)
        {
            return new Reply(200, "OK", document.ToString());
        }

        private class Reply
        {
            public Reply(int status, string reason, string body)
            {
                Status = status;
                Reason = reason;
                Body = body;
            }

            public int Status { get; private set; }

            public string Reason { get; private set; }

            public string Body { get; private set; }

            /// <summary>Bytes answered as they are, of ContentType, instead of a document (a photo).</summary>
            public byte[] Data { get; set; }

            public string ContentType { get; set; }
        }

        private class User
        {
            public User()
            {
                Forwards = new Dictionary<string, Forward>();
                VoiceMail = new List<VoiceMessage>();
                CallLog = new List<uint>();
                Contacts = new Dictionary<string, XElement>();
                Groups = new Dictionary<string, XElement>();
                OutlookContacts = new List<XElement>();
                PresenceMode = "AVAILABLE";
                PresenceStatus = string.Empty;
            }

            public string Name { get; set; }

            public string Password { get; set; }

            public string Extension { get; set; }

            public Dictionary<string, Forward> Forwards { get; private set; }

            public string PresenceMode { get; set; }

            public string PresenceStatus { get; set; }

            public bool DoNotDisturb { get; set; }

            public List<VoiceMessage> VoiceMail { get; private set; }

            public List<uint> CallLog { get; private set; }

            /// <summary>Personal contacts and groups as added, by their key (personalId, id).</summary>
            public Dictionary<string, XElement> Contacts { get; private set; }

            public Dictionary<string, XElement> Groups { get; private set; }

            /// <summary>The contacts of the last Outlook upload; the directory lists them.</summary>
            public List<XElement> OutlookContacts { get; set; }

            public byte[] Photo { get; set; }

            public string PhotoType { get; set; }
        }

        private class Session
        {
            public Session()
            {
                Channels = new List<HttpConnection>();
            }

            public string Id { get; set; }

            public User User { get; set; }

            public List<HttpConnection> Channels { get; private set; }
        }

        private class Call
        {
            public Call()
            {
                Parties = new List<Party>();
                Digits = string.Empty;
            }

            public string Id { get; set; }

            public string Calling { get; set; }

            public string Called { get; set; }

            public List<Party> Parties { get; private set; }

            public string Digits { get; set; }

            public bool Recording { get; set; }

            public bool Locked { get; set; }
        }

        private class Party
        {
            public string Device { get; set; }

            /// <summary>The user whose extension this is; null for an outside number.</summary>
            public User User { get; set; }

            /// <summary>The CSTA local connection state: alerting, connected, hold, queued (parked) or null.</summary>
            public string State { get; set; }
        }

        private class Forward
        {
            public bool Status { get; set; }

            public string To { get; set; }
        }

        private class VoiceMessage
        {
            public long Id { get; set; }

            public string From { get; set; }

            /// <summary>The connection the message is being played on, or null.</summary>
            public string PlayingOn { get; set; }

            /// <summary>Where in the message playing is: 0 at its start, else the index it was repositioned to.</summary>
            public int Position { get; set; }
        }
    }
}
