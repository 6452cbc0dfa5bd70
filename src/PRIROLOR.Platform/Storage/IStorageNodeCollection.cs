/*
 * Typed collection contract for storage nodes: typed Add, Remove and enumerator, a settable
 * integer indexer, and get-only lookups by name or by StorageNodeType plus name.
 */
using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageNodeCollection.
	/// </summary>
	public interface IStorageNodeCollection : ICollection
	{
		int Add(IStorageNode Input);
		void Remove(IStorageNode Input);
		IStorageNodeEnumerator GetEnumerator();
		IStorageNode this[int index] 
		{
			get;
			set;
		}
		IStorageNode this[string name] {get;}
		IStorageNode this[StorageNodeType nodeType, string name] {get;}
	}
}
