using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for BwSignalGroupEnumerator.
	/// </summary>
	public interface IStorageSignalGroupEnumerator : IEnumerator
	{
		/// <summary>
		/// This hides IEnumerator.Current so callers get an IStorageSignalGroup without casting.
		/// </summary>
		new IStorageSignalGroup Current {get;}
	}
}
