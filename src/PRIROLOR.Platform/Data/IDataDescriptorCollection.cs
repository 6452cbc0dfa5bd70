using System;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Interface for a collection of IDataDescriptors interfaces
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("CBEEF7A2-E14E-40eb-8BAC-86E396B7F42E")]
	public interface IDataDescriptorCollection
	{
		/// <summary>
		/// Returns an IDataDescriptorEnumerator for this collection.
		/// </summary>
		IDataDescriptorEnumerator GetEnumerator();
		
		/// <summary>
		/// Adds a IDataDescriptor derived object to the collection.
		/// </summary>
		int Add( IDataDescriptor dataDescriptor );

		/// <summary>
		/// Removes a IDataDescriptor derived object.
		/// </summary>
		void Remove( IDataDescriptor dataDescriptor );

		/// <summary>
		/// Gets a IDataDescriptor by its index into the collection. 
		/// </summary>
		IDataDescriptor this[int index] { get;set; }

		/// <summary>
		/// Gets a DataDescriptor with the corresponding type and category. 
		/// </summary>
		IDataDescriptor this[long type, DataDescriptorCategory category] { get; }

		/// <summary>
		/// Gets a DataDescriptor with the corresponding type, category and index. 
		/// </summary>
		/// <param name="type">type</param>
		/// <param name="category">category</param>
		/// <param name="index">index</param>
		/// <returns></returns>
		IDataDescriptor this[long type, DataDescriptorCategory category, int index] { get; set; }

		/// <summary>
		/// Gets a DataDescriptor by its by type, category, groupIndex and index
		/// </summary>
		IDataDescriptor this[long type, DataDescriptorCategory category, int groupIndex, int index]
		{
			// In DataDescriptorCollection, get returns null when nothing matches.
			get;
			// In DataDescriptorCollection, set replaces a match in place, firing Removed then
			// Added, or appends when there is none. Add instead throws on a match.
			set;
		}
	}
}
