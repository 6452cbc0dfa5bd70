/*
 * Serves one local file as a series of fixed-size fragments on the sending side of a transfer. The
 * caller first calls GetHeader. It locks the fragment size, opens the file for shared reading,
 * computes the fragment count and returns a FILE_TRANSFER_MESSAGE carrying a FileHeader. The
 * receiver's InitTransferMessage then goes to OnInit, which may adopt the receiver's fragment size
 * and sets the index to resume from. GetFragment is then called for each index to wrap that slice
 * in a FILE_DATA_MESSAGE; HasData turns false once the last index is read, and Close releases the
 * stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ProtoBuf;

namespace PRIROLOR.BasicEnv.ENVStreamer
{
    public class FileAdapter : IENVDataAdapter
    {
        #region Instance variables

        /// <summary>
        /// Opened only by GetHeader, and read by GetFragment and OnInit, so those two rely on
        /// GetHeader having run first.
        /// </summary>
        private FileStream sourceStream;
        private string filename; //local filename
        /// <summary>
        /// Set by GetHeader, after which the FragmentSize setter throws, so the size can't drift
        /// from the count already sent in the header.
        /// </summary>
        private bool lockChunkSize; //determines whether or not the chunk size is locked

        /// <summary>
        /// Index expected next: GetFragment moves it past the fragment just read, and OnInit sets
        /// it to the receiver's resume offset.
        /// </summary>
        private uint nextChunkIndex; //current chunk index

        private uint fragmentCount;
        private long byteCount;

        private int fragmentSize = 4096;

        /// <summary>
        /// A new value for each adapter instance, carried in the header and in every fragment, so
        /// the receiver can keep concurrent transfers apart.
        /// </summary>
        private Guid fileID = System.Guid.NewGuid();
        public event ProgressChangedHandler TransferProgress;

        #endregion

        public FileAdapter(String filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("filename cannot be null or empty", "filename");
            }
            else if (!File.Exists(filename))
            {
                throw new ArgumentException(string.Format("404 - {0} - could not be found", filename ?? string.Empty), "filename");
            }

            this.filename = filename;

            Init();
        }

        private void Init()
        {
            // Closes any stream left open and ignores errors from doing so; at construction the
            // stream is still null, so nothing happens there.
            if (sourceStream != null)
            {
                try
                {
                    sourceStream.Close();
                }
                catch (Exception) { }
            }
        }

        #region Methods

        public string Name { get { return filename; } }

        /// <summary>
        /// Retrieve a section of the source file along with details to act as a substitute for a file
        /// </summary>
        public Message GetFragment(uint fragmentIndex)
        {
            // Valid indexes run from 0 to FragmentCount - 1; FragmentCount stays zero until
            // GetHeader runs, so every index is rejected before that.
            if (fragmentIndex >= this.FragmentCount)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            // Byte offset of the fragment, computed as a long: index 2 with size 4096 starts at
            // 8192.
            long streamSeekIndex = fragmentIndex * this.fragmentSize;
            int readLength = this.FragmentSize;

            if (sourceStream.Position != streamSeekIndex)
            {
                sourceStream.Seek(streamSeekIndex, SeekOrigin.Begin);
            }

            // The last fragment is cut to what remains: in a 10000-byte file with size 4096, index
            // 2 starts at 8192 and reads 1808 bytes instead of 4096.
            if (sourceStream.Position + this.FragmentSize >= sourceStream.Length)
            {
                readLength = (int)(sourceStream.Length - sourceStream.Position);
            }

            byte[] buffer = new byte[readLength];

            int read = sourceStream.Read(buffer, 0, buffer.Length);

            // A short read, such as a file that shrank after GetHeader measured it, throws instead
            // of sending a partial fragment.
            if (read != readLength)
            {
                throw new Exception("Unexpected end of file");
            }

            Message message = new Message() { MessageType = MessageTypes.FILE_DATA_MESSAGE };

            FileFragment fragment = new FileFragment()
            {
                AdapterID = this.fileID,
                FragmentID = fragmentIndex,
                Fragment = buffer 
            };
            
            message.Data = fragment.GetBytes();

            // Recorded even when fragments are requested out of order, so HasData and
            // NextFragmentID follow the most recent read.
            nextChunkIndex = fragmentIndex + 1;

            // Percent done after this fragment: with 4 fragments, index 0 reports 25 and index 3
            // reports 100.
            OnProgressChanged((int)((100f / (float)fragmentCount) * (float)(fragmentIndex + 1)));

            return message;
        }
        #endregion

        #region IENVDataAdapter Members

        public uint FragmentCount
        {
            get { return fragmentCount; }
        }

        public string SourceName
        {
            get { return filename; }
        }

        //Allows you to set the chunkSyze, but only if the header has not been created (and thus the source file hasn't been locked)
        public int FragmentSize
        {
            get { return fragmentSize; }
            set
            {
                if (lockChunkSize)
                {
                    throw new Exception("ChunkSize cannot be set after the header has been created");
                }

                if (value > 0)
                {
                    fragmentSize = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("ChunkSize cannot be less than or equal to 0 (zero)");
                }
            }
        }

        public Message GetHeader()
        {
            lockChunkSize = true;

            // Read-only with FileShare.Read: other readers may open the file during the transfer,
            // writers may not.
            sourceStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

            // Rounded up so a trailing partial fragment counts: 10000 bytes at 4096 gives 3, and
            // an empty file gives 0.
            fragmentCount = (uint)Math.Ceiling((double)sourceStream.Length / (double)fragmentSize);

            byteCount = sourceStream.Length;

            Message m = new Message() { MessageType = MessageTypes.FILE_TRANSFER_MESSAGE };

            FileHeader h = new FileHeader() { Filename = this.filename, AdapterID = fileID, FragmentCount = this.FragmentCount, FragmentSize = this.FragmentSize };

            m.Data = MessageSerializer.Serialize<FileHeader>(h);

            return m;
        }

        public uint NextFragmentID
        {
            get { return nextChunkIndex; }
        }

        public bool HasData
        {
            get { return nextChunkIndex < FragmentCount; }
        }

        public bool OnInit(InitTransferMessage initMessage)
        {
            int tsfSize = initMessage.FragmentSize;
            // Recomputes the count using the receiver's proposed size. The request is accepted
            // only if both the adapter ID and this count match it.
            uint tsfCount = (uint)Math.Ceiling((double)sourceStream.Length / (double)tsfSize);

            if (initMessage.AdapterID == fileID && initMessage.FragmentCount == tsfCount)
            {
                // Assigns the field directly, which skips the lock check in the FragmentSize
                // setter.
                this.fragmentSize = tsfSize;
                this.fragmentCount = tsfCount;

                // An offset equal to FragmentCount is accepted and leaves HasData false, so
                // nothing is left to send.
                if (initMessage.FragmentOffset < 0 || initMessage.FragmentOffset > FragmentCount)
                {
                    return false;
                }
                else
                {
                    this.nextChunkIndex = initMessage.FragmentOffset;
                    return true;
                }
            }

            return false;
        }


        #endregion

        private void OnProgressChanged(int progress)
        {
            if (TransferProgress != null)
            {
                TransferProgress(this, progress);
            }
        }

        public void Close()
        {
            if (this.sourceStream != null)
            {
                sourceStream.Close();
            }
        }

        public long ByteCount
        {
            get { return this.byteCount; }
        }

        public Guid AdapterID
        {
            get { return fileID; }
        }
    }
}
