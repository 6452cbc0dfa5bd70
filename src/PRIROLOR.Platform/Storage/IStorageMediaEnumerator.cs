using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageMediaEnumerator.
	/// </summary>
	public interface IStorageMediaEnumerator : IEnumerator
	{
		/// <summary>
		/// This hides IEnumerator.Current so callers get an IStorageMedia without casting.
		/// </summary>
		new IStorageMedia Current{get;}
	}
}
