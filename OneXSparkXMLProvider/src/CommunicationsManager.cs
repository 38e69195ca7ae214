using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Text;

namespace OneXSparkXMLProvider
{
    public class CommunicationsManager
    {
        private const string LOGTAG = "CommunicationManager: ";

        /** Event handler declaration - Start **/
        public delegate void MsgReceivedEventManager(object sender, MsgReceivedEventArgs args);
        public event MsgReceivedEventManager MsgReceivedEvent;

        public delegate void ConnectionClosedEventManager(object sender, EventArgs args);
        public event ConnectionClosedEventManager ConnectionClosedEvent;

        public delegate void ConnectionForciblyClosedEventManager(object sender, EventArgs args);
        public event ConnectionForciblyClosedEventManager ConnectionForciblyClosedEvent;
        /** Event handler declaration - End **/

        #region Memebers
        public Socket m_Client;
        public class MsgReceivedEventArgs : EventArgs
        {
            public readonly string ReceivedMsg;

            public MsgReceivedEventArgs(string msg)
            {
                ReceivedMsg = msg;
            }
        }

        public class CSocketPacket
        {
            public System.Net.Sockets.Socket thisSocket;
            /// <summary>
            /// Each receive reads at most 1000 bytes; longer messages arrive over several
            /// callbacks.
            /// </summary>
            public byte[] dataBuffer = new byte[1000];
            public string xmlData = string.Empty;
            public Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
        }

        public AsyncCallback pfnCallBack;

        #endregion Memebers

