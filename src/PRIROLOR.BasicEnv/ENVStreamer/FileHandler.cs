/*
 * Holds the receiving side of one file transfer and the byte layout of a single fragment.
 * FileOutput writes each FileFragment into an already opened stream at FragmentID times the
 * header's fragment size, flushing after every write. OnFragment's return value tells the caller
 * whether more fragments are expected. If the output is closed before the final fragment is
 * written, it sends FILE_END_TRANSFER with the transfer's ID over its communicator. FileFragment
 * packs a fragment as a 4-byte ID, a 16-byte GUID and the payload, and unpacks it the same way.
 */
using System;
using System.IO;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public class FileOutput
    {
        public InitTransferMessage Header { get; set; }
        public FileStream OutputStream { get { return stream; } }
        
        public uint ChunkCount { get; set; }
        public int ChunkSize { get; set; }

        public bool Cancelled { get { return cancelled; } }
        public string SourceFilename { get { return sourceFilename; } }

        /// <summary>
        /// Serializes OnFragment, so two fragments for the same file can't interleave their seek
        /// and write.
        /// </summary>
        private object writeLock = new object();

        private FileStream stream;
        private bool cancelled;
        private string sourceFilename;
        private uint lastFragmentID;
        private bool complete;
        private ICommunicator communicator;
        private System.Guid fileID;

        public FileOutput(InitTransferMessage header, FileStream outputStream, ICommunicator communicator, string sourceFilename)
        {
            this.fileID = header.AdapterID;
            this.communicator = communicator;
            Header = header;
            // A transfer with no fragments counts as complete from the start, so OnFragment
            // ignores anything sent for it.
            this.complete = Header.FragmentCount == 0;
            stream = outputStream;
            this.sourceFilename = sourceFilename;
        }

        public void Cancel()
        {
            this.cancelled = true;
            Close();
        }

        public void Close()
        {
            if (OutputStream != null)
            {
                OutputStream.Close();
            }
            // Completion is judged by whether the last fragment written was the final index, not
            // by how many fragments were written.
            complete = lastFragmentID == Header.FragmentCount - 1;
            
            // An unfinished transfer on a live connection is marked cancelled, and the sender is
            // told by ID to stop.
            if (!complete && communicator.IsConnected)
            {
                cancelled = true;
                Message m = new Message() 
                { 
                    MessageType = MessageTypes.FILE_END_TRANSFER, 
                    Data = fileID.ToByteArray() 
                };
                communicator.WriteMessage(m);
            }
        }

        public bool OnFragment(FileFragment fragment)
        {
            lock (writeLock)
            {
                if (!cancelled && !complete)
                {
                    // Fragments may arrive in any order, so each one seeks to FragmentID ×
                    // FragmentSize, computed in 64 bits: fragment 3 of size 4096 lands at 12288.
                    if (OutputStream.Position != (long)(((ulong)fragment.FragmentID) * (ulong)(this.Header.FragmentSize)))
                    {
                        OutputStream.Position = (long)(((ulong)fragment.FragmentID) * (ulong)(this.Header.FragmentSize));
                    }
                    OutputStream.Write(fragment.Fragment, 0, fragment.Fragment.Length);

                    OutputStream.Flush();

                    lastFragmentID = fragment.FragmentID;
                    // Returns false once the final index is written, and also when the transfer
                    // was already cancelled or complete; true means more fragments are expected.
                    if (fragment.FragmentID >= Header.FragmentCount - 1)
                    {
                        complete = true;
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
    }

    public class FileFragment
    {
        public FileFragment()
        { }

        public FileFragment(byte[] source)
        {
            FromBytes(source);
        }

        #region Instance Properties

        public uint FragmentID { get; set; }
        public Guid AdapterID { get; set; }
        public byte[] Fragment { get; set; }

        #endregion

        #region Public Methods

        public byte[] GetBytes()
        {
            if (Fragment == null)
            {
                Fragment = new byte[0];
            }

            // Layout: 4-byte FragmentID in BitConverter's platform byte order, then the 16
            // AdapterID bytes, then the payload. A 1000-byte payload gives 1020 bytes.
            byte[] returnData = new byte[4 + 16 + Fragment.Length];
            byte[] uLongBytes = BitConverter.GetBytes(this.FragmentID);
            byte[] guidBytes = this.AdapterID.ToByteArray();

            int writeIndex = 0;
            Array.Copy(uLongBytes, returnData, uLongBytes.Length);
            writeIndex += uLongBytes.Length;
            
            Array.Copy(guidBytes, 0, returnData, writeIndex, guidBytes.Length);
            writeIndex += guidBytes.Length;

            Array.Copy(Fragment, 0, returnData, writeIndex, Fragment.Length);

            return returnData;
        }

        public void FromBytes(byte[] data)
        {
            int readIndex = 0;
            this.FragmentID = BitConverter.ToUInt32(data, readIndex);
            readIndex += 4;

            byte[] guid = new byte[16];

            Array.Copy(data, readIndex, guid, 0, guid.Length);
            readIndex += guid.Length;

            this.AdapterID = new Guid(guid);
            // The payload is everything after the fixed 20-byte prefix, and input shorter than 20
            // bytes throws.
            this.Fragment = new byte[data.Length - 20];
            Array.Copy(data, readIndex, this.Fragment, 0, this.Fragment.Length);
        }

        #endregion
    }
}
