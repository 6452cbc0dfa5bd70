using System;
using System.IO;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// Summary description for DiskOpenDirectoryNode.
	/// </summary>
	public abstract class DiskOpenDirectoryNode : IStorageOpenNode
    {
        /// <summary>
        /// Set once by Dispose(bool). Later calls do nothing.
        /// </summary>
        protected bool disposed = false;

        private FileAccess access;
        private DiskDirectoryNode owningNode;
        
        public DiskOpenDirectoryNode(DiskDirectoryNode owningNode, FileAccess access)
        {
            this.owningNode = owningNode;
            this.access = access;
            
            // Update the last write time if the access is not read only
            // NOTE: very important, because this initializes the timestamp file,
            // which is checked when the file is first written to.
            if(access != FileAccess.Read)
            {
                // Opening for write touches the node, which creates its timestamp file before any
                // write happens.
                owningNode.Touch();
            }
        }
        
        // Make sure that the destructor is called if the Dispose is not called
        ~DiskOpenDirectoryNode()
        {
            // The finalizer passes false, so Close is not called and the node is not touched on
            // this path.
            Dispose(false);
        }
        
        /// <summary>
        /// Dispose of the disk open node (automatically closing the object if not already done)
        /// </summary>
		public void Dispose()
		{
			// Finalization is suppressed before disposing. If Close throws, the finalizer no
			// longer runs.
			System.GC.SuppressFinalize(this);
			Dispose(true);
		}

        /// <summary>
		/// Overrideable dispose function to allow creation of token dispose function
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls safe, but calling Close directly touches the
			// node again each time.
			lock(this){
				if (!disposed)
				{
					if (disposing)
						Close();
					
					disposed = true;
				}
			}
		}
        
        /// <summary>
        /// Close the open node (parents also)
        /// </summary>
        public virtual void Close()
        {
            // Update the owning node with the latest write time!
            if(access != FileAccess.Read)
            {
                // Closing after write access moves the owning node's write time to the moment of
                // closing.
                owningNode.Touch();
            }
        }
        
        /// <summary>
        /// Returns the file type of the stream
        /// </summary>
        public FileAccess Access
        {
            get 
            { 
                return access; 
            }
        }

        /// <summary>
        /// Returns the node which had been opened
        /// </summary>
        public IStorageNode Node 
        {
            get 
            { 
                return owningNode; 
            }
        } 
	}
}
