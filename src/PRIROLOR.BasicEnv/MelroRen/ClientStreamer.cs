/*
 * Keeps a streaming link to a server over two TCP connections: a background thread connects, sends
 * an HTTP GET plus a handshake on one socket to receive, and an HTTP POST plus a handshake
 * challenge on a second socket to send. It then loops asynchronous reads until the link drops or
 * Stop is called, and reconnects once a second after any failure. Incoming bytes gather in a
 * ReadBuffer, are cut into header-plus-payload messages and passed to every registered
 * IStreamerNotification. Outgoing messages wait in a queue that is drained by one asynchronous
 * write at a time, and a timer sends keep-alive requests and disconnects when replies stop. All
 * shared state is guarded by m_thisLock, and every callback checks m_threadRunning and m_connected
 * both before and inside that lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using NMTStreamer;

namespace MelroRen
{
    // ClientStreamer
    //
    // Sends and receives messages.
    // Handles sending keep-a-lives and closing the connection if too many are missed.
    //
    // Messages to be sent are placed in a queue.  The queue is not limited in size because
    //  The streamer does not yet support retrying.
    //
    internal class ClientStreamer : IDisposable, ISendMessage
    {
        /// <summary>
        /// Makes Dispose run Stop only once; later Dispose or Close calls do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// The one lock shared by the run thread, the read and write completion callbacks, the
        /// keep-alive timer callback and outside SendMessage callers; Monitor locks are reentrant,
        /// so a handler that sends while a callback holds it does not deadlock.
        /// </summary>
        private object m_thisLock = new object();
        /// <summary>
        /// Built in _Connect from the type, subtype and serial number and sent as HostId in the GET
        /// handshake.
        /// </summary>
        private Guid m_terminalId;
        private uint m_bkType;
        private char m_bkSubType;
        private ulong m_bkSerialNumber;
        private string m_serverName;
        private int m_port;
        private string m_instanceName;
        private List<IStreamerNotification> m_streamerNotificationList = new List<IStreamerNotification>();
        /// <summary>
        /// A fresh Guid for each connect attempt; the server's handshake reply must echo it, and
        /// _Close resets it to Guid.Empty.
        /// </summary>
        private Guid m_sessionId;

        /// <summary>
        /// The receiving connection: its stream is read by the BeginRead loop, and its reader and
        /// writer carry the HTTP request, reply line and headers.
        /// </summary>
        private TcpClient m_TcpClientGet;
        private NetworkStream m_NetworkStreamGet; // TScpClientGet.GetStream()
        private BinaryWriter m_BinaryWriterGet;
        private BinaryReader m_BinaryReaderGet;

        /// <summary>
        /// The sending connection, opened only after the receiving handshake succeeds; every queued
        /// message is written to its stream.
        /// </summary>
        private TcpClient m_TcpClientPost;
        private NetworkStream m_NetworkStreamPost; // TScpClientPost.GetStream()
        private BinaryWriter m_BinaryWriterPost;

        //
        // used in the SendMessage/ResendMessage, WriteCompleteCallback, ProcessMessage methods:
        //
        private volatile bool m_ProcessingOutgoingMessages = false;
        /// <summary>
        /// Drained by ProcessOutgoingMessages; m_ProcessingOutgoingMessages stays true while one
        /// BeginWrite is in flight. _Close clears this queue, so messages that are queued but not
        /// yet written when a connection drops are discarded.
        /// </summary>
        private IStreamerMessageQueue m_OutgoingMessages = new StreamerMessageQueue();

        //
        // Class to hold data related to an incoming message while the messages are processed.
        //
        private class OnMessage
        {
            /// <summary>
            /// Holds one parsed message, header fields plus its own payload copy, so that
            /// notifications can be sent after the bytes have left the shared read buffer.
            /// </summary>
            private uint m_ServicePoint;
            private uint m_MessageId;
            private Byte[] m_Payload;
            //
            public OnMessage(uint ServicePoint, uint MessageId, Byte[] Payload)
            {
                m_ServicePoint = ServicePoint;
                m_MessageId = MessageId;
                m_Payload = Payload;
            }
            public uint ServicePoint
            {
                get
                {
                    return m_ServicePoint;
                }
            }
            public uint MessageId
            {
                get
                {
                    return m_MessageId;
                }
            }
            public Byte[] Payload
            {
                get
                {
                    return m_Payload;
                }
            } // OnMessage
        }; // class OnMessage;  

        /// <summary>
        /// Runs Run; created by Start, joined (or aborted) and cleared by Stop.
        /// </summary>
        private Thread m_Thread;
        /// <summary>
        /// True from Start until Stop; Run's outer loop, the read loop and every callback exit once
        /// it turns false.
        /// </summary>
        private volatile bool m_threadRunning = false;
        
        /// <summary>
        /// Set true only by a successful _Connect; _Disconnect and _Close set it false, which ends
        /// the read loop and makes callbacks and SendMessage return early.
        /// </summary>
        private volatile bool m_connected = false;
        /// <summary>
        /// Auto-reset, starts unsignalled: Run waits on it after each BeginRead, and it is set by
        /// the read callback to start the next read, by _Disconnect to end the connection and by
        /// Stop to end the thread.
        /// </summary>
        private AutoResetEvent m_ReadEvent;
        /// <summary>
        /// Counts connect attempts; Start resets it to 0 and a successful connect sets it to 1, and
        /// it is passed to IConnectionInfo with each error code and HTTP status.
        /// </summary>
        private uint m_ConnectAttempts;

        /// <summary>
        /// Only stores settings; no connection is made until Start. The ci array may be null, and
        /// every use checks for that.
        /// </summary>
        public ClientStreamer(
            IConnectionInfo[] ci, 
            uint bkType, 
            char bkSubType, 
            ulong bkSerialNumber,
            string serverName, 
            int port, 
            string instanceName,
            VersionInfo versionInfo)
        {
            m_serverName = serverName;
            m_bkType = bkType;
            m_bkSubType = bkSubType;
            m_bkSerialNumber = bkSerialNumber;
            m_port = port;
            m_instanceName = instanceName;
            m_ReadEvent = new AutoResetEvent(false);
            m_KeepAliveTimerData = new KeepAliveTimerData();
            m_MessagesIn = 0;
            m_MessagesOut = 0;
            // Every status report (error codes, HTTP status, message counts, keep-alive round
            // trip) goes to each element of this array.
            m_ConnectionInfo = ci;
            m_versionInfo = versionInfo;
        }

        // ConnectInfo
        private IConnectionInfo[] m_ConnectionInfo;

        // BKType
        public uint BKType
        {
            get
            {
                return m_bkType;
            }
            set
            {
                if (m_threadRunning == true)
                    new InvalidOperationException();
                // _Connect rebuilds the terminal id from this value only on attempts 1, 101, 201
                // and so on, so a change may not appear in the handshake until such an attempt.
                m_bkType = value;
            }
        } // BKType

        // BKSubType
        public char BKSubType
        {
            get
            {
                return m_bkSubType;
            }
            set
            {
                if (m_threadRunning == true)
                    new InvalidOperationException();
                m_bkSubType = value;
            }
        } // BKSubType

        // BKSerialNumber
        public ulong BKSerialNumber
        {
            get
            {
                return m_bkSerialNumber;
            }
            set
            {
                if (m_threadRunning == true)
                    new InvalidOperationException();
                m_bkSerialNumber = value;
            }
        } // BKSerialNumber

        // ServerName
        public string ServerName
        {
            get
            {
                return m_serverName;
            }
            set
            {
                if (m_threadRunning == true)
                    new InvalidOperationException();
                // Read again on each connect attempt, so a new value is used from the next attempt
                // on.
                m_serverName = value;
            }
        } // ServerName

        // InstanceName
        public string InstanceName
        {
            get
            {
                return m_instanceName;
            }
            set
            {
                if (m_threadRunning == true)
                    new InvalidOperationException();
                m_instanceName = value;
            }
        } // InstanceName

        // Port
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                if (m_threadRunning == true)
                    new InvalidOperationException();
                // Like the server name, the port is read on each connect attempt for both the GET
                // and the POST connection.
                m_port = value;
            }
        } // Port

        /// <summary>
        /// Serialized and sent as the first message after each successful connect.
        /// </summary>
        private VersionInfo m_versionInfo;

        //
        // Start
        //
        public void Start()
        {
            // Under the lock, a call while the thread is already running does nothing, so Start
            // can be called twice.
            lock (m_thisLock)
            {
                if (m_threadRunning == false)
                {
                    FileLog.WriteLine(this, "Starting thread...");
                    // Set before the thread starts so that Run's first loop check sees true.
                    m_threadRunning = true;
                    m_ConnectAttempts = 0;
                    m_Thread = new Thread(new ThreadStart(Run));
                    // A background thread does not keep the process alive on its own.
                    m_Thread.IsBackground = true;
                    m_Thread.Name = "NORVIFEN Streamer Client Connecter";
                    m_Thread.Priority = ThreadPriority.Normal;
                    m_Thread.Start();
                }
            }
        } // Start

        // IsRunning
        public bool IsRunning
        {
            get
            {
                return m_threadRunning;
            }
        } // IsRunning

        // ProtocolId
        public static Guid Protocol = StreamerConstants.STREAMER_PROTOCOL_2;

        // Dispose
        public void Dispose()
        {
            // Runs the disposing path, which stops the thread, then skips finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }//Dispose

        // Close
        public void Close()
        {
            // Close and Dispose are the same operation.
            Dispose();
        } // Close

        // Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Stop is called only when disposing from code, not from a finalizer path.
                    Stop();
                }

                // Indicate that the instance has been disposed.
                m_disposed = true;
            }
        } // Dispose

        //
        // Stop
        //
        public void Stop()
        {
            // Clearing the flag and setting the event under the lock wakes the read loop, which
            // then sees m_threadRunning false and leaves through its finally, closing the sockets.
            lock (m_thisLock)
            {
                if (m_threadRunning == true)
                {
                    FileLog.WriteLine(this, "Stopping thread...");
                    m_threadRunning = false;
                    m_ReadEvent.Set();
                }
            }

            try
            {
                // Gives the run thread up to 500 ms to leave; if it is still running, Abort is
                // tried and any exception is only logged.
                if (m_Thread != null && !m_Thread.Join(500))
                    m_Thread.Abort();
            }
            catch (SocketException ex)
            {
                FileLog.WriteLine(this, "Stop SocketException: " + ex.Message);
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, "Stop: " + ex.ToString());
            };
            // Clearing the reference lets a later Start create a new thread.
            m_Thread = null;
            FileLog.WriteLine(this, "Thread stopped");
        } // Stop

        //
        // _Disconnect
        // Let run method know that a reconnect is needed if thread is running
        //
        private void _Disconnect()
        {
            // Closes nothing itself: it marks the connection down and wakes Run, whose finally
            // block does the closing and calls OnDisconnect.
            FileLog.WriteLine(this, "Disconnecting...");
            lock (m_thisLock)
            {
                m_connected = false;
                m_ReadEvent.Set();
            }
        } // _Disconnect()

        //
        // KeepAliveTimerData
        //
        private KeepAliveTimerData m_KeepAliveTimerData;
        //
        // m_MessagesIn
        //
        uint m_MessagesIn;
        //
        // m_MessagesOut
        //
        uint m_MessagesOut;
        //
        // Run
        //
        private void Run()
        {
            // Each pass makes one connect attempt and, if it succeeds, serves that connection
            // until it drops; every pass ends with a one-second pause.
            while (m_threadRunning)
            {
                try
                {
                    try
                    {
                        // If _Connect throws, m_connected keeps its value false and the catch
                        // below reports an error code.
                        m_connected = _Connect();
                    }
                    catch (Exception ex)
                    {
                        // The starting value is used when the exception is not a SocketException.
                        // EndOfStreamException is tested before IOException because it derives
                        // from it: an end-of-stream failure gives 11112, another IO failure gives
                        // 11113, and a SocketException gives its own ErrorCode.
                        int iWindowsSocket2ErrorCode = 11111;
                        if (ex is System.Net.Sockets.SocketException)
                            iWindowsSocket2ErrorCode = ((System.Net.Sockets.SocketException)ex).ErrorCode;
                        if (ex is System.IO.EndOfStreamException)
                            iWindowsSocket2ErrorCode += 1;
                        else if (ex is System.IO.IOException)
                            iWindowsSocket2ErrorCode += 2;

                        // The code is reported only for a failed attempt, to every
                        // IConnectionInfo, with the current attempt number.
                        if (m_connected == false && m_ConnectionInfo != null)
                        {
                            foreach(IConnectionInfo ci in m_ConnectionInfo)
                                ci.WindowsSocket2ErrorCode(m_ConnectAttempts, iWindowsSocket2ErrorCode);
                        }
                    };
                }
                finally
                {
                    // Runs whether the attempt failed by exception or by returning false, so a
                    // half-opened pair of sockets is always closed before the next try.
                    if (m_connected == false)
                    {
                        _Close();
                    }//if
                }
                // Only a fully completed handshake on both connections reaches the read loop.
                if (m_connected)
                {
                    try
                    {
                        FileLog.WriteLine(this, "Connected");
                        // Counters restart at zero for each connection and are reported as 0/0
                        // along with a zero error code.
                        lock (m_thisLock)
                            m_MessagesIn = m_MessagesOut = 0;

                        if(m_ConnectionInfo != null)
                        {
                            foreach (IConnectionInfo ci in m_ConnectionInfo)
                            {
                                ci.MessageCountIO(0, 0);
                                ci.WindowsSocket2ErrorCode(m_ConnectAttempts, 0);
                            }
                        }

                        //
                        // Send version login info
                        //
                        SendVersionInfo();

                        //
                        // Send time systemTime message.
                        //
                        SendSystemTime();

                        //
                        // Call OnConnect, may result in sending messages to terminal
                        //
                        foreach (IStreamerNotification sn in m_streamerNotificationList)
                        {
                            // Runs after the version and time messages have been queued, so they
                            // are queued ahead of anything a handler sends here.
                            sn.OnConnect(this);
                        }//foreach

                        //
                        // Start keep alives timer
                        //
                        startKeepAlive();

                        // One buffer per connection; it holds the bytes of a partial message
                        // between reads.
                        ReadBuffer buffer = new ReadBuffer();

                        //
                        // BeginRead/EndRead: http://msdn.microsoft.com/en-us/library/system.net.sockets.networkstream.read.aspx
                        //
                        while (m_threadRunning && m_connected)
                        {
                            // Only one read is outstanding: the callback parses the bytes and sets
                            // m_ReadEvent, and only then does this loop start the next BeginRead.
                            m_NetworkStreamGet.BeginRead(buffer.Buffer, 0, buffer.Buffer.Length, new AsyncCallback(ReadCompleteCallback), buffer);
                            // Also woken by _Disconnect or Stop, after which the loop condition
                            // fails.
                            m_ReadEvent.WaitOne();
                        }//while
                    }
                    catch (SocketException ex)
                    {
                        // Any exception from the connected phase is only logged; the finally block
                        // below still closes and notifies.
                        FileLog.WriteLine(this, "Run SocketException: " + ex.Message);
                    }
                    catch (System.IO.IOException ex)
                    {
                        FileLog.WriteLine(this, "Run IOException: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        FileLog.WriteLine(this, ex.ToString());
                    }//try catch
                    finally
                    {
                        //
                        // Client disconnected, close all
                        //
                        try
                        {
                            // Sockets are closed before handlers hear OnDisconnect, so a handler
                            // cannot write to the old connection.
                            _Close();
                            foreach (IStreamerNotification sn in m_streamerNotificationList)
                            {
                                sn.OnDisconnect();
                            }//foreach
                        }
                        catch (Exception ex)
                        {
                            FileLog.WriteLine(this, ex.ToString());
                        }//try catch
                    }
                }//if
                // Spaces out reconnect attempts after both failed connects and dropped
                // connections.
                Thread.Sleep(1000);
            }//while
        } // Run

        //
        // startKeepAlive
        //
        private void startKeepAlive()
        {
            // The timer first fires after one second and then every PeriodSec seconds. With 30 and
            // 5, CountSec goes 30, 25, 20, 15, 10, 5, 0, and at 0 a request is sent; a matching
            // reply resets it to 30.
            m_KeepAliveTimerData.CountSec = m_KeepAliveTimerData.CountStartSec;
            m_KeepAliveTimerData.SendCount = 0;
            m_KeepAliveTimerData.Timer = new System.Threading.Timer(this.OnKeepAlive, null, 1000, m_KeepAliveTimerData.PeriodSec * 1000);
        }//startKeepAlive

        // ReadCompleteCallback
        private void ReadCompleteCallback(IAsyncResult result)
        {
            // Cheap check without the lock; it is repeated inside the lock because Stop or
            // _Disconnect may run in between.
            if (m_threadRunning == false)
            {
                return;
            }
            if (m_connected == false)
            {
                return;
            }

            try
            {
                // Stays 0 when no keep-alive reply is in this read, becomes the elapsed
                // milliseconds for a reply with the expected count, and -1 for a reply with any
                // other count.
                int iKeepAliveRoundTripMilliseconds = 0;

                List<OnMessage> messages = new List<OnMessage>();

                lock (m_thisLock)
                {
                    if (m_threadRunning == false)
                        return;
                    if (m_connected == false)
                        return;

                    // The same ReadBuffer that Run passed to BeginRead.
                    ReadBuffer buffer = (ReadBuffer)result.AsyncState;

                    //
                    // http://msdn.microsoft.com/en-us/library/system.net.sockets.networkstream.endread.aspx
                    // result.IsCompleted
                    // If the remote host shuts down the Socket connection and all available data has been received, the EndRead method completes immediately and return zero bytes.
                    //
                    int numberOfBytesRead = m_NetworkStreamGet.EndRead(result);
                    // Zero bytes means the server closed the stream, which leads to the else
                    // branch and a disconnect.
                    if (numberOfBytesRead > 0)
                    {
                        //
                        // Append the buffer to what has been already received
                        //
                        buffer.Append(buffer.Buffer, (uint)numberOfBytesRead);

                        //
                        // Get basic Header from total buffer
                        //
                        if (buffer.TotalBuffer.Length >= BasicHeader.Size)
                        {
                            BasicHeader basicHeader = new BasicHeader(buffer.TotalBuffer);

                            //
                            // Process header to build cue of messages
                            //
                            while ((basicHeader.PayloadSize + BasicHeader.Size) <= buffer.TotalBuffer.Length)
                            {
                                m_MessagesIn++;

                                //
                                // Remove current header and payload from total buffer.
                                //
                                byte[] rc = buffer.Remove(basicHeader.PayloadSize + BasicHeader.Size);

                                //
                                // Create copy of payload for current message in cue
                                //
                                byte[] payload = new byte[basicHeader.PayloadSize];
                                //
                                // init copy of playload from rc
                                //
                                Array.Copy(rc, (int)BasicHeader.Size, payload, 0, (int)basicHeader.PayloadSize);

                                // A keep-alive reply carries, in its first four bytes, the
                                // SendCount of the request it answers.
                                if (basicHeader.ServicePoint == StreamerConstants.CONTROL_SERVICE_POINT &&
                                    basicHeader.Message == StreamerConstants.KEEP_ALIVE_I_RESPONSE_MESSAGE_ID)
                                {
                                    //
                                    // Keep alive arrived in time, restart count
                                    //
                                    m_KeepAliveTimerData.CountSec = m_KeepAliveTimerData.CountStartSec;

                                    //
                                    // return that was requested so things don't get over written
                                    //

                                    uint keepAliveSendCount = BitConverter.ToUInt32(payload, 0);
                                    // Only a reply to the latest request gives a round trip,
                                    // measured with Environment.TickCount against the time the
                                    // request was sent.
                                    if (keepAliveSendCount == m_KeepAliveTimerData.SendCount)
                                    {
                                        iKeepAliveRoundTripMilliseconds = System.Environment.TickCount - m_KeepAliveTimerData.StartTimeMilliSec;
                                    }
                                    else
                                    {
                                        // Later makes this method throw
                                        // ProtocolViolationException, which the catch turns into a
                                        // disconnect.
                                        iKeepAliveRoundTripMilliseconds = -1; // -1 - flag value
                                    }
                                }

                                //
                                // Add current message to cue of received messages
                                //
                                messages.Add(new OnMessage(basicHeader.ServicePoint, basicHeader.Message, payload));

                                //
                                // Check for another packet in total buffer
                                //
                                if (buffer.TotalBuffer.Length >= BasicHeader.Size)
                                {
                                    //
                                    // Get next packet's header
                                    //
                                    basicHeader = new BasicHeader(buffer.TotalBuffer);
                                }//else leave loop to read more
                            }//while
                        }//if

                        //
                        // Process cue of messages
                        //
                        foreach (OnMessage m in messages)
                        {
                                // Handlers run on the callback thread while m_thisLock is held, so
                                // a slow handler delays sends, writes and keep-alive checks on
                                // other threads; a SendMessage from a handler re-enters the lock.
                                foreach (IStreamerNotification notify in m_streamerNotificationList)
                                {
                                    notify.OnMessage(m.ServicePoint, m.MessageId, m.Payload);
                                }//foreach
                        }//foreach
                        
                        // Reports the running totals for this connection after each read.
                        if(m_ConnectionInfo != null)
                        {
                            foreach (IConnectionInfo ci in m_ConnectionInfo)
                                ci.MessageCountIO(m_MessagesIn, m_MessagesOut);
                        }

                        // Thrown only after all messages from this read have been delivered, so
                        // they still reach the handlers before the disconnect.
                        if(iKeepAliveRoundTripMilliseconds == -1)
                        {
                            throw new System.Net.ProtocolViolationException("Keep Alive Count");
                        }

                        // Only a positive round trip is reported; 0 (no reply, or a reply in under
                        // a millisecond) is not.
                        if (iKeepAliveRoundTripMilliseconds > 0)
                        {
                            if (m_ConnectionInfo != null)
                            {
                                foreach (IConnectionInfo ci in m_ConnectionInfo)
                                    ci.KeepAliveRoundTrip(iKeepAliveRoundTripMilliseconds);
                            }
                        }

                        //
                        // Begin another read
                        //
                        m_ReadEvent.Set();
                    }
                    else
                    {
                        FileLog.WriteLine(this, "ReadCompleteCallback: connection closed by server");
                        // Wakes Run so that it closes both connections and reconnects.
                        _Disconnect();
                    }//if
                }
            }
            catch (System.IO.IOException ex)
            {
                FileLog.WriteLine(this, "ReadCompleteCallback IOException: " + ex.Message);
                _Disconnect();
            }
            catch (SocketException ex)
            {
                FileLog.WriteLine(this, "ReadCompleteCallback SocketException: " + ex.Message);
                _Disconnect();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
                // Any failure while parsing or while a handler runs drops the whole connection.
                _Disconnect();
            }//try catch
        } // ReadCompleteCallback

        //
        // WriteCompleteCallbackData
        //
        private class WriteCompleteCallbackData
        {
            /// <summary>
            /// The stream the write was started on, kept so that EndWrite is called on that same
            /// stream.
            /// </summary>
            public NetworkStream _NetworkStream;
            /// <summary>
            /// The message's completion delegate; may be null.
            /// </summary>
            public SendMessageComplete _SendMessageComplete;
            public WriteCompleteCallbackData(NetworkStream ns, SendMessageComplete smc)
            {
                _NetworkStream = ns;
                _SendMessageComplete = smc;
            }//WriteCompleteCallbackData
        }//WriteCompleteCallbackData

        //
        // WriteCompleteCallback
        //
        private void WriteCompleteCallback(IAsyncResult result)
        {
            // Same two-step check as the read callback; if the connection is already gone,
            // EndWrite is never called.
            if (m_threadRunning == false)
            {
                return;
            }
            if (m_connected == false)
            {
                return;
            }

            try
            {
                WriteCompleteCallbackData wccd;

                lock (m_thisLock)
                {
                    if (m_threadRunning == false)
                        return;
                    if (m_connected == false)
                        return;

                    //
                    // Get the meta data that the write was initiated with
                    //
                    wccd = (WriteCompleteCallbackData)result.AsyncState;

                    //
                    // Must close the write
                    //
                    wccd._NetworkStream.EndWrite(result);

                    //
                    // Call is complete delegate if registered
                    //
                    if (wccd._SendMessageComplete != null)
                    {
                        // Called inside the lock, right after EndWrite returns, which means the
                        // bytes were handed to the stream, not that the server has processed them.
                        wccd._SendMessageComplete();
                    }

                    //
                    // Get ready to process and send another message or wait for 
                    // another SendMessage to be called.
                    //
                    m_ProcessingOutgoingMessages = false;
                }//lock

                // Called outside the lock to start the next queued write, if any.
                ProcessOutgoingMessages();
            }
            catch (System.IO.IOException ex)
            {
                FileLog.WriteLine(this, "WriteCompleteCallback IOException: " + ex.Message);
                _Disconnect();
            }
            catch (SocketException ex)
            {
                FileLog.WriteLine(this, "WriteCompleteCallback SocketException: " + ex.Message);
                _Disconnect();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
                _Disconnect();
            }//try catch
        } // WriteCompleteCallback

        //
        // OnKeepAlive
        //
        private void OnKeepAlive(Object state)
        {
            // Runs on a thread-pool timer thread every PeriodSec seconds while a connection is up.
            if (m_threadRunning == false)
            {
                return;
            }
            if (m_connected == false)
            {
                return;
            }
            try
            {
                bool keepAlive = false;
                bool timeout = false;

                byte[] bitcount = null;
                ISendMessage isendMessage = null;
                lock (m_thisLock)
                {
                    // Goes negative after a request is sent and keeps falling until a reply resets
                    // it to CountStartSec.
                    m_KeepAliveTimerData.CountSec -= m_KeepAliveTimerData.PeriodSec;
                    // Reaches exactly 0 only because CountStartSec is a multiple of PeriodSec,
                    // which the KeepAliveTimerData constructor enforces.
                    if (m_KeepAliveTimerData.CountSec == 0)
                    {
                        keepAlive = true;

                        // Pre-increment, so the first request of a connection carries 1; the reply
                        // must echo that value to give a round trip.
                        bitcount = ConvertUtility.ToByteArray(++m_KeepAliveTimerData.SendCount);
                        m_KeepAliveTimerData.StartTimeMilliSec = System.Environment.TickCount;

                        // indirectly call internal method because already in a lock
                        isendMessage = this;
                        // SendMessage is an explicit interface member, so it is reached through
                        // the interface; taking the same lock again is allowed because the thread
                        // already holds it.
                        isendMessage.SendMessage(StreamerConstants.CONTROL_SERVICE_POINT, StreamerConstants.KEEP_ALIVE_O_REQUEST_MESSAGE_ID, bitcount, MessagePriority.High);
                    }
                    else if (-m_KeepAliveTimerData.ResponseWaitSec > m_KeepAliveTimerData.CountSec)
                    {
                        // True once CountSec is below -60, that is at -65: thirteen 5-second
                        // ticks, or 65 seconds, after a request with no reply.
                        timeout = true;
                    }
                }//lock

                if (keepAlive == false)
                {
                    if (timeout == true)
                    {
                        //
                        // Timeout waiting for keep-alive response disconnect
                        //
                        FileLog.WriteLine(this, "Keep Alive response not received");
                        // Done outside the lock, and only on timeout; sending a request never
                        // disconnects.
                        _Disconnect();
                    }//if
                }//if
            }
            catch (SocketException ex)
            {
                FileLog.WriteLine(this, "OnKeepAlive SocketException:" + ex.Message);
                _Disconnect();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
                _Disconnect();
            }//try catch
        } // OnKeepAlive

        //
        // SendMessage -- does not wait for actual transmission
        //
        void ISendMessage.SendMessage(uint servicePoint, uint idMessage, byte[] buffer, MessagePriority priority)
        {
            // Returns without an error when stopped or not connected, so callers get no sign that
            // the message was dropped.
            if (m_threadRunning == false)
            {
                return;
            }
            if (m_connected == false)
            {
                return;
            }
            try
            {
                lock (m_thisLock)
                {
                    if (m_threadRunning == false)
                        return;
                    if (m_connected == false)
                        return;

                    // Wraps the raw fields in a StreamerMessage, which knows its own wire format
                    // and priority.
                    StreamerMessage sm = new StreamerMessage(servicePoint, idMessage, buffer, priority);
                    m_OutgoingMessages.Enqueue(sm);
                }//lock
                // Called outside the lock; it starts a write only if none is already in flight.
                ProcessOutgoingMessages();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
                _Disconnect();
            }//try catch
        } // SendMessage

        //
        // SendMessage
        //
        void ISendMessage.SendMessage(StreamerMessage sm)
        {
            if (m_threadRunning == false)
            {
                return;
            }
            if (m_connected == false)
            {
                return;
            }
            try
            {
                lock (m_thisLock)
                {
                    if (m_threadRunning == false)
                        return;
                    if (m_connected == false)
                        return;
                    // The message goes in as the caller built it, including any completion
                    // delegate it carries.
                    m_OutgoingMessages.Enqueue(sm);
                }//lock
                ProcessOutgoingMessages();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
                _Disconnect();
            }//try catch
        } // SendMessage

        //
        // ProcessOutgoingMessages
        //
        private void ProcessOutgoingMessages()
        {
            // Allows at most one BeginWrite at a time: the flag set here is cleared by
            // WriteCompleteCallback, which then calls this method again, so the queue drains one
            // message per completed write.
            if (m_threadRunning == false)
            {
                return;
            }
            if (m_connected == false)
            {
                return;
            }
            try
            {
                uint iOutMessages = 0, iInMessages = 0;

                lock (m_thisLock)
                {
                    // Null until _Connect has opened the sending connection, and again after
                    // _Close.
                    if (m_NetworkStreamPost == null)
                        return;

                    // A write is already pending; its completion will pick up this message.
                    if (m_ProcessingOutgoingMessages)
                        return;

                    if (m_OutgoingMessages.Count == 0)
                        return;

                    m_ProcessingOutgoingMessages = true;

                    // Which message comes out first is decided by the queue, which is given each
                    // message's priority.
                    StreamerMessage sm = m_OutgoingMessages.Dequeue();

                    //
                    // Write, provide delegate that will be called when write is complete
                    //
                    byte[] buffer = sm.ToByteArray();

                    // Counted when the write is started, not when it completes; copied to locals
                    // so the report below can run outside the lock.
                    iOutMessages = ++m_MessagesOut;
                    iInMessages = m_MessagesIn;
                    // The stream and the message's completion delegate travel to
                    // WriteCompleteCallback as AsyncState.
                    m_NetworkStreamPost.BeginWrite(buffer, 0, buffer.Length, new AsyncCallback(WriteCompleteCallback), new WriteCompleteCallbackData(m_NetworkStreamPost, sm.Complete));
                }

                // Reported after the lock is released.
                if (m_ConnectionInfo != null)
                {
                    foreach (IConnectionInfo ci in m_ConnectionInfo)
                        ci.MessageCountIO(iInMessages, iOutMessages);
                }
            }
            catch (System.IO.IOException ex)
            {
                FileLog.WriteLine(this, "SendMessage IOException:" + ex.Message);
                _Disconnect();
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                FileLog.WriteLine(this, "SendMessage SocketException:" + ex.Message);
                _Disconnect();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
                _Disconnect();
            }//try catch
        } // ProcessOutgoingMessages

        //
        // _Close
        //
        private void _Close()
        {
            // Puts the streamer back in its not-connected state; Run calls it after a failed
            // attempt and after every connection ends.
            m_sessionId = Guid.Empty;
            m_connected = false;
            // Stops keep-alive ticks for the old connection; startKeepAlive creates a new timer on
            // the next connect.
            if (m_KeepAliveTimerData.Timer != null)
            {
                m_KeepAliveTimerData.Timer.Dispose();
            }

            //
            // Clear out queue and reset "working" flag
            //
            m_OutgoingMessages.Clear();
            // Clearing the flag lets the first write of the next connection start.
            m_ProcessingOutgoingMessages = false;

            try
            {
                // Each object is closed in its own try so that one failure does not skip the rest,
                // and each field is set to null in finally whatever happens.
                if (m_NetworkStreamGet != null)
                    m_NetworkStreamGet.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_NetworkStreamGet = null;
            }//finally

            try
            {
                if (m_BinaryWriterGet != null)
                    m_BinaryWriterGet.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_BinaryWriterGet = null;
            }//finally

            try
            {
                if (m_BinaryReaderGet != null)
                    m_BinaryReaderGet.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_BinaryReaderGet = null;
            }//finally

            try
            {
                if (m_TcpClientGet != null)
                    m_TcpClientGet.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_TcpClientGet = null;
            }//finally

            try
            {
                if (m_NetworkStreamPost != null)
                    m_NetworkStreamPost.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_NetworkStreamPost = null;
            }//finally

            try
            {
                if (m_BinaryWriterPost != null)
                    m_BinaryWriterPost.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_BinaryWriterPost = null;
            }//finally

            try
            {
                if (m_TcpClientPost != null)
                    m_TcpClientPost.Close();
            }
            catch (Exception ex)
            {
                FileLog.WriteLine(this, ex.ToString());
            }//try catch
            finally
            {
                m_TcpClientPost = null;
            }//finally
        } // _Close

        //
        // _Connect
        //
        private bool _Connect()
        {
            // Receives the status text of the HTTP reply (such as "200 OK"); stays empty if the
            // reply line is not reached.
            string sHttpResponse = "";
            bool bRet = _Connect(Protocol, ref sHttpResponse);

            // Reached only when the attempt did not throw; the status is reported for success and
            // for a rejected reply alike.
            if (m_ConnectionInfo != null)
            {
                foreach (IConnectionInfo ci in m_ConnectionInfo)
                    ci.HttpResponse(m_ConnectAttempts, sHttpResponse);
            }
            return bRet;
        } // _Connect

        //
        // _Connect
        //
        private bool _Connect(Guid ProtocolId, ref string httpResponse)
        {
            // Attempts 1, 101, 201 and so on rebuild the terminal id and log the target. Because
            // success sets the counter back to 1, the next failure run starts at 2 and logs again
            // only at 101.
            if (++m_ConnectAttempts % 100 == 1)
            {
                m_terminalId = ResourceGuidGenerator.Encode(m_bkType, m_bkSubType, m_bkSerialNumber).ToGuid();
                FileLog.WriteLine(this, string.Format("Connecting to {0}, {1}, {2}, attempt {3}", m_serverName, m_instanceName, m_port, m_ConnectAttempts));
                FileLog.WriteLine(this, string.Format("Terminal Id: {0}, {1}, {2} ({3})", m_bkType, m_bkSubType, m_bkSerialNumber, m_terminalId));
            }//if
            // Each attempt uses a new session id, which both handshakes carry.
            m_sessionId = Guid.NewGuid();
            m_TcpClientGet = new TcpClient();
            m_TcpClientGet.Connect(m_serverName, m_port);
            m_NetworkStreamGet = m_TcpClientGet.GetStream();
            m_BinaryWriterGet = new BinaryWriter(m_NetworkStreamGet);
            m_BinaryReaderGet = new BinaryReader(m_NetworkStreamGet);
            // Opens the receiving stream with a GET for terminal.xdpx under the instance name.
            string buffer = string.Format("GET /{0}/terminal.xdpx HTTP/1.1\r\nHost: {1}\r\nContent-Length: 56\r\n\r\n", m_instanceName, m_serverName);
            _SendString(m_BinaryWriterGet, buffer);

            //
            // Hand shake
            //
            StreamerHandshake sh = new StreamerHandshake();
            // Sent right after the GET request; payload and signature sizes are zero.
            sh.SessionId = m_sessionId;
            sh.ProtocolId = ProtocolId;
            sh.HostId = m_terminalId;
            sh.PayloadSize = 0;
            sh.SignatureSize = 0;
            sh.Save(m_NetworkStreamGet);

            //
            // Must receive 200 OK before continuing
            //
            string httpReply = _ReadStringUntil(m_BinaryReaderGet, "\r\n", 256).Replace("\r\n", "");
            // Words 1 to 3 of the status line are joined with spaces: "HTTP/1.1 200 OK" gives "200
            // OK", and "HTTP/1.1 404 Not Found" gives "404 Not Found".
            string[] asHttpReply = httpReply.Split(' ');
            httpResponse = "";
            for (int j = 1; j < 4 && j < asHttpReply.Length; ++j)
            {
                if (httpResponse.Length > 0)
                {
                    httpResponse += " " + asHttpReply[j];
                }
                else
                {
                    httpResponse += asHttpReply[j];
                }
            }
            // Must match exactly; any other status ends this attempt without reaching the read
            // loop.
            if (httpResponse != "200 OK")
            {
                return false; // no connection
            }

            FileLog.WriteLine(this, httpResponse);
            // Takes up the rest of the headers up to the blank line; if they exceed 256 bytes the
            // result is empty and the attempt fails.
            string terminator = _ReadStringUntil(m_BinaryReaderGet, "\r\n\r\n", 256);
            if (terminator.Length == 0)
            {
                FileLog.WriteLine(this, "Unexpected HTTP response terminator");
                return false; // no connection
            }

            StreamerHandshake shnew = new StreamerHandshake();
            // The server's handshake follows the HTTP headers on the same stream.
            shnew.Load(m_NetworkStreamGet);
            // A reply for a different session, which includes one from an earlier attempt, is
            // refused.
            if (m_sessionId != shnew.SessionId)
            {
                FileLog.WriteLine(this, "Unexpected Session ID");
                return false; // no connection
            } // if
            if (ProtocolId != shnew.ProtocolId)
            {
                FileLog.WriteLine(this, "Unexpected Protocol ID");
                return false; // no connection
            }//if
            // Only an empty handshake with no signature is accepted.
            if (shnew.PayloadSize != 0)
            {
                FileLog.WriteLine(this, "Unexpected Payload");
                return false; // no connection
            }//if
            if (shnew.SignatureSize != 0)
            {
                FileLog.WriteLine(this, "Unexpected Signature");
                return false; // no connection
            }//if
            //
            // Start streamer.post
            //
            m_TcpClientPost = new TcpClient(System.Net.Sockets.AddressFamily.InterNetwork);
            // The sending connection is IPv4 only, while the receiving one uses TcpClient's
            // default.
            m_TcpClientPost.Connect(m_serverName, m_port);
            m_NetworkStreamPost = m_TcpClientPost.GetStream();
            m_BinaryWriterPost = new BinaryWriter(m_NetworkStreamPost);
            // Opens the sending stream with a POST to the same path; queued messages are later
            // written to this stream.
            buffer = string.Format("POST /{0}/terminal.xdpx HTTP/1.1\r\nHost: {1}\r\nContent-Length: 1073741824\r\n\r\n", m_instanceName, m_serverName);
            _SendString(m_BinaryWriterPost, buffer);

            //
            // Hand shake challenge
            //
            StreamerHandshakeChallenge shc = new StreamerHandshakeChallenge();
            shc.SessionId = m_sessionId;
            shc.ProtocolId = ProtocolId;
            shc.PayloadSize = 0;
            shc.SignatureSize = 0;
            // Links the POST connection to the same session as the GET connection.
            shc.Save(m_NetworkStreamPost);

            // The challenge is written to the stream before the attempt counts as connected.
            m_NetworkStreamPost.Flush();
            // Resets the count so that failures after this connection start over from 2, and the
            // next logged attempt is 101.
            m_ConnectAttempts = 1;
            return true; // Yes, connected
        } // _Connect

        //
        // _SendString
        //
        private void _SendString(BinaryWriter binaryWriter, string text)
        {
            // Writes the text as ASCII bytes and flushes at once; .NET's ASCII encoding turns
            // characters outside ASCII into '?'.
            if (binaryWriter == null)
            {
                throw new ArgumentNullException("binaryWriter");
            }
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(text);
            binaryWriter.Write(buffer);
            binaryWriter.Flush();
        } // _SendString

        // _ReadStringUntil
        private string _ReadStringUntil(BinaryReader br, string str, int max)
        {
            // Reads one byte at a time, up to max bytes, until str has arrived, and returns
            // everything read including str. For example, "HTTP/1.1 200 OK\r\n" returns all 17
            // bytes, and the caller strips the CRLF.
            if (br == null)
            {
                throw new ArgumentNullException("binaryWriter");
            }
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (str.Length > max)
            {
                throw new ArgumentException("max");
            }
            // A buffer the size of max, since at most max bytes are read.
            byte[] buffer = new byte[max];
            int i;
            int j = 0;
            for (i = 0; j < str.Length && i < max; ++i)
            {
                // At the end of the stream BinaryReader throws EndOfStreamException, which Run's
                // catch reports as a connect error.
                byte b = br.ReadByte();
                buffer[i] = b;
                // j counts how many bytes of str have matched in a row; a mismatched byte sets it
                // back to 0.
                if (b == str[j])
                {
                    j++;
                }
                else
                {
                    j = 0;
                }
            }
            if (j == str.Length)
            {
                return System.Text.Encoding.ASCII.GetString(buffer, 0, i);
            }
            // Empty means str did not arrive within max bytes; the callers treat that as a failed
            // connect.
            return "";
        } // _ReadStringUntil

        //
        // Register
        //
        public void Register(IStreamerNotification sn)
        {
            if (m_threadRunning == true)
                new InvalidOperationException("Must register while not connected");
            // Handlers are added to the list that Run and the read callback go through on every
            // connect, message and disconnect.
            m_streamerNotificationList.Add(sn);
        } // register

        //
        // SendVersionInfo
        //
        private void SendVersionInfo()
        {
            ISendMessage isendMessage = this;
            // Max priority, queued before OnConnect runs.
            isendMessage.SendMessage(StreamerConstants.CONTROL_SERVICE_POINT, StreamerConstants.VERSION_INFO_MESSAGE_ID, m_versionInfo.ToByteArray(), MessagePriority.Max);
        } // SendVersionInfo

        //
        // SendSystemTime
        //
        private void SendSystemTime()
        {
            SystemTime time = new SystemTime();

            ISendMessage isendMessage = this;
            // Sent after the version message on each connect, also at Max priority.
            isendMessage.SendMessage(StreamerConstants.CONTROL_SERVICE_POINT, StreamerConstants.TIME_INFO_MESSAGE_ID, time.ToByteArray(), MessagePriority.Max);
        } // SendSystemTime

    } // ClientStreamer

    /// <summary>
    /// Keep-alive state read and changed by OnKeepAlive and ReadCompleteCallback, always under the
    /// streamer's lock.
    /// </summary>
    public class KeepAliveTimerData
    {
        /// <summary>
        /// Replaced by startKeepAlive on every connect and disposed by _Close.
        /// </summary>
        public System.Threading.Timer Timer;
        //
        // Keep A Alive
        //
        // Interval for keep alives must be divisible by 5
        // SendCount is compared with KeepAliveResponse to determine latency
        public uint SendCount;
        /// <summary>
        /// Seconds left until the next request; below zero it counts the time since an unanswered
        /// request was sent.
        /// </summary>
        public int CountSec;
        /// <summary>
        /// Environment.TickCount when the last request was sent, used to work out the round trip.
        /// </summary>
        public int StartTimeMilliSec;
        /// <summary>
        /// Timer period in seconds; CountStartSec must be a multiple of it.
        /// </summary>
        public readonly int PeriodSec = 5;
        /// <summary>
        /// Value CountSec is reset to on each connect and on each keep-alive reply.
        /// </summary>
        public readonly int CountStartSec = 30;
        /// <summary>
        /// A request with no reply for more than this many seconds causes a disconnect.
        /// </summary>
        public readonly int ResponseWaitSec = 60;
        //
        // KeepAliveTimerData Constructor
        //
        public KeepAliveTimerData()
        {
            SendCount = 0;
            CountSec = CountStartSec;
            // With 30 and 5 this check passes; it ensures CountSec hits exactly 0 on a tick.
            if ((CountStartSec % PeriodSec) != 0)
                throw new ArgumentException("CountStartSec must be divisible by PeriodSec");
        }//KeepAliveTimerData
    };//class KeepAliveTimerData

    //
    // CommitMessage - return value is CommitMessage struct written as a little-endian binary stream
    //  Int64	TimeBegin
    //  UInt16	State
    //
    //  UInt32  payload size         in payload for compatibility AND to restrict total packet size
    //
    //
    internal class CommitMessage
    {
        //
        // TimeBegin - Time the commit process began 
        //
        private long m_TimeBegin;
        //
        // State - resend later / ok 
        //
        private ushort m_State;
        /// <summary>
        /// Codes for the State field read from the payload.
        /// </summary>
        public const ushort ResendLater = 0;
        public const ushort OK = 1;
        //
        // payload buffer
        //
        static readonly private int PayloadSize = 10;
        private uint m_idMessage;
        private uint m_servicePoint;
        /// <summary>
        /// Accepts only a 10-byte payload: an Int64 followed by a UInt16, read little-endian by
        /// BinaryReader. Any other length is logged as an error and leaves both fields at 0, so
        /// State reads as ResendLater; a null payload throws at the length check.
        /// </summary>
        public CommitMessage(byte[] payload, uint idMessage, uint servicePoint)
        {
            m_idMessage = idMessage;
            m_servicePoint = servicePoint;

            //
            // Parse payload to init member variables
            //
            if (payload.Length == PayloadSize)
            {
                using (MemoryStream ms = new MemoryStream(payload))
                using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms))
                {
                    m_TimeBegin = br.ReadInt64();
                    m_State = br.ReadUInt16();
                }//using
            }
            else
            {
                FileLog.WriteLine(this, FileLog.Category.E, string.Format("Payload size {0} expecting {1}", payload.Length, PayloadSize));
            }
        }//CommitMessage

        public string GetStateString
        {//get
            get
            {
                // Maps 0 and 1 to text; any other value read from the payload gives "Unknown".
                switch (m_State)
                {
                    case ResendLater:
                        return "Resend later";
                    case OK:
                        return "OK";
                    default:
                        return "Unknown";
                }//switch
            }//get
        }

        //
        // TimeBegin
        //
        public Int64 TimeBegin
        {
            get
            {
                return m_TimeBegin;
            }
        } // TimeBegin

        //
        // ResendLater, OK
        //
        public UInt16 State
        {
            get
            {
                return m_State;
            }
        }
        public uint IdMessage
        {
            get
            {
                return m_idMessage;
            }
        }
        public uint ServicePoint
        {
            get
            {
                return m_servicePoint;
            }
        }
    }//class CommitMessage
}//namespace MelroRen
