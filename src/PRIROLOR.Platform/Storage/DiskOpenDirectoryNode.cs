using System;
using System.IO;

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// A base class for disk-based open nodes, like a recording and a folder
	///</summary>
	public abstract class DiskOpenDirectoryNode : IStorageOpenNode
	{
		#region Local variables
		// Our access
		private FileAccess access;

		// Our node
		private DiskDirectoryNode owningNode;

		protected bool disposed = false;
		#endregion

		#region Constructor

		///<summary>
		/// Constructor
		///</summary>
		///
		public DiskOpenDirectoryNode(DiskDirectoryNode owningNode, FileAccess access)
		{
			this.owningNode = owningNode;
			this.access = access;

			// Reset the node @ construction
			if (access != FileAccess.Read)
			{
				// Write or ReadWrite access touches the owner at open and again at Close.
				owningNode.Touch();
			}
		}

		~DiskOpenDirectoryNode()
		{
			// The finalizer passes false, so Close does not run and the owner is not touched.
			Dispose(false);
		}
		#endregion // Constructor

		#region IStorageOpenNode

		public void Dispose()
		{	
			System.GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				// This flag makes Close run at most once through Dispose.
				if (!disposed)
				{
					if (disposing)
					{
						this.Close();
					}
					disposed = true;
				}
			}

		}

		///<summary>
		/// Touches the owning node in case it was
		/// opened with FileAccess.Write or FileAccess.ReadWrite access
		///</summary>
		///
		/// This method is a NOOP if the node was opened with
		/// FileAccess.Read access
		///
		public virtual void Close()
		{
			// Reset the node @ destruction
			if (access != FileAccess.Read)
			{
				owningNode.Touch();
			}
		}

		///<summary>
		/// The access the open node was created with
		///</summary>
		public FileAccess Access
		{
			get
			{
				return access;
			}
		}

		///<summary>
		/// The owning node
		///</summary>
		public IStorageNode Node
		{
			get
			{
				return owningNode;
			}
		}
		#endregion //IStorageOpenNode
	}
}
