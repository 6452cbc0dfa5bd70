using System;
using System.IO;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;
using Directory = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory;

namespace PRIROLOR.Platform.Storage
{
    [CapabilityAttribute( "Rename", true )]
    [CapabilityAttribute( "Copy", true )]
    [CapabilityAttribute( "Modify", true )]
    [CapabilityAttribute( "Move", true )]
    [CapabilityAttribute( "Delete", true )]
    public abstract class DiskDirectoryNode : IStorageNode
    {
        public abstract void Refresh();
        public abstract IStorageOpenNode Open( FileAccess access );

        /// <summary>
        /// The marker file inside each folder that holds the folder's creation and last-write
        /// times.
        /// </summary>
        protected const string timestampFilename = "timestamp.dat";

        protected bool isDeleted = false;

        /// <summary>
        /// The parent must report the very same device instance. Passing DateTime.MinValue for a
        /// time makes it load lazily from disk.
        /// </summary>
        public DiskDirectoryNode( IStorageDevice device, IStorageFolder parentFolder, string fileName, StorageNodeType nodeType, DateTime creationTimeUtc, DateTime lastWriteTimeUtc)
        {
            this.parentFolder = parentFolder;
            this.fileName = fileName;
            this.nodeType = nodeType;
            if( ( parentFolder != null ) && ( parentFolder.Device != device ) )
            {
                throw new System.ArgumentOutOfRangeException("DiskDirectoryNode: device for parent folder isn't the same device as the one for the node");
            }
            this.device = device;
            fullPath = null;
            this.creationTimeUtc = creationTimeUtc;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
        }

        /// <summary>
        /// True for a drive root such as "C:\\" (three characters, ":\\" at index 1) or for "\\".
        /// </summary>
        private static bool IsTopDir( string path )
        {
            return ( (path.Length == 3 ) && ( path.Substring(1,2) == ":\\" ) ) || (( path == "\\" ));
        }

        /// <summary>
        /// Fails if the destination exists or either path is a top directory. Files are copied
        /// first, then subfolders recursively. The read-only bit is cleared on every copied file
        /// and subfolder.
        /// </summary>
        private static void CopyDir( string srcPath, string dstPath )
        {
            if( Directory.Exists( srcPath ) == false )
                throw new DirectoryNotFoundException("CopyDir: Source directory doesn't exist: " + srcPath);
            if( Directory.Exists( dstPath ) == true )
                throw new IOException("CopyDir: Destination directory already exist: " + dstPath);
            if( IsTopDir( srcPath ) || IsTopDir( dstPath ) )
                throw new IOException( "Cannot copy from or to the top directory '\\'" );

            // Create the destination directory
            Directory.CreateDirectory( dstPath );

            // First copy all the files
            foreach( string fileName in Directory.GetFiles( srcPath ) )
            {
                string subDstFileName = Path.Combine( dstPath, Path.GetFileName( fileName ) );
                File.Copy( fileName, subDstFileName );

                // Make the file writeable
                FileAttributes attrs = File.GetAttributes( subDstFileName );
                if( ( attrs & FileAttributes.ReadOnly) != 0 )
                {
                    File.SetAttributes( subDstFileName, attrs & ~FileAttributes.ReadOnly );
                }
            }

            // Then all the directories
            foreach( string dirName in Directory.GetDirectories( srcPath ) )
            {
                string subDstFileName = Path.Combine( dstPath, Path.GetFileName( dirName ) );
                DiskDirectoryNode.CopyDir( dirName, subDstFileName );

                // Make the directory writeable
                FileAttributes attrs = Directory.GetAttributes( subDstFileName );
                if( ( attrs & FileAttributes.ReadOnly) != 0 )
                {
                    Directory.SetAttributes( subDstFileName, attrs & ~FileAttributes.ReadOnly );
                }
            }
        }

        /// <summary>
        /// Uses the same guards as CopyDir, then moves the whole tree in one call.
        /// </summary>
        private static void MoveDir( string srcPath, string dstPath )
        {
            if( Directory.Exists( srcPath ) == false )
                throw new DirectoryNotFoundException("CopyDir: Source directory doesn't exist: " + srcPath);
            if( Directory.Exists( dstPath ) == true )
                throw new IOException("CopyDir: Destination directory already exist: " + dstPath);
            if( IsTopDir( srcPath ) || IsTopDir( dstPath ) )
                throw new IOException( "Cannot copy from or to the top directory '\\'" );

            Directory.Move( srcPath, dstPath );
        }

