using System;
using System.IO;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;
using Directory = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.Directory;

namespace PRIROLOR.Platform.Storage
{
    /// <summary>
    /// A file node on a disk device. Times are cached after the first read from disk;
    /// DateTime.MinValue means "not read yet".
    /// </summary>
    public class DiskFile : IStorageFile
    {
        /// <summary>
        /// Only writes the attributes when the read-only bit is set, so a writable file is left
        /// untouched.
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

        private bool isDeleted = false;
		private System.DateTime lastWriteTimeUtc = DateTime.MinValue;
        private System.DateTime creationTimeUtc = DateTime.MinValue;

        /// <summary>
        /// parentFolder must not be null, because its Device is read here. The path is built on
        /// first use.
        /// </summary>
        public DiskFile( IStorageFolder parentFolder, string fileName)
        {
            this.parentFolder = parentFolder;
            this.fileName = fileName;
            fullPath = null;
            device = parentFolder.Device;
        }

        ~DiskFile()
        {
            Dispose(false);
        }

        protected bool disposed = false;

        #region IStorageFile Members

        /// <summary>
        /// Read uses Open, so the file must already exist. Write uses Create, which truncates or
        /// creates it. ReadWrite uses OpenOrCreate.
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
        /// The disk delete runs first. If it throws, the node stays in its parent and remains
        /// valid. The recursive flag is not used for a file.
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
        /// Moving to the same folder under the same name does nothing.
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

            // Across devices, the move is a copy followed by a delete. The copy becomes a new node
            // in destFolder, and this node becomes invalid.
            if( device.DevicePath != destFolder.Device.DevicePath)
            {
                CopyTo( destFolder, newName );
                Delete( true );
                return;
            }

            // The old device path must be captured before parentFolder and fileName change,
            // because FullPath is derived from them. Both the old and new parents get touched.
            string newPath = Path.Combine( destFolder.FullPath, newName );
            string oldDevicePath = device.DevicePath + FullPath;
            string newDevicePath = destFolder.Device.DevicePath + newPath;
            this.parentFolder.Nodes.Remove( this );
            this.parentFolder.Touch();
            this.parentFolder = destFolder;
            this.fileName = newName;
            this.fullPath = newPath;
            this.parentFolder.Touch();
            this.parentFolder.Nodes.Add( this );

            // Move the file
            File.Move( oldDevicePath, newDevicePath );
            // A moved file keeps its attributes, so the read-only bit is cleared at the new place.
            MakeFileWriteable( newDevicePath );
        }

        public void MoveTo( IStorageFolder destFolder )
        {
            MoveTo( destFolder, Name );
        }

        /// <summary>
        /// destFolder must be a DiskFolder because of the cast below. The copy's creation time is
        /// set to the current system time, not copied from the source.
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
            MakeFileWriteable( newDevicePath );
            IStorageNode newFile = ((DiskFolder)destFolder).AddExistingNode( newName, StorageNodeType.File );
            newFile.CreationTimeUtc = Utility.Win32.Time.GetSystemDateTime();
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

        /// <summary>
        /// Can be set once, cleared with null, and then set again. Setting a second non-null value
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
        /// Cached after the first build. Parent "\\Docs" with name "a.txt" gives "\\Docs\\a.txt".
        /// The root "\\" gives "\\a.txt", which avoids a double backslash. An owner must call
        /// ResetFullPath whenever an ancestor's path changes.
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

                if (creationTimeUtc == DateTime.MinValue)
                {
                    creationTimeUtc = File.GetCreationTimeBkUtc( device.DevicePath + FullPath );
                }
                return creationTimeUtc;
            }
            // The disk is written before the cache, so a failed write leaves the cached value
            // unchanged. A deleted node still throws here, via FullPath.
            set
            {
                File.SetCreationTimeBkUtc( device.DevicePath + FullPath, value );
                creationTimeUtc = value;
            }
        }

        public System.DateTime CreationTime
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
                    lastWriteTimeUtc = File.GetLastWriteTimeBkUtc( device.DevicePath + FullPath );
				}
				return lastWriteTimeUtc;
            }
            set
            {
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
        /// Goes through the LastWriteTimeUtc setter, so the disk and the cache are both updated.
        /// </summary>
        public void Touch()
        {
            LastWriteTimeUtc = Utility.Win32.Time.GetSystemDateTime();
        }

        /// <summary>
        /// Read from disk on every call, never cached.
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
        /// Returns the absolute disk path. Unlike DiskDirectoryNode, a file does not guard against
        /// a second concurrent access.
        /// </summary>
        public string BeginDiskAccess( FileAccess access )
        {
            if (isDeleted)
            {
                NotValid();
            }

            return device.DevicePath + FullPath;
        }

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
        /// The capabilities are looked up on the attributes of DiskDirectoryNode.
        /// </summary>
        public bool IsCapableOf( string capability )
        {
            return Capability.IsCapableOf( typeof(DiskDirectoryNode), capability );
        }

        #endregion

        /// <summary>
        /// Always throws. Called by every member that needs a live node.
        /// </summary>
        private void NotValid()
        {
            throw new System.InvalidOperationException("File " + this.fileName + " is no longer valid");
        }
    }
}
