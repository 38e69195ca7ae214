/*
 * Logs a desktop user into a telephony server over HTTP, keeps the session alive with a heartbeat,
 * and turns user actions into CSTA-style requests; server events are handed to a CSTAEventHandler.
 * Login posts serialized credentials, and ParseLoginResponse stores the session id, switching
 * device, monitor id and subscription URL, so most call, voicemail, directory and presence methods
 * expect a completed Login. Every request goes through processPostData, which builds the URL from
 * the client config, adds the ClientSessionId header and returns the body as text or Base64.
 * Events arrive through the service's Events collection and are routed by type name in
 * Events_CollectionChanged, while a 60-second timer drives SendHeartBeat, which can report the
 * link down or end the session after repeated misses. A small socket listener answers a server
 * handshake with a 200 response, and an applicationID of "ForUnitTestOnly" skips network I/O and
 * returns canned data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Linq;
using OnexPServicesWrapper;
using OnexPServicesWrapper.LoginService;
using System.Timers;

using Timer = System.Timers.Timer;
using System.Windows;

namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// Holds one session at a time: Login creates a new WebSocketService on every call instead of
    /// reusing the previous one, and Logout or Stop end delivery of events for it.
    /// </summary>
    public class TalriLix : IAdapter
    {

        /// <summary>
        /// For serializing the login request data into XML format
        /// </summary>
        private Serializer serializer = null;
        /// <summary>
        /// For deserializing the Xml response data to Objects
        /// </summary>
        private Deserilizer deserializer = null;
        /// <summary>
        /// True if the service is already started, otherwise false
        /// </summary>
        private bool IsEventDeliveryServiceStarted = false;
        /// <summary>
        /// Instance of the INotification interface
        /// </summary>
        private INotification client;

        /// <summary>
        /// for maintaining the port
        /// </summary>
        private int _hostPort = -1;
        /// <summary>
        /// Instance of the switching device name
        /// </summary>
        private string _switchingDevice;
        /// <summary>
        /// Dictionary datastructure
        /// for maintaining all the requests
        /// </summary>
        private Dictionary<string, string> _RequestData = new Dictionary<string, string>();
        /// <summary>
        /// Monitor id of the user
        /// </summary>
        private string monitorId;
        /// <summary>
        /// the url of the Server
        /// </summary>
        private string serverUrl;
        /// <summary>
        /// CSTA event handler-instance
        /// </summary>
        private CSTAEventHandler cstaEventHander;
        /// <summary>
        /// CSTA web service - instance
        /// </summary>
        private ICSTAService service;

        /// <summary>
        /// Timer for tracking heartbeat 
        /// </summary>
        private Timer heartbeatTimer;

        /// <summary>
        /// stores all the interaction created for the session
        /// </summary>
        private List<string> interactions;

        /// <summary>
        /// Content type of the last image received from the server
        /// </summary>
        private string _imageType;

        /// <summary>
        /// Number of heartbeats that failed in a row
        /// </summary>
        private int hbRetryCount;

        /// <summary>
        /// Raised by SendHeartBeat on the third heartbeat miss in a row when
        /// logoutOnHeartbeatFailure is false, and cleared only by a successful Login; while it is
        /// true every heartbeat counts as a miss in hbRetryCount. Marked volatile so the timer
        /// thread and other callers read the latest value without taking a lock.
        /// </summary>
        private volatile bool errorState;
        /// <summary>
        /// Set true by SendHeartBeat when a heartbeat succeeds while errorState is raised, just
        /// before OnServerLinkUp; set false in the constructor, after a successful Login and when
        /// the link is reported down.
        /// </summary>
        private volatile bool linkUpProcessing;
        /// <summary>
        /// This class only exposes the flag through IsIpoOutOfService and never sets it itself.
        /// </summary>
        private volatile bool isIpoOutOfService;

        /// <summary>
        /// Callback url passed to the event delivery service
        /// </summary>
        private string callBackURL = string.Empty;

        /// <summary>
        /// Static, so every TalriLix instance shares this lock; StopHeartbeatTimer and the
        /// link-down block in heartbeatTimer_Elapsed both take it, so stopping the timer cannot run
        /// in the middle of that teardown.
        /// </summary>
        private static readonly object syncLock = new object();
        /// <summary>
        /// Static 0/1 flag used with Interlocked.Exchange in SendHeartBeat: 0 means no heartbeat
        /// request is running, 1 means one is. Being static, it lets only one heartbeat run at a
        /// time across all instances, and a tick that finds 1 skips its request entirely.
        /// </summary>
        private static int counter = 0;

        /// <summary>
        /// Becomes true only after a login response with failure code NONE and a non-empty
        /// subscription URL; it is cleared by Logout, by heartbeat link-down, when the subscription
        /// URL is missing, and by the first OutOfServiceEvent or logoutEvent.
        /// </summary>
        private bool _isUserLoggedIn = false;
        /// <summary>
        /// instance of _isUserLoggedIn
        /// </summary>
        public bool IsUserLoggedIn
        {
            get { return _isUserLoggedIn; }
            internal set { _isUserLoggedIn = value; }
        }
        /// <summary>
        /// AdapterLogger
        /// </summary>
        private ILogger adapterLogger = null;
        /// <summary>
        /// Request Data
        /// </summary>
        public Dictionary<string, string> RequestData
        {
            // Filled only by getRawDataOfHttpRequest in ForUnitTestOnly mode, under the keys uri,
            // header and, for a non-empty body, correlator and content; each recorded request
            // replaces the previous contents.
            get { return _RequestData; }
            set { _RequestData = value; }
        }

        /// <summary>
        /// Falls back to DummmyLogger.Instance when the constructor had no applicationID to create
        /// a real logger, and sets ClassType on every read, so whichever logger is returned reports
        /// TalriLix as its class.
        /// </summary>
        public ILogger AdapterLogger
        {
            get
            {
                if (null == adapterLogger)
                {
                    adapterLogger = DummmyLogger.Instance;
                }

                adapterLogger.ClassType = typeof(TalriLix);
                return adapterLogger;
            }
        }

        /// <summary>
        /// Property for maintaining the port
        /// </summary>
        public int HostPort { get { return _hostPort; } }

        public INotification ClientApplication { get { return client; } }

        /// <summary>
        /// Switching device name from the last parsed login response; it is null until then, and
        /// every request method that passes it to Encoding.UTF8.GetBytes throws
        /// ArgumentNullException while it is null.
        /// </summary>
        public string SwitchingDevice { get { return _switchingDevice; } }

        /// <summary>
        /// Reads the extension from the client config, which ParseLoginResponse overwrites with the
        /// userExtension of the login response; throws NullReferenceException if the client or its
        /// Config is null.
        /// </summary>
        public string Extension { get { return this.client.Config.extn; } }

        /// <summary>
        /// Monitor id copied from the last parsed login response; null before the first login.
        /// </summary>
        public string MonitorId { get { return monitorId; } }

        /// <summary>
        /// Null until Login creates a WebSocketService; StartService, Logout and the heartbeat
        /// teardown dereference it without a check.
        /// </summary>
        public ICSTAService Service { get { return service; } }

        public bool ErrorState
        {
            get { return errorState; }
            set { errorState = value; }
        }

        public bool LinkUpProcessing
        {
            get { return linkUpProcessing; }
            set { linkUpProcessing = value; }
        }

        public bool IsIpoOutOfService
        {
            get { return isIpoOutOfService; }
            set { isIpoOutOfService = value; }
        }

        /// <summary>
        /// the flag which specifies whether the event service should be stopped when the heartbeat fails
        /// </summary>
        private bool logoutOnHeartbeatFailure;

        /// <summary>
        /// The member names double as HTTP verbs: processPostData assigns method.ToString() to
        /// Request.Method, so renaming a member changes the verb on the wire.
        /// </summary>
        private enum HTTPMethod { GET = 0, POST = 1, DELETE = 2, PUT = 3 };

        #region FakeLogin
        /// <summary>
        /// Canned login body returned by processPostData in ForUnitTestOnly mode for the session
        /// request; its loginFailureCode is NONE and its subscriptionUrl is non-empty, so WsLogin
        /// takes the success path, and StartService returns true early in that mode.
        /// </summary>
        string FakeLoginResponse = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>
                    <ns2:userLoginResponse xmlns:ns14=""http://calllog.common.galdevia.com/"" 
                    xmlns:ns15=""http://recording.common.galdevia.com/"" 
                    xmlns:ns9=""http://schemas.xmlsoap.org/soap/envelope/"" 
                    xmlns:ns5=""http://schemas.xmlsoap.org/ws/2004/08/addressing"" 
                    xmlns:ns12=""http://conferencing.galdevia.com/"" 
                    xmlns:ns6=""http://com.galdevia.inkaba.dal"" 
                    xmlns:ns13=""http://voicemail.common.galdevia.com/"" 
                    xmlns:ns7=""http://com.galdevia.inkaba.wstransfer"" 
                    xmlns:ns10=""http://ccragent.common.galdevia.com/"" 
                    xmlns:ns8=""http://com.galdevia.common.csta.extended"" 
                    xmlns:ns11=""http://conferencing.common.galdevia.com/"" 
                    xmlns:ns2=""http://openapi.common.galdevia.com/"" 
                    xmlns:ns4=""http://schemas.xmlsoap.org/ws/2004/09/transfer"" 
                    xmlns:ns3=""http://www.ecma-international.org/standards/ecma-323/csta/ed4"">
<applicationVersion>8.1.71.12</applicationVersion>
<clientSessionID>c845c930-1622-442d-9c17-53e6d4eae985</clientSessionID>
<userName>200</userName>
<userExtension>200</userExtension>
<userSwitchDevice>127.0.0.1</userSwitchDevice>
<userParkSlots>1@127.0.0.1|2@127.0.0.1|3@127.0.0.1|4@127.0.0.1</userParkSlots>
<userHuntGroups></userHuntGroups><stationMonitorEnabled>true</stationMonitorEnabled><userMonitorID>93ef8152-dc4a-4524-87cb-ea3b2902141e</userMonitorID>
<loginFailureCode>NONE</loginFailureCode><xmppConnectionFailureCode>NONE</xmppConnectionFailureCode><subscriptionUrl>ws://203.0.113.10:8069/</subscriptionUrl></ns2:userLoginResponse>";
        #endregion

        /// <summary>
        /// conext path which identifies the 1xP heartbeat message
        /// </summary>
        private readonly string HANDSHAKE_REQUEST_FIELD = "handshake";

        #region Constructor
        /// <summary>
        /// Construct the adapter component
        /// </summary>
        public TalriLix(INotification _client, bool autoStart)
        {
            autoStart = "notused".Equals("true");

            // A real logger is requested only when the client, its Config and the applicationID
            // are all present; otherwise AdapterLogger falls back to the dummy logger on first
            // use.
            if (_client != null && _client.Config != null && _client.Config.applicationID != null)
            {
                adapterLogger = LoggingService.GetLogger(typeof(TalriLix), _client.Config.applicationID);
            }
            // The event handler receives both the client and this adapter;
            // Events_CollectionChanged forwards every recognized server event to it, and the
            // heartbeat code calls its link up and link down methods.
            cstaEventHander = new CSTAEventHandler(_client, this);

            interactions = new List<string>();
            client = _client;
            // The listening port is chosen once, at construction, by GetHostPort, and HostPort
            // exposes it; it is not rechecked later, so another process can take it before
            // StartHandshakeWithServer binds.
            _hostPort = GetHostPort();
            this.LinkUpProcessing = false;
            // The timer is only configured here; WsLogin starts it after a successful login and
            // StopHeartbeatTimer stops it.
            heartbeatTimer = new System.Timers.Timer();
            // 60000 ms, so a heartbeat is attempted every 60 seconds; with AutoReset true the
            // timer keeps firing until Stop is called.
            heartbeatTimer.Interval = 60000;
            heartbeatTimer.AutoReset = true;
            // Removing before adding keeps a single subscription; delegate equality compares
            // target and method, so removing a new delegate instance still detaches an earlier
            // one, and WsLogin repeats the same pair without stacking handlers.
            heartbeatTimer.Elapsed -= new ElapsedEventHandler(heartbeatTimer_Elapsed);
            heartbeatTimer.Elapsed += new ElapsedEventHandler(heartbeatTimer_Elapsed);
        }
        #endregion
        /// <summary>
        /// This method is used to stop the HeartBeatTimer.This will be invoked when user manually triggers the logout.
        /// </summary>
        public void StopHeartbeatTimer()
        {
            // Takes the same static lock as the link-down block in heartbeatTimer_Elapsed. Logout
            // itself leaves the timer running, so this is the method that stops heartbeats after a
            // manual logout.
            lock (syncLock)
            {
                heartbeatTimer.Stop();
            }
        }

        #region SocketRequest

        /// <summary>
        /// Delegate queued to the thread pool by StartHandshakeWithServer to run the accept loop in
        /// OnStart.
        /// </summary>
        private WaitCallback _onStart = null;
        private WaitCallback _onSocketAccept = null;
        /// <summary>
        /// for maintaining the socket
        /// </summary>
        private Socket _socket = null;
        /// <summary> 
        /// for maintaining the accepted socket
        /// </summary>
        private Socket _acceptedSocket = null;
        /// <summary>
        /// State of the socket
        /// </summary>
        private bool _started;
        /// <summary>
        /// Raised from OnStart on the thread-pool thread before Accept is called, so handlers run
        /// on that thread, not on the caller of StartHandshakeWithServer.
        /// </summary>
        public event EventHandler<EventArgs> StartedEvent;
        /// <summary>
        /// Raised on the same thread-pool thread once the accept loop in OnStart has ended, whether
        /// the accept succeeded or failed.
        /// </summary>
        public event EventHandler<EventArgs> StoppedEvent;

        /// <summary>
        /// Handles one connection accepted by OnStart: the socket is kept in _acceptedSocket so
        /// WriteEntireResponseFromString can reply on it, one chunk of the request is read, and a
        /// 200 reply is sent whose keep-alive depends on whether the request mentions the handshake
        /// field.
        /// </summary>
        private void OnSocketAccept(object acceptedSocket)
        {
            if (acceptedSocket != null)
            {
                // Stored in the field because the reply and CloseSocket work on _acceptedSocket
                // rather than on a parameter.
                _acceptedSocket = (Socket)acceptedSocket;
                if (acceptedSocket is System.Net.Sockets.Socket)
                {
                    AdapterLogger.LogDebug("ProcessRequest", "Received request from Server on opened socket :"
                        + "Local Endpoint :" + (((System.Net.Sockets.Socket)acceptedSocket).LocalEndPoint)
                        + "Remote Endpoint:" + (((System.Net.Sockets.Socket)acceptedSocket).RemoteEndPoint));

                }
                // A single Receive fills at most 1000 bytes; the handshake check below looks only
                // at what arrived in that one call, and any unused bytes stay zero.
                byte[] Buffer = new byte[1000];
                _acceptedSocket.Receive(Buffer);

                string requestBuffer = cstaEventHander.ConvertByteArrayToString(Buffer);

                // Text containing "handshake" anywhere is answered with Connection: Close and then
                // both sockets are closed; any other text gets no Connection header and the
                // sockets stay open after the reply.
                bool keepAlive = !requestBuffer.Contains(HANDSHAKE_REQUEST_FIELD);
                ProcessEventPOST(keepAlive);
            }
            else
            {
                AdapterLogger.LogDebug("ProcessRequest", "Accepted socket is null...");
            }
        }
        /// <summary>
        /// Method which would respond 200 OK to 1xp server 
        /// </summary>
        /// <param name="keepAlive"></param>
        public void ProcessEventPOST(bool keepAlive)
        {
            // Always replies with status 200 and a fixed text body; keepAlive only decides whether
            // a Connection: Close header is added and whether CloseSocket runs once the reply is
            // sent.
            AdapterLogger.LogDebug("ProcessEvent", "Processing server handshake request...");
            this.WriteEntireResponseFromString(200, "Content-type: text/html; charset=utf-8\r\n", "Sending 200 OK", keepAlive);
            AdapterLogger.LogDebug("ProcessEvent", "Sent 200OK to server");
        }


        /// <summary>
        /// Builds the status line and headers as one CRLF-separated string that ends with the blank
        /// line separating headers from body, so the caller can append the body directly after it.
        /// </summary>
        private string MakeResponseHeaders(int statusCode,
            string moreHeaders, int contentLength, bool keepAlive)
        {
            StringBuilder builder = new StringBuilder();
            // The reason phrase after the status code is fixed text; it is not looked up from the
            // status code.
            builder.Append("HTTP/1.1 " + statusCode + " check rfc" + "\r\n");
            builder.Append("Server: " + "" + "\r\n");
            // The "R" format gives the RFC 1123 date form; converting to UTC and using invariant
            // culture makes the header identical whatever the machine's time zone or locale.
            builder.Append("Date: " + DateTime.Now.ToUniversalTime().ToString("R",
                DateTimeFormatInfo.InvariantInfo) + "\r\n");

            // A negative length omits Content-Length; WriteEntireResponseFromString always passes
            // zero or more, so its replies always carry the header.
            if (contentLength >= 0)
            {
                builder.Append("Content-Length: " + contentLength + "\r\n");
            }
            // moreHeaders is appended as given, so every header in it must already end with CRLF,
            // as the content-type string passed by ProcessEventPOST does.
            if (moreHeaders != null)
            {
                builder.Append(moreHeaders);
            }
            // Without this header an HTTP/1.1 peer treats the connection as persistent, which
            // matches keepAlive being true.
            if (!keepAlive)
            {
                builder.Append("Connection: Close" + "\r\n");
            }

            // The empty line ends the header block; the body is appended straight after it.
            builder.Append("\r\n");

            string headers = builder.ToString();
            return headers;
        }

        /// <summary>
        /// Sends a complete HTTP response on _acceptedSocket and returns the text it built.
        /// Example: the body "Sending 200 OK" is 14 UTF-8 bytes, so the headers carry
        /// Content-Length: 14 followed by the content-type line passed in by ProcessEventPOST.
        /// </summary>
        private string WriteEntireResponseFromString(int statusCode,
            string extraHeaders, string body, bool keepAlive)
        {
            string ResponseMessage;
            try
            {
                // The length is counted in UTF-8 bytes, not characters, because the same text is
                // sent as UTF-8; a null body counts as 0 and concatenates as nothing.
                int contentLength = body != null ?
                    System.Text.Encoding.UTF8.GetByteCount(body) : 0;


                string headers = MakeResponseHeaders(statusCode, extraHeaders,
                    contentLength, keepAlive);

                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "{0}: HTTP Server - writing\n" +
                    "----------------------------------------\n" +
                    "{1}{2}\n" +
                    "----------------------------------------\n",
                    DateTime.Now.ToString("HH:mm:ss.fff"), headers, body));

                // When no connection has been accepted nothing is sent, but the response text is
                // still returned.
                if (_acceptedSocket != null)
                    _acceptedSocket.Send(Encoding.UTF8.GetBytes(headers + body));

                ResponseMessage = headers + body;
            }
            catch (Exception threPoEx)
            {
                // Send failures are logged and rethrown; the finally block runs before the
                // exception leaves the method, so a non-keep-alive reply still closes the sockets.
                this.AdapterLogger.LogError("WriteEntireResponseFromString",
                    "Exception occured while sending handshake response to server",
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);

                Trace.WriteLine("System is no more available! Socket connection closed forcibly.");
                throw;
            }
            finally
            {
                // Closing here ties socket teardown to the Connection: Close header that
                // MakeResponseHeaders added for the same keepAlive value.
                if (!keepAlive)
                {
                    this.CloseSocket();
                }
            }
            return ResponseMessage;
        }

        /// <summary>
        /// For closing the socket after a handshake attempt is complete
        /// </summary>
        public void CloseSocket()
        {
            // Closes the listening socket and, when one exists, shuts down and closes the accepted
            // socket, then marks the listener stopped. When _socket is already null, nothing is
            // closed, including the accepted socket.
            try
            {
                if (_socket != null)
                {
                    _socket.Close();
                    if (_acceptedSocket != null)
                    {
                        // Shutdown with Both stops sends and receives on the accepted connection
                        // before Close releases it; _acceptedSocket keeps pointing at the closed
                        // socket afterwards.
                        _acceptedSocket.Shutdown(SocketShutdown.Both);
                        _acceptedSocket.Close();
                        AdapterLogger.LogDebug("CloseSocket", "Socket closed after handshake attempt is complete...");
                    }
                    _started = false;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Nulling in finally means a later StartHandshakeWithServer always builds a fresh
                // listener, even if closing threw.
                _socket = null;
            }
        }

        /// <summary>
        /// Method to initiate and start the verification handshake to occur between 1XP server and toolbar
        /// </summary>
        /// <param name="state"></param>
        private void OnStart(object state)
        {
            // Runs on a thread-pool thread queued by StartHandshakeWithServer: it marks the
            // listener started, raises StartedEvent, blocks in Accept until a connection arrives,
            // hands it to OnSocketAccept, and raises StoppedEvent at the end.
            _started = true;
            // Copying the event into a local before the null check keeps a handler that
            // unsubscribes between the check and the call from causing a NullReferenceException.
            var started = StartedEvent;

            if (started != null)
                started(this, new EventArgs());

            do
            {
                try
                {
                    // If CloseSocket has already nulled _socket the pass does nothing and the loop
                    // then exits.
                    if (_socket != null)
                    {
                        // The using disposes the accepted socket as soon as OnSocketAccept
                        // returns, after the reply has been written.
                        using (Socket acceptedSocket = _socket.Accept())
                        {
                            this.OnSocketAccept(acceptedSocket);
                        }
                    }
                }
                catch (SocketException socketException)
                {
                    // Accept on a closed or non-listening socket can surface as any of these three
                    // exceptions; each is logged and the loop then ends instead of letting the
                    // exception escape the pool thread.
                    this.AdapterLogger.LogError("OnStart", string.Format("SocketException occured during accept with server : {0}",
                        "onStart"),
                        "EXCEPTION MESSAGE : " + socketException.Message, "STACKTRACE : " + socketException.StackTrace);
                }
                catch (ObjectDisposedException objectDisposedException)
                {
                    this.AdapterLogger.LogError("OnStart",
                        string.Format("ObjectDisposedException occured during accept with server : {0}",
                        "OnStart"),
                        "EXCEPTION MESSAGE : " + objectDisposedException.Message, "STACKTRACE : " + objectDisposedException.StackTrace);
                }
                catch (System.InvalidOperationException invalidOperationException)
                {
                    this.AdapterLogger.LogError("OnStart",
                        string.Format("InvalidOperationException occured during accept with server : {0}",
                        "OnStart"),
                        "EXCEPTION MESSAGE : " + invalidOperationException.Message, "STACKTRACE : " + invalidOperationException.StackTrace);
                }
                finally
                {
                    // Clearing _started after every pass means the loop repeats only if something
                    // sets it again, so one accepted connection or one failed Accept ends it and
                    // StoppedEvent follows.
                    _started = false;
                }
            }
            while (_started);

            // Copied into a local for the same reason as StartedEvent above.
            var stopped = StoppedEvent;
            if (stopped != null)
                stopped(this, new EventArgs());
        }

        /// <summary>
        /// Method to open the port and starts the verification handshake with server
        /// </summary>
        /// <param name="_port"></param>
        public void StartHandshakeWithServer(int _port)
        {
            try
            {
                // Binding and listening happen on the calling thread, so those errors reach the
                // caller as exceptions; only the blocking accept moves to the thread pool.
                _onSocketAccept = new WaitCallback(this.OnSocketAccept);
                _onStart = new WaitCallback(this.OnStart);

                _socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork,
                    SocketType.Stream, ProtocolType.Tcp);

                // Set the socket option to always reuse the port number
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                // IPAddress.Any accepts connections on every local IPv4 interface at the given
                // port.
                _socket.Bind(new System.Net.IPEndPoint(IPAddress.Any, _port));

                // Passing int.MaxValue as the backlog lets the operating system apply its own
                // maximum queue length.
                _socket.Listen(int.MaxValue);

                // Returns right after queuing; StartedEvent and StoppedEvent tell the caller when
                // accepting begins and ends.
                ThreadPool.QueueUserWorkItem(this._onStart);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("StartHandshakeWithServer",
                    string.Format("Exception occured while trying a create socket to initiate handshake with server : {0}",
                    "StartHandshakeWithServer"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Method invoketd to start the Onexp adapter service
        /// </summary>
        public void Start()
        {
        }

        #region Service API Methods
        #region Service lifetime methods
        /// <summary>
        /// Method is used to start the service which would receive event notifications from 1xP server
        /// </summary>
        /// <returns>true if successfully started the service, otherwise false</returns>
        public bool StartService(string serverURL,string callBackUrl)
        {
            // In ForUnitTestOnly mode success is reported without touching the service, so the
            // fake login path never reaches service.Start.
            if (ClientApplication.Config.applicationID == "ForUnitTestOnly")
            {
                return true;
            }

            this.AdapterLogger.LogDebug("StartService",
              "Attempting to start the service to receive event notifications in Onexp adapter...");            

            // Detaching before attaching keeps exactly one Events_CollectionChanged handler when
            // StartService runs again; service must already have been created by Login or this
            // line throws NullReferenceException.
            service.Events.CollectionChanged -= Events_CollectionChanged;
            service.Events.CollectionChanged += Events_CollectionChanged;
            // Only logged: an empty server setting does not stop the start attempt.
            if (ClientApplication.Config.server == string.Empty)
            {
                this.AdapterLogger.LogDebug("StartService",
                    "Server IP is not provided in Settings...");
            }

            string CallBackURL = callBackUrl;
            AdapterLogger.LogDebug("StartService", "Host URI found by GetHostURI API : " + CallBackURL);
            // Starting the service...
            IsEventDeliveryServiceStarted = service.Start(serverURL, CallBackURL);
            // The result of service.Start is both the return value and the
            // IsEventDeliveryServiceStarted flag; WsLogin ignores the return value, so a login can
            // succeed while event delivery did not start.
            if (IsEventDeliveryServiceStarted)
            {
                this.AdapterLogger.LogDebug("StartService",
                    "Started the service to receive event notifications in Onexp adapter.");
            }
            else
            {
                this.AdapterLogger.LogDebug("StartService",
                     "Failed to start the service to receive event notifications in Onexp adapter.");
            }
            return IsEventDeliveryServiceStarted;
        }

        /// <summary>
        /// Stops the OnexP adapter implementation
        /// </summary>
        public void Stop()
        {
            // Tears down event delivery: a still logged-in user is logged out first, which removes
            // the server subscription and stops the service, then the service is stopped and the
            // event handler detached here as well.
            this.AdapterLogger.LogDebug("Stop",
                "Attempting to stop the Onexp adapter...");

            if (service != null)
            {
                //// if the user did not manually logout from the 1XP client...
                if (this._isUserLoggedIn)
                {
                    // Logout rethrows non-web exceptions, in which case the rest of Stop is
                    // skipped.
                    this.Logout();
                }
                // Runs whether or not Logout ran, so a user who logged out earlier still gets the
                // service stopped here.
                service.Stop();
                //Handling call back service exceptions
                try
                {
                    service.Events.CollectionChanged -= Events_CollectionChanged;
                    IsEventDeliveryServiceStarted = false;
                }
                catch
                {
                    throw;
                }
            }
            this.AdapterLogger.LogDebug("Open",
                "Stopped the Onexp adapter...");
        }
        #endregion
        #region USER PROFILE METHODS
        public bool Login(ClientConfig config, out userLoginResponseLoginFailureCode loginFailureCode, out userLoginResponseXmppConnectionFailureCode xmppLoginFailureCode)
        {
            // The out codes start as UNKNOWN and NONE and are overwritten by WsLogin on every path
            // that returns.
            bool result = false;
            // Reset before logging in so misses counted in an earlier session do not carry over
            // toward the link-down thresholds.
            hbRetryCount = 0;
            // A new service object on every Login; the earlier one, if any, is simply replaced in
            // the field.
            service = new WebSocketService(this.client, this);
            // Read once per login; heartbeatTimer_Elapsed and SendHeartBeat use it to choose
            // between ending the session after two misses and reporting link down and up after
            // three.
            logoutOnHeartbeatFailure = config.LogoutOnHeartbeatFailure;
            loginFailureCode = userLoginResponseLoginFailureCode.UNKNOWN;
            xmppLoginFailureCode = userLoginResponseXmppConnectionFailureCode.NONE;
            if (service != null)
            {
                result = WsLogin(config, out loginFailureCode, out xmppLoginFailureCode);
                if (result == true)
                {
                    // After successful login, reset the error state flag
                    errorState = false;
                    // Linkup processing will be set to false to cases when it was true because of login failure, or intial value
                    LinkUpProcessing = false;
                }
            }
            return result;
        }
        /// <summary>
        /// This method will login to 1xP - Onexp server and set the parameters 
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private bool WsLogin(ClientConfig config, out userLoginResponseLoginFailureCode loginFailureCode, out userLoginResponseXmppConnectionFailureCode xmppLoginFailureCode)
        {
            // Forces debug logging on for the adapter logger before the login trace; nothing in
            // this class turns it off again.
            AdapterLogger.DebugloggingEnabled = true;
            // serverUrl here still holds whatever the previous login parsed, null on the first
            // login, because this response has not been parsed yet.
            AdapterLogger.LogDebug("Login", "Attempting to login to username :" + config.uName + " server IP " + this.serverUrl);

            loginFailureCode = userLoginResponseLoginFailureCode.UNKNOWN;
            xmppLoginFailureCode = userLoginResponseXmppConnectionFailureCode.SERVER_NOT_CONFIGURED;

            try
            {
                AdapterLogger.LogDebug("Login", "Opening socket for a handshake with server... :" + config.uName);
                // Cleared so the login request carries an empty ClientSessionId header;
                // ParseLoginResponse stores the new id from the response.
                client.SessionId = string.Empty;
                HttpStatusCode status;

                // status is filled by processPostData; it stays Continue when the request failed
                // with no response at all, which sends the flow to HandleLoginFailure.
                string response = LoginRequest(config, out status);
                // Both 200 and 202 count as a completed HTTP exchange; whether the login itself
                // worked is then read from the body.
                if (status == HttpStatusCode.OK || status == HttpStatusCode.Accepted)
                {

                    loginFailureCode = ParseLoginResponse(response, out xmppLoginFailureCode);
                    // Any parsed code other than NONE fails the login without setting
                    // IsUserLoggedIn; a body that deserializes to null yields UNKNOWN and also
                    // fails here.
                    if (loginFailureCode != userLoginResponseLoginFailureCode.NONE)
                    {
                        AdapterLogger.LogDebug("Login", "Login failed with failure code :"
                            + loginFailureCode.ToString());
                        return false;
                    }
                    // Marked logged in before the subscription URL check; the else branch below
                    // clears the flag again when the URL is missing.
                    IsUserLoggedIn = true;
                    // The subscription URL parsed from the response is what StartService connects
                    // to; without it no event delivery starts and the method falls through to
                    // return false.
                    if (!String.IsNullOrEmpty(this.serverUrl))
                    {
                        AdapterLogger.LogDebug("Login", "Login succedded for username :" + config.uName + "with clientsessionId ="
                                   + this.ClientApplication.SessionId);
                        // Later log entries carry the new session id.
                        AdapterLogger.SessionId = this.ClientApplication.SessionId;
                        //Starting service to receive the event notification from 1XP server
                        StartService(serverUrl,this.callBackURL);
                        //// heartbeat is starting right after we got the login response...
                        hbRetryCount = 0;
                        // Detach then attach, matching the constructor, keeps one Elapsed handler;
                        // Start begins the 60-second cycle, so the first heartbeat is sent about a
                        // minute after login.
                        heartbeatTimer.Elapsed -= new ElapsedEventHandler(heartbeatTimer_Elapsed);
                        heartbeatTimer.Elapsed += new ElapsedEventHandler(heartbeatTimer_Elapsed);
                        heartbeatTimer.Start();

                        return true;
                    }
                    else
                    {
                        IsUserLoggedIn = false;
                        AdapterLogger.LogDebug("Login", "Server URL not set");
                    }
                }
                else
                {
                    // Every status other than 200 and 202, including Continue when no response
                    // came back, is turned into a failure code by HandleLoginFailure, which always
                    // returns false.
                    return HandleLoginFailure(ref loginFailureCode, status, response);
                }                
            }
            catch (UriFormatException uriFormatException)
            {
                // A malformed server or port in the config surfaces here from building the request
                // URL; processPostData has already reported an adapter error to the client before
                // rethrowing it.
                loginFailureCode = userLoginResponseLoginFailureCode.SERVICE_UNAVAILABLE;
                AdapterLogger.LogError("Login",
                       string.Format("UriFormatException occured while trying to {0} for username : {1}.LoginFailureCode set to :{2}",
                       "Login", this.client.Config.uName, loginFailureCode),
                        "EXCEPTION : " + uriFormatException.ToString());
                return false;
            }
            catch (WebSocketServiceException webSocketServiceException)
            {
                // Mapped to SERVER_COMMUNICATION_FAILURE and logged together with the exception's
                // Type; the caller gets false rather than an exception.
                loginFailureCode = userLoginResponseLoginFailureCode.SERVER_COMMUNICATION_FAILURE;
                AdapterLogger.LogError("Login",
                    string.Format("Exception occured while trying to {0} for username : {1}.LoginFailureCode set to :{2}" +
                    "and  WebSocketServiceException Type : " + webSocketServiceException.Type,
                    "Login", this.client.Config.uName, loginFailureCode),
                    "EXCEPTION : " + webSocketServiceException.ToString());
                return false;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // Mapped to SERVER_PROBLEM; the caller gets false rather than an exception.
                loginFailureCode = userLoginResponseLoginFailureCode.SERVER_PROBLEM;
                AdapterLogger.LogError("Login",
                    string.Format("Exception occured while trying to {0} for username : {1}.LoginFailureCode set to :{2}",
                    "Login", this.client.Config.uName, loginFailureCode),
                    "EXCEPTION : " + invalidOperationException.ToString());
                return false;
            }
            catch (Exception threPoEx)
            {
                // Any other exception is logged with UNKNOWN and rethrown, so the caller never
                // sees the out codes in this case.
                loginFailureCode = userLoginResponseLoginFailureCode.UNKNOWN;
                AdapterLogger.LogError("Login",
                    string.Format("Exception occured while trying to {0} for username : {1}.LoginFailureCode set to :{2}",
                    "Login", this.client.Config.uName, loginFailureCode),
                    "EXCEPTION : " + threPoEx.ToString());
                throw;
            }
            // Reached only when the login succeeded but the response had no subscription URL.
            return false;
        }

        /// <summary>
        /// Loads the body as XML, which throws on malformed or empty text, deserializes it into
        /// userLoginResponse and copies the session fields into this adapter and the client config;
        /// returns the response's loginFailureCode, or UNKNOWN when deserialization gives null.
        /// </summary>
        private userLoginResponseLoginFailureCode ParseLoginResponse(string response
            , out userLoginResponseXmppConnectionFailureCode xmppLoginFailureCode)
        {
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps the XmlDocument from resolving external resources such as
            // DTDs or entities while it loads server input.
            doc.XmlResolver = null;
            doc.LoadXml(response);
            // Get the userSwitchDevice, UserParkSlots and cstaMonitorDeviceExtensions from the response
            xmppLoginFailureCode = userLoginResponseXmppConnectionFailureCode.SERVER_NOT_CONFIGURED;
            deserializer = new Deserilizer();
            // Deserialized from the loaded document's InnerXml, so the text has already passed the
            // XML parser once before deserialization.
            object loginResponseObject = deserializer.Deserlize("userLoginResponse", doc.InnerXml);


            userLoginResponseLoginFailureCode loginFailureCode = userLoginResponseLoginFailureCode.UNKNOWN;
            if (loginResponseObject != null)
            {
                // An empty session id in the response leaves the current one, which WsLogin has
                // just cleared to an empty string.
                if (!string.IsNullOrEmpty(((userLoginResponse)loginResponseObject).clientSessionID))
                {
                    ClientApplication.SessionId = ((userLoginResponse)loginResponseObject).clientSessionID;
                }
                xmppLoginFailureCode = ((userLoginResponse)loginResponseObject).xmppConnectionFailureCode;
                _switchingDevice = ((userLoginResponse)loginResponseObject).userSwitchDevice;

                loginFailureCode = ((userLoginResponse)loginResponseObject).loginFailureCode;

                monitorId = ((userLoginResponse)loginResponseObject).userMonitorID;
                // serverUrl holds the subscription URL: WsLogin tests it for emptiness and
                // StartService connects to it.
                serverUrl = ((userLoginResponse)loginResponseObject).subscriptionUrl;
                // Overwrites the configured extension, so Extension and every request that builds
                // a DeviceID from Config.extn use the server's value from here on.
                ClientApplication.Config.extn = ((userLoginResponse)loginResponseObject).userExtension;
            }
            return loginFailureCode;
        }

        private string LoginRequest(ClientConfig config, out HttpStatusCode requestStatus)
        {
            // Create an object for request data class to login
            OnexPServicesWrapper.LoginService.userLoginRequest requestdata = new userLoginRequest();

            // Adding subscription request with a callback url 
            requestdata.loginSubscriptionRequest = new OnexPServicesWrapper.LoginService.LoginSubscriptionRequest
            {
                eventTypes = new EventType[] { EventType.CallControlFeaturesEvents, EventType.PhysicalDeviceFeaturesEvents, EventType.DeviceMaintenanceEvents,
                    EventType.VoicemailServicesEvents, default(EventType), EventType.SystemServicesCallbackEvents, EventType.MonitoringServicesCallbackEvents, 
                    EventType.IOServicesFeaturesCallbackEvents,EventType.LogicalDeviceFeaturesEvents, EventType.SnapshotServicesCallbackEvents, 
                    EventType.CallAssociatedFeaturesEvents ,EventType.LogoutEvents, EventType.RecordingServicesEvents},

                httpMethod = HttpMethod.WEBSOCKET,
                httpMethodSpecified = true,
            };
            // The password travels in the request body; processPostData logs a placeholder instead
            // of the payload for the session endpoint.
            requestdata.applicationName = config.applicationID;
            requestdata.userName = config.uName;
            requestdata.userPassword = config.password;
            requestdata.applicationVersion = config.appVersion;
            serializer = new OnexPServicesWrapper.Serializer();
            // Continue is only a placeholder; processPostData always overwrites it before
            // returning normally.
            requestStatus = HttpStatusCode.Continue;
            string requestBuffer = serializer.Serialize(requestdata);
            // Returns the raw body together with the status, so WsLogin can parse a success body
            // and HandleLoginFailure an error body or a WebExceptionStatus name.
            return processPostData(requestBuffer, "/inyama/service/session", HTTPMethod.POST, out requestStatus);
        }

        private bool HandleLoginFailure(ref userLoginResponseLoginFailureCode loginFailureCode, HttpStatusCode requestStatus, string response)
        {
            // Turns a failed login exchange into a loginFailureCode and always returns false.
            // Statuses 401, 500 and 503 carry an error XML body that is mapped through
            // GetFailureCode; other statuses are classified by numeric range; when no HTTP status
            // arrived, the body holds a WebExceptionStatus name instead.
            switch (requestStatus)
            {
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.ServiceUnavailable:
                    #region 1XP PORTAL RESPONSE PARSING ON 4xx AND 5xx
                    // These status codes will have a body with error xml.
                    OnexPServicesWrapper.LoginService.Deserilizer deserialize = new OnexPServicesWrapper.LoginService.Deserilizer();
                    // A body that deserializes to null falls back to a code chosen from the status
                    // alone in the inner switch.
                    OnexPServicesWrapper.LoginService.Error responseData =
                        (OnexPServicesWrapper.LoginService.Error)deserialize.Deserlize("Error", response);
                    if (responseData != null)
                    {
                        loginFailureCode = GetFailureCode(responseData.errorCode);
                        // For an unsupported version the server's errorValue is kept in
                        // Config.serverVersion, while GetFailureCode reports UNAUTHORIZED for it.
                        if (responseData.errorCode == OpenApiErrorCode.UNSUPPORTED_APPLICATION_VERSION)
                        {
                            ClientApplication.Config.serverVersion = responseData.errorValue;
                        }
                    }
                    else
                    {
                        switch (requestStatus)
                        {
                            case HttpStatusCode.Unauthorized:
                                loginFailureCode = userLoginResponseLoginFailureCode.UNAUTHORIZED;
                                break;
                            case HttpStatusCode.ServiceUnavailable:
                                loginFailureCode = userLoginResponseLoginFailureCode.SERVICE_UNAVAILABLE;
                                break;
                            case HttpStatusCode.InternalServerError:
                                loginFailureCode = userLoginResponseLoginFailureCode.SERVER_PROBLEM;
                                break;
                            default:
                                break;
                        }
                    }
                    AdapterLogger.LogDebug("HandleLoginFailure", "Login failed with failure code :" + loginFailureCode.ToString());

                    return false;
                #endregion
                default:
                    #region HTTP RESPONSE PARSING - 3xx, 4xx
                    // Walks every HttpStatusCode value, matches it to requestStatus by name and
                    // then checks its numeric range. Example: 404 NotFound falls in 400 to 499 and
                    // is not 407, so it becomes HTTP_CLIENT_ERROR_4XX; 302 gives
                    // HTTP_REDIRECTION_ERROR_3XX and 502 gives SERVER_PROBLEM.
                    foreach (var value in Enum.GetValues(typeof(HttpStatusCode)))
                    {
                        if (Enum.GetName(typeof(HttpStatusCode), value) == requestStatus.ToString() && ((int)value >= 300 && (int)value < 400))
                        {
                            //Redirection error 
                            loginFailureCode = userLoginResponseLoginFailureCode.HTTP_REDIRECTION_ERROR_3XX;
                            AdapterLogger.LogDebug("HandleLoginFailure", "Login failed with failure code :" + loginFailureCode.ToString());

                            return false;
                        }
                        else if (Enum.GetName(typeof(HttpStatusCode), value) == requestStatus.ToString() && ((int)value >= 400 && (int)value < 500))
                        {
                            // 407 is split out of the 4xx range so proxy authentication gets its
                            // own failure code.
                            if ((int)value == 407)
                            {
                                //PROXY SETTING ERROR
                                loginFailureCode = userLoginResponseLoginFailureCode.HTTP_PROXY_AUTHENTICATION_REQUIRED_407;
                                AdapterLogger.LogDebug("HandleLoginFailure", "Login failed with failure code :" + loginFailureCode.ToString());

                                return false;
                            }
                            else
                            {
                                //CLIENT ERROR 4XX
                                loginFailureCode = userLoginResponseLoginFailureCode.HTTP_CLIENT_ERROR_4XX;
                                AdapterLogger.LogDebug("HandleLoginFailure", "Login failed with failure code :" + loginFailureCode.ToString());

                                return false;
                            }
                        }
                        else if (Enum.GetName(typeof(HttpStatusCode), value) == requestStatus.ToString() && ((int)value >= 500 && (int)value < 600))
                        {
                            // SERVER ERROR 5XX...
                            loginFailureCode = userLoginResponseLoginFailureCode.SERVER_PROBLEM;
                            AdapterLogger.LogDebug("HandleLoginFailure", "Login failed with failure code :" + loginFailureCode.ToString());

                            return false;
                        }
                    }
                    #endregion
                    // Statuses outside 300 to 599, such as 100 Continue, leave the switch with the
                    // code unchanged and go on to the WebExceptionStatus check below.
                    break;
            }

            // WEB EXCEPTION STATUS SWITCH
            foreach (var value in Enum.GetNames(typeof(WebExceptionStatus)))
            {
                // processPostData returns webEx.Status.ToString() as the body when no response
                // arrived, so a body such as "ConnectFailure" or "Timeout" matches a name here and
                // becomes SERVER_COMMUNICATION_FAILURE.
                if (response == value)
                {
                    loginFailureCode = userLoginResponseLoginFailureCode.SERVER_COMMUNICATION_FAILURE;
                    AdapterLogger.LogDebug("HandleLoginFailure", "Login failed with failure code :" + loginFailureCode.ToString());

                    return false;
                }
            }
            // Every remaining case keeps the code it came in with, which is UNKNOWN when called
            // from WsLogin.
            return false;
        }

        private userLoginResponseLoginFailureCode GetFailureCode(OnexPServicesWrapper.LoginService.OpenApiErrorCode errorValue)
        {
            // Maps server error codes to login failure codes one to one by name, except that
            // SYSTEM_STARTUP_IN_PROGRESS becomes SYSTEM_NOT_UP and UNSUPPORTED_APPLICATION_VERSION
            // becomes UNAUTHORIZED; unlisted values give UNKNOWN. SendHeartBeat reuses this to
            // spot UNAUTHORIZED heartbeat replies.
            switch (errorValue)
            {
                case OpenApiErrorCode.NONE:
                    return userLoginResponseLoginFailureCode.NONE;
                case OpenApiErrorCode.INVALID_CREDENTIALS:
                    return userLoginResponseLoginFailureCode.INVALID_CREDENTIALS;
                case OpenApiErrorCode.ALREADY_LOGED_IN:
                    return userLoginResponseLoginFailureCode.ALREADY_LOGED_IN;
                case OpenApiErrorCode.LICENSE_NOT_AVAILABLE:
                    return userLoginResponseLoginFailureCode.LICENSE_NOT_AVAILABLE;
                case OpenApiErrorCode.SERVER_PROBLEM:
                    return userLoginResponseLoginFailureCode.SERVER_PROBLEM;
                case OpenApiErrorCode.UNKNOWN:
                    return userLoginResponseLoginFailureCode.UNKNOWN;
                case OpenApiErrorCode.SYSTEM_STARTUP_IN_PROGRESS:
                    return userLoginResponseLoginFailureCode.SYSTEM_NOT_UP;
                case OpenApiErrorCode.SYSTEM_DOWN:
                    return userLoginResponseLoginFailureCode.SYSTEM_DOWN;
                case OpenApiErrorCode.USER_CONFIGURATION_PROBLEM:
                    return userLoginResponseLoginFailureCode.USER_CONFIGURATION_PROBLEM;
                case OpenApiErrorCode.USER_NO_CONFIGURATION:
                    return userLoginResponseLoginFailureCode.USER_NO_CONFIGURATION;
                case OpenApiErrorCode.CSTA_PROVIDER_NOT_AVAILABLE:
                    return userLoginResponseLoginFailureCode.CSTA_PROVIDER_NOT_AVAILABLE;
                case OpenApiErrorCode.CSTA_RESOURCE_NOT_AVAILABLE:
                    return userLoginResponseLoginFailureCode.CSTA_RESOURCE_NOT_AVAILABLE;
                case OpenApiErrorCode.SESSION_ERROR:
                    return userLoginResponseLoginFailureCode.SESSION_ERROR;
                case OpenApiErrorCode.UNAUTHORIZED:
                    return userLoginResponseLoginFailureCode.UNAUTHORIZED;
                case OpenApiErrorCode.UNSUPPORTED_APPLICATION_VERSION:
                    return userLoginResponseLoginFailureCode.UNAUTHORIZED;
                case OpenApiErrorCode.PREFFERED_EDITION_LICENSE_NOT_AVAILABLE:
                    return userLoginResponseLoginFailureCode.PREFERRED_EDITION_LICENSE_NOT_AVAILABLE;
                default:
                    return userLoginResponseLoginFailureCode.UNKNOWN;
            }
        }

        /// <summary>
        /// Logs the user out from the server and stops receiving events
        /// </summary>
        /// <returns>true if the logout request was sent, otherwise false</returns>
        public bool Logout()
        {
            // Without a config nothing is sent and false is returned, leaving the login state
            // untouched.
            if (client.Config != null)
            {
                try
                {
                    AdapterLogger.LogDebug("Logout", "Attempting to logout for username :" + client.Config.uName);
                    // The event subscription is removed first, then the session is deleted with
                    // the same credentials used at login; neither HTTP status is checked, so any
                    // exchange that returns counts as a completed logout.
                    UnsubscribeToServerEvents("Unsubscribe");
                    userLoginRequest requestdata = new userLoginRequest();
                    requestdata.applicationName = client.Config.applicationID;
                    requestdata.userName = client.Config.uName;
                    requestdata.userPassword = client.Config.password;
                    serializer = new Serializer();
                    HttpStatusCode status = HttpStatusCode.Continue;
                    string requestBuffer = serializer.Serialize(requestdata);
                    // DELETE carries the serialized credentials as a body, which processPostData
                    // writes because DELETE is one of the body-carrying verbs.
                    processPostData(requestBuffer, "/inyama/service/session", HTTPMethod.DELETE, out status);
                }
                catch (WebException webException)
                {
                    AdapterLogger.LogError("Logout",
                        string.Format("Exception occured while trying to {0} for username : {1}", "Logout", client.Config.uName),
                        "WeBEXCEPTION : " + webException.ToString());
                    return false;
                }
                catch (Exception threPoEx)
                {
                    AdapterLogger.LogError("Logout",
                        string.Format("Exception occured while trying to {0} for username : {1}", "Logout", client.Config.uName),
                        "EXCEPTION : " + threPoEx.ToString());
                    throw;
                }
                // State is reset only after both requests have returned: logged-in flag,
                // subscription URL, service and its event handler. The heartbeat timer is not
                // stopped here; StopHeartbeatTimer does that.
                IsUserLoggedIn = false;
                serverUrl = string.Empty;
                service.Stop();
                service.Events.CollectionChanged -= Events_CollectionChanged;
                IsEventDeliveryServiceStarted = false;
                AdapterLogger.LogDebug("Logout", "Logout request succeeded for username :" + client.Config.uName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places a call on behalf of the user's own device
        /// </summary>
        public void ProxyMakeCall(string target, string subjectOfCall, string accountCode, bool owner, bool forConference)
        {
            this.AdapterLogger.LogDebug("ProxyMakeCall", string.Empty);

            try
            {
                // Builds a CSTA ProxyMakeCall for an audio call and posts it; the HTTP status and
                // body are discarded, so the outcome is only visible through later events or
                // exceptions.
                ProxyMakeCall proxyMakeCall = new ProxyMakeCall();
                MediaClassComponents[] mediaClass = new MediaClassComponents[] { MediaClassComponents.audio };
                // GetBytes throws ArgumentNullException while _switchingDevice is still null, so
                // this needs a parsed login response.
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                // Unlike MakeCall, the user's own extension fills targetDevice and
                // calledDirectoryNumber, while the dialled number goes into callingDevice.
                DeviceID targetDevice = new DeviceID() { Value = this.ClientApplication.Config.extn, mediaClass = mediaClass, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                proxyMakeCall.targetDevice = targetDevice;
                proxyMakeCall.callingDevice = new DeviceID() { Value = target, mediaClass = mediaClass, typeOfNumber = typeOfNumberEnum.dialingNumber };
                proxyMakeCall.calledDirectoryNumber = new DeviceID() { Value = this.ClientApplication.Config.extn, mediaClass = mediaClass, typeOfNumber = typeOfNumberEnum.dialingNumber };
                proxyMakeCall.mediaCallCharacteristics = new MediaCallCharacteristics() { mediaClass = new MediaClass() { voice = true, voiceSpecified = true } };
                proxyMakeCall.autoOriginate = AutoOriginate.doNotPrompt;

                // A fresh GUID per call is appended to interactions and sent as UTF-8 correlator
                // bytes; nothing in this class removes entries from interactions.
                string interactionId = Guid.NewGuid().ToString();
                interactions.Add(interactionId);
                CorrelatorData correlatorData = new CorrelatorData();
                correlatorData.Item = Encoding.UTF8.GetBytes(interactionId);
                proxyMakeCall.correlatorData = correlatorData;
                // accountCode must be non-null, because GetBytes(null) throws and the catch only
                // logs and rethrows.
                proxyMakeCall.accountCode = Encoding.UTF8.GetBytes(accountCode);
                proxyMakeCall.subjectOfCall = subjectOfCall;
                // The conference flags are copied straight from the arguments.
                proxyMakeCall.requestForConference = forConference;
                proxyMakeCall.conferenceRequestOwner = owner;

                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(proxyMakeCall);
                processPostData(requestBuffer, "/inyama/service/callcontrol/proxyMakeCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ProxyMakeCall", string.Format("Exception occured while trying to {0} to number :{1}", "MakeCall", target),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Places a call from the user's extension to the target number
        /// </summary>
        public void MakeCall(string target, string subjectOfCall, string accountCode)
        {
            this.AdapterLogger.LogDebug("MakeCall", string.Empty);

            try
            {
                // Builds a CSTA MakeCall from the user's extension to target, posts it and
                // discards the response.
                MakeCall makeCall = new MakeCall();
                MediaClassComponents[] mediaClass = new MediaClassComponents[] { MediaClassComponents.audio };
                // The called number is the target; the calling device is the user's extension plus
                // the switching device bytes, so a null switching device throws before anything is
                // sent.
                makeCall.calledDirectoryNumber = new DeviceID() { Value = target, mediaClass = mediaClass, typeOfNumber = typeOfNumberEnum.dialingNumber };
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                makeCall.callingDevice = new DeviceID() { Value = this.ClientApplication.Config.extn, mediaClass = mediaClass, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                makeCall.mediaCallCharacteristics = new MediaCallCharacteristics() { mediaClass = new MediaClass() { voice = true, voiceSpecified = true } };
                makeCall.autoOriginate = AutoOriginate.doNotPrompt;

                // Same correlator scheme as ProxyMakeCall: one new GUID per call, stored in
                // interactions and sent as bytes.
                string interactionId = Guid.NewGuid().ToString();
                interactions.Add(interactionId);
                CorrelatorData correlatorData = new CorrelatorData();
                correlatorData.Item = Encoding.UTF8.GetBytes(interactionId);
                makeCall.correlatorData = correlatorData;
                makeCall.accountCode = Encoding.UTF8.GetBytes(accountCode);
                makeCall.subjectOfCall = subjectOfCall;

                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(makeCall);
                processPostData(requestBuffer, "/inyama/service/callcontrol/makeCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("MakeCall", string.Format("Exception occured while trying to {0} to number :{1}", "MakeCall", target),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Parks the call in the given parking slot
        /// </summary>
        public void ParkCall(string connectionId, int parkSlotIn)
        {
            // The request is built before the try block, so a null _switchingDevice throws here
            // without the ParkCall error log.
            ParkCall parkCall = new ParkCall();
            parkCall.parking = new ConnectionID() { Items = new object[] { connectionId } };
            byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
            // The slot number is sent as its decimal text on the user's switching device; slot 3,
            // for example, becomes "3".
            parkCall.parkTo = new DeviceID() { Value = parkSlotIn.ToString(), typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
            try
            {
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(parkCall);
                processPostData(requestBuffer, "/inyama/service/callcontrol/parkCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ParkCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} to parking slot : {2}", "ParkCall", connectionId, parkSlotIn.ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Posts an AnswerCall for the given connection and discards the response; the catch reads
        /// id.Items[0] for its log, so id is expected to carry at least one item.
        /// </summary>
        public void AnswerCall(ConnectionID id)
        {
            try
            {
                AnswerCall answerCall = new AnswerCall();
                answerCall.callToBeAnswered = id;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(answerCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/answerCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("AnswerCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} ", "AnswerCall", id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void HoldCall(ConnectionID id)
        {
            try
            {
                // Same shape as AnswerCall: the connection is wrapped in a HoldCall, posted, and
                // the response discarded.
                HoldCall holdCall = new HoldCall();
                holdCall.callToBeHeld = id;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(holdCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/holdCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("HoldCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} ", "HoldCall", id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void RetrieveCall(ConnectionID id)
        {
            try
            {
                // Posts a RetrieveCall for the held connection; status and body are discarded.
                RetrieveCall retrieveCall = new RetrieveCall();
                retrieveCall.callToBeRetrieved = id;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(retrieveCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/RetrieveCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("RetrieveCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} ", "RetrieveCall", id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void ClearCall(ConnectionID id)
        {
            try
            {
                // Clears only this connection; ClearConference uses ClearCall instead to end a
                // whole call.
                ClearConnection clearConnection = new ClearConnection();
                clearConnection.connectionToBeCleared = id;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(clearConnection);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/clearConnection", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ClearCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} ", "ClearCall", id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void SetMicrophoneMuteOn(bool microphoneMuteON, string connectionId)
        {
            try
            {
                // The connection id travels as UTF-8 bytes in CSTA private data rather than as a
                // device, and microphoneMuteON chooses between mute and unmute.
                SetMicrophoneMute microphoneMute = new SetMicrophoneMute();
                microphoneMute.microphoneMuteOn = microphoneMuteON;
                CSTACommonArguments args = new CSTACommonArguments();
                args.privateData = new CSTAPrivateData();
                args.privateData.@string = Encoding.UTF8.GetBytes(connectionId);
                microphoneMute.extensions = args;

                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(microphoneMute);
                processPostData(requestBuffer, "/inyama/service/physicaldevice/setMicrophoneMute", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                if (microphoneMuteON)
                {
                    this.AdapterLogger.LogError("SetMicrophoneMuteOn",
                        string.Format("Exception occured while trying to {0} with call id :{1} ", "SetMicrophoneMuteOn(true)", connectionId),
                        "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                }
                else
                {
                    this.AdapterLogger.LogError("SetMicrophoneMuteOn",
                        string.Format("Exception occured while trying to {0} with call id :{1} ", "SetMicrophoneMuteOn(false)", connectionId),
                        "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                }
                throw;
            }
        }

        public void TransferCall(ConnectionID connectionID, string transferTo, string subjectOfCall, string accountCode)
        {
            try
            {
                // Single-step transfer: the active connection goes straight to transferTo, whose
                // DeviceID has no typeOfNumber set; accountCode must be non-null for GetBytes.
                SingleStepTransferCall transferCall = new SingleStepTransferCall();
                transferCall.activeCall = connectionID;
                transferCall.transferredTo = new DeviceID() { Value = transferTo };
                transferCall.accountCode = Encoding.UTF8.GetBytes(accountCode);
                transferCall.subjectOfCall = subjectOfCall;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(transferCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/singleStepTransferCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("TransferCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} to the following number ", "TransferCall", connectionID, transferTo),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public ArrayList GetForwarding()
        {
            // Returns the ForwardListItem entries of the user's extension from a
            // GetForwardingResponse, or an empty list when the response has no forwardingList.
            ArrayList forwardingList = new ArrayList();
            try
            {
                GetForwarding getForwarding = new GetForwarding();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                getForwarding.device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(getForwarding);
                HttpStatusCode status = HttpStatusCode.Continue;
                string responseBuffer = processPostData(requestBuffer, "/inyama/service/logicaldevice/getForwarding", HTTPMethod.POST, out status);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // LoadXml throws on an empty or non-XML body; the catch logs and rethrows it, so
                // callers see an exception rather than an empty list.
                doc.LoadXml(responseBuffer);
                deserializer = new Deserilizer();
                GetForwardingResponse forwardingResponse = (GetForwardingResponse)deserializer.Deserlize("GetForwardingResponse", doc.InnerXml);
                if (forwardingResponse.forwardingList != null)
                {
                    foreach (ForwardListItem item in forwardingResponse.forwardingList)
                    {
                        forwardingList.Add(item);
                    }
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetForwarding",
                    string.Format("Exception occured while trying to get forward for {0} ", "GetForwarding", client.Config.extn),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
            return forwardingList;
        }

        public void SetForwarding(string forwardTo, bool enable, ForwardingType type, long count, string duration)
        {
            try
            {
                // Switches one forwarding type on or off for the user's extension toward
                // forwardTo.
                SetForwarding setForwarding = new SetForwarding();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                setForwarding.device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                setForwarding.activateForward = enable;
                setForwarding.forwardDN = new DeviceID() { Value = forwardTo };
                setForwarding.forwardDN.typeOfNumber = typeOfNumberEnum.dialingNumber;
                setForwarding.forwardingType = type;
                setForwarding.ringCount = count;
                setForwarding.ringDuration = duration;
                // Following the Specified pattern of these request types, ringCount is marked
                // absent, so count is not sent, while forwardingType is marked present.
                setForwarding.ringCountSpecified = false;
                setForwarding.forwardingTypeSpecified = true;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(setForwarding);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/logicaldevice/setForwarding", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("SetForwarding",
                    string.Format("Exception occured while trying to set forwardto {0} with type {1}", "SetForwarding", forwardTo, type),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void DeflectCall(ConnectionID connectionID, string deflectTo, string subjectOfCall)
        {
            try
            {
                // Redirects the given connection to deflectTo, whose DeviceID has no typeOfNumber
                // set; the response is discarded.
                DeflectCall deflectCall = new DeflectCall();
                deflectCall.callToBeDiverted = connectionID;
                deflectCall.newDestination = new DeviceID() { Value = deflectTo };
                deflectCall.subjectOfCall = subjectOfCall;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(deflectCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/deflectCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("DeflectCall",
                    string.Format("Exception occured while trying to {0} with call id :{1} to the following number ", "TransferCall", connectionID, deflectTo),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void Consult(ConnectionID heldCall, string consultWith, string subjectOfCall, string accountCode)
        {
            try
            {
                // Starts a consultation from the held call to consultWith as an audio dialling
                // number.
                ConsultationCall consultationCall = new ConsultationCall();
                consultationCall.existingCall = heldCall;
                MediaClassComponents[] mediaClass = new MediaClassComponents[] { MediaClassComponents.audio };
                DeviceID consultedDevice = new DeviceID();
                consultedDevice.Value = consultWith;
                consultedDevice.typeOfNumber = typeOfNumberEnum.dialingNumber;
                consultedDevice.mediaClass = mediaClass;
                consultationCall.consultedDevice = consultedDevice;

                // A new correlator GUID is recorded in interactions and sent as bytes, as in
                // MakeCall.
                string interactionId = Guid.NewGuid().ToString();
                interactions.Add(interactionId);
                CorrelatorData correlatorData = new CorrelatorData();
                correlatorData.Item = Encoding.UTF8.GetBytes(interactionId);
                consultationCall.correlatorData = correlatorData;
                consultationCall.accountCode = Encoding.UTF8.GetBytes(accountCode);
                consultationCall.subjectOfCall = subjectOfCall;

                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(consultationCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/consultationCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("Consult",
                    string.Format("Exception occured while trying to {0} . Held Call id is :{1}  and number to consult with : {2}", "Consult", heldCall.Items[0].ToString(), consultWith),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void CompleteTransfer(ConnectionID activeCall, ConnectionID heldCall)
        {
            // Completes a consultation transfer by posting TransferCall with both the active and
            // the held connection.
            TransferCall transferCall = new TransferCall();
            transferCall.activeCall = activeCall;
            transferCall.heldCall = heldCall;
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(transferCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/transferCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("CompleteTransfer",
                    string.Format("Exception occured while trying to {0} with active call id :{1} and held call id :{2}", "CompleteTransfer", activeCall.Items[0].ToString(), heldCall.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void AlternateCall(ConnectionID activeCall, ConnectionID heldCall)
        {
            try
            {
                // Posts AlternateCall with the active and the held connection; the response is
                // discarded.
                AlternateCall alternateCall = new AlternateCall();
                alternateCall.activeCall = activeCall;
                alternateCall.heldCall = heldCall;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(alternateCall);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/alternateCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("AlternateCall",
                    string.Format("Exception occured while trying to {0} with active call id :{1} and held call id :{2}", "AlternateCall", activeCall.Items[0].ToString(), heldCall.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void GetDeviceSnapshot()
        {
            try
            {
                // Builds a device snapshot request for the user's extension on the switching
                // device.
                SnapshotDevice snapshotDevice = new SnapshotDevice();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                // A one-element array, so its single entry is the enum's default value.
                device.mediaClass = new MediaClassComponents[1];
                snapshotDevice.snapshotObject = device;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(snapshotDevice);
                HttpStatusCode status = HttpStatusCode.Continue;
                // Sent as GET, and processPostData writes a body only for POST, PUT and DELETE, so
                // the serialized SnapshotDevice is logged but not sent; the response is discarded
                // here.
                processPostData(requestBuffer, "/inyama/service/snapshot", HTTPMethod.GET, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetDeviceSnapshot", string.Format("Exception occured while trying to {0} ", "GetDeviceSnapshot"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void GetVoiceMailSnapshot()
        {
            // Built outside the try block, so a null _switchingDevice throws before the error log;
            // the request goes out as POST and the response is discarded.
            AVMsnapshotVoiceMailbox snapshotVoiceMailbox = new AVMsnapshotVoiceMailbox();
            byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
            DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
            device.mediaClass = new MediaClassComponents[1];
            snapshotVoiceMailbox.device = device;
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(snapshotVoiceMailbox);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/getMessages", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetVoiceMailSnapshot", string.Format("Exception occured while trying to {0} ", "GetVoiceMailSnapshot"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public ConnectionID PlayVoiceMail(long messageID)
        {
            try
            {
                // Asks the server to play messageID on the user's device.
                AVMplayMessage playMessage = new AVMplayMessage();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                playMessage.device = device;
                playMessage.messageSpecified = true;
                playMessage.message = messageID;
                // A fixed connection item is placed on the request.
                playMessage.connection = new ConnectionID() { Items = new object[] { "123" } };
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(playMessage);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/playMessage", HTTPMethod.POST, out status);
                // Returns the ConnectionID that was put on the request, not one read from the
                // server, because the response body is discarded.
                return playMessage.connection;
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("PlayVoiceMail", string.Format("Exception occured while trying to {0} with message id : ", "PlayVoiceMail", messageID),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void PauseVoiceMail(ConnectionID id, long messageID)
        {
            // Built outside the try block like GetVoiceMailSnapshot; the connection from the
            // caller identifies which playback to suspend.
            AVMsuspendMessage suspendMessage = new AVMsuspendMessage();
            byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
            DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
            device.mediaClass = new MediaClassComponents[1];
            suspendMessage.device = device;
            suspendMessage.messageSpecified = true;
            suspendMessage.message = messageID;
            suspendMessage.connection = id;
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(suspendMessage);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/suspendMessage", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("PauseVoiceMail",
                    string.Format("Exception occured while trying to {0} with message id : {1}  and call id : {2}", "PauseVoiceMail", messageID, id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void ResumeVoiceMail(ConnectionID id, long messageID)
        {
            try
            {
                // Resumes playback of messageID on the connection passed in.
                AVMresumeMessage resumeMessage = new AVMresumeMessage();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                resumeMessage.device = device;
                resumeMessage.messageSpecified = true;
                resumeMessage.message = messageID;
                resumeMessage.connection = id;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(resumeMessage);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/resumeMessage", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ResumeVoiceMail",
                    string.Format("Exception occured while trying to {0} with message id : {1}  and call id : {2}", "ResumeVoiceMail", messageID, id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void RepositionVoiceMail(ConnectionID id, long messageID, int repositionIndex)
        {
            try
            {
                // Builds a reposition request for playback of messageID on the given connection.
                AVMrepositionMessage repositionMessage = new AVMrepositionMessage();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                repositionMessage.device = device;
                repositionMessage.messageSpecified = true;
                repositionMessage.message = messageID;
                repositionMessage.connection = id;
                // repositionIndex goes in unchanged as Period.index.
                repositionMessage.period = new Period() { index = repositionIndex };
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(repositionMessage);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/repositionMessage", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("RepositionVoiceMail",
                    string.Format("Exception occured while trying to {0} with message id : {1}  and call id : {2}", "RepositionVoiceMail", messageID, id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void StopVoiceMail(ConnectionID id, long messageID)
        {
            try
            {
                // Stops playback of messageID on the connection passed in.
                AVMstopMessage stopMessage = new AVMstopMessage();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                stopMessage.device = device;
                stopMessage.messageSpecified = true;
                stopMessage.message = messageID;
                stopMessage.connection = id;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(stopMessage);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/stopMessage", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("StopVoiceMail",
                    string.Format("Exception occured while trying to {0} with message id : {1}  and call id : {2}", "StopVoiceMail", messageID, id.Items[0].ToString()),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void DeleteVoiceMail(long messageID)
        {
            try
            {
                // Deletes a message by id for the user's mailbox; unlike play, pause, resume and
                // stop, no connection is needed.
                AVMdeleteMessage deleteMessage = new AVMdeleteMessage();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                deleteMessage.device = device;
                deleteMessage.messageSpecified = true;
                deleteMessage.message = messageID;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(deleteMessage);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/voicemail/deleteMessage", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("DeleteVoiceMail",
                    string.Format("Exception occured while trying to {0} with message id : {1}", "DeleteVoiceMail", messageID),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public List<callLogEntry> GetCallLogSnapshot()
        {
            List<callLogEntry> callLogs = new List<callLogEntry>();
            try
            {
                // Asks for the stored call log of the user's extension.
                SendStoredCallLog storedCallLog = new SendStoredCallLog();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                storedCallLog.device = device;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(storedCallLog);
                HttpStatusCode status = HttpStatusCode.Continue;
                // Sent as GET, so the serialized request is only logged; the returned XML is
                // parsed into SendStoredCallLogResponse.
                string responseBuffer = processPostData(requestBuffer, "/inyama/service/calllog", HTTPMethod.GET, out status);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(responseBuffer);
                deserializer = new Deserilizer();
                object callLogResponse = deserializer.Deserlize("SendStoredCallLogResponse", doc.InnerXml);
                // A null @return array yields an empty list.
                foreach (callLogEntry entry in ((SendStoredCallLogResponse)callLogResponse).@return ?? new callLogEntry[0])
                {
                    callLogs.Add(entry);
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetCallLogSnapshot", string.Format("Exception occured while trying to {0} ", "GetCallLogSnapshot"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
            return callLogs;
        }

        public void DeleteCallLogs(List<callLogEntry> calllogList)
        {
            try
            {
                // Deletes the given entries in one request.
                DeleteCallLogEntryList deleteList = new DeleteCallLogEntryList();
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID device = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.deviceNumber, switchingSubDomainInformationElements = switchDevice };
                device.mediaClass = new MediaClassComponents[1];
                deleteList.device = device;
                // Ids are copied in list order into a uint array; an empty list sends an empty id
                // list, and a null list throws before any request is made.
                uint[] entryIds = new uint[calllogList.Count];
                for (int index = 0; index < calllogList.Count; index++)
                {
                    entryIds[index] = calllogList[index].id;
                }
                deleteList.entryIdList = entryIds;
                deleteList.delete_message = true;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(deleteList);
                HttpStatusCode status = HttpStatusCode.Continue;
                // DELETE carries the entry list as its body.
                processPostData(requestBuffer, "/inyama/service/calllog", HTTPMethod.DELETE, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("DeleteCallLogs", string.Format("Exception occured while trying to {0} ", "DeleteCallLogs"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public List<directoryContact> GetDirectory()
        {
            List<directoryContact> contacts = new List<directoryContact>();
            try
            {
                HttpStatusCode status = HttpStatusCode.Continue;
                // GET with no body; the reply is the user's whole directory.
                string responseBuffer = processPostData("", "/inyama/service/directory", HTTPMethod.GET, out status);
                // An empty response returns an empty list without parsing; otherwise the
                // directorySearchResponse list is copied, and a null list gives no contacts.
                if (!string.IsNullOrEmpty(responseBuffer))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(responseBuffer);
                    deserializer = new Deserilizer();
                    object searchResponse = deserializer.Deserlize("directorySearchResponse", doc.InnerXml);
                    foreach (directoryContact contact in ((directorySearchResponse)searchResponse).list ?? new directoryContact[0])
                    {
                        contacts.Add(contact);
                    }
                    this.AdapterLogger.LogDebug("GetDirectory", string.Format("Number of contacts returned by 1xP - {0}", contacts.Count.ToString()));
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetDirectory", string.Format("Exception occured while trying to {0} ", "GetDirectory"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
            return contacts;
        }

        public void AddPersonalContact(personalDirectoryContact contact)
        {
            try
            {
                Serializer serializer = new Serializer();
                // PUT adds a personal contact, ModifyPersonalContact uses POST to change one and
                // DeletePersonalContact uses DELETE, all on the same personal path.
                string requestBuffer = serializer.Serialize(contact);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/directory/personal", HTTPMethod.PUT, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("AddPersonalContact", string.Format("Exception occured while trying to {0} ", "AddPersonalContact"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void DeletePersonalContact(directoryContact contact)
        {
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(contact);
                HttpStatusCode status = HttpStatusCode.Continue;
                // The contact is also sent as the DELETE body, while id and personalId go into the
                // query string unencoded; id 5 and personalId 9 give personal?id=5&personalID=9.
                processPostData(requestBuffer, "/inyama/service/directory/personal?id=" + contact.id + "&personalID=" + contact.personalId, HTTPMethod.DELETE, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("DeletePersonalContact", string.Format("Exception occured while trying to {0} ", "DeletePersonalContact"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void ModifyPersonalContact(personalDirectoryContact contact)
        {
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(contact);
                HttpStatusCode status = HttpStatusCode.Continue;
                // POST on the personal path changes an existing contact.
                processPostData(requestBuffer, "/inyama/service/directory/personal", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ModifyPersonalContact", string.Format("Exception occured while trying to {0} ", "ModifyPersonalContact"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void AddPersonalContactGroup(directoryContactGroup group)
        {
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(group);
                HttpStatusCode status = HttpStatusCode.Continue;
                // PUT on the personalGroup path adds a group; the group methods mirror the contact
                // ones.
                processPostData(requestBuffer, "/inyama/service/directory/personalGroup", HTTPMethod.PUT, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("AddPersonalContactGroup", string.Format("Exception occured while trying to {0} ", "AddPersonalContactGroup"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void DeletePersonalContactGroup(directoryContactGroup group)
        {
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(group);
                HttpStatusCode status = HttpStatusCode.Continue;
                // DELETE with the serialized group as body removes it.
                processPostData(requestBuffer, "/inyama/service/directory/personalGroup", HTTPMethod.DELETE, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("DeletePersonalContactGroup", string.Format("Exception occured while trying to {0} ", "DeletePersonalContactGroup"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public void ModifyPersonalContactGroup(directoryContactGroup group)
        {
            try
            {
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(group);
                HttpStatusCode status = HttpStatusCode.Continue;
                // POST on the personalGroup path changes an existing group.
                processPostData(requestBuffer, "/inyama/service/directory/personalGroup", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ModifyPersonalContactGroup", string.Format("Exception occured while trying to {0} ", "ModifyPersonalContactGroup"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Finds the first free port starting from 8081
        /// </summary>
        /// <returns>the port number, or -1</returns>
        private int GetHostPort()
        {
            // Scans upward from 8081 while the port is in use, stopping at 8090, so the result is
            // the first free port from 8081 to 8089, or 8090 whether free or not. Example: with
            // 8081 and 8082 busy, the loop stops at 8083.
            int port = 0;
            if (!int.TryParse("8081", out port))
            {
                port = 8081;
            }
            while (IsPortInUse(port) && port < 8090)
            {
                port++;
            }
            if (port == 65535)
            {
                return -1;
            }
            return port;
        }

        /// <summary>
        /// Checks whether the port is used by an active connection or listener
        /// </summary>
        private bool IsPortInUse(int iPort)
        {
            try
            {
                // Compares the port with the local port of every active TCP connection, every TCP
                // listener and every UDP listener, on any address; any match counts as in use.
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] tcpConnections = properties.GetActiveTcpConnections();
                IPEndPoint[] tcpListeners = properties.GetActiveTcpListeners();
                IPEndPoint[] udpListeners = properties.GetActiveUdpListeners();

                foreach (TcpConnectionInformation connection in tcpConnections)
                {
                    if (connection.LocalEndPoint.Port == iPort)
                    {
                        return true;
                    }
                }
                foreach (IPEndPoint endPoint in tcpListeners)
                {
                    if (endPoint.Port == iPort)
                    {
                        return true;
                    }
                }
                foreach (IPEndPoint endPoint in udpListeners)
                {
                    if (endPoint.Port == iPort)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (NetworkInformationException networkInformationException)
            {
                // If the system query fails the port is reported free, so GetHostPort may pick it.
                AdapterLogger.LogError("IsPortInUse", "EXCEPTION MESSAGE : " + networkInformationException.Message + " STACKTRACE : " + networkInformationException.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Dispatches the events received from the server to the CSTA event handler
        /// </summary>
        private void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events are dispatched by type name: the object's ToString, which for types that do
            // not override it is the full type name, minus this class's namespace prefix. Example:
            // a HeldEvent in this namespace becomes "HeldEvent" and goes to OnCallHeldEvent; a
            // name that matches no case is dropped without notice.
            string nameSpace = this.GetType().Namespace;
            foreach (object cstaEvent in e.NewItems)
            {
                // Only items added to the collection are handled, each in the order given by
                // NewItems.
                string eventName = cstaEvent.ToString().Replace(nameSpace + ".", "");
                switch (eventName)
                {
                    case "SnapshotDeviceData":
                        cstaEventHander.OnSnapshotDataReceived(cstaEvent);
                        break;
                    case "OriginatedEvent":
                        cstaEventHander.OnCallOriginatedEvent(cstaEvent);
                        break;
                    case "DeliveredEvent":
                        cstaEventHander.OnCallDeliveredEvent(cstaEvent);
                        break;
                    case "EstablishedEvent":
                        cstaEventHander.OnCallEstablishedEvent(cstaEvent);
                        break;
                    case "ConnectionClearedEvent":
                        cstaEventHander.OnCallClearedEvent(cstaEvent);
                        break;
                    case "HeldEvent":
                        cstaEventHander.OnCallHeldEvent(cstaEvent);
                        break;
                    case "RetrievedEvent":
                        cstaEventHander.OnCallRetrievedEvent(cstaEvent);
                        break;
                    case "FailedEvent":
                        cstaEventHander.OnCallFailedEvent(cstaEvent);
                        break;
                    case "ServiceInitiatedEvent":
                        cstaEventHander.OnServiceInitiatedEvent(cstaEvent);
                        break;
                    case "MicrophoneMuteEvent":
                        cstaEventHander.OnCallMutedEvent(cstaEvent);
                        break;
                    case "AVMNewMessageEvent":
                        cstaEventHander.OnAVMNewMessageEvent(cstaEvent);
                        break;
                    case "AVMMessageStateChangedEvent":
                        cstaEventHander.OnAVMMessageStateChangedEvent(cstaEvent);
                        break;
                    case "AVMSnapshotEvent":
                        cstaEventHander.OnAVMSnapshotEvent(cstaEvent);
                        break;
                    case "OutOfServiceEvent":
                        // Out-of-service and logout are forwarded only while logged in and then
                        // clear the flag, so a repeated event does nothing until the next
                        // successful Login.
                        if (_isUserLoggedIn)
                        {
                            cstaEventHander.OnOutOfServiceEvent(cstaEvent);
                            IsUserLoggedIn = false;
                        }
                        break;
                    case "CallLogEvent":
                        cstaEventHander.OnCallLogEvent(cstaEvent);
                        break;
                    case "ConferencedEvent":
                        cstaEventHander.OnConferencedEvent(cstaEvent);
                        break;
                    case "QueuedEvent":
                        // QueuedEvent is routed to the park handler.
                        cstaEventHander.OnCallParkedEvent(cstaEvent);
                        break;
                    case "BackInServiceEvent":
                        cstaEventHander.OnBackInServiceEvent(cstaEvent);
                        break;
                    case "ConferenceLockedEvent":
                        cstaEventHander.OnConferenceLockedEvent(cstaEvent);
                        break;
                    case "logoutEvent":
                        if (_isUserLoggedIn)
                        {
                            cstaEventHander.OnLogoutEvent(cstaEvent);
                            IsUserLoggedIn = false;
                        }
                        break;
                    case "ARSRecordCallStartedEvent":
                        cstaEventHander.OnARSRecordCallStartedEvent(cstaEvent);
                        break;
                    case "ARSRecordCallStoppedEvent":
                        cstaEventHander.OnARSRecordCallStoppedEvent(cstaEvent);
                        break;
                    case "presenceStates":
                        cstaEventHander.OnXMPPPresenceChangeEvent(cstaEvent);
                        break;
                    case "directoryEvent":
                        cstaEventHander.OnDirectoryChangeEvent(cstaEvent);
                        break;
                    case "telephonyPresenceEvent":
                        cstaEventHander.OnTelephonyPresenceChangeEvent(cstaEvent);
                        break;
                    case "ConferenceActiveSpeakerEvent":
                        cstaEventHander.OnConferenceActiveSpeakerEvent(cstaEvent);
                        break;
                    case "IMToReceiveEvent":
                        cstaEventHander.OnIMToReceiveEvent(cstaEvent);
                        break;
                    case "PhotoChangedEvent":
                        cstaEventHander.PhotoChangedEvent(cstaEvent);
                        break;
                    case "DoNotDisturbEvent":
                        cstaEventHander.DoNotDisturbSelfPresence(cstaEvent);
                        break;
                    case "ForwardingEvent":
                        cstaEventHander.OnForwardingEvent(cstaEvent);
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the event subscription on the server
        /// </summary>
        /// <returns>true if the server accepted the request, otherwise false</returns>
        private bool UnsubscribeToServerEvents(string callBackURL)
        {
            try
            {
                // The callback URL passed in is copied into the Subscription; Logout passes the
                // fixed text "Unsubscribe".
                Subscription subscription = new Subscription();
                subscription.callBackUrl = callBackURL;
                subscription.httpMethod = HttpMethod.POST;
                subscription.httpMethodSpecified = true;
                // This list is longer than the one LoginRequest subscribes with; it also names
                // call log, presence, directory, photo and IM events.
                subscription.eventTypes = new EventType[] { EventType.CallControlFeaturesEvents, EventType.CallLogEvents, EventType.PhysicalDeviceFeaturesEvents,
                    EventType.DeviceMaintenanceEvents, EventType.VoicemailServicesEvents, default(EventType), EventType.SystemServicesCallbackEvents,
                    EventType.MonitoringServicesCallbackEvents, EventType.IOServicesFeaturesCallbackEvents, EventType.LogicalDeviceFeaturesEvents,
                    EventType.SnapshotServicesCallbackEvents, EventType.CallAssociatedFeaturesEvents, EventType.LogoutEvents, EventType.PresenceEvents,
                    EventType.DirectoryEvents, EventType.RecordingServicesEvents, EventType.PhotoChangeEvents, EventType.ImEvents };
                serializer = new Serializer();
                string requestBuffer = serializer.Serialize(subscription);
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/subscription", HTTPMethod.DELETE, out status);
                // Only 200 counts as success, so 202 returns false; Logout ignores the result
                // either way.
                if (status == HttpStatusCode.OK)
                {
                    return true;
                }
                return false;
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("UnsubscribeToServerEvents",
                    string.Format("Exception occured while trying to {0} on callback URL :{1}", "UnsubscribeToServerEvents", callBackURL),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Stores the uri, headers and content of the request in RequestData
        /// </summary>
        private void getRawDataOfHttpRequest(HttpWebRequest Request, string queryData)
        {
            // Used only in ForUnitTestOnly mode: replaces RequestData with the request URI, a
            // header dump and, for a non-empty body, the first correlatorData value and the body
            // itself.
            RequestData.Clear();
            RequestData.Add("uri", Request.RequestUri.AbsoluteUri);
            StringBuilder headerBuilder = new StringBuilder();
            WebHeaderCollection headers = Request.Headers;
            // Each header becomes the name, a colon, each value preceded by a space, and a
            // newline; for example "ClientSessionId: abc".
            for (int index = 0; index < headers.Count; index++)
            {
                string key = headers.GetKey(index);
                string[] values = headers.GetValues(key);
                if (values.Length > 0)
                {
                    headerBuilder.Append(key + ":");
                    for (int valueIndex = 0; valueIndex < values.Length; valueIndex++)
                    {
                        headerBuilder.Append(" " + values[valueIndex]);
                    }
                    headerBuilder.Append("\n");
                }
            }
            RequestData.Add("header", headerBuilder.ToString());
            // A non-empty body must be XML; anything else makes LoadXml throw, which
            // processPostData logs and rethrows.
            if (queryData != string.Empty)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(queryData);
                XmlNodeList correlatorNodes = doc.GetElementsByTagName("correlatorData");
                if (correlatorNodes != null && correlatorNodes.Count > 0)
                {
                    // Takes the inner text of the first child of the first correlatorData element
                    // as the recorded correlator.
                    string correlator = correlatorNodes[0].FirstChild.InnerText;
                    RequestData.Add("correlator", correlator);
                }
                RequestData.Add("content", queryData);
            }
        }

        /// <summary>
        /// Sends the request to the server and returns the response
        /// </summary>
        /// <param name="postData"></param>
        /// <param name="requesturi"></param>
        /// <returns></returns>
        private string processPostData(string postData, string requesturi, HTTPMethod method, out HttpStatusCode HTTPStatusCode)
        {
            // Status starts as Continue and changes only when a response or error response
            // arrives, so callers can read Continue as no response at all.
            HTTPStatusCode = HttpStatusCode.Continue;
            try
            {
                // The session endpoint carries the password, so its payload is replaced by a
                // placeholder in the log.
                string loggedPayload = requesturi == "/inyama/service/session" ? "<credentials not logged>" : postData;
                this.AdapterLogger.LogInfo("processPostData", "Request Payload : " + loggedPayload);
                // Without a client the method returns an empty string and leaves the status at
                // Continue.
                if (this.ClientApplication != null)
                {
                    HttpWebResponse Response = null;
                    // With Expect100Continue off the body is sent at once instead of waiting for a
                    // 100 Continue reply; this ServicePointManager setting applies to the whole
                    // process.
                    ServicePointManager.Expect100Continue = false; // Set Expect100Continue to false

                    string RequestUri = "http://" + this.ClientApplication.Config.server + ":" + this.ClientApplication.Config.port + requesturi;
                    HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(RequestUri);

                    // Requests whose URI contains "heartbeat" time out after 30 seconds; all
                    // others keep the HttpWebRequest default of 100 seconds.
                    if (RequestUri.Contains("heartbeat"))
                        Request.Timeout = 30000;
                    Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    // A fresh header collection replaces the defaults, so ClientSessionId is the
                    // only custom header; it is empty before login.
                    WebHeaderCollection headerColl = new WebHeaderCollection();
                    headerColl.Add("ClientSessionId", this.ClientApplication.SessionId);
                    Request.Headers = headerColl;
                    // HTTP/1.0 is used for every request.
                    Request.ProtocolVersion = HttpVersion.Version10;
                    Request.Method = method.ToString();

                    string requestBuffer = string.Empty;
                    // Only POST, PUT and DELETE write postData as the body; GET sends none, so the
                    // serialized request of a GET caller appears only in the log.
                    switch (method)
                    {
                        case HTTPMethod.POST:
                        case HTTPMethod.PUT:
                        case HTTPMethod.DELETE:
                            requestBuffer = postData;
                            byte[] bytes = Encoding.UTF8.GetBytes(requestBuffer);
                            // Every body-carrying request is sent with a form-urlencoded
                            // Content-Type and the applicationID as User-Agent.
                            Request.ContentType = "application/x-www-form-urlencoded";
                            Request.UserAgent = this.ClientApplication.Config.applicationID;
                            Request.ContentLength = bytes.Length;
                            // In test mode the body is not written, although ContentLength has
                            // been set.
                            if (client.Config.applicationID != "ForUnitTestOnly")
                            {
                                using (System.IO.Stream outputStream = Request.GetRequestStream())
                                {
                                    outputStream.Write(bytes, 0, bytes.Length);
                                    outputStream.Close();
                                }
                            }
                            break;
                    }
                    // Test mode stops before any network response: the request is recorded, 200 is
                    // reported, and only the session URI gets the canned login body; every other
                    // request gets an empty string.
                    if (client.Config.applicationID == "ForUnitTestOnly")
                    {
                        getRawDataOfHttpRequest(Request, requestBuffer);
                        HTTPStatusCode = HttpStatusCode.OK;
                        if (Request.RequestUri.AbsoluteUri == "http://127.0.0.1:8000/inyama/service/session")
                        {
                            return FakeLoginResponse;
                        }
                        return string.Empty;
                    }

                    // GetResponse throws WebException for 4xx and 5xx statuses, which the
                    // WebException handler below turns into a normal return with the error body.
                    Response = (HttpWebResponse)Request.GetResponse();
                    HTTPStatusCode = Response.StatusCode;

                    using (System.IO.Stream s = Response.GetResponseStream())
                    {
                        // Any response with a positive Content-Length goes through
                        // ProcessImageStream and comes back Base64-encoded with _imageType set;
                        // only a zero or unknown (-1) length is read as UTF-8 text.
                        string responseFromServer = string.Empty;
                        //Case when the response contains image
                        if (responseContainsImage(Response))
                        {
                            //Processes the image stream and returns the response in Base64 encoding.
                            responseFromServer = ProcessImageStream(Response, responseFromServer);
                        }
                        else
                        {
                            // Read the response from stream and get response string.
                            using (System.IO.StreamReader readStream = new System.IO.StreamReader(s, System.Text.Encoding.UTF8, false, 368640))
                            {
                                responseFromServer = readStream.ReadToEnd();
                                readStream.Close();
                            }
                        }
                        // Status code will be 204 in case of MonitorState.
                        if (Response.ContentLength == 0)
                        {
                            // A zero-length response clears _imageType, so GetContactPhoto reports
                            // no type after it.
                            _imageType = null;
                        }
                        this.AdapterLogger.LogInfo("processPostData", "HTTP Status Code of server response : " + HTTPStatusCode);
                        this.AdapterLogger.LogInfo("processPostData", "Response Payload from 1xp Server : " + responseFromServer);
                        s.Close();
                        Response.Close();

                        return responseFromServer;
                    }
                }
                else
                    return "";
            }
            catch (WebException webEx)
            {
                // HTTP error statuses and transport failures land here and are returned, not
                // thrown.
                string responseFromServer = string.Empty;
                if (webEx.Response != null)
                {
                    // With a response, status and body come from it, e.g. 401 with an error XML
                    // that HandleLoginFailure can deserialize.
                    HTTPStatusCode = ((HttpWebResponse)webEx.Response).StatusCode;
                    using (System.IO.Stream stream = webEx.Response.GetResponseStream())
                    {
                        using (System.IO.StreamReader readStream = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8, false, 368640))
                        {
                            responseFromServer = readStream.ReadToEnd();
                        }
                    }
                    AdapterLogger.LogDebug("ProcessPostData", "HTTPStatusCode : " + HTTPStatusCode.ToString());
                    AdapterLogger.LogDebug("ProcessPostData", "Exception Response Payload : " + responseFromServer);
                }
                else
                {
                    // Without a response the body becomes the WebExceptionStatus name, such as
                    // "Timeout", and the status stays Continue; HandleLoginFailure and
                    // SendHeartBeat both depend on that pair.
                    responseFromServer = webEx.Status.ToString();
                    AdapterLogger.LogError("ProcessPostData", "Request returned with no response - Request : " +
                        requesturi + "Web Exception Status : " + webEx.Status.ToString() + "Message: " +
                        webEx.Message);
                }

                // As we are getting 404 in case of RecordCall StopRecordCall and some other, setting _imageType as null.
                _imageType = null;
                return responseFromServer;
            }
            catch (Exception threPoEx)
            {
                // Any other failure reports an adapter error to the client before rethrowing, so
                // callers get both the notification and the exception.
                AdapterLogger.LogError("ProcessPostData", "Exception occured while trying to process request payload",
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                this.ClientApplication.AdapterErrorOccured(new AdapterError("OnexP Server Error...."));
                throw;
            }
        }

        /// <summary>
        /// Reads the response which contains the image
        /// </summary>
        /// <param name="response"></param>
        /// <param name="responseFromServer"></param>
        /// <returns>response from server as a base 64 encoded string</returns>
        private string ProcessImageStream(HttpWebResponse response, string responseFromServer)
        {
            // Reads the response in 1024-byte chunks into memory until ReadBytes returns an empty
            // array, copies it out and Base64-encodes it; 3 bytes become 4 Base64 characters. The
            // content type is stored in _imageType for GetContactPhoto.
            byte[] imageByteArray;
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(response.GetResponseStream()))
            {
                using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
                {
                    byte[] buffer = reader.ReadBytes(1024);
                    while (buffer.Length > 0)
                    {
                        memStream.Write(buffer, 0, buffer.Length);
                        buffer = reader.ReadBytes(1024);
                    }
                    imageByteArray = new byte[(int)memStream.Length];
                    memStream.Position = 0;
                    memStream.Read(imageByteArray, 0, imageByteArray.Length);
                    memStream.Close();
                    reader.Close();
                }
            }
            _imageType = response.ContentType;

            responseFromServer = Convert.ToBase64String(imageByteArray);
            return responseFromServer;
        }

        /// <summary>
        /// Gets the type of the image content 
        /// </summary>
        /// <param name="response"></param>
        /// <returns>true if the response contains image data,otherwise false</returns>
        private bool responseContainsImage(HttpWebResponse response)
        {
            // Decides only by Content-Length: any positive value counts as image data whatever the
            // content type, while -1 (not sent) and 0 do not.
            if (response.ContentLength > 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Sends the heartbeat and stops the event service when it keeps failing
        /// </summary>
        private void heartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread every 60 seconds. When logoutOnHeartbeatFailure is set
            // and SendHeartBeat leaves two or more misses in a row, the session ends: link down is
            // reported, the count reset, and the service stopped and detached. Misses at two
            // consecutive ticks therefore end it about two minutes after the last good heartbeat.
            try
            {
                SendHeartBeat();
                // The Enabled check skips this teardown once StopHeartbeatTimer has run.
                if (hbRetryCount >= 2 && heartbeatTimer.Enabled && logoutOnHeartbeatFailure)
                {
                    lock (syncLock)
                    {
                        _isUserLoggedIn = false;
                        cstaEventHander.OnServerLinkDown();
                        hbRetryCount = 0;
                        service.Stop();
                        service.Events.CollectionChanged -= Events_CollectionChanged;
                        IsEventDeliveryServiceStarted = false;
                    }
                }
            }
            catch (Exception threPoEx)
            {
                AdapterLogger.LogError("heartbeatTimer_Elapsed", "Exception occured while trying to process heartbeatTimer_Elapsed",
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// send heartbeat.
        /// </summary>
        private void SendHeartBeat()
        {
            try
            {
                // exchange operation will make sure that this function always checks the value 1 
                // and sets it to 1 only if its not 1....
                if (Interlocked.Exchange(ref counter, 1) == 0)
                {
                    try
                    {
                        // Handling HeartBeat Error with the respect to UNAUTHORIZED
                        userLoginResponseLoginFailureCode FailureCode = userLoginResponseLoginFailureCode.UNKNOWN;
                        HttpStatusCode requestStatus;

                        // Empty POST to the heartbeat path; processPostData gives it the 30-second
                        // timeout because the URI contains "heartbeat".
                        string response = processPostData("", "/inyama/service/session/heartbeat ", HTTPMethod.POST, out requestStatus);
                        // Any status other than 200 or 202, including Continue when no response
                        // arrived, counts as a miss; so does every heartbeat while errorState is
                        // set, which keeps the count rising until the recovery branch below resets
                        // it.
                        if ((requestStatus != HttpStatusCode.Accepted && requestStatus != HttpStatusCode.OK) || errorState == true)
                        {
                            AdapterLogger.LogDebug("SendHeartBeat", string.Format("Failed to get HeartBeat response."));
                            //Increment the hbRetryCount if theree is no response or if response does not has the status HttpStatusCode.Accepted
                            hbRetryCount++;
                        }
                        else
                        {
                            hbRetryCount = 0;
                        }


                        // Dont need to do anything for userLoginResponseLoginFailureCode.Unauthorized - resulted due to wrong heartbeat packet     
                        if (!logoutOnHeartbeatFailure)
                        {
                            // In report-only mode the body is read as an error XML to find out
                            // whether the server answered UNAUTHORIZED.
                            Deserilizer deserialize = new Deserilizer();
                            OnexPServicesWrapper.LoginService.Error responseData =
                                (OnexPServicesWrapper.LoginService.Error)deserialize.Deserlize("Error", response);
                            if (responseData != null)
                            {
                                FailureCode = GetFailureCode(responseData.errorCode);
                            }
                            // Link down is reported once, on exactly the third miss in a row, and
                            // not when the failure code is UNAUTHORIZED. Example: misses at 60,
                            // 120 and 180 seconds raise errorState at the third, while a third
                            // miss whose body maps to UNAUTHORIZED is not reported.
                            if (hbRetryCount == 3 && ((requestStatus != HttpStatusCode.Accepted && requestStatus != HttpStatusCode.OK && FailureCode != userLoginResponseLoginFailureCode.UNAUTHORIZED)) && (errorState == false))
                            {
                                errorState = true;
                                cstaEventHander.OnServerLinkDown();
                                this.LinkUpProcessing = false;
                            }
                            else if (requestStatus == HttpStatusCode.Accepted || requestStatus == HttpStatusCode.OK)
                            {
                                // Recovery needs a 200 or 202 while errorState is set:
                                // LinkUpProcessing is raised, OnServerLinkUp fires and the count
                                // resets. errorState itself stays set until the next successful
                                // Login, so each later successful heartbeat takes this branch
                                // again.
                                if (errorState == true)
                                {
                                    this.LinkUpProcessing = true;
                                    cstaEventHander.OnServerLinkUp();
                                    hbRetryCount = 0;
                                }
                            }

                        }
                    }
                    finally
                    {
                        // we finally exchange the bit back to 0 so that another call can be sent here..
                        Interlocked.Exchange(ref counter, 0);
                    }
                }
            }
            catch (NotSupportedException notSupportedException)
            {
                // These exception types are logged and swallowed; an exception from the request
                // skips the hbRetryCount update, so it counts neither as a miss nor as a success.
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + notSupportedException.Message, "STACKTRACE : " + notSupportedException.StackTrace);
            }
            catch (ArgumentNullException argumentNullException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + argumentNullException.Message, "STACKTRACE : " + argumentNullException.StackTrace);
            }
            catch (ArgumentException argumentException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + argumentException.Message, "STACKTRACE : " + argumentException.StackTrace);
            }
            catch (System.Security.SecurityException securityException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + securityException.Message, "STACKTRACE : " + securityException.StackTrace);
            }
            catch (UriFormatException uriFormatException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + uriFormatException.Message, "STACKTRACE : " + uriFormatException.StackTrace);
            }
            catch (ProtocolViolationException protocolViolationException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + protocolViolationException.Message, "STACKTRACE : " + protocolViolationException.StackTrace);
            }
            catch (WebException webException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + webException.Message, "STACKTRACE : " + webException.StackTrace);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + objectDisposedException.Message, "STACKTRACE : " + objectDisposedException.StackTrace);
            }
            catch (System.InvalidOperationException invalidOperationException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + invalidOperationException.Message, "STACKTRACE : " + invalidOperationException.StackTrace);
            }
            catch (System.IO.IOException iOException)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + iOException.Message, "STACKTRACE : " + iOException.StackTrace);
            }
            //System Exception is the generic
            catch (Exception threPoEx)
            {
                AdapterLogger.LogError("SendHeartBeat", string.Format("Exception occured while trying to {0}.",
                    "SendHeartBeat"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);

                // Only exception types not caught above reach here and are rethrown to
                // heartbeatTimer_Elapsed.
                throw;
            }
        }

        /// <summary>
        /// This method is used to record a call.
        /// </summary>
        /// <param name="callId"></param>
        public void RecordCall(string callId)
        {
            try
            {
                ARSRecordCall recordCall = new ARSRecordCall();
                // Without a switching device no request is sent; the client is told through
                // AdapterErrorOccured instead of an exception.
                if (this._switchingDevice != null)
                {
                    byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                    // The recording request names the user's extension on the switching device and
                    // the call by its id.
                    DeviceID destDevice = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                    recordCall.connection = new ConnectionID() { Items = new object[] { callId } };
                    recordCall.requestingDevice = destDevice;
                    Serializer serializer = new Serializer();
                    string requestBuffer = serializer.Serialize(recordCall);
                    HttpStatusCode status = HttpStatusCode.Continue;
                    processPostData(requestBuffer, "/inyama/service/callcontrol/recordCall", HTTPMethod.POST, out status);
                }
                else
                {
                    client.AdapterErrorOccured(new AdapterError("Switching Device is NULL.Possibly,client is NOT logged in.."));
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("RecordCall", string.Format("Exception occured while trying to {0} with call id :{1}",
                    "RecordCall", callId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// This method is used to stop the recording of a call.
        /// </summary>
        /// <param name="callId"></param>
        public void StopRecordCall(string callId)
        {
            try
            {
                ARSStopRecordCall recordCall = new ARSStopRecordCall();
                // The switching device is checked only as a login guard; the stop request itself
                // carries just the connection.
                if (this._switchingDevice != null)
                {
                    recordCall.connection = new ConnectionID() { Items = new object[] { callId } };
                    Serializer serializer = new Serializer();
                    string requestBuffer = serializer.Serialize(recordCall);
                    HttpStatusCode status = HttpStatusCode.Continue;
                    processPostData(requestBuffer, "/inyama/service/callcontrol/stopRecordCall", HTTPMethod.POST, out status);
                }
                else
                {
                    client.AdapterErrorOccured(new AdapterError("Switching Device is NULL.Possibly,client is NOT logged in.."));
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("StopRecordCall", string.Format("Exception occured while trying to {0} with call id :{1}",
                    "StopRecordCall", callId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Conference calls
        /// </summary>
        /// <param name="heldCall"></param>
        /// <param name="activeCall"></param>
        public void ConferenceCall(ConnectionID heldCall, ConnectionID activeCall)
        {
            try
            {
                // The serialized ConferenceCall is built, but requestBuffer is then replaced by
                // the hand-written XML below, which is what gets posted.
                ConferenceCall conferenceCallDetail = new ConferenceCall();
                conferenceCallDetail.heldCall = heldCall;
                conferenceCallDetail.activeCall = activeCall;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(conferenceCallDetail);
                HttpStatusCode status = HttpStatusCode.Continue;

                // The call ids are cast to string, so the first item of each ConnectionID must be
                // a string; they are inserted into the XML text as they are.
                string activeCallId = (string)activeCall.Items[0];
                string heldCallId = (string)heldCall.Items[0];
                // The document carries the held and active call ids plus a private
                // ConferenceConfiguration element with conferenceAllCall set to false.
                String SOAPPostData = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?> <ns3:ConferenceCall xmlns:ns14=""http://calllog.common.galdevia.com/"" xmlns:ns15=""http://recording.common.galdevia.com/"" xmlns:ns9=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:ns5=""http://schemas.xmlsoap.org/ws/2004/08/addressing"" xmlns:ns12=""http://conferencing.galdevia.com/"" xmlns:ns6=""http://com.galdevia.inkaba.dal"" xmlns:ns13=""http://voicemail.common.galdevia.com/"" xmlns:ns7=""http://com.galdevia.inkaba.wstransfer"" xmlns:ns10=""http://ccragent.common.galdevia.com/"" xmlns:ns8=""http://com.galdevia.common.csta.extended"" xmlns:ns11=""http://conferencing.common.galdevia.com/"" xmlns:ns2=""http://openapi.common.galdevia.com/"" xmlns:ns4=""http://schemas.xmlsoap.org/ws/2004/09/transfer"" xmlns:ns3=""http://www.ecma-international.org/standards/ecma-323/csta/ed4"">
  <ns3:heldCall>
    <ns3:callID>" + heldCallId + @"</ns3:callID>
  </ns3:heldCall>
  <ns3:activeCall>
    <ns3:callID>" + activeCallId + @"</ns3:callID>
  </ns3:activeCall>     
  <ns3:extensions><ns3:privateData><ns3:private><ns8:ConferenceConfiguration><ns3:conferenceAllCall>false</ns3:conferenceAllCall></ns8:ConferenceConfiguration></ns3:private></ns3:privateData></ns3:extensions>
</ns3:ConferenceCall>";
                requestBuffer = SOAPPostData;
                // Expected 204 in case of Ms Lync            
                processPostData(requestBuffer, "/inyama/service/callcontrol/conferenceCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ConferenceCall",
                    string.Format("Exception occured while trying to {0} with call id HeldCall : {1} + and ActiveCall : {2}",
                    "ConferenceCall", heldCall, activeCall),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Clear conferece
        /// </summary>
        /// <param name="conference"></param>
        public void ClearConference(Conferencce conference)
        {
            try
            {
                // ClearCall ends the whole call identified by the conference's ConnectionId,
                // whereas DropParticipantFromConference clears a single connection.
                ClearCall call = new ClearCall();
                call.callToBeCleared = new ConnectionID() { Items = new object[] { conference.ConnectionId } };

                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(call);
                HttpStatusCode status = HttpStatusCode.Continue;

                processPostData(requestBuffer, "/inyama/service/callcontrol/clearCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("ClearConference",
                    string.Format("Exception occured while trying to {0} with conference id :{1}", "StopRecordCall", conference.ConnectionId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Drops the participant from conference
        /// </summary>
        /// <param name="participant"></param>
        public void DropParticipantFromConference(Participant participant, Conferencce conference)
        {
            try
            {
                // Constructing the Request
                ClearConnection call = new ClearConnection();
                // The participant's id is the connection to clear; the conference id rides along
                // as correlator bytes, and the reason is set to conference with reasonSpecified so
                // it is included.
                call.connectionToBeCleared = new ConnectionID() { Items = new object[] { participant.Id } };
                CorrelatorData correlatorData = new CorrelatorData();
                string targetID = conference.ConnectionId;
                byte[] target = Encoding.UTF8.GetBytes(targetID);
                correlatorData.Item = target;
                call.correlatorData = correlatorData;
                call.reasonSpecified = true;
                call.reason = EventCause.conference;

                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(call);

                // Sending the Request to server
                HttpStatusCode status = HttpStatusCode.Continue;
                processPostData(requestBuffer, "/inyama/service/callcontrol/clearConnection", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("DropParticipantFromConference",
                    string.Format("Exception occured while trying to {0} with partipant id :{1} and conference id : {2}",
                    "DropParticipantFromConference", participant.Id, conference.ConnectionId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// To mute conference
        /// </summary>
        /// <param name="conference"></param>
        public void MuteConference(Conferencce conference)
        {
            MuteAllParticipantsInConference(conference, true);
        }

        /// <summary>
        /// To unmute conference
        /// </summary>
        /// <param name="conference"></param>
        public void UnMuteConference(Conferencce conference)
        {
            MuteAllParticipantsInConference(conference, false);
        }

        /// <summary>
        /// To set the mic mute for all the conference participants
        /// </summary>
        /// <param name="conference"></param>
        /// <param name="mute"></param>
        private void MuteAllParticipantsInConference(Conferencce conference, bool mute)
        {
            try
            {
                // auditoryApparatus names the conference, and the same request mutes or unmutes
                // every participant depending on mute.
                SetMicrophoneMute muteConference = new SetMicrophoneMute();
                muteConference.auditoryApparatus = conference.ConnectionId;
                muteConference.microphoneMuteOn = mute;

                // When the conference has an originator, its id is added as UTF-8 private data;
                // otherwise the request carries only the conference id and the flag.
                if (conference.Originator != null)
                {
                    CSTACommonArguments args = new CSTACommonArguments();
                    args.privateData = new CSTAPrivateData();
                    args.privateData.@string = Encoding.UTF8.GetBytes(conference.Originator.Id);
                    muteConference.extensions = args;
                }

                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(muteConference);
                processPostData(requestBuffer, "/inyama/service/physicaldevice/setMicrophoneMute", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("MuteAllParticipantsInConference",
                    string.Format("Exception occured while trying to {0} with conference id : {1}",
                        "MuteAllParticipantsInConference", conference.ConnectionId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Mute conference participant
        /// </summary>
        /// <param name="participant"></param>
        /// <param name="conference"></param>
        public void MuteParticipantInConference(Participant participant, Conferencce conference)
        {
            try
            {
                // Targets one participant by device id inside the conference named by
                // auditoryApparatus, always with mute on.
                SetMicrophoneMute muteConferenceFromParticipant = new SetMicrophoneMute();
                muteConferenceFromParticipant.device = new DeviceID() { Value = participant.Id };
                muteConferenceFromParticipant.microphoneMuteOn = true;
                muteConferenceFromParticipant.auditoryApparatus = conference.ConnectionId;
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(muteConferenceFromParticipant);
                processPostData(requestBuffer, "/inyama/service/physicaldevice/setMicrophoneMute", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("MuteParticipantInConference",
                    string.Format("Exception occured while trying to {0} with partipant id :{1} and conference id : {2}",
                    "MuteParticipantInConference", participant.Id, conference.ConnectionId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// UnMute conference participant
        /// </summary>
        /// <param name="participant"></param>
        /// <param name="conference"></param>
        public void UnMuteParticipantInConference(Participant participant, Conferencce conference)
        {
            try
            {
                // Same request as MuteParticipantInConference with the mute flag off.
                SetMicrophoneMute muteConferenceFromParticipant = new SetMicrophoneMute();
                muteConferenceFromParticipant.device = new DeviceID() { Value = participant.Id };
                muteConferenceFromParticipant.microphoneMuteOn = false;
                muteConferenceFromParticipant.auditoryApparatus = conference.ConnectionId;
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(muteConferenceFromParticipant);
                processPostData(requestBuffer, "/inyama/service/physicaldevice/setMicrophoneMute", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("UnMuteParticipantInConference",
                    string.Format("Exception occured while trying to {0} with partipant id :{1} and conference id : {2}",
                    "UnMuteParticipantInConference", participant.Id, conference.ConnectionId),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }


        /// <summary>
        /// Picks up the call from parking slot
        /// </summary>
        /// <param name="callToBePickedUp">ParkingSlot number from which the call needs to be picked up</param>
        public void UnParkCall(string callToBePickedUp)
        {
            try
            {
                // The parking slot string is sent as the connection to pick up, toward the user's
                // own extension on the switching device.
                DirectedPickupCall pickupCall = new DirectedPickupCall();
                pickupCall.callToBePickedUp = new ConnectionID() { Items = new object[] { callToBePickedUp } };
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID destDevice = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                pickupCall.requestingDevice = destDevice;
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(pickupCall);
                processPostData(requestBuffer, "/inyama/service/callcontrol/directedPickupCall", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("UnParkCall",
                    string.Format("Exception occured while trying to {0} with call id :{1}",
                    "UnParkCall", callToBePickedUp),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// locks/unlocks the conference
        /// </summary>
        /// <param name="conference"></param>Conference id
        /// <param name="toLock"></param>Lock/unlock
        public void LockConference(Conferencce conference, bool toLock)
        {
            try
            {
                // toLock true locks the conference and false unlocks it; both use the same
                // endpoint.
                SetLockRequest lockConferencceRequest = new SetLockRequest();
                lockConferencceRequest.confUniqueId = conference.ConnectionId;
                lockConferencceRequest.isConfLocked = toLock;
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(lockConferencceRequest);
                //Expected 204
                processPostData(requestBuffer, "/inyama/service/callcontrol/lockConference", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                if (toLock)
                {
                    AdapterLogger.LogError("LockConference", string.Format("Exception occured while trying to {0} with conference id :{1}",
                        "LockConference(true)", conference.ConnectionId),
                        "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                }
                else
                {
                    AdapterLogger.LogError("LockConference", string.Format("Exception occured while trying to {0} with conference id :{1}",
                        "LockConference(false)", conference.ConnectionId),
                        "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                }
                throw;
            }
        }

        public void SendDTMFDigit(ConnectionID connectionId, string digits)
        {
            try
            {
                // The digit string is sent unchanged as DTMF on the given connection.
                GenerateDigits DtmfSend = new GenerateDigits();
                DtmfSend.charactersToSend = digits;
                DtmfSend.connectionToSendDigits = connectionId;
                DtmfSend.digitMode = DigitMode.dTMF;

                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(DtmfSend);
                processPostData(requestBuffer, "/inyama/service/callcontrol/generatedtmf", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                string callId = "";
                // The log reads the first item only when there is one, falling back to an empty
                // call id.
                if (connectionId.Items.Count() > 0)
                {
                    callId = connectionId.Items[0].ToString();
                }
                this.AdapterLogger.LogError("SendDTMFDigit",
                        string.Format("Exception occured while trying to {0} with call id :{1}", "SendDTMFDigit", callId),
                        "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public bool UploadOutlookContacts(externalDirectoryContacts contacts)
        {
            try
            {
                // Returns true for 200 or 202 and false for any other status, including Continue
                // when no response came back.
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(contacts);
                processPostData(requestBuffer, "/inyama/service/directory/outlook", HTTPMethod.POST, out status);
                if (status == HttpStatusCode.OK || status == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("UploadOutlookContacts", string.Format("Exception occured while trying to {0} ", "UploadOutlookContacts"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public List<PresenceState> GetPresenceState(List<string> contacts)
        {
            List<PresenceState> presenceState = new List<PresenceState>();
            try
            {
                // Joins the contact ids with commas and drops the trailing one: ["a","b"] gives
                // "a,b", and an empty list gives an empty jids value.
                string jids = "";
                foreach (string s in contacts)
                {
                    jids += s + ",";
                }
                if (jids != "")
                    jids = jids.Substring(0, jids.Length - 1);

                string command = "/inyama/service/presence?jids=" + jids;
                HttpStatusCode status = HttpStatusCode.Continue;
                string responseBuffer = processPostData("", command, HTTPMethod.GET, out status);
                // Only 202 is parsed; 200 or any other status returns the empty list.
                if (status == HttpStatusCode.Accepted)
                {
                    Deserilizer deserialize = new Deserilizer();
                    object states = deserialize.Deserlize("presenceStates", responseBuffer);
                    presenceStates pState = (presenceStates)states;
                    foreach (PresenceState presence in pState.presenceState ?? new PresenceState[0])
                    {
                        presenceState.Add(presence);
                    }
                }
                return presenceState;
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetPresenceState", string.Format("Exception occured while trying to {0} ", "GetPresenceState"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public List<PresenceState> GetSelfPresence()
        {
            List<PresenceState> presenceState = new List<PresenceState>();
            try
            {
                // Same request as GetPresenceState without a jids query, for the user's own
                // presence.
                string command = "/inyama/service/presence";
                HttpStatusCode status = HttpStatusCode.Continue;
                string responseBuffer = processPostData("", command, HTTPMethod.GET, out status);
                // As in GetPresenceState, only 202 is parsed and a null presenceState array yields
                // an empty list.
                if (status == HttpStatusCode.Accepted)
                {
                    Deserilizer deserialize = new Deserilizer();
                    object states = deserialize.Deserlize("presenceStates", responseBuffer);
                    presenceStates pState = (presenceStates)states;
                    foreach (PresenceState presence in pState.presenceState ?? new PresenceState[0])
                    {
                        presenceState.Add(presence);
                    }
                }
                return presenceState;
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetSelfPresence", string.Format("Exception occured while trying to {0} ", "GetSelfPresence"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public bool SetPresenceState(PresenceState state)
        {
            try
            {
                // Returns true for 200 or 202 and false for any other status.
                presenceStateToSet userPresence = new presenceStateToSet();
                userPresence.presenceState = state;
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(userPresence);
                processPostData(requestBuffer, "/inyama/service/presence", HTTPMethod.POST, out status);
                if (status == HttpStatusCode.OK || status == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("SetPresenceState", string.Format("Exception occured while trying to {0} ", "SetPresenceState"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        public bool SetSystemPresenceState(PresenceState state)
        {
            try
            {
                // Maps presence onto the device's do-not-disturb: DND mode turns it on, any other
                // mode turns it off.
                SetDoNotDisturb systemPresence = new SetDoNotDisturb();
                if (state.mode == PresenceMode.DND)
                {
                    systemPresence.doNotDisturbOn = true;
                }
                else
                {
                    systemPresence.doNotDisturbOn = false;
                }
                byte[] switchDevice = Encoding.UTF8.GetBytes(_switchingDevice);
                DeviceID destDevice = new DeviceID() { Value = this.ClientApplication.Config.extn, typeOfNumber = typeOfNumberEnum.dialingNumber, switchingSubDomainInformationElements = switchDevice };
                systemPresence.device = destDevice;
                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(systemPresence);
                processPostData(requestBuffer, "/inyama/service/logicaldevice/setDoNotDisturb", HTTPMethod.POST, out status);
                if (status == HttpStatusCode.OK || status == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("SetSystemPresenceState", string.Format("Exception occured while trying to {0} ", "SetSystemPresenceState"),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        #region IM METHODS

        /// <summary>
        /// Gets the personal contact groups of the user
        /// </summary>
        /// <returns></returns>
        public List<directoryContactGroup> GetContactGroups()
        {
            // Fetches the user's personal contact groups.
            List<directoryContactGroup> groups = new List<directoryContactGroup>();
            try
            {
                HttpStatusCode status = HttpStatusCode.Continue;
                string responseBuffer = processPostData("", "/inyama/service/directory/personalGroup", HTTPMethod.GET, out status);
                // Accepts 200 or 202, unlike the presence reads that accept only 202; a null list
                // gives an empty result.
                if (status == HttpStatusCode.Accepted || status == HttpStatusCode.OK)
                {
                    OnexPServicesWrapper.Deserilizer deserialize = new OnexPServicesWrapper.Deserilizer();
                    object contactGroups = deserialize.Deserlize("directoryGroupSearchResponse", responseBuffer);
                    OnexPServicesWrapper.directoryGroupSearchResponse groupSearchResponse = (OnexPServicesWrapper.directoryGroupSearchResponse)contactGroups;
                    foreach (OnexPServicesWrapper.directoryContactGroup group in groupSearchResponse.list ?? new OnexPServicesWrapper.directoryContactGroup[0])
                    {
                        groups.Add(group);
                    }
                }
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetContactGroups", string.Format("Exception occured while trying to {0} ", "GetContactGroups"),
                    "INNEREXCEPTION : " + threPoEx.InnerException, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
            return groups;
        }

        /// <summary>
        /// Requests the Portal to send the Instant message to a user.
        /// </summary>
        /// <param name="to">JID of the user the message is sent to.</param>
        /// <param name="strMessage">instant message to be sent</param>
        /// <param name="from">JID of the sender.</param>
        public void IMToSend(string to, string strMessage, string from)
        {
            this.AdapterLogger.LogDebug("IMToSend", string.Empty);

            try
            {
                // Wraps to, from and the message text in one IM and posts it; the response is
                // discarded.
                IMToSend ToSend = new IMToSend();
                IM imsend = new IM();
                imsend.to = to;
                imsend.from = from;
                imsend.message = strMessage;

                ToSend.im = imsend;

                HttpStatusCode status = HttpStatusCode.Continue;
                Serializer serializer = new Serializer();
                string requestBuffer = serializer.Serialize(ToSend);

                processPostData(requestBuffer, "/inyama/service/im", HTTPMethod.POST, out status);
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("IMToSend", string.Format("Exception occured while trying to {0} to number :{1}", "IMToSend", to),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Gets the photo of a contact
        /// </summary>
        /// <param name="Jid"></param>
        /// <param name="ImageType"></param>
        /// <returns></returns>
        public string GetContactPhoto(string Jid, out string ImageType)
        {
            this.AdapterLogger.LogDebug("GetContactPhoto", string.Empty);

            // The photo comes back Base64-encoded through processPostData's positive-length path.
            string responseBuffer = null;
            ImageType = string.Empty;
            try
            {
                HttpStatusCode status = HttpStatusCode.Continue;
                responseBuffer = processPostData("", "/inyama/service/directory/photo?jid=" + Jid, HTTPMethod.GET, out status);
                // ImageType is whatever _imageType the request left: the content type after a
                // positive-length response, null after an empty or failed one.
                ImageType = _imageType;
                //This will return the byte array in base 64 encoding
            }
            catch (Exception threPoEx)
            {
                this.AdapterLogger.LogError("GetContactPhoto", string.Format("Exception occured while trying to {0} to number :{1}", "GetContactPhoto", Jid),
                    "EXCEPTION MESSAGE : " + threPoEx.Message, "STACKTRACE : " + threPoEx.StackTrace);
                throw;
            }
            return responseBuffer;
        }

        #endregion
        #endregion
    }
}
