using System;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.Platform.Storage
{
	///<summary>
	/// This class represents a recording stored on a local disk (i.e. in the "normal" file system on your hard disk)
	///</summary>
	public class DiskRecording : DiskDirectoryNode, IStorageRecording
	{
		#region Constructor
		///<summary>
		/// Constructor
		///</summary>
		///
		/// <param name="parentFolder">The parent folder of the recording</param>
		/// <param name="fileName">The name of the file on disk</param>
		///
		/// <exception cref="System.IO.DirectoryNotFoundException">In case the specified directory cannot be found</exception>
		///
		public DiskRecording(IStorageFolder parentFolder, string fileName, DateTime creationTimeUtc, DateTime lastWriteTimeUtc)
			: base( parentFolder.Device, parentFolder, fileName, StorageNodeType.Recording,
					creationTimeUtc, lastWriteTimeUtc )
		{
			// All done in the DiskFolder base init
		}
		#endregion // Constructor

		#region IStorageRecording
		///<summary>
		/// Opens the Recording with the given access to get access to read in the recording or to create a new recording
		///</summary>
		///
		/// <param name="access">The access to the Recording</param>
		///
		/// <returns>An object representing open access to the recording</returns>
		///
		public override IStorageOpenNode Open(FileAccess access)
		{
			lock (this)
			{
				// Only Read is accepted here; Write and ReadWrite throw. Writing goes through
				// CreateBegin instead.
				if (access != FileAccess.Read)
					throw new ArgumentOutOfRangeException("access", access, "Recording.Open: Currently only read access is possible");

				return new DiskOpenRecording(this, access, FileMode.Open);
			}
		}

		///<summary>
		/// Creates a recording in the file-system
		///</summary>
		///
		/// <returns>An IStorageOpenRecording-object for the created recording</returns>
		///
		public IStorageOpenRecording CreateBegin()
		{
			// This takes the same instance lock as Open, so opening and creating one recording do
			// not overlap.
			lock (this)
			{
				IStorageOpenRecording obj;
				// Opens with ReadWrite and FileMode.Create, the only writable path to a recording.
				obj = new DiskOpenRecording(this, FileAccess.ReadWrite, FileMode.Create);

				return obj;
			}
		}

		#endregion // IStorageRecording

		#region Local
		/// <summary>
		/// A recording keeps no child collection, so there is nothing to reload.
		/// </summary>
		public override void Refresh()
		{
		}

		protected override void Dispose(bool disposing)
		{
		}
		#endregion // Local
	}
}
