/*
 * Drives telephone calls on a remote HTTP server. It finds the user's line, long-polls that line's
 * connections on a background thread, turns the XML it receives into call events, and sends call,
 * hold, forwarding and tone commands as POST, GET and DELETE requests. Enable checks the user and
 * the configuration, queries the line once to set the static in-service flag, starts a repeating
 * forwarding timer and launches CheckingIncoming. Disable clears the flag and aborts both the long
 * poll and the thread. The polling thread publishes the latest session states in
 * myLatestActiveConnectionData, which EndCall, HoldCall and RetrieveCall read to decide on waits
 * and compensating requests. Session ids are connection hrefs, so commands append a path such as
 * /hold to them, and every request goes through SendHTTPWebRequest or QueryConnection with the
 * current Windows credentials.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Threading;
using Framework;

namespace RestProvider
{
    /// <summary>
    /// Implements IProvider and IManageable. Many interface members here are empty or return fixed
    /// values; the working ones cover line monitoring, basic call control, call forwarding and tone
    /// sending. Instance state is touched both by the polling thread and by callers' threads.
    /// HTTPServerInService is static, so all instances share it.
    /// </summary>
    public class RestProvider : IProvider, IManageable
    {
        private const string LOGTAG = "RestProvider: ";
        /// <summary>
        /// Shared in-service flag. It becomes true when InitialQueryLine succeeds or when a mailbox
        /// URI answers in QueryConnections. Failures and Disable set it false. Most commands return
        /// early while it is false, and the polling loop breaks out when it sees false.
        /// </summary>
        private static bool HTTPServerInService = false;
        /// <summary>
        /// Static lock taken only by UpdateSupportedFunctionsFromResponse, so writes to the
        /// supported-functions map from the polling thread and from command threads do not
        /// interleave.
        /// </summary>
        private static object updateLock = new object();
        /// <summary>
        /// These timeouts are in milliseconds and are given to HttpWebRequest.Timeout.
        /// PollingRequestTimeout is also used as Disable's join wait and, plus 210000, as the
        /// forwarding timer interval.
        /// </summary>
        private const int MakeCallRequestTimeout = 12000;
        private const int CFWRequestTimeout = 12000; 
        private const int PollingRequestTimeout = 60000;
        private const int RequestTimeout = 5000;
        private const int EC500RequestTimeout = 12000;
        /// <summary>
        /// Minimum gap between consecutive hold and retrieve requests. HoldCall and RetrieveCall
        /// compare it with the difference between two numeric timestamps.
        /// </summary>
        private const ulong MinTimeBetweenCalls = 750;

        private string serverIP;
        private string serverPort;
        private string serverHttpsPort;
        private string restProviderHttpsEnable;
        private RestAdapter restAdapter;

        public bool IsInvalidLoginCredentials { get; set; }
        public bool ServerUnreachable { get; set; }
        public bool IsRestartRequired { get; set; }

        /// <summary>
        /// Maps a polled URI to the ETag sent as If-None-Match. CheckingIncoming seeds the line's
        /// connections URI with an empty value. Only URIs containing "mailbox" get a new ETag from
        /// responses, and GenerateCallEventArgs drops an entry when the far party disconnects.
        /// </summary>
        private readonly StringStringDictionary etagToURLMap  = new StringStringDictionary();
        /// <summary>
        /// Active calls withheld from new-call detection. Keys and values are both connection
        /// hrefs, and RebuildBlacklist replaces the whole dictionary after every polling response.
        /// </summary>
        private StringStringDictionary blackList = new StringStringDictionary();
        private ICallEventHandler callEventHandler = null;
        private ICallForwardingManager callForwardingManager = null;
        private ILanguageManager myLanguageManager = null;
        /// <summary>
        /// Runs CheckingIncoming. It is created in Enable and exposed through QueryThread.
        /// </summary>
        private Thread listenningThread = null;
        private bool isServerHttps = false;
        /// <summary>
        /// The long-poll request currently in flight. It is kept in a field so Disable can abort a
        /// GetResponse that is still blocking.
        /// </summary>
        private HttpWebRequest longPollingRequest = null;
        /// <summary>
        /// Session href mapped to the add-in state from the last polling round. The polling thread
        /// replaces the whole reference, and the call-control methods read it. It is created in
        /// Enable, so those methods rely on Enable having run.
        /// </summary>
        private StringStringDictionary myLatestActiveConnectionData = null;
        private string protocol = "http://";

        /// <summary>
        /// Session href mapped to the rel values of that connection's link elements. HoldCall and
        /// RetrieveCall consult it before sending, and EndCall removes the entry after a successful
        /// disconnect.
        /// </summary>
        private IDictionary<string, IList<string>> supportedFunctionsFromResponse = new Dictionary<string, IList<string>>();

        private IConversationManager myConversationManager = null;
        private IConfigurationDataManager myConfigurationDataManager = null;
        private PreferredDeviceManager myPreferredDeviceManager = null;
        private IPopupManager myPopupManager = null;

        private IEC500Manager ec500Manager = null;

        public bool IsEC500FeatureEnabled
        {
            get;
            set;
        }

        public bool IsSparkExtendCallButtonEnabled
        {
            get { return false; }
        }

        public bool IsGetSettingsRequestVideoInProgress
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the server address, ports and HTTPS switch once, so later configuration changes
        /// take effect only in a new instance. It attaches the timer handler but sends no request;
        /// the timer starts and the network is used only from Enable.
        /// </summary>
        public RestProvider(ILanguageManager myLanguageManager, IConfigurationDataManager myConfigurationDataManager,
            IConversationManager myConversationManager, PreferredDeviceManager prefDevMgr, IPopupManager appPopupManager)
        {
            this.myConfigurationDataManager = myConfigurationDataManager;
            serverIP = myConfigurationDataManager.GetRestProviderIPAddress();
            serverPort = myConfigurationDataManager.GetRestProviderPort();
            restAdapter = new RestAdapter();
            this.myLanguageManager = myLanguageManager;
            this.myConversationManager = myConversationManager;
            this.myPreferredDeviceManager = prefDevMgr;
            this.myPopupManager=appPopupManager;
            serverHttpsPort = myConfigurationDataManager.GetRestProviderHttpsPort();
            restProviderHttpsEnable = myConfigurationDataManager.GetRestProviderHttpsEnable();
            // The handler is attached only here, so one Elapsed subscription lasts for the
            // object's lifetime however often Enable runs.
            callForwardingTimer.Elapsed += new ElapsedEventHandler(CallForwardingTimer_Tick);
        }


        /// <summary>
        /// Returns at once; all setup, including the first server query, happens in Enable.
        /// </summary>
        public void Initialize()
        {
            return;
        }

        /// <summary>
        /// Null until Enable creates the polling thread.
        /// </summary>
        public Thread QueryThread
        {
            get { return listenningThread; }
        }

        public bool ProviderInService
        {
            get { return RestProvider.HTTPServerInService; }
        }

        /// <summary>
        /// Rejects any Windows account whose name contains "administrator" in any letter case; for
        /// example, a name ending in \Administrator2 makes Enable fail before any request is sent.
        /// </summary>
        public bool validateIdentity()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                if (identity.Name.ToLower().Contains("administrator"))
                {
                    Framework.Logger.UpdateLogFile(LOGTAG + "Unsupported user Identity: " + identity.Name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The order matters: account check, server address, then the port for the chosen scheme.
        /// Only after those pass does it start the timer, create the state map, query the line and
        /// start polling. It returns true even when the initial query fails, because the polling
        /// thread keeps retrying the line.
        /// </summary>
        public bool Enable()
        {
			if (!validateIdentity())
			{
				return false;
			}
			
            if (string.IsNullOrEmpty(serverIP))
            {
				Logger.UpdateLogFile("Cannot enable Rest Provider:  No Server IP configured.");
                return false;
            }
			
			Logger.UpdateLogFile("Enable RestProvider.");

			// Compared case-insensitively. HTTPS needs the HTTPS port and plain HTTP needs the
			// plain port; the other port may be empty.
			if (restProviderHttpsEnable.ToLower().Equals("true"))
			{
				protocol = "https://";
				isServerHttps = true;
				if (string.IsNullOrEmpty(serverHttpsPort))
				{
                    Logger.UpdateLogFile("Cannot enable Rest Provider: No Server Https Port configured. ");
					return false;
				}
			}
			else
			{
				if (string.IsNullOrEmpty(serverPort))
				{
					Logger.UpdateLogFile("Cannot enable Rest Provider:  No Server Port configured.");
					return false;
				}
			}

            // 60000 + 210000 gives 270000 ms, so the forwarding refresh runs every 4.5 minutes.
            // Setting Enabled to false first lets StartCallForwardingTimer's check start it, and
            // System.Timers.Timer repeats by default.
            this.callForwardingTimer.Interval = RestProvider.PollingRequestTimeout + 210000;
            this.callForwardingTimer.Enabled = false;
            StartCallForwardingTimer();
            // The map is created before the initial query and the thread start, so polling and the
            // call-control methods find a non-null dictionary.
            myLatestActiveConnectionData = new StringStringDictionary();
            // Check service availability
            checkServiceAvailability();

            try
            {
                // A new Thread is a foreground thread by default, so this loop can keep the
                // process alive until Disable aborts it.
                listenningThread = new Thread(this.CheckingIncoming);
                listenningThread.Start();
            }
            catch (ThreadStartException e)
            {
                // Returning false here leaves the timer running and the flag as the initial query
                // set it.
                Logger.Debug(LOGTAG + "could not launch threads; failing enable", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits up to 60010 ms for the polling thread when the service was in use, and only 20 ms
        /// when it was not. The flag is cleared before the abort so the loop sees out-of-service
        /// whichever way it wakes.
        /// </summary>
        public bool Disable()
        {
            int joinWaitTime = RestProvider.PollingRequestTimeout;
            if (!RestProvider.HTTPServerInService)
            {
                joinWaitTime = 10;
            }
            RestProvider.HTTPServerInService = false;
            if (longPollingRequest != null)
            {
                // Aborting the request makes the polling thread's blocked GetResponse throw at
                // once instead of waiting out the 60-second long poll.
                longPollingRequest.Abort();
            }
            if ((listenningThread != null) && (listenningThread.IsAlive))
            {
                // Thread.Abort raises ThreadAbortException inside CheckingIncoming, whose catch
                // logs and breaks. The runtime re-raises that exception at the end of the catch,
                // so the thread ends.
                listenningThread.Abort();
                listenningThread.Join(joinWaitTime + 10);
            }
            // Uses the same lock as StartCallForwardingTimer, so a start and a stop cannot
            // interleave.
            lock (callForwardingTimerLock)
            {
                callForwardingTimer.Stop();
                callForwardingTimer.Enabled = false;
            }
            Logger.UpdateLogFile("RestProvider Disabled.");
            return true;
        }

        public ProviderType GetProviderType()
        {
            return ProviderType.GetProviderType("rest");
        }

        private object callForwardingTimerLock = new object();
        /// <summary>
        /// Href of the endpoint's forwards element. QueryLine and QueryLineForwards overwrite it
        /// only with a non-empty value, and GetForwardsHref returns it, querying first if it is
        /// empty.
        /// </summary>
        private string forwardsUri = string.Empty;

        private System.Timers.Timer callForwardingTimer = new System.Timers.Timer();

        /// <summary>
        /// holdTimeStamp records when the last successful hold or retrieve returned. Starting at
        /// MaxValue makes the first subtraction in HoldCall or RetrieveCall wrap, under default
        /// unchecked arithmetic, to a huge value, so the first request never waits.
        /// </summary>
        private ulong holdTimeStamp = ulong.MaxValue;
        private ulong nowTimeStamp = ulong.MaxValue;
        private ulong sinceLastClick = ulong.MaxValue;

        /// <summary>
        /// Starts the timer only if it is not already running, under the timer lock.
        /// </summary>
        private void StartCallForwardingTimer()
        {
            lock (callForwardingTimerLock)
            {
                if (!callForwardingTimer.Enabled)
                {
                    callForwardingTimer.Start();
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this asks the forwarding
        /// manager for fresh status off the UI thread. SetCallForwardingEventHandler must have run
        /// before the first tick, 270 s after Enable.
        /// </summary>
        private void CallForwardingTimer_Tick(Object sender, EventArgs e)
        {
            Logger.UpdateLogFile("RestProvider - callForwardingTimer_Tick");

            // Raise Event to get all most current call forwarding status
            callForwardingManager.HandleCallForwardingEvent(new CallForwardingEventArgs("phone", false));
        }

        /// <summary>
        /// The polling thread and every command report through this handler, so it must be set
        /// before Enable finds a call.
        /// </summary>
        public void SetCallEventHandler(ICallEventHandler handler)
        {
            this.callEventHandler = handler;
        }

        public void SetCallForwardingEventHandler(ICallForwardingManager handler)
        {
            this.callForwardingManager = handler;
        }

        public void SetAudioEventHandler(Framework.IAudioManager handler)
        {
            /* do nothing */
        }

        public void SetVideoEventHandler(Framework.IVideoManager handler)
        {
            /* do nothing */
        }

        /// <summary>
        /// Always null; per-session capabilities come from ExtractSupportedFunctionsFromResponse
        /// instead.
        /// </summary>
        public IList<string> GetSupportedFunctions()
        {
            return null;
        }
        
        /// <summary>
        /// Returns the live dictionary itself, so callers see entries the polling and command
        /// threads add later.
        /// </summary>
        public IDictionary<string, IList<string>> ExtractSupportedFunctionsFromResponse()
        {
            return this.supportedFunctionsFromResponse;
        }

        /// <summary>
        /// The outer loop finds the line's connections URI and the inner loop long-polls it.
        /// Leaving the inner loop because the service is down goes back to rediscovering the line,
        /// and only ThreadAbortException ends polling.
        /// </summary>
        private void CheckingIncoming()
        {
            string line = string.Empty;
            for (; ;)
            {
                line = string.Empty;
                // QueryLine returns empty when the request fails or the payload is empty. Each
                // attempt, successful or not, is followed by a 2.5 s pause, so a found line is
                // polled only after that delay.
                while(line == string.Empty)
                {
                    line = QueryLine();

                    Thread.Sleep(2500);
                }

                // An empty ETag makes the first long poll unconditional, so the full current
                // connection state comes back.
                SetEtagForThisURI(line, string.Empty);
                for (; ; )
                {
                    try
                    {
                        IList<StringStringDictionary> myConversationDataList = QueryMyConnections(line);

                        // Checked after each query because QueryConnections or Disable may have
                        // cleared the flag during the blocking request.
                        if (!RestProvider.HTTPServerInService)
                        {
                            break;
                        }

                        if (myConversationDataList != null)
                        {
                            if (myConversationDataList.Count > 0)
                            {
                                StringStringDictionary referenceData = new StringStringDictionary();
                                foreach (StringStringDictionary myConversationData in myConversationDataList)
                                {
                                    // BuildEvent always fills these three keys. The check only
                                    // skips an entry if that ever changes.
                                    if ((myConversationData.ContainsKey("CallOwnerLine"))
                                        && ((myConversationData.ContainsKey("sessionid")))
                                        && ((myConversationData.ContainsKey("State"))))
                                    {
                                        // Collects session href and state for the whole round. If
                                        // a session appears twice, its last state wins.
                                        if (referenceData.ContainsKey(myConversationData["sessionid"]))
                                        {
                                            referenceData[myConversationData["sessionid"]] = myConversationData["State"];
                                        }
                                        else
                                        {
                                            referenceData.Add(myConversationData["sessionid"], myConversationData["State"]);
                                        }

                                        // Each event needs a second request for the session's
                                        // other connections, which supply the far party's details.
                                        IList<XElement> otherConnectionList = QueryOtherConnections(myConversationData["AssociatedConnectionsURI"]);

                                        // if service is down, break out of the loop 
                                        if (!RestProvider.HTTPServerInService)
                                        {
                                            // This break leaves only the foreach, so the partly
                                            // filled referenceData is still published below.
                                            break;
                                        }
                                        callEventHandler.HandleCallEvent(GenerateCallEventArgs(myConversationData, otherConnectionList));
                                    }
                                }
                                // The whole map is swapped in one assignment, so EndCall, HoldCall
                                // and RetrieveCall see either the previous round or this one.
                                myLatestActiveConnectionData = referenceData;
                            }
                        }
                        // Pause between rounds. The long poll itself may already have blocked for
                        // up to 60 s.
                        Thread.Sleep(500);
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (ThreadAbortException e)
                    {
                        // Stop Polling
                        Logger.Debug(" Thread abort. Stop polling " + e.Message);
                        // The runtime re-raises ThreadAbortException after this catch, so the
                        // break only matters for logging.
                        break;
                    }
                    catch (Exception e)
                    {
                        // Other failures, such as a missing XML element, skip the 500 ms sleep and
                        // poll again straight away.
                        Logger.Debug("Polling Failed: " + e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared flag as InitialQueryLine left it; Enable ignores the value.
        /// </summary>
        private bool checkServiceAvailability()
        {
            InitialQueryLine();
            return RestProvider.HTTPServerInService;
        }

        /// <summary>
        /// Builds one call event from my connection and its far-party list. For a connecting call,
        /// a far party that is alerting maps to "makingcall" and one that is busy maps to
        /// "makingcall" with a busy reason. A far party that is unanswered adds that reason unless
        /// my leg is disconnected. Otherwise my own state passes through.
        /// </summary>
        private CallEventArgs GenerateCallEventArgs(StringStringDictionary myConnectionData, IList<XElement> otherConnectionList)
        {
            Tel myTel = new TelURI(myConnectionData["CallOwnerLine"]);

            // Without exactly one far connection, the event falls back to the user's own number
            // and client name, with no far-party details.
            if (otherConnectionList.Count != 1)
            {
                Logger.UpdateLogFile("WARNING: Unsupported number of additional connections associated with this connection: " + otherConnectionList.Count);
                return new CallEventArgs(myTel, string.Empty, Tel.MyNumber, myConfigurationDataManager.MyClientName, myConnectionData["sessionid"], myConnectionData["State"]);
            }

            XElement otherConnection = otherConnectionList[0];
            // When the line owner is the user's own number the call is outbound, so the far party
            // comes from the other connection's endpoint. Otherwise the other party is taken to be
            // the user.
            Tel otherTel;

            // If my Tel is in the dial string of the other tel
            if (myTel.IntelligentEquals(Tel.MyNumber))
            {
                // Log this connection - it is outbound - so otherTel called based upon connection URI
                otherTel = new TelURI(otherConnection.Element("endpoint").Element("endpoint-uri").Value);
            }
            else
            {
                // It is inbound - so otherTel is calling as per mytel connection info
                otherTel = Tel.MyNumber;
            }

            // Reads the far connection's state. It throws if the session or originator elements
            // are missing, and the polling loop catches that.
            StringStringDictionary myOtherConnectionData = BuildEvent(otherConnection);

            if (myConnectionData["State"].Equals("connecting"))
            {
                if (myOtherConnectionData["State"].Equals("alerting"))
                {
                    //The other party has started to ring, set the state back to makingcall because server state "connecting" so that ESP doesn't set music play in spark mode
                    return new CallEventArgs(myTel, string.Empty, otherTel, string.Empty, myConnectionData["sessionid"], "makingcall");
                }
                if (myOtherConnectionData["State"].Equals("busy"))
                {
                    return new CallEventArgs(myTel, string.Empty, otherTel, string.Empty, myConnectionData["sessionid"], "makingcall", ConversationStateReasonText.GetReasonText("busy"));
                }
            }

            if ((myOtherConnectionData["State"].Equals("unanswered")) &&
                (myConnectionData["State"] != "disconnected"))
            {
                return new CallEventArgs(myTel, string.Empty, otherTel, string.Empty, myConnectionData["sessionid"], myConnectionData["State"], ConversationStateReasonText.GetReasonText("unanswered"));
            }

            // Once the far party is gone, its connections URI no longer needs an ETag.
            if ((myOtherConnectionData["State"].Equals("disconnected")))
            {
                RemoveEtagForThisURI(myOtherConnectionData["AssociatedConnectionsURI"]);
            }

            return new CallEventArgs(myTel, string.Empty, otherTel, string.Empty, myConnectionData["sessionid"], myConnectionData["State"]);
        }

        /// <summary>
        /// Adds the scheme, host and the port matching the scheme to the endpoints query. For a
        /// line tel:+123 the URI ends with endpoint-uri=tel:%2B123.
        /// </summary>
        private string BuildQueryLine(string line)
        {
            string uriQueryLine = null;

			if (isServerHttps)
			{
				uriQueryLine = protocol + this.serverIP + ":" + this.serverHttpsPort + "/rest/endpoints?endpoint-uri=";
			}
			else
			{
				uriQueryLine = protocol + this.serverIP + ":" + this.serverPort + "/rest/endpoints?endpoint-uri=";
			}
            return uriQueryLine + URLEncode(line);
        }

        /// <summary>
        /// Returns the line's connections href and refreshes forwardsUri from the same response. It
        /// throws ServiceNotAvailableException unless both monitoring directions are monitored. Web
        /// and parse errors also propagate to the public QueryLine and InitialQueryLine wrappers.
        /// </summary>
        private string QueryLine(string line)
        {
            string result = string.Empty;
            Logger.Debug("QueryLine Request URI: " + BuildQueryLine(line));

            using (HttpWebResponse resp = SendHTTPWebRequest("GET", BuildQueryLine(line), RestProvider.PollingRequestTimeout, string.Empty))
            {
                // Extract Info from XML
                if (resp.ContentLength == 0)
                {

                    // Reached only for a length of exactly zero; an unknown length of -1 goes on
                    // to parsing. The empty result makes the polling loop retry.
                    Logger.UpdateLogFile(LOGTAG + " received empty payload from RfSC ! Configuration issue of AIE or network.");
                    return result;
                }

                string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                Logger.Debug("QueryLine Response: \r\n" + resp.Headers.ToString() + responseString);
                XElement response = XElement.Parse(responseString);
                // A missing endpoint or connections element throws here, and the wrapper handles
                // it.
                result = response.Element("endpoint").Element("connections").Attribute("href").Value;

                // We shouldn't expect the forwards href to change throughout the session, but we will update it whenever it comes back in responses
                if (response.Element("endpoint").Element(("forwards")) != null)
                {
                    string href = response.Element("endpoint").Element(("forwards")).Attribute("href").Value;
                    if (!string.IsNullOrEmpty(href))
                    {
                        forwardsUri = href;
                    }
                }

                string incomingMonitorState = string.Empty;
                string outgoingMonitorState = string.Empty;

                IEnumerable<XElement> monitoringStateElements =
                    from mel in response.Element("endpoint").Elements("monitoring-state")
                    select mel;

                // Any type other than "incoming" counts as outgoing. If an element repeats, the
                // last one of each kind wins.
                foreach (XElement monitoringStateElement in monitoringStateElements)
                {
                    if (monitoringStateElement.Attribute("type").Value.Equals("incoming"))
                    {
                        incomingMonitorState = monitoringStateElement.Value;
                    }
                    else
                    {
                        outgoingMonitorState = monitoringStateElement.Value;
                    }
                }
                // A missing direction leaves its state empty, which counts as not monitored.
                if (incomingMonitorState.Equals("monitored") && outgoingMonitorState.Equals("monitored"))
                {
                    Logger.Debug("QueryLine - The line is completely monitored");
                }
                else
                {
                    throw new ServiceNotAvailableException("Addin Exception: QueryLine - The line is not completely monitored");
                }
            }
            return result;
        }

        /// <summary>
        /// Only refreshes forwardsUri. There is no monitoring check and no empty-payload check, so
        /// an empty body fails in XElement.Parse and the exception reaches GetForwardsHref.
        /// </summary>
        private void QueryLineForwards(string line)
        {
            string uriQueryLine = null;
            uriQueryLine = BuildQueryLine(line);

            Logger.Debug("QueryLineForwards Request URI: " + uriQueryLine);

            using (HttpWebResponse resp = SendHTTPWebRequest("GET", uriQueryLine, RestProvider.PollingRequestTimeout, String.Empty))
            {
                // Extract Info from XML
                string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                Logger.Debug("QueryLine Response: \r\n" + resp.Headers.ToString() + responseString);

                XElement response = XElement.Parse(responseString);

                // We shouldn't expect the forwards href to change throughout the session, but we will update it whenever it comes back in responses
                if (response.Element("endpoint").Element(("forwards")) != null)
                {
                    string href = response.Element("endpoint").Element(("forwards")).Attribute("href").Value;
                    if (!string.IsNullOrEmpty(href))
                    {
                        forwardsUri = href;
                    }
                }
            }
        }

        /// <summary>
        /// The first query during Enable. Success marks the service in use. A 404 means the user is
        /// not provisioned; other failures mark the service down and show a message. It returns the
        /// connections href, or empty on failure.
        /// </summary>
        public string InitialQueryLine()
        {
            string session = string.Empty;

            try
            {
                Logger.UpdateLogFile("InitialQueryLine: " + Tel.MyNumber.Debug);
                session = QueryLine("tel:" + Tel.MyNumber.DiallableNumber);
                if (!RestProvider.HTTPServerInService)
                {
                    RestProvider.HTTPServerInService = true;
                }
                return session;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (WebException e)
            {
                Logger.Debug("InitialQueryLine parm" + Tel.MyNumber.Debug + "  - QueryLine WebException: " + e.Message, e);
                // HttpWebRequest puts the status code in the WebException message, such as "(404)
                // Not Found", so a text match picks out this case.
                if (e.Message.Contains("404"))
                {
                    RestProvider.HTTPServerInService = false;
                    // Shown on the thread that called Enable; MessageBox.Show blocks it until the
                    // user dismisses the box.
                    ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_InvalidUserProvision"), MessageBoxButton.OK);
                }
                else
                {
                    RestProvider.HTTPServerInService = false;

                    // Posted to the UI dispatcher at Send priority without waiting, so Enable
                    // carries on. It requires Application.Current to exist.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        myPopupManager.ShowErrorMsgDialog(System.Windows.Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_ServerConnectionDown"), MessageBoxButton.OK);
                    }), DispatcherPriority.Send);
                }
            }
            catch (Exception e)
            {
                // Includes the ServiceNotAvailableException thrown for a line that is not fully
                // monitored.
                RestProvider.HTTPServerInService = false;
                Logger.Debug("InitialQueryLine - QueryLine Exception: " + e.Message, e);
                ShowErrorMsg(myLanguageManager.GetDisplayText("String_ServerConnDownUnknowReason"));
            }

            return session;
        }

        /// <summary>
        /// Used by the polling loop. It reacts only to the in-service to out-of-service change, so
        /// the conversation manager is told once and repeated failures while out show no further
        /// message.
        /// </summary>
        public string QueryLine()
        {
            string session = string.Empty;

            try
            {
                session = QueryLine("tel:" + Tel.MyNumber.DiallableNumber);
                return session;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (WebException e)
            {
                if (RestProvider.HTTPServerInService)
                {
                    RestProvider.HTTPServerInService = false;
                    myConversationManager.HandleServiceProviderOutofService();
                    ShowErrorMsg(myLanguageManager.GetDisplayText("String_ServerConnectionDown"));
                    Logger.Debug("QueryLine WebException: " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                if (RestProvider.HTTPServerInService)
                {
                    RestProvider.HTTPServerInService = false;
                    myConversationManager.HandleServiceProviderOutofService();
                    Logger.Debug("QueryLine Exception: " + e.Message, e);
                    ShowErrorMsg(myLanguageManager.GetDisplayText("String_ServerConnDownUnknowReason"));
                }
            }

            return session;
        }


        /// <summary>
        /// Null when the long poll brought nothing new (304, a non-200 success code, or a swallowed
        /// failure). Otherwise it returns the events for this round.
        /// </summary>
        private IList<StringStringDictionary> QueryMyConnections(string connectionUri)
        {
            XElement response = QueryConnections(connectionUri);
            if (response != null)
            {
                return ProcessPollingResponse(response);
            }
            return null;
        }

        /// <summary>
        /// Keeps only connections whose endpoint differs from the user's number, so the list holds
        /// the far parties. It is empty when the query returned nothing.
        /// </summary>
        private IList<XElement> QueryOtherConnections(string connectionUri)
        {
            XElement response = QueryConnections(connectionUri);
            IList<XElement> connectionSessions = new List<XElement>(0);

            if (response != null)
            {
                // Ignore the host of the subscribe - we only care about XML children of type connection
                IEnumerable<XElement> otherConnectionsList = response.XPathSelectElements("/connection");

                foreach (XElement otherConnection in otherConnectionsList)
                {
                    if (!(Tel.MyNumber.IntelligentEquals(new TelURI(otherConnection.Element("endpoint").Element("endpoint-uri").Value))))
                    {
                        connectionSessions.Add(otherConnection);
                    }

                }
            }
            return connectionSessions;
        }

        /// <summary>
        /// Wraps QueryConnection, swallows its errors and returns null on failure. Along the way it
        /// moves the shared flag: a mailbox URI that answers restores service, and other failures
        /// take it down once.
        /// </summary>
        private XElement QueryConnections(string connectionUri)
        {
            StringStringDictionary myConnectionData = new StringStringDictionary();
            XElement response = null;

            try
            {
                // A successful mailbox answer while out of service is how the code detects that
                // the server has come back.
                response = QueryConnection(connectionUri);
                // When Initial Connection is down, we need to query against /subscribe for mailbox.
                // When QueryConnection() returns mailbox URI,  we know the Initial connection is resumed.
                // We want to make sure this part will execute only once, so we put condition !RestProvider.HTTPServerInService too.
                if (!RestProvider.HTTPServerInService && connectionUri.Contains("mailbox"))
                {
                    RestProvider.HTTPServerInService = true;
                    myConversationManager.HandleServiceProviderRestore();
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (WebException e)
            {
                // Close Out Response Stream
                if (e.Response != null)
                {
                    // Closing the error response frees the underlying connection for the next
                    // poll.
                    e.Response.Close();
                }

                // HttpWebRequest reports 304 Not Modified as a WebException. Here it only means
                // nothing changed since the ETag, not a failure.
                if (e.Message.Contains("304"))
                {
                    // ESP is now back up - update status within addin to enable normal operations to continue
                    if (!RestProvider.HTTPServerInService && connectionUri.Contains("mailbox"))
                    {
                        RestProvider.HTTPServerInService = true;
                        myConversationManager.HandleServiceProviderRestore();
                    }
                }
                else
                {
                    // Start logging Handler failed errors which identify that ESP is down
                    if (RestProvider.HTTPServerInService)
                    {
                        // Runs only on the in-service to out-of-service change, so the
                        // conversation manager and the user are told once. A 410 is shown as a
                        // provisioning problem.
                        RestProvider.HTTPServerInService = false;
                        myConversationManager.HandleServiceProviderOutofService();
                        Logger.Debug("RestProvider: QueryConnections WebException: " + e.Message, e);
                        if (e.Message.Contains("410"))
                        {
                            ShowErrorMsg(myLanguageManager.GetDisplayText("String_InvalidUserProvision"));
                        }
                        else
                        {
                            ShowErrorMsg(myLanguageManager.GetDisplayText("String_ServerConnectionDown"));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Start logging Handler failed errors which identify that ESP is down
                if (RestProvider.HTTPServerInService)
                {
                    // Covers XML parsing and similar errors. ShowErrorMsg blocks the polling
                    // thread until the message is dismissed.
                    RestProvider.HTTPServerInService = false;
                    myConversationManager.HandleServiceProviderOutofService();
                    Logger.Debug("RestProvider: QueryConnections Exception: " + e.Message, e);
                    ShowErrorMsg(myLanguageManager.GetDisplayText("String_MonitoringLineFailure"));
                }
            }
            return response;
        }

        /// <summary>
        /// Sends one request and returns the response, which the caller must dispose. GetResponse
        /// throws WebException for error status codes, which is what the callers' 404, 409 and 410
        /// message checks depend on.
        /// </summary>
        private HttpWebResponse SendHTTPWebRequest(string method, string connectionUri, int timeout, string payload)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(connectionUri));
            httpWebRequest.Method = method;
            httpWebRequest.ContentType = "application/vnd.avaya.rfsc.v1+xml";
            // Uses the current Windows user's credentials, and PreAuthenticate lets later requests
            // to the same URI send credentials without waiting for a challenge.
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Timeout = timeout;
            // Headers must be added before the body is written, because the request stream commits
            // them.
            httpWebRequest = ForceNoCachingIfConfigured(httpWebRequest);

            // Commands such as hold, answer and disconnect carry no body, so they post with a zero
            // length.
            if (string.IsNullOrEmpty(payload))
            {
                httpWebRequest.ContentLength = 0;
            }
            else
            {
                // ContentLength is the UTF-8 byte count rather than the character count, so
                // non-ASCII text is still sized correctly.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(payload);
                httpWebRequest.ContentLength = data.Length;
                Stream stream = httpWebRequest.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            if (isServerHttps)
            {
                // The delegate is removed before it is added again, so this process-wide callback
                // holds it once; being last, its result decides the outcome.
                ServicePointManager.ServerCertificateValidationCallback -= RestProvider.ValidateRemoteCertificate;
                ServicePointManager.ServerCertificateValidationCallback += RestProvider.ValidateRemoteCertificate;
            }
            return (HttpWebResponse)httpWebRequest.GetResponse();
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None.
        /// </summary>
        private static bool ValidateRemoteCertificate(Object sender,
                                 X509Certificate certificate, X509Chain chain,
                                 SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns the stored ETag for the URI. When none is stored, it returns whatever
        /// TryGetValue leaves in etag.
        /// </summary>
        private string GetEtagForThisURI(string uri)
        {
            string etag = string.Empty;
            etagToURLMap.TryGetValue(uri, out etag);
            return etag;
        }

        /// <summary>
        /// Adds or overwrites, so seeding and updates use the same call.
        /// </summary>
        private void SetEtagForThisURI(string uri, string etag)
        {
            if (!etagToURLMap.ContainsKey(uri))
            {
                etagToURLMap.Add(uri, etag);
            }
            else
            {
                etagToURLMap[uri] = etag;
            }
        }

        private void RemoveEtagForThisURI(string uri)
        {
            etagToURLMap.Remove(uri);
        }

        /// <summary>
        /// One long-poll GET, blocking for up to 60 s. The request is stored in longPollingRequest
        /// so Disable can abort it. It returns the parsed XML only for 200, and null for other
        /// success codes.
        /// </summary>
        private XElement QueryConnection(string connectionUri)
        {
            XElement response = null;

            Uri httpsUri = new Uri(connectionUri);
            string etag = GetEtagForThisURI(connectionUri);

            longPollingRequest = (HttpWebRequest)WebRequest.Create(httpsUri);

            // Sending the last ETag lets the server answer 304 when nothing has changed.
            longPollingRequest.Headers.Add("If-None-Match", etag);
            longPollingRequest = ForceNoCachingIfConfigured(longPollingRequest);
            Logger.Debug("QueryConnection request: " + connectionUri + " at " + etag);

            // Registered on every poll, whatever the scheme, and removed first so the process-wide
            // callback holds it once.
            ServicePointManager.ServerCertificateValidationCallback -= RestProvider.ValidateRemoteCertificate;
            ServicePointManager.ServerCertificateValidationCallback += RestProvider.ValidateRemoteCertificate;

            longPollingRequest.Credentials = CredentialCache.DefaultCredentials;
            longPollingRequest.PreAuthenticate = true;
            longPollingRequest.Timeout = RestProvider.PollingRequestTimeout;

            using (var resp = (HttpWebResponse)longPollingRequest.GetResponse())
            {
                // Extract Info from XML
                string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                Logger.UpdateLogFile("QueryConnection Response: \r\n" + resp.Headers.ToString() + responseString);
                // A 200 body is parsed; any other success status leaves response null.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    // Record updated etag value if it is the subscribe to confirm it has indeed changed
                    if (connectionUri.Contains("mailbox"))
                    {
                        SetEtagForThisURI(connectionUri, resp.Headers["ETag"]);
                    }
                    response = XElement.Parse(responseString);
                }
            }
            return response;
        }

        /// <summary>
        /// Reports state for sessions the conversation manager already has. The first known session
        /// that is not disconnected ends the round, so new calls are not looked at then. Otherwise
        /// at most one new call is added. The blacklist is rebuilt on both paths.
        /// </summary>
        private IList<StringStringDictionary> ProcessPollingResponse(XElement response)
        {
            IList<StringStringDictionary> resultList = new List<StringStringDictionary>();
            IList<string> knownSessionIDs = new List<string>();

            // Find myLatestActiveConnectionData in response and process first if found: SDK SETS its own CALL STATE - to ease life!!
            foreach (IConversation conversation in this.myConversationManager.GetConversationsInACall())
            {
                // Session ids are connection hrefs, so the XPath picks the connection whose href
                // equals the conversation's id.
                string connectionXPath = "/connection[@href='" + conversation.SessionID + "']";
                XElement connectionNode = response.XPathSelectElement(connectionXPath);

                if (connectionNode != null)
                {
                    knownSessionIDs.Add(conversation.SessionID);
                    List<string> mySupportFunctionsList = new List<string>();
                    IEnumerable<XElement> linkList = connectionNode.Elements("link");
                    foreach (XElement item in linkList)
                    {
                        mySupportFunctionsList.Add(item.Attribute("rel").Value);
                    }
                    UpdateSupportedFunctionsFromResponse(conversation.SessionID, mySupportFunctionsList);

                    resultList.Add(BuildEvent(connectionNode));
                    string restState = RestState.MapRestStateToAddinConversationState(connectionNode.Element("state").Value);
                    // Known disconnected sessions keep accumulating in resultList. The first live
                    // one returns early with them.
                    if (!restState.Equals("disconnected"))
                    {
                        // Update blacklist to contain multiple call info now of concern
                        RebuildBlacklist(resultList, response);
                        return resultList;
                    }
                }
            }

            // Reached only when every known session was absent or disconnected.
            resultList = ProcessPollingResponseNewCalls(resultList, knownSessionIDs, response);

            // Update blacklist to contain multiple call info now of concern
            RebuildBlacklist(resultList, response);

            return resultList;
        }

        /// <summary>
        /// Scans active connections in document order and returns after the first one that is
        /// unknown, in a live state and not blacklisted. So one poll adds at most one new call.
        /// </summary>
        private IList<StringStringDictionary> ProcessPollingResponseNewCalls(IList<StringStringDictionary> resultList, IList<string> knownSessionIDs, XElement response)
        {
            // Now process other new incoming events
            IEnumerable<XElement> connectionNodeList = response.XPathSelectElements("/connection[active='true']");

            if (connectionNodeList != null)
            {
                foreach (XElement connectionNode in connectionNodeList)
                {
                    // The add-in state from RestState decides whether the call is considered live.
                    string restState = RestState.MapRestStateToAddinConversationState(connectionNode.Element("state").Value);

                    if (!knownSessionIDs.Contains(connectionNode.Attribute("href").Value))
                    {
                        // Only process alerting and connecting calls as unknown calls (i.e. unknown to the addin)
                        // Specific calls can have mixed call states (eg. one leg connected, the other destination alerting, therefore
                        // we have to specifically widen the filter here for multiple call states
                        if ((restState == "alerting") || (restState == "connecting") || (restState == "connected") || (restState == "held"))
                        {
                            List<string> mySupportFunctionsList = new List<string>();
                            IEnumerable<XElement> linkList = connectionNode.Elements("link");
                            foreach (XElement item in linkList)
                            {
                                mySupportFunctionsList.Add(item.Attribute("rel").Value);
                            }

                            // Block events if in blacklist
                            string blackListedSessionUri = connectionNode.Attribute("href").Value;

                            if (!string.IsNullOrEmpty(blackListedSessionUri))
                            {
                                string blListedSessionId = null;

                                blackList.TryGetValue(blackListedSessionUri, out blListedSessionId);

                                if (!string.IsNullOrEmpty(blListedSessionId))
                                {
                                    // A blacklisted call stays hidden for as long as it remains
                                    // active, and the next connection is tried.
                                    continue;
                                }
                            }

                            // Capabilities are recorded before the event goes out, so a handler
                            // that asks about hold or retrieve finds the list.
                            UpdateSupportedFunctionsFromResponse(blackListedSessionUri, mySupportFunctionsList);

                            resultList.Add(BuildEvent(connectionNode));
                            return resultList;
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Lists every active connection in a live state, then removes the ones reported this round
        /// and the ones the conversation manager knows. For example, if two new alerting calls A
        /// and B arrive together, A is reported and B is blacklisted. B is then re-added on every
        /// rebuild until it leaves the live states.
        /// </summary>
        private void RebuildBlacklist(IList<StringStringDictionary> resultList, XElement response)
        {
            StringStringDictionary newBlackList = new StringStringDictionary();

            // Block events if in blacklist
            IEnumerable<XElement> newBLConnectionNodeList = response.XPathSelectElements("/connection[active='true']");

            if (newBLConnectionNodeList != null)
            {
                foreach (XElement connectionNode in newBLConnectionNodeList)
                {
                    // Uses the same four live states as ProcessPollingResponseNewCalls, so both
                    // agree on what counts as active.
                    string restState = RestState.MapRestStateToAddinConversationState(connectionNode.Element("state").Value);

                    // If it's an active call, retain it on the blacklist
                    if ((restState == "alerting") || (restState == "connecting") || (restState == "connected") || (restState == "held"))
                    {
                        string blacklistedSessionUri = connectionNode.Attribute("href").Value;
                        newBlackList.Add(blacklistedSessionUri, blacklistedSessionUri);
                    }
                }
            }

            // Remove new events
            foreach (StringStringDictionary newEvent in resultList)
            {
                // Event session ids and blacklist keys are both connection hrefs, so they can be
                // removed directly.
                string sessionUri = null;
                newEvent.TryGetValue("sessionid", out sessionUri);

                if (!string.IsNullOrEmpty(sessionUri))
                {
                    newBlackList.Remove(sessionUri);
                }
            }

            // Remove any "conversations" the addin may already know about
            foreach (IConversation knownConversation in this.myConversationManager.GetConversationsInACall())
            {
                // Empty session ids, for example from a call that is still being made, are
                // skipped.
                if (!string.IsNullOrEmpty(knownConversation.SessionID))
                {
                    newBlackList.Remove(knownConversation.SessionID);
                }
            }

            // Compares against the previous list, so it must run before blackList is replaced.
            LogNewBlackListEntries(newBlackList);

            // Flush old blacklist and set it to latest
            blackList = newBlackList;
        }

        /// <summary>
        /// Runs only with debug logging on. For each new key it writes a line only when the
        /// previous list holds that key with an empty value.
        /// </summary>
        private void LogNewBlackListEntries(StringStringDictionary newBlackList)
        {
            if (Logger.SetToDebug)
            {
                foreach (string blackListItem in newBlackList.Keys)
                {
                    string blItemValue = null;

                    if (blackList.TryGetValue(blackListItem, out blItemValue))
                    {
                        if (string.IsNullOrEmpty(blItemValue))
                        {
                            Logger.Debug(LOGTAG + "RebuildBlacklist: Adding session[" + blackListItem + "] to the blacklist. Will ignore events related to this session whilst still in an active state");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens a connection element into the four keys the polling loop and
        /// GenerateCallEventArgs read. Any missing element along these paths throws.
        /// </summary>
        private StringStringDictionary BuildEvent(XElement resp)
        {
            StringStringDictionary result = new StringStringDictionary();
            result.Add("CallOwnerLine", resp.Element("session").Element("originator").Element("connection").Element("endpoint").Element("endpoint-uri").Value);
            result.Add("sessionid", resp.Attribute("href").Value);
            // The state is translated by RestState, so later comparisons use add-in state names
            // such as held or connected.
            result.Add("State", RestState.MapRestStateToAddinConversationState(resp.Element("state").Value));
            result.Add("AssociatedConnectionsURI", resp.Element("session").Element("connections").Attribute("href").Value);
            return result;
        }

        // Provider Interfaces
        public void SendVideoWindowRequest(string localPanel, string RemotePanel)
        {
        }

        public void RequestSetCameraAcquireMode(bool acquireCamera)
        {
        }

        public void SendSessionMediaActionRequest(string action, string mediaType,string connectionId)
        {
        }

        public bool GetVideoCameraInfo()
        {
            return false;
        }

        public void GetSelectSettingsRequest(string[] settings)
        {
        }

        public void GetSettingsRequest()
        {
        }

        public bool GetSettingsRequestVideo(IList<string> settings)
        {
            return false;
        }

        public bool SetSettingsRequestVideo(StringStringDictionary dictionary)
        {
            return false;
        }

        /// <summary>
        /// Posts a two-endpoint session request to /rest/sessions, records any session id and
        /// capabilities, and raises a call event. On any failure it raises a failed clean-up event
        /// and posts an error popup.
        /// </summary>
        public void MakeCall(Tel calling, Tel called)
        {
            // URI for the Connections of the endpoint making the call.
            if (!RestProvider.HTTPServerInService)
            {
                // This should not happen because ESP should have disabled making calls
                Logger.Debug("RestProvider: Error: MakeCall was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return;
            }

            StringStringDictionary myCallData = new StringStringDictionary();
            string sessionid = string.Empty;

            try
            {
                string uriMakeCall = null;

                if (isServerHttps)
                {
                    uriMakeCall = "https://" + this.serverIP + ":" + this.serverHttpsPort + "/rest/sessions";
                }
                else
                {
                    uriMakeCall = "http://" + this.serverIP + ":" + this.serverPort + "/rest/sessions";
                }

                // The calling endpoint comes first and the called one second, each as a tel URI
                // built from the diallable number.
                string reqPayload = "<session><endpoints><endpoint><endpoint-uri>tel:" + calling.DiallableNumber +
                                 "</endpoint-uri></endpoint><endpoint><endpoint-uri>tel:" + called.DiallableNumber +
                                 "</endpoint-uri></endpoint></endpoints></session>";

                Logger.UpdateLogFile("RestProvider: makeCall request: " + reqPayload);
                string state = string.Empty;

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriMakeCall, MakeCallRequestTimeout, reqPayload))
                {
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("RestProvider: makeCall response: " + responseString);

                    myCallData = restAdapter.HandleMakeCallResponse(resp, responseString);
                    // Both keys are optional; a missing key leaves the session id or state empty.
                    if ((myCallData.Count > 0) && (myCallData.ContainsKey("sessionid")))
                    {
                        sessionid = myCallData["sessionid"];
                    }
                    if ((myCallData.Count > 0) && (myCallData.ContainsKey("state")))
                    {
                        state = myCallData["state"];
                    }

                    var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);

                    if (!string.IsNullOrEmpty(sessionid))
                    {
                        UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                    }
                }

                // this code change is to make sure the sessionid remains to the right one even if there is multiple call.
                // the call back from server maybe response later than the callback for making call
                if (myConversationManager.ActiveConversation != null &&
                    myConversationManager.ActiveConversation.State != null &&
                    myConversationManager.ActiveConversation.State == "makingcall" &&
                    myConversationManager.ActiveConversation.Called != null &&
                    myConversationManager.ActiveConversation.Called == called)
                {
                    // Gives the session id to the active conversation only while it is still
                    // making a call to the same number, so a later call is not relabelled.
                    myConversationManager.ActiveConversation.SessionID = sessionid;
                }

                
                // Raised with whatever state the server returned, which may be empty.
                CallEventArgs cea = new CallEventArgs(calling, string.Empty, called, string.Empty, sessionid, state);
                this.callEventHandler.HandleCallEvent(cea);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("RestProvider: Error: Make Call failed. " + e.Message, e);
                // The session id may still be empty if the failure came before the response was
                // read.
                HandleCleanUpCallEvent(calling, called, sessionid, "failed", ConversationStateReasonText.GetReasonText("String_MakeCallFailed"));
                // Posted asynchronously to the UI dispatcher, so the calling thread is not held by
                // the popup.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    myPopupManager.ShowErrorMsg(myLanguageManager.GetDisplayText("String_MakingCallFailure"));
                }), DispatcherPriority.Send);

                myCallData.Clear();
            }
        }

        public void SetConferenceHeldStates(string confId, string state)
        {
            // No Conference related implementation for REST / AMS mode
        }

        /// <summary>
        /// Disconnects a session by posting to its href plus /disconnect. A held call is retrieved
        /// first, because the end request is only sent once the call is no longer held.
        /// </summary>
        public void EndCall(string sessionid)
        {
            if (string.IsNullOrEmpty(sessionid))
            {
                // This should not happen because ESP should have disabled ending the 
                // call (except for terminating).
                Logger.Debug("RestProvider: Error: EndCall was invoked with an empty sessionID - this should have been prevented and handled by the calling method");
                return;
            }

            if (!RestProvider.HTTPServerInService)
            {
                // This should not happen because ESP should have disabled ending the 
                // call (except for terminating).
                Logger.Debug("RestProvider: Error: EndCall was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return;
            }

            if (myLatestActiveConnectionData.ContainsKey(sessionid) &&
                myLatestActiveConnectionData[sessionid] == "held")
            {
                // The state map is refreshed by the polling thread, so the wait below only ends
                // early if polling is running.
                DateTime stateChangeTimeoutStart = DateTime.Now;

                // RetrieveCall may itself sleep up to 750 ms for the hold/retrieve spacing before
                // sending.
                RetrieveCall(sessionid);

                // either the state changes in 5 seconds or the timeout is exceeded, in either state it will attempt the end call
                while ((DateTime.Now - stateChangeTimeoutStart).TotalSeconds <= 5
                    && myLatestActiveConnectionData.ContainsKey(sessionid)
                    && (myLatestActiveConnectionData[sessionid] == "held"))
                {
                    Logger.Debug("Waiting for conversation to be unheld before sending End Call request");
                    Thread.Sleep(100);
                }

                // If the state change timeout number of seconds is exceeded, don't try to end the call as it will fail.
                if (myLatestActiveConnectionData.ContainsKey(sessionid) &&
                    myLatestActiveConnectionData[sessionid] == "held")
                {
                    // After about 5 s (up to roughly 50 checks at 100 ms) with the call still
                    // held, it gives up silently, with no request and no event.
                    return;
                }
            }

            try
            {
                string uriEndCall = sessionid + "/disconnect";

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriEndCall, RestProvider.RequestTimeout, string.Empty))
                {
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile(LOGTAG + "endCall response: response" + resp.StatusCode + "/r/n" + responseString);
                }

                // The session's capability list is dropped only after a successful disconnect.
                if (supportedFunctionsFromResponse.ContainsKey(sessionid))
                {
                    supportedFunctionsFromResponse.Remove(sessionid);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("RestProvider: Error: End Call fails " + e.Message, e);
                // Clean-up uses unknown numbers because only the session id is available here.
                HandleCleanUpCallEvent(null, null, sessionid, "failed", ConversationStateReasonText.GetReasonText("String_EndCallFailed"));
            }
        }

        public void TransferCall(string fromSessionid, string toSessionid)
        {
        }

        public void ExtendCall()
        {
            // No Conference related implementation for REST / AMS mode
        }

        public void JoinCall(string sessionid)
        {
            // No Conference related implementation for REST / AMS mode
        }

        public void JoinToConference(string session, string conference)
        {
        }

        public void RemoveFromConference(string session, string conference)
        {
        }

        public void CreateConference() { }

        public void EndConference(string conferenceId, string sessionId) { }

        public void HoldConference(string conferenceId) { }

        public void UnholdConference(string conferenceId) { }

        /// <summary>
        /// Posts to the session href plus /answer. On failure it raises a failed clean-up event
        /// without a reason and shows a blocking dialog.
        /// </summary>
        public void AnswerCall(string sessionid)
        {
            if (string.IsNullOrEmpty(sessionid))
            {                
                Logger.Debug("RestProvider: Error: AnswerCall was invoked with an empty sessionID - this should have been prevented and handled by the calling method");
                return;
            }

            // Server is currently in JTAPI Introspection interface - as a result no work can be done
            if (!RestProvider.HTTPServerInService)
            {
                Logger.Debug("RestProvider: Error: AnswerCall was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");                
                return;
            }

            try
            {
                string uriAnswerCall = sessionid + "/answer";
                Logger.UpdateLogFile("answerCall request: " + uriAnswerCall);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriAnswerCall, RequestTimeout, string.Empty))
                {
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("answerCall response: " + responseString);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("Answer Call fails " + e.Message, e);
                // A null reason selects the six-argument CallEventArgs in HandleCleanUpCallEvent.
                HandleCleanUpCallEvent(null, null, sessionid, "failed", null);
                ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_AnswerCallFailure"), MessageBoxButton.OK);
            }
        }

        public void GetCallSessionInformationList(string sessionid)
        {
        }

        public void SetEC500EventHandler(IEC500Manager handler)
        {
            this.ec500Manager = handler;
        }

        public string SparkEC500State()
        {
            //not needed
            return string.Empty;
        }
        
        public void IngoreCall(string sessionid, int denialCode)
        {
        }

        public void SetSparkEC500()
        {
        }

        public void StopCallForwardingWaitTimer(bool wait)
        {
        }

        /// <summary>
        /// Puts a session on hold after capability and timing checks. On failure it tries a
        /// compensating retrieve based on the last polled state, then tells the user.
        /// </summary>
        public void HoldCall(string sessionid)
        {
            if (string.IsNullOrEmpty(sessionid))
            {
                Logger.Debug("RestProvider: Error: HoldCall was invoked with an empty sessionID - this should have been prevented and handled by the calling method");

                return;
            }
            // Server is currently in JTAPI Introspection interface - as a result no work can be done
            if (!RestProvider.HTTPServerInService)
            {
                Logger.Debug("RestProvider: Error: HoldCall was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");                
                return;
            }

            // Refuses only when the server's last link list for this session exists and lacks
            // "hold". A session with no list yet is allowed through.
            if (supportedFunctionsFromResponse.Count > 0 &&
                supportedFunctionsFromResponse.ContainsKey(sessionid) &&
                !supportedFunctionsFromResponse[sessionid].Contains("hold"))
            {
                // The method should have been checked to pre-empt the invokation of this event - just in case!
                Logger.Debug("RestProvider: Error: HoldCall was invoked while not being supported");                
                return;
            }

            try
            {
                // Minimum time between calling hold and retrieve is 750ms based on experimentation with AMS
                nowTimeStamp = Convert.ToUInt64(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                // Timestamps are the local time written as digits (yyyyMMddHHmmssfff) and read as
                // a number. Two stamps within the same second differ by their millisecond digits,
                // for example 500 and 200 give 300.
                sinceLastClick = nowTimeStamp - holdTimeStamp;

                Logger.Debug("RestProvider: HoldCall: now " + nowTimeStamp.ToString() + ", since last click " + sinceLastClick.ToString());

                // With 300 below 750, the thread sleeps 750 - 300 = 450 ms before sending.
                if (sinceLastClick < RestProvider.MinTimeBetweenCalls)
                {
                    Int64 clickDifference = (Convert.ToInt64(RestProvider.MinTimeBetweenCalls) - Convert.ToInt64(sinceLastClick));
                    // The difference is at most 750 here, so the cast to int cannot lose digits.
                    if (clickDifference < Int32.MaxValue)
                    {
                        int waitFor = (int)clickDifference;
                        Logger.Debug("RestProvider: HoldCall: Waiting for " + waitFor.ToString());
                        Thread.Sleep(waitFor);
                        Logger.Debug("RestProvider: HoldCall: Waiting finished");
                    }

                }

                string uriHoldCall = sessionid + "/hold";
                Logger.UpdateLogFile("holdCall request: " + uriHoldCall);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriHoldCall, RequestTimeout, string.Empty))
                {
                    // Stamped after the response, so the spacing counts from the end of the last
                    // successful hold or retrieve. Failed attempts do not move it.
                    holdTimeStamp = Convert.ToUInt64(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                    Logger.Debug("RestProvider: HoldCall: new timestamp: " + holdTimeStamp.ToString());
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("holdCall response: " + responseString);

                    var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);
                    UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("Hold Call failed " + e.Message, e);

                // HOLD operation was attempted from a held state, so try unholding the call to try to get back to a "normal" state
                if (myLatestActiveConnectionData.ContainsKey(sessionid) &&
                    myLatestActiveConnectionData[sessionid] == "held")
                {
                    try
                    {
                        // If polling last saw the call as held, the server may be out of step, so
                        // a retrieve is tried. Its own failure is only logged.
                        string uriUportCallAfterFaultedHold = sessionid + "/retrieve";

                        using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriUportCallAfterFaultedHold, RequestTimeout, string.Empty))
                        {
                            string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                            Logger.UpdateLogFile("retrieveCall response: " + responseString);

                            var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);
                            UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                        }
                        // HOLD has been proved a failure but the RETRIEVE promotes back to the RFS expected state, therefore stop here, let the user try to contine their session
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception x)
                    {
                        // Failure of the compensating RECONNECT should be handled as OK
                        Logger.Debug("Caught Expected Failure with Retrieve Call operation to reverse failed Hold Call operation state setting: " + x);
                    }
                }
                // HOLD operation was attempted from a connected state causing the HOLD to fail, so reconnect
                else if (myLatestActiveConnectionData.ContainsKey(sessionid) &&
                    myLatestActiveConnectionData[sessionid] == "connected" &&
                    e.Message.Contains("409"))
                {
                    // A 409 on a call last seen as connected also triggers a retrieve, to bring
                    // the server back to the expected state.
                    try
                    {
                        string uriUportCallAfterFaultedHold = sessionid + "/retrieve";
                        using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriUportCallAfterFaultedHold, RequestTimeout, string.Empty))
                        {
                            string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                            Logger.UpdateLogFile("retrieveCall response: " + responseString);

                            var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);
                            UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                        }
                        // HOLD has been proved a failure but the RETRIEVE promotes back to the RFS expected state, therefore stop here, let the user try to contine their session
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception x)
                    {
                        Logger.Debug("Failure with Retrieve Call operation to fix possible state mismatch: " + x);
                    }
                }

                // Shown after every hold failure, even when the compensating retrieve succeeded.
                ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_HoldCallFailure"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Mirrors HoldCall. It checks for the "retrieve" capability, applies the same shared 750
        /// ms spacing and posts to /retrieve. On failure it tries a compensating hold based on the
        /// last polled state.
        /// </summary>
        public void RetrieveCall(string sessionid)
        {
            if (string.IsNullOrEmpty(sessionid))
            {
                Logger.Debug("RestProvider: Error: RetrieveCall was invoked with an empty sessionID - this should have been prevented and handled by the calling method");
                return;
            }

            // Server is currently in JTAPI Introspection interface - as a result no work can be done
            if (!RestProvider.HTTPServerInService)
            {
                Logger.Debug("RestProvider: Error: RetrieveCall was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return;
            }

            // As in HoldCall, a session with no capability list is allowed.
            if (supportedFunctionsFromResponse.Count > 0 &&
                supportedFunctionsFromResponse.ContainsKey(sessionid) &&
                !supportedFunctionsFromResponse[sessionid].Contains("retrieve"))
            {
                // The method should have been checked to pre-empt the invokation of this event - just in case!
                Logger.Debug("RestProvider: Error: RetrieveCall was invoked while not being supported");
                return;
            }

            try
            {
                // Minimum time between calling hold and retrieve is 750ms based on experimentation with AMS
                nowTimeStamp = Convert.ToUInt64(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                // Uses the same holdTimeStamp as HoldCall, so a retrieve right after a hold waits
                // out the remainder of 750.
                sinceLastClick = nowTimeStamp - holdTimeStamp;

                Logger.Debug("RestProvider: UnHoldCall: now " + nowTimeStamp.ToString() + ", since last click " + sinceLastClick.ToString());

                if (sinceLastClick < RestProvider.MinTimeBetweenCalls)
                {
                    Int64 clickDifference = (Convert.ToInt64(RestProvider.MinTimeBetweenCalls) - Convert.ToInt64(sinceLastClick));
                    if (clickDifference < Int32.MaxValue)
                    {
                        int waitFor = (int)clickDifference;
                        Logger.Debug("RestProvider: UnHoldCall: Waiting for " + waitFor.ToString());
                        Thread.Sleep(waitFor);
                        Logger.Debug("RestProvider: UnHoldCall: Waiting finished");
                    }
                }

                string uriholdCall = sessionid + "/retrieve";
                Logger.UpdateLogFile("RetrieveCall request: " + uriholdCall);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriholdCall, RequestTimeout, string.Empty))
                {
                    // A successful retrieve also resets the shared stamp, so a hold right after it
                    // is spaced too.
                    holdTimeStamp = Convert.ToUInt64(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                    Logger.Debug("RestProvider: UnHoldCall: new timestamp: " + holdTimeStamp.ToString());
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("RetrieveCall response: " + responseString);
                    
                    var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);
                    UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("Retrieve Call failed " + e.Message, e);

                // RETRIEVE operation was attempted from a connected state, so try holding the call to try to get back to a "normal" state
                if (myLatestActiveConnectionData.ContainsKey(sessionid) &&
                    myLatestActiveConnectionData[sessionid] == "connected")
                {
                    // If polling last saw the call as connected, the retrieve was probably
                    // redundant, so a hold is tried to restore the server's view.
                    try
                    {
                        string uriHoldCallAfterFaultedUNHold = sessionid + "/hold";

                        using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriHoldCallAfterFaultedUNHold, RequestTimeout, string.Empty))
                        {
                            string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                            Logger.UpdateLogFile("holdCall response: " + responseString);

                            var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);
                            UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                        }
                        // RETRIEVE has been proved a failure but the HOLD promotes back to the RFS expected state, therefore stop here, let the user try to contine their session

                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception x)
                    {
                        // Failure of the compensating RECONNECT should be handled as OK
                        Logger.Debug("Caught Expected Failure with Hold Call operation to reverse failed Retrieve Call operation state setting: " + x);
                    }
                }
                // RETRIEVE operation was attempted from a held state causing the HOLD to fail, so hold again to try to get back to a "normal" state
                else if (myLatestActiveConnectionData.ContainsKey(sessionid) &&
                    myLatestActiveConnectionData[sessionid] == "held" &&
                    e.Message.Contains("409"))
                {
                    // A 409 on a call last seen as held also triggers a hold. Either way, the user
                    // is told afterwards.
                    try
                    {
                        string uriHoldCallAfterFaultedUNHold = sessionid + "/hold";
                        using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriHoldCallAfterFaultedUNHold, RequestTimeout, string.Empty))
                        {
                            string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                            Logger.UpdateLogFile("holdCall response: " + responseString);

                            var MySupportFunctionsList = restAdapter.GetMySupportedFunctionsFromRsp(resp, responseString);
                            UpdateSupportedFunctionsFromResponse(sessionid, MySupportFunctionsList);
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception x)
                    {
                        Logger.Debug("Failure with Hold Call operation to fix possible state mismatch: " + x);
                    }
                }

                ShowErrorMsgDialog(myLanguageManager.GetDisplayText("String_RetrieveCallFailure"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Posts a new endpoint to the session href plus /redirect. On failure it shows a blocking
        /// message.
        /// </summary>
        public void RedirectCall(string redirectUri, Tel redirectedTel)
        {
            if (!RestProvider.HTTPServerInService)
            {
                // This should not happen because ESP should have disabled all functions 
                Logger.Debug("RestProvider: Error: RedirectCall was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return;
            }

            try
            {
                string uriRedirectCall = redirectUri + "/redirect";
                // The target is sent as a tel URI built from the diallable number.
                string reqPayload = "<endpoint><endpoint-uri>tel:" + redirectedTel.DiallableNumber +
                                 "</endpoint-uri></endpoint>";

                Logger.UpdateLogFile("redirectCall request: " + uriRedirectCall + "  " + redirectedTel.Debug);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriRedirectCall, RequestTimeout, reqPayload))
                {
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("redirectCall response: " + responseString);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.UpdateLogFile("Redirect Call fails " + e.Message+e.ToString());
                ShowErrorMsg(myLanguageManager.GetDisplayText("String_RedirectCallFailure"));
            }
        }

        /// <summary>
        /// Returns an empty dictionary when out of service or on any failure, so callers cannot
        /// tell "no forwarding" from "not reachable".
        /// </summary>
        public StringStringDictionary GetCallForwardingStatus(string forwardsHref)
        {
            StringStringDictionary result = new StringStringDictionary();

            if (!RestProvider.HTTPServerInService)
            {
                return result;
            }

            try
            {
                Logger.Debug("GetCallForwardingStatus Request: \r\n" + forwardsHref);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("GET", forwardsHref, CFWRequestTimeout, string.Empty))
                {
                    // The adapter parses the response; this method adds no keys of its own.
                    result = restAdapter.HandleCallForwardingStatusResponse(resp);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("Get call forwarding status fail: " + e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Returns null when out of service, empty when the request failed, and the location href
        /// on success. The half-second pause runs whether or not the request succeeded.
        /// </summary>
        public string SetCallForwarding(string forwardsHref, Tel forwardedUri)
        {
            string locationHref = string.Empty;

            if (!RestProvider.HTTPServerInService)
            {
                // This should not happen because ESP should have disabled all functions 
                Logger.Debug("RestProvider: Error: SetCallForwarding was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return null;
            }

            try
            {
                string reqPayload = "<forward><endpoint><endpoint-uri>tel:" + forwardedUri.DiallableNumber +
                                 "</endpoint-uri></endpoint></forward>";

                Logger.UpdateLogFile("Call Forwarding request: " + forwardsHref + "  " + forwardedUri.Debug);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", forwardsHref, CFWRequestTimeout, reqPayload))
                {
                    locationHref = restAdapter.HandleCallForwardingResponse(resp);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("Call Forwarding fails. " + e.Message, e);
                ShowErrorMsg(myLanguageManager.GetDisplayText("String_SetCallForwardingFailure"));
            }

            // Whether call forwarding request has succeed or not, we'll go ahead and give call forwarding update a shot.
            // Without a delay, due to some service restriction, 
            // The following getCallForwardingStatus call always gets a response with 'status': 'NONE' eventually
            Thread.Sleep(500);

            // Forwarding is marked on only when the server returned a location.
            if (!string.IsNullOrEmpty(locationHref))
            {
                callForwardingManager.CallForwardingEnabled = true;
            }
            return locationHref;
        }

        /// <summary>
        /// Deletes a forward by its href. The manager's flag is cleared only when the DELETE
        /// succeeds, and the half-second pause runs either way.
        /// </summary>
        public void CancelCallForwarding(string forwardHref)
        {
            if (!RestProvider.HTTPServerInService)
            {
                // This should not happen because ESP should have disabled all functions 
                Logger.Debug("RestProvider: Error: CancelCallForwarding was invoked while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return;
            }

            try
            {
                Logger.UpdateLogFile("Cancel Call Forwarding request: " + forwardHref);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("DELETE", forwardHref, CFWRequestTimeout, string.Empty))
                {
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("Cancel Call Forwarding response: " + resp.StatusCode);
                    // Set while the response is still open, only after the DELETE returned a
                    // success status.
                    callForwardingManager.CallForwardingEnabled = false;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("Cancel Call Forwarding fails: " + e.Message, e);
                ShowErrorMsg(myLanguageManager.GetDisplayText("String_CancelCallForwardingFailure"));
            }

            // Whether call forwarding request has succeed or not, we'll go ahead and give call forwarding update a shot.
            // Without a delay, due to some service restriction, 
            // The following getCallForwardingStatus call always gets a response with 'status': 'NONE' eventually
            Thread.Sleep(500);
        }

        /// <summary>
        /// Always null, so callers have no EC500 href to pass on.
        /// </summary>
        public string GetEC500sHref(string line)
        {
            Logger.Debug("RestProvider:  GetEC500sHref doesnt do anything as EC500 is not supported in REST mode. ");
            return null;
        }
        
        /// <summary>
        /// Always returns an empty string, never null.
        /// </summary>
        public string SetEC500(string EC500sHref)
        {
            Logger.Debug("RestProvider: Error: SetEC500 - not implemented");
            string locationHref = string.Empty;

            return locationHref;
        }

        /// <summary>
        /// Unlike the forwarding calls, there is no try/catch here, so a failed GET reaches the
        /// caller as an exception.
        /// </summary>
        public StringStringDictionary GetEC500Status(string EC500sHref)
        {
            StringStringDictionary result = new StringStringDictionary();

            if (!RestProvider.HTTPServerInService)
            {
                return result;
            }

            Logger.Debug("RestProvider: GetEC500Status Request: \r\n" + EC500sHref);

            using (HttpWebResponse resp = this.SendHTTPWebRequest("GET", EC500sHref, EC500RequestTimeout, string.Empty))
            {
                result = restAdapter.HandleEC500StatusResponse(resp);
                return result;
            }
        }

        public void CancelEC500(string EC500Href)
        {
            Logger.Debug("RestProvider: Error: CancelEC500 not implemented");
        }

        /// <summary>
        /// Posts the digits as a generate_dtmf query on the session href. On failure it shows a
        /// blocking message.
        /// </summary>
        public void SendDialpadRequest(string sessionid, string dialpadKeys)
        {
            if (!RestProvider.HTTPServerInService)
            {
                // This should not happen because ESP should have disabled all functions 
                Logger.Debug("RestProvider: Error: Dialpad Request was sent while HTTPServer Not In Service - this should have been prevented and handled by the calling method");
                return;
            }

            try
            {
                // The dial pad sends "#" already escaped (Constants.Pound_Key), other callers plain; either
                // way it is escaped once, so that it reaches the server instead of starting a fragment.
                string uriSendDialpadRequest = sessionid + "/generate_dtmf?digits=" + Uri.EscapeDataString(Uri.UnescapeDataString(dialpadKeys));

                // The logged URI shows the digits after the single escape.
                Logger.UpdateLogFile("DialPad DTMF Request: " + uriSendDialpadRequest);

                using (HttpWebResponse resp = this.SendHTTPWebRequest("POST", uriSendDialpadRequest, RequestTimeout, string.Empty))
                {
                    string responseString = restAdapter.ConvertHTTPWebResponseToString(resp);
                    Logger.UpdateLogFile("DialPad DTMF Response:: " + responseString);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug("DialPad DTMF Request failed " + e.Message, e);
                ShowErrorMsg(myLanguageManager.GetDisplayText("String_SendDTMFDigitsFailure"));
            }
        }

        /// <summary>
        /// Adds no-cache headers when the configuration value is "true" in any case. It returns the
        /// same request object so calls can be chained.
        /// </summary>
        private HttpWebRequest ForceNoCachingIfConfigured(HttpWebRequest request)
        {
            if (myConfigurationDataManager.GetRestForceNoCache().ToLower().Equals("true"))
            {
                request.Headers.Add("Expires", "Thu, 1 Jan 1970 00:00:01 GMT");
                request.Headers.Add("Cache-Control", "no-store, no-cache, must-revalidate");
                // Adding Cache-Control a second time appends to the first value instead of
                // replacing it, so both directive sets are sent.
                request.Headers.Add("Cache-Control", "post-check=0, pre-check=0");
                request.Headers.Add("Pragma", "no-cache");
            }
            return request;
        }

        //
        // Does nothing in REST provider. 
        //
        /// <summary>
        /// Switch Login Mode On Spark
        /// </summary>
        /// <param name="providerType"></param>
        /// <param name="telecommuterNumber">does nothing in REST provider</param>
        /// <returns>does nothing, returns false</returns>
        public bool SwitchLoginModeOnSpark(bool isDeviceOutofService, ProviderType providerType, Tel telecommuterNumber)
        {
            return false;
        }

        //
        // Does nothing in REST provider. There is no NBCS and therefore there is no concept of "different" extension.
        //
        public bool IsDifferentExtension()
        {
            return false;
        }

        //
        // Does nothing in REST provider. There is no NBCS and therefore there is no concept of "different" extension.
        //
        public string GetSparkCallFwdedNumber()
        {
            return String.Empty;
        }

        //
        // Does nothing in REST provider.
        // Get Spark Sparkcall Fwd Status...()
        //
        public string GetSparkCallForwardingStatus()
        {
            return String.Empty;
        }

        //
        // Does nothing in REST provider. There is no NBCS and therefore there is no concept of "different" extension.
        //
        public void SetIsDifferentExtension(bool isDiffExt)
        {
        }

        //
        // Does nothing in REST provider.
        // Get audio devices...
        //
        public bool GetAudioDevices()
        {
            // Reports success even though no devices are queried here.
            return true;
        }

        //
        // Does nothing in REST provider.
        // Set audio devices...
        //
        public void SetAudioDevices(Dictionary<AudioInterface.Type, AudioDeviceInfo> audioDevices, bool ringerEnabled, bool ringerSecondarySpecified)
        {
        }

        //
        // Does nothing in REST provider.
        // Set audio device volume...
        //
        public void SetAudioDeviceVolume(string deviceType, string deviceName, int volume, string deviceGUID)
        {
        }

        //
        // Does nothing in REST provider.
        // Set Spark Call Forwarding...
        //
        public void SetSparkCallForwarding(Tel forwardedUri)
        {
        }


        //
        // Does nothing in REST provider.
        // Mute microphone...
        //
        public void MuteMicrophone()
        {
        }

        //
        // Does nothing in REST provider.
        // Un-Mute microphone...
        //
        public void UnmuteMicrophone()
        {
        }

        //
        // Does nothing in REST provider.
        // Mute speaker...
        //
        public void MuteUnmuteSpeaker(string deviceType, string deviceName, int volume, bool isMuteRequest)
        {
        }

        //
        // Does nothing in REST provider.
        // Get audio device volume...
        //
        public void GetAudioDeviceVolume(string deviceType, string deviceName)
        {
        }

        //
        // Use this method to return Dialling Rules from ESP - should not return null, if there is some issue building the rules then a default must be returned
        //
        public DiallingRules GetDiallingRules()
        {
            // Builds fresh rules from the configuration on every call, so it never returns null.
            return new DiallingRules(myConfigurationDataManager);
        }

        //
        // Use this method to return Codec Rules from ESP - should not return null, if there is some issue building the rules then a default must be returned
        //
        public CodecRules GetCodecRules()
        {
            return new CodecRules();
        }

        //
        // Use this method to return Security Rules from ESP - should not return null, if there is some issue building the rules then a default must be returned
        //
        public SecurityRules GetSecurityRules()
        {
            return new SecurityRules();
        }

        //
        // Does nothing in REST provider.
        // Set DialPlan Settings...
        //
        public bool SetDialPlanSettings(DialPlanSettings dialingRulesSettings)
        {
            // The settings setters here report success without sending anything, so callers treat
            // the settings as accepted.
            return true;
        }

        //
        // Does nothing in REST provider. 
        // Set Advanced settings...
        //
        public bool SetAdvancedSettings(AdvancedSetting codecRulesSettings)
        {
            return true;
        }

        //
        // Does nothing in REST provider.
        // Set TeleCommuter phone number...
        //
        public bool SetTeleCommuterPhoneNumber(TeleCommuterSetting teleCommuterSetting)
        {
            return true;
        }

        //
        // Does nothing in REST provider.
        // Set account settings...
        //
        public bool SetAccountSettings(StringStringDictionary dictionary)
        {
            return true;
        }

        //
        // Does nothing in REST provider.
        // Set login settings...
        //
        public bool SetLoginSettings(StringIntDictionary dictionary)
        {
            return true;
        }

        //
        // Does nothing in REST provider.
        // Set login settings for TeleCommuter mode...
        //
        public bool SetLoginSettingsForTeleCommuterMode(StringIntDictionary loginModeDictionary, StringStringDictionary teleCommuterNumberDictionary)
        {
            return true;
        }

        public ProviderEnableError GetProviderEnableError()
        {
            // Always None, even after Enable returned false.
            return Framework.ProviderEnableError.None;
        }

        public void SetSettingsEventHandler(SettingsManager handler)
        {
        }

        //
        // Does nothing in REST provider.
        // Set debug settings...
        //
        public bool SetSettingsRequestDebug(StringStringDictionary dictionary)
        {
            return true;
        }

        //
        // Does nothing in REST provider.
        // Get debug settings...
        //
        public void GetSettingsRequestDebug()
        {
        }

        /// <summary>
        /// Replaces any existing list for the session with the new one, under the static lock.
        /// </summary>
        public void UpdateSupportedFunctionsFromResponse(string sessionID, IList<string> mySupportFunctionsList)
        {
            lock (updateLock)
            {
                if (this.supportedFunctionsFromResponse.Count > 0 && this.supportedFunctionsFromResponse.ContainsKey(sessionID))
                {
                    this.supportedFunctionsFromResponse.Remove(sessionID);
                }
                this.supportedFunctionsFromResponse.Add(sessionID, mySupportFunctionsList);
            }
        }

        /// <summary>
        /// MessageBox.Show runs on the calling thread and blocks it until dismissed, so a call from
        /// the polling thread pauses polling.
        /// </summary>
        private void ShowErrorMsg(string msg)
        {
            string messageBoxText = msg;
            string caption = myConfigurationDataManager.MessageBoxTitle;
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Warning;
            Logger.UpdateLogFile("RestProvider.ShowErrorMsgDialog " + msg);
            MessageBox.Show(messageBoxText, caption, button, icon);
            Logger.UpdateLogFile("RestProvider.ShowErrorMsgDialog.Cleared " + msg);
        }

        /// <summary>
        /// Same as ShowErrorMsg but with the caller's buttons, and it returns the user's choice.
        /// </summary>
        private MessageBoxResult ShowErrorMsgDialog(string msg, MessageBoxButton buttonType)
        {
            string messageBoxText = msg;
            string caption = myConfigurationDataManager.MessageBoxTitle;
            MessageBoxButton button = buttonType;
            MessageBoxImage icon = MessageBoxImage.Warning;
            Logger.UpdateLogFile("RestProvider.ShowErrorMsgDialog " + msg);
            MessageBoxResult result = MessageBox.Show(messageBoxText, caption, button, icon);
            Logger.UpdateLogFile("RestProvider.ShowErrorMsgDialog." + result + " " + msg);
            return result;
        }

        /// <summary>
        /// Raises a call event for a failed operation. A missing number becomes
        /// Tel.UNKNOWNNUMBERTEL, so FriendlyName and DiallableNumber can be read, and a null reason
        /// picks the constructor without one.
        /// </summary>
        private void HandleCleanUpCallEvent(Tel calling, Tel called, string sessionid, string state, ConversationStateReasonText reason)
        {
            if (calling == null) { calling = Tel.UNKNOWNNUMBERTEL; }
            if (called == null) { called = Tel.UNKNOWNNUMBERTEL; }
            if (reason == null)
            {
                this.callEventHandler.HandleCallEvent(
                    new CallEventArgs(
                    calling,
                    calling.FriendlyName,
                    called,
                    "tel:" + called.DiallableNumber,
                    sessionid, state));
            }
            else
            {
                this.callEventHandler.HandleCallEvent(
                    new CallEventArgs(
                    calling,
                    calling.FriendlyName,
                    called,
                    "tel:" + called.DiallableNumber,
                    sessionid, state, reason));
            }
        }

        /// <summary>
        /// URL encode the uri
        /// </summary>
        /// <param name="parm"></param>
        /// <returns></returns>
        private string URLEncode(string parm)
        {
            // Only "+" is escaped, because a literal + in a query string is commonly decoded as a
            // space. Other characters pass unchanged.
            return parm.Replace("+", "%2B");
        }


        /// <summary>
        /// Returns the cached forwards href. If it is empty and the service is in use, it first
        /// queries the line to discover it; on failure it returns the empty value.
        /// </summary>
        public string GetForwardsHref(string line)
        {
            if (string.IsNullOrEmpty(forwardsUri))
            {
                if (RestProvider.HTTPServerInService)
                {
                    try
                    {
                        Logger.Debug("Forwards URI is unknown - Querying Line to discover");
                        // The "+" is escaped here already, so the later URLEncode in
                        // BuildQueryLine finds none left to change.
                        QueryLineForwards(line.Replace("+", "%2b"));
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Logger.Debug("QueryLine for GetForwardsHref fails. " + e.Message, e);
                    }
                }
            }

            return forwardsUri;
        }

    }

}
