using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// After a file has been opened an object of this type is available which
	/// allows reading/writing the file. Note that a folder cannot be opened with
	/// this function.
	/// </summary>
	public interface IStorageOpenFile : IStorageOpenNode
	{
		/// <summary>
		/// The stream for the opened file's contents, usable as Access allows.
		/// </summary>
		Stream Stream {get;}
	}
}
