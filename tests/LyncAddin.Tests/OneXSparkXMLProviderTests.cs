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
    /// The copy Enable starts finds the port taken and exits. Call, audio and video events are
    /// recorded at the handlers the provider is given. Enable's handshake with the engine takes
    /// seconds (a step each half second), so a provider left in service is handed to the next
    /// test, with its calls ended; a test that creates its own provider disables it first.
    /// </summary>
    public class OneXSparkXMLProviderTests : IDisposable, IClassFixture<OneXSparkXMLProviderTests.Engine>
    {
        private const int Port = 16225;
        private const string MyExtension = "4001";
        private const string FarEnd = "+15559999";
        private const string OtherEnd = "+15558888";

        /// <summary>The video settings VideoManager.RequestGetVideoSettings asks for.</summary>
        private static readonly string[] VideoSettings =
        {
            "EnableH263", "EnableH264", "EnableH2631998", "EnableVideo", "UserEnableVideo",
            "UserSessionMaxBitRate", "VideoLicensed", "VideoPreferredCamera"
        };

        public class Engine : IDisposable
        {
            public readonly OneXEngineServer Server = new OneXEngineServer(Port);

            /// <summary>The provider a test left in service, and the bootstrapper it was built with.</summary>
            public IProvider Provider;
            public Mock<IBootstrapper> Bootstrapper;

            public Engine()
            {
                WriteRegistry();
                Server.Users[MyExtension] = "secret";
                Server.Features["ec500"] = "off";
                Server.Features["extnd-call"] = "off";
                Server.SetSetting("SipUserAccount", MyExtension);
                Server.SetSetting("SipProxyServerList", "127.0.0.1");
                Server.Start();
            }

            public void Dispose()
            {
                if (Provider != null)
                {
                    Provider.Disable();
                }
                Server.Stop();
            }
        }

        private readonly Engine engine;
        private readonly OneXEngineServer server;
        private readonly List<CallEventArgs> events = new List<CallEventArgs>();
        private readonly List<AudioSettingEventArgs> audioEvents = new List<AudioSettingEventArgs>();
        private readonly List<VideoEventArgs> videoEvents = new List<VideoEventArgs>();
        private IProvider provider;
        private Mock<IBootstrapper> bootstrapper;
        private Mock<IAudioManager> audioHandler;
        private AddinConference conference;

        public OneXSparkXMLProviderTests(Engine engine)
        {
            this.engine = engine;
            server = engine.Server;
            server.SetSetting("SipUserPassword", "secret");
        }

        public void Dispose()
        {
            if (conference != null)
            {
                conference.CleanUp();
            }
            if (provider == null)
            {
                return;
            }
            if (provider.ProviderInService)
            {
                EndCallsLeftUp();
                engine.Provider = provider;
                engine.Bootstrapper = bootstrapper;
            }
            else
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
            string session = server.RingUser(MyExtension, FarEnd, "Far End").ToString();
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
        /// The call bar's transfer (AddinConversationManager.TransferCall): the first call's party
        /// is put through to the second's, and both calls leave the user.
        /// </summary>
        [Fact]
        public void TransferPutsTheFirstCallThroughToTheSecond()
        {
            string first = Connected();
            string second = Call(OtherEnd);
            provider.TransferCall(first, second);
            WaitForState("disconnected", first);
            WaitForState("disconnected", second);
        }

        /// <summary>
        /// The call bar's conference (AddinConversationManager.JoinConference): an AddinConference
        /// around the two calls, given the provider's conference events as the call event handler
        /// passes them on, joins the leader and then the other call, which it hands to the leader.
        /// Its StartConference, hold, resume and end ask the provider only once
        /// PreferredDeviceManager.Enable has marked the provider enabled, which needs the WPF
        /// dispatcher; here the test asks. Held and resumed, the leader shows it; the participant
        /// dropped, its call ends; ended, the leader's call ends with it.
        /// </summary>
        [Fact]
        public void ConferenceJoinedHeldResumedDroppedAndEnded()
        {
            string first = Connected(), second = Call(OtherEnd);
            Mock<IConversation> leader = Conversation(first, FarEnd);
            Mock<IConversation> joining = Conversation(second, OtherEnd);
            List<string> shown = new List<string>();
            leader.Setup(c => c.HandleCallEvent(It.IsAny<CallEventArgs>())).Callback((CallEventArgs e) => { lock (shown) shown.Add(e.State); });
            bool handedOver = false;
            joining.Setup(c => c.HandleCallEvent(It.Is<CallEventArgs>(e => e.State == "disconnected"))).Callback(() => handedOver = true);
            conference = new AddinConference(bootstrapper.Object, leader.Object, joining.Object);
            provider.CreateConference();
            WaitUntil(() => handedOver, "the second call joined");
            leader.Verify(c => c.AddConferenceParticipant(joining.Object.Participants.Values.First()));

            provider.HoldConference(conference.ConferenceId);
            WaitUntil(() => Count(shown) == 1, "the conference held");
            provider.UnholdConference(conference.ConferenceId);
            WaitUntil(() => Count(shown) == 2, "the conference resumed");
            provider.RemoveFromConference(second, conference.ConferenceId);
            WaitForState("disconnected", second);
            provider.EndConference(conference.ConferenceId, first);
            WaitForState("disconnected", first);
            WaitUntil(() => Count(shown) == 3, "the conference ended");
            Assert.Equal(new[] { "held", "connected", "disconnected" }, shown);
        }

        /// <summary>
        /// The call bar's mute button goes through the audio manager; the engine's mute state
        /// reaches the audio manager before the answer, which confirms it.
        /// </summary>
        [Fact]
        public void MicrophoneMuteAndUnmute()
        {
            Connected();
            AudioManager audio = Audio();
            AudioAnswer(audio.MuteMicrophone, "MuteMediaResponse");
            Assert.True(audioHandler.Object.AudioMuted);
            AudioAnswer(audio.UnmuteMicrophone, "UnmuteMediaResponse");
            Assert.False(audioHandler.Object.AudioMuted);
        }

        /// <summary>
        /// The volume slider and the speaker mute button, through the audio manager, on the
        /// playback device the engine reports as preferred; the answers to a mute and an unmute
        /// are told apart from a plain volume answer.
        /// </summary>
        [Fact]
        public void SpeakerVolumeAndMute()
        {
            Enabled();
            AudioManager audio = Audio();
            AudioSettingEventArgs report = AudioAnswer(audio.GetAudioDevicesStatus, "GetAudioDevicesResponse");
            string speaker = report.PreferredPlaybackDevice;
            Func<int> volume = () => AudioAnswer(() => audio.GetAudioDeviceVolume("playback", speaker), "GetVolumeResponse").PreferredPlaybackVolume;

            Assert.Equal(0, AudioAnswer(() => audio.SetAudioDeviceVolume("playback", speaker, 40, report.PlaybackDeviceDictionary[speaker].Guid), "SetVolumeResponse").StatusCode);
            Assert.Equal(40, volume());
            Assert.Equal(0, AudioAnswer(() => audio.MuteUnmuteSpeaker("playback", speaker, 0, true), "MuteSpeakerResponse").StatusCode);
            Assert.Equal(0, volume());
            Assert.Equal(0, AudioAnswer(() => audio.MuteUnmuteSpeaker("playback", speaker, 40, false), "UnMuteSpeakerResponse").StatusCode);
            Assert.Equal(40, volume());
        }

        /// <summary>
        /// The audio settings page: the devices the engine reports, another playback device chosen
        /// (with the microphone kept and no second ringer), and the next report has it preferred.
        /// </summary>
        [Fact]
        public void AudioDeviceChosenOnTheSettingsPage()
        {
            Enabled();
            AudioManager audio = Audio();
            AudioSettingEventArgs report = AudioAnswer(audio.GetAudioDevicesStatus, "GetAudioDevicesResponse");
            AudioDeviceInfo other = report.PlaybackDeviceDictionary.Values.First(d => d.Name != report.PreferredPlaybackDevice);
            Dictionary<AudioInterface.Type, AudioDeviceInfo> chosen = new Dictionary<AudioInterface.Type, AudioDeviceInfo>
            {
                { AudioInterface.Type.play, other },
                { AudioInterface.Type.record, report.RecordDeviceDictionary[report.PreferredRecordDevice] },
                { AudioInterface.Type.alert, null }
            };
            Assert.Equal(0, AudioAnswer(() => audio.SetAudioDevices(chosen, true, false), "SetAudioDevicesResponse").StatusCode);
            Assert.Equal(other.Name, AudioAnswer(audio.GetAudioDevicesStatus, "GetAudioDevicesResponse").PreferredPlaybackDevice);
        }

        /// <summary>
        /// The extension's mobile-phone buttons: EC500 turned on and off as EC500Manager does for
        /// cm323, the state read back from the engine's feature list; and extend call
        /// (AddinConversationManager.ExtendCall) sends the call in progress to the mobile.
        /// </summary>
        [Fact]
        public void Ec500OnAndOffAndExtendCall()
        {
            string session = Connected();
            provider.SetSparkEC500();
            WaitUntil(() => provider.SparkEC500State() == "on", "EC500 on");
            provider.CancelEC500("EC500");
            WaitUntil(() => provider.SparkEC500State() == "off", "EC500 off");

            WaitUntil(() => provider.IsSparkExtendCallButtonEnabled, "the extend call button");
            provider.ExtendCall();
            WaitUntil(() => server.ExtendedCalls.Contains(Int32.Parse(session)), "the call extended");
        }

        /// <summary>
        /// VideoLicensed is a licence check: the engine stand-in has no licence, so even with the
        /// user's video turned on (as the video settings page saves it) the settings the video
        /// manager gets say video is not licensed.
        /// </summary>
        [Fact]
        public void VideoIsNotOfferedWithoutALicence()
        {
            Enabled();
            int from = Count(videoEvents);
            provider.SetSettingsRequestVideo(new StringStringDictionary { { "UserEnableVideo", "1" } });
            provider.GetSettingsRequestVideo(VideoSettings);
            VideoEventArgs settings = WaitFor(videoEvents, e => e.EventType == "VideoGetSettingsResponse", "video settings", from);
            Assert.True(settings.UserEnableVideo);
            Assert.False(settings.VideoLicensed);
        }

        /// <summary>
        /// Builds the provider as the bootstrapper joins it: configuration from the registry, the
        /// account manager on it, the engine process manager, the factory registered with the
        /// preferred device manager, and the mode the user prefers (computer).
        /// </summary>
        private IProvider Create()
        {
            if (engine.Provider != null)
            {
                engine.Provider.Disable();
                engine.Provider = null;
            }
            Tel.MyNumber = new TelURI("tel:" + MyExtension);

            bootstrapper = new Mock<IBootstrapper>();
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
            Bind();
            return provider;
        }

        /// <summary>
        /// Gives the provider this test's handlers, as PreferredDeviceManager does: call events
        /// are recorded, and conference events go to the conference (as CallEventHandler passes
        /// them to the active one); audio and video events are recorded.
        /// </summary>
        private void Bind()
        {
            Mock<ICallEventHandler> handler = new Mock<ICallEventHandler>();
            handler.Setup(m => m.HandleCallEvent(It.IsAny<AbstractEventArgs>())).Callback((AbstractEventArgs e) =>
            {
                if (e is ConferenceEventArgs && conference != null)
                    conference.HandleConferenceEvent((ConferenceEventArgs)e);
                lock (events) { if (e is CallEventArgs) events.Add((CallEventArgs)e); }
            });
            provider.SetCallEventHandler(handler.Object);
            bootstrapper.Setup(m => m.CallEventHandler).Returns(handler.Object);

            audioHandler = new Mock<IAudioManager>();
            audioHandler.SetupProperty(m => m.AudioMuted);
            audioHandler.Setup(m => m.HandleAudioEvent(It.IsAny<AudioSettingEventArgs>()))
                .Callback((AudioSettingEventArgs e) => { lock (audioEvents) audioEvents.Add(e); });
            provider.SetAudioEventHandler(audioHandler.Object);

            Mock<IVideoManager> video = new Mock<IVideoManager>();
            video.Setup(m => m.HandleSparkVideoEvent(It.IsAny<VideoEventArgs>()))
                .Callback((VideoEventArgs e) => { lock (videoEvents) videoEvents.Add(e); });
            provider.SetVideoEventHandler(video.Object);
            provider.SetEC500EventHandler(new Mock<IEC500Manager>().Object);
        }

        /// <summary>
        /// The provider a test left in service, given this test's handlers; else a new one, enabled.
        /// </summary>
        private void Enabled()
        {
            if (engine.Provider != null && engine.Provider.ProviderInService)
            {
                provider = engine.Provider;
                bootstrapper = engine.Bootstrapper;
                engine.Provider = null;
                Bind();
            }
            else
            {
                Assert.True(Create().Enable());
            }
            Assert.True(provider.ProviderInService);
        }

        private string Connected()
        {
            Enabled();
            return Call(FarEnd);
        }

        private string Call(string number)
        {
            int from = Count(events);
            provider.MakeCall(Tel.MyNumber, new TelURI("tel:" + number));
            string session = WaitForState("connecting", null, from).SessionID;
            WaitForState("connected", session);
            return session;
        }

        /// <summary>
        /// Ends, through the provider, the calls of this test that are still up, waiting a little
        /// for each to go.
        /// </summary>
        private void EndCallsLeftUp()
        {
            List<string> up;
            int id;
            lock (events)
            {
                up = events.GroupBy(e => e.SessionID).Where(g => g.Last().State != "disconnected" && Int32.TryParse(g.Key, out id))
                    .Select(g => g.Key).ToList();
            }
            foreach (string session in up)
            {
                provider.EndCall(session);
            }
            DateTime until = DateTime.Now.AddSeconds(3);
            while (DateTime.Now < until && up.Any(session => { lock (events) { return events.Last(e => e.SessionID == session).State != "disconnected"; } }))
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The audio manager as the bootstrapper makes it: it sends the call bar's and the audio
        /// settings page's requests to the preferred provider.
        /// </summary>
        private AudioManager Audio()
        {
            AudioManager audio = new AudioManager(bootstrapper.Object);
            audio.Initialize();
            return audio;
        }

        private AudioSettingEventArgs AudioAnswer(Action request, string answer)
        {
            int from = Count(audioEvents);
            request();
            return WaitFor(audioEvents, e => e.EventType == answer, answer, from);
        }

        private static Mock<IConversation> Conversation(string session, string number)
        {
            Mock<IConversation> conversation = new Mock<IConversation>();
            conversation.Setup(c => c.SessionID).Returns(session);
            conversation.Setup(c => c.Participants).Returns(new ContactDictionary { { new TelURI("tel:" + number), new Mock<IContact>().Object } });
            return conversation;
        }

        private static int Count<T>(List<T> list)
        {
            lock (list)
            {
                return list.Count;
            }
        }

        private static T WaitFor<T>(List<T> list, Func<T, bool> match, string what, int from) where T : class
        {
            T found = null;
            WaitUntil(() => { lock (list) { return (found = list.Skip(from).FirstOrDefault(match)) != null; } }, what);
            return found;
        }

        private static void WaitUntil(Func<bool> condition, string what)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    throw new TimeoutException("no " + what);
                }
                Thread.Sleep(50);
            }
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
        /// from configurator.xml (the machine's and the user's OneXConfigured stamps match); the
        /// administrator allows EC500 and extend call.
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
                key.SetValue("AdminEnableEC500", "true");
                key.SetValue("AdminEnableExtendCall", "true");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Galdevia\\Galdevia Microsoft Lync Integration\\OneXSparkXMLProvider"))
            {
                key.SetValue("OneXConfigured", "tests");
            }
        }
    }
}
