using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageRecording.
	/// </summary>
	public interface IStorageRecording : IStorageNode
	{
		/// <summary>
		/// Starts creating a recording. Finish with CreateEnd on the returned handle.
		/// </summary>
		IStorageOpenRecording CreateBegin();
	}
}
