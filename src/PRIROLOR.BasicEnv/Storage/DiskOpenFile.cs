/*
 * Holds an open stream on a DiskFile's disk path with a share mode that matches the requested
 * access; on Close it releases the stream and, for any access other than Read, touches the file so
 * its last write time reflects the write.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using System.IO;

namespace PRIROLOR.BasicEnv.Storage
{
    public class DiskOpenFile : PRIROLOR.BasicEnv.Storage.IStorageOpenFile
    {
        private Stream stream;
        private DiskFile diskFile;
        private FileAccess access;

        public DiskOpenFile(DiskFile diskFile, FileMode mode, FileAccess access)
        {
            this.diskFile = diskFile;
            string filepath = diskFile.Device.DevicePath + diskFile.FullPath;
            // Each access value also becomes the share mode, so other openers may only do what
            // this handle does; the stream uses a 4096-byte buffer and is opened here, so open
            // errors surface in the constructor.
            switch( access )
            {
            case FileAccess.Read:
                stream = new FileStreamWin32( filepath, mode, access, FileShare.Read, 4096);
                break;
            case FileAccess.ReadWrite:
                stream = new FileStreamWin32( filepath, mode, access, FileShare.ReadWrite, 4096);
                break;
            case FileAccess.Write:
                stream = new FileStreamWin32( filepath, mode, access, FileShare.Write, 4096);
                break;
            }
            this.access = access;
        }

        /// <summary>
        /// Close the open handle.
        /// </summary>
        public void Close()
        {
            if (stream == null)
            {
                return;
            }

            // The finally block nulls the stream even when closing throws, so a later Close or
            // Dispose returns early; if Close throws, the Touch is skipped.
            try
            {
                stream.Close();
                // If mode isn't read, then reset LastWriteTime.
                if (access != FileAccess.Read)
                {
                    this.diskFile.Touch();
                }
            }
            finally
            {
                stream = null;
            }
        }

        ~DiskOpenFile()
        {
            Dispose(false);
        }

        private bool disposed = false;
        protected void Dispose( bool disposing )
        {
            // The flag is set before Close runs, so repeat calls return early. Close runs only on
            // the Dispose path.
            if(!this.disposed)
            {
                this.disposed = true;
                lock( this )
                {
                    if (disposing)
                        Close();
                }
            }
        }

        public void Dispose()
        {
            System.GC.SuppressFinalize( this );
            Dispose( true );
        }

        #region IStorageOpenFile Members

        public FileAccess Access
        {
            get
            {
                return access;
            }
        }

        #endregion

        #region IStorageOpenNode Members

        public IStorageNode Node
        {
            get
            {
                return diskFile;
            }
        }

        /// <summary>
        /// Returns null once Close has run.
        /// </summary>
        public Stream Stream
        {
            get
            {
                return stream;
            }
        }

        #endregion
    }
}
