/*
 * Opens a websocket to a server, keeps it alive with a heartbeat, and turns incoming XML event
 * batches into objects in Events. A receive thread reads each message and passes it to
 * GetCallEvents, which enqueues the raw text under the queue's SyncRoot lock and signals
 * eventArrived. A separate queue thread wakes on that signal, drains the queue, and sends each
 * batch to ProcessEvents. ProcessEvents keeps only batches whose clientSessionId matches the
 * client's SessionId, and ProcessForwardEvent deserializes their child elements. Start must run
 * before Stop, because Stop interrupts the queue thread and closes the socket that Start created.
 */
namespace DesktopIntegration.Adapter
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Schema;
    using Framework;

    /// <summary>
    /// Class WebSocketService.
    /// </summary>
    public class WebSocketService : ICSTAService
    {
        /// <summary>
        /// The eventQueue thread
        /// </summary>
        private Thread eventQueueThread;

        /// <summary>
        /// The deSel
        /// </summary>
        private Deserilizer deSel;

        /// <summary>
        /// The _client
        /// </summary>
        private INotification _client;

        /// <summary>
        /// Provides logging functionality for the Adapter class.
        /// </summary>
        /// <seealso cref="Logger" />
        private ILogger adapterLogger;

        /// <summary>
        /// The _adapter
        /// </summary>
        private IAdapter _adapter;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketService"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="adapter">The adapter.</param>
        /// <exception cref="System.Exception">Error is received while creating instance for <see cref="WebSocketService"/>.</exception>
        public WebSocketService(INotification client, IAdapter adapter)
        {
            _adapter = adapter;
            deSel = new Deserilizer();
            _client = client;
            // Events is created here, before any logger lookup, so it is non-null after
            // construction unless the Events setter later replaces it.
            _events = new ObservableCollection<object>();

            // When client, Config or applicationID is null, adapterLogger stays null and the
            // AdapterLogger property falls back to DummmyLogger on first use.
            if (null != client && null != client.Config && null != client.Config.applicationID)
            {
                try
                {
                    // LoggingService returns the shared OnexAdapterLogger only for its two
                    // recognised application names; every other name gets DummmyLogger.
                    adapterLogger = LoggingService.GetLogger(typeof(WebSocketService), client.Config.applicationID);
                }
                catch (Exception)
                {
                    // A usable logger is set before rethrowing, but the constructor still fails
                    // and the caller gets the original exception.
                    DummmyLogger.Instance.ClassType = typeof(WebSocketService);
                    adapterLogger = DummmyLogger.Instance;
                    throw;
                }
            }
        }

        #endregion

        #region private variables

        /// <summary>
        /// The event arrived
        /// </summary>
        private AutoResetEvent eventArrived = new AutoResetEvent(false);

        /// <summary>
        /// The event queue
        /// </summary>
        private Queue<string> eventQueue = new Queue<string>();

        /// <summary>
        /// The web socket
        /// </summary>
        private WebSocket webSocket;

        /// <summary>
        /// The heartbeat timer
        /// </summary>
        private Timer heartbeatTimer;

        /// <summary>
        /// The callback URL
        /// </summary>
        private string _callbackUrl = string.Empty;

        /// <summary>
        /// The is connected
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// The stop processing event queue
        /// </summary>
        private volatile bool stopProcessingEventQueue = false;

        /// <summary>
        /// The _events
        /// </summary>
        private ObservableCollection<object> _events;
        #endregion private variables

        #region private functions

        /// <summary>
        /// Processes the events of a received batch.
        /// </summary>
        /// <param name="text">The text.</param>
        private void ProcessEvents(object text)
        {
            // This stays false unless a matching session id is found, and false makes
            // ProcessForwardEvent log a warning and drop the whole batch.
            bool forwardEvent = false;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(text as string);

                // Index 1 expects the batch element to come second, as in "<?xml ...?><batch
                // clientSessionId=...>". If the document has only a root element, the XmlNodeList
                // indexer returns null here and nothing is forwarded.
                if (doc.ChildNodes[1] != null
                    && doc.ChildNodes[1].Attributes != null
                    && doc.ChildNodes[1].Attributes.Count > 0)
                {

                    foreach (XmlAttribute attr in doc.ChildNodes[1].Attributes)
                    {
                        if (attr.Name == "clientSessionId")
                        {
                            var sessionId = attr.Value;

                            if (!string.IsNullOrEmpty(sessionId))
                            {
                                // The comparison is exact and case-sensitive, and an empty
                                // attribute value is never compared at all.
                                if (_client.SessionId == sessionId)
                                {
                                    forwardEvent = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                ProcessForwardEvent(forwardEvent, doc);
            }
            catch (XmlException xmlException)
            {
                // Malformed XML is logged, with NUL characters stripped, and then swallowed, so
                // the queue thread goes on to the next batch.
                AdapterLogger.LogWarning("ProcessEvents", "XmlException occured while processing event." + (text as string).Replace("\0", string.Empty) + " EXCEPTION : " + xmlException.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is rethrown through ProcessEventQueueThread's outer catch,
                // which ends the queue thread.
                AdapterLogger.LogWarning("ProcessEvents", "Exception occured while processing event. EXCEPTION : " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Gets the call events.
        /// </summary>
        /// <param name="request">The request.</param>
        public void GetCallEvents(Stream request)
        {
            try
            {
                // The third argument turns off byte-order-mark detection, so the stream is always
                // decoded as UTF-8. The fourth argument is the reader's buffer size in bytes.
                using (StreamReader reader = new StreamReader(request, Encoding.UTF8, false, 368640))
                {
                    string data = reader.ReadToEnd();
                    reader.Close();

                    AdapterLogger.LogInfo("GetCallEvents", "Events Batch received : " + data.Replace("\0", string.Empty));

                    // This lock on SyncRoot is the same one ProcessEventQueueThread holds while
                    // dequeuing, so enqueue and dequeue never overlap.
                    lock (((System.Collections.ICollection)eventQueue).SyncRoot)
                    {
                        eventQueue.Enqueue(data);
                    }
                    AdapterLogger.LogInfo("GetCallEvents", "Event batch queued in event queue");
                    // AutoResetEvent merges several Set calls made before the waiter wakes into a
                    // single wake-up. No batch is lost, because the consumer drains the whole
                    // queue on each wake.
                    eventArrived.Set();
                }
            }
            catch (Exception ex)
            {
                AdapterLogger.LogError("GetCallEvents", "Exception occured in GetCallEvents", new object[] { "EXCEPTION MESSAGE : " + ex.Message, "STACKTRACE : " + ex.StackTrace });
                throw;
            }
        }

        /// <summary>
        /// Starts the web socket service.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="callbackUrl">The callback URL.</param>
        /// <returns>Returns true once the start has been attempted without error.</returns>
        public bool Start(string serverUrl, string callbackUrl)
        {
            try
            {
                _callbackUrl = callbackUrl;
                webSocket = new WebSocket(new Uri(serverUrl));

                // The ClientSessionId header carries the same session id that ProcessEvents later
                // compares against each batch's clientSessionId attribute.
                webSocket.SetHeaders(new Dictionary<string, string> { { "ClientSessionId", _client.SessionId } });

                // If Connect returns false, no threads or timer are started, but Start still
                // returns true; callers must check IsStarted.
                isConnected = webSocket.Connect();

                if (isConnected)
                {
                    // The queue thread is started before the receive thread exists, so it is
                    // already waiting when the first batch is signalled.
                    StartProcessingEventQueue();
                    TimerCallback keepWebSocketAliveCallback = (o) =>
                    {
                        // The timer keeps firing until it is disposed. This check makes it send
                        // nothing while isConnected is false, for example after a failed
                        // reconnect.
                        if (isConnected)
                        {
                            try
                            {
                                if (null != webSocket)
                                {
                                    webSocket.Send("heartbeat");
                                }
                            }
                            catch (WebSocketServiceException webSocketException)
                            {
                                AdapterLogger.LogError("Start", "WebSocketException occured while sending data to server on websocket", new object[] { "EXCEPTION:" + webSocketException.ToString() });
                            }
                            catch (System.Net.WebException webException)
                            {
                                AdapterLogger.LogError("Start", "WebException occured while sending data to server on websocket", new object[] { "EXCEPTION:" + webException.ToString() });
                            }
                            catch (Exception e)
                            {
                                AdapterLogger.LogError("Start", "Exception occured while sending data to server on websocket", new object[] { "EXCEPTION:" + e.ToString() });
                                throw;
                            }
                        }
                    };

                    heartbeatTimer = new Timer(keepWebSocketAliveCallback);
                    // The first heartbeat is sent immediately (due time 0), then one every 10000
                    // ms.
                    heartbeatTimer.Change(0, 10000);


                    ThreadStart receiveDataThreadStart = () =>
                    {
                        // The loop ends only when isConnected becomes false, which happens through
                        // Stop or through a failed reconnect in Reconnect. It also ends when a
                        // non-WebSocketServiceException is rethrown.
                        while (isConnected)
                        {
                            try
                            {
                                string receivedData = webSocket.Receive();

                                using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(receivedData)))
                                {
                                    // Each received message goes through the same GetCallEvents
                                    // path that accepts an external Stream.
                                    GetCallEvents(stream);
                                }
                            }
                            catch (WebSocketServiceException webSocketException)
                            {
                                // Reconnect only acts on two exception types. For any other
                                // WebSocketServiceException, isConnected stays true and the loop
                                // calls Receive again.
                                Reconnect(webSocketException);
                            }
                            catch (Exception e)
                            {
                                AdapterLogger.LogError("Start", "Exception occured while receive data on websocket", new object[] { "EXCEPTION:" + e.ToString() });
                                throw;
                            }
                        }
                    };

                    Thread thread = new Thread(receiveDataThreadStart);
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                // A malformed serverUrl makes new Uri throw, and that is rethrown as a
                // WebSocketServiceException typed IncorrectURL. All other failures are logged and
                // rethrown unchanged.
                if (ex is UriFormatException)
                {
                    throw new WebSocketServiceException("Incorrect service URL received from server", ex, WebSocketServiceExceptionType.IncorrectURL);
                }
                else
                {
                    AdapterLogger.LogError("Start", "Exception occured while starting websocket service", new object[] { "EXCEPTION:" + ex.ToString() });
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Processes the forward event.
        /// </summary>
        /// <param name="forwardEvent">if set to <c>true</c> [forward event].</param>
        /// <param name="doc">The document.</param>
        private void ProcessForwardEvent(bool forwardEvent, XmlDocument doc)
        {
            string eventType = string.Empty;
            string eventTypes = string.Empty;
            if (forwardEvent && doc != null)
            {
                // Each child of the second top-level node is treated as one event.
                foreach (XmlNode node in doc.ChildNodes[1].ChildNodes)
                {
                    int position = 0;
                    if (node.Name.Contains(':'))
                        position = node.Name.IndexOf(':');
                    // This strips any namespace prefix. For example, "csta:DeliveredEvent" gives
                    // position 4, so Substring(5, 19 - 5) returns "DeliveredEvent".
                    eventType = node.Name.Substring(position + 1, node.Name.Length - (position + 1));
                    // The result is a comma-terminated list used only for the log line, for
                    // example "DeliveredEvent,EstablishedEvent,".
                    eventTypes = eventTypes + eventType + ",";
                    var objDeserlize = deSel.Deserlize(eventType, node.OuterXml);
                    // Events that Deserlize returns null for are left out of Events but still
                    // appear in the logged list.
                    if (null != objDeserlize)
                    {
                        // ObservableCollection raises CollectionChanged here, so subscribers run
                        // on the queue thread while it holds the queue lock.
                        _events.Add(objDeserlize);
                    }
                }

                AdapterLogger.LogInfo("ProcessForwardEvent", "Events received : " + eventTypes);
            }
            else
            {
                // This branch also runs when doc is null, yet it still logs the client's session
                // id as if the session were wrong.
                AdapterLogger.LogWarning("ProcessForwardEvent", "Events received for incorrect client session Id : " + _client.SessionId);
            }
        }

        /// <summary>
        /// Reconnects the specified ex.
        /// </summary>
        /// <param name="ex">The ex.</param>
        private void Reconnect(Exception ex)
        {
            // Reconnect is only called from the WebSocketServiceException catch in the receive
            // loop, so this cast yields a non-null value there.
            if ((ex as WebSocketServiceException).Type == WebSocketServiceExceptionType.EndOfStreamException)
            {
                isConnected = false;
                AdapterLogger.LogError("Start", "EndOfStreamException occured while receive data on websocket", new object[] { "EXCEPTION:" + ex.ToString() });

                AdapterLogger.LogInfo("Start", "Websocket reconnecting to server...");
                try
                {
                    // If Connect throws a WebSocketServiceException or an IOException, the
                    // exception is logged and isConnected stays false.
                    isConnected = webSocket.Connect();
                }
                catch (WebSocketServiceException websocketServiceExeception)
                {
                    AdapterLogger.LogInfo("reconnect", websocketServiceExeception.Message);
                }
                catch (IOException ioException)
                {
                    AdapterLogger.LogInfo("reconnect", ioException.Message);
                }

                if (!isConnected)
                {
                    AdapterLogger.LogInfo("Start", "Reconnect to server failed.");
                    // Returning with isConnected false ends the receive loop and silences the
                    // heartbeat; no further retry is made.
                    return;
                }

                AdapterLogger.LogInfo("Start", "Websocket reconnected to server.");
            }
            // This branch runs only when LogoutOnHeartbeatFailure is false. When that setting is
            // true, a SpecificIOException10054 failure leaves isConnected unchanged and the
            // receive loop simply keeps calling Receive.
            if (null != _client && null != _client.Config
                    && !_client.Config.LogoutOnHeartbeatFailure
                    && (ex as WebSocketServiceException).Type == WebSocketServiceExceptionType.SpecificIOException10054)
            {
                AdapterLogger.LogError("Start", "IOException occured while receive data on websocket", new object[] { "EXCEPTION:" + ex.ToString() });

                AdapterLogger.LogInfo("Start", "Websocket reconnecting to server...");
                isConnected = false;
                try
                {
                    // Only WebSocketServiceException is caught here. An IOException from Connect
                    // reaches the receive loop's general catch, which logs it and ends the receive
                    // thread.
                    isConnected = webSocket.Connect();
                }
                catch (WebSocketServiceException websocketServiceExeception)
                {
                    AdapterLogger.LogInfo("reconnect", websocketServiceExeception.Message);
                }

                if (!isConnected)
                {
                    AdapterLogger.LogInfo("Start", "Reconnect to server failed.");
                    return;
                }

                AdapterLogger.LogInfo("Start", "Websocket reconnected to server.");
            }
        }
        #endregion private functions

        #region public functions

        /// <summary>
        /// Stops the web socket service.
        /// </summary>
        /// <returns>Returns true once stopped without error.</returns>
        public bool Stop()
        {
            try
            {
                // This is cleared first so the heartbeat callback and the receive loop stop before
                // the socket is closed.
                isConnected = false;

                if (null != heartbeatTimer)
                {
                    heartbeatTimer.Dispose();
                    heartbeatTimer = null;
                }

                // This wakes and interrupts the queue thread, and also closes webSocket before the
                // Close call below.
                StopProcessingEventQueue();

                webSocket.Close();
            }
            catch (Exception ex)
            {
                AdapterLogger.LogError("Stop", "Failed to stop websocket service", new object[] { "EXCEPTION:" + ex.ToString() });
                throw;
            }

            return true;
        }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>The events.</value>
        public ObservableCollection<object> Events
        {
            get
            {
                return _events;
            }
            set
            {
                // Replacing the collection redirects later events to the new instance. Anyone
                // subscribed to the old collection stops seeing additions.
                _events = value;
            }
        }

        /// <summary>
        /// Gets the callback URL.
        /// </summary>
        /// <value>The callback URL.</value>
        public string CallbackUrl
        {
            get
            {
                return _callbackUrl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is started.
        /// </summary>
        /// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
        public bool IsStarted
        {
            get
            {
                // This follows isConnected, so it also turns false after a failed reconnect, not
                // only after Stop.
                return isConnected;
            }
        }
        #endregion public functions

        #region Thread for processing incoming call events

        /// <summary>
        /// Starts the processing event queue.
        /// </summary>
        private void StartProcessingEventQueue()
        {
            // The flag is reset so that a stop left over from an earlier run does not make the new
            // thread exit on its first interrupt.
            stopProcessingEventQueue = false;
            eventQueueThread = new Thread(new ThreadStart(ProcessEventQueueThread));
            eventQueueThread.Start();
        }

        /// <summary>
        /// Stops the processing event queue.
        /// </summary>
        private void StopProcessingEventQueue()
        {
            // Set wakes the thread if it is blocked in WaitOne. The flag is then set before
            // Interrupt, so the ThreadInterruptedException catch sees it and returns.
            eventArrived.Set();
            stopProcessingEventQueue = true;
            eventQueueThread.Interrupt();

            if (null != webSocket)
            {
                webSocket.Close();
            }
        }

        /// <summary>
        /// Processes the event queue thread.
        /// </summary>
        private void ProcessEventQueueThread()
        {
            try
            {
                // The thread also exits without any Stop once neither condition holds, checked
                // after each wake-up.
                while (_adapter.IsUserLoggedIn || _adapter.IsIpoOutOfService)
                {
                    try
                    {
                        // This blocks until GetCallEvents enqueues a batch or
                        // StopProcessingEventQueue signals.
                        eventArrived.WaitOne();
                        AdapterLogger.LogInfo("ProcessEventQueueThread", "Beginning processing event queue...");

                        // Count is read outside the lock, but Dequeue runs inside it, and this
                        // thread is the only one that dequeues.
                        while (eventQueue.Count > 0)
                        {
                            lock (((System.Collections.ICollection)eventQueue).SyncRoot)
                            {
                                // The 100 ms sleep and the parsing both happen while the lock is
                                // held. For example, five queued batches take at least 500 ms, and
                                // GetCallEvents blocks on the lock during that time.
                                Thread.Sleep(100);
                                ProcessEvents(eventQueue.Dequeue());
                            }
                        }

                        AdapterLogger.LogInfo("ProcessEventQueueThread", "Event queue processing complete");
                        Thread.Sleep(0);
                    }
                    catch (ThreadInterruptedException interruptedException)
                    {
                        // An interrupt without the stop flag is swallowed, and the loop goes back
                        // to waiting.
                        if (stopProcessingEventQueue)
                        {
                            stopProcessingEventQueue = false;
                            AdapterLogger.LogWarning("ProcessEventQueueThread", "Caught ThreadInterruptedException. EXCEPTION MESSAGE : " + interruptedException.StackTrace);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AdapterLogger.LogError("ProcessEventQueueThread", "Exception occured in ProcessEventQueueThread" + " EXCEPTION MESSAGE : " + ex.Message + " STACKTRACE : " + ex.StackTrace);
                throw;
            }
        }
        #endregion Thread for processing incoming call events

        #region public properites

        /// <summary>
        /// Gets Adapter Logger
        /// </summary>
        /// <value>returns Adapter Logger</value>
        public ILogger AdapterLogger
        {
            get
            {
                if (null == adapterLogger)
                {
                    // This falls back lazily to DummmyLogger when the constructor did not pick a
                    // logger.
                    adapterLogger = DummmyLogger.Instance;
                }

                // The logger instances are process-wide singletons, so ClassType is set on every
                // access. Log lines then name WebSocketService even if another class changed it in
                // between.
                adapterLogger.ClassType = typeof(WebSocketService);
                return adapterLogger;
            }
        }

        #endregion public properites
    }
}
