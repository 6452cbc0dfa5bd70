/*
Signal group with all general properties available for read and write, as well as
creating and deleting the group. All signals in this group is stored in BwSignal
represented as pointers, of the generic format, to the first element in an array
with a fixed length of the group limit.
*/
using System;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for BwSignalGroup.
	/// </summary>
	[Capability("Seek", false)]
	[Capability("Modify", false)]
	public interface IStorageSignalGroup : ISignalGroup
	{
		void Open();
		void Create();
		void Close();

		// Special reading methods for BW only
		bool Eof {get;}

		// This method is primarily used for writing of a new log, but that should also be the way
		// to read the signal during seek as the two methods should be identical befor e8nit restores and adds
		// the buffer it had to the log created for re-writing to the file
		// Read will always get the next record from disk - seek positioning is lost fo
		// seek read method, and the posioning info can be retrieved in the SeekTime method
		int Read(IntPtr[] ptrs, int count);
		/// <summary>
		/// Takes the same pointer layout and count as Read, since both are meant to behave
		/// identically.
		/// </summary>
		void Write(IntPtr[] ptrs, int count);


		IStorageOpenRecording OpenRecording {get;}

		int MaxNumberOfRecords {get;set;}

		IStorageSignal CreateSignal(string name);
		IStorageSignal GetSignal(string name);

		DataType DataType {get;set;}
		int[] Dimensions {get;set;}

		/// <summary>
		/// This name is the key for the name indexer of IStorageSignalGroupCollection.
		/// </summary>
		string Name {get; set;}
	}
}
