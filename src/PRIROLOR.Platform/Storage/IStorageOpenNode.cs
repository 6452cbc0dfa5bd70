using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// After a file or recording has been open an object of interface type
	/// IStorageOpenNode is returned with the handle to file. General information
	/// can be aquired from the file handle.
	/// </summary>
	public interface IStorageOpenNode
	{
		/// <summary>
		/// Releases the handle returned by IStorageNode.Open.
		/// </summary>
		void Close();

		/// <summary>
		/// The access mode requested when the node was opened.
		/// </summary>
		FileAccess Access {get;}
		IStorageNode Node {get;}
	}
}
