// Stand-in for the CS1K REST call-control service that RestProvider drives the user's desk
// phone through (XML over HTTP, call events by long polling). It serves only what RestProvider.cs
// and RestAdapter.cs send and parse: the line query, the long-polled connection list with its
// ETag, the parties of a session, make call, answer / hold / retrieve / disconnect / redirect /
// generate_dtmf on a connection, and the line's forwards. Lines, sessions and forwards live in
// memory; a call to a number that is not a line here alerts and is answered after AnswerDelayMs.
namespace RestServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;

    public class Cs1kRestServer : IDisposable
    {
        private readonly object sync = new object();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Line> linesById = new Dictionary<string, Line>();
        private readonly Dictionary<string, Session> sessionsById = new Dictionary<string, Session>();
        private readonly List<Timer> answerTimers = new List<Timer>();
        private Thread acceptThread;
        private int nextId = 1;

        public Cs1kRestServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            AnswerDelayMs = 1000;
            PollHoldMs = 20000;
        }

        /// <summary>Start of every href handed out; the client uses hrefs as given.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>How long a called number that is not a line here alerts before it answers.</summary>
        public int AnswerDelayMs { get; set; }

        /// <summary>How long a poll whose If-None-Match is current is held before 304.</summary>
        public int PollHoldMs { get; set; }

        public void Start()
        {
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "Cs1kRestServer" };
            acceptThread.Start();
        }

        public void Stop()
        {
            lock (sync)
            {
                foreach (Timer t in answerTimers)
                {
                    t.Dispose();
                }
                answerTimers.Clear();
                Monitor.PulseAll(sync);
            }
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Provisions a line (fully monitored) for the given number, with or without "tel:".</summary>
        public void AddLine(string number)
        {
            lock (sync)
            {
                Line line = new Line { Id = NewId(), Number = Normalize(number) };
                linesById.Add(line.Id, line);
            }
        }

        /// <summary>Starts a call from <paramref name="from"/> to the line; returns the line's alerting connection href.</summary>
        public string RingLine(string lineNumber, string from)
        {
            lock (sync)
            {
                Line line = FindLine(lineNumber);
                if (line == null)
                {
                    throw new ArgumentException("no such line: " + lineNumber);
                }
                Session s = NewSession();
                s.Originator = NewConnection(s, Normalize(from), "connecting");
                Connection c = NewConnection(s, line.Number, "alerting");
                Touch(s);
                return c.Href;
            }
        }

        /// <summary>The DTMF digits received on a connection, in order.</summary>
        public string GetDigits(string connectionHref)
        {
            lock (sync)
            {
                Connection c = sessionsById.Values.SelectMany(s => s.Connections).FirstOrDefault(x => x.Href == connectionHref);
                return c == null ? null : c.Digits.ToString();
            }
        }

        /// <summary>The numbers of the active parties in the session of a connection.</summary>
        public string[] GetParties(string connectionHref)
        {
            lock (sync)
            {
                Connection c = sessionsById.Values.SelectMany(s => s.Connections).FirstOrDefault(x => x.Href == connectionHref);
                return c == null ? new string[0] : c.Session.Connections.Where(x => x.Active).Select(x => x.Number).ToArray();
            }
        }

        /// <summary>The number the line is forwarded to, or null.</summary>
        public string GetForward(string lineNumber)
        {
            lock (sync)
            {
                Line line = FindLine(lineNumber);
                return line == null ? null : line.ForwardTarget;
            }
        }

        private void AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Long polls block, so every request gets its own thread.
                new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string method = ctx.Request.HttpMethod;
                string[] seg = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');

                if (seg.Length < 2 || seg[0] != "rest")
                {
                    Reply(ctx, 404, null);
                }
                else if (method == "GET" && seg.Length == 2 && seg[1] == "endpoints")
                {
                    QueryEndpoint(ctx, ctx.Request.QueryString["endpoint-uri"]);
                }
                else if (method == "GET" && seg.Length == 4 && seg[1] == "mailbox" && seg[3] == "connections")
                {
                    Poll(ctx, seg[2], ctx.Request.Headers["If-None-Match"]);
                }
                else if (method == "POST" && seg.Length == 2 && seg[1] == "sessions")
                {
                    MakeCall(ctx, body);
                }
                else if (method == "GET" && seg.Length == 4 && seg[1] == "sessions" && seg[3] == "connections")
                {
                    SessionConnections(ctx, seg[2]);
                }
                else if (method == "POST" && seg.Length == 6 && seg[1] == "sessions" && seg[3] == "connections")
                {
                    ConnectionAction(ctx, seg[2], seg[4], seg[5], ctx.Request.QueryString["digits"], body);
                }
                else if (seg.Length == 4 && seg[1] == "endpoints" && seg[3] == "forwards" && (method == "GET" || method == "POST"))
                {
                    Forwards(ctx, seg[2], method, body);
                }
                else if (method == "DELETE" && seg.Length == 5 && seg[1] == "endpoints" && seg[3] == "forwards")
                {
                    CancelForward(ctx, seg[2], seg[4]);
                }
                else
                {
                    Reply(ctx, 404, null);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cs1kRestServer: " + e.Message);
                try
                {
                    Reply(ctx, 500, null);
                }
                catch (Exception)
                {
                    // the client has gone (an aborted long poll)
                }
            }
        }

        private void QueryEndpoint(HttpListenerContext ctx, string endpointUri)
        {
            XElement xml = null;
            lock (sync)
            {
                Line line = endpointUri == null ? null : FindLine(endpointUri);
                if (line != null)
                {
                    string href = BaseUrl + "/rest/endpoints/" + line.Id;
                    xml = new XElement("endpoints",
                        new XElement("endpoint", new XAttribute("href", href),
                            new XElement("endpoint-uri", "tel:" + line.Number),
                            new XElement("connections", new XAttribute("href", BaseUrl + "/rest/mailbox/" + line.Id + "/connections")),
                            new XElement("forwards", new XAttribute("href", href + "/forwards")),
                            new XElement("monitoring-state", new XAttribute("type", "incoming"), "monitored"),
                            new XElement("monitoring-state", new XAttribute("type", "outgoing"), "monitored")));
                }
            }
            Reply(ctx, xml == null ? 404 : 200, xml);
        }

        /// <summary>
        /// The line's connections. A poll whose If-None-Match names the current version is held
        /// until something changes or PollHoldMs passes (then 304); an unknown line is 410.
        /// </summary>
        private void Poll(HttpListenerContext ctx, string lineId, string ifNoneMatch)
        {
            XElement xml;
            string etag;
            int status = 200;
            lock (sync)
            {
                Line line;
                if (!linesById.TryGetValue(lineId, out line))
                {
                    Reply(ctx, 410, null);
                    return;
                }
                DateTime until = DateTime.Now.AddMilliseconds(PollHoldMs);
                while (ifNoneMatch == line.ETag && listener.IsListening)
                {
                    TimeSpan left = until - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        status = 304;
                        break;
                    }
                    Monitor.Wait(sync, left);
                }
                etag = line.ETag;
                xml = new XElement("connections", line.Connections.Select(ConnectionXml));
            }
            ctx.Response.Headers["ETag"] = etag;
            Reply(ctx, status, status == 304 ? null : xml);
        }

        private void MakeCall(HttpListenerContext ctx, string body)
        {
            List<string> uris = XElement.Parse(body).Element("endpoints").Elements("endpoint")
                .Select(e => Normalize(e.Element("endpoint-uri").Value)).ToList();
            XElement xml = null;
            string location = null;
            lock (sync)
            {
                // A called number without digits can't be routed.
                Line line = uris.Count == 2 && uris[1].Length > 0 ? FindLine(uris[0]) : null;
                if (line != null)
                {
                    Session s = NewSession();
                    s.Originator = NewConnection(s, line.Number, "connecting");
                    Connection far = NewConnection(s, uris[1], "alerting");
                    AnswerLaterIfNotALine(far);
                    Touch(s);
                    location = s.Href;
                    xml = new XElement("session", new XAttribute("href", s.Href),
                        new XElement("originator", ConnectionXml(s.Originator)),
                        new XElement("connections", new XAttribute("href", s.Href + "/connections")));
                }
            }
            if (location != null)
            {
                ctx.Response.Headers["Location"] = location;
            }
            Reply(ctx, xml == null ? 404 : 201, xml);
        }

        private void SessionConnections(HttpListenerContext ctx, string sessionId)
        {
            XElement xml = null;
            lock (sync)
            {
                Session s;
                if (sessionsById.TryGetValue(sessionId, out s))
                {
                    xml = new XElement("connections", s.Connections.Select(ConnectionXml));
                }
            }
            Reply(ctx, xml == null ? 404 : 200, xml);
        }

        /// <summary>An action allowed only in the state it belongs to; anything else is 409.</summary>
        private void ConnectionAction(HttpListenerContext ctx, string sessionId, string connectionId, string action, string digits, string body)
        {
            int status = 200;
            XElement xml = null;
            lock (sync)
            {
                Session s;
                Connection c = null;
                if (sessionsById.TryGetValue(sessionId, out s))
                {
                    c = s.Connections.FirstOrDefault(x => x.Id == connectionId);
                }
                if (c == null)
                {
                    Reply(ctx, 404, null);
                    return;
                }
                switch (action)
                {
                    case "answer":
                        if (c.State != "alerting") { status = 409; break; }
                        Answer(c);
                        break;
                    case "hold":
                        if (c.State != "connected") { status = 409; break; }
                        c.State = "held";
                        break;
                    case "retrieve":
                        if (c.State != "held") { status = 409; break; }
                        c.State = "connected";
                        break;
                    case "disconnect":
                        if (!c.Active) { status = 409; break; }
                        foreach (Connection x in s.Connections.Where(x => x.Active))
                        {
                            x.State = "disconnected";
                        }
                        break;
                    case "redirect":
                        if (c.State != "alerting") { status = 409; break; }
                        c.State = "redirected";
                        AnswerLaterIfNotALine(NewConnection(s, Normalize(XElement.Parse(body).Element("endpoint-uri").Value), "alerting"));
                        break;
                    case "generate_dtmf":
                        if (c.State != "connected" || string.IsNullOrEmpty(digits)) { status = 409; break; }
                        c.Digits.Append(digits);
                        break;
                    default:
                        status = 404;
                        break;
                }
                if (status == 200)
                {
                    Touch(s);
                    xml = ConnectionXml(c);
                }
            }
            Reply(ctx, status, xml);
        }

        private void Forwards(HttpListenerContext ctx, string lineId, string method, string body)
        {
            int status = 200;
            XElement xml;
            string location = null;
            lock (sync)
            {
                Line line;
                if (!linesById.TryGetValue(lineId, out line))
                {
                    Reply(ctx, 404, null);
                    return;
                }
                if (method == "POST")
                {
                    line.ForwardTarget = Normalize(XElement.Parse(body).Element("endpoint").Element("endpoint-uri").Value);
                    line.ForwardId = NewId();
                    status = 201;
                    location = ForwardHref(line);
                    xml = ForwardXml(line);
                }
                else
                {
                    xml = new XElement("forwards", line.ForwardTarget == null ? null : ForwardXml(line));
                }
            }
            if (location != null)
            {
                ctx.Response.Headers["Location"] = location;
            }
            Reply(ctx, status, xml);
        }

        private void CancelForward(HttpListenerContext ctx, string lineId, string forwardId)
        {
            int status = 404;
            lock (sync)
            {
                Line line;
                if (linesById.TryGetValue(lineId, out line) && line.ForwardId == forwardId)
                {
                    line.ForwardTarget = null;
                    line.ForwardId = null;
                    status = 204;
                }
            }
            Reply(ctx, status, null);
        }

        private XElement ForwardXml(Line line)
        {
            return new XElement("forward", new XAttribute("href", ForwardHref(line)),
                new XElement("endpoint", new XElement("endpoint-uri", "tel:" + line.ForwardTarget)));
        }

        private string ForwardHref(Line line)
        {
            return BaseUrl + "/rest/endpoints/" + line.Id + "/forwards/" + line.ForwardId;
        }

        private XElement ConnectionXml(Connection c)
        {
            Session s = c.Session;
            XElement xml = new XElement("connection", new XAttribute("href", c.Href),
                new XElement("endpoint", new XElement("endpoint-uri", "tel:" + c.Number)),
                new XElement("state", c.State),
                new XElement("active", c.Active ? "true" : "false"),
                new XElement("session", new XAttribute("href", s.Href),
                    new XElement("originator",
                        new XElement("connection", new XAttribute("href", s.Originator.Href),
                            new XElement("endpoint", new XElement("endpoint-uri", "tel:" + s.Originator.Number)))),
                    new XElement("connections", new XAttribute("href", s.Href + "/connections"))));
            foreach (string rel in LinksFor(c.State))
            {
                xml.Add(new XElement("link", new XAttribute("rel", rel), new XAttribute("href", c.Href + "/" + rel)));
            }
            return xml;
        }

        private static string[] LinksFor(string state)
        {
            switch (state)
            {
                case "alerting": return new[] { "answer", "redirect", "disconnect" };
                case "connecting": return new[] { "disconnect" };
                case "connected": return new[] { "hold", "disconnect", "generate_dtmf" };
                case "held": return new[] { "retrieve", "disconnect" };
                default: return new string[0];
            }
        }

        /// <summary>The answering party and every party still connecting in its session are connected.</summary>
        private void Answer(Connection c)
        {
            c.State = "connected";
            foreach (Connection x in c.Session.Connections.Where(x => x.State == "connecting"))
            {
                x.State = "connected";
            }
        }

        /// <summary>A number that is not a line here is a far end that answers after AnswerDelayMs.</summary>
        private void AnswerLaterIfNotALine(Connection far)
        {
            if (FindLine(far.Number) != null)
            {
                return;
            }
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (sync)
                {
                    answerTimers.Remove(timer);
                    timer.Dispose();
                    if (far.State == "alerting")
                    {
                        Answer(far);
                        Touch(far.Session);
                    }
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            answerTimers.Add(timer);
            timer.Change(AnswerDelayMs, Timeout.Infinite);
        }

        private Session NewSession()
        {
            Session s = new Session { Id = NewId() };
            s.Href = BaseUrl + "/rest/sessions/" + s.Id;
            sessionsById.Add(s.Id, s);
            return s;
        }

        /// <summary>A new party; on a line, the line's ended connections are dropped from its list.</summary>
        private Connection NewConnection(Session s, string number, string state)
        {
            Connection c = new Connection { Id = NewId(), Session = s, Number = number, State = state };
            c.Href = s.Href + "/connections/" + c.Id;
            s.Connections.Add(c);
            Line line = FindLine(number);
            if (line != null)
            {
                line.Connections.RemoveAll(x => !x.Active);
                line.Connections.Add(c);
            }
            return c;
        }

        /// <summary>Every line in the session has changed: new ETag, and held polls are released.</summary>
        private void Touch(Session s)
        {
            foreach (Connection c in s.Connections)
            {
                Line line = FindLine(c.Number);
                if (line != null && line.Connections.Contains(c))
                {
                    line.Version++;
                }
            }
            Monitor.PulseAll(sync);
        }

        private Line FindLine(string number)
        {
            string n = Normalize(number);
            return linesById.Values.FirstOrDefault(l => l.Number == n);
        }

        private static string Normalize(string number)
        {
            number = number.Trim();
            return number.StartsWith("tel:") ? number.Substring(4) : number;
        }

        private string NewId()
        {
            return (nextId++).ToString();
        }

        private static void Reply(HttpListenerContext ctx, int status, XElement xml)
        {
            ctx.Response.StatusCode = status;
            byte[] data = xml == null ? new byte[0] : Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting));
            if (xml != null)
            {
                ctx.Response.ContentType = "application/xml";
            }
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        private class Line
        {
            public string Id;
            public string Number;
            public int Version;
            public string ForwardTarget;
            public string ForwardId;
            public readonly List<Connection> Connections = new List<Connection>();

            public string ETag
            {
                get { return "\"" + Id + "-" + Version + "\""; }
            }
        }

        private class Session
        {
            public string Id;
            public string Href;
            public Connection Originator;
            public readonly List<Connection> Connections = new List<Connection>();
        }

        private class Connection
        {
            public string Id;
            public string Href;
            public Session Session;
            public string Number;
            public string State;
            public readonly StringBuilder Digits = new StringBuilder();

            public bool Active
            {
                get { return State != "disconnected" && State != "redirected"; }
            }
        }
    }
}
