using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;


namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Interface containing the information of a Signal Descriptor
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("591AB04F-ADD8-4fad-8026-BE644FD4FD06")]
	public interface IDataDescriptor: IDescriptor, ICloneable
	{
		/// <summary>
		/// The description group that the signal belongs to, typically channel, axis, event or other as defined in the
		/// DataDescriptorCategory enum.
		/// </summary>
		DataDescriptorCategory Category 
		{
			// Category is part of the key the collections search on. Changing it after adding is
			// not rechecked for duplicates.
			get;
			set;
		}

		/// <summary>
		/// The index of the signal group that the signal belongs to, zero based and is always 0 for Recording literals
		/// </summary>
		int GroupIndex
		{
			// GroupIndex is part of the four-part lookup key used by the collections.
			get;
			set;
		}
		/// <summary>
		/// The index of item within the group, zero based and unique within the group.
		/// </summary>
		int Index
		{
			// Index is the final part of the lookup key. Two descriptors differing only in Index
			// are distinct entries.
			get;
			set;
		}

		/// <summary>
		/// Method for reading the next input data of a certain signal from the incoming stream data.
		/// The Stream is positioned at the start of the next entry in the Stream.
		/// Method may not move the position of the Stream.
		/// Will return with a value of false if not correct signal, and the data can then be read again, with a correct signal.
		/// </summary>
		bool Read( Stream stream, Byte[] byteArray );
		/// <summary>
		/// Method for writing the next output data of a certain signal to the outgoing stream.
		/// The Stream is positioned at the place where the next entry should be inserted, entry will be inserted with position at the end of the entry.
		/// </summary>
		void Write( Stream stream, long time, long entryNumber );
	}
}
