using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Framework;
using Microsoft.Win32;
using Moq;
using OneXEngine;
using OneXSparkXMLProvider;
using Xunit;

namespace LyncAddin.Tests
{
    /// <summary>
    /// The computer-mode (cm323) provider as OneXProviderFactory creates it, with the registry
    /// pointing at the OneX engine stand-in. Enable starts OneXEnginePath (the stand-in's
    /// onexcengine.exe, copied beside the tests); the engine that answers is the one the fixture
    /// runs in this process on the same port, so the tests can ring the user and see the digits.
    /// The copy Enable starts finds the port taken and exits. Call events are recorded at the
    /// ICallEventHandler.
    /// </summary>
    public class OneXSparkXMLProviderTests : IDisposable, IClassFixture<OneXSparkXMLProviderTests.Engine>
    {
        private const int Port = 16225;
        private const string MyExtension = "4001";
        private const string FarEnd = "+15559999";

        public class Engine : IDisposable
        {
            public readonly OneXEngineServer Server = new OneXEngineServer(Port);

            public Engine()
            {
                WriteRegistry();
                Server.Users[MyExtension] = "secret";
                Server.SetSetting("SipUserAccount", MyExtension);
                Server.SetSetting("SipProxyServerList", "127.0.0.1");
                Server.Start();
            }

            public void Dispose()
            {
                Server.Stop();
            }
        }

        private readonly OneXEngineServer server;
        private readonly List<CallEventArgs> events = new List<CallEventArgs>();
        private IProvider provider;

        public OneXSparkXMLProviderTests(Engine engine)
        {
            server = engine.Server;
            server.SetSetting("SipUserPassword", "secret");
        }

        public void Dispose()
        {
            if (provider != null)
            {
                provider.Disable();
            }
        }

        [Fact]
        public void EnablePutsTheProviderInService()
        {
            Assert.True(Create().Enable());
            Assert.True(provider.ProviderInService);
        }

        [Fact]
        public void WrongPasswordSetsIsInvalidLoginCredentials()
        {
            server.SetSetting("SipUserPassword", "wrong");
            Assert.False(Create().Enable());
            Assert.True(provider.IsInvalidLoginCredentials);
            Assert.False(provider.ProviderInService);
        }

        [Fact]
        public void CallMadeGoesConnectingThenConnected()
        {
            Enabled();
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:" + FarEnd));
            string session = WaitForState("connecting").SessionID;
            CallEventArgs connected = WaitForState("connected", session);
            Assert.Equal(FarEnd, connected.Called.DiallableNumber);
        }

        [Fact]
        public void IncomingCallIsAlertingAndAnswered()
        {
            Enabled();
            string session = server.RingUser(FarEnd, "Far End").ToString();
            CallEventArgs alerting = WaitForState("alerting", session);
            Assert.Equal(FarEnd, alerting.Calling.DiallableNumber);
            provider.AnswerCall(session);
            WaitForState("connected", session);
        }

        [Fact]
        public void HoldAndUnhold()
        {
            string session = Connected();
            provider.HoldCall(session);
            WaitForState("held", session);
            int afterHeld = events.Count;
            provider.RetrieveCall(session);
            WaitForState("connected", session, afterHeld);
        }

        [Fact]
        public void DtmfReachesTheEngine()
        {
            string session = Connected();
            string before = server.ReceivedDigits;
            provider.SendDialpadRequest(session, "42#");
            DateTime until = DateTime.Now.AddSeconds(10);
            while (server.ReceivedDigits == before && DateTime.Now < until)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(before + "42#", server.ReceivedDigits);
        }

        [Fact]
        public void EndCall()
        {
            string session = Connected();
            provider.EndCall(session);
            WaitForState("disconnected", session);
        }

