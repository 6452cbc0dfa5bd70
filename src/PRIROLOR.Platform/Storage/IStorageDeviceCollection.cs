/*
 * Typed collection contract for storage devices, with IStorageDevice-typed Add, Remove and
 * enumerator, a settable integer indexer, and a get-only lookup by name.
 */
using System.Collections;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageDeviceCollection.
	/// </summary>
	public interface IStorageDeviceCollection : ICollection
	{
		int Add(IStorageDevice Input);
		void Remove(IStorageDevice Input);
		IStorageDeviceEnumerator GetEnumerator();
		IStorageDevice this[int index] {get; set;}
		IStorageDevice this[string name] {get;}
	}
}
