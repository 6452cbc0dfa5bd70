using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageAnnotationEnumerator.
	/// </summary>
	public interface IStorageAnnotationEnumerator : IEnumerator
	{
		/// <summary>
		/// This hides IEnumerator.Current so callers get an IStorageAnnotation without casting.
		/// </summary>
		new IStorageAnnotation Current {get;}
	}
}
