using System.Collections;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageDeviceEnumerator.
	/// </summary>
	public interface IStorageDeviceEnumerator : IEnumerator
	{
		/// <summary>
		/// This hides IEnumerator.Current so callers get an IStorageDevice without casting.
		/// </summary>
		new IStorageDevice Current {get;}
	}
}
