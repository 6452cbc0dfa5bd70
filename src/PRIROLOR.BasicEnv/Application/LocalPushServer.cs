/*
 * Runs a TCP server on port 5000 that accepts connections, wraps each socket in a Communicator
 * keyed by the remote endpoint's ID, and answers requests for the job/project tree, directory
 * listings and file contents, bounded by the model's main data directory. StreamerServer owns a
 * listener thread that loops in ContinuousAccept and subscribes itself to each new communicator as
 * its IDataReceiver. Incoming messages reach OnMessage, which dispatches by type through the table
 * built in CreateStubs. Slow requests are handed off so OnMessage does not wait on disk work: file
 * transfers go to ThreadedTransferWorker, project enumeration to ThreadedPersistentDataWorker, and
 * listings to thread-pool callbacks. The ProtoBuf contract classes at the top are the payloads
 * carried in those messages.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.ENVStreamer;



namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Built by OnDebugInfo: this server's local ID plus the Info of each communicator in
    /// connectedEndpoints at that moment.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class StreamerDebugInfo
    {
        [ProtoBuf.ProtoMember(1)]
        [CLSCompliant(false)]
        public DebugInfo[] CommunicatorDumps { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public Guid LocalID { get; set; }
    }

    /// <summary>
    /// Payload for GetFiles requests: the file paths to send. The parameterless constructor leaves
    /// Items null, which is why ThreadedTransferWorker replaces a null Items with an empty array.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class StringArrayMessage
    {
        public StringArrayMessage() { }
        public StringArrayMessage(string[] data)
        {
            // A null array becomes empty, so objects built through this constructor never have a
            // null Items.
            Items = data ?? new string[0];
        }
        [ProtoBuf.ProtoMember(1)]
        public string[] Items { get; set; }
    }

    /// <summary>
    /// Reply to ListDirectory: every file and directory under the requested folder in one flat
    /// array. Status is None on success and NotFound for any rejected request (see
    /// OnListDirectory).
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class FlatDirectoryList
    {
        [ProtoBuf.ProtoMember(1)]
        public DirectoryListItem[] Items { get; set; }

        [ProtoBuf.ProtoMember(2)]
        [CLSCompliant(false)]
        public ErrorCodes Status { get; set; }
    }

    [ProtoBuf.ProtoContract]
    public class DirectoryListItem
    {
        [ProtoBuf.ProtoMember(1)]
        public string Path { get; set; }

        [ProtoBuf.ProtoMember(2)]
        [CLSCompliant(false)]
        public ItemTypes Type { get; set; }
    }

    [ProtoBuf.ProtoContract]
    public class StringMessage
    {
        public StringMessage() { }
        public StringMessage(string data)
        {
            // A null string becomes empty, so Value is never null for objects built through this
            // constructor.
            Value = data ?? String.Empty;
        }
        [ProtoBuf.ProtoMember(1)]
        public string Value { get; set; }
    }

    /// <summary>
    /// Request for ThreadedTransferWorker's directory mode; OnGetDirectory drops it unless RootPath
    /// lies within the main data directory, and Recursive makes the walk descend into
    /// subdirectories.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class GetDirectoryMessage
    {
        [ProtoBuf.ProtoMember(1)]
        public string RootPath { get; set; }
    
        [ProtoBuf.ProtoMember(2)]
        public bool Recursive { get; set; }
    }

    /// <summary>
    /// Filled per project by DumpProjectsRecursive; FullPath is the storage folder path returned by
    /// BeginDiskAccess, while Path is copied from the project's own Path property.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class ProjectDescriptor
    {
        [ProtoBuf.ProtoMember(1)]
        public string TemplateType { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public bool IsValid { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public string TemplateName { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public string InstrumentType { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public string ApplicationDescription { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public string LastTask { get; set; }
        [ProtoBuf.ProtoMember(7)]
        public string Path { get; set; }
        [ProtoBuf.ProtoMember(8)]
        public string FullPath { get; set; }
    }

    /// <summary>
    /// Space figures are copied from the job's AvailableSpace and TotalSpace.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class JobDescriptor
    {
        [ProtoBuf.ProtoMember(1)]
        public long FreeSpace { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public long TotalSpace { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public bool HasAnnotations { get; set; }
    }

    /// <summary>
    /// Tells which descriptor in a StreamerDataNode is set: Job nodes carry JobDescriptor, Project
    /// nodes carry ProjectDescriptor.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public enum DataNodeType
    {
        [ProtoBuf.ProtoEnum(Name = "Project", Value = 0)]
        Project = 0,
        [ProtoBuf.ProtoEnum(Name = "Job", Value = 1)]
        Job = 1
    }

    /// <summary>
    /// Status carried in GetFileMessage and FlatDirectoryList. Other is ushort.MaxValue and is set
    /// in OnGetFile when building the file adapter throws.
    /// </summary>
    [CLSCompliant(false)]
    [ProtoBuf.ProtoContract]
    public enum ErrorCodes : ushort
    {
        [ProtoBuf.ProtoEnum(Name = "None", Value = 0)]
        None = 0,
        [ProtoBuf.ProtoEnum(Name = "NotFound", Value = 1)]
        NotFound = 1,
        [ProtoBuf.ProtoEnum(Name = "Access", Value = 2)]
        Access = 2,
        [ProtoBuf.ProtoEnum(Name = "NotImplemented", Value = 3)]
        NotImplemented = 3,
        [ProtoBuf.ProtoEnum(Name = "Other", Value = 65535)]
        Other = 65535,
    }

    /// <summary>
    /// Type codes matched against Message.MessageType. The codes this server handles are registered
    /// in CreateStubs and listed in the types array; others, such as DataNode, DirectoryList,
    /// DirectoryTree and FileNotFound, are used here as reply or notification types.
    /// </summary>
    [CLSCompliant(false)]
    public enum StreamerMessage : ushort
    {
        Undefined = 0,
        GetProjects = 256,
        ProjectDescriptor = 257,
        DataNode = 258,
        GetDirectory = 259,
        FileHeader = 128,
        FileFragment = 129,
        GetFile = 262,
        ListDirectory = 263,
        DirectoryList = 264,
        GetFiles = 265,
        StreamerDebug = 266,
        FileNotFound = 404,
        ListDirectoryTree = 130,
        DirectoryTree = 131,
    }

    /// <summary>
    /// One node of the job/project tree sent by ThreadedPersistentDataWorker, one message per node.
    /// ParentNode holds the parent job's Name, empty for a top job, so each message stands alone
    /// and the tree is carried by names.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class StreamerDataNode
    {
        [ProtoBuf.ProtoMember(1)]
        public string Name { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string ParentNode { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public DataNodeType Type { get; set; }

        [ProtoBuf.ProtoMember(4, IsRequired = false)]
        public ProjectDescriptor ProjectDescriptor { get; set; }

        [ProtoBuf.ProtoMember(5, IsRequired = false)]
        public JobDescriptor JobDescriptor { get; set; }

        [ProtoBuf.ProtoMember(6, IsRequired = false)]
        public StreamerDataNode[] Children { get; set; }
    }

    /// <summary>
    /// Used in both directions: the request carries Filename, and OnGetFile sends the same object
    /// back with ErrorCode and AdditionalInfo filled in.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class GetFileMessage
    {

        [ProtoBuf.ProtoMember(1)]
        public string Filename { get; set; }

        [ProtoBuf.ProtoMember(2)]
        [CLSCompliant(false)]
        public ErrorCodes ErrorCode { get; set; }

        [ProtoBuf.ProtoMember(3, IsRequired = false)]
        public string AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Listens for streamer clients, keeps one communicator per remote endpoint ID, and serves
    /// their requests against model.PersistentData.MainTopDirectoryPath.
    /// </summary>
    public class StreamerServer : IDataReceiver
    {
        #region Construction & Destruction

        /// <summary>
        /// The ID and the dispatch table are set before the listener thread starts, because
        /// ContinuousAccept stamps localID onto each new communicator and incoming messages are
        /// looked up in messageStubs. accepting starts true, so the thread enters its loop at once
        /// and Start does nothing until Stop or the loop's end clears it.
        /// </summary>
        public StreamerServer(IModel model)
        {
            DebugWrite("ENVStreamer -> Server Constructor");
            this.model = model;
            GetID();
            CreateStubs();

            connectionWorker = new Thread(DontRunMe);
            connectionWorker.Name = "ENVStreamer - Listener";
            connectionWorker.Start();
            DebugWrite("ENVStreamerServer -> End Constructor");
        }

        /// <summary>
        /// Maps each handled message type to its handler. Dictionary.Add throws on a repeated key,
        /// so this runs once per instance, and its keys must stay in step with the static types
        /// array.
        /// </summary>
        private void CreateStubs()
        {
            messageStubs.Add((ushort)StreamerMessage.GetProjects, OnProjectList);
            messageStubs.Add((ushort)StreamerMessage.GetDirectory, OnGetDirectory);
            messageStubs.Add((ushort)StreamerMessage.GetFile, OnGetFile);
            messageStubs.Add((ushort)StreamerMessage.GetFiles, OnGetFiles);
            messageStubs.Add((ushort)StreamerMessage.ListDirectory, OnListDirectory);
            messageStubs.Add((ushort)StreamerMessage.ListDirectoryTree, OnTreeDirectory);
            messageStubs.Add(DebugInfoMessageType, OnDebugInfo);
        }

        /// <summary>
        /// Sizes the array from connectedEndpoints.Count and copies each communicator's Info into
        /// it while holding the lock on that dictionary.
        /// </summary>
        void OnDebugInfo(Message m, ICommunicator communicator)
        {
            StreamerDebugInfo p = new StreamerDebugInfo();
            p.LocalID = localID;
            lock (connectedEndpoints)
            {
                p.CommunicatorDumps = new DebugInfo[connectedEndpoints.Count];
                int i = 0;
                foreach (ICommunicator com in connectedEndpoints.Values)
                {
                    p.CommunicatorDumps[i] = com.Info;
                    i++;
                }
            }
        }

        /// <summary>
        /// Reads LocalENVStreamerID from the application settings. A missing or empty value, one
        /// Guid cannot parse, or one that parses to Guid.Empty each yield a fresh random Guid, so
        /// localID is never empty; only a valid configured value stays the same from one run to the
        /// next.
        /// </summary>
        private void GetID()
        {
            String localid = System.Configuration.ConfigurationManager.AppSettings["LocalENVStreamerID"];
            if (String.IsNullOrEmpty(localid))
            {
                localID = Guid.NewGuid();
            }
            else
            {
                try
                {
                    localID = new Guid(localid);
                }
                catch
                {
                    localID = Guid.NewGuid();
                }
            }

            if (localID == Guid.Empty)
            {
                localID = Guid.NewGuid();
            }
            DebugWrite("ENVStreamerServer -> LocalID={0}", localID);
        }

        #endregion

        #region ContinuousAccept
        /// <summary>
        /// Debug request type; it lies outside the StreamerMessage codes and is registered
        /// alongside them.
        /// </summary>
        private const ushort DebugInfoMessageType = 1;
        Guid localID;
        /// <summary>
        /// One communicator per remote endpoint ID. A new connection whose ID is already present
        /// makes the older one disconnect (see ContinuousAccept); entries are removed in
        /// communicator_Disconnected.
        /// </summary>
        private Dictionary<Guid, ICommunicator> connectedEndpoints = new Dictionary<Guid, ICommunicator>();
        /// <summary>
        /// Dispatch table from message type to handler, filled once by CreateStubs and read by
        /// OnMessage.
        /// </summary>
        private Dictionary<ushort, Action<Message, ICommunicator>> messageStubs = new Dictionary<ushort, Action<Message, ICommunicator>>();
        private IModel model;
        TcpListener listener;
        Thread connectionWorker;
        /// <summary>
        /// Controls the accept loop and guards Start; true from construction.
        /// </summary>
        bool accepting = true;
        /// <summary>
        /// Workers per remote ID, filled by AddWorker; only the project list handler adds to it.
        /// </summary>
        Dictionary<Guid, List<IWorker>> endpointWorkers = new Dictionary<Guid, List<IWorker>>();

        /// <summary>
        /// Body of the listener thread: binds TCP port 5000 on every local address and runs the
        /// accept loop. ThreadAbortException from Stop ends the thread silently; other exceptions,
        /// such as failing to bind, are logged and also end it.
        /// </summary>
        private void DontRunMe()
        {
            try
            {
                listener = new TcpListener(new IPEndPoint(IPAddress.Any, 5000));
                listener.Start();
                ContinuousAccept();
            }
            catch (ThreadAbortException) { }
            catch (System.Exception e)
            {
                DebugWrite("ENVStreamer -> Caugh {0}", e);
            }
            finally
            {
                DebugWrite("ENVStreamer -> Connection listener thread exit, Accepting={0}", accepting);
            }
        }

        /// <summary>
        /// Accepts one socket per iteration until accepting becomes false. Each socket gets a new
        /// Communicator that is started before its remote ID is read; it is registered only if it
        /// is still connected after starting.
        /// </summary>
        private void ContinuousAccept()
        {
            DebugWrite("ENVStreamer -> Connection listener thread started, Accepting={0}", accepting);
            while (accepting)
            {
                try
                {
                    System.Net.Sockets.Socket s = listener.AcceptSocket();
                    DebugWrite("ENVStreamer -> Got Connection from {0}", s.RemoteEndPoint);
                    ICommunicator communicator = new PRIROLOR.BasicEnv.ENVStreamer.Communicator();
                    communicator.LocalEndpointID = localID;
                    communicator.Subscribe(this);
                    communicator.Start(s);
                    if (communicator.IsConnected)
                    {
                        DebugWrite("ENVStreamer -> Communicator for {0} created, rID={1}", communicator.RemoteEndpoint, communicator.RemoteEndpointID);
                        ICommunicator dupeCommunicator;
                        // A connection reusing a remote ID replaces the old one: the old
                        // communicator is disconnected first. Dictionary.Add below throws
                        // ArgumentException if the old entry is still present at that point, and
                        // that exception is handled by the catch below like any other accept
                        // failure.
                        if (connectedEndpoints.TryGetValue(communicator.RemoteEndpointID, out dupeCommunicator))
                        {
                            DebugWrite("ENVStreamer -> Disconnecting existing connection, rID={0}", communicator.RemoteEndpointID);
                            dupeCommunicator.Disconnect();
                        }

                        // Checked again because the new communicator may have dropped meanwhile;
                        // one that is no longer connected is not registered.
                        if (communicator.IsConnected)
                        {
                            connectedEndpoints.Add(communicator.RemoteEndpointID, communicator);
                            // Handlers are attached after registration, so a Disconnected event
                            // from this communicator finds its entry to remove.
                            communicator.Disconnected += new DisconnectedHandler(communicator_Disconnected);
                            communicator.TransferStarted += new TransferStartedHandler(communicator_TransferStarted);
                            communicator.TransferComplete += new TransferCompleteHandler(communicator_TransferComplete);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Stop sets listener to null, so AcceptSocket can then throw
                    // NullReferenceException; that case is not logged.
                    if (!(e is NullReferenceException))
                    {
                        DebugWrite("ENVStreamer -> Caught {0} in ContinuousAccept, Accepting={1}", e, accepting);
                    }
                    if (!accepting)
                        break;
                    // For any other failure while still accepting, the listener is rebuilt on the
                    // same port. If that fails, the thread sleeps 5 seconds; the next AcceptSocket
                    // fails again and leads back here, so rebinding is retried every 5 seconds.
                    try
                    {
                        if (listener != null)
                        {
                            listener.Stop();
                        }

                        listener = new TcpListener(new IPEndPoint(IPAddress.Any, 5000));
                        listener.Start();
                    }
                    catch
                    {
                        DebugWrite("ENVStreamer -> Unable to restart listener, sleeping 5 seconds");
                        Thread.Sleep(5000);
                    }
                }
            }
            // Leaves accepting false so Start can launch a new listener thread after the loop
            // ends.
            accepting = false;
        }

        /// <summary>
        /// Clears accepting before aborting the listener thread, then stops the listener,
        /// swallowing any error from that, and sets it to null.
        /// </summary>
        public void Stop()
        {
            accepting = false;
            connectionWorker.Abort();
            try { listener.Stop(); }
            catch { }
            listener = null;
        }

        /// <summary>
        /// Starts a new listener thread only when accepting is false, that is after Stop or after
        /// the accept loop has ended by itself.
        /// </summary>
        public void Start()
        {
            if (accepting)
                return;
            accepting = true;
            connectionWorker = new Thread(DontRunMe);
            connectionWorker.Name = "ENVStreamerServer - Listener";
            connectionWorker.Start();
        }

        /// <summary>
        /// Formats with String.Format, so args must match the placeholders in format, and passes
        /// the line with a trailing newline to NKDbgPrintfW.
        /// </summary>
        internal static void DebugWrite(String format, params object[] args)
        {
            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(String.Format(format, args) + Environment.NewLine);
        }

        void communicator_TransferComplete(IENVDataAdapter adapter)
        {
        }

        void communicator_TransferStarted(IENVDataAdapter adapter)
        {
        }

        /// <summary>
        /// Removes by remote ID, so the communicator must still report the RemoteEndpointID it was
        /// registered under.
        /// </summary>
        void communicator_Disconnected(ICommunicator communicator, DisconnectReason reason)
        {
            DebugWrite("ENVStreamer -> Communicator Disconnected, rID={0}, endpoint={1}, reason={2}", communicator.RemoteEndpointID, communicator.RemoteEndpoint, reason);
            connectedEndpoints.Remove(communicator.RemoteEndpointID);
        }
        #endregion

        #region IDataReceiver Implementation

        /// <summary>
        /// Starts a file-set transfer bounded by MainTopDirectoryPath; the worker checks each
        /// requested path against that root and queues an adapter or sends FileNotFound per file.
        /// </summary>
        private void OnGetFiles(Message m, ICommunicator communicator)
        {
            DebugWrite("ENVStreamer -> OnGetFiles, rID={0}", communicator.RemoteEndpointID);
            StringArrayMessage getFiles = m.DeserializeData<StringArrayMessage>();
            DebugWrite("ENVStreamer -> OnGetFiles, file count={0}", getFiles.Items.Length);
            ThreadedTransferWorker transferFilesWorker = new ThreadedTransferWorker(communicator, getFiles, m.MessageID, model.PersistentData.MainTopDirectoryPath);
            transferFilesWorker.Start();
        }

        /// <summary>
        /// Entry point for messages from subscribed communicators. Types with no entry in
        /// messageStubs are ignored with no reply. Handlers run on the calling thread, which is why
        /// the slow ones move their work to other threads.
        /// </summary>
        [CLSCompliant(false)]
        public void OnMessage(Message m, ICommunicator communicator)
        {
            DebugWrite("ENVStreamer -> OnMessage, type={0}", m.MessageType);
            Action<Message, ICommunicator> messageStub;
            if (messageStubs.TryGetValue(m.MessageType, out messageStub))
            {
                messageStub(m, communicator);
            }
        }

        /// <summary>
        /// The message types this receiver declares: the same seven codes that CreateStubs
        /// registers.
        /// </summary>
        [CLSCompliant(false)]
        public ushort[] Types { get { return types; } }

        /// <summary>
        /// Runs the project enumeration on its own thread and records the worker under the
        /// requester's remote ID.
        /// </summary>
        private void OnProjectList(Message m, ICommunicator communicator)
        {
            DebugWrite("ENVStreamer -> OnProjectList, rID={0}", communicator.RemoteEndpointID);

            ThreadedPersistentDataWorker worker = new ThreadedPersistentDataWorker(model, communicator, m.MessageID);
            
            AddWorker(worker, communicator.RemoteEndpointID);
            worker.Start();
        }

        /// <summary>
        /// Appends the worker to its endpoint's list, creating the list for the first worker of
        /// that remote ID.
        /// </summary>
        private void AddWorker(IWorker worker, Guid remoteID)
        {
            List<IWorker> list;
            if (endpointWorkers.TryGetValue(remoteID, out list))
            {
                list.Add(worker);
                return;
            }
            list = new List<IWorker>();
            list.Add(worker);
            endpointWorkers.Add(remoteID, list);
        }

        /// <summary>
        /// Bundles the message and its communicator into the single state object QueueUserWorkItem
        /// accepts; being a struct, it is boxed there and unboxed in the callback.
        /// </summary>
        struct ThreadParams
        {
            public ICommunicator Communicator;
            public Message Message;
        }

        /// <summary>
        /// A RootPath outside MainTopDirectoryPath is dropped with no reply. Otherwise a
        /// directory-mode worker queues every file under RootPath, descending only if Recursive is
        /// set.
        /// </summary>
        void OnGetDirectory(Message m, ICommunicator communicator)
        {
            DebugWrite("ENVStreamer -> OnGetDirectory, rID={0}", communicator.RemoteEndpointID);

            var data = MessageSerializer.Deserialize<GetDirectoryMessage>(m.Data);
            if (!IsWithinRoot(model.PersistentData.MainTopDirectoryPath, data.RootPath))
                return;

            ThreadedTransferWorker worker = new ThreadedTransferWorker(communicator, data, m.MessageID);
            worker.Start();
        }

        /// <summary>
        /// Replies at once with the request's GetFileMessage plus a status, then queues the file
        /// itself. The reply takes ID request+1, ResponseID of the request and the request's type:
        /// for a request with MessageID 7 that is ID 8, ResponseID 7, type GetFile.
        /// </summary>
        void OnGetFile(Message m, ICommunicator communicator)
        {
            Message response = new Message();
            response.MessageID = (short)(m.MessageID + 1);
            response.ResponseID = m.MessageID;
            response.MessageType = m.MessageType;

            GetFileMessage data = MessageSerializer.Deserialize<GetFileMessage>(m.Data);

            if (!IsWithinRoot(model.PersistentData.MainTopDirectoryPath, data.Filename))
            {
                data.ErrorCode = ErrorCodes.Access;
                data.AdditionalInfo = "The specified file is outside of the data folder";
            }
            else if (!File.Exists(data.Filename))
            {
                data.ErrorCode = ErrorCodes.NotFound;
                data.AdditionalInfo = "The specified file could not be found";
            }
            else
            {
                data.ErrorCode = ErrorCodes.None;
                data.AdditionalInfo = "OK";
            }

            FileAdapter ad;
            try 
            {
                // Only the Access case skips building an adapter. A NotFound status still tries
                // the FileAdapter constructor, and any exception from it turns the status into
                // Other with the exception's text.
                ad = data.ErrorCode == ErrorCodes.Access ? null : new FileAdapter(data.Filename);
            }
            catch (System.Exception ex)
            {
                ad = null;
                data.ErrorCode = ErrorCodes.Other;
                data.AdditionalInfo = ex.Message;
            }
            // The status reply is written before the adapter is queued, and no adapter is queued
            // when creation was skipped or threw.
            response.Data = MessageSerializer.Serialize(data);
            communicator.WriteMessage(response);

            if (ad != null)
                communicator.QueueAdapter(ad);
        }

        /// <summary>
        /// Runs on the thread pool. The reply starts as NotFound with no items and becomes None
        /// only when the path is non-empty, names an existing directory and lies within the data
        /// root.
        /// </summary>
        void OnListDirectory(Message m, ICommunicator communicator)
        {
            WaitCallback wc = (object o) =>
            {
                ThreadParams p = (ThreadParams)o;

                StringMessage data = p.Message.DeserializeData<StringMessage>();
                FlatDirectoryList l = new FlatDirectoryList() { Items = new DirectoryListItem[0], Status = ErrorCodes.NotFound };
                if (data != null && !String.IsNullOrEmpty(data.Value) && Directory.Exists(data.Value) && IsWithinRoot(model.PersistentData.MainTopDirectoryPath, data.Value))
                {
                    l = new FlatDirectoryList
                    {
                        Status = ErrorCodes.None,
                        Items = GetItems(data.Value),
                    };
                }
                // GenerateResponse links the reply to the request; its type is DirectoryList.
                Message r = Message.GenerateResponse(p.Message, (ushort)StreamerMessage.DirectoryList, MessageSerializer.Serialize(l));
                p.Communicator.WriteMessage(r);
            };

            ThreadParams tp = new ThreadParams() { Message = m, Communicator = communicator };
            ThreadPool.QueueUserWorkItem(wc, tp);
        }

        /// <summary>
        /// Builds a ListItem tree for ListRequest.Path on the thread pool. A null ListRequest gets
        /// no reply; a path outside the root gets a reply whose root node is a Directory without
        /// SubItems filled.
        /// </summary>
        void OnTreeDirectory(Message m, ICommunicator communicator)
        {
            WaitCallback wc = (object o) =>
            {
                ThreadParams p = (ThreadParams)o;
                ListRequest data = p.Message.DeserializeData<ListRequest>();
                if (data != null)
                {
                    ListResponse resp = new ListResponse();
                    resp.RootPath = data.Path;
                    ListItem root = new ListItem() { FullPath = data.Path, Type = ItemTypes.Directory };
                    // Starts at 0; FillNode increments it on entry, so the root call makes it 1.
                    int currDepth = 0;
                    if (IsWithinRoot(model.PersistentData.MainTopDirectoryPath, data.Path))
                        FillNode(ref root, data.Recurse, data.MaxDepth, ref currDepth);
                    resp.Root = root;

                    Message respMsg = Message.GenerateResponse(p.Message, (ushort)StreamerMessage.DirectoryTree);
                    respMsg.SerializeData(resp);
                    p.Communicator.WriteMessage(respMsg);
                }
            };

            ThreadParams tp = new ThreadParams() { Message = m, Communicator = communicator };
            ThreadPool.QueueUserWorkItem(wc, tp);
        }

        /// <summary>
        /// Returns a flat recursive listing: the folder's files first, then each subdirectory
        /// followed directly by everything beneath it. For root/a.txt and root/sub/b.txt the order
        /// is a.txt, sub, sub/b.txt. A subfolder that raises UnauthorizedAccessException or
        /// IOException is listed but its contents are skipped; errors on the top folder itself are
        /// not caught here.
        /// </summary>
        DirectoryListItem[] GetItems(String root)
        {
            List<DirectoryListItem> items = new List<DirectoryListItem>();

            var fileList = Directory.GetFiles(root);
            foreach (var file in fileList)
            {
                items.Add(new DirectoryListItem() { Path = file, Type = ItemTypes.File });
            }

            var dirList = Directory.GetDirectories(root);
            foreach (var dir in dirList)
            {
                items.Add(new DirectoryListItem() { Path = dir, Type = ItemTypes.Directory });
                try
                {
                    items.AddRange(GetItems(dir));
                }
                catch (UnauthorizedAccessException) { }
                catch (IOException) { }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Wraps FileWriter.IsWithinRoot so that any exception it raises, for example on a
        /// malformed path, counts as outside the root.
        /// </summary>
        internal static bool IsWithinRoot(string root, string path)
        {
            try
            {
                return FileWriter.IsWithinRoot(root, path);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #endregion

        #region new list tree
        /// <summary>
        /// Fills root.SubItems with its subdirectories, each filled recursively, followed by its
        /// files. A path that is not a directory returns at once, marked File if it exists as a
        /// file and otherwise left unchanged. A maxDepth of -1 removes the limit.
        /// </summary>
        void FillNode(ref ListItem root, bool recurse, int maxDepth, ref int currentDepth)
        {
            // currentDepth is shared by reference across the whole walk and incremented on every
            // call, never decremented, so it counts directories visited rather than nesting level.
            // With maxDepth 3: the root makes it 1 and expands, its first subdirectory 2 and
            // expands, that one's first child 3 and stops; every directory reached after that sees
            // 4 or more and is added without being expanded.
            currentDepth++;
            bool isDir = Directory.Exists(root.FullPath);

            if (isDir == false)
            {
                if (File.Exists(root.FullPath))
                {
                    root.Type = ItemTypes.File;
                }
                return;
            }

            var dirList = Directory.GetDirectories(root.FullPath);
            List<ListItem> subItems = new List<ListItem>();

            // Subdirectories are added only when the depth check passes; the files below are added
            // for every directory visited, even one whose subdirectories are left out.
            if ((maxDepth == -1) || (currentDepth < maxDepth))
            {
                foreach (var dir in dirList)
                {
                    ListItem item = new ListItem();
                    item.FullPath = dir;
                    item.Type = ItemTypes.Directory;
                    FillNode(ref item, recurse, maxDepth, ref currentDepth);
                    subItems.Add(item);
                }
            }

            var fileList = Directory.GetFiles(root.FullPath);
            foreach (var file in fileList)
            {
                // File entries get an empty SubItems array rather than null.
                ListItem item = new ListItem() { FullPath = file, Type = ItemTypes.File, SubItems = new ListItem[0] };
                subItems.Add(item);
            }

            root.SubItems = subItems.ToArray();
        }
        #endregion

        /// <summary>
        /// Declared types, kept in step with the keys CreateStubs registers.
        /// </summary>
        static readonly ushort[] types = new ushort[] 
        {
            (ushort)StreamerMessage.GetProjects,
            (ushort)StreamerMessage.GetDirectory,
            (ushort)StreamerMessage.GetFile,
            (ushort)StreamerMessage.ListDirectory,
            (ushort)StreamerMessage.ListDirectoryTree,
            (ushort)StreamerMessage.GetFiles,
            DebugInfoMessageType,
        };
    }

    public interface IWorker
    {
        void Start();
    }

    /// <summary>
    /// Queues FileAdapters onto one communicator from its own thread, in one of two modes chosen by
    /// the constructor: a directory walk (RunDirQueuer) or an explicit file list (RunSetQueuer).
    /// Both modes throttle on the communicator's queue length. The thread is created in the
    /// constructor, so Start can be called only once.
    /// </summary>
    public class ThreadedTransferWorker : IWorker
    {
        string root;
        string[] files;
        Thread worker;
        ICommunicator destination;
        bool recurse;
        short sourceID;

        /// <summary>
        /// This constructor makes no root check of its own; OnGetDirectory checks RootPath before
        /// calling it.
        /// </summary>
        [CLSCompliant(false)]
        public ThreadedTransferWorker(ICommunicator destination, GetDirectoryMessage message, short sourceID)
        {
            this.destination = destination;
            this.destination.Disconnected += new DisconnectedHandler(destination_Disconnected);
            this.root = message.RootPath;
            this.recurse = message.Recursive;
            this.sourceID = sourceID;
            worker = new Thread(RunDirQueuer);
        }

        /// <summary>
        /// When this worker's communicator disconnects, its pending transfers are cleared. Both
        /// constructors attach this handler, so it is in place before the thread starts.
        /// </summary>
        void destination_Disconnected(ICommunicator communicator, DisconnectReason reason)
        {
            if (communicator != destination) return;
            destination.ClearTransfers();
        }

        /// <summary>
        /// A null Items becomes an empty list, in which case the thread ends at once. root is the
        /// folder every listed file must lie within.
        /// </summary>
        [CLSCompliant(false)]
        public ThreadedTransferWorker(ICommunicator destination, StringArrayMessage files, short sourceID, string root)
        {
            this.destination = destination;
            this.files = files.Items ?? new string[0];
            this.destination.Disconnected += new DisconnectedHandler(destination_Disconnected);
            recurse = false;
            this.root = root;
            this.sourceID = sourceID;
            worker = new Thread(RunSetQueuer);
        }

        public void Start()
        {
            worker.Start();
        }

        /// <summary>
        /// Returns without work if the communicator has already gone. Any exception, such as a
        /// missing directory or a file that cannot be wrapped in a FileAdapter, ends the whole walk
        /// silently.
        /// </summary>
        void RunDirQueuer()
        {
            try
            {
                if (!destination.IsConnected) return;
                StreamerServer.DebugWrite("ThreadedTransferWorker -> Worker started, root={0}", root);
                QueueFiles(root, recurse);
                StreamerServer.DebugWrite("ThreadedTransferWorker -> Finished queueing files");
            }
            catch { }
        }

        /// <summary>
        /// Walks the list in order, checking the connection before each file and stopping once it
        /// is gone.
        /// </summary>
        void RunSetQueuer()
        {
            int toQueue = 0;
            int queued = 0;
            foreach (var file in files)
            {
                if (!destination.IsConnected) break;
                // A missing file or one outside root gets an unsolicited FileNotFound message
                // (MessageID 0, ResponseID -1) carrying the path as a StringMessage; a failed
                // write ends the loop.
                if (!File.Exists(file) || !StreamerServer.IsWithinRoot(root, file))
                {
                    Message m = new Message() { MessageID = (short)0, ResponseID = -1 };
                    m.MessageType = (ushort)StreamerMessage.FileNotFound;
                    m.SerializeData(new StringMessage(file));
                    try { destination.WriteMessage(m); }
                    catch (System.Exception) { break; }
                    continue;
                }
                FileAdapter ad;
                // A file that cannot be opened as an adapter is skipped with no message.
                try { ad = new FileAdapter(file); }
                catch (System.Exception) { continue; }
                // Once the queue reaches 50 times MaxRunningTransfers, the thread polls every 50
                // ms until it drops below 10 times that. With MaxRunningTransfers 4 it pauses at
                // 200 queued and resumes below 40.
                if (destination.QueueLength >= (50 * destination.MaxRunningTransfers))
                {
                    while (destination.QueueLength >= (10 * destination.MaxRunningTransfers))
                    {
                        Thread.Sleep(50);
                    }
                }
                destination.QueueAdapter(ad);
                toQueue++;
                // Progress is logged per batch of 100 times MaxRunningTransfers; with 4 that is
                // every 400 files, and a last partial batch is not logged.
                if (toQueue >= (100 * destination.MaxRunningTransfers))
                {
                    queued += toQueue;
                    StreamerServer.DebugWrite("ThreadedTransferWorker -> Queued {0}/{1} files", queued, files.Length);
                    toQueue = 0;
                }
            }
        }

        /// <summary>
        /// Queues the folder's files first, then with recurse set repeats depth-first for each
        /// subdirectory. It uses the same throttling as RunSetQueuer, but catches nothing per file,
        /// so one failure ends the walk in RunDirQueuer.
        /// </summary>
        void QueueFiles(String root, bool recurse)
        {
            var fileList = Directory.GetFiles(root, "*.*");
            foreach (var file in fileList)
            {
                FileAdapter ad = new FileAdapter(file);
                if (destination.QueueLength >= (50 * destination.MaxRunningTransfers))
                {
                    while (destination.QueueLength >= (10 * destination.MaxRunningTransfers))
                    {
                        Thread.Sleep(50);
                    }
                }
                destination.QueueAdapter(ad);
            }

            if (recurse)
            {
                var dirList = Directory.GetDirectories(root);
                foreach (var dir in dirList)
                {
                    QueueFiles(dir, recurse);
                }
            }
        }
    }

    /// <summary>
    /// Sends the model's job/project tree to one communicator on its own thread, one DataNode
    /// message per job or project.
    /// </summary>
    public class ThreadedPersistentDataWorker : IWorker
    {
        IModel model;
        ICommunicator receiver;
        Thread worker;
        short messageID;

        /// <summary>
        /// Instance lock, so it only keeps overlapping GetProjectList runs of this same worker
        /// apart.
        /// </summary>
        private object p_Lock = new object();

        [CLSCompliant(false)]
        public ThreadedPersistentDataWorker(IModel model, ICommunicator receiver, short messageID)
        {
            this.model = model;
            this.receiver = receiver;
            this.messageID = messageID;
        }

        /// <summary>
        /// Creates and starts a new thread on each call.
        /// </summary>
        public void Start()
        {
            worker = new Thread(GetProjectList);
            worker.Start();
        }

        /// <summary>
        /// Nothing is sent when there is no current device. With a current user, the top job of
        /// each of that user's devices is dumped; otherwise only the current device's top job. Top
        /// jobs are sent with an empty parent name.
        /// </summary>
        private void GetProjectList()
        {
            lock (p_Lock)
            {
                if (model.CurrentDevice != null)
                {
                    if (model.CurrentUser != null)
                    {
                        foreach (var device in model.CurrentUser.Devices)
                        {

                            IPersistentDataJob topJob = device.TopJob;
                            if (topJob != null)
                                DumpProjectsRecursive(topJob, String.Empty);
                        }
                    }
                    else
                    {
                        IPersistentDataJob topJob = model.CurrentDevice.TopJob;
                        if (topJob != null)
                            DumpProjectsRecursive(topJob, String.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Pre-order walk: the job's node, then one node per project of that job, then each child
        /// job recursively with this job's Name as parent. Every message reuses ID messageID+1 and
        /// ResponseID messageID, so a request with ID 7 receives all its nodes as ID 8, ResponseID
        /// 7.
        /// </summary>
        void DumpProjectsRecursive(IPersistentDataJob root, String parentName)
        {
            StreamerDataNode itemNode = new StreamerDataNode();
            itemNode.ParentNode = parentName;
            itemNode.Name = root.Name;
            itemNode.Type = DataNodeType.Job;
            itemNode.JobDescriptor = new JobDescriptor()
            {
                FreeSpace = root.AvailableSpace,
                HasAnnotations = root.HasAnnotations,
                TotalSpace = root.TotalSpace,
            };

            Message msg = new Message() { MessageID = (short)(messageID + 1), MessageType = (ushort)StreamerMessage.DataNode, ResponseID = messageID };
            msg.Data = MessageSerializer.Serialize(itemNode);

            // If the receiver is gone, this job's node, its projects and its child jobs are all
            // skipped.
            if (!receiver.IsConnected) return;
            receiver.WriteMessage(msg);

            foreach (IPersistentDataProject project in root.Projects)
            {
                ProjectDescriptor desc = new ProjectDescriptor();
                StreamerServer.DebugWrite("Dumping Project {0}", project.Name);
                desc.ApplicationDescription = project.ApplicationDescription;
                desc.InstrumentType = project.InstrumentType;
                desc.IsValid = project.IsValid;
                desc.LastTask = project.LastTask;
                desc.TemplateName = project.TemplateName;
                desc.TemplateType = project.TemplateType;
                desc.Path = project.Path;
                // The storage folder's path is taken from a read disk access that is ended at once
                // with EndDiskAccess(false); only the path string is kept.
                String path = project.StorageFolder.BeginDiskAccess(System.IO.FileAccess.Read);
                project.StorageFolder.EndDiskAccess(false);
                desc.FullPath = path;
                // The job's node and message object are reused for each project: JobDescriptor is
                // cleared so only ProjectDescriptor is set, and Data is reserialized before each
                // write.
                itemNode.JobDescriptor = null;
                itemNode.Type = DataNodeType.Project;
                itemNode.ProjectDescriptor = desc;
                itemNode.ParentNode = root.Name;
                itemNode.Name = project.Name;
                // After a break here the child jobs are still visited, but each stops at its own
                // connection check.
                if (!receiver.IsConnected) break;
                msg.Data = MessageSerializer.Serialize(itemNode);
                receiver.WriteMessage(msg);
            }

            foreach (IPersistentDataJob job in root.Jobs)
                DumpProjectsRecursive(job, root.Name);
        }
    }
}
