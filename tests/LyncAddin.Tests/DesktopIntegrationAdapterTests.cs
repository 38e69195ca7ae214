using System;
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
    /// INotification in the provider's place: the heartbeat's failure reaches the client. The
    /// adapter's calls, login and forwarding are tested through the provider (IPORestProviderTests).
    /// </summary>
    public class DesktopIntegrationAdapterTests : IDisposable
    {
        private const int Port = 18090;

        private readonly IpoServer server = new IpoServer(Port);
        private readonly Client client = new Client();
        private TalriLix adapter;

        public DesktopIntegrationAdapterTests()
        {
            server.AddUser("201", "1234", "201");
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
        public void HeartbeatFailureReachesServerLinkDown()
        {
            client.Config = new ClientConfig("201", "1234", "127.0.0.1", Port.ToString(), "GaldeviaIPOLyncAddinPHX", string.Empty, "1.0", "127.0.0.1");
            adapter = new TalriLix(client, false);
            userLoginResponseLoginFailureCode code;
            userLoginResponseXmppConnectionFailureCode xmpp;
            Assert.True(adapter.Login(client.Config, out code, out xmpp));

            // The heartbeat runs each minute; make it quick, then take the server away.
            System.Timers.Timer heartbeat = (System.Timers.Timer)typeof(TalriLix).GetField("heartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter);
            heartbeat.Interval = 100;
            server.Stop();
            Assert.True(client.LinkDown.WaitOne(TimeSpan.FromSeconds(10)));
        }

        /// <summary>The provider's side: tells when the link went down.</summary>
        private class Client : INotification
        {
            public readonly ManualResetEvent LinkDown = new ManualResetEvent(false);

            public ClientConfig Config { get; set; }

            public string SessionId { get; set; }

            public void ServerLinkDown()
            {
                LinkDown.Set();
            }

            public void AdapterErrorOccured(AdapterError error) { }
            public void CallStateChanged(string callId, CallEventType eventType, LocalConnectionState? localState, string callingDevice, string calledDevice, EventCause? cause) { }
            public void ConferenceChanged(Conferencce conference) { }
            public void ForwardingChanged(ForwardingType forwardingType, bool forwardStatus, string forwardTo) { }
            public void MicrophoneMuteChanged(bool microphoneMuteOn) { }
            public void RecordingChanged(string callId, bool recording) { }
            public void DoNotDisturbChanged(bool doNotDisturbOn) { }
            public void ServerLinkUp() { }
            public void OutOfService() { }
            public void BackInService() { }
            public void LoggedOut() { }
            public void VoiceMailSnapshotReceived(AVMMessage[] messages) { }
            public void VoiceMailMessageChanged(AVMMessage message) { }
            public void CallLogChanged(callLogEntry entry) { }
            public void PresenceChanged(PresenceState[] states) { }
            public void TelephonyPresenceChanged(TelephonyPresence presence) { }
            public void DirectoryChanged() { }
            public void InstantMessageReceived(IM im) { }
            public void PhotoChanged(string jid) { }
        }
    }
}
