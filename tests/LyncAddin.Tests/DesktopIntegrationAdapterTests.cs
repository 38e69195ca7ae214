using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DesktopIntegration.Adapter;
using IPOfficeServer;
using OnexPServicesWrapper.LoginService;
using Xunit;

namespace LyncAddin.Tests
{
    /// <summary>
    /// The IP Office adapter (TalriLix) against the IP Office stand-in on 127.0.0.1, with an
    /// INotification as the provider will be: requests over HTTP, events back over the WebSocket.
    /// </summary>
    public class DesktopIntegrationAdapterTests : IDisposable
    {
        private const int Port = 18090;
        private const string FarEnd = "5551234";

        private readonly IpoServer server = new IpoServer(Port);
        private readonly Client client = new Client();
        private TalriLix adapter;

        public DesktopIntegrationAdapterTests()
        {
            server.AnswerDelayMs = 200;
            server.AddUser("201", "1234", "201");
            server.AddUser("202", "1234", "202");
            server.Start();
        }

        public void Dispose()
        {
            if (adapter != null)
            {
                adapter.StopHeartbeatTimer();
                if (adapter.IsUserLoggedIn)
                {
                    adapter.Stop();
                }
            }
            server.Stop();
        }

        [Fact]
        public void IncomingCallAnsweredHeldRetrievedAndCleared()
        {
            LoggedIn();
            string callId = server.RingUser("201", FarEnd);
            Assert.Equal(LocalConnectionState.alerting, client.WaitFor(CallEventType.Delivered, callId).LocalState);

            adapter.AnswerCall(Connection(callId));
            Assert.Equal(LocalConnectionState.connected, client.WaitFor(CallEventType.Established, callId).LocalState);
            adapter.HoldCall(Connection(callId));
            Assert.Equal(LocalConnectionState.hold, client.WaitFor(CallEventType.Held, callId).LocalState);
            adapter.RetrieveCall(Connection(callId));
            Assert.Equal(LocalConnectionState.connected, client.WaitFor(CallEventType.Retrieved, callId).LocalState);
            adapter.ClearCall(Connection(callId));
            client.WaitFor(CallEventType.Cleared, callId);

            // The ended call is in the user's call log.
            Assert.Single(adapter.GetCallLogSnapshot());
        }

        [Fact]
        public void PresenceVoicemailAndDirectoryAreAnswered()
        {
            LoggedIn();
            Assert.True(adapter.SetPresenceState(new PresenceState { jid = "201", mode = PresenceMode.DND, status = "busy" }));
            PresenceState presence = adapter.GetPresenceState(new List<string> { "201", "202" }).First(p => p.jid == "201");
            Assert.Equal(PresenceMode.DND, presence.mode);

            server.LeaveVoiceMail("201", FarEnd);
            adapter.GetVoiceMailSnapshot();
            Assert.True(client.WaitUntil(() => client.VoiceMail != null));
            Assert.Equal(FarEnd, client.VoiceMail.Single().from);

            Assert.Equal(new[] { "201", "202" }, adapter.GetDirectory().Select(c => c.id));
        }

        [Fact]
        public void HeartbeatFailureReachesServerLinkDown()
        {
            LoggedIn();
            // The heartbeat runs each minute; make it quick, then take the server away.
            System.Timers.Timer heartbeat = (System.Timers.Timer)typeof(TalriLix).GetField("heartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter);
            heartbeat.Interval = 100;
            server.Stop();
            Assert.True(client.WaitUntil(() => client.LinkDown));
        }

        private void LoggedIn()
        {
            userLoginResponseLoginFailureCode code;
            Assert.True(Login("201", "1234", out code));
            Assert.Equal(userLoginResponseLoginFailureCode.NONE, code);
        }

        private bool Login(string user, string password, out userLoginResponseLoginFailureCode code)
        {
            client.Config = new ClientConfig(user, password, "127.0.0.1", Port.ToString(), "GaldeviaIPOLyncAddinPHX", string.Empty, "1.0", "127.0.0.1");
            adapter = new TalriLix(client, false);
            userLoginResponseXmppConnectionFailureCode xmpp;
            return adapter.Login(client.Config, out code, out xmpp);
        }

        private static ConnectionID Connection(string callId)
        {
            return new ConnectionID { Items = new object[] { callId } };
        }

        private class CallEvent
        {
            public string CallId;
            public CallEventType Type;
            public LocalConnectionState? LocalState;
            public string CallingDevice;
            public string CalledDevice;
        }

        /// <summary>The provider's side: records what the adapter passes on.</summary>
        private class Client : INotification
        {
            private readonly List<CallEvent> calls = new List<CallEvent>();

            public ClientConfig Config { get; set; }

            public string SessionId { get; set; }

            public bool LinkDown { get; private set; }

            public AVMMessage[] VoiceMail { get; private set; }

            public CallEvent WaitFor(CallEventType type, string callId = null)
            {
                CallEvent found = null;
                Assert.True(WaitUntil(() => (found = Find(type, callId)) != null), "no " + type + " event");
                return found;
            }

            public bool WaitUntil(Func<bool> condition)
            {
                DateTime end = DateTime.Now.AddSeconds(10);
                while (!condition())
                {
                    if (DateTime.Now > end)
                    {
                        return false;
                    }
                    Thread.Sleep(20);
                }
                return true;
            }

            public void CallStateChanged(string callId, CallEventType eventType, LocalConnectionState? localState, string callingDevice, string calledDevice, EventCause? cause)
            {
                lock (calls)
                {
                    calls.Add(new CallEvent { CallId = callId, Type = eventType, LocalState = localState, CallingDevice = callingDevice, CalledDevice = calledDevice });
                }
            }

            public void ServerLinkDown()
            {
                LinkDown = true;
            }

            public void VoiceMailSnapshotReceived(AVMMessage[] messages)
            {
                VoiceMail = messages;
            }

            public void AdapterErrorOccured(AdapterError error) { }
            public void ConferenceChanged(Conferencce conference) { }
            public void ForwardingChanged(ForwardingType forwardingType, bool forwardStatus, string forwardTo) { }
            public void MicrophoneMuteChanged(bool microphoneMuteOn) { }
            public void RecordingChanged(string callId, bool recording) { }
            public void DoNotDisturbChanged(bool doNotDisturbOn) { }
            public void ServerLinkUp() { }
            public void OutOfService() { }
            public void BackInService() { }
            public void LoggedOut() { }
            public void VoiceMailMessageChanged(AVMMessage message) { }
            public void CallLogChanged(callLogEntry entry) { }
            public void PresenceChanged(PresenceState[] states) { }
            public void TelephonyPresenceChanged(TelephonyPresence presence) { }
            public void DirectoryChanged() { }
            public void InstantMessageReceived(IM im) { }
            public void PhotoChanged(string jid) { }

            private CallEvent Find(CallEventType type, string callId)
            {
                lock (calls)
                {
                    return calls.FirstOrDefault(c => c.Type == type && (callId == null || c.CallId == callId));
                }
            }
        }
    }
}
