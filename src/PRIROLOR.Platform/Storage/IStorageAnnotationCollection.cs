/*
 * Typed collection contract for annotations: ICollection plus IStorageAnnotation-typed Add,
 * Remove, an integer indexer, and an enumerator whose Current is typed.
 */
using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageAnnotationCollection.
	/// </summary>
	public interface IStorageAnnotationCollection : ICollection
	{
		int Add(IStorageAnnotation Input);
		void Remove(IStorageAnnotation Input);
		IStorageAnnotationEnumerator GetEnumerator();
		IStorageAnnotation this[int index] {get; set;}
	}
}
