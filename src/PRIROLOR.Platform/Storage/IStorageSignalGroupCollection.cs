/*
 * Typed collection contract for signal groups, as returned by IStorageOpenRecording.SignalGroups,
 * with typed Add, Remove, enumerator, integer indexer and name lookup.
 */
using System.Collections;

using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for BwSignalGroupCollection.
	/// </summary>
	public interface IStorageSignalGroupCollection : ICollection
	{
		int Add(IStorageSignalGroup obj);
		void Remove(IStorageSignalGroup obj);
		IStorageSignalGroupEnumerator GetEnumerator();
		IStorageSignalGroup this[int index] {get; set;}
		IStorageSignalGroup this[string name] {get;}
	}
}
