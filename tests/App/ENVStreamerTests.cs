/*
 * Tests the message link between two Communicator instances joined over a loopback TCP socket,
 * along with the file transfer and the push server built on top of it. Each test subscribes its
 * receivers and then calls Connect. Connect starts both ends at the same time, because Start
 * exchanges endpoint IDs. A receiver names the message types it handles in Types and answers
 * through the communicator passed to OnMessage. Dispose disconnects both ends and removes the
 * temporary folder used by the file tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.ENVStreamer;
using Xunit;

namespace Tests.App
{
    /// <summary>The local push protocol: two Communicators over a loopback socket.</summary>
    public class ENVStreamerTests : IDisposable
    {
        /// <summary>
        /// A message type that the tests use for both request and answer.
        /// </summary>
        const ushort Echo = 300;
        readonly Communicator server = new Communicator();
        readonly Communicator client = new Communicator();
        readonly string dir = Path.Combine(Path.GetTempPath(), "envstreamer-" + Guid.NewGuid().ToString("N"));

        /// <summary>Answers each message with a copy of its data.</summary>
        class EchoReceiver : IDataReceiver
        {
            public ushort[] Types { get { return new ushort[] { Echo }; } }
            public void OnMessage(Message m, ICommunicator communicator)
            {
                // The reply is built from m with GenerateResponse, and GetResponse on the sending
                // side returns it, so the data comes back unchanged.
                communicator.WriteMessage(Message.GenerateResponse(m, Echo, m.Data));
            }
        }

        /// <summary>Connects the two ends; Start exchanges the endpoint IDs, so both ends start at once.</summary>
        void Connect()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            // Accepts the one connection made above; the listener is not needed after that.
            Socket accepted = listener.AcceptSocket();
            listener.Stop();
            // The server's Start runs on a second thread and is joined after the client's Start
            // returns, so the two ends exchange IDs at the same time.
            var serverStart = new Thread(() => server.Start(accepted));
            serverStart.Start();
            client.Start(socket);
            serverStart.Join();
            Assert.True(client.IsConnected && server.IsConnected);
            // The client must see the server's own ID as its remote ID.
            Assert.Equal(server.LocalEndpointID, client.RemoteEndpointID);
        }

        public void Dispose()
        {
            // Also runs for tests that never called Connect, so both ends may be disconnected
            // without ever having been started.
            client.Disconnect();
            server.Disconnect();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void MessageArrivesWholeAndIsAnswered()
        {
            server.Subscribe(new EchoReceiver());
            Connect();
            // The fixed seed gives the same 100000 bytes on every run; the size checks that a
            // large message arrives whole.
            var data = new byte[100000];
            new Random(1).NextBytes(data);

            Message answer = client.GetResponse(new Message() { MessageType = Echo, Data = data }, 5000);

            Assert.Equal(Echo, answer.MessageType);
            Assert.Equal(data, answer.Data);
        }

        [Fact]
        public void UnansweredRequestTimesOut()
        {
            Connect();
            // No receiver on the server handles Echo, so nothing answers and GetResponse gives up
            // after 300 ms.
            Assert.Throws<TimeoutException>(() => client.GetResponse(new Message() { MessageType = Echo }, 300));
        }

        [Fact]
        public void FileTransferArrivesWhole()
        {
            string root = Path.Combine(dir, "in"), source = Path.Combine(dir, "out", "data.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            // That is 12411 bytes, which ends 123 bytes past a multiple of 4096 rather than on a
            // 4096 boundary.
            var content = new byte[3 * 4096 + 123];
            new Random(2).NextBytes(content);
            File.WriteAllBytes(source, content);
            // Writes incoming transfers under root. TransferComplete sets the event when a
            // transfer ends.
            var writer = new FileWriter(root);
            var complete = new ManualResetEvent(false);
            writer.TransferComplete += id => complete.Set();
            server.Subscribe(writer);
            Connect();

            client.QueueAdapter(new FileAdapter(source));

            Assert.True(complete.WaitOne(10000));
            // The file lands directly under root under its own name, without the sender's folders.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(root, "data.bin")));
        }

        [Fact]
        public void FileWriterRefusesAPathOutsideItsRoot()
        {
            string root = Path.Combine(dir, "in");
            var writer = new FileWriter(root);
            var header = new Message() { MessageType = MessageTypes.FILE_TRANSFER_MESSAGE };
            // A filename of .. would resolve to the parent of root.
            header.SerializeData(new FileHeader() { Filename = "..", AdapterID = Guid.NewGuid(), FragmentCount = 1, FragmentSize = 4096 });

            // OnMessage is called directly with no connection. The refusal must come before
            // anything is created, as the next assert shows that root was never made.
            Assert.Throws<UnauthorizedAccessException>(() => writer.OnMessage(header, server));
            Assert.False(Directory.Exists(root));
        }

        /// <summary>Accepts every announced transfer.</summary>
        class InitReceiver : IDataReceiver
        {
            public ushort[] Types { get { return new ushort[] { MessageTypes.FILE_TRANSFER_MESSAGE }; } }
            public void OnMessage(Message m, ICommunicator communicator)
            {
                // Answers every header with INIT and FragmentCount 1, so the sender goes on to
                // read a fragment.
                communicator.WriteMessage(Message.GenerateResponse(m, MessageTypes.INIT, MessageSerializer.Serialize(new InitTransferMessage() { FragmentCount = 1 })));
            }
        }

        /// <summary>A source whose first fragment cannot be read.</summary>
        class UnreadableAdapter : IENVDataAdapter
        {
            public readonly ManualResetEvent Failed = new ManualResetEvent(false);
            public event ProgressChangedHandler TransferProgress { add { } remove { } }
            public uint FragmentCount { get { return 1; } }
            public int FragmentSize { get; set; }
            public Message GetFragment(uint fragmentID) { Failed.Set(); throw new IOException("read error"); }
            public Message GetHeader() { return new Message() { MessageType = MessageTypes.FILE_TRANSFER_MESSAGE }; }
            public uint NextFragmentID { get { return 0; } }
            public long ByteCount { get { return 1; } }
            public string Name { get { return "unreadable"; } }
            /// <summary>
            /// Turns false once GetFragment has failed; WaitOne(0) only tests the event and does
            /// not wait.
            /// </summary>
            public bool HasData { get { return !Failed.WaitOne(0); } }
            public bool OnInit(InitTransferMessage initMessage) { return true; }
            public void Close() { }
            public Guid AdapterID { get; } = Guid.NewGuid();
        }

        [Fact]
        public void LinkStillAnswersAfterACancelThatFollowsAFailedTransfer()
        {
            server.Subscribe(new InitReceiver());
            client.Subscribe(new EchoReceiver());
            Connect();
            var adapter = new UnreadableAdapter();
            client.QueueAdapter(adapter);
            // Waits until the client has tried to read the fragment, which means the transfer has
            // failed.
            Assert.True(adapter.Failed.WaitOne(5000));

            // The data is a random Guid, so the cancel matches no adapter.
            server.WriteMessage(new Message() { MessageType = MessageTypes.CANCEL, Data = Guid.NewGuid().ToByteArray() });

            // The client's EchoReceiver must still answer within 3 seconds after the failed
            // transfer and the cancel.
            Message answer = server.GetResponse(new Message() { MessageType = Echo, Data = new byte[] { 1 } }, 3000);
            Assert.Equal(Echo, answer.MessageType);
        }

        /// <summary>Asks the push server that serves the data folder dir/data, for something in dir.</summary>
        Message AskPushServer<T>(StreamerMessage type, T request)
        {
            // dir/data is the folder being served; notes.txt sits one level up in dir, outside it.
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "notes");
            var data = Tests.Comm.StandIn.For<IPersistentData>(new Dictionary<string, object> { { "MainTopDirectoryPath", Path.Combine(dir, "data") } });
            var push = new StreamerServer(Tests.Comm.StandIn.For<IModel>(new Dictionary<string, object> { { "PersistentData", data } }));
            // push.Stop runs whether Connect and the request succeed or throw.
            try
            {
                server.Subscribe(push);
                Connect();
                // StreamerMessage values are sent as the ushort message type.
                var message = new Message() { MessageType = (ushort)type };
                message.SerializeData(request);
                return client.GetResponse(message, 5000);
            }
            finally { push.Stop(); }
        }

        [Fact]
        public void PushServerSendsNoFileOutsideItsDataFolder()
        {
            var answer = AskPushServer(StreamerMessage.GetFile, new GetFileMessage() { Filename = Path.Combine(dir, "notes.txt") }).DeserializeData<GetFileMessage>();
            // The file exists but lies outside the data folder, so the answer carries Access
            // instead of the file.
            Assert.Equal(ErrorCodes.Access, answer.ErrorCode);
        }

        [Fact]
        public void PushServerListsNoFolderOutsideItsDataFolder()
        {
            var answer = AskPushServer(StreamerMessage.ListDirectory, new StringMessage(dir)).DeserializeData<FlatDirectoryList>();
            // Listing dir, the parent of the data folder, is answered with NotFound.
            Assert.Equal(ErrorCodes.NotFound, answer.Status);
        }

        [Fact]
        public void DisconnectIsSeenByThePeer()
        {
            Connect();
            // Starts as Unknown, so a passing check shows the handler ran and set the reason.
            var reason = DisconnectReason.Unknown;
            var gone = new ManualResetEvent(false);
            server.Disconnected += (c, r) => { reason = r; gone.Set(); };

            client.Disconnect();

            Assert.True(gone.WaitOne(5000));
            Assert.Equal(DisconnectReason.Disconnected, reason);
            // After the client disconnects, the server must also report that it is no longer
            // connected.
            Assert.False(server.IsConnected);
        }
    }
}
