/*
 * Hosts a named-pipe WCF endpoint and handles URL requests that place outgoing calls through the
 * preferred provider, optionally followed by DTMF digits. Initialize must run before Enable: it
 * builds the host and a 2-second timer and hands itself to CommunicatorReq. A conference request
 * stores the dialled number and splits the DTMF string into fragments. NotifyConnect records the
 * session once that number answers, and each timer tick in CheckDTMF then plays one fragment until
 * all are sent, the call drops or the wait for an answer times out. The static thisLock guards
 * this shared state.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using Framework;

namespace ExtRequestFramework
{
    public class ExtRequestManager : IExtRequestManager, IManageable
    {

        // ~~~~~~~ Constants

        private const string LOGTAG = "ExtRequestManager: ";
        /// <summary>
        /// Milliseconds between the single digits sent within one fragment.
        /// </summary>
        private const int DtmfInterval = 500;
        /// <summary>
        /// Splits the DTMF string into fragments, and each fragment is played on its own timer
        /// tick, so an empty fragment between two of these acts as a pause of one tick.
        /// </summary>
        private const char DtmfPauseIndicator = 'p';
        private const int DtmfPauseDuration = 2;
        /// <summary>
        /// Timer period in milliseconds; at most one fragment is played per tick.
        /// </summary>
        private const double DtmfCheckInterval = 2000;
        /// <summary>
        /// Number of ticks to wait for an answer: the pending DTMF is dropped on the 16th
        /// unanswered tick, about 32 seconds after the request.
        /// </summary>
        private const int DtmfTimeout = 15;
        private const string ServiceHost = "net.pipe://localhost";
        private const string EndPoint = "LyncCallRequest";

        // ~~~~~~~ Private instance variables

        private ServiceHost host;
        private System.Timers.Timer dtmfTimer;
        private string sessionAnswered = string.Empty;
        private int dtmfFragmentIndex;
        /// <summary>
        /// Holds 0 or 1 and is swapped with Interlocked, so an overlapping timer callback skips the
        /// tick instead of running CheckDTMF twice.
        /// </summary>
        private int checkInProgress;
        /// <summary>
        /// Counts ticks spent waiting for an answer while fragments are pending; it is reset when
        /// nothing is pending or the call is answered.
        /// </summary>
        private int dtmfMonitor;
        /// <summary>
        /// Static, so every ExtRequestManager instance shares one lock over the DTMF state.
        /// </summary>
        private static object thisLock = new object();
        /// <summary>
        /// Number of the pending conference call, compared with the numbers reported to
        /// NotifyConnect and NotifyDisconnect.
        /// </summary>
        private Tel dialled = Tel.EMPTY;
        /// <summary>
        /// Null means no conference DTMF is pending; while it is non-null, MakeConferenceCall
        /// ignores new requests.
        /// </summary>
        private string[] dtmfFragments;
        private string currentDtmfString = string.Empty;
        private bool abortDtmf;

        // ~~~~~~~ Construction and destruction

        public ExtRequestManager(IBootstrapper bootstrapper)
        {
            // The bootstrapper is kept in a static property, so all instances use the one passed
            // to the most recently constructed manager.
            MyBootstrapper = bootstrapper;
        }

        // ~~~~~~~ Instance variables

        private static IBootstrapper MyBootstrapper { get; set; }

        // ~~~~~~~ IManageable implementation

        public bool Enable()
        {
            Logger.UpdateLogFile(LOGTAG + "Enabling");
            // Both exist only after Initialize, and Disable sets host to null, so Enable after
            // Disable returns false until Initialize runs again.
            if (host != null && dtmfTimer != null)
            {
                host.Open();
                dtmfTimer.Start();
                return true;
            }
            return false;
        }

        public bool Disable()
        {
            Logger.UpdateLogFile(LOGTAG + "Disabling");
            if (host != null)
            {
                host.Close();
                host = null;
            }
            if (dtmfTimer != null)
            {
                // The timer is stopped but kept, and the DTMF fields are not cleared here.
                dtmfTimer.Stop();
            }
            return true;
        }

        public void Initialize()
        {
            Logger.UpdateLogFile(LOGTAG + "Initializing");

            // Initialise DTMF timer
            dtmfTimer = new System.Timers.Timer();
            // Elapsed is raised on thread-pool threads, which is why CheckDTMF guards against
            // overlapping ticks.
            dtmfTimer.Elapsed += CheckDTMF;
            dtmfTimer.Interval = DtmfCheckInterval;

            // Initialise external request interface
            host = new ServiceHost(typeof(CommunicatorReq), new Uri(ServiceHost));
            // The endpoint is added under the base address, but nothing listens until Enable opens
            // the host.
            host.AddServiceEndpoint(typeof(ICommunicatorReq), new NetNamedPipeBinding(), EndPoint);
            CommunicatorReq.MyExtRequestManager = this;
            Logger.UpdateLogFile(LOGTAG + "Initialized");
        }

        /// <summary>
        /// Records the session only when the connected party matches the pending conference number,
        /// which lets CheckDTMF start playing on its next tick.
        /// </summary>
        public void NotifyConnect(string sessionId, Tel called)
        {
            if (CheckReportedNumber(sessionId, called)) {
                lock (thisLock) {
                    sessionAnswered = sessionId;
                }
            }
        }

        /// <summary>
        /// Clears all pending DTMF state when the pending conference call ends, so a later
        /// MakeConferenceCall is accepted again.
        /// </summary>
        public void NotifyDisconnect(string sessionId, Tel called)
        {
            if (CheckReportedNumber(sessionId, called)) {
                // Set before taking the lock: CheckDTMF holds thisLock for a whole fragment, and
                // the digit loop in ProcessDTMF checks this flag before each digit.
                abortDtmf = true;
                lock (thisLock) {
                    dtmfFragments = null;
                    dialled = Tel.EMPTY;
                    dtmfFragmentIndex = 0;
                    sessionAnswered = string.Empty;
                }
            }
        }

        /// <summary>
        /// True only when a session id is given, fragments are pending, both numbers are non-empty
        /// and the reported number matches the dialled one through IntelligentEquals.
        /// </summary>
        private bool CheckReportedNumber(string sessionId, Tel called)
        {
            return !string.IsNullOrEmpty(sessionId) && dtmfFragments != null && !AddinURI.IsNullOrEmpty(dialled) &&
                !AddinURI.IsNullOrEmpty(called) && called.IntelligentEquals(dialled);
        }

        private void CheckDTMF(object sender, ElapsedEventArgs e)
        {
            // Only the thread that swaps 0 to 1 goes on; others return at once, and the finally
            // block resets the flag even on the early returns.
            if (0 == Interlocked.Exchange(ref checkInProgress, 1))
            {
                lock (thisLock)
                {
                    try
                    {
                        if (dtmfFragments != null)
                        {
                            // While not yet answered, the tick is counted, and after DtmfTimeout
                            // ticks the fragments are dropped so new conference requests are
                            // accepted.
                            if (string.IsNullOrEmpty(sessionAnswered))
                            {
                                if (++dtmfMonitor > DtmfTimeout)
                                {
                                    dtmfMonitor = 0;
                                    dtmfFragments = null;
                                    dtmfFragmentIndex = 0;
                                    dialled = Tel.EMPTY;
                                }
                                return;
                            }
                            dtmfMonitor = 0;
                        }
                        else
                        {
                            dtmfMonitor = 0;
                            return;
                        }
                        // One fragment per tick: 12p34 splits into 12 and 34, so the first tick
                        // after the answer sends 1 and 2 half a second apart and the next sends 3
                        // and 4. The index then equals the length of 2, so the state is cleared.
                        ProcessDTMF();
                        if (dtmfFragmentIndex >= dtmfFragments.Length) {
                            dtmfFragments = null;
                            sessionAnswered = string.Empty;
                            dialled = Tel.EMPTY;
                            dtmfFragmentIndex = 0;
                        }
                    }
                    finally
                    {
                        Interlocked.Exchange(ref checkInProgress, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs under thisLock from CheckDTMF, so the lock is held for DtmfInterval per digit, and
        /// NotifyConnect and new requests wait meanwhile. An empty fragment sends nothing but still
        /// advances the index.
        /// </summary>
        private void ProcessDTMF()
        {
            if (dtmfFragmentIndex < dtmfFragments.Length)
            {
                string fragment = dtmfFragments[dtmfFragmentIndex];
                if (!string.IsNullOrEmpty(fragment))
                {
                    Logger.UpdateLogFile(LOGTAG + "Playing DTMF fragment " + fragment);
                    for (int i = 0; i < fragment.Length && !abortDtmf; i++)
                    {
                        // Each digit goes to the answered session as its own dialpad request.
                        MyBootstrapper.PreferredDeviceManager.GetPreferredProvider()
                            .SendDialpadRequest(sessionAnswered, fragment.Substring(i, 1));
                        Thread.Sleep(DtmfInterval);
                    }
                }
                else
                {
                    Logger.UpdateLogFile(LOGTAG + "DTMF pause");
                }
                dtmfFragmentIndex++;
            }
            else
            {
                Logger.UpdateLogFile(LOGTAG + "No fragment " + DateTime.Now);
            }
        }

        // ~~~~~~~ External request handling

        public void MakeCall(string calledParty)
        {
            // The hash suffix is only considered when configuration enables it, and AppendHash can
            // still leave the number unchanged.
            if( MyBootstrapper.ConfigurationDataManager.URLHandlerSendHash ) {
                AppendHash( ref calledParty );
            }
            MakeCall(new TelString(calledParty));
        }

        private void MakeCall(Tel calledParty)
        {
            // The lock is reentrant for the same thread, so MakeConferenceCall can call this while
            // already holding it.
            lock (thisLock)
            {
                IProvider provider = MyBootstrapper.PreferredDeviceManager.GetPreferredProvider();
                provider.MakeCall(Tel.MyNumber, calledParty);
            }
        }

        public void MakeConferenceCall(string calledParty, string requestedDtmf)
        {
            Tel calledParsed;
            lock (thisLock)
            {
                // Only one conference can be pending: a second request that arrives while
                // fragments remain is dropped, not queued.
                if (dtmfFragments != null) {
                    Logger.UpdateLogFile(LOGTAG + "Ignoring MakeConferenceCall request to call " + calledParty + " and play " + currentDtmfString + " (conference already in set up");
                    return;
                }
                if (MyBootstrapper.ConfigurationDataManager.URLHandlerSendHash)
                {
                    AppendHash(ref calledParty);
                }
                calledParsed = new TelString(calledParty);
                // Compared with the string "true"; with any other value the call is still placed,
                // but no DTMF is stored or played.
                if (MyBootstrapper.ConfigurationDataManager.EnableDTMF == "true")
                {
                    sessionAnswered = string.Empty;
                    abortDtmf = false;
                    // For example, 1234p5678 gives the fragments 1234 and 5678, while pp gives
                    // three empty fragments, that is three silent ticks.
                    dtmfFragments = requestedDtmf.Split(DtmfPauseIndicator);
                    currentDtmfString = requestedDtmf;
                    dialled = calledParsed;
                }
                MakeCall(calledParsed);
            }
        }

        /// <summary>
        /// Adds a trailing # to the number, or to each part around an extension marker x, when that
        /// part has no # yet. It does nothing for an empty number, a null provider, one specific
        /// SystemType, or providers of type iporest or rest.
        /// </summary>
        private void AppendHash(ref string calledParty)
        {
            IProvider provider = MyBootstrapper.PreferredDeviceManager.GetPreferredProvider();
            if ( !string.IsNullOrEmpty( calledParty ) && null != provider && 
                MyBootstrapper.ConfigurationDataManager.SystemType != "CS1000" &&
                !provider.GetProviderType().Equals(ProviderType.GetProviderType("iporest")) &&
                !provider.GetProviderType().Equals(ProviderType.GetProviderType("rest"))
            ) {
                // Finds the first x in either case: for 51234x99 the parts become 51234# and x99#,
                // giving 51234#x99#, and for x99 there is no prefix, so the result is x99#.
                int indexOfExtAnd = calledParty.IndexOf("x", StringComparison.OrdinalIgnoreCase);
                if( 0 <= indexOfExtAnd ) {
                    // have ext number like 51234x or 51234xx
                    // look if anything after the x
                    string ext = calledParty.Substring(indexOfExtAnd);
                    if( !string.IsNullOrEmpty(ext) ) {
                        int hash = ext.IndexOf('#');
                        if( hash < 0 ) {
                            // after the x we do not have a hash append to call
                            ext += "#";
                        }
                    }
                    string pre = string.Empty;
                    if( indexOfExtAnd > 0 ) {
                        // something before the x
                        pre = calledParty.Substring(0, indexOfExtAnd);
                        if(!string.IsNullOrEmpty(pre)) {
                            int hash = pre.IndexOf('#');
                            if( hash < 0 ) {
                                // before the x we do not have a hash append to call
                                pre += "#";
                            }
                        }
                    }
                    // Rebuild calledParty
                    calledParty = (string.IsNullOrEmpty(pre) ? string.Empty : pre) + (string.IsNullOrEmpty(ext) ? string.Empty : ext);
                } else {
                    // Without an x, one trailing # is added unless the number already contains #
                    // anywhere, so 51234 becomes 51234#.
                    int hash = calledParty.IndexOf('#');
                    if( hash < 0 ) {
                        // not AA, and do not have a hash append to call
                        calledParty += "#";
                    }
                }
            }
        }

        // ~~~~~~~ URL protocol and handling

        // URLs
        // avaya-flare:call[?tel:1812121]:[1212434]
        private static readonly string FlareURL = "avaya-flare";
        /// <summary>
        /// IsSupportedURL accepts only the prefixes listed here when a colon follows them.
        /// </summary>
        private static readonly String[] SupportedURLProtocols = new String[] { FlareURL };

        // Flare actions
        private static readonly string FlareCall = "call";

        // URL parse indices
        private static readonly int UrlActionIndex = 0;
        private static readonly int UrlDataIndex = 1;

        public bool IsSupportedURL(string url)
        {
            for (int i = 0; i < SupportedURLProtocols.Length; i++)
            {
                // Case-sensitive prefix check that uses the current culture.
                if (url.StartsWith(SupportedURLProtocols[i] + ":"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A comma splits the parsed data: the text before it is the number and the text after it
        /// is the DTMF. With no comma or an empty DTMF part a plain MakeCall is made; otherwise
        /// MakeConferenceCall is used.
        /// </summary>
        public void HandleURL(string url)
        {
            if (!IsSupportedURL(url))
            {
                Logger.UpdateLogFile(LOGTAG + "handle.url unsupported url " + url);
                return;
            }

            string teldata = null ;
            if (url.StartsWith(FlareURL))
            { teldata = HandleFlareURL(url); }

            if (string.IsNullOrEmpty(teldata))
            { return; }

            // For FlareURL followed by :call?tel:1000,42p7, ParseUrl yields 1000,42p7, so 1000 is
            // called as a conference with 42p7 as its DTMF.
            int sep = teldata.IndexOf(',');
            if (-1 == sep)
            {
                if (string.IsNullOrEmpty(teldata))
                {
                    Logger.UpdateLogFile(LOGTAG + "handle.url.flare no number in url " + url);
                    return;
                }
                MakeCall(teldata);
                TelString tel = new TelString(teldata);
                Logger.UpdateLogFile(LOGTAG + "handle.url.callAttempt with: " + tel );
            }
            else
            {
                string telephonenumber = teldata.Substring(0, sep);
                if (string.IsNullOrEmpty(telephonenumber))
                {
                    Logger.UpdateLogFile(LOGTAG + "handle.url.flare no number in url " + url);
                    return;
                }
                string dtmfstr = teldata.Substring(sep + 1);
                TelString tel = new TelString(telephonenumber);
                if (string.IsNullOrEmpty(dtmfstr))
                {
                    MakeCall(telephonenumber);
                    Logger.UpdateLogFile(LOGTAG + "handle.url.callAttempt with:" + tel );
                }
                else
                {
                    MakeConferenceCall(telephonenumber, dtmfstr);
                    Logger.UpdateLogFile(LOGTAG + "handle.url.conferenceCallAttempt with:" + tel + " dtmf:" + dtmfstr );
                }
            }
        }

        /// <summary>
        /// Logs when the action is missing or is not call (compared in lower case), or when the
        /// data is empty, but returns the data in every case, so an unknown action still leads to a
        /// call.
        /// </summary>
        private string HandleFlareURL(string url)
        {
            string[] urlcomponents = ParseUrl(url);
            string teldata = urlcomponents[UrlDataIndex];
            if (urlcomponents[UrlActionIndex] == null || !FlareCall.Equals(urlcomponents[UrlActionIndex].ToLower()))
            {
                Logger.UpdateLogFile(LOGTAG + "handle.url.flare unsupported flare action " + url + " Call proceeding");
            }
            else if (string.IsNullOrEmpty(teldata))
            {
                Logger.UpdateLogFile(LOGTAG + "handle.url.flare no number in url " + url);
            }
            return teldata;
        }

        /// <summary>
        /// Returns two entries: the action, which is the text between the first colon and the first
        /// question mark, and the data that follows. Without a question mark the action stays null,
        /// and without any colon both entries stay null.
        /// </summary>
        private String[] ParseUrl(String src)
        {
            String[] parse = new String[2];
            parse[UrlActionIndex] = null;
            parse[UrlDataIndex] = null;

            int p = src.IndexOf(':');
            if (p == -1)
            {
                return parse;
            }
            String proto = null;
            // For example, scheme:call?tel:1000 gives call and 1000, while scheme:1000 gives a
            // null action and the data 1000.
            int qmark = src.IndexOf('?');
            if (qmark == -1)
            {
                proto = src.Substring(p + 1);
            }
            else
            {
                parse[UrlActionIndex] = src.Substring(p + 1, qmark - p - 1);
                proto = src.Substring(qmark + 1);
            }
            // look for and return telephone number or uri
            if (!string.IsNullOrEmpty(proto))
            {
                // Removes a scheme prefix such as tel: from the data; only the text up to and
                // including its first colon is dropped.
                int tel = proto.IndexOf(':');
                if (tel == -1)
                {
                    parse[UrlDataIndex] = proto;
                }
                else
                {
                    parse[UrlDataIndex] = proto.Substring(tel + 1);
                }
            }

            return parse;
        }
    }
}
