/*
 * Runs the REST provider end to end against a local HTTP server on port 18080. Each test builds
 * the provider through its factory with mocked bootstrapper services, enables it, sends call or
 * forwarding requests, and then polls the events the provider reports. Call events arrive on other
 * threads, so they are collected under a lock into one list. WaitForState scans that list until a
 * matching event appears or ten seconds pass. The conversation manager mock answers from the same
 * list, so it reports the sessions whose last recorded state is not disconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Framework;
using Microsoft.Win32;
using Moq;
using RestServer;
using Xunit;

// Tel.MyNumber, the registry and the providers' in-service flags are process-wide: test classes
// that set them must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LyncAddin.Tests
{
    /// <summary>
    /// The "rest" provider as RestProviderFactory creates it, against the CS1K REST stand-in on
    /// 127.0.0.1, with the registry pointing at it. Call events are recorded at the
    /// ICallEventHandler; the conversation manager reports the recorded sessions that are in a
    /// call, as the program's own does.
    /// </summary>
    public class RestProviderTests : IDisposable
    {
        /// <summary>
        /// WriteRegistry writes this value as ServerPort, and the server listens on it, so the
        /// provider reaches this server.
        /// </summary>
        private const int Port = 18080;
        /// <summary>
        /// The constructor registers this line on the server, so a provider created with it comes
        /// into service at once.
        /// </summary>
        private const string MyLine = "+15551234";
        private const string FarEnd = "+15559999";

        private readonly Cs1kRestServer server = new Cs1kRestServer(Port);
        /// <summary>
        /// The handler callback adds to this list on the provider's threads, and the helpers read
        /// it under the same lock.
        /// </summary>
        private readonly List<CallEventArgs> events = new List<CallEventArgs>();
        private readonly Mock<ICallForwardingManager> forwarding = new Mock<ICallForwardingManager>();
        private readonly Mock<IConversationManager> conversations = new Mock<IConversationManager>();
        private readonly Mock<IBootstrapper> bootstrapper = new Mock<IBootstrapper>();
        /// <summary>
        /// Create assigns this field. It stays null in a test that never calls Create, and Dispose
        /// skips Disable in that case.
        /// </summary>
        private IProvider provider;

        public RestProviderTests()
        {
            WriteRegistry();
            server.AnswerDelayMs = 300;
            server.AddLine(MyLine);
            server.Start();
        }

        public void Dispose()
        {
            if (provider != null)
            {
                // The provider is disabled before the server stops.
                provider.Disable();
            }
            server.Stop();
        }

        [Fact]
        public void SignedInUsersWorkNumberIsTheLine()
        {
            // The Lync client stand-in's signed-in user, read when the client is first asked for.
            File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lyncclient.contacts"),
                new[] { "self sip:ann.lee@example.com|Ann Lee|tel:" + MyLine });
            // This clears any number left by an earlier test, and Create(null) leaves the cleared
            // value in place. The number therefore has to come from the contact written above.
            Tel.MyNumber = Tel.EMPTY;
            Create(null);
            // MyLine is the only line the server knows. The provider can only be in service
            // afterwards if the number it uses is the contact's tel value.
            Assert.True(new LyncAddinContactManager(bootstrapper.Object).Enable());
            Assert.True(provider.Enable());
            Assert.True(provider.ProviderInService);
            Assert.Equal("Ann Lee", bootstrapper.Object.ConfigurationDataManager.MyClientName);
        }

        [Fact]
        public void CallToANumberWithoutDigitsFails()
        {
            Enabled();
            // A URL call to tel:call-me; the failure's popup needs the WPF application, which isn't here.
            Record.Exception(() => provider.MakeCall(Tel.MyNumber, new TelString("call-me")));
            WaitForState("failed");
            // The call must fail without ever reaching connected.
            Assert.DoesNotContain(events, e => e.State == "connected");
        }

        [Fact]
        public void UnknownLineIsOutOfServiceUntilProvisioned()
        {
            // The server does not know this number yet. Enable still returns true, but the
            // provider is out of service.
            Assert.True(Create("+15550000").Enable());
            Assert.False(provider.ProviderInService);

            // The polling thread keeps querying the line and comes back through its mailbox.
            server.AddLine("+15550000");
            WaitFor(() => provider.ProviderInService);
            // When the line comes back into service, the conversation manager is told about the
            // restore.
            conversations.Verify(m => m.HandleServiceProviderRestore());

            // Every poll sets the process-wide certificate callback; it holds the provider's check once.
            Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
        }

        [Fact]
        public void CallMadeReachesConnectingAndConnected()
        {
            Enabled();
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:" + FarEnd));
            // No session filter is given, so this takes the first connecting event recorded. With
            // a fresh provider, that event belongs to this call.
            string session = WaitForState("connecting").SessionID;
            CallEventArgs connected = WaitForState("connected", session);
            // DiallableNumber holds the bare number, without the "tel:" prefix the call was made
            // with.
            Assert.Equal(FarEnd, connected.Called.DiallableNumber);
        }

        [Fact]
        public void IncomingCallIsAlertingAndAnswered()
        {
            Enabled();
            // RingLine returns the session id the server gave the incoming call, which is used to
            // match events.
            string session = server.RingLine(MyLine, FarEnd);
            CallEventArgs alerting = WaitForState("alerting", session);
            Assert.Equal(FarEnd, alerting.Calling.DiallableNumber);
            provider.AnswerCall(session);
            WaitForState("connected", session);
        }

        [Fact]
        public void IncomingCallIsRedirected()
        {
            Enabled();
            string session = server.RingLine(MyLine, FarEnd);
            WaitForState("alerting", session);
            provider.RedirectCall(session, new TelURI("tel:+15557777"));
            WaitForState("redirected", session);
            // The server must list the redirect target among the session's parties.
            Assert.Contains("+15557777", server.GetParties(session));
        }

        [Fact]
        public void HoldAndRetrieve()
        {
            string session = Connected();
            provider.HoldCall(session);
            WaitForState("held", session);
            provider.RetrieveCall(session);
            // Passing events.Count skips everything recorded so far, including the connected event
            // from before the hold. Only a connected event after the retrieve can match.
            WaitForState("connected", session, events.Count);
        }

        [Fact]
        public void EndCall()
        {
            string session = Connected();
            provider.EndCall(session);
            WaitForState("disconnected", session);
        }

        [Fact]
        public void DtmfReachesTheServer()
        {
            string session = Connected();
            provider.SendDialpadRequest(session, "42#");
            // There is no wait here, so the digits must already be on the server when
            // SendDialpadRequest returns.
            Assert.Equal("42#", server.GetDigits(session));
        }

        [Fact]
        public void ForwardingSetReadAndCancelled()
        {
            Enabled();
            string forwards = provider.GetForwardsHref("tel:" + MyLine);
            string forward = provider.SetCallForwarding(forwards, new TelURI("tel:+15557777"));
            Assert.False(string.IsNullOrEmpty(forward));
            Assert.Equal("+15557777", server.GetForward(MyLine));

            StringStringDictionary status = provider.GetCallForwardingStatus(forwards);
            // The status reports the target with the "tel:" prefix, while the server stores the
            // bare number.
            Assert.Equal("tel:+15557777", status["endpointuri"]);
            Assert.Equal(forward, status["forwardhref"]);

            provider.CancelCallForwarding(forward);
            Assert.Null(server.GetForward(MyLine));
            // Once forwarding is cancelled, the status dictionary has no entries.
            Assert.Empty(provider.GetCallForwardingStatus(forwards));
            // The forwarding handler must have been told both that forwarding was enabled and that
            // it was disabled.
            forwarding.VerifySet(m => m.CallForwardingEnabled = true);
            forwarding.VerifySet(m => m.CallForwardingEnabled = false);
        }

        /// <summary>
        /// Builds a provider without enabling it. The call event handler is attached before
        /// returning, so every event after the caller's Enable is recorded. Passing null keeps the
        /// current Tel.MyNumber.
        /// </summary>
        private IProvider Create(string myNumber)
        {
            if (myNumber != null)
            {
                Tel.MyNumber = new TelURI("tel:" + myNumber);
            }

            ConfigurationDataManager configuration = new ConfigurationDataManager(bootstrapper.Object);
            configuration.Enable();

            Mock<ILanguageManager> language = new Mock<ILanguageManager>();
            // Each display-text key comes back as its own text, so no language resources are
            // loaded.
            language.Setup(m => m.GetDisplayText(It.IsAny<string>())).Returns((string key) => key);

            // The lambda runs on every call, so the mock reflects the events recorded at that
            // moment.
            conversations.Setup(m => m.GetConversationsInACall()).Returns(() => ConversationsInACall());

            bootstrapper.Setup(m => m.ConfigurationDataManager).Returns(configuration);
            bootstrapper.Setup(m => m.LanguageManager).Returns(language.Object);
            bootstrapper.Setup(m => m.ConversationManager).Returns(conversations.Object);

            IProviderFactory factory = new RestProvider.RestProviderFactory(bootstrapper.Object);
            factory.Initialize();
            provider = factory.CreateProvider();

            Mock<ICallEventHandler> handler = new Mock<ICallEventHandler>();
            handler.Setup(m => m.HandleCallEvent(It.IsAny<AbstractEventArgs>()))
                .Callback((AbstractEventArgs e) => { lock (events) { events.Add((CallEventArgs)e); } });
            provider.SetCallEventHandler(handler.Object);
            provider.SetCallForwardingEventHandler(forwarding.Object);
            return provider;
        }

        private void Enabled()
        {
            Assert.True(Create(MyLine).Enable());
            Assert.True(provider.ProviderInService);
        }

        private string Connected()
        {
            Enabled();
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:" + FarEnd));
            string session = WaitForState("connecting").SessionID;
            WaitForState("connected", session);
            return session;
        }

        /// <summary>What the program's conversation manager would hold: the recorded sessions still in a call.</summary>
        private IList<IConversation> ConversationsInACall()
        {
            lock (events)
            {
                // For example, the events s1 connecting, s1 connected, s1 disconnected and s2
                // alerting yield one conversation, s2. Events with an empty session id are never
                // counted.
                return events.GroupBy(e => e.SessionID)
                    .Where(g => !string.IsNullOrEmpty(g.Key) && g.Last().State != "disconnected")
                    .Select(g => Mock.Of<IConversation>(c => c.SessionID == g.Key))
                    .ToList();
            }
        }

        private CallEventArgs WaitForState(string state, string session = null, int from = 0)
        {
            CallEventArgs found = null;
            WaitFor(() =>
            {
                lock (events)
                {
                    // This returns the first match at or after index from. A null session matches
                    // any session.
                    found = events.Skip(from).FirstOrDefault(e => e.State == state && (session == null || e.SessionID == session));
                }
                return found != null;
            }, "no " + state + " event");
            return found;
        }

        private void WaitFor(Func<bool> condition, string what = "condition")
        {
            // The condition is checked every 50 ms until the ten-second deadline passes.
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    lock (events)
                    {
                        // The timeout message lists every recorded state in order, to show how far
                        // the call got.
                        throw new TimeoutException(what + " within 10 s; events: " + string.Join(", ", events.Select(e => e.State)));
                    }
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>The values an installer writes: the Lync client is present, and the REST server's address.</summary>
        private static void WriteRegistry()
        {
            // On a 64-bit system, the values go under Wow6432Node, which is where a 32-bit
            // process's view of this key points.
            string wow = Environment.Is64BitOperatingSystem ? "Wow6432Node\\" : string.Empty;
            // A ComponentID value under this key marks the client as installed.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\" + wow + "Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}"))
            {
                key.SetValue("ComponentID", "Microsoft Lync");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\" + wow + "Galdevia\\Galdevia Microsoft Lync Integration\\RestProvider"))
            {
                key.SetValue("ServerIP", "127.0.0.1");
                key.SetValue("ServerPort", Port.ToString());
                // Ports and flags are written as strings. With HTTPS off, the provider talks plain
                // HTTP to the local server.
                key.SetValue("HttpsEnabled", "false");
            }
        }
    }
}
