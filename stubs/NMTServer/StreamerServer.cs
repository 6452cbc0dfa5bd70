// Stand-in for the remote noise monitoring server that the NMT streamer (NMTStreamer) sends to.
// It speaks the protocol as the streamer's ClientStreamer defines it, on the loopback address only:
// - GET /{instance}/terminal.xdpx with a 56-byte handshake (session id, protocol id, host id,
//   payload size, signature size): answered "200 OK" and the handshake echoed with both sizes 0.
//   This connection then carries the messages to the streamer.
// - POST /{instance}/terminal.xdpx with a 40-byte challenge naming the session: this connection
//   carries the streamer's messages, each a BasicHeader followed by its payload.
// - Keep-alive requests are answered with the same count, time sync requests with the entry and
//   this machine's UTC time (SYSTEMTIME order).
// - A setup inventory (service point 3, message 102: UInt16 count, then type and id of each setup the
//   streamer holds) that lacks the server's setup is answered with it (message 100: Int64 time begin,
//   Int64 time end, type, id, then the XML document).
// - Realtime levels (service point 1: Int64 ticks, then the level) are kept as they come, unanswered.
// - Data (service point 2) is committed (Int64 time begin, UInt16 state 1) under the report type:
//   a message under a report type id is one record whose payload begins with its begin ticks; any
//   other id is the report type + 30 and carries a record in segments (a 24-byte segment header,
//   high bit of the segment message id set, then numbered segments), committed once complete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NMTStreamer;

namespace NMTServer
{
    /// <summary>A record of noise data the server received in full.</summary>
    public class ReceivedReport
    {
        public EnmNoiseTypes Type;
        public long TimeBegin;
        public byte[] Payload;
        /// <summary>True when it came in segments (resend, on demand, large payloads, files).</summary>
        public bool Segmented;
    }

    public class StreamerServer : IDisposable
    {
        private const ushort CommitOK = 1;
        private const uint RealtimeServicePoint = 1;
        private const uint DataServicePoint = 2;
        private const uint ControlServicePoint = 0;
        private const uint SetupServicePoint = 3;

        private readonly string m_instanceName;
        private readonly TcpListener m_listener;
        private readonly object m_lock = new object();
        private readonly Dictionary<Guid, Session> m_sessions = new Dictionary<Guid, Session>();
        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private readonly List<ReceivedReport> m_reports = new List<ReceivedReport>();
        private Thread m_acceptThread;
        private volatile bool m_running;
        private int m_handshakes;
        private int m_connections;

        private class Session
        {
            public NetworkStream Get;
            public readonly object WriteLock = new object();
            public readonly Dictionary<ushort, Segmented> Open = new Dictionary<ushort, Segmented>();
        }

        private class Segmented
        {
            public EnmNoiseTypes Type;
            public long TimeBegin;
            public int Segments;
            public int Received;
            public MemoryStream Data = new MemoryStream();
        }

        /// <param name="port">TCP port on the loopback address; 0 takes a free one (see Port).</param>
        /// <param name="instanceName">The instance the streamer names in its request path.</param>
        public StreamerServer(int port, string instanceName)
        {
            m_instanceName = instanceName;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            EchoHandshake = true;
        }

        /// <summary>When false, the GET handshake is answered with another session id.</summary>
        public bool EchoHandshake { get; set; }

        /// <summary>The setting type of a terminal setup, as the streamer checks it.</summary>
        public static readonly Guid SetupType = new Guid("8f383ad6-4cc9-44da-a533-742b44d36ed0");

        /// <summary>The setup this server gives the streamers whose inventory lacks it (null: none).</summary>
        public Setting Setup { get; set; }

        public IPAddress Address { get { return ((IPEndPoint)m_listener.LocalEndpoint).Address; } }

        public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

        /// <summary>GET handshakes answered.</summary>
        public int Handshakes { get { lock (m_lock) return m_handshakes; } }

        /// <summary>POST connections accepted for a known session: streamers connected.</summary>
        public int Connections { get { lock (m_lock) return m_connections; } }

