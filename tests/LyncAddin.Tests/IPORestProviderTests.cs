/*
 * Runs the REST-based provider end to end against an IpoServer on a fixed local port. Each test
 * writes the account to the registry and builds the provider through its factory with a mocked
 * bootstrapper, language manager and conversation manager. It then drives logins, calls,
 * conferences, forwarding and service loss. Events arrive on other threads and are appended, under
 * the lock on events, to the events or conferenceEvents list. The tests poll these lists through
 * WaitForState, WaitForConference and WaitFor, each giving up after 10 seconds. Create must run
 * before Enable, since it attaches the handler that records the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Framework;
using IPOfficeServer;
using Microsoft.Win32;
using Moq;
using Xunit;

namespace LyncAddin.Tests
{
    /// <summary>
    /// The "iporest" provider as IPORestProviderFactory creates it, against the IP Office stand-in on
    /// 127.0.0.1, with the user's account in the registry. Call events are recorded at the
    /// ICallEventHandler.
    /// </summary>
    public class IPORestProviderTests : IDisposable
    {
        /// <summary>
        /// The same value goes to the server and to the ServerPort registry value;
        /// UnreachableServerIsReported points the registry at Port + 1, where this fixture starts
        /// no server.
        /// </summary>
        private const int Port = 18095;
        private const string MyExtension = "201";
        /// <summary>
        /// Assertions compare this with the DiallableNumber of the events' Called or Calling party.
        /// </summary>
        private const string FarEnd = "5551234";
        /// <summary>
        /// A per-user key: WriteRegistry rewrites the account values here and deletes any DialPlan
        /// values before each test.
        /// </summary>
        private const string IpoKey = "SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration\\IPORestProvider";

        private readonly IpoServer server = new IpoServer(Port);
        /// <summary>
        /// The provider fills this from its own threads through the handler in Create; every read
        /// and write locks this list, and that same lock also guards conferenceEvents.
        /// </summary>
        private readonly List<CallEventArgs> events = new List<CallEventArgs>();
        private readonly List<ConferenceEventArgs> conferenceEvents = new List<ConferenceEventArgs>();
        private readonly Mock<ICallForwardingManager> forwarding = new Mock<ICallForwardingManager>();
        private readonly Mock<IConversationManager> conversations = new Mock<IConversationManager>();
        /// <summary>
        /// Set by Create; it stays null in a test that never creates a provider, which Dispose
        /// checks.
        /// </summary>
        private IProvider provider;

        public IPORestProviderTests()
        {
            // Writes the correct password; a test that needs a wrong password or port calls
            // WriteRegistry again before Create.
            WriteRegistry("1234", Port);
            // Gives the server 200 ms before it answers, leaving time between the connecting and
            // connected events that the tests wait for in turn.
            server.AnswerDelayMs = 200;
            // Extension and password match the UserAccount and UserPassword values that
            // WriteRegistry writes, so Enable's login succeeds.
            server.AddUser(MyExtension, "1234", MyExtension);
            server.Start();
        }

        public void Dispose()
        {
            if (provider != null)
            {
                provider.Disable();
            }
            server.Stop();
            // MyDiallingRules is static; clearing it keeps one test's dialling rules out of the
            // next.
            Tel.MyDiallingRules = null;
        }

        [Fact]
        public void EnablePutsTheProviderInService()
        {
            Assert.True(Create().Enable());
            Assert.True(provider.ProviderInService);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // Overwrites the password the constructor wrote, while the server still expects 1234.
            WriteRegistry("wrong", Port);
            Assert.False(Create().Enable());
            Assert.True(provider.IsInvalidLoginCredentials);
            Assert.False(provider.ProviderInService);
        }

        [Fact]
        public void UnreachableServerIsReported()
        {
            WriteRegistry("1234", Port + 1);
            Assert.False(Create().Enable());
            Assert.True(provider.ServerUnreachable);
            // An unreachable server must not be reported as bad credentials.
            Assert.False(provider.IsInvalidLoginCredentials);
        }

        [Fact]
        public void AccountSettingsAreStoredAndLoggedInWith()
        {
            WriteRegistry("wrong", Port);
            // Enable fails first, leaving a provider that is created but out of service.
            Assert.False(Create().Enable());

            StringStringDictionary updates = new StringStringDictionary();
            updates.Add("SipUserPassword", "1234");
            // SetAccountSettings takes the new password under SipUserPassword and logs in with it,
            // so no second Enable is needed.
            Assert.True(provider.SetAccountSettings(updates));
            Assert.True(provider.ProviderInService);
        }

        [Fact]
        public void CallMadeIsConnectedAndEnded()
        {
            Enabled();
            // The conversation making the call takes the call id the server names it with.
            Tel farEnd = new TelURI("tel:" + FarEnd);
            Mock<IConversation> making = new Mock<IConversation>();
            making.SetupProperty(c => c.SessionID);
            making.Setup(c => c.State).Returns("makingcall");
            making.Setup(c => c.Called).Returns(farEnd);
            conversations.Setup(m => m.ActiveConversation).Returns(making.Object);

            provider.MakeCall(Tel.MyNumber, farEnd);
            // No session filter: the first connecting event is this call's, as no other call
            // exists yet.
            string session = WaitForState("connecting").SessionID;
            Assert.Equal(session, making.Object.SessionID);
            CallEventArgs connected = WaitForState("connected", session);
            // The constructor deleted every dial plan value, so the number comes back exactly as
            // given.
            Assert.Equal(FarEnd, connected.Called.DiallableNumber);

            provider.EndCall(session);
            WaitForState("disconnected", session);
        }

        [Fact]
        public void IncomingCallIsAlertingAndAnswered()
        {
            Enabled();
            string session = server.RingUser(MyExtension, FarEnd);
            CallEventArgs alerting = WaitForState("alerting", session);
            Assert.Equal(FarEnd, alerting.Calling.DiallableNumber);
            // ExtractSupportedFunctionsFromResponse maps each session id to the actions the server
            // allows on it; a ringing call must offer answer.
            Assert.Contains("answer", provider.ExtractSupportedFunctionsFromResponse()[session]);

            provider.AnswerCall(session);
            WaitForState("connected", session);
        }

        [Fact]
        public void IncomingCallIsRedirected()
        {
            Enabled();
            string session = server.RingUser(MyExtension, FarEnd);
            WaitForState("alerting", session);
            provider.RedirectCall(session, new TelURI("tel:5557777"));
            WaitForState("disconnected", session);
            // After the redirect, the server's party list for the call holds the new number.
            Assert.Contains("5557777", server.Parties(session));
        }

        [Fact]
        public void HoldAndRetrieve()
        {
            string session = Connected();
            provider.HoldCall(session);
            WaitForState("held", session);
            Assert.Contains("retrieve", provider.ExtractSupportedFunctionsFromResponse()[session]);

            provider.RetrieveCall(session);
            // Passing events.Count skips the connected event from before the hold, so only a new
            // connected event ends the wait.
            WaitForState("connected", session, events.Count);
        }

        [Fact]
        public void TransferJoinsTheHeldAndTheActiveCall()
        {
            string held = Connected();
            provider.HoldCall(held);
            WaitForState("held", held);
            // Events from this index on belong to the second call. For example, if the first call
            // has produced four events, those are skipped, so the null session filter finds the
            // new call's connecting event.
            int from = events.Count;
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:5552222"));
            string active = WaitForState("connecting", null, from).SessionID;
            WaitForState("connected", active, from);

            // Both calls must leave the user once they are joined.
            provider.TransferCall(held, active);
            WaitForState("disconnected", held, from);
            WaitForState("disconnected", active, from);
        }

        [Fact]
        public void ConferenceJoinsTheHeldCallToTheLeadingCall()
        {
            string held = Connected();
            provider.HoldCall(held);
            WaitForState("held", held);
            int from = events.Count;
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:5552222"));
            string leader = WaitForState("connecting", null, from).SessionID;
            WaitForState("connected", leader, from);

            // As AddinConference drives it: create, the leader joins, then the other call.
            IConversation leading = Mock.Of<IConversation>(c => c.SessionID == leader);
            // CreateConference finds the leading call through ActiveConference; the conference it
            // reports is identified by the leader's session id, which is why both ids in the next
            // wait are leader.
            conversations.Setup(m => m.ActiveConference).Returns(Mock.Of<IConference>(c => c.LeaderConversation == leading));
            provider.CreateConference();
            WaitForConference("conferenceCreated", leader, leader);
            provider.JoinToConference(leader, leader);
            WaitForConference("conferenceJoined", leader, leader);
            // The held call joins last, and its far end then appears among the leader's parties on
            // the server.
            provider.JoinToConference(held, leader);
            WaitForConference("conferenceJoined", leader, held);
            Assert.Contains(FarEnd, server.Parties(leader));
        }

        [Fact]
        public void DialPlanFromTheRegistryShapesTheNumberDialled()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IpoKey))
            {
                key.SetValue("DialPlanOutsideLineAccessCode", "9");
                key.SetValue("DialPlanCountryCode", "1");
                key.SetValue("DialPlanAreaCode", "613");
                key.SetValue("DialPlanLongDistanceAccessCode", "1");
                key.SetValue("DialPlanInternationalAccessCode", "011");
                // Three digits, matching the extension 201.
                key.SetValue("DialPlanExtensionLengthList", "3");
                key.SetValue("DialPlanNationalPhoneNumbLengthList", "10");
            }
            // The values are written after the constructor deleted the old ones, so this Create
            // reads them.
            Enabled();
            // Country 1 but area 416, not 613: long distance, so the server should see 9 + 1 +
            // 4165551234 = 914165551234.
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:+14165551234"));
            string session = WaitForState("connecting").SessionID;
            Assert.Contains("914165551234", server.Parties(session));
        }

        [Fact]
        public void SwitchOutOfServiceAndBackLogsInAgain()
        {
            Enabled();
            server.SetSwitchInService(false);
            // Called reads the mocked conversation manager's recorded invocations, so the provider
            // reporting the switch lost or restored shows up as a call on that mock.
            WaitFor(() => Called("HandleServiceProviderOutofService"), "not out of service");
            Assert.False(provider.ProviderInService);

            server.SetSwitchInService(true);
            WaitFor(() => Called("HandleServiceProviderRestore"), "not back in service");
            Assert.True(provider.ProviderInService);
            // The events of the new session come through.
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:" + FarEnd));
            WaitForState("connected", WaitForState("connecting").SessionID);
        }

        [Fact]
        public void DtmfReachesTheServer()
        {
            string session = Connected();
            provider.SendDialpadRequest(session, "42#");
            // Asserted without waiting, so the digits must have reached the server by the time
            // SendDialpadRequest returns.
            Assert.Equal("42#", server.DigitsSent(session));
        }

        [Fact]
        public void ForwardingSetReadAndCancelled()
        {
            Enabled();
            // The href taken from the user's own URI is the one used to set, read and cancel
            // forwarding.
            string forwards = provider.GetForwardsHref(Tel.MyNumber.Uri);
            string forward = provider.SetCallForwarding(forwards, new TelURI("tel:5557777"));
            Assert.False(string.IsNullOrEmpty(forward));

            StringStringDictionary status = provider.GetCallForwardingStatus(forwards);
            Assert.Equal("tel:5557777", status["endpointuri"]);
            Assert.Equal(forward, status["forwardhref"]);

            provider.CancelCallForwarding(forward);
            // Once cancelled, the status comes back as an empty dictionary.
            Assert.Empty(provider.GetCallForwardingStatus(forwards));
            // The provider must have told the forwarding manager that forwarding was both turned
            // on and turned off.
            forwarding.VerifySet(m => m.CallForwardingEnabled = true);
            forwarding.VerifySet(m => m.CallForwardingEnabled = false);
            // The server's forwarding events reach the call forwarding manager too.
            WaitFor(() => forwarding.Invocations.Count(i => i.Method.Name == "HandleCallForwardingEvent") == 2, "no forwarding events");
        }

        private IProvider Create()
        {
            // Tel.MyNumber is static and is set before the provider is built; the tests then pass
            // it as the calling party.
            Tel.MyNumber = new TelURI("tel:" + MyExtension);

            Mock<IBootstrapper> bootstrapper = new Mock<IBootstrapper>();
            ConfigurationDataManager configuration = new ConfigurationDataManager(bootstrapper.Object);
            configuration.Enable();
            // AccountManager is a single shared instance, so each test points it at its own
            // configuration manager.
            AccountManager.Instance.SetConfigurationDataManager(configuration);

            Mock<ILanguageManager> language = new Mock<ILanguageManager>();
            // Display text is the key itself, so no language data is needed.
            language.Setup(m => m.GetDisplayText(It.IsAny<string>())).Returns((string key) => key);

            bootstrapper.Setup(m => m.ConfigurationDataManager).Returns(configuration);
            bootstrapper.Setup(m => m.LanguageManager).Returns(language.Object);
            bootstrapper.Setup(m => m.ConversationManager).Returns(conversations.Object);

            IProviderFactory factory = new IPORestProvider.IPORestProviderFactory(bootstrapper.Object);
            // Initialize runs before CreateProvider.
            factory.Initialize();
            provider = factory.CreateProvider();

            Mock<ICallEventHandler> handler = new Mock<ICallEventHandler>();
            handler.Setup(m => m.HandleCallEvent(It.IsAny<AbstractEventArgs>()))
                .Callback((AbstractEventArgs e) =>
                {
                    // One lock, taken on events, guards both lists.
                    lock (events)
                    {
                        // Conference events are kept apart; every other event is treated as a
                        // CallEventArgs.
                        if (e is ConferenceEventArgs) { conferenceEvents.Add((ConferenceEventArgs)e); } else { events.Add((CallEventArgs)e); }
                    }
                });
            provider.SetCallEventHandler(handler.Object);
            provider.SetCallForwardingEventHandler(forwarding.Object);
            return provider;
        }

        private void Enabled()
        {
            Assert.True(Create().Enable());
        }

        private string Connected()
        {
            Enabled();
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:" + FarEnd));
            string session = WaitForState("connecting").SessionID;
            WaitForState("connected", session);
            return session;
        }

        /// <summary>
        /// Returns the first event at or after index from that has the given state and, if session
        /// is not null, that session id. The lock is held only while scanning, so the handler can
        /// append between polls.
        /// </summary>
        private CallEventArgs WaitForState(string state, string session = null, int from = 0)
        {
            CallEventArgs found = null;
            WaitFor(() =>
            {
                lock (events)
                {
                    found = events.Skip(from).FirstOrDefault(e => e.State == state && (session == null || e.SessionID == session));
                }
                return found != null;
            }, "no " + state + " event");
            return found;
        }

        /// <summary>
        /// Matches state, conference id and session id together; this list is guarded by the lock
        /// on events.
        /// </summary>
        private void WaitForConference(string state, string conference, string session)
        {
            WaitFor(() =>
            {
                lock (events)
                {
                    return conferenceEvents.Any(e => e.State == state && e.ConferenceID == conference && e.SessionID == session);
                }
            }, "no " + state + " for " + session);
        }

        private bool Called(string conversationManagerMethod)
        {
            return conversations.Invocations.Any(i => i.Method.Name == conversationManagerMethod);
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds. On timeout the message lists every recorded
        /// state, for example "no connected event within 10 s; events: connecting, disconnected".
        /// </summary>
        private void WaitFor(Func<bool> condition, string what)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    lock (events)
                    {
                        throw new TimeoutException(what + " within 10 s; events: " + string.Join(", ", events.Select(e => e.State)));
                    }
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>What an installer and the user's settings leave: the Lync client is present, and the user's IP Office account.</summary>
        private static void WriteRegistry(string password, int port)
        {
            // On 64-bit Windows the 32-bit view of LocalMachine\SOFTWARE is the Wow6432Node
            // branch.
            string wow = Environment.Is64BitOperatingSystem ? "Wow6432Node\\" : string.Empty;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\" + wow + "Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}"))
            {
                key.SetValue("ComponentID", "Microsoft Lync");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IpoKey))
            {
                // No dial plan unless a test writes one.
                foreach (string name in key.GetValueNames().Where(n => n.StartsWith("DialPlan")))
                {
                    key.DeleteValue(name);
                }
                key.SetValue("ServerIP", "127.0.0.1");
                // Stored as a string, like the other values.
                key.SetValue("ServerPort", port.ToString());
                key.SetValue("UserAccount", MyExtension);
                key.SetValue("UserPassword", password);
            }
        }
    }
}
