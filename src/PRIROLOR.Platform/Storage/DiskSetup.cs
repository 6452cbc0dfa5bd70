using System;
using System.IO;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Represents the Setup file, where all persistent parameters are stored.
	/// </summary>
	public class DiskSetup : DiskFile, IStorageSetup
	{
		///<summary>Get the type of this concrete node, i.e. Folder, File, Execution, ...</summary>
		public override StorageNodeType Type	{ get { return StorageNodeType.Setup; } }

		/// <summary>
		/// Constructor for DiskSetup class
		/// </summary>
		///
		/// <param name="parentFolder">Folder containing this file.</param>
		/// <param name="fileName">File name of the setup file, including folder path.</param>
		public DiskSetup(IStorageFolder parentFolder, string fileName) : base(parentFolder,fileName)
		{
			// The extension check ignores case under the invariant culture, so "A.SETUP" passes; a
			// name without the suffix is rejected before any stream is used.
			if(!fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".setup"))
				throw new ArgumentOutOfRangeException("DiskSetup: name must end with .setup. It's: " + fileName);
		}

		/// <summary>
		/// Open() opens the setup file associated with this DiskSetup node. 
		/// </summary>
		///<remarks>
		///	Make sure to close the OpenStorageFileDisk object after usage.
		///</remarks>
		///
		///<param name="access">Required access rights, e.g. read, write, read - write</param>
		///<return>
		/// The open setup file takes the form of an OpenStorageSetupDisk object.
		/// The client can performs reads or writes to the storage setup file using
		/// methods specific to this object.
		///</return>
		public override IStorageOpenNode Open(FileAccess access)
		{
			// Opening uses FileMode.Open, so the constructor builds a reader, and a writer as well
			// for ReadWrite; any other access is rejected there.
			return new DiskOpenSetup(this, access, FileMode.Open);
		}

		/// <summary>
		/// Open for Create a new setup.
		/// This method returns an StorageOpenSetupDisk class, representing the setup file once only new.
		/// The client should first configure the file, i.e adding parameter groups
		/// then write the Setup to disk.
		/// </summary>
		///
		/// <remarks>
		///	Make sure to close the OpenStorageFileDisk object after usage.
		///</remarks>
		///
		/// <returns>setup.</returns>
		public IStorageOpenSetup CreateBegin()
		{
			// Create always asks for ReadWrite, but no writer exists until CreateEnd runs, so
			// groups must be added first.
			return new DiskOpenSetup(this, FileAccess.ReadWrite, FileMode.Create);
		}

	}//class DiskSetup
}//namespace