        /// <summary>
        /// Recursive: clears the bit on the folder itself first, then on its files, then descends
        /// into the subfolders.
        /// </summary>
        protected static void MakeDirectoryWriteable( string dirPath )
        {
            // Make the directory writeable
            FileAttributes attrs = Directory.GetAttributes( dirPath );
            if( ( attrs & FileAttributes.ReadOnly) != 0 )
            {
                Directory.SetAttributes( dirPath, attrs & ~FileAttributes.ReadOnly );
            }


            string[] srcFiles = Directory.GetFiles( dirPath );
            int numFiles = srcFiles.Length;
            for( int i=0; i<numFiles; i++)
            {
                string filePath = Path.Combine( dirPath, Path.GetFileName( srcFiles[i] ) );

                // Make the file writeable
                attrs = File.GetAttributes( filePath );
                if( ( attrs & FileAttributes.ReadOnly) != 0 )
                {
                    File.SetAttributes( filePath, attrs & ~FileAttributes.ReadOnly );
                }
            }

            string[] srcDirs = Directory.GetDirectories( dirPath );
            numFiles = srcDirs.Length;
            for( int i=0; i<numFiles; i++)
            {
                string subDirPath = Path.Combine( dirPath, Path.GetFileName( srcDirs[i] ) );
                DiskDirectoryNode.MakeDirectoryWriteable( subDirPath );
            }
        }



        ~DiskDirectoryNode()
        {
            Dispose(false);
        }

        protected bool disposed = false;

        public void Dispose()
        {
            System.GC.SuppressFinalize( this );
            Dispose( true );
        }

        protected virtual void Dispose( bool disposing )
        {
        }

        /// <summary>
        /// The root has no parent and cannot be deleted. With recursive false, only subfolders
        /// block the delete. Files in the folder are still removed, because Directory.Delete is
        /// always called with true.
        /// </summary>
        public void Delete( bool recursive )
        {
            if (this.isDeleted)
            {
                IsDeleted();
            }

            if( this.parentFolder == null )
            {
                throw new IOException("Cannot delete the top directory '\\'");
            }
            this.parentFolder.Nodes.Remove( this );

            if( recursive == false )
            {
                string[] subDirs = Directory.GetDirectories( device.DevicePath + this.FullPath );
                if( subDirs.Length > 0 )
                    throw new IOException( "The Node contains subnodes" );
            }

            string directoryPath = device.DevicePath + FullPath;
            // A read-only entry makes the delete fail with UnauthorizedAccessException. The tree
            // is then made writable and the delete retried once. A second failure propagates.
            try
            {
                Directory.Delete( directoryPath, true );
            }
            catch (UnauthorizedAccessException)
            {
                MakeDirectoryWriteable( directoryPath );
                Directory.Delete( directoryPath, true );
            }

            this.isDeleted = true;
            this.parentFolder.Touch();
        }

        /// <summary>
        /// There is no same-place shortcut here. Across devices, the move is a copy followed by a
        /// recursive delete.
        /// </summary>
        public void MoveTo( IStorageFolder destFolder, string newName )
        {
            if (this.isDeleted)
            {
                IsDeleted();
            }

            if( device.DevicePath != destFolder.Device.DevicePath )
            {
                CopyTo( destFolder, newName );
                Delete( true );
                return;
            }

            // The old path must be taken before parentFolder and fileName change.
            string newPath = Path.Combine( destFolder.FullPath, newName );
            string oldDevicePath = device.DevicePath + FullPath;
            string newDevicePath = destFolder.Device.DevicePath + newPath;
            this.parentFolder.Nodes.Remove( this );
            this.parentFolder.Touch();
            this.parentFolder = destFolder;
            this.fileName = newName;
            fullPath = null;
            this.parentFolder.Nodes.Add( this );

            // Move the directory
            DiskDirectoryNode.MoveDir( oldDevicePath, newDevicePath );

            // Virtual, so a derived folder can also drop the cached paths below it. The
            // destination is touched only after the move succeeds.
            this.ResetFullPath();
            destFolder.Touch();
        }

