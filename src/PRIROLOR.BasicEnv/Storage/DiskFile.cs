/*
 * Represents files and directories on a disk device as storage nodes, and maps each node's logical
 * backslash path onto the disk by putting the device's DevicePath in front of it. DiskFile and
 * DiskDirectoryNode both cache their full path and timestamps, with DateTime.MinValue meaning "not
 * loaded yet". Whenever a node is deleted, moved or copied, they keep the parent folder's Nodes
 * collection and last write time in step. A move within one device renames on disk, while a move
 * across devices copies and then deletes. After a node is deleted, its flag makes path and
 * timestamp access throw InvalidOperationException. Directories keep their times on a
 * timestamp.dat file inside them, and fall back to the directory's own times when that file can't
 * be read.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;
using Directory = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory;
using Win32 = PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Storage
{
    /// <summary>
    /// A single file node whose name and parent can change through MoveTo and Rename; every disk
    /// operation builds its path as device.DevicePath followed directly by FullPath.
    /// </summary>
    public class DiskFile : IStorageFile
    {
        /// <summary>
        /// Clears only the ReadOnly bit and keeps the other attributes, so a moved or copied
        /// read-only file can be written and deleted through this node afterwards.
        /// </summary>
        private static void MakeFileWriteable( string filePath )
        {
            // Make the file writeable
            FileAttributes attrs = File.GetAttributes( filePath );
            if( ( attrs & FileAttributes.ReadOnly) != 0 )
            {
                File.SetAttributes( filePath, attrs & ~FileAttributes.ReadOnly );
            }
        }

        /// <summary>
        /// Set by Delete; from then on the guarded members call NotValid and throw.
        /// </summary>
        private bool isDeleted = false;
		/// <summary>
		/// DateTime.MinValue marks the value as not yet read from disk; the getter loads it once
		/// and then serves the cached value.
		/// </summary>
		private System.DateTime lastWriteTimeUtc = DateTime.MinValue;
        private System.DateTime creationTimeUtc = DateTime.MinValue;

        public DiskFile( IStorageFolder parentFolder, string fileName)
        {
            this.parentFolder = parentFolder;
            this.fileName = fileName;
            fullPath = null;
            // The device is captured once here and is not updated by a same-device MoveTo, because
            // that case requires the destination to have the same DevicePath.
            device = parentFolder.Device;
        }

        ~DiskFile()
        {
            Dispose(false);
        }

        protected bool disposed = false;

        #region IStorageFile Members

        /// <summary>
        /// Maps the requested access to an open mode: Read opens an existing file and fails if it
        /// is missing, Write creates or truncates the file, and ReadWrite opens the file or creates
        /// it when absent.
        /// </summary>
        public virtual IStorageOpenNode Open( FileAccess access )
        {
            if (isDeleted)
            {
                NotValid();
            }

            string filepath = device.DevicePath + FullPath;

            var mode = FileMode.OpenOrCreate;

            if (access == FileAccess.Read)
            {
                mode = FileMode.Open;
            } else if (access == FileAccess.Write)
            {
                mode = FileMode.Create;
            }
            else
            {
                mode = FileMode.OpenOrCreate;
            }

            // DiskOpenFile opens the stream immediately, so open errors such as a missing file for
            // Read are raised here.
            return new DiskOpenFile( this, mode, access );
        }

        protected void Dispose( bool disposing )
        {
        }

        public void Dispose()
        {
            System.GC.SuppressFinalize( this );
            Dispose( true );
        }

        /// <summary>
        /// Order matters: the disk file is removed first, so a failing delete leaves the node
        /// registered and valid; only after success is it dropped from the parent, the parent
        /// touched and the node marked deleted.
        /// </summary>
        public void Delete( bool recursive )
        {
            if (isDeleted)
            {
                NotValid();
            }

            File.Delete( ((DiskDevice)device).DevicePath +  FullPath );
            this.parentFolder.Nodes.Remove( this );
            this.parentFolder.Touch();
            this.isDeleted = true;
        }

        /// <summary>
        /// Returns without doing anything when the destination folder and name are the current
        /// ones; otherwise it moves across devices by copy and delete, or within one device by a
        /// disk rename.
        /// </summary>
        public void MoveTo( IStorageFolder destFolder, string newName )
        {
            if (this.isDeleted)
            {
                NotValid();
            }

            // Check if we already are in the destination folder and nothing is to happen
            if( ( destFolder == this.parentFolder )
                && ( newName == Name ) )
            {
                return;
            }

            // Across devices this object ends up deleted, and the copy is represented by the new
            // node that CopyTo registers in the destination folder.
            if( device.DevicePath != destFolder.Device.DevicePath)
            {
                CopyTo( destFolder, newName );
                Delete( true );
                return;
            }

            // The cached path is rebuilt from the destination folder, e.g. destination "\\docs"
            // and name "b.txt" give "\\docs\\b.txt".
            string newPath = Path.Combine( destFolder.FullPath, newName );
            string oldDevicePath = device.DevicePath + FullPath;
            string newDevicePath = destFolder.Device.DevicePath + newPath;
            // Move the file
            File.Move( oldDevicePath, newDevicePath );
            // Removal and the first Touch must run before parentFolder is reassigned, so that they
            // reach the old folder; the second Touch and Add then reach the new one.
            this.parentFolder.Nodes.Remove( this );
            this.parentFolder.Touch();
            this.parentFolder = destFolder;
            this.fileName = newName;
            this.fullPath = newPath;
            this.parentFolder.Touch();
            this.parentFolder.Nodes.Add( this );

            MakeFileWriteable( newDevicePath );
        }

        public void MoveTo( IStorageFolder destFolder )
        {
            MoveTo( destFolder, Name );
        }

        /// <summary>
        /// Leaves this node unchanged and registers a separate node for the copy in the
        /// destination; copying onto itself (same folder and name) is a no-op.
        /// </summary>
        public void CopyTo( IStorageFolder destFolder, string newName )
        {
            if (this.isDeleted)
            {
                NotValid();
            }

            // Check if we already are in the destination folder and nothing is to happen
            if( ( destFolder == this.parentFolder )
                && ( newName == Name ) )
            {
                return;
            }

            string newPath = Path.Combine( destFolder.FullPath, newName );
            string oldDevicePath = device.DevicePath + FullPath;
            string newDevicePath = destFolder.Device.DevicePath + newPath;

            File.Copy( oldDevicePath, newDevicePath );
            // The copy is made writeable so that it can later be modified or deleted even when the
            // source was read-only.
            MakeFileWriteable( newDevicePath );
            IStorageNode newFile = ((DiskFolder)destFolder).AddExistingNode( newName, StorageNodeType.File );
            // The copied file is stamped with the current system time as its creation time,
            // through the new node so that its cached value matches the disk.
            newFile.CreationTimeUtc = Win32.Time.GetSystemDateTime();
            destFolder.Touch();
        }

        public void CopyTo( IStorageFolder destFolder )
        {
            CopyTo( destFolder, Name );
        }

        /// <summary>
        /// A rename is a same-folder MoveTo, so it takes the disk-rename branch and re-registers
        /// the node in its parent.
        /// </summary>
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

        /// <summary>
        /// The collection can be assigned once; assigning null is always allowed, so after clearing
        /// it a new collection can be set, but replacing one non-null collection with another
        /// throws.
        /// </summary>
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

        public virtual StorageNodeType Type
        {
            get
            {
                return StorageNodeType.File;
            }
        }

        public string Name
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Computed on first use and cached until ResetFullPath; the root case avoids a doubled
        /// separator, e.g. parent "\\" gives "\\a.txt" and parent "\\docs" gives "\\docs\\a.txt".
        /// </summary>
        public string FullPath
        {
            get
            {
                if (this.isDeleted)
                {
                    NotValid();
                }

                if (fullPath == null)
                {
                    // A null parent makes the path the root "\\".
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

        private IStorageDevice device;
        private IStorageFolder parentFolder;
        internal IStorageNodeCollection parentNodeCollection;
        private string fileName;
        private string fullPath;

        /// <summary>
        /// Clears the cached path so that the next FullPath read rebuilds it from the parent's
        /// current path, which is needed after an ancestor changes its path.
        /// </summary>
        internal virtual void ResetFullPath()
        {
            this.fullPath = null;
        }

        public System.DateTime CreationTimeUtc
        {
            get
            {
                if (this.isDeleted)
                {
                    NotValid();
                }

                // The disk is read only while the cache holds the MinValue marker; later changes
                // made outside this node are not seen.
                if (creationTimeUtc == DateTime.MinValue)
                {
                    creationTimeUtc = File.GetCreationTimeBkUtc( device.DevicePath + FullPath );
                }
                return creationTimeUtc;
            }
            set
            {
                // The setter has no deleted check of its own, but FullPath throws for a deleted
                // node before any disk write happens.
                File.SetCreationTimeBkUtc( device.DevicePath + FullPath, value );
                creationTimeUtc = value;
            }
        }

        public System.DateTime CreationTime
        {
            get
            {
                // Converts the cached UTC value to local time, and the setter converts back, so
                // the UTC property stays the single source.
                return CreationTimeUtc.ToLocalTime();
            }
            set
            {
                CreationTimeUtc = value.ToUniversalTime();
            }
        }

        public System.DateTime LastWriteTimeUtc
        {
            get
            {
                if (isDeleted)
                {
                    NotValid();
                }

				if (lastWriteTimeUtc == DateTime.MinValue)
				{
                    // The disk value is cached after the first read, so later reads don't query
                    // the file system.
                    lastWriteTimeUtc = File.GetLastWriteTimeBkUtc( device.DevicePath + FullPath );
				}
				return lastWriteTimeUtc;
            }
            set
            {
                // The disk is written before the cache is updated, so a failed write leaves the
                // cached time as it was.
                File.SetLastWriteTimeBkUtc( device.DevicePath + FullPath, value );
				lastWriteTimeUtc = value;
			}
        }

        public System.DateTime LastWriteTime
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
        /// Goes through the LastWriteTimeUtc setter, so both the disk file and the cache get the
        /// current system time.
        /// </summary>
        public void Touch()
        {
            LastWriteTimeUtc = Win32.Time.GetSystemDateTime();
        }

        /// <summary>
        /// Not cached: each read creates a new FileInfo, so the value reflects the file's current
        /// length on disk.
        /// </summary>
        public long Size
        {
            get
            {
                if (isDeleted)
                {
                    NotValid();
                }

                FileInfo finfo = new FileInfo( device.DevicePath + FullPath );

                return finfo.Length;
            }
        }

        /// <summary>
        /// Hands out the raw disk path for direct access; the caller pairs it with EndDiskAccess,
        /// passing whether it changed the file.
        /// </summary>
        public string BeginDiskAccess( FileAccess access )
        {
            if (isDeleted)
            {
                NotValid();
            }

            return device.DevicePath + FullPath;
        }

        /// <summary>
        /// Updates the last write time only when the caller reports a change.
        /// </summary>
        public void EndDiskAccess( bool wasModified )
        {
            if( wasModified )
            {
                Touch();
            }
        }

        public void Refresh()
        {
        }

        #endregion

        #region ICapability Members

        /// <summary>
        /// Asks Capability with the DiskDirectoryNode type, the type that carries the
        /// CapabilityAttribute declarations below.
        /// </summary>
        public bool IsCapableOf( string capability )
        {
            return Capability.IsCapableOf( typeof(DiskDirectoryNode), capability );
        }

        #endregion

        /// <summary>
        /// Always throws; callers use it as the guard against working with a deleted file.
        /// </summary>
        private void NotValid()
        {
            throw new System.InvalidOperationException("File " + this.fileName + " is no longer valid");
        }
    }

    /////////////////////////////////////////////////////////////////////////////////

    [CapabilityAttribute( "Rename", true )]
    [CapabilityAttribute( "Copy", true )]
    [CapabilityAttribute( "Modify", true )]
    [CapabilityAttribute( "Move", true )]
    [CapabilityAttribute( "Delete", true )]
    public abstract class DiskDirectoryNode : IStorageNode
    {
        /// <summary>
        /// Abstract base for directory-backed nodes; the node type and the initial timestamps come
        /// from the constructor.
        /// </summary>
        public abstract void Refresh();
        public abstract IStorageOpenNode Open( FileAccess access );

        /// <summary>
        /// The name of the file inside each directory whose creation and last write times stand in
        /// for the directory's own times.
        /// </summary>
        protected const string timestampFilename = "timestamp.dat";

        protected bool isDeleted = false;

        /// <summary>
        /// Passing DateTime.MinValue for either time leaves it unloaded, so the getter later reads
        /// it from disk.
        /// </summary>
        public DiskDirectoryNode( IStorageDevice device, IStorageFolder parentFolder, string fileName, StorageNodeType nodeType, DateTime creationTimeUtc, DateTime lastWriteTimeUtc)
        {
            this.parentFolder = parentFolder;
            this.fileName = fileName;
            this.nodeType = nodeType;
            // The parent and the node must use the same device object; the check compares
            // references, so two distinct device objects with the same path are refused.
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
        /// True for a drive root of the form "C:\\" (three characters, with ":\\" at index 1) or
        /// for the bare "\\"; "C:\\x" and "\\x" are not top directories.
        /// </summary>
        private static bool IsTopDir( string path )
        {
            return ( (path.Length == 3 ) && ( path.Substring(1,2) == ":\\" ) ) || (( path == "\\" ));
        }

        /// <summary>
        /// Copies a tree depth first into a new destination, which must not already exist; the root
        /// on either side is refused.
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
        /// Checks the same preconditions as CopyDir and then moves the whole tree in one
        /// Directory.Move call.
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
        /// Recursively clears ReadOnly on the directory, on each file directly in it, and on every
        /// subdirectory below, so that a later recursive delete is not blocked by read-only
        /// entries.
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
        /// The top directory can never be deleted. With recursive false, only subdirectories cause
        /// a refusal; files directly inside are still removed, because the disk delete is always
        /// recursive.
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

            if( recursive == false )
            {
                string[] subDirs = Directory.GetDirectories( device.DevicePath + this.FullPath );
                if( subDirs.Length > 0 )
                    throw new IOException( "The Node contains subnodes" );
            }

            string directoryPath = device.DevicePath + FullPath;
            // When the first delete fails with UnauthorizedAccessException, read-only flags are
            // cleared across the tree and the delete is tried once more; a second failure
            // propagates and leaves the node valid.
            try
            {
                Directory.Delete( directoryPath, true );
            }
            catch (UnauthorizedAccessException)
            {
                MakeDirectoryWriteable( directoryPath );
                Directory.Delete( directoryPath, true );
            }

            this.parentFolder.Nodes.Remove( this );
            // The node is marked deleted only after the disk delete and the removal from the
            // parent have succeeded.
            this.isDeleted = true;
            this.parentFolder.Touch();
        }

        /// <summary>
        /// Unlike DiskFile.MoveTo, there is no early return when the destination equals the current
        /// location, so that case goes on to MoveDir.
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

            string newPath = Path.Combine( destFolder.FullPath, newName );
            string oldDevicePath = device.DevicePath + FullPath;
            string newDevicePath = destFolder.Device.DevicePath + newPath;
            // Move the directory
            DiskDirectoryNode.MoveDir( oldDevicePath, newDevicePath );
            this.parentFolder.Nodes.Remove( this );
            this.parentFolder.Touch();
            this.parentFolder = destFolder;
            this.fileName = newName;
            // Clearing the cache makes the next FullPath read build the path from the new parent
            // and name; ResetFullPath is virtual, so an override in a derived type also runs.
            fullPath = null;
            this.parentFolder.Nodes.Add( this );

            this.ResetFullPath();
            destFolder.Touch();
        }

        public void MoveTo( IStorageFolder destFolder )
        {
            MoveTo( destFolder, Name );
        }

        /// <summary>
        /// The destination must not exist yet, since CopyDir throws otherwise; the new directory is
        /// registered as a separate Folder node with the current time as its creation time.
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
            newDir.CreationTimeUtc = Win32.Time.GetSystemDateTime();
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
        /// Allows only one outstanding access at a time: a second call before EndDiskAccess throws
        /// IOException. The access mode is recorded so that EndDiskAccess can decide whether to
        /// touch the node.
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
        /// Does nothing without a matching BeginDiskAccess, and touches the node only when the
        /// caller reports a change and the recorded access was not Read.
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
        /// On first read the time comes from timestamp.dat; if that read fails for any reason, it
        /// is taken from the directory itself and then cached.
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
            set
            {
                if (this.isDeleted)
                {
                    IsDeleted();
                }

                // Creates an empty timestamp.dat when it is missing, so the time has a file to be
                // stored on; this adds that file to the directory's contents.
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
            set
            {
                // Like the creation time, the value is written to timestamp.dat, creating the file
                // first if needed; a deleted node throws from FullPath.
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
        /// A read-only node silently keeps its old last write time; the setter throws before
        /// updating the cache, so the cached value stays unchanged too.
        /// </summary>
        public virtual void Touch()
        {
            try
            {
                LastWriteTimeUtc = Win32.Time.GetSystemDateTime();
            }
            catch( UnauthorizedAccessException )
            {
                // Ignore this exception - we cannot write to the node, so we 
                // cannot update the lastwrite time.
            }
        }

        /// <summary>
        /// Sums file sizes recursively through the Win32 find API, skipping the "." and ".."
        /// entries. An invalid first handle, for example from an unreadable or missing path, yields
        /// 0.
        /// </summary>
        private long DirectorySize( string path )
        {
            long totSize = 0;

            Win32.File.WIN32_FIND_DATA findFileData = new Win32.File.WIN32_FIND_DATA();

            // A trailing backslash is removed, so "C:\\dir\\" and "C:\\dir" both search
            // "C:\\dir\\*.*".
            if( path.EndsWith("\\"))
            {
                path=path.Remove( path.Length-1, 1 );
            }

            IntPtr handle = Win32.File.FindFirstFile( path+"\\*.*", ref findFileData );

            do
            {
                if( handle == Win32.General.INVALID_HANDLE_VALUE )
                {
                    // Invalid handle - this directory is empty!
                    return 0;
                }
                else
                {
                    if( (findFileData.dwFileAttributes & (int)FileAttributes.Directory) == (int)FileAttributes.Directory )
                    {
                        if( findFileData.cFileName != "." && findFileData.cFileName != ".." )
                            totSize += DirectorySize( path+"\\"+findFileData.cFileName );
                    }
                    else
					{
						// Multiplying the high part by 4294967295 and adding it once more gives
						// high × 2^32; for example, high 1 and low 5 give 4294967295 + 1 + 5 =
						// 4294967301.
						totSize += ((long)findFileData.nFileSizeHigh * 4294967295) + 
							(uint)findFileData.nFileSizeHigh + (uint)findFileData.nFileSizeLow;
					}
                }
            } while( Win32.File.FindNextFile( handle, ref findFileData ) != 0 );

            Win32.File.FindClose( handle );
            return totSize;
        }

        /// <summary>
        /// Not cached: each read walks the whole directory tree on disk.
        /// </summary>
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
        /// Always throws; it serves as the deleted-node guard, despite reading like a query.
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
