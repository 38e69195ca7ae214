// Part of the stand-in for the IP Office server (see IpoServer.cs): one accepted TCP connection.
// It reads an HTTP request (request line, headers, a body of Content-Length bytes), answers it in
// HTTP/1.0 without Content-Length (a photo with it) and closes, as the server answers the
// adapter; or, on a WebSocket upgrade, takes the connection over as the event channel (RFC 6455
// frames: unmasked text frames out, masked frames in, close and ping answered).
namespace IPOfficeServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;

    public class HttpConnection
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private readonly TcpClient tcp;
        private readonly Stream stream;
        private readonly object sendLock = new object();

        public HttpConnection(TcpClient tcp)
        {
            this.tcp = tcp;
            stream = tcp.GetStream();
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string Method { get; private set; }

        /// <summary>Path without the query, trimmed ("%20" from a trailing blank included).</summary>
        public string Path { get; private set; }

        public string Query { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public string Body { get; private set; }

        public bool IsWebSocketRequest
        {
            get
            {
                string upgrade;
                return Headers.TryGetValue("Upgrade", out upgrade) && upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Reads the request; false when the peer sent none.</summary>
        public bool ReadRequest()
        {
            string requestLine = ReadLine();
            if (string.IsNullOrEmpty(requestLine))
            {
                return false;
            }
            string[] parts = requestLine.Split(' ');
            Method = parts[0];
            string target = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "/";
            int question = target.IndexOf('?');
            Path = (question < 0 ? target : target.Substring(0, question)).Trim().TrimEnd('/');
            Query = question < 0 ? string.Empty : target.Substring(question + 1);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine()))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string length;
            // Only Content-Length marks out a body here. A chunked request body
            // (Transfer-Encoding) is left unread, whereas an HTTP/1.1 server decodes it.
            int contentLength = Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0;
            byte[] body = new byte[contentLength];
            int read = 0;
            while (read < contentLength)
            {
                int n = stream.Read(body, read, contentLength - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            Body = Encoding.UTF8.GetString(body, 0, read);
            return true;
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>The value of the query parameter, or null.</summary>
        public string QueryValue(string name)
        {
            string pair = Query.Split('&').FirstOrDefault(p => p.StartsWith(name + "=", StringComparison.Ordinal));
            return pair == null ? null : pair.Substring(name.Length + 1);
        }

        /// <summary>Answers and closes: the body, if any, ends with the connection.</summary>
        public void Respond(int status, string reason, string body)
        {
            Respond(status, reason, string.IsNullOrEmpty(body) ? null : "application/xml; charset=utf-8", Encoding.UTF8.GetBytes(body ?? string.Empty), false);
        }

        /// <summary>Answers with the bytes of that type and closes; with their Content-Length when asked (a photo).</summary>
        public void Respond(int status, string reason, string contentType, byte[] body, bool withLength)
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.0 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            if (contentType != null)
            {
                head.Append("Content-Type: ").Append(contentType).Append("\r\n");
            }
            if (withLength)
            {
                head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            }
            head.Append("Connection: close\r\n\r\n");
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(head.ToString()).Concat(body).ToArray();
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
            catch (IOException)
            {
            }
            Close();
        }

        public void AcceptWebSocket()
        {
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                // Neither Sec-WebSocket-Version nor the presence of the key is checked here,
                // whereas RFC 6455 has a server refuse such a handshake.
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(Header("Sec-WebSocket-Key") + WebSocketGuid)));
            }
            string response = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(response);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends one text message; false when the channel is gone.</summary>
        public bool SendText(string text)
        {
            return SendFrame(0x1, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Reads the next text message; null once the client closes or the channel breaks.</summary>
        public string ReceiveText()
        {
            try
            {
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    int first = stream.ReadByte();
                    int second = stream.ReadByte();
                    if (first < 0 || second < 0)
                    {
                        return null;
                    }
                    // Only close, ping and pong are told apart here. Text, binary, continuation
                    // and unknown opcodes all go into the message, whereas RFC 6455 fails the
                    // connection on an unknown opcode.
                    int opcode = first & 0x0F;
                    long length = second & 0x7F;
                    if (length == 126)
                    {
                        byte[] extended = ReadExact(2);
                        length = (extended[0] << 8) | extended[1];
                    }
                    else if (length == 127)
                    {
                        byte[] extended = ReadExact(8);
                        length = 0;
                        foreach (byte b in extended)
                        {
                            length = (length << 8) | b;
                        }
                    }
                    // Unmasked client frames are read as they are here, whereas RFC 6455 has a
                    // server close the connection on them.
                    byte[] mask = (second & 0x80) != 0 ? ReadExact(4) : null;
                    byte[] payload = ReadExact((int)length);
                    for (int i = 0; mask != null && i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }
                    if (opcode == 0x8)
                    {
                        SendFrame(0x8, new byte[0]);
                        Close();
                        return null;
                    }
                    if (opcode == 0x9)
                    {
                        SendFrame(0xA, payload);
                        continue;
                    }
                    if (opcode == 0xA)
                    {
                        continue;
                    }
                    message.Write(payload, 0, payload.Length);
                    if ((first & 0x80) != 0)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        /// <summary>Ends the event channel with a close frame.</summary>
        public void CloseWebSocket()
        {
            SendFrame(0x8, new byte[0]);
            Close();
        }

        public void Close()
        {
            try
            {
                tcp.Close();
            }
            catch (Exception)
            {
            }
        }

        private bool SendFrame(int opcode, byte[] payload)
        {
            MemoryStream frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= 0xFFFF)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                for (int shift = 56; shift >= 0; shift -= 8)
                {
                    frame.WriteByte((byte)((long)payload.Length >> shift));
                }
            }
            frame.Write(payload, 0, payload.Length);
            lock (sendLock)
            {
                try
                {
                    byte[] bytes = frame.ToArray();
                    stream.Write(bytes, 0, bytes.Length);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        private byte[] ReadExact(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("The connection ended inside a frame");
                }
                read += n;
            }
            return buffer;
        }

        private string ReadLine()
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }
}