        public void MoveTo( IStorageFolder destFolder )
        {
            MoveTo( destFolder, Name );
        }

        /// <summary>
        /// The copy gets its creation time set, and the setter creates timestamp.dat in the new
        /// folder if it is missing.
        /// </summary>
        public void CopyTo( IStorageFolder destFolder, string newName )
        {
            if (this.isDeleted)
            {
                IsDeleted();
            }

			string newPath = Path.Combine( destFolder.FullPath, newName );
			string oldDevicePath = device.DevicePath + FullPath;
			string newDevicePath = destFolder.Device.DevicePath + newPath;

			// Copy the directory
			DiskDirectoryNode.CopyDir( oldDevicePath, newDevicePath );

			IStorageNode newDir = ((DiskFolder)destFolder).AddExistingNode( 
				newName, StorageNodeType.Folder );
            newDir.CreationTimeUtc = Utility.Win32.Time.GetSystemDateTime();
			destFolder.Touch();
        }

        public void CopyTo( IStorageFolder destFolder )
        {
            CopyTo( destFolder, Name );
        }

        public void Rename( string newName )
        {
            MoveTo( this.parentFolder, newName );
        }

        public IStorageFolder ParentFolder
        {
            get
            {
                return parentFolder;
            }
        }

        public IStorageNodeCollection ParentNodeCollection
        {
            get
            {
                return parentNodeCollection;
            }
            set
            {
                if ((this.parentNodeCollection != null) && (value != null))
                {
                    throw new InvalidOperationException("ParentNodeCollection cannot be set twice");
                }
                parentNodeCollection = value;
            }
        }

        public IStorageDevice Device
        {
            get
            {
                return device;
            }
        }

        public StorageNodeType Type
        {
            get
            {
                return nodeType;
            }
        }

        public string Name
        {
            get
            {
                return fileName;
            }
        }

        public string FullPath
        {
            get
            {
                if (this.isDeleted)
                {
                    IsDeleted();
                }

                if (fullPath == null)
                {
                    if (parentFolder == null)
                    {
                        fullPath = "\\";
                    }
                    else
                    {
                        string folderFullPath = parentFolder.FullPath;
                        if (folderFullPath == "\\")
                        {
                            fullPath = "\\" + fileName;
                        }
                        else
                        {
                            fullPath = folderFullPath + "\\" + fileName;
                        }
                    }
                }
                return fullPath;
            }
        }

        /// <summary>
        /// Only one access may be open at a time. A second call throws until EndDiskAccess runs.
        /// </summary>
        public string BeginDiskAccess( FileAccess access )
        {
            if (this.isDeleted)
            {
                IsDeleted();
            }

            if (isAccessed)
            {
                throw new System.IO.IOException("Cannot access the node as it is opened or accessed");
            }
            isAccessed = true;
            this.access = access;
            return device.DevicePath + FullPath;
        }

        /// <summary>
        /// Without a matching BeginDiskAccess this does nothing. A Read access never touches, even
        /// if wasModified is true.
        /// </summary>
        public void EndDiskAccess( bool wasModified )
        {
            if (isAccessed == false)
            {
                return;
            }
            isAccessed = false;
            if( wasModified && (access != FileAccess.Read))
            {
                Touch();
            }
        }

        private bool isAccessed = false;
        private FileAccess access;
        private IStorageFolder parentFolder;
        internal IStorageNodeCollection parentNodeCollection;
        private IStorageDevice device;
        protected StorageNodeType nodeType;
        private string fileName;
        private string fullPath;
        protected System.Collections.Hashtable hashTableName;

        private System.DateTime lastWriteTimeUtc = DateTime.MinValue;
        private System.DateTime creationTimeUtc = DateTime.MinValue;

