/*
 * Each test starts a fresh IpoServer with users 201 and 202, logs in through LoggedIn, drives the
 * adapter, and checks the outcome from return values, from server queries such as Parties or
 * PlayPosition, or from notifications. Those notifications are recorded by Client and taken out
 * again with WaitFor. xUnit builds a new instance for each test and disposes it afterwards. Every
 * adapter created goes into adapters, so Dispose can stop its heartbeat and log it out before the
 * server is stopped. Because WaitFor removes what it returns, waiting twice for the same name
 * yields successive notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DesktopIntegration.Adapter;
using IPOfficeServer;
using OnexPServicesWrapper;
using OnexPServicesWrapper.LoginService;
using Xunit;

namespace LyncAddin.Tests
{
    /// <summary>
    /// The IP Office adapter (TalriLix) as a client library against the IP Office stand-in on
    /// 127.0.0.1: user 201 logged in (202 where a test needs another session), each with an
    /// INotification in the provider's place that records what the adapter passes on. The adapter's
    /// calls, login and forwarding are tested through the provider (IPORestProviderTests).
    /// </summary>
    public class DesktopIntegrationAdapterTests : IDisposable
    {
        /// <summary>
        /// Each test's server binds this port, and LoggedIn points the client configuration at it.
        /// </summary>
        private const int Port = 18090;
        /// <summary>
        /// This number is not one of the users added in the constructor; tests use it as the
        /// outside party and as the sender of voice mail.
        /// </summary>
        private const string FarEnd = "5551234";

        private readonly IpoServer server = new IpoServer(Port);
        private readonly Client client = new Client();
        private readonly Client other = new Client();
        /// <summary>
        /// Holds every adapter LoggedIn creates, including those logged in as 202, so Dispose
        /// reaches them all.
        /// </summary>
        private readonly List<TalriLix> adapters = new List<TalriLix>();
        /// <summary>
        /// The 201 session that most tests drive; its notifications land in client.
        /// </summary>
        private readonly TalriLix adapter;

        public DesktopIntegrationAdapterTests()
        {
            // Users and the answer delay are set before Start; the login comes after it because
            // LoggedIn needs the server listening.
            server.AnswerDelayMs = 100;
            server.AddUser("201", "1234", "201");
            server.AddUser("202", "1234", "202");
            server.Start();
            adapter = LoggedIn(client, "201");
        }

        public void Dispose()
        {
            foreach (TalriLix each in adapters)
            {
                // The heartbeat timer is stopped for every adapter, but Stop is called only for
                // those still logged in.
                each.StopHeartbeatTimer();
                if (each.IsUserLoggedIn)
                {
                    each.Stop();
                }
            }
            server.Stop();
        }

        [Fact]
        public void PresenceSetIsReadBackAndDoNotDisturbIsKept()
        {
            // A second session reads 201's presence, so the test checks what another user sees,
            // not just what 201 reads back for itself.
            TalriLix theirs = LoggedIn(other, "202");
            Assert.True(adapter.SetPresenceState(new PresenceState { jid = "201", mode = PresenceMode.DND, status = "In a meeting" }));
            Assert.Equal("In a meeting", adapter.GetSelfPresence().Single().status);
            Assert.Equal(PresenceMode.DND, theirs.GetPresenceState(new List<string> { "201", "202" }).First(p => p.jid == "201").mode);

            Assert.True(adapter.SetSystemPresenceState(new PresenceState { mode = PresenceMode.DND }));
            // Index 0 of a record is the notification name, so index 1 is its first argument, here
            // the new do-not-disturb state.
            Assert.Equal(true, client.WaitFor("DoNotDisturbChanged")[1]);
        }

        [Fact]
        public void LeftVoiceMailIsListedPlayedAndDeleted()
        {
            server.LeaveVoiceMail("201", FarEnd);
            // The snapshot is not returned; it arrives later as a VoiceMailSnapshotReceived
            // notification.
            adapter.GetVoiceMailSnapshot();
            AVMMessage message = ((AVMMessage[])client.WaitFor("VoiceMailSnapshotReceived")[1]).Single();
            Assert.Equal(FarEnd, message.from);

            // The connection returned here is passed to every later playback call together with
            // the message id.
            ConnectionID playing = adapter.PlayVoiceMail(message.id);
            adapter.PauseVoiceMail(playing, message.id);
            adapter.ResumeVoiceMail(playing, message.id);
            adapter.RepositionVoiceMail(playing, message.id, 5);
            Assert.Equal(5, server.PlayPosition("201", message.id));
            adapter.StopVoiceMail(playing, message.id);
            // The new message, then each step of playing it.
            for (int step = 0; step < 6; step++)
            {
                // Six changes in all: one for the new message, plus one for each of play, pause,
                // resume, reposition and stop.
                Assert.Equal(message.id, ((AVMMessage)client.WaitFor("VoiceMailMessageChanged")[1]).id);
            }

            adapter.DeleteVoiceMail(message.id);
            // A fresh snapshot after the delete must arrive empty.
            adapter.GetVoiceMailSnapshot();
            Assert.Empty((AVMMessage[])client.WaitFor("VoiceMailSnapshotReceived")[1]);
        }

        [Fact]
        public void DirectoryFindsUsersKeepsPersonalEntriesAndServesPhotos()
        {
            Assert.Contains("202", adapter.GetDirectory().Select(c => c.id));
            adapter.AddPersonalContact(new personalDirectoryContact { id = FarEnd });
            // The added contact carries no personalId, so its id is read back from the directory
            // before it is modified to 5552000.
            adapter.ModifyPersonalContact(new personalDirectoryContact { id = "5552000", personalId = adapter.GetDirectory().Single(c => c.id == FarEnd).personalId });
            adapter.DeletePersonalContact(adapter.GetDirectory().Single(c => c.id == "5552000"));
            // Once the entry is deleted, no directory entry may keep a personal id.
            Assert.All(adapter.GetDirectory(), c => Assert.Equal(string.Empty, c.personalId));
            adapter.AddPersonalContactGroup(new directoryContactGroup { name = "Team" });
            // Single also checks that exactly one group exists after the add.
            directoryContactGroup group = adapter.GetContactGroups().Single();
            group.name = "Sales";
            adapter.ModifyPersonalContactGroup(group);
            Assert.Equal("Sales", adapter.GetContactGroups().Single().name);
            adapter.DeletePersonalContactGroup(group);
            Assert.Empty(adapter.GetContactGroups());
            Assert.True(adapter.UploadOutlookContacts(new externalDirectoryContacts { contact = new[] { new directoryContact { id = "5553000" } } }));
            Assert.Contains("5553000", adapter.GetDirectory().Select(c => c.id));

            server.SetPhoto("202", "image/png", new byte[] { 137, 80, 78, 71 });
            string type;
            // The photo comes back Base64-encoded; the four bytes 137, 80, 78, 71 encode to
            // iVBORw==.
            Assert.Equal("iVBORw==", adapter.GetContactPhoto("202", out type));
            Assert.Equal("image/png", type);
        }

        [Fact]
        public void CallShowsInSnapshotAndThenInCallLog()
        {
            string callId = Call(FarEnd);
            adapter.GetDeviceSnapshot();
            // Snapshot records use the CallStateChanged layout, so index 2 is the local connection
            // state.
            Assert.Equal(LocalConnectionState.connected, client.WaitFor("Snapshot", callId)[2]);

            adapter.ClearCall(Connection(callId));
            // Clearing the call is what makes the log entry appear.
            callLogEntry entry = (callLogEntry)client.WaitFor("CallLogChanged")[1];
            // Unlike the voice mail snapshot, the call log snapshot is returned directly.
            Assert.Equal(entry.id, adapter.GetCallLogSnapshot().Single().id);
            adapter.DeleteCallLogs(new List<callLogEntry> { entry });
            Assert.Empty(adapter.GetCallLogSnapshot());
        }

        [Fact]
        public void ConsultAlternateTransferAndProxyCall()
        {
            string first = Call(FarEnd);
            adapter.Consult(Connection(first), "5552000", string.Empty, string.Empty);
            client.WaitFor("Held", first);
            // The nulls match any call id, state and calling device; only the called number
            // 5552000 must match, and index 1 gives the new call's id.
            string second = (string)client.WaitFor("Established", null, null, null, "5552000")[1];
            adapter.AlternateCall(Connection(second), Connection(first));
            client.WaitFor("Held", second);
            client.WaitFor("Retrieved", first);

            // After the transfer 201 leaves the call, so the server lists only the far end and the
            // transfer target as parties.
            adapter.TransferCall(Connection(first), "5553000", string.Empty, string.Empty);
            client.WaitFor("Cleared", first);
            Assert.Equal(new[] { FarEnd, "5553000" }, server.Parties(first));

            adapter.ProxyMakeCall("5554000", string.Empty, string.Empty, true, false);
            Assert.Equal(LocalConnectionState.alerting, client.WaitFor("Delivered", null, null, "5554000")[2]);
        }

        [Fact]
        public void CallIsRecordedParkedAndPickedUpByAnotherUser()
        {
            string callId = Call(FarEnd);
            adapter.RecordCall(callId);
            Assert.Equal(true, client.WaitFor("RecordingChanged", callId)[2]);
            adapter.StopRecordCall(callId);
            Assert.Equal(false, client.WaitFor("RecordingChanged", callId)[2]);

            adapter.ParkCall(callId, 3);
            client.WaitFor("Queued", callId);
            // A second session, 202, picks up the call parked in slot 3; the parked call keeps its
            // id, so 202's Established event is matched on callId.
            LoggedIn(other, "202").UnParkCall("3");
            Assert.Equal(LocalConnectionState.connected, other.WaitFor("Established", callId)[2]);
            client.WaitFor("Cleared", callId);
        }

        [Fact]
        public void ConferenceIsLockedLosesAParticipantAndIsCleared()
        {
            string first = Call(FarEnd);
            // The first call is put on hold before the second is made, so the two can then be
            // conferenced.
            adapter.HoldCall(Connection(first));
            client.WaitFor("Held", first);
            string second = Call("5552000");
            adapter.ConferenceCall(Connection(first), Connection(second));
            Conferencce conference = (Conferencce)client.WaitFor("ConferenceChanged")[1];

            adapter.LockConference(conference, true);
            client.WaitFor("ConferenceChanged");
            // IsLocked is read from the object received before the lock, so the test expects that
            // same instance to show the lock.
            Assert.True(conference.IsLocked);
            adapter.DropParticipantFromConference(conference.Participants.First(p => p.Id == FarEnd), conference);
            // Once the far end is dropped, only 201 and 5552000 remain in the call.
            Assert.Equal(new[] { "201", "5552000" }, server.Parties(second));
            adapter.ClearConference(conference);
            client.WaitFor("Cleared", second);
        }

        [Fact]
        public void InstantMessageReachesTheOtherSession()
        {
            LoggedIn(other, "202");
            adapter.IMToSend("202", "Lunch?", "201");
            IM im = (IM)other.WaitFor("InstantMessageReceived")[1];
            Assert.Equal("201", im.from);
            Assert.Equal("Lunch?", im.message);
        }

        [Fact]
        public void HeartbeatFailureReachesServerLinkDown()
        {
            // The heartbeat runs each minute; make it quick, then take the server away.
            System.Timers.Timer heartbeat = (System.Timers.Timer)typeof(TalriLix).GetField("heartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter);
            // A 100 ms interval makes the next heartbeat, which fails against the stopped server,
            // come well inside WaitFor's ten seconds.
            heartbeat.Interval = 100;
            server.Stop();
            client.WaitFor("ServerLinkDown");
        }

        private TalriLix LoggedIn(Client user, string name)
        {
            // The user name and the password 1234 match those given to AddUser; host and port
            // point at the local server.
            user.Config = new ClientConfig(name, "1234", "127.0.0.1", Port.ToString(), "GaldeviaIPOLyncAddinPHX", string.Empty, "1.0", "127.0.0.1");
            TalriLix loggedIn = new TalriLix(user, false);
            adapters.Add(loggedIn);
            userLoginResponseLoginFailureCode code;
            userLoginResponseXmppConnectionFailureCode xmpp;
            // Only success is asserted; the failure codes are not checked.
            Assert.True(loggedIn.Login(user.Config, out code, out xmpp));
            return loggedIn;
        }

        /// <summary>Calls the number from 201 and waits until it answers; gives the call id.</summary>
        private string Call(string number)
        {
            adapter.MakeCall(number, string.Empty, string.Empty);
            // The call is matched only on its called number, and index 1 gives its id.
            return (string)client.WaitFor("Established", null, null, null, number)[1];
        }

        private static ConnectionID Connection(string callId)
        {
            // The connection is identified by the call id alone.
            return new ConnectionID { Items = new object[] { callId } };
        }

        /// <summary>The provider's side: records what the adapter passes on, each as its name and arguments.</summary>
        private class Client : INotification
        {
            /// <summary>
            /// Notifications may come in on adapter threads while the test thread reads, so every
            /// access takes this lock.
            /// </summary>
            private readonly List<object[]> seen = new List<object[]>();

            public ClientConfig Config { get; set; }

            public string SessionId { get; set; }

            /// <summary>Waits for, and takes, the first record of that name whose arguments are the given ones (null: any).</summary>
            public object[] WaitFor(string name, params object[] args)
            {
                // Checks every 20 ms, for up to ten seconds.
                for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(20))
                {
                    lock (seen)
                    {
                        // The given arguments are matched by position against the record's
                        // elements after the name. Equals compares boxed enums and bools by value.
                        // For example, ("Established", null, null, null, "5552000") matches any
                        // Established record whose called device is 5552000.
                        object[] found = seen.FirstOrDefault(s => (string)s[0] == name && args.Select((a, i) => a == null || a.Equals(s[i + 1])).All(m => m));
                        if (found != null)
                        {
                            // The match is taken out, so a later wait for the same name gets the
                            // next record.
                            seen.Remove(found);
                            return found;
                        }
                    }
                }
                throw new TimeoutException("no " + name + " " + string.Join(" ", args));
            }

            // Call events are recorded under their type: type, call id, local state, calling, called.
            public void CallStateChanged(string callId, CallEventType eventType, LocalConnectionState? localState, string callingDevice, string calledDevice, EventCause? cause) { Seen(eventType.ToString(), callId, localState, callingDevice, calledDevice); }
            public void ServerLinkDown() { Seen("ServerLinkDown"); }
            public void ConferenceChanged(Conferencce conference) { Seen("ConferenceChanged", conference); }
            public void RecordingChanged(string callId, bool recording) { Seen("RecordingChanged", callId, recording); }
            public void DoNotDisturbChanged(bool doNotDisturbOn) { Seen("DoNotDisturbChanged", doNotDisturbOn); }
            public void VoiceMailSnapshotReceived(AVMMessage[] messages) { Seen("VoiceMailSnapshotReceived", messages); }
            public void VoiceMailMessageChanged(AVMMessage message) { Seen("VoiceMailMessageChanged", message); }
            public void CallLogChanged(callLogEntry entry) { Seen("CallLogChanged", entry); }
            public void InstantMessageReceived(IM im) { Seen("InstantMessageReceived", im); }

            /// <summary>
            /// Notifications the tests never wait for are dropped without being recorded.
            /// </summary>
            public void AdapterErrorOccured(AdapterError error) { }
            public void ForwardingChanged(ForwardingType forwardingType, bool forwardStatus, string forwardTo) { }
            public void MicrophoneMuteChanged(bool microphoneMuteOn) { }
            public void ServerLinkUp() { }
            public void OutOfService() { }
            public void BackInService() { }
            public void LoggedOut() { }
            public void PresenceChanged(PresenceState[] states) { }
            public void TelephonyPresenceChanged(TelephonyPresence presence) { }
            public void DirectoryChanged() { }
            public void PhotoChanged(string jid) { }

            private void Seen(params object[] record)
            {
                lock (seen)
                {
                    seen.Add(record);
                }
            }
        }
    }
}