        public bool IsConnected
        {
            get
            {
                if(m_Client == null || !m_Client.Connected)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Open socket for receiving or sending data.
        /// </summary>
        /// <param name="ipEnd"></param>
        public void Connect(IPEndPoint ipEnd)
        {
            try
            {
                if (null == m_Client)
                {
                    m_Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }

                // Connect reuses an existing socket when one is held; one that is already
                // connected or closed throws here.
                m_Client.Connect(ipEnd);

                Framework.Logger.UpdateLogFile(LOGTAG + "Connect: socket = " + m_Client.Handle);

                // Receiving starts straight after connecting so no incoming data is missed.
                WaitForData();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (SocketException sex)
            {
                Framework.Logger.Debug(LOGTAG + "Connect: ERROR: SocketErrorCode = " + sex.SocketErrorCode + " , Error Code = " + sex.ErrorCode + ", Error = " + sex.Message);
                throw;
            }
            catch (ObjectDisposedException objDisEx)
            {
                Framework.Logger.Debug(LOGTAG + "Connect: ERROR: " + objDisEx.Message, objDisEx);

                // A disposed socket is released so the next Connect creates a fresh one.
                Close();
                throw;
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug(LOGTAG + "Connect: ERROR: " + ex.Message, ex);

                // This is TCP socket closure
                Close();

                throw;
            }
        }

        /// <summary>
        /// This is TCP socket closure.
        /// </summary>
        public void Close()
        {
            if(null == m_Client)
                return;

            try
            {
                if (m_Client != null)
                {
                    // Shutdown before Close lets pending data in both directions finish.
                    m_Client.Shutdown(SocketShutdown.Both);
                    m_Client.Close();
                    m_Client = null;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (SocketException sex)
            {
                Framework.Logger.Debug(LOGTAG + "Close: ERROR: SocketErrorCode = " + sex.SocketErrorCode + ", ErrorCode = " + sex.ErrorCode + ", Error = " + sex.Message);
                m_Client.Close();
                m_Client = null;
            }
            catch (ObjectDisposedException objDisEx)
            {
                Framework.Logger.Debug(LOGTAG + "Close: ERROR: " + objDisEx.Message, objDisEx);
                // After a failed shutdown the reference is dropped anyway so Close is not retried
                // on a dead socket.
                m_Client = null;
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug(LOGTAG + "Close: ERROR: " + ex.Message, ex);
                m_Client = null;
            }
        }

        /// <summary>
        /// This sets the asynchronous data receiving. This must be ALWAYS INITIATED wherever possible.
        /// Be careful not to call this in loop continously.
        /// </summary>
        public void WaitForData()
        {
            if (null == m_Client)
                return;

            if(!m_Client.Connected)
                return;

            try
            {
                // One callback delegate is made and reused for every receive.
                if (pfnCallBack == null)
                {
                    pfnCallBack = new AsyncCallback(OnDataReceived);
                }

                /// State object for completing io-op. When data is complete, it will be stored in xmlData.
                CSocketPacket theSocPkt = new CSocketPacket();
                theSocPkt.thisSocket = m_Client;

                /// Start async receive, read incoming data.
                m_Client.BeginReceive(
                    theSocPkt.dataBuffer,
                    0,
                    theSocPkt.dataBuffer.Length,
                    SocketFlags.None,
                    pfnCallBack,
                    theSocPkt);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (SocketException sex)
            {
                Framework.Logger.Debug(LOGTAG + "WaitForData: ERROR: SocketErrorCode = " + sex.SocketErrorCode + ", ErrorCode = " + sex.ErrorCode + ", Error = " + sex.Message, sex);
                // Only a reset is reported as a close here; other socket errors are logged and no
                // receive is pending afterwards.
                if (sex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    OnConnectionClosedEvent();
                }
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug(LOGTAG + "WaitForData: ERROR: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Xml doc data can come in chunks from server. So this method must be called till complete xml doc is received.
        /// Call this just once.
        /// </summary>
        /// <param name="asyn"></param>
        public void OnDataReceived(IAsyncResult asyn)
        {
            // A callback that arrives after Close has set the socket to null or disconnected it is
            // ignored.
            if(null == m_Client)
                return;

            if(!m_Client.Connected)
                return;

            Framework.Logger.Debug(LOGTAG + "OnDataReceived: socket = " + m_Client.Handle);

            try
            {
                /// State object for completing io-op. When data is complete, it will be stored in xmlData.
                CSocketPacket theSockId = (CSocketPacket)asyn.AsyncState;

                Int32 iRx = 0;
                /// End async receive, read incoming data.
                iRx = theSockId.thisSocket.EndReceive(asyn);

                // A zero-byte read means the server closed the link in an orderly way; no further
                // receive is started.
                if (iRx <= 0)
                {
                    OnConnectionClosedEvent();
                    return;
                }

                // The packet keeps one decoder across chunks, so a multi-byte UTF-8 character split
                // across two receives is carried over between them.
                Decoder  d = theSockId.decoder;
                Char[] chars = new Char[d.GetCharCount(theSockId.dataBuffer, 0, iRx)];
                Int32 charLen = d.GetChars(theSockId.dataBuffer, 0, iRx, chars, 0);
                theSockId.xmlData += new System.String(chars, 0, charLen);

                /// If the received data is complete, publish. Else again start async receive.
                
                //last char is '\0 or...here we know msg has been fully received
                if (0 == theSockId.xmlData[theSockId.xmlData.Length - 1])
                {
                    // One buffer can hold several messages, e.g. "<a/>\0<b/>\0" splits into
                    // "<a/>", "<b/>" and a trailing empty string, which the empty check drops.
                    String[] xmlStrArray = theSockId.xmlData.Split('\0');
                    for (int i = 0; i < xmlStrArray.Length; i++)
                    {
                        xmlStrArray[i] = xmlStrArray[i].Trim();
                        if (xmlStrArray[i].CompareTo(string.Empty) != 0)
                        {
                            MsgReceivedEventArgs msgReceivedEventArg = new MsgReceivedEventArgs(xmlStrArray[i]);
                            OnMsgReceivedEvent(msgReceivedEventArg);
                        }
                    }
                    //reset it so that...when new msg is being received it can start accumulating.
                    theSockId.xmlData = string.Empty;
                    /// Again start waiting for next data.
                    WaitForData();
                }
                else
                {
                    /// Need to accumulate the data. Again poll the socket for reception.
                    m_Client.BeginReceive(
                            theSockId.dataBuffer,
                            0,
                            theSockId.dataBuffer.Length,
                            SocketFlags.None,
                            pfnCallBack,
                            theSockId);
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (ObjectDisposedException objDisEx)
            {
                Framework.Logger.Debug(LOGTAG + "OnDataReceived: ERROR: " + objDisEx.Message, objDisEx);
                // A disposed socket is treated as an ordinary close.
                OnConnectionClosedEvent();
            }
            catch (SocketException sex)
            {
                Framework.Logger.Debug(LOGTAG + "OnDataReceived: ERROR: SocketErrorCode = " + sex.SocketErrorCode + ", ErrorCode = " + sex.ErrorCode + ", Error = " + sex.Message, sex);

                // A socket error during receive raises the forced-close event without closing the
                // socket here; the subscriber is left to decide.
                if (null != ConnectionForciblyClosedEvent)
                {
                    ConnectionForciblyClosedEvent(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                Framework.Logger.Debug(LOGTAG + "OnDataReceived: ERROR: " + ex.Message, ex);
                WaitForData();
            }
        }

        /// <summary>
        /// This sends xml doc to server. Xml doc is terminated by setting last byte to '\0'.
        /// </summary>
        /// <param name="message"></param>
        public bool SendMessage(Byte[] message)
        {
            try
            {
                //last char is '\0
                if (message.Length < 1)
                {
                    return false;
                }

                if (null == m_Client)
                {
                    return false;
                }

                // Every message sent ends in exactly one zero byte; one is appended only if the
                // caller left it off, e.g. 5 bytes become 6.
                if (message[message.Length - 1] != 0)
                {
                    Byte[] endMessage = new Byte[message.Length + 1];
                    Array.Copy(message, endMessage, message.Length);
                    endMessage[message.Length] = 0;
                    m_Client.Send(endMessage);
                }
                else
                    m_Client.Send(message);
            }
            catch (SocketException sex)
            {
                // Errors are logged with the receive method's name, then passed on to the caller.
                Framework.Logger.Debug(LOGTAG + "OnDataReceived: ERROR: " + sex.Message, sex);
                throw;
            }
            return true;
        }

        /// <summary>
        /// Message processor when entire msg is received..
        /// </summary>
        protected virtual void OnMsgReceivedEvent(MsgReceivedEventArgs e)
        {
            /** Event fire code - Start **/
            if (MsgReceivedEvent != null)
            {
                MsgReceivedEvent(this, e);
            }
            /** Event fire code - End  **/
        }

        protected virtual void OnConnectionClosedEvent()
        {
            Framework.Logger.Debug(LOGTAG + "OnConnectionClosedEvent Start.");

            // Closing twice raises the closed event only once, since Close sets m_Client to null.
            if (null == m_Client)
            {
                return;
            }
            // The socket is closed before subscribers are told, so they see IsConnected as false.
            Close();

            if (ConnectionClosedEvent != null)
            {
                ConnectionClosedEvent(this, new EventArgs());
            }
        }
    }
}