        /// <summary>
        /// Prefers timestamp.dat. Any failure reading it falls back to the directory's own time.
        /// </summary>
        public virtual System.DateTime CreationTimeUtc
        {
            get
            {
                if (this.isDeleted)
                {
                    IsDeleted();
                }

                if (creationTimeUtc == DateTime.MinValue)
                {
                    string timestampPath = device.DevicePath + FullPath + "\\" + timestampFilename;

                    try
                    {
                        // Read the timestamp file's creation time
                        creationTimeUtc = File.GetCreationTimeBkUtc( timestampPath );
                    }
                    catch
                    {
                        // If the timestamp file can't be read, then read the directory's creation time
                        creationTimeUtc = Directory.GetCreationTimeBkUtc( device.DevicePath + FullPath );
                    }
                }
                return creationTimeUtc;
            }
            // Creates an empty timestamp.dat when missing, so setting a time adds a file to the
            // folder. That file counts in Size.
            set
            {
                if (this.isDeleted)
                {
                    IsDeleted();
                }

                string timestampPath = device.DevicePath + FullPath + "\\" + timestampFilename;

                if( File.Exists( timestampPath ) == false )
                {
                    File.Create( timestampPath ).Close();
                }
                // Set the creation time on the timestamp file
                File.SetCreationTimeBkUtc( timestampPath, value );
                creationTimeUtc = value;
            }
        }

        public virtual System.DateTime CreationTime
        {
            get
            {
                return CreationTimeUtc.ToLocalTime();
            }
            set
            {
                CreationTimeUtc = value.ToUniversalTime();
            }
        }

        public virtual System.DateTime LastWriteTimeUtc
        {
            get
            {
                if (this.isDeleted)
                {
                    IsDeleted();
                }

                if (lastWriteTimeUtc == DateTime.MinValue)
                {
                    string timestampPath = device.DevicePath + FullPath + "\\" + timestampFilename;

                    try
                    {
                        // Read the timestamp file's last write time
                        lastWriteTimeUtc = File.GetLastWriteTimeBkUtc( timestampPath );
                    }
                    catch
                    {
                        // If the timestamp file can't be read, then read the directory's last write time
                        lastWriteTimeUtc = Directory.GetLastWriteTimeBkUtc( device.DevicePath + FullPath );
                    }
                }
                return lastWriteTimeUtc;
            }
            // A deleted node still throws here, via FullPath.
            set
            {
                string timestampPath = device.DevicePath + FullPath + "\\" + timestampFilename;

                if( File.Exists( timestampPath ) == false )
                {
                    File.Create( timestampPath ).Close();
                }
                // Set the last write time on the timestamp file
                File.SetLastWriteTimeBkUtc( timestampPath, value );
                this.lastWriteTimeUtc = value;
            }
        }

        public virtual System.DateTime LastWriteTime
        {
            get
            {
                return LastWriteTimeUtc.ToLocalTime();
            }
            set
            {
                LastWriteTimeUtc = value.ToUniversalTime();
            }
        }

        /// <summary>
        /// Only UnauthorizedAccessException is swallowed, so a read-only location does not fail the
        /// calling operation. Other errors propagate.
        /// </summary>
        public virtual void Touch()
        {
            try
            {
                LastWriteTimeUtc = Utility.Win32.Time.GetSystemDateTime();
            }
            catch( UnauthorizedAccessException )
            {
                // Ignore this exception - we cannot write to the node, so we 
                // cannot update the lastwrite time.
            }
        }

        /// <summary>
        /// Sums file sizes through the whole tree on every call.
        /// </summary>
        private long DirectorySize( string path )
        {
            long totSize = 0;
            DirectoryInfo directory = new DirectoryInfo( path );

            foreach( FileInfo file in directory.GetFiles() )
            {
                totSize += file.Length;
            }
            foreach( DirectoryInfo subDirectory in directory.GetDirectories() )
            {
                totSize += DirectorySize( subDirectory.FullName );
            }
            return totSize;
        }

        public long Size
        {
            get
            {
                if (this.isDeleted)
                {
                    IsDeleted();
                }

                return DirectorySize( device.DevicePath + FullPath );
            }
        }

        /// <summary>
        /// Always throws.
        /// </summary>
        private void IsDeleted()
        {
            throw new InvalidOperationException( "Node "+this.fileName+" is no longer valid, it has been deleted" );
        }

        internal virtual void ResetFullPath()
        {
            this.fullPath = null;
        }

        #region ICapability Members

        public bool IsCapableOf( string capability )
        {
            return Capability.IsCapableOf( typeof( DiskDirectoryNode ), capability );
        }

        #endregion
    }
}
