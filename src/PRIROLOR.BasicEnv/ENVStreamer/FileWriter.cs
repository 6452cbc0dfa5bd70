/*
 * Receives file-transfer messages from remote communicators and writes the incoming files under a
 * root folder, resuming files that are already partly written. A header message resolves and
 * checks the destination path, opens or creates the file, and stores a FileOutput keyed by remote
 * endpoint and adapter ID. It then replies with the fragment offset to continue from. Data
 * messages are passed to that FileOutput until it reports no further fragments, and an
 * end-transfer message closes it early. Every access to the shared two-level transfer dictionary
 * locks on that dictionary, and progress, start and completion are reported through the three
 * events.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using System.Threading;
using System.Security.Cryptography;

using ProtoBuf;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public class FileWriter : IDataReceiver
    {
        public delegate void DownloadStartedHandler(string filename, Guid fileID);
        public event DownloadStartedHandler TransferStarted;

        public delegate void DownloadProgressHandler(Guid transferID, int progress);
        public event DownloadProgressHandler ProgressChanged;

        public delegate void DownloadCompleteHandler(Guid transferID);
        public event DownloadCompleteHandler TransferComplete;

        private struct TransferDescriptor
        {
            public string Filename;
            public Guid FileID;
        }
        private struct ProgressDescriptor
        {
            public Guid FileID;
            public int Progress;
        }

        /// <summary>
        /// The outer key is the remote endpoint ID and the inner key is the adapter ID of one file.
        /// Close and the end-transfer path drop an endpoint entry once its inner dictionary is
        /// empty.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, FileOutput>> currentTransfers = new Dictionary<Guid,Dictionary<Guid, FileOutput>>();
        private Dictionary<Guid, ICommunicator> associatedCommunicators = new Dictionary<Guid, ICommunicator>();

        /// <summary>
        /// Destination folder. Header paths are joined to it by plain string concatenation, so no
        /// separator is inserted between root and the incoming path section.
        /// </summary>
        private string root;
        /// <summary>
        /// These are the same three message types that OnMessage switches on.
        /// </summary>
        private ushort[] types = new ushort[] { MessageTypes.FILE_TRANSFER_MESSAGE, MessageTypes.FILE_DATA_MESSAGE, MessageTypes.FILE_END_TRANSFER };

        public ushort[] Types { get { return types; } }

        public FileWriter(string root)
        {
            this.root = root;
        }

        public void Cancel(Guid endpoint, Guid file)
        {
            Close(endpoint, file, true);
        }

        /// <summary>
        /// Cancel and a normal close both come through here. The file entry is removed even when it
        /// was not found, and the endpoint entry is removed once it holds no transfers.
        /// </summary>
        private void Close(Guid endpoint, Guid file, bool cancel)
        {
            lock (currentTransfers)
            {
                Dictionary<Guid, FileOutput> transfers;
                if (currentTransfers.TryGetValue(endpoint, out transfers))
                {
                    FileOutput o;
                    if (transfers.TryGetValue(file, out o))
                    {
                        if (cancel)
                        {
                            o.Cancel();
                        }
                        else
                        {
                            o.Close();
                        }
                    }
                    transfers.Remove(file);
                    if (transfers.Count == 0)
                    {
                        currentTransfers.Remove(endpoint);
                    }
                }
            }
        }

        private Message OnHeader(Message headerMessage, ICommunicator communicator)
        {
            FileHeader h = MessageSerializer.Deserialize<FileHeader>(headerMessage.Data);

            // Splits the sender's path into name and folder. For example, "C:\data\a.txt" gives
            // pathname "a.txt" at index 8 and pathsection "C:\data\". Splitting on ':' keeps
            // "\data\", so the folder becomes root + "\data\".
            string pathname = Path.GetFileName(h.Filename);
            int index = h.Filename.LastIndexOf(pathname);

            string pathsection = h.Filename.Remove(index, h.Filename.Length - index);
            string destinationFolder = root + pathsection.Split(Path.VolumeSeparatorChar).Last();
            string destinationFile = Path.Combine(destinationFolder, pathname);

            // Both paths are resolved to full paths before the check, so a name whose ".."
            // segments climb out of root is rejected before any folder or file is created.
            if (!IsWithinRoot(root, destinationFolder) || !IsWithinRoot(root, destinationFile))
            {
                throw new UnauthorizedAccessException(string.Format("{0} - is outside of the destination root", h.Filename));
            }

            InitTransferMessage m = new InitTransferMessage();
            m.AdapterID = h.AdapterID;
            m.FragmentSize = h.FragmentSize;
            m.FragmentCount = h.FragmentCount;

            lock (currentTransfers)
            {
                Dictionary<Guid, FileOutput> activeTransfers;

                if (!currentTransfers.TryGetValue(communicator.RemoteEndpointID, out activeTransfers))
                {
                    activeTransfers = new Dictionary<Guid,FileOutput>();
                    currentTransfers.Add(communicator.RemoteEndpointID, activeTransfers);
                }

                FileOutput o;
                // An adapter ID not yet seen for this endpoint starts a new output. A repeated
                // header for the same adapter reuses the stored one.
                if (!activeTransfers.TryGetValue(h.AdapterID, out o))
                {
                    FileStream ofs;
                    if (!File.Exists(destinationFile))
                    {
                        m.FragmentOffset = 0;

                        if (!Directory.Exists(destinationFolder))
                        {
                            Directory.CreateDirectory(destinationFolder);
                        }
                        ofs = File.Open(destinationFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    }
                    else
                    {
                        ofs = File.Open(destinationFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                        // Resumes from whole fragments only. With an existing length of 2500 and a
                        // fragment size of 1000, the offset is 2 and the position is 2000, so the
                        // partial third fragment is written again.
                        m.FragmentOffset = (uint)Math.Floor((double)ofs.Length / (double)h.FragmentSize);
                        ofs.Position = m.FragmentOffset * m.FragmentSize;
                    }

                    o = new FileOutput(m, ofs, communicator, h.Filename);

                    o.ChunkCount = h.FragmentCount;
                    o.ChunkSize = h.FragmentSize;

                    activeTransfers.Add(h.AdapterID, o);
                }
                else
                {
                    // For a known transfer, the reply uses the stored counts and derives the
                    // offset from the current stream length.
                    m.FragmentCount = o.ChunkCount;
                    m.FragmentSize = o.ChunkSize;
                    m.FragmentOffset = (uint)Math.Floor((double)o.OutputStream.Length / (double)h.FragmentSize);
                }

                // A file that is already fully written does not raise TransferStarted.
                if (m.FragmentOffset < m.FragmentCount)
                {
                    OnTransferStarted(h.Filename, h.AdapterID);
                }

                // A zero-fragment file is closed at once. Its 100% progress and completion events
                // are raised on a thread-pool thread rather than inside the lock.
                if (m.FragmentCount == 0)
                {
                    o.Close();
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate(object id)
                    {
                        Guid fileID = (Guid)id;

                        OnProgressChanged(fileID, 100);
                        OnTransferComplete(fileID);
                    }, m.AdapterID);

                    currentTransfers[communicator.RemoteEndpointID].Remove(m.AdapterID);
                }
            }
            // The reply is always a request for more fragments, including for complete or empty
            // files, and it tells the sender which fragment to start from.
            return new Message()
            {
                MessageType = MessageTypes.FILE_REQUEST_MORE_FRAGMENTS,
                Data = MessageSerializer.Serialize<InitTransferMessage>(m)
            };
        }

        /// <summary>
        /// Both paths get a trailing separator so that a sibling such as "/data/root2/" does not
        /// match the base "/data/root/". The comparison ignores case, and an empty root resolves to
        /// the root of the current drive.
        /// </summary>
        internal static bool IsWithinRoot(string root, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? Path.DirectorySeparatorChar.ToString() : root);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(path);
            if (!fullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullPath += Path.DirectorySeparatorChar;
            }

            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Closes every transfer normally rather than cancelling it, and leaves both dictionary
        /// levels empty.
        /// </summary>
        public void CloseAll()
        {
            lock (currentTransfers)
            {
                while (currentTransfers.Count > 0)
                {
                    KeyValuePair<Guid, Dictionary<Guid, FileOutput>> pair = currentTransfers.First();

                    while (pair.Value.Count > 0)
                    {
                        KeyValuePair<Guid, FileOutput> trans = pair.Value.First();

                        Close(pair.Key, trans.Key, false);
                        pair.Value.Remove(trans.Key);
                    }
                    currentTransfers.Remove(pair.Key);
                }
            }
        }

        /// <summary>
        /// Lookup falls through silently when the endpoint is unknown. An unknown adapter under a
        /// known endpoint throws KeyNotFoundException, which is caught below.
        /// </summary>
        private void OnFragment(FileFragment fragment, Guid endpoint)
        {
            try
            {
                Dictionary<Guid, FileOutput> transfers;
                lock (currentTransfers)
                if (currentTransfers.TryGetValue(endpoint, out transfers))
                {
                    FileOutput trans = transfers[fragment.AdapterID];

                    bool hasNext = trans.OnFragment(fragment);

                    // After the last fragment, the output is closed and removed. Completion is
                    // always raised, but 100% progress is reported only if the transfer was not
                    // cancelled.
                    if (!hasNext)
                    {
                        trans.Close();
                        transfers.Remove(fragment.AdapterID);
                        if (!trans.Cancelled)
                        {
                            OnProgressChanged(fragment.AdapterID, 100);
                            OnTransferComplete(fragment.AdapterID);
                        }
                        else
                        {
                            OnTransferComplete(fragment.AdapterID);
                        }
                    }
                    else
                    {
                        // For example, with ChunkCount 8 and FragmentID 3, progress is 100/8 × 4 =
                        // 50.
                        OnProgressChanged(fragment.AdapterID, (int)((100f / (float)trans.ChunkCount) * (float)(fragment.FragmentID + 1)));
                    }
                }
            }
            catch (KeyNotFoundException)
            {
                // This is reached when a fragment arrives for an adapter whose entry has already
                // been removed, for example by Cancel or an end-transfer message.
                Console.WriteLine("OnFragment: Key not found, transfer canceled? {0}", fragment.FragmentID);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Exceptions from OnHeader, such as a path outside root, propagate to the caller, and no
        /// reply is sent in that case. Message types other than the three handled are ignored.
        /// </summary>
        public void OnMessage(Message m, ICommunicator communicator)
        {
            switch (m.MessageType)
            {
                case MessageTypes.FILE_TRANSFER_MESSAGE: //Download is starting
                    communicator.WriteMessage(OnHeader(m, communicator));
                    break;
                case MessageTypes.FILE_DATA_MESSAGE: //Next fragment
                    OnFragment(new FileFragment(m.Data), communicator.RemoteEndpointID);
                    break;
                case MessageTypes.FILE_END_TRANSFER:
                    // The payload is the adapter's GUID bytes. The transfer is closed normally
                    // without raising any progress or completion event.
                    Guid adapterID = new Guid(m.Data);
                    lock (currentTransfers)
                    {
                        Dictionary<Guid, FileOutput> trans;
                        FileOutput o;
                        if (currentTransfers.TryGetValue(communicator.RemoteEndpointID, out trans))
                        {
                            if (trans.TryGetValue(adapterID, out o))
                            {
                                o.Close();
                                trans.Remove(adapterID);
                                if (trans.Count == 0)
                                {
                                    currentTransfers.Remove(communicator.RemoteEndpointID);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        #region Events

        /// <summary>
        /// Handlers run synchronously on the calling thread. From OnFragment this happens while the
        /// transfer lock is held.
        /// </summary>
        private void OnTransferComplete(Guid fileID)
        {
            if (TransferComplete != null)
            {
                TransferComplete(fileID);
            }
        }

        private void OnProgressChanged(Guid fileID, int progress)
        {
            if (ProgressChanged != null)
            {
                // The descriptor is filled and then unpacked straight back into the handler
                // arguments.
                ProgressDescriptor desc = new ProgressDescriptor() 
                { 
                    FileID = fileID, 
                    Progress = progress
                };

                ProgressChanged(desc.FileID, desc.Progress);
            }
        }

        private void OnTransferStarted(string filename, Guid fileID)
        {
            if (TransferStarted != null)
            {
                // Called from OnHeader while currentTransfers is locked, so handlers run inside
                // that lock.
                TransferDescriptor desc = new TransferDescriptor()
                {
                    Filename = filename,
                    FileID = fileID
                };

                TransferStarted(desc.Filename, desc.FileID);
            }
        }

        #endregion
    }
}