        public ReceivedReport[] Reports { get { lock (m_lock) return m_reports.ToArray(); } }

        public void Start()
        {
            m_listener.Start();
            m_running = true;
            m_acceptThread = new Thread(AcceptLoop);
            m_acceptThread.IsBackground = true;
            m_acceptThread.Name = "NMT server accept";
            m_acceptThread.Start();
        }

        /// <summary>Stops listening and drops every connection.</summary>
        public void Stop()
        {
            m_running = false;
            m_listener.Stop();
            lock (m_lock)
            {
                foreach (TcpClient c in m_clients)
                    c.Close();
                m_clients.Clear();
                m_sessions.Clear();
            }
            if (m_acceptThread != null)
                m_acceptThread.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (m_running)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (m_lock)
                    m_clients.Add(client);
                Thread t = new Thread(() => Serve(client));
                t.IsBackground = true;
                t.Name = "NMT server connection";
                t.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                string[] request = ReadHeaders(stream).Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                if (request.Length < 2 || request[1] != "/" + m_instanceName + "/terminal.xdpx")
                {
                    WriteAscii(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                    return;
                }
                if (request[0] == "GET")
                    ServeGet(stream);
                else if (request[0] == "POST")
                    ServePost(stream);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                client.Close();
                lock (m_lock)
                    m_clients.Remove(client);
            }
        }

