using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageNodeEnumerator.
	/// </summary>
	public interface IStorageNodeEnumerator : IEnumerator
	{
		/// <summary>
		/// This hides IEnumerator.Current so callers get an IStorageNode without casting.
		/// </summary>
		new IStorageNode Current{get;}
	}
}