        /// <summary>
        /// Builds the provider as the bootstrapper joins it: configuration from the registry, the
        /// account manager on it, the engine process manager, the factory registered with the
        /// preferred device manager, and the mode the user prefers (computer).
        /// </summary>
        private IProvider Create()
        {
            Tel.MyNumber = new TelURI("tel:" + MyExtension);

            Mock<IBootstrapper> bootstrapper = new Mock<IBootstrapper>();
            ConfigurationDataManager configuration = new ConfigurationDataManager(bootstrapper.Object);
            configuration.Enable();
            AccountManager.Instance.SetConfigurationDataManager(configuration);

            Mock<ILanguageManager> language = new Mock<ILanguageManager>();
            language.Setup(m => m.GetDisplayText(It.IsAny<string>())).Returns((string key) => key);

            bootstrapper.Setup(m => m.ConfigurationDataManager).Returns(configuration);
            bootstrapper.Setup(m => m.LanguageManager).Returns(language.Object);
            bootstrapper.Setup(m => m.ConversationManager).Returns(new Mock<IConversationManager>().Object);
            bootstrapper.Setup(m => m.ClientManager).Returns(new Mock<IClientManager>().Object);
            bootstrapper.Setup(m => m.PopupManager).Returns(new Mock<IPopupManager>().Object);
            bootstrapper.Setup(m => m.UserOptionsPaneManager).Returns(new Mock<IUserOptionsPaneManager>().Object);

            PreferredDeviceManager devices = new PreferredDeviceManager(bootstrapper.Object);
            bootstrapper.Setup(m => m.PreferredDeviceManager).Returns(devices);
            devices.Initialize();

            OneXProcessManager processManager = new OneXProcessManager(bootstrapper.Object);
            processManager.Initialize();
            OneXProviderFactory factory = new OneXProviderFactory(bootstrapper.Object, processManager);
            factory.Initialize();
            devices.AddProviderFactory(factory.GetProviderType(), factory);
            devices.DefinedProvider();
            devices.PreferredProviderType = ProviderType.GetProviderType("cm323");
            provider = devices.GetPreferredProvider();

            Mock<ICallEventHandler> handler = new Mock<ICallEventHandler>();
            handler.Setup(m => m.HandleCallEvent(It.IsAny<AbstractEventArgs>()))
                .Callback((AbstractEventArgs e) => { lock (events) { if (e is CallEventArgs) events.Add((CallEventArgs)e); } });
            provider.SetCallEventHandler(handler.Object);
            provider.SetAudioEventHandler(new Mock<IAudioManager>().Object);
            return provider;
        }

        private void Enabled()
        {
            Assert.True(Create().Enable());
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

        private CallEventArgs WaitForState(string state, string session = null, int from = 0)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < until)
            {
                lock (events)
                {
                    CallEventArgs found = events.Skip(from).FirstOrDefault(e => e.State == state && (session == null || e.SessionID == session));
                    if (found != null)
                    {
                        return found;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no " + state + " event; got: " + string.Join(", ", events.Select(e => e.State)));
        }

        /// <summary>
        /// What an installer and an earlier start leave: the Lync client is present, computer
        /// mode is active, the engine's address and folder, and the engine already configured
        /// from configurator.xml (the machine's and the user's OneXConfigured stamps match).
        /// </summary>
        private static void WriteRegistry()
        {
            string wow = Environment.Is64BitOperatingSystem ? "Wow6432Node\\" : string.Empty;
            string app = "SOFTWARE\\" + wow + "Galdevia\\Galdevia Microsoft Lync Integration";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\" + wow + "Microsoft\\Active Setup\\Installed Components\\{0EEB34F6-991D-4a1b-8EEB-772DA0EADB22}"))
            {
                key.SetValue("ComponentID", "Microsoft Lync");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(app))
            {
                key.SetValue("ActiveProvider", "cm323");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(app + "\\OneXSparkXMLProvider"))
            {
                key.SetValue("ServerIP", "127.0.0.1");
                key.SetValue("ServerPort", Port.ToString());
                key.SetValue("OneXEnginePath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar);
                key.SetValue("OneXEnableTimeout", "30");
                key.SetValue("OneXConfigured", "tests");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration\\OneXSparkXMLProvider"))
            {
                key.SetValue("OneXConfigured", "tests");
            }
        }
    }
}