        /// <summary>The request line and headers, up to the blank line.</summary>
        private static string ReadHeaders(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            while (!sb.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return data;
        }

        private static void WriteAscii(Stream stream, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            stream.Write(b, 0, b.Length);
        }

        private void ServeGet(NetworkStream stream)
        {
            byte[] handshake = ReadBytes(stream, 56);
            Guid sessionId = new Guid(Sub(handshake, 0, 16));
            byte[] reply = (byte[])handshake.Clone();
            if (!EchoHandshake)
                Array.Copy(Guid.NewGuid().ToByteArray(), 0, reply, 0, 16);
            Array.Clear(reply, 48, 8); // payload size and signature size 0
            Session session = new Session { Get = stream };
            lock (m_lock)
            {
                m_sessions[sessionId] = session;
                m_handshakes++;
            }
            lock (session.WriteLock)
            {
                WriteAscii(stream, "HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                stream.Write(reply, 0, reply.Length);
            }
            // The streamer sends nothing more here: wait until it closes the connection.
            while (stream.Read(new byte[256], 0, 256) > 0)
            {
            }
            lock (m_lock)
                m_sessions.Remove(sessionId);
        }

        private void ServePost(NetworkStream stream)
        {
            byte[] challenge = ReadBytes(stream, 40);
            Guid sessionId = new Guid(Sub(challenge, 0, 16));
            Session session;
            lock (m_lock)
            {
                if (!m_sessions.TryGetValue(sessionId, out session))
                    return;
                m_connections++;
            }
            while (m_running)
            {
                BasicHeader header = new BasicHeader(ReadBytes(stream, (int)BasicHeader.Size));
                byte[] payload = ReadBytes(stream, (int)header.PayloadSize);
                Handle(session, header.ServicePoint, header.Message, payload);
            }
        }

        private void Handle(Session session, uint servicePoint, uint idMessage, byte[] payload)
        {
            if (servicePoint == ControlServicePoint && idMessage == 4)
            {
                // keep-alive: the count comes back
                Send(session, ControlServicePoint, 5, payload);
            }
            else if (servicePoint == ControlServicePoint && idMessage == 2)
            {
                Send(session, ControlServicePoint, 3, TimeSyncResponse(payload));
            }
            else if (servicePoint == RealtimeServicePoint)
            {
                lock (m_lock)
                    m_reports.Add(new ReceivedReport { Type = (EnmNoiseTypes)idMessage, TimeBegin = BitConverter.ToInt64(payload, 0), Payload = payload });
            }
            else if (servicePoint == SetupServicePoint && idMessage == 102)
            {
                Setting setup = Setup;
                if (setup != null && !Inventory(payload).Contains(setup.Id))
                    Send(session, SetupServicePoint, 100, SetupMessage(setup));
            }
            else if (servicePoint == DataServicePoint && idMessage != (uint)EnmNoiseTypes.RESEND_COMPLETE)
            {
                if (Enum.IsDefined(typeof(EnmNoiseTypes), (int)idMessage))
                    Received(session, new ReceivedReport { Type = (EnmNoiseTypes)idMessage, TimeBegin = BitConverter.ToInt64(payload, 0), Payload = payload });
                else
                    ReceivedSegment(session, (EnmNoiseTypes)(idMessage - 30), payload);
            }
        }

        private void ReceivedSegment(Session session, EnmNoiseTypes type, byte[] payload)
        {
            ushort id = BitConverter.ToUInt16(payload, 0);
            Segmented s;
            if ((id & 0x8000) != 0)
            {
                s = new Segmented { Type = type, Segments = BitConverter.ToUInt16(payload, 2), TimeBegin = BitConverter.ToInt64(payload, 4) };
                session.Open[(ushort)(id & 0x7FFF)] = s;
            }
            else
            {
                if (!session.Open.TryGetValue(id, out s))
                    return;
                s.Data.Write(payload, 4, payload.Length - 4);
                s.Received++;
            }
            if (s.Received == s.Segments)
            {
                session.Open.Remove((ushort)(id & 0x7FFF));
                Received(session, new ReceivedReport { Type = s.Type, TimeBegin = s.TimeBegin, Payload = s.Data.ToArray(), Segmented = true });
            }
        }

        private void Received(Session session, ReceivedReport report)
        {
            lock (m_lock)
                m_reports.Add(report);
            byte[] commit = new byte[10];
            Array.Copy(BitConverter.GetBytes(report.TimeBegin), 0, commit, 0, 8);
            Array.Copy(BitConverter.GetBytes(CommitOK), 0, commit, 8, 2);
            Send(session, DataServicePoint, (uint)report.Type, commit);
        }

        /// <summary>The setup ids of an inventory: UInt16 count, then a 16-byte type and a 16-byte id each.</summary>
        private static List<Guid> Inventory(byte[] payload)
        {
            List<Guid> ids = new List<Guid>();
            for (int i = 0, count = BitConverter.ToUInt16(payload, 0); i < count; i++)
                ids.Add(new Guid(Sub(payload, 2 + 32 * i + 16, 16)));
            return ids;
        }

        private static byte[] SetupMessage(Setting setup)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(setup.TimeBegin);
                w.Write(setup.TimeEnd);
                w.Write(setup.Type.ToByteArray());
                w.Write(setup.Id.ToByteArray());
                w.Write(setup.Document);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>UInt32 entry of the request, then UTC now as eight UInt16 in SYSTEMTIME order.</summary>
        private static byte[] TimeSyncResponse(byte[] request)
        {
            DateTime now = DateTime.UtcNow;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(BitConverter.ToUInt32(request, 0));
                w.Write((ushort)now.Year);
                w.Write((ushort)now.Month);
                w.Write((ushort)now.DayOfWeek);
                w.Write((ushort)now.Day);
                w.Write((ushort)now.Hour);
                w.Write((ushort)now.Minute);
                w.Write((ushort)now.Second);
                w.Write((ushort)now.Millisecond);
                w.Flush();
                return ms.ToArray();
            }
        }

        private static void Send(Session session, uint servicePoint, uint idMessage, byte[] payload)
        {
            byte[] message = new StreamerMessage(servicePoint, idMessage, payload, MessagePriority.Normal).ToByteArray();
            lock (session.WriteLock)
                session.Get.Write(message, 0, message.Length);
        }

        private static byte[] Sub(byte[] data, int offset, int count)
        {
            byte[] b = new byte[count];
            Array.Copy(data, offset, b, 0, count);
            return b;
        }
    }
}
