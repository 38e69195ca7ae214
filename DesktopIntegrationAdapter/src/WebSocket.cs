/*
 * Wraps ClientWebSocket in blocking calls. Connect builds a fresh socket with the stored headers
 * and swaps it in only on success. Send and Receive work on a snapshot of the current socket, and
 * Close marks the channel closed before shutting it down. Each caught failure passes through
 * Translate, where the closed flag decides between ConnectionClosed and the connection-loss types.
 */
namespace DesktopIntegration.Adapter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The synchronous WebSocket client of the event channel, over ClientWebSocket. Connect may be
    /// called again after the connection is lost. Failures come as WebSocketServiceException.
    /// </summary>
    public class WebSocket
    {
        private const int ConnectTimeoutMs = 10000;
        private readonly Uri uri;
        /// <summary>
        /// Applied only when Connect builds a socket, so changes take effect on the next Connect. A
        /// null value makes Connect throw before any attempt.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>();
        private ClientWebSocket socket;
        /// <summary>
        /// Volatile because Close can run on another thread while Receive blocks. It is set before
        /// the abort so that the resulting failure reads as ConnectionClosed.
        /// </summary>
        private volatile bool closed;

        public WebSocket(Uri uri)
        {
            this.uri = uri;
        }

        public void SetHeaders(Dictionary<string, string> headers)
        {
            this.headers = headers;
        }

        public bool Connect()
        {
            // A new ClientWebSocket each time, because request headers can only be set before
            // ConnectAsync and a used ClientWebSocket cannot connect again.
            ClientWebSocket newSocket = new ClientWebSocket();
            foreach (KeyValuePair<string, string> header in headers)
            {
                newSocket.Options.SetRequestHeader(header.Key, header.Value);
            }
            try
            {
                // Wait returns false after the 10 s timeout; a failed connect instead throws an
                // AggregateException, which the last catch handles.
                if (!newSocket.ConnectAsync(uri, CancellationToken.None).Wait(ConnectTimeoutMs))
                {
                    newSocket.Abort();
                    throw new WebSocketServiceException("Timed out connecting to " + uri, WebSocketServiceExceptionType.ConnectionFailed);
                }
            }
            catch (WebSocketServiceException)
            {
                // Rethrown unchanged so the general catch below does not rewrap the timeout error.
                throw;
            }
            catch (Exception ex)
            {
                newSocket.Dispose();
                throw new WebSocketServiceException("Could not connect to " + uri, ex is AggregateException ? ex.InnerException : ex, WebSocketServiceExceptionType.ConnectionFailed);
            }
            // Assigned only after success, so a failed Connect leaves socket and closed as they
            // were.
            socket = newSocket;
            closed = false;
            return socket.State == WebSocketState.Open;
        }

        public void Send(string text)
        {
            ClientWebSocket current = socket;
            if (current == null || closed)
            {
                throw new WebSocketServiceException("The websocket is closed", WebSocketServiceExceptionType.ConnectionClosed);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // Sends the whole string as one final text frame; Wait surfaces any failure as an
                // AggregateException for Translate.
                current.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            catch (Exception ex)
            {
                throw Translate(ex);
            }
        }

        /// <summary>
        /// Waits for the next text message.
        /// </summary>
        public string Receive()
        {
            ClientWebSocket current = socket;
            if (current == null || closed)
            {
                throw new WebSocketServiceException("The websocket is closed", WebSocketServiceExceptionType.ConnectionClosed);
            }
            try
            {
                using (MemoryStream message = new MemoryStream())
                {
                    // Messages longer than 8192 bytes take several reads. For example, a
                    // 20000-byte message could arrive as 8192, 8192 and 3616 bytes, each appended
                    // until EndOfMessage.
                    byte[] buffer = new byte[8192];
                    WebSocketReceiveResult result;
                    do
                    {
                        result = current.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            // Thrown inside the try, so the catch hands it to Translate, which
                            // returns it unchanged.
                            throw new WebSocketServiceException("The server closed the websocket", closed ? WebSocketServiceExceptionType.ConnectionClosed : WebSocketServiceExceptionType.EndOfStreamException);
                        }
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);
                    // Decoding only after every fragment is in keeps a multi-byte UTF-8 character
                    // split across reads intact; binary messages are decoded the same way.
                    return Encoding.UTF8.GetString(message.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw Translate(ex);
            }
        }

        public void Close()
        {
            closed = true;
            ClientWebSocket current = socket;
            if (current != null)
            {
                try
                {
                    // The graceful close is tried only on an open socket and waits at most 1 s.
                    // Any error is ignored, since Abort follows regardless.
                    if (current.State == WebSocketState.Open)
                    {
                        current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(1000);
                    }
                }
                catch (Exception)
                {
                }
                // Abort also ends a pending ReceiveAsync. The field keeps the old socket until
                // Connect replaces it.
                current.Abort();
            }
        }

        private WebSocketServiceException Translate(Exception ex)
        {
            // Unwraps nested AggregateExceptions from Wait and Result down to the first real
            // cause.
            while (ex is AggregateException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            if (ex is WebSocketServiceException)
            {
                return (WebSocketServiceException)ex;
            }
            // After Close, every failure counts as ConnectionClosed, whatever its cause.
            if (closed)
            {
                return new WebSocketServiceException("The websocket is closed", ex, WebSocketServiceExceptionType.ConnectionClosed);
            }
            // The socket error can sit several InnerException levels deep. The first
            // SocketException with ErrorCode 10054 selects the type named for that code.
            for (Exception inner = ex; inner != null; inner = inner.InnerException)
            {
                SocketException socketException = inner as SocketException;
                if (socketException != null && socketException.ErrorCode == 10054)
                {
                    return new WebSocketServiceException(ex.Message, ex, WebSocketServiceExceptionType.SpecificIOException10054);
                }
            }
            // Anything else, such as a WebSocketException with no socket cause, is reported as
            // EndOfStreamException.
            return new WebSocketServiceException(ex.Message, ex, WebSocketServiceExceptionType.EndOfStreamException);
        }
    }
}
