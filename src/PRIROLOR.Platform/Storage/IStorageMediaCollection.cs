/*
 * Typed collection contract for storage media: typed Add, Remove, enumerator and integer indexer,
 * with no lookup by name.
 */
using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageMediaCollection.
	/// </summary>
	public interface IStorageMediaCollection : ICollection
	{
		int Add(IStorageMedia Input);
		void Remove(IStorageMedia Input);
		IStorageMediaEnumerator GetEnumerator();
		IStorageMedia this[int index] {get; set;}
	}
}
