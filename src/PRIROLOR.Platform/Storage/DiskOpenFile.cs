namespace PRIROLOR.Platform.Storage
{
	using System;
	using System.IO;

	/// <summary>
	/// Keeps track of open files.
	/// </summary>
	public class DiskOpenFile : IStorageOpenFile, IStorageOpenNode
	{
		/// <summary>
		/// The underlying file.
		/// </summary>
		private DiskFile diskFile;

		/// <summary>
		/// The underlying file stream.
		/// </summary>
		private Stream stream = null;

		/// <summary>
		/// The access for this file.
		/// </summary>
		private FileAccess access;

		/// <summary>
		/// Internal finalization flag.
		/// </summary>
		bool disposed;

		// ***************************************************************************
		// Constructor
		// ***************************************************************************
		public DiskOpenFile(DiskFile diskFile, FileMode mode, FileAccess access)
		{
			// remember it
			this.diskFile = diskFile;

			// open the file stream
			string fullName = diskFile.Device.DevicePath + diskFile.FullPath;

			// the file is shared with others in the same way it is accessed
			switch(access) {
			// Sharing mirrors access, so others may open the file only with the same kind of
			// access.
			case FileAccess.Read:
				stream = new FileStream(fullName, mode, access, FileShare.Read, 4096);
				break;

			case FileAccess.ReadWrite:
                stream = new FileStream(fullName, mode, access, FileShare.ReadWrite, 4096);
				break;

			case FileAccess.Write:
				stream = new FileStream(fullName, mode, access, FileShare.Write, 4096);
				break;
			}

			// remember the access for folder events
			this.access = access;
		}

		// ***************************************************************************
		// Private methods
		// ***************************************************************************
		public void Close()
		{
			// Repeated calls do nothing once the stream has been nulled.
			if (stream == null)
				return;

			try {
				stream.Close();

				// tell the file system we modified it
				if (this.access != FileAccess.Read) {
					diskFile.Touch();
				}
			}
			finally {
				// always nip it, as we need to GC the class to check state alters
				// in storage file objects that may not be have been used yet, but
				// are checkable with an immediately follow call to IsOpen and the
				// finalizer has not yet run and disposed of the file handle/stream
				stream = null;
			}
		}

		// Destructor
		~DiskOpenFile()
		{
			Dispose(false);
		}

		protected void Dispose(bool disposing)
		{
			if (!disposed) {
				// do the non-reusable stuff before marking disposed so we don't
				// aquire an existing disposed status accessing the internal
				// file handle that's being disposed-if we had one.
				disposed = true;

				// disposed is already set, so repeat calls return early. Close runs only on the
				// Dispose path.
				lock (this) {
					if (disposing)
						Close();
				}
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		// ***************************************************************************
		// Public methods
		// ***************************************************************************
		/// <summary>
		/// How this file is accessed.
		/// </summary>
		public FileAccess Access {
			get {
				return access;
			}
		}

		// ***************************************************************************
		// Public properties
		// ***************************************************************************
		/// <summary>
		/// The underlying node.
		/// </summary>
		public IStorageNode Node {
			get {
				return diskFile;
			}
		}

		/// <summary>
		/// The underlying stream.
		/// </summary>
		public Stream Stream {
			get {
				// Null once the file has been closed.
				return stream;
			}
		}
	}
}
