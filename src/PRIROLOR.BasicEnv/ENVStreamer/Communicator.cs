/*
 * Carries framed messages between this process and one peer, and runs queued adapter transfers on
 * worker threads. Start must come first: it wires the stream, starts the workers and the reader,
 * then swaps endpoint IDs. Incoming frames flow from ReadMessages to OnMessage, which completes a
 * waiting GetResponse, acts on link control messages, or passes the message to subscribed
 * receivers. Threads share one stream for writing under writeLock, and every failure path ends in
 * the private Disconnect, whose teardown runs at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    /// <summary>
    /// The connection to one remote peer over a connected socket. Each message goes on the wire as
    /// its length (4 bytes) followed by Message.ToBytes(). A reader thread hands incoming messages
    /// to the subscribed receivers, or to the GetResponse call waiting for them; queued adapters are
    /// sent by MaxRunningTransfers TransferWorkers.
    /// </summary>
    public class Communicator : ICommunicator
    {
        #region Fields

        /// <summary>
        /// Start waits this long for the peer's LINK_NEGOTIATE carrying its endpoint ID.
        /// </summary>
        private const int NegotiateTimeout = 5000;

        private Socket socket;
        private NetworkStream stream;
        private Thread reader;
        /// <summary>
        /// writeLock keeps the length prefix and body of one frame together when several threads
        /// write; stateLock only guards the connected/closing check in Disconnect.
        /// </summary>
        private object writeLock = new object();
        private object stateLock = new object();
        private bool connected;
        private bool closing;

        private Guid localEndpointID = Guid.NewGuid();
        private Guid remoteEndpointID;
        /// <summary>
        /// remoteIDSet is only reported through Info; remoteIDReceived is what releases the wait in
        /// Start.
        /// </summary>
        private bool remoteIDSet;
        private ManualResetEvent remoteIDReceived = new ManualResetEvent(false);
        private IPEndPoint remoteEndpoint;
        private string localEndpoint;

        private Dictionary<ushort, List<IDataReceiver>> receivers = new Dictionary<ushort, List<IDataReceiver>>();
        /// <summary>
        /// Keyed by the ID GetResponse assigned; an entry exists from before the send until
        /// GetResponse returns or throws.
        /// </summary>
        private Dictionary<short, PendingResponse> pendingResponses = new Dictionary<short, PendingResponse>();
        /// <summary>
        /// Changed only under the pendingResponses lock.
        /// </summary>
        private short lastMessageID;

        // The incoming message the reader thread is handing to the receivers.
        private Message currentMessage;
        /// <summary>
        /// Names the receiver and message type being handled now, for Info.
        /// </summary>
        private string internalOnMessage = string.Empty;

        private List<TransferWorker> workers = new List<TransferWorker>();
        /// <summary>
        /// Start creates one TransferWorker per slot; there is no setter.
        /// </summary>
        private int maxRunningTransfers = 2;

        private ulong totalBytesSent;
        private ulong totalBytesReceived;

        /// <summary>
        /// Response stays null when Disconnect wakes the waiter, which GetResponse turns into an
        /// IOException.
        /// </summary>
        private class PendingResponse
        {
            public ManualResetEvent Received = new ManualResetEvent(false);
            public Message Response;
        }

        #endregion

        #region Events

        public event DisconnectedHandler Disconnected;
        public event TransferStartedHandler TransferStarted;
        public event TransferCompleteHandler TransferComplete;

        #endregion

        #region Connection

        /// <summary>
        /// Starts the reader and the transfer workers, then exchanges endpoint IDs with the peer.
        /// When the peer's ID does not come within NegotiateTimeout the connection is closed, so
        /// IsConnected tells the caller whether the link is up.
        /// </summary>
        public void Start(Socket sock)
        {
            socket = sock;
            socket.NoDelay = true;
            // Passing true lets the stream own the socket, so closing the stream in Disconnect
            // also closes the socket.
            stream = new NetworkStream(sock, true);
            remoteEndpoint = (IPEndPoint)sock.RemoteEndPoint;
            localEndpoint = sock.LocalEndPoint.ToString();
            connected = true;

            for (int i = 0; i < maxRunningTransfers; i++)
            {
                TransferWorker worker = new TransferWorker(this);
                worker.TransferStarted += OnTransferStarted;
                worker.TransferCompleted += OnTransferComplete;
                workers.Add(worker);
                worker.Start();
            }

            // The reader runs before LINK_NEGOTIATE is sent, so the peer's own LINK_NEGOTIATE can
            // be read and set remoteIDReceived while Start waits below.
            reader = new Thread(ReadMessages);
            reader.Name = "Communicator Reader";
            reader.IsBackground = true;
            reader.Start();

            WriteMessage(new Message() { MessageType = MessageTypes.LINK_NEGOTIATE, Data = localEndpointID.ToByteArray() });

            if (!remoteIDReceived.WaitOne(NegotiateTimeout))
            {
                Disconnect(DisconnectReason.Unknown, false);
            }
        }

        /// <summary>
        /// Tells the peer, then closes the connection.
        /// </summary>
        public void Disconnect()
        {
            Disconnect(DisconnectReason.Disconnected, true);
        }

        /// <summary>
        /// Closes the socket once, stops the workers and wakes every GetResponse still waiting.
        /// The workers are stopped on a pool thread, because a worker may be the caller.
        /// </summary>
        private void Disconnect(DisconnectReason reason, bool notifyPeer)
        {
            lock (stateLock)
            {
                // Only the first caller gets past here; later calls, including ones raised by the
                // teardown itself, return at once.
                if (!connected || closing)
                {
                    return;
                }
                closing = true;
            }
            if (notifyPeer)
            {
                try
                {
                    // If this write fails, WriteMessage calls Disconnect again, which returns
                    // because closing is set, and the rethrown exception is swallowed here.
                    WriteMessage(new Message() { MessageType = MessageTypes.DISCONNECT });
                }
                catch (Exception) { }
            }
            connected = false;

            try
            {
                stream.Close();
            }
            catch (Exception) { }

            TransferWorker[] stopping = workers.ToArray();
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                foreach (TransferWorker worker in stopping)
                {
                    worker.Stop();
                    worker.Clear();
                }
            });

            // Waiters wake with Response still null.
            lock (pendingResponses)
            {
                foreach (PendingResponse pending in pendingResponses.Values)
                {
                    pending.Received.Set();
                }
            }

            if (Disconnected != null)
            {
                Disconnected(this, reason);
            }
        }

        public bool IsConnected
        {
            get { return connected; }
        }

        public IPEndPoint RemoteEndpoint
        {
            get { return remoteEndpoint; }
        }

        public Guid LocalEndpointID
        {
            get { return localEndpointID; }
            set { localEndpointID = value; }
        }

        public Guid RemoteEndpointID
        {
            get { return remoteEndpointID; }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Writes one framed message. A reply written by a receiver while the reader thread hands
        /// it a message, and not marked as a response, answers that message.
        /// </summary>
        public void WriteMessage(Message m)
        {
            // Example: the reader hands a message with MessageID 7 to a receiver, which writes a
            // reply with ResponseID -1; the reply goes out with ResponseID 7, so the peer's
            // GetResponse gets it.
            if (m.ResponseID == -1 && currentMessage != null && Thread.CurrentThread == reader)
            {
                m.ResponseID = currentMessage.MessageID;
            }

            byte[] data = m.ToBytes();
            // The prefix is four bytes in this machine's byte order; a 20-byte body puts 24 bytes
            // on the wire and adds 24 to totalBytesSent.
            byte[] length = BitConverter.GetBytes(data.Length);

            lock (writeLock)
            {
                try
                {
                    stream.Write(length, 0, length.Length);
                    stream.Write(data, 0, data.Length);
                    totalBytesSent += (ulong)(length.Length + data.Length);
                }
                catch (Exception)
                {
                    // The connection is torn down first, then the caller still sees the write
                    // error.
                    Disconnect(DisconnectReason.WriteError, false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends the message under a new message ID and waits for the message whose ResponseID is
        /// that ID.
        /// </summary>
        public Message GetResponse(Message to, int millisecondTimeout)
        {
            PendingResponse pending = new PendingResponse();
            short id;

            lock (pendingResponses)
            {
                // IDs run 1 to 32767 and then wrap to 1, so they are never 0 or negative and never
                // clash with -1. Example: after 32767 the next ID is 1.
                lastMessageID = (short)(lastMessageID == short.MaxValue ? 1 : lastMessageID + 1);
                id = lastMessageID;
                to.MessageID = id;
                // Registered before the write so a reply that arrives at once still finds its
                // entry.
                pendingResponses[id] = pending;
            }

            try
            {
                WriteMessage(to);

                if (!pending.Received.WaitOne(millisecondTimeout))
                {
                    throw new TimeoutException(string.Format("No response to message {0} (type {1}) within {2} ms", id, to.MessageType, millisecondTimeout));
                }
                if (pending.Response == null)
                {
                    throw new IOException("Disconnected while waiting for a response");
                }
                return pending.Response;
            }
            finally
            {
                // Removes the entry after success, timeout or error; when OnMessage already
                // removed it, Remove on a missing key does nothing.
                lock (pendingResponses)
                {
                    pendingResponses.Remove(id);
                }
            }
        }

        public void Subscribe(ushort messageType, IDataReceiver receiver)
        {
            lock (receivers)
            {
                List<IDataReceiver> list;
                if (!receivers.TryGetValue(messageType, out list))
                {
                    list = new List<IDataReceiver>();
                    receivers.Add(messageType, list);
                }
                // A receiver is added once per type, however often it subscribes.
                if (!list.Contains(receiver))
                {
                    list.Add(receiver);
                }
            }
        }

        public void Subscribe(IDataReceiver receiver)
        {
            foreach (ushort messageType in receiver.Types)
            {
                Subscribe(messageType, receiver);
            }
        }

        /// <summary>
        /// Reads until the peer closes the connection or a read fails.
        /// </summary>
        private void ReadMessages()
        {
            try
            {
                while (connected)
                {
                    byte[] length = ReadBytes(4);
                    // A null length means the peer closed before the prefix; the body is then
                    // skipped and both cases end in the same Disconnect.
                    byte[] data = length == null ? null : ReadBytes(BitConverter.ToInt32(length, 0));
                    if (data == null)
                    {
                        Disconnect(DisconnectReason.Disconnected, false);
                        return;
                    }
                    totalBytesReceived += (ulong)(length.Length + data.Length);
                    OnMessage(new Message(data));
                }
            }
            catch (Exception)
            {
                // Any failure while reading or handling a message, including a stream closed by
                // Disconnect, ends the reader here.
                Disconnect(DisconnectReason.ReadError, false);
            }
        }

        /// <summary>
        /// Reads exactly count bytes; null when the peer closed the connection first.
        /// </summary>
        private byte[] ReadBytes(int count)
        {
            // A count of 0 returns an empty buffer without reading.
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }

        /// <summary>
        /// A response goes to its waiting GetResponse. Link control messages are handled here;
        /// everything else goes to the receivers of its type and of ALL. A receiver that throws
        /// does not stop the others or the reader.
        /// </summary>
        private void OnMessage(Message m)
        {
            lock (pendingResponses)
            {
                PendingResponse pending;
                // A response whose ID is no longer pending, because its GetResponse already timed
                // out, falls through and is passed on like any other message.
                if (m.ResponseID != -1 && pendingResponses.TryGetValue(m.ResponseID, out pending))
                {
                    pendingResponses.Remove(m.ResponseID);
                    pending.Response = m;
                    pending.Received.Set();
                    return;
                }
            }

            switch (m.MessageType)
            {
                case MessageTypes.LINK_NEGOTIATE:
                    remoteEndpointID = new Guid(m.Data);
                    remoteIDSet = true;
                    remoteIDReceived.Set();
                    return;
                case MessageTypes.DISCONNECT:
                    Disconnect(DisconnectReason.Disconnected, false);
                    return;
                case MessageTypes.PAUSE:
                    PauseWorkers();
                    return;
                case MessageTypes.RESUME:
                    ResumeWorkers();
                    return;
                // Unlike the other control types, CANCEL breaks instead of returning, so receivers
                // still get it; only data of exactly 16 bytes is read as a Guid for the workers.
                case MessageTypes.CANCEL:
                    if (m.Data != null && m.Data.Length == 16)
                    {
                        foreach (TransferWorker worker in workers)
                        {
                            worker.Cancel(new Guid(m.Data));
                        }
                    }
                    break;
            }

            // The targets are copied under the lock, so a receiver can subscribe during dispatch
            // without changing the list being walked.
            List<IDataReceiver> targets = new List<IDataReceiver>();
            lock (receivers)
            {
                List<IDataReceiver> list;
                if (receivers.TryGetValue(m.MessageType, out list))
                {
                    targets.AddRange(list);
                }
                if (receivers.TryGetValue(MessageTypes.ALL, out list))
                {
                    // Except skips receivers already added for the type, so one subscribed to both
                    // the type and ALL gets the message once.
                    targets.AddRange(list.Except(targets));
                }
            }

            // Set for the whole dispatch so WriteMessage on the reader thread can mark replies;
            // cleared in the finally even if a receiver throws.
            currentMessage = m;
            try
            {
                foreach (IDataReceiver receiver in targets)
                {
                    internalOnMessage = string.Format("{0} ({1})", receiver.GetType().Name, m.MessageType);
                    try
                    {
                        receiver.OnMessage(m, this);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Communicator: {0} failed on message {1}: {2}", receiver.GetType().Name, m.MessageType, ex.Message);
                    }
                }
            }
            finally
            {
                currentMessage = null;
                internalOnMessage = string.Empty;
            }
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Gives the adapter to the worker with the least work.
        /// </summary>
        public void QueueAdapter(IENVDataAdapter adapter)
        {
            // Load is queued adapters plus one when busy. Example: an idle worker with 2 queued
            // and a busy one with 1 queued both score 2, and the first in the list wins.
            TransferWorker worker = workers.OrderBy(w => w.QueueSize + (w.Active ? 1 : 0)).First();
            lock (worker.Adapters)
            {
                worker.AddAdapter(adapter);
            }
        }

        public void ClearTransfers()
        {
            foreach (TransferWorker worker in workers)
            {
                worker.Clear();
            }
        }

        public void PauseWorkers()
        {
            foreach (TransferWorker worker in workers)
            {
                worker.Pause();
            }
        }

        public void ResumeWorkers()
        {
            foreach (TransferWorker worker in workers)
            {
                // Resuming calls the same Start that Communicator.Start used to launch each
                // worker.
                worker.Start();
            }
        }

        public int QueueLength
        {
            get { return workers.Sum(w => w.QueueSize); }
        }

        public int RunningTransfers
        {
            get { return workers.Count(w => w.Active); }
        }

        public int MaxRunningTransfers
        {
            get { return maxRunningTransfers; }
        }

        private void OnTransferStarted(IENVDataAdapter adapter)
        {
            if (TransferStarted != null)
            {
                TransferStarted(adapter);
            }
        }

        private void OnTransferComplete(IENVDataAdapter adapter)
        {
            if (TransferComplete != null)
            {
                TransferComplete(adapter);
            }
        }

        #endregion

        /// <summary>
        /// A snapshot made from unlocked reads; AdapterQueueSize counts queued adapters plus
        /// running transfers.
        /// </summary>
        public DebugInfo Info
        {
            get
            {
                return new DebugInfo()
                {
                    LocalID = localEndpointID,
                    RemoteID = remoteEndpointID,
                    RemoteEndpoint = remoteEndpoint == null ? string.Empty : remoteEndpoint.ToString(),
                    LocalEndpoint = localEndpoint ?? string.Empty,
                    AdapterQueueSize = QueueLength + RunningTransfers,
                    PendingTransfers = QueueLength,
                    RunningTransfers = RunningTransfers,
                    ResponsePending = pendingResponses.Count > 0,
                    InternalOnMessage = internalOnMessage,
                    RemoteIDSet = remoteIDSet,
                    SystemTime = DateTime.Now,
                    TotalBytesSent = totalBytesSent,
                    TotalBytesReceived = totalBytesReceived
                };
            }
        }
    }
}
